/*
 * Extends Button with three image properties for normal, hovered and pressed states plus a
 * NineGrid thickness, all stored as dependency properties so styles and bindings can set them. The
 * static constructor points WPF at a style keyed to this class, which the App assembly's ThemeInfo
 * places in Themes/Generic.xaml. Background and BorderBrush are re-declared only to hide them from
 * the designer's property grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelneTro.Utility;

namespace WelneTro.DeviceManagerTool
{
	public class MXButton : Button
	{
		#region public & private field

		/// <summary>
		/// 默认背景图片标识
		/// </summary>
		[System.ComponentModel.Category("自定义属性")]
		[System.ComponentModel.Description("获取或设置控件默认背景图片")]
		public static readonly DependencyProperty NormalImgaeProperty = DependencyProperty.Register("NormalImgae", typeof(ImageSource), typeof(MXButton));
		/// <summary>
		/// 鼠标悬停背景图片标识
		/// </summary>
		[System.ComponentModel.Category("自定义属性")]
		[System.ComponentModel.Description("获取或设置控件鼠标悬停时背景图片")]
		public static readonly DependencyProperty MouseOverImageProperty = DependencyProperty.Register("MouseOverImage", typeof(ImageSource), typeof(MXButton));
		/// <summary>
		/// 鼠标按下背景图片标识
		/// </summary>
		[System.ComponentModel.Category("自定义属性")]
		[System.ComponentModel.Description("获取或设置控件按下时背景图片")]
		public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(MXButton));
        /// <summary>
        /// 背景图片九宫格切图标识
        /// </summary>
        [System.ComponentModel.Category("自定义属性")]
        [System.ComponentModel.Description("获取或设置控件背景图片九宫格切图")]
        public static readonly DependencyProperty NineGridProperty = DependencyProperty.Register("NineGrid", typeof(Thickness), typeof(MXButton), new PropertyMetadata(new Thickness(0)));

		#endregion

		#region [注册 Button样式]

		/// <summary>
		/// Runs once per type; without this override the plain Button default style would be looked
		/// up, so templates written for MXButton in Generic.xaml would never apply.
		/// </summary>
		static MXButton()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MXButton), new FrameworkPropertyMetadata(typeof(MXButton)));            
		}
		#endregion

		#region public & private property

		/// <summary>
		/// 获取或设置控件默认背景图片
		/// </summary>
		[System.ComponentModel.Category("自定义属性")]
		[System.ComponentModel.Description("获取或设置控件默认背景图片")]
		public ImageSource NormalImgae
		{
			get
			{
				// XAML parsing, bindings and styles read and write the dependency property
				// directly through GetValue and SetValue, bypassing these CLR wrappers, so logic
				// added to any getter or setter here would be skipped in those cases.
				return (ImageSource)GetValue(NormalImgaeProperty);
			}
			set
			{
				SetValue(NormalImgaeProperty, value);
			}
		}
		/// <summary>
		/// 获取或设置控件鼠标悬停时背景图片
		/// </summary>
		[System.ComponentModel.Category("自定义属性")]
		[System.ComponentModel.Description("获取或设置控件鼠标悬停时背景图片")]
		public ImageSource MouseOverImage
		{
			get
			{
				return (ImageSource)GetValue(MouseOverImageProperty);
			}
			set
			{
				SetValue(MouseOverImageProperty, value);
			}
		}
		/// <summary>
		/// 获取或设置控件按下时背景图片
		/// </summary>
		[System.ComponentModel.Category("自定义属性")]
		[System.ComponentModel.Description("获取或设置控件按下时背景图片")]
		public ImageSource PressedImage
		{
			get
			{
				return (ImageSource)GetValue(PressedImageProperty);
			}
			set
			{
				SetValue(PressedImageProperty, value);
			}
		}

        /// <summary>
        /// 获取或设置控件背景图片九宫格切图
        /// </summary>
        [System.ComponentModel.Category("自定义属性")]
        [System.ComponentModel.Description("获取或设置控件背景图片九宫格切图")]
        public Thickness NineGrid
        {
            get
            {
                // NineGrid defaults to Thickness(0) from its registration metadata, while the
                // three image properties were registered without a default and read null until
                // set.
                return (Thickness)GetValue(NineGridProperty);
            }
            set
            {
                SetValue(NineGridProperty, value);
            }
        }
		#endregion

		#region [override 父类属性]

		/// <summary>
		/// The 'new' modifier and Browsable(false) only hide the member from the designer; both
		/// accessors still forward to the base property, so code holding a plain Button reference
		/// sees the same value.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public new Brush Background
		{
			get { return base.Background; }
			set { base.Background = value; }
		}
		[System.ComponentModel.Browsable(false)]
		public new Brush BorderBrush
		{
			get { return base.BorderBrush; }
			set { base.BorderBrush = value; }
		}
		#endregion
	}
}
