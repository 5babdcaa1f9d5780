/*
 * Shows a message popup built on BasePopupDialog, with text, a title, an icon file and one of
 * several button sets, and reports the chosen result through a DialogResult and an optional
 * callback. Callers use the static ShowDialog overloads, which all forward to the five-argument
 * one. That overload builds an instance and calls the base ShowDialog. It then sets the icon,
 * button visibility, callback, title and text on the instance through dependency properties. Every
 * button click, and the window's close button, goes through MessageBoxClose, which stores the
 * result and invokes the callback. The ShowingButton value chosen at creation decides both which
 * buttons appear and what closing the window yields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WelneTro.Utility.MultiLanguage;
namespace LanraBex.Windows
{
    /// <summary>
    /// UiMessageBox
    /// </summary>
    public partial class UiMessageBox : BasePopupDialog
    {
        #region Construction

        /// <summary>
        /// OK and Cancel are collapsed here because their dependency properties have no metadata
        /// and would otherwise default to Visible, the zero value of Visibility. ShowDialog later
        /// makes only the needed buttons visible.
        /// </summary>
        public UiMessageBox()
        {
            OKButton = Visibility.Collapsed;
            CancelButton = Visibility.Collapsed;
            MinimizeButtonVisibility = Visibility.Collapsed;

            InitializeComponent();
        }

        static UiMessageBox()
        {
            // Yes and No carry explicit Collapsed defaults, so they stay hidden unless ShowDialog
            // turns them on. IconUri defaults to null, and Text and the column numbers take their
            // type defaults of null and 0.
            YesVisibilityProperty = DependencyProperty.Register("YesVisibility", typeof(Visibility), typeof(UiMessageBox), new UIPropertyMetadata(Visibility.Collapsed));
            NOVisibilityProperty = DependencyProperty.Register("NOVisibility", typeof(Visibility), typeof(UiMessageBox), new UIPropertyMetadata(Visibility.Collapsed));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(UiMessageBox));
            ImageIconProperty = DependencyProperty.Register("IconUri", typeof(Uri), typeof(UiMessageBox), new UIPropertyMetadata(null));
            OKColumnPeoperty = DependencyProperty.Register("OKColumn", typeof(int), typeof(UiMessageBox));
            CancelColumnPeoperty = DependencyProperty.Register("CancelColumn", typeof(int), typeof(UiMessageBox));
            ColumnWidthPeoperty = DependencyProperty.Register("ColumnWidth", typeof(GridLength), typeof(UiMessageBox));

            // Registered without metadata, so their default is Visibility.Visible until the
            // instance constructor overrides it.
            OKButtonProperty = DependencyProperty.Register("OKButton", typeof(Visibility), typeof(UiMessageBox));
            CancelButtonProperty = DependencyProperty.Register("CancelButton", typeof(Visibility), typeof(UiMessageBox));
        }
        #endregion

        #region DependencyProperty
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty ImageIconProperty;
        public static readonly DependencyProperty OKButtonProperty;
        public static readonly DependencyProperty CancelButtonProperty;
        public static readonly DependencyProperty OKColumnPeoperty;
        public static readonly DependencyProperty CancelColumnPeoperty;
        public static readonly DependencyProperty ColumnWidthPeoperty;
        private static readonly DependencyProperty YesVisibilityProperty;
        public static readonly DependencyProperty NOVisibilityProperty;

        #endregion

        #region Property

        /// <summary>
        /// GET / SET MessageBox text
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // Besides writing the dependency property, the Text setter raises the base class's
                // change notification for "Text". IconUri and the other setters only write their
                // dependency property.
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// GET / SET MessageBox Icon's uri
        /// </summary>
        public Uri IconUri
        {
            get
            {
                return (Uri)GetValue(ImageIconProperty);
            }
            set
            {
                SetValue(ImageIconProperty, value);
            }
        }

        int OKColumn
        {

            set
            {
                SetValue(OKColumnPeoperty, value);
            }
        }
        int CancelColumn
        {

            set
            {
                SetValue(CancelColumnPeoperty, value);
            }
        }
        GridLength ColumnWidth
        {
            set
            {
                SetValue(ColumnWidthPeoperty, value);
            }
        }
        /// <summary>
        /// A plain auto-property, not a dependency property. ShowDialog sets it before configuring
        /// the buttons, and OnCloseWindowClick reads it again to pick the close result.
        /// </summary>
        UiMessageButtons ShowingButton
        {
            get;
            set;
        }

        Visibility CancelButton
        {
            get
            {
                return (Visibility)GetValue(CancelButtonProperty);
            }
            set
            {
                SetValue(CancelButtonProperty, value);
            }
        }
        Visibility OKButton
        {
            get
            {
                return (Visibility)GetValue(OKButtonProperty);
            }
            set
            {
                SetValue(OKButtonProperty, value);
            }
        }
        Visibility YesVisibility
        {
            get
            {
                return (Visibility)GetValue(YesVisibilityProperty);
            }
            set
            {
                SetValue(YesVisibilityProperty, value);
            }
        }
        Visibility NOVisibility
        {
            get
            {
                return (Visibility)GetValue(NOVisibilityProperty);
            }
            set
            {
                SetValue(NOVisibilityProperty, value);
            }
        }
        #endregion
        #region BView EventHandler
        /// <summary>
        /// Each of the four click handlers maps one button to its DialogResult and goes through
        /// MessageBoxClose, so the callback receives the same value that ends up in the
        /// DialogResult property.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.OK);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.Cancel);
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.Yes);
        }

        private void btnNO_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxClose(DialogResult.NO);
        }
        /// <summary>
        /// Closing through the window's close button derives the result from the button set rather
        /// than using a fixed value. YesNO yields NO, OKAndCancelButton and YesNOCancel yield
        /// Cancel, and OKButton and Null yield OK, matching an answer the user could have clicked.
        /// </summary>
        protected override void OnCloseWindowClick()
        {
            // Fallback for any ShowingButton value the switch does not list.
            DialogResult result = DialogResult.Cancel;
            switch (ShowingButton)
            {
                case UiMessageButtons.OKButton:
                    result = DialogResult.OK;
                    break;
                case UiMessageButtons.OKAndCancelButton:
                    result = DialogResult.Cancel;
                    break;
                case UiMessageButtons.YesNO:
                    result = DialogResult.NO;
                    break;
                case UiMessageButtons.YesNOCancel:
                    result = DialogResult.Cancel;
                    break;
                case UiMessageButtons.Null:
                    result = DialogResult.OK;
                    break;
            }
            MessageBoxClose(result);

        }
        #endregion
        #region Action

        /// <summary>
        /// Stores the result on the DialogResult property first, then passes that stored value to
        /// the handler if one is attached. With no handler, the result is only kept on the
        /// instance.
        /// </summary>
        private void MessageBoxClose(DialogResult dialogResult)
        {
            this.DialogResult = dialogResult;
            if (m_EvenTreatment != null)
            {
                m_EvenTreatment(this.DialogResult);
            }
        }

        #region ShowDialog Method
        /// <summary>
        /// display a dialog
        /// </summary>
        /// <param name="text">dialog's text</param>
        /// <param name="title">dialog's title</param>
        /// <param name="handler">callback</param>
        public static void ShowDialog(string text, string title, OKAndCanelEvenTreatment handler = null)
        {
            // Null icon and Null buttons fall to the default branches of the main overload, giving
            // the tips icon and a single OK button.
            ShowDialog(text, title, UiMessageIcons.Null, UiMessageButtons.Null, handler);
        }
        /// <summary>
        /// display a dialog
        /// </summary>
        /// <param name="text">dialog's text</param>
        /// <param name="title">dialog's title</param>
        /// <param name="button">dialog's button</param>
        /// <param name="handler">callback</param>
        public static void ShowDialog(string text, string title, UiMessageButtons button, OKAndCanelEvenTreatment handler = null)
        {
            ShowDialog(text, title, UiMessageIcons.Null, button, handler);
        }
        /// <summary>
        /// display a dialog
        /// </summary>
        /// <param name="text">dialog's text</param>
        /// <param name="title">dialog's title</param>
        /// <param name="icon">dialog's icon</param>
        /// <param name="handler">callback</param>
        public static void ShowDialog(string text, string title, UiMessageIcons icon, OKAndCanelEvenTreatment handler = null)
        {
            ShowDialog(text, title, icon, UiMessageButtons.Null, handler);

        }
        /// <summary>
        /// display a dialog
        /// </summary>
        /// <param name="text">dialog's text</param>
        /// <param name="handler">callback</param>
        public static void ShowDialog(string text, OKAndCanelEvenTreatment handler = null)
        {
            // Passing a null title makes the main overload substitute the localized application
            // title.
            ShowDialog(text, null, UiMessageIcons.Null, UiMessageButtons.Null, handler);
        }
        /// <summary>
        /// display a dialog
        /// </summary>
        /// <param name="text">dialog's text</param>
        /// <param name="title">dialog's title</param>
        /// <param name="icon">dialog's icon</param>
        /// <param name="button">dialog's button</param>
        /// <param name="handler">callback</param>
        public static void ShowDialog(string text, string title, UiMessageIcons icon, UiMessageButtons button, OKAndCanelEvenTreatment handler = null)
        {
            //If the Application is in the process of closing, don't show the dialog
            if (Application.Current == null || Application.Current.Dispatcher.HasShutdownStarted || Application.Current.Dispatcher.HasShutdownFinished)
            {
                // In this case no dialog is created and the handler is never called, so callers
                // get no result while the application is shutting down.
                return;
            }
            UiMessageBox msg = new UiMessageBox();
            msg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            msg.ShowingButton = button;
            // The base ShowDialog is called before the icon, buttons, callback, title and text are
            // assigned. All of those are set on the instance after this call returns.
            msg.ShowDialog(null, false, false);


            //set the icon
            switch (icon)
            {
                case UiMessageIcons.Help:
                    // Icon paths are files under the application's base directory, combined into
                    // an absolute file Uri.
                    msg.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Image/UiMessageIcon/help.ico"));
                    break;
                case UiMessageIcons.Tips:
                    msg.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image/UiMessageIcon/tips.ico"));
                    break;
                case UiMessageIcons.Warning:
                    // Warning uses the error icon file. Tips and every other value, including
                    // Null, use tips.ico.
                    msg.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image/UiMessageIcon/error.ico"));
                    break;
                default:
                    msg.IconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Image/UiMessageIcon/tips.ico"));
                    break;
            }

            //set the button
            switch (msg.ShowingButton)
            {
                // Only the buttons named here become visible; the rest keep their collapsed
                // defaults. For example, YesNOCancel shows Yes, No and Cancel while OK stays
                // collapsed from the constructor. The default branch covers Null and shows only
                // OK.
                case UiMessageButtons.OKButton:
                    msg.OKButton = Visibility.Visible;
                    break;
                case UiMessageButtons.YesNO:
                    msg.YesVisibility = Visibility.Visible;
                    msg.NOVisibility = Visibility.Visible;
                    break;
                case UiMessageButtons.OKAndCancelButton:
                    msg.OKButton = Visibility.Visible;
                    msg.CancelButton = Visibility.Visible;
                    break;
                case UiMessageButtons.YesNOCancel:
                    msg.YesVisibility = Visibility.Visible;
                    msg.NOVisibility = Visibility.Visible;
                    msg.CancelButton = Visibility.Visible;
                    break;
                default:
                    msg.OKButton = Visibility.Visible;
                    break;
            }

            //callback
            msg.m_EvenTreatment = handler;

            //set title and text
            if (string.IsNullOrEmpty(title))
            {
                // A null or empty title falls back to the localized "Common.AppTitle" string.
                title = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
            }
            msg.Header = title;
            msg.Text = text;

            // Focus goes to OK when it is visible, otherwise to Cancel. For YesNO neither button
            // is visible, so no button receives focus here.
            if (msg.OKButton == Visibility.Visible)
            {
                msg.btnOK.Focus();
                return;
            }
            if (msg.CancelButton == Visibility.Visible)
            {
                msg.btnCancel.Focus();
                return;
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// Public callback field assigned by ShowDialog. MessageBoxClose invokes it with the final
        /// result whenever it is not null.
        /// </summary>
        public OKAndCanelEvenTreatment m_EvenTreatment;
        /// <summary>
        /// Callback signature that receives the result chosen by a button click or by closing the
        /// window.
        /// </summary>
        public delegate void OKAndCanelEvenTreatment(DialogResult dialog);
    }
}
