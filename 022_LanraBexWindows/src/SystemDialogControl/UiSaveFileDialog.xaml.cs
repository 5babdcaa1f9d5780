/*
 * Implements a WPF save-file dialog whose drive tree, path dropdown and preview panel are fed from
 * dependency properties set up during construction. Init loads the stored settings, builds the
 * computer tree and dropdown entries, and hooks the file viewer's selection events. On Loaded the
 * start directory goes through DropdownPath into the viewer's WorkingDirectory. Selecting an image
 * computes preview dimensions and writes a compressed temporary copy whose thumbnail becomes
 * PreviewImage, with m_shouldPreviewImage blocking nested rebuilds while width and height change
 * together. Save or a confirmed overwrite sets FileName and DialogResult, and closing writes the
 * view mode and history path back to the settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using WelneTro.WindowsAPI;
using WelneTro.Services;
using WelneTro.Utility.MultiLanguage;

using LanraBex.Windows.SystemDialogControl.ComputerObject;

namespace LanraBex.Windows.SystemDialogControl
{
    /// <summary>
    /// UiSaveFileDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UiSaveFileDialog : BasePopupDialog
    {
        /// <summary>
        /// Stored dialog state. Its View seeds the file viewer, ScaleWidth and ScaleHeight seed the
        /// preview size, and HistoryPath seeds the history list. UiSaveFileDialog_Closed saves it
        /// back.
        /// </summary>
        private SaveFileDialogSetting m_saveFileDialogSetting;

        public UiSaveFileDialog( )
        {
            // Init must come after InitializeComponent because it reads and wires
            // m_fileSystemViewer, a named element created there.
            InitializeComponent( );
            this.Init( );

            // Made editable so the user can type a new file name instead of only picking an
            // existing entry.
            this.cmbFileName.IsEditable = true;
            this.cmbFileName.IsReadOnly = false;
        }

        /// <summary>
        /// 用户选择的文件名（绝对路径）.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// 指定对话框显示的文件类型.
        /// </summary>
        private string m_filter = "";
        /// <summary>
        /// Parses a pipe-separated string as alternating description and pattern items. Example:
        /// "Images|*.jpg|All|*.*" gives the FilterList entries (*.jpg, Images) and (*.*, All), so
        /// Key holds the pattern and Value the description.
        /// </summary>
        public string Filter
        {
            get { return m_filter; }
            set
            {
                this.m_filter = value;

                // A null filter is stored, but FilterList and FilterIndex are left as they were.
                if ( this.m_filter != null )
                {
                    string[ ] items = this.m_filter.Split( '|' );
                    int nLength = items.Length;

                    this.FilterList.Clear( );
                    // Steps by two because item i is a description and item i + 1 is its pattern.
                    for ( int i = 0; i < nLength; i += 2 )
                    {
                        this.FilterList.Add( new KeyValuePair<string, string>( items[ i + 1 ], items[ i ] ) );
                    }

                    // The first real set moves FilterIndex from its default of -1 to 0, and its
                    // callback pushes the first pattern to the viewer. If the index is already 0,
                    // WPF raises no change, so the callback does not run again.
                    this.FilterIndex = 0;
                }
            }
        }

        /// <summary>
        /// 初始化对话框的目录路径.
        /// </summary>
        public string InitDirectory { get; set; }

        /// <summary>
        /// 预览图片文件时的临时图片路径.
        /// </summary>
        public string TempImagePath { get; set; }

        #region Dependency Properties

        /// <summary>
        /// Root collection for the tree view. InitTreeViewComputerSystem fills it with a single
        /// MyComputer node whose LogicalDriverList holds the fixed drives plus Desktop and
        /// Documents.
        /// </summary>
        public static readonly DependencyProperty MyComputerListProperty = DependencyProperty.Register( "MyComputerList", typeof( ObservableCollection<MyComputer> ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ObservableCollection<MyComputer> MyComputerList
        {
            get { return ( ObservableCollection<MyComputer> )GetValue( MyComputerListProperty ); }
            set { SetValue( MyComputerListProperty, value ); }
        }

        /// <summary>
        /// Flat list behind the path dropdown. The computer node has Level 0 and each fixed drive
        /// has Level 1.
        /// </summary>
        public static readonly DependencyProperty NameObjectListProperty = DependencyProperty.Register( "NameObjectList", typeof( ObservableCollection<NameObject> ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ObservableCollection<NameObject> NameObjectList
        {
            get { return ( ObservableCollection<NameObject> )GetValue( NameObjectListProperty ); }
            set { SetValue( NameObjectListProperty, value ); }
        }

        public static readonly DependencyProperty BackwordIconProperty = DependencyProperty.Register( "BackwordIcon", typeof( ImageSource ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ImageSource BackwordIcon
        {
            get { return ( ImageSource )GetValue( BackwordIconProperty ); }
            set { SetValue( BackwordIconProperty, value ); }
        }

        /// <summary>
        /// InitInterfaceIcon fills UpperIcon and ViewIcon with the small variants of shell
        /// directory icons.
        /// </summary>
        public static readonly DependencyProperty UpperIconProperty = DependencyProperty.Register( "UpperIcon", typeof( ImageSource ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ImageSource UpperIcon
        {
            get { return ( ImageSource )GetValue( UpperIconProperty ); }
            set { SetValue( UpperIconProperty, value ); }
        }

        public static readonly DependencyProperty NewFolderIconProperty = DependencyProperty.Register( "NewFolderIcon", typeof( ImageSource ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ImageSource NewFolderIcon
        {
            get { return ( ImageSource )GetValue( NewFolderIconProperty ); }
            set { SetValue( NewFolderIconProperty, value ); }
        }

        public static readonly DependencyProperty ViewIconProperty = DependencyProperty.Register( "ViewIcon", typeof( ImageSource ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ImageSource ViewIcon
        {
            get { return ( ImageSource )GetValue( ViewIconProperty ); }
            set { SetValue( ViewIconProperty, value ); }
        }

        /// <summary>
        /// Set by ShowPreviewImage to a thumbnail loaded from the compressed temporary file.
        /// </summary>
        public static readonly DependencyProperty PreviewImageProperty = DependencyProperty.Register( "PreviewImage", typeof( ImageSource ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ImageSource PreviewImage
        {
            get { return ( ImageSource )GetValue( PreviewImageProperty ); }
            set { SetValue( PreviewImageProperty, value ); }
        }

        /// <summary>
        /// With UnStretch on, a new width makes the height follow the source aspect ratio, and then
        /// the preview is re-rendered at the new size.
        /// </summary>
        public static readonly DependencyProperty PreviewImageWidthProperty = DependencyProperty.Register( "PreviewImageWidth", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0, ( sender, e ) =>
        {
            UiSaveFileDialog oUiSaveFileDialog = sender as UiSaveFileDialog;
            if ( oUiSaveFileDialog != null && oUiSaveFileDialog.m_shouldPreviewImage )
            {
                // The guard is lowered before PreviewImageHeight is written below, so the height
                // callback returns at once instead of deriving the width back and rendering a
                // second time.
                oUiSaveFileDialog.m_shouldPreviewImage = false;
                int nPrewviewWidth = oUiSaveFileDialog.PreviewImageWidth;
                int nPrewviewHeight;
                // UnStretch is nullable. Only an explicit true locks the aspect ratio; false or
                // null lets the two dimensions change independently.
                if ( oUiSaveFileDialog.UnStretch == true && oUiSaveFileDialog.UnStretch != null )
                {
                    // Example: source 1600x1200 and new width 400 give a height of floor(400 /
                    // 1600 * 1200) = 300.
                    nPrewviewHeight = ( int )Math.Floor( ( oUiSaveFileDialog.PreviewImageWidth * 1.0 ) / oUiSaveFileDialog.ImageSourceWidth * oUiSaveFileDialog.ImageSourceHeight );
                    oUiSaveFileDialog.PreviewImageHeight = nPrewviewHeight;
                }
                else
                {
                    nPrewviewHeight = oUiSaveFileDialog.PreviewImageHeight;
                }
                // Raised again before ShowPreviewImage, which returns early while the flag is
                // false.
                oUiSaveFileDialog.m_shouldPreviewImage = true;

                if ( oUiSaveFileDialog.UnStretch == true && oUiSaveFileDialog.UnStretch != null )
                {
                    // Only in aspect-locked mode are the dimensions copied into the settings,
                    // which are saved on close and restored by Init next time.
                    oUiSaveFileDialog.m_saveFileDialogSetting.ScaleWidth = nPrewviewWidth;
                    oUiSaveFileDialog.m_saveFileDialogSetting.ScaleHeight = nPrewviewHeight;
                }

                ShowPreviewImage( oUiSaveFileDialog, nPrewviewWidth, nPrewviewHeight );
            }
        } ) );
        public int PreviewImageWidth
        {
            get { return ( int )GetValue( PreviewImageWidthProperty ); }
            set { SetValue( PreviewImageWidthProperty, value ); }
        }

        /// <summary>
        /// Mirror of the width callback: with UnStretch on, the width is derived from the new
        /// height.
        /// </summary>
        public static readonly DependencyProperty PreviewImageHeightProperty = DependencyProperty.Register( "PreviewImageHeight", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0, ( sender, e ) =>
        {
            UiSaveFileDialog oUiSaveFileDialog = sender as UiSaveFileDialog;
            if ( oUiSaveFileDialog != null && oUiSaveFileDialog.m_shouldPreviewImage )
            {
                oUiSaveFileDialog.m_shouldPreviewImage = false;
                int nPrewviewWidth;
                int nPrewviewHeight = oUiSaveFileDialog.PreviewImageHeight;
                if ( oUiSaveFileDialog.UnStretch == true && oUiSaveFileDialog.UnStretch != null )
                {
                    // Example: source 1600x1200 and new height 150 give a width of floor(150 /
                    // 1200 * 1600) = 200.
                    nPrewviewWidth = ( int )Math.Floor( ( oUiSaveFileDialog.PreviewImageHeight * 1.0 ) / oUiSaveFileDialog.ImageSourceHeight * oUiSaveFileDialog.ImageSourceWidth );
                    oUiSaveFileDialog.PreviewImageWidth = nPrewviewWidth;
                }
                else
                {
                    nPrewviewWidth = oUiSaveFileDialog.PreviewImageWidth;
                }
                oUiSaveFileDialog.m_shouldPreviewImage = true;

                if ( oUiSaveFileDialog.UnStretch == true && oUiSaveFileDialog.UnStretch != null )
                {
                    oUiSaveFileDialog.m_saveFileDialogSetting.ScaleWidth = nPrewviewWidth;
                    oUiSaveFileDialog.m_saveFileDialogSetting.ScaleHeight = nPrewviewHeight;
                }

                ShowPreviewImage( oUiSaveFileDialog, nPrewviewWidth, nPrewviewHeight );
            }
        } ) );
        public int PreviewImageHeight
        {
            get { return ( int )GetValue( PreviewImageHeightProperty ); }
            set { SetValue( PreviewImageHeightProperty, value ); }
        }

        /// <summary>
        /// Width of the preview panel. A change shifts the dialog width through UpdateDialogWidth.
        /// </summary>
        public static readonly DependencyProperty PreviewImageAreaWidthProperty = DependencyProperty.Register( "PreviewImageAreaWidth", typeof( double ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0.0, ( sender, e ) =>
        {
            UpdateDialogWidth( sender as UiSaveFileDialog );
        } ) );
        public double PreviewImageAreaWidth
        {
            get { return ( double )GetValue( PreviewImageAreaWidthProperty ); }
            set { SetValue( PreviewImageAreaWidthProperty, value ); }
        }

        /// <summary>
        /// Guard shared by the width and height callbacks, Init, the selection handler and
        /// ShowPreviewImage. While it is false, dimension changes neither recompute the other
        /// dimension nor rebuild the preview.
        /// </summary>
        private bool m_shouldPreviewImage = true;
        /// <summary>
        /// Every temporary preview file gets this extension, whatever the source image format.
        /// </summary>
        private string m_tempImageExtension = ".jpg";
        /// <summary>
        /// Collapsed by default. Toggling it grows or shrinks the dialog by PreviewImageAreaWidth,
        /// and ShowPreviewImage renders only while it is Visible.
        /// </summary>
        public static readonly DependencyProperty PreviewImageVisibilityProperty = DependencyProperty.Register( "PreviewImageVisibility", typeof( Visibility ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( Visibility.Collapsed, ( sender, e ) =>
        {
            UpdateDialogWidth( sender as UiSaveFileDialog );
        } ) );
        public Visibility PreviewImageVisibility
        {
            get { return ( Visibility )GetValue( PreviewImageVisibilityProperty ); }
            set { SetValue( PreviewImageVisibilityProperty, value ); }
        }

        /// <summary>
        /// Pixel size of the selected source image. The selection handler writes it, and the width
        /// and height callbacks read it as the aspect ratio.
        /// </summary>
        public static readonly DependencyProperty ImageSourceWidthProperty = DependencyProperty.Register( "ImageSourceWidth", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0 ) );
        public int ImageSourceWidth
        {
            get { return ( int )GetValue( ImageSourceWidthProperty ); }
            set { SetValue( ImageSourceWidthProperty, value ); }
        }

        public static readonly DependencyProperty ImageSourceHeightProperty = DependencyProperty.Register( "ImageSourceHeight", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0 ) );
        public int ImageSourceHeight
        {
            get { return ( int )GetValue( ImageSourceHeightProperty ); }
            set { SetValue( ImageSourceHeightProperty, value ); }
        }

        /// <summary>
        /// Defaults to true, so preview sizing keeps the aspect ratio unless the caller clears it.
        /// </summary>
        public static readonly DependencyProperty UnStretchProperty = DependencyProperty.Register( "UnStretch", typeof( bool? ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( true ) );
        public bool? UnStretch
        {
            get { return ( bool? )GetValue( UnStretchProperty ); }
            set { SetValue( UnStretchProperty, value ); }
        }

        /// <summary>
        /// Lengths returned through out parameters by ImageHelper.GetCompressImage for the last
        /// rendered preview.
        /// </summary>
        public static readonly DependencyProperty PreviewImageSourceLengthProperty = DependencyProperty.Register( "PreviewImageSourceLength", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0 ) );
        public int PreviewImageSourceLength
        {
            get { return ( int )GetValue( PreviewImageSourceLengthProperty ); }
            set { SetValue( PreviewImageSourceLengthProperty, value ); }
        }

        public static readonly DependencyProperty PreviewImageDestLengthProperty = DependencyProperty.Register( "PreviewImageDestLength", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( 0 ) );
        public int PreviewImageDestLength
        {
            get { return ( int )GetValue( PreviewImageDestLengthProperty ); }
            set { SetValue( PreviewImageDestLengthProperty, value ); }
        }

        /// <summary>
        /// Built by the Filter setter. btnSave_Click derives the default extension from the Key of
        /// the selected entry.
        /// </summary>
        public static readonly DependencyProperty FilterListProperty = DependencyProperty.Register( "FilterList", typeof( ObservableCollection<KeyValuePair<string, string>> ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ObservableCollection<KeyValuePair<string, string>> FilterList
        {
            get { return ( ObservableCollection<KeyValuePair<string, string>> )GetValue( FilterListProperty ); }
            set { SetValue( FilterListProperty, value ); }
        }

        /// <summary>
        /// A valid index sends its pattern to the viewer and clears both the shown short name and
        /// the history list. An index outside FilterList, including the default -1, is ignored.
        /// </summary>
        public static readonly DependencyProperty FilterIndexProperty = DependencyProperty.Register( "FilterIndex", typeof( int ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( -1, ( sender, e ) =>
        {
            UiSaveFileDialog oUiSaveFileDialog = sender as UiSaveFileDialog;
            if ( oUiSaveFileDialog != null && e.Property.Name == "FilterIndex" )
            {
                int nIndex = ( int )e.NewValue;
                if ( nIndex >= 0 && nIndex < oUiSaveFileDialog.FilterList.Count )
                {
                    oUiSaveFileDialog.m_fileSystemViewer.Filter = oUiSaveFileDialog.FilterList[ nIndex ].Key;
                    oUiSaveFileDialog.ShortFileName = "";
                    oUiSaveFileDialog.HistoryFullNameList.Clear( );
                }
            }
        } ) );
        public int FilterIndex
        {
            get { return ( int )GetValue( FilterIndexProperty ); }
            set { SetValue( FilterIndexProperty, value ); }
        }

        /// <summary>
        /// Written only inside the dialog: by a file selection, and reset to empty when the filter
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ShortFileNameProperty = DependencyProperty.Register( "ShortFileName", typeof( string ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( "" ) );
        public string ShortFileName
        {
            get { return ( string )GetValue( ShortFileNameProperty ); }
            private set { SetValue( ShortFileNameProperty, value ); }
        }

        /// <summary>
        /// Collected full paths: the remembered save path from the settings, then each file
        /// selected in the viewer, without duplicates. Cleared when the filter changes.
        /// </summary>
        public static readonly DependencyProperty HistoryFullNameListProperty = DependencyProperty.Register( "HistoryFullNameList", typeof( ObservableCollection<string> ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( null ) );
        public ObservableCollection<string> HistoryFullNameList
        {
            get { return ( ObservableCollection<string> )GetValue( HistoryFullNameListProperty ); }
            set { SetValue( HistoryFullNameListProperty, value ); }
        }

        /// <summary>
        /// Central navigation value. The Loaded handler, tree selection, double-clicking a folder
        /// and Upper all set it, and the callback forwards any non-null value to the viewer's
        /// WorkingDirectory. btnSave_Click reads it as the target folder.
        /// </summary>
        public static readonly DependencyProperty DropdownPathProperty = DependencyProperty.Register( "DropdownPath", typeof( string ), typeof( UiSaveFileDialog ), new UIPropertyMetadata( "", ( sender, e ) =>
        {
            UiSaveFileDialog oUiSaveFileDialog = sender as UiSaveFileDialog;
            if(oUiSaveFileDialog != null && e.Property.Name == "DropdownPath")
            {
                string Value = (string)e.NewValue;
                if (Value != null)
                {
                    oUiSaveFileDialog.m_fileSystemViewer.WorkingDirectory = Value;
                }
            }
        } ) );
        public string DropdownPath
        {
            get { return ( string )GetValue( DropdownPathProperty ); }
            set { SetValue( DropdownPathProperty, value); }
        }

        #endregion Dependency Properties

        #region Init

        /// <summary>
        /// Order matters here. The settings are loaded before the view and preview size are
        /// applied. The collections are created before InitDirtionaryPath adds to
        /// HistoryFullNameList, and before the Filter setter or FilterIndex callback can clear
        /// them.
        /// </summary>
        private void Init( )
        {
            this.m_saveFileDialogSetting = new SaveFileDialogSetting( );
            this.m_fileSystemViewer.View = this.m_saveFileDialogSetting.View;
            // A saved size is restored only when both dimensions are positive. Otherwise both stay
            // 0, and the selection handler falls back to the source image size.
            if ( this.m_saveFileDialogSetting.ScaleHeight > 0 && this.m_saveFileDialogSetting.ScaleWidth > 0 )
            {
                // Lowered so that restoring one dimension neither rewrites the other nor tries to
                // render before anything is selected.
                this.m_shouldPreviewImage = false;
                this.PreviewImageWidth = this.m_saveFileDialogSetting.ScaleWidth;
                this.PreviewImageHeight = this.m_saveFileDialogSetting.ScaleHeight;
                this.m_shouldPreviewImage = true;
            }
            this.FilterList = new ObservableCollection<KeyValuePair<string, string>>( );
            this.HistoryFullNameList = new ObservableCollection<string>( );

            this.InitInterfaceIcon( );
            this.InitTreeViewComputerSystem( );
            this.InitDropdownComputerSystem( );
            // Runs inside the constructor. A caller that sets InitDirectory afterwards replaces
            // the remembered directory.
            this.InitDirtionaryPath( );

            this.m_fileSystemViewer.SelectedNameObjectChanged += new EventHandler<EventArgs>( m_fileSystemViewer_SelectedNameObjectChanged );
            this.m_fileSystemViewer.NameObjectDoubleClick += new EventHandler<EventArgs>( m_fileSystemViewer_NameObjectDoubleClick );

            // 设置初始查询目录.
            this.Loaded += new RoutedEventHandler( UiSaveFileDialog_Loaded );
            this.Closed += new EventHandler(UiSaveFileDialog_Closed);
        }

        /// <summary>
        /// 保存对话框设置.
        /// </summary>
        private void UiSaveFileDialog_Closed(object sender, EventArgs e)
        {
            // Stores the viewer's current view mode and any HistoryPath recorded by a confirmed
            // overwrite, then saves the settings.
            if (this.m_saveFileDialogSetting != null)
            {
                this.m_saveFileDialogSetting.View = this.m_fileSystemViewer.View;
                this.m_saveFileDialogSetting.SaveSetting();
            }
        }

        /// <summary>
        /// 设置初始查询目录.
        /// </summary>
        private void UiSaveFileDialog_Loaded( object sender, RoutedEventArgs e )
        {
            // Unsubscribes so the start directory is applied only on the first load.
            this.Loaded -= new RoutedEventHandler( UiSaveFileDialog_Loaded );

            // Without InitDirectory, the first fixed drive in DriveInfo.GetDrives order becomes
            // the start folder. If there is no fixed drive, DropdownPath stays empty and the
            // viewer is not navigated.
            if ( string.IsNullOrEmpty( this.InitDirectory ) )
            {
                DriveInfo[ ] oDrivers = DriveInfo.GetDrives( );
                if ( oDrivers != null && oDrivers.Length > 0 )
                {
                    foreach ( DriveInfo oDriver in oDrivers )
                    {
                        if ( oDriver.DriveType == DriveType.Fixed )
                        {
                            this.DropdownPath = oDriver.RootDirectory.FullName;
                            return;
                        }
                    }
                }
            }
            else
            {
                this.DropdownPath = this.InitDirectory;
            }
        }

        /// <summary>
        /// 初始化界面图标对象.
        /// </summary>
        private void InitInterfaceIcon( )
        {
            ImageSource oLargeIcon;
            ImageSource oSmallIcon;

            // Only the small icon of each pair is kept for the toolbar buttons.
            ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_UP );
            this.UpperIcon = oSmallIcon;

            ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_WINLOGO );
            this.ViewIcon = oSmallIcon;
        }

        /// <summary>
        /// 初始化电脑系统树节点.
        /// </summary>
        private void InitTreeViewComputerSystem( )
        {
            ObservableCollection<MyComputer> oMyComputerList = new ObservableCollection<MyComputer>( );
            //Step 1: 本地电脑
            MyComputer oLocalComputer;

            //Step 2: 逻辑盘符
            HDD oLogicalComputer;
            DriveInfo[ ] oDrivers;

            ImageSource oLargeIcon;
            ImageSource oSmallIcon;

            //Step 2: 本地电脑节点.
            ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_PC );
            // The computer node gets no Path. tvComSysBrowser_SelectedItemChanged skips MyComputer
            // nodes, so selecting it does not navigate.
            oLocalComputer = new MyComputer( )
            {
                ShortName = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.MyComputer", this ),
                LargeIcon = oLargeIcon,
                SmallIcon = oSmallIcon
            };

            //Step 3: 逻辑盘符.
            oDrivers = DriveInfo.GetDrives( );
            foreach ( DriveInfo oDriver in oDrivers )
            {
                // Only fixed drives are listed; removable, network and optical drives are skipped.
                // Each node's Path is the drive root, for example C:\.
                if ( oDriver.DriveType == DriveType.Fixed )
                {
                    ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_DRIVE );
                    oLogicalComputer = new HDD( )
                    {
                        ShortName = oDriver.Name,
                        Path = oDriver.RootDirectory.FullName,
                        LargeIcon = oLargeIcon,
                        SmallIcon = oSmallIcon,
                    };
                    oLocalComputer.LogicalDriverList.Add( oLogicalComputer );
                }
            }

            //Step 4: 桌面目录.
            ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_DESKTOP );
            // Desktop and Documents are added as HDD nodes beside the drives, so selecting them
            // navigates the same way a drive does.
            oLogicalComputer = new HDD( )
            {
                ShortName = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.DeskTop", this ),
                Path = Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ),
                LargeIcon = oLargeIcon,
                SmallIcon = oSmallIcon
            };

            oLocalComputer.LogicalDriverList.Add( oLogicalComputer );

            //Step 5: 文档目录.
            ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_MYDOCS2 );
            oLogicalComputer = new HDD( )
            {
                ShortName = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.MyDocument", this ),
                Path = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ),
                LargeIcon = oLargeIcon,
                SmallIcon = oSmallIcon
            };
            oLocalComputer.LogicalDriverList.Add( oLogicalComputer );

            oMyComputerList.Add( oLocalComputer );
            this.MyComputerList = oMyComputerList;
        }

        /// <summary>
        /// 初始化下拉菜单栏的节点对象.
        /// </summary>
        private void InitDropdownComputerSystem( )
        {
            // Unlike the tree, the dropdown lists only the computer and the fixed drives, without
            // Desktop or Documents, and each entry carries a Level.
            ObservableCollection<NameObject> oNameObjectList = new ObservableCollection<NameObject>( );

            MyComputer oLocalComputer;
            HDD oLogicalComputer;
            int nLevel = 0;
            DriveInfo[ ] oDrivers;
            ImageSource oLargeIcon;
            ImageSource oSmallIcon;

            ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_PC );
            oLocalComputer = new MyComputer( )
            {
                Level = nLevel,
                ShortName = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.MyComputer", this ),
                LargeIcon = oLargeIcon,
                SmallIcon = oSmallIcon
            };
            oNameObjectList.Add( oLocalComputer );

            oDrivers = DriveInfo.GetDrives( );
            // Incremented once before the loop, so every drive entry gets Level 1.
            nLevel++;
            foreach ( DriveInfo oDriver in oDrivers )
            {
                if ( oDriver.DriveType == DriveType.Fixed )
                {
                    ImageHelper.GetDirectoryIcon( out oLargeIcon, out oSmallIcon, IconTypeIndex.SHIL_LARGE_DRIVE );
                    oLogicalComputer = new HDD( )
                    {
                        ShortName = oDriver.Name,
                        Level = nLevel,
                        Path = oDriver.RootDirectory.FullName,
                        LargeIcon = oLargeIcon,
                        SmallIcon = oSmallIcon,
                    };
                    oNameObjectList.Add( oLogicalComputer );
                }
            }

            this.NameObjectList = oNameObjectList;
        }

        /// <summary>
        /// 记录上一次选择的目录路径.
        /// </summary>
        private void InitDirtionaryPath( )
        {
            // A remembered file is used only if it still exists. Its full path seeds the history
            // list and its folder becomes InitDirectory for the Loaded handler.
            if ( File.Exists( this.m_saveFileDialogSetting.HistoryPath ) )
            {
                FileInfo oInfo = new FileInfo( this.m_saveFileDialogSetting.HistoryPath );
                this.HistoryFullNameList.Add( oInfo.FullName );
                this.InitDirectory = oInfo.DirectoryName;
            }
        }

        #endregion Init

        #region 方法

        /// <summary>
        /// Changes the window width relative to its current value instead of setting an absolute
        /// one. Example: width 800 and area 250 give 1050 when the panel becomes Visible and 550
        /// when it becomes Collapsed. The result is clamped at 0.
        /// </summary>
        private static void UpdateDialogWidth( UiSaveFileDialog UiSaveFileDialog )
        {
            if ( UiSaveFileDialog != null )
            {
                Visibility nVisibility = UiSaveFileDialog.PreviewImageVisibility;
                double nWidth = UiSaveFileDialog.Width;
                if ( nVisibility == Visibility.Collapsed )
                {
                    nWidth -= UiSaveFileDialog.PreviewImageAreaWidth;
                }
                else
                {
                    nWidth += UiSaveFileDialog.PreviewImageAreaWidth;
                }
                if ( nWidth < 0 )
                {
                    nWidth = 0;
                }
                UiSaveFileDialog.Width = nWidth;
            }
        }

        /// <summary>
        /// Double-click action. A non-file entry navigates through DropdownPath. An existing file
        /// asks the overwrite question and, on OK, becomes FileName and HistoryPath and closes the
        /// dialog. A file entry whose path no longer exists does nothing.
        /// </summary>
        private void OpenFile( )
        {
            NameObject oNameObject = this.m_fileSystemViewer.SelectedNameObject;
            if ( oNameObject != null )
            {
                if ( oNameObject.NameObjectType == NameObjectType.File )
                {
                    if ( File.Exists( oNameObject.Path ) )
                    {
                        string contents = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.ExistFileQuestion", this );
                        // The answer arrives in the callback, so the result and close happen only
                        // inside it.
                        UiMessageBox.ShowDialog( contents, ( dialog ) =>
                        {
                            if ( dialog == DialogResult.OK )
                            {
                                this.FileName = oNameObject.Path;
                                this.m_saveFileDialogSetting.HistoryPath = oNameObject.Path;
                                this.DialogResult = DialogResult.OK;
                            }
                        } );
                    }
                }
                else
                {
                    this.DropdownPath = oNameObject.Path;
                }
            }
        }

        #endregion 方法

        #region 事件处理程序

        /// <summary>
        /// 双击事件处理程序.
        /// </summary>
        private void m_fileSystemViewer_NameObjectDoubleClick( object sender, EventArgs e )
        {
            this.OpenFile( );
        }

        /// <summary>
        /// 非双击事件处理程序.
        /// </summary>
        private void m_fileSystemViewer_SelectedNameObjectChanged( object sender, EventArgs e )
        {
            // Single-selection path. It records the file in the history, shows its short name and,
            // for files ImageHelper.IsImage accepts, sizes and renders a preview.
            NameObject oNameObject = this.m_fileSystemViewer.SelectedNameObject;
            if ( oNameObject != null )
            {
                if ( oNameObject.NameObjectType == NameObjectType.File )
                {
                    if ( !this.HistoryFullNameList.Contains( oNameObject.Path ) )
                    {
                        this.HistoryFullNameList.Add( oNameObject.Path );
                    }
                    this.ShortFileName = oNameObject.ShortName;
                    if ( ImageHelper.IsImage( oNameObject.Path ) )
                    {
                        int nSourceWidth = 0;
                        int nSourceHeight = 0;
                        int nPreviewWidth = 0;
                        int nPreviewHeight = 0;

                        // The source size is stored before the preview dimensions change, because
                        // the width and height callbacks read ImageSourceWidth and
                        // ImageSourceHeight.
                        ImageHelper.GetImageWidthAndHeight( oNameObject.Path, out nSourceWidth, out nSourceHeight );

                        this.ImageSourceWidth = nSourceWidth;
                        this.ImageSourceHeight = nSourceHeight;
                        // The guard stays lowered while both dimensions are assigned below. The
                        // callbacks then neither derive one from the other nor render twice, and
                        // one explicit render follows.
                        this.m_shouldPreviewImage = false;

                        nPreviewWidth = this.PreviewImageWidth;
                        nPreviewHeight = this.PreviewImageHeight;
                        // With no usable preview size yet, the source size is the starting point.
                        // Example: a first image of 1600x1200 with a 0x0 preview starts at
                        // 1600x1200.
                        if ( nPreviewWidth <= 0 || nPreviewHeight <= 0 )
                        {
                            nPreviewWidth = nSourceWidth;
                            nPreviewHeight = nSourceHeight;
                        }

                        if ( this.UnStretch == true && this.UnStretch != null )
                        {
                            // Keeps the current preview width and derives the height from the
                            // source ratio. Example: preview 400x400 and source 1600x1200 give
                            // 400x300.
                            DeterminePreviewImageWidthAndHeight( nSourceWidth, nSourceHeight, ref nPreviewWidth, ref nPreviewHeight );
                        }

                        this.PreviewImageWidth = nPreviewWidth;
                        this.PreviewImageHeight = nPreviewHeight;

                        this.m_shouldPreviewImage = true;
                        ShowPreviewImage( this, this.PreviewImageWidth, this.PreviewImageHeight );
                    }
                }
            }
        }

        /// <summary>
        /// 显示预览图片.
        /// </summary>
        /// <param name="UiSaveFileDialog">当前对象.</param>
        private static void ShowPreviewImage( UiSaveFileDialog UiSaveFileDialog, int destWidth, int destHeight )
        {
            // Renders only while the panel is Visible and no other preview update is running. The
            // guard is held for the whole call and restored in finally, so an exception from file
            // or image work still leaves later previews enabled.
            if ( UiSaveFileDialog != null && UiSaveFileDialog.PreviewImageVisibility == Visibility.Visible && UiSaveFileDialog.m_shouldPreviewImage )
            {
                UiSaveFileDialog.m_shouldPreviewImage = false;
                try
                {
                    NameObject oNameObject = UiSaveFileDialog.m_fileSystemViewer.SelectedNameObject;
                    if ( oNameObject != null && oNameObject.NameObjectType == NameObjectType.File && ImageHelper.IsImage( oNameObject.Path ) )
                    {
                        //删除之前预览图片生成的临时图片
                        if ( File.Exists( UiSaveFileDialog.TempImagePath ) )
                        {
                            File.SetAttributes( UiSaveFileDialog.TempImagePath, FileAttributes.Normal );
                            File.Delete( UiSaveFileDialog.TempImagePath );
                        }

                        // The temporary name is the source name with the fixed extension, placed
                        // in the cache folder. Example: photo.png becomes photo.jpg there.
                        UiSaveFileDialog.TempImagePath = System.IO.Path.Combine( UiServices.Path.CachePath, System.IO.Path.GetFileNameWithoutExtension( oNameObject.Path ) + UiSaveFileDialog.m_tempImageExtension );
                        int nSourceLength, nDestLength;
                        // The thumbnail is loaded only when compression succeeds. The two lengths
                        // are published either way.
                        if ( ImageHelper.GetCompressImage( oNameObject.Path, UiSaveFileDialog.TempImagePath, destWidth, destHeight, out nSourceLength, out nDestLength ) )
                        {
                            UiSaveFileDialog.PreviewImage = ImageHelper.GetThumbnailImage( UiSaveFileDialog.TempImagePath, 250, 250 );
                        }
                        UiSaveFileDialog.PreviewImageSourceLength = nSourceLength;
                        UiSaveFileDialog.PreviewImageDestLength = nDestLength;
                    }
                }
                finally
                {
                    if ( UiSaveFileDialog != null )
                    {
                        UiSaveFileDialog.m_shouldPreviewImage = true;
                    }
                }
            }
        }

        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Builds the target path from the current folder, the typed name and the selected filter's
        /// extension, then accepts the path or asks before overwriting.
        /// </summary>
        private void btnSave_Click( object sender, RoutedEventArgs e )
        {
            string strDrectory = this.DropdownPath;
            // Adds a separator so that, for example, C:\Docs and report join as C:\Docs\report.
            if ( !strDrectory.EndsWith( "\\" ) )
                strDrectory += "\\";

            string fileName = strDrectory + this.cmbFileName.Text;

            string fileEndWith = "";
            // The greedy regex removes everything before the last dot, and the result is
            // lowercased. Example: *.JPG gives .jpg, *.* gives .*, and *.jpg;*.png gives .png.
            if ( this.FilterIndex >= 0 && this.FilterList.Count > 0 )
                fileEndWith = System.Text.RegularExpressions.Regex.Replace( this.FilterList[ this.FilterIndex ].Key, @"^.*(?=\.)", "" ).ToLower( );

            // With no filter selected (FilterIndex -1 or an empty FilterList), the click does
            // nothing.
            if ( string.IsNullOrEmpty( fileEndWith ) )
                return;

            // The extension is appended unless the pattern keeps a wildcard or the name already
            // ends with it. Example: with *.jpg, photo becomes photo.jpg, photo.JPG is kept, and
            // photo.png becomes photo.png.jpg.
            if ( !fileEndWith.Contains( "*" ) && ( fileName.LastIndexOf( '.' ) == -1 || System.IO.Path.GetExtension( fileName ).ToLower( ) != fileEndWith ) )
                fileName += fileEndWith;

            // An existing target triggers a Yes/No overwrite question, and only Yes accepts it. A
            // path that does not exist yet is accepted directly.
            if ( System.IO.File.Exists( fileName ) )
            {
                string contents = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.ExistFileQuestion", this );
                string caption = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.Tip", this );
                int buttons = ( int )UiMessageButtons.YesNo;

                UiMessageBox.ShowDialog( contents, caption, ( UiMessageButtons )buttons, ( dialog ) =>
                {
                    if ( dialog == DialogResult.Yes )
                    {
                        this.FileName = fileName;
                        this.m_saveFileDialogSetting.HistoryPath = fileName;
                        this.DialogResult = DialogResult.OK;
                    }
                } );
            }
            else
            {
                this.FileName = fileName;
                this.DialogResult = DialogResult.OK;
            }
        }

        private void btnUpper_Click(object sender, RoutedEventArgs e)
        {
            this.Upper();
        }

        /// <summary>
        /// Keeps previewWidth and sets previewHeight from the source ratio, truncating toward zero.
        /// Example: source 1000x750 and width 300 give a height of 225. Nonpositive source or
        /// preview sizes leave both values unchanged.
        /// </summary>
        private void DeterminePreviewImageWidthAndHeight( double sourceWidth, double sourceHeight, ref int previewWidth, ref int previewHeight )
        {
            if ( sourceWidth > 0 && sourceHeight > 0 )
            {
                if ( previewWidth > 0 && previewHeight > 0 )
                {
                    double dScaleWidth = ( previewWidth * 1.0 ) / sourceWidth;

                    previewHeight = ( int )( dScaleWidth * sourceHeight );
                }
            }
        }

        /// <summary>
        /// 转到上一级目录.
        /// </summary>
        public void Upper( )
        {
            // A root such as C:\ has no parent and stays where it is. A working directory that no
            // longer exists is ignored.
            if ( Directory.Exists( this.m_fileSystemViewer.WorkingDirectory ) )
            {
                DirectoryInfo dir = new DirectoryInfo( this.m_fileSystemViewer.WorkingDirectory );
                DirectoryInfo parentDir = dir.Parent;
                if ( parentDir != null )
                {
                    this.DropdownPath = parentDir.FullName;
                }
            }
        }

        private void tvComSysBrowser_SelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e )
        {
            NameObject oNameObject = e.NewValue as NameObject;
            // Tree nodes with a path navigate. The MyComputer root and nodes with an empty Path
            // are skipped.
            if ( oNameObject != null && oNameObject.NameObjectType != NameObjectType.MyComputer && oNameObject.Path != "" )
            {
                this.DropdownPath = oNameObject.Path;
            }
        }

        /// <summary>
        /// Builds a fresh three-item view menu on every right-click and opens it on the dialog. It
        /// is detached once closed, so the dialog keeps no standing context menu. The chosen view
        /// is saved on close by UiSaveFileDialog_Closed.
        /// </summary>
        private void btnChangeView_PreviewMouseRightButtonDown( object sender, MouseButtonEventArgs e )
        {
            ContextMenu menu = new ContextMenu( );
            MenuItem oMenuItem = new MenuItem( );
            oMenuItem.Header = MultiLanguageHelper.GetMultiLanguage( "UiSaveFileDialog.LargeIcon", this );
            oMenuItem.Click += ( senderX, eX ) =>
            {
                this.m_fileSystemViewer.View = FileInfoView.LargeIcon;
            };
            menu.Items.Add( oMenuItem );

            oMenuItem = new MenuItem( );
            oMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("UiSaveFileDialog.SmallIcon", this);
            oMenuItem.Click += ( senderX, eX ) =>
            {
                this.m_fileSystemViewer.View = FileInfoView.SmallIcon;
            };
            menu.Items.Add( oMenuItem );

            oMenuItem = new MenuItem( );
            oMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("UiSaveFileDialog.DetailInfo", this);
            oMenuItem.Click += ( senderX, eX ) =>
            {
                this.m_fileSystemViewer.View = FileInfoView.Detail;
            };
            menu.Items.Add( oMenuItem );

            this.ContextMenu = menu;
            menu.IsOpen = true;

            menu.Closed += ( senderX, eX ) =>
            {
                this.ContextMenu = null;
            };
        }

        #endregion 事件处理程序
    }
}
