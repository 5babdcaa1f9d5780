/*
 * Shows the localized help as a tab. It hosts one HelpBrowse control that starts on the help.xml
 * in the folder of the chosen language. Double-clicking an item that points to another XML file
 * loads it into the same control and adds it to a history list. Other file types open in a modal
 * FlashPlayer dialog. The back command reloads the previous history entry and drops the last one.
 * Both handlers defer their work through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WelneTro.HelpManager;
using System.Windows.Controls;
using LanraBex.Windows.Dialog;
using System.Windows.Threading;
using LanraBex.Helper;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 帮助管理类
    /// </summary>
    public partial class HelpTabWindow : BaseTabWindow
    {
        public override System.Windows.Media.Imaging.BitmapImage ItemImage
        {
            get
            {
                // Every read builds a new image from a fixed site-of-origin path, so a value
                // assigned through the setter is not what the getter returns.
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://siteoforigin:,,,/Image/TabItemHelp.png"));
            }
            set 
            {
                base.ItemImage = value;
            }
        }

        /// <summary>
        /// 帮助浏览窗口
        /// </summary>
        private HelpBrowse m_helpBrowse = new HelpBrowse();
        /// <summary>
        /// 帮助文档路径
        /// </summary>
        private string m_strHelpPath;
        /// <summary>
        /// 记录打开XML的历史记录
        /// </summary>
        private List<string> m_HisOpenHelpXML = new List<string>();

        public HelpTabWindow()
            : base()
        {
            InitializeComponent();
            WindowTitle = MultiLanguageHelper.GetMultiLanguage("Common.Help");

            navigateLineLeft.IsEnabled = false;
            // The help path depends on the selected language's name, so each language needs its
            // own Help folder.
            m_strHelpPath = AppDomain.CurrentDomain.BaseDirectory + string.Format(@"Language\{0}\Help\help.xml", LanguageService.SelectLanguageItem.Name);
            helpGrid.Children.Add(m_helpBrowse);
            // The start page enters the history only if it loads; otherwise the history starts
            // empty, and the first page opened later becomes its root.
            if (m_helpBrowse.LoadXML(m_strHelpPath, true) == true)
            {
                Description = m_helpBrowse.HelpTitle;
                m_HisOpenHelpXML.Add(m_strHelpPath);
            }
            else
            {
                Description = "";
            }
            // The static constructor has already created NagivateBtn before any instance runs this
            // binding.
            this.CommandBindings.Add(new CommandBinding(NagivateBtn, NagivateBtn_Click));
            this.Loaded += new RoutedEventHandler(HelpManagerView_Loaded);
            m_helpBrowse.MouseDoubleHelpItemHandler += new EventHandler<MouseHelpItemEventArgs>(helpBrowse_MouseDoubleHelpItemHandler);
        }

        public static RoutedUICommand NagivateBtn { get; private set; }
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(HelpTabWindow), new UIPropertyMetadata(""));

        static HelpTabWindow()
        {
            NagivateBtn = new RoutedUICommand("Back", "NagivateBtn", typeof(HelpTabWindow));
        }

        void HelpManagerView_Loaded(object sender, RoutedEventArgs e)
        {
            this.navigateLineLeft.Style = StyleManager.GetStyle("HelpManagerHeaderStyle");
        }
        private void NagivateBtn_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // With one entry or fewer there is no earlier page, so the command does nothing.
            if (m_HisOpenHelpXML.Count > 1)
            {
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                dispatcher.BeginInvoke((Action)(() =>
                {
                    // The page is loaded before the last entry is removed, so a failed load leaves
                    // the history unchanged and the description blank.
                    string strHistoryFile = m_HisOpenHelpXML[m_HisOpenHelpXML.Count - 2];
                    if (m_helpBrowse.LoadXML(strHistoryFile, false) == true)
                    {
                        Description = m_helpBrowse.HelpTitle;
                        m_helpBrowse.CalculateItem();
                        m_HisOpenHelpXML.RemoveAt(m_HisOpenHelpXML.Count - 1);
                        if (m_HisOpenHelpXML.Count == 1)
                        {
                            this.navigateLineLeft.IsEnabled = false;
                        }
                    }
                    else
                    {
                        Description = "";
                        TestHelper.WriteLog(string.Format("帮助配置{0}没找到", strHistoryFile));
                    }
                }));
            }
        }
        private void helpBrowse_MouseDoubleHelpItemHandler(object sender, MouseHelpItemEventArgs e)
        {
            if (m_helpBrowse != null)
            {
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                dispatcher.BeginInvoke((Action)(() =>
                {
                    // OpenFile is relative to the folder of the XML now loaded, since it is
                    // appended to LoadPath.
                    if (e.Item.OpenFile != null && e.Item.OpenFile.Length > 0)
                    {
                        string strOpenFile = m_helpBrowse.LoadPath + e.Item.OpenFile;
                        // Any path ending in "xml" is treated as a help page, and every other file
                        // goes to the player dialog.
                        if (strOpenFile.EndsWith("xml"))
                        {
                            if (m_helpBrowse.LoadXML(strOpenFile, false) == true)
                            {
                                Description = m_helpBrowse.HelpTitle;
                                m_helpBrowse.CalculateItem();
                                this.navigateLineLeft.IsEnabled = true;
                            }
                            else
                            {
                                Description = "";
                            }
                            //判断打开的历史文档是否是一样的，不一样才记录
                            if (m_HisOpenHelpXML.Count == 0 || (m_HisOpenHelpXML[m_HisOpenHelpXML.Count - 1] != strOpenFile))
                            {
                                m_HisOpenHelpXML.Add(strOpenFile);
                            }
                        }
                        else
                        {
                            FlashPlayer flashPLayer = new FlashPlayer(strOpenFile);
                            flashPLayer.ShowDialog(null, false, false);
                        }
                    }
                }));
            }
        }
    }
}
