using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace WelneTro.HelpManager
{
    /// <summary>
    /// 帮助浏览控件
    /// 帮助文件格式：&lt;Root HelpTitle="标题"&gt;&lt;HelpItem Title="" Describe="" ImagePath="" OpenFile="" /&gt;...&lt;/Root&gt;，
    /// ImagePath 与 OpenFile 相对于帮助文件所在目录。
    /// 帮助项按行排列，行间方向交替（蛇形），项之间用箭头连接，加载后依次淡入显示。
    /// </summary>
    public class HelpBrowse : UserControl
    {
        /// <summary>
        /// 双击帮助项
        /// </summary>
        public event EventHandler<MouseHelpItemEventArgs> MouseDoubleHelpItemHandler;

        private readonly StackPanel m_rowsPanel = new StackPanel();
        private readonly List<HelpItem> m_items = new List<HelpItem>();
        /// <summary>
        /// 已订阅显示完成事件的帮助项（HelpItem.ShowItem 每次调用都会再订阅一次，所以每项只用它订阅一次）
        /// </summary>
        private readonly HashSet<HelpItem> m_subscribedItems = new HashSet<HelpItem>();
        private int m_columnCount;

        public HelpBrowse()
        {
            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_rowsPanel.Orientation = Orientation.Vertical;
            scrollViewer.Content = m_rowsPanel;
            Content = scrollViewer;

            Loaded += new RoutedEventHandler(HelpBrowse_Loaded);
            SizeChanged += new SizeChangedEventHandler(HelpBrowse_SizeChanged);
        }

        /// <summary>
        /// 当前帮助文件的标题
        /// </summary>
        public string HelpTitle { get; private set; }

        /// <summary>
        /// 当前帮助文件所在目录（以目录分隔符结尾）
        /// </summary>
        public string LoadPath { get; private set; }

        /// <summary>
        /// 加载帮助文件
        /// </summary>
        /// <param name="xmlPath">帮助文件路径</param>
        /// <param name="isFirstLoad">首次加载时控件尚未布局，排列在控件加载后进行；否则由调用者调用 CalculateItem</param>
        /// <returns>文件不存在或格式错误时返回 false，当前内容不变</returns>
        public bool LoadXML(string xmlPath, bool isFirstLoad)
        {
            if (string.IsNullOrEmpty(xmlPath) || !File.Exists(xmlPath))
            {
                return false;
            }

            XElement root;
            try
            {
                root = XDocument.Load(xmlPath).Root;
            }
            catch (Exception)
            {
                return false;
            }

            string loadPath = Path.GetDirectoryName(Path.GetFullPath(xmlPath)) + Path.DirectorySeparatorChar;
            List<HelpItem> items = new List<HelpItem>();
            foreach (XElement element in root.Elements("HelpItem"))
            {
                HelpInfo info = new HelpInfo();
                info.m_strTitle = (string)element.Attribute("Title") ?? string.Empty;
                info.m_strDescribe = (string)element.Attribute("Describe") ?? string.Empty;
                info.m_strOpenFile = (string)element.Attribute("OpenFile") ?? string.Empty;
                string imagePath = (string)element.Attribute("ImagePath");
                if (!string.IsNullOrEmpty(imagePath))
                {
                    info.m_strImagePath = Path.Combine(loadPath, imagePath);
                }

                HelpItem item = new HelpItem();
                item.SetHelpInfo(info);
                item.HelpXmlPath = xmlPath;
                item.MouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);
                items.Add(item);
            }

            HelpTitle = (string)root.Attribute("HelpTitle") ?? string.Empty;
            LoadPath = loadPath;
            m_items.Clear();
            m_items.AddRange(items);
            m_subscribedItems.Clear();
            m_columnCount = 0;
            if (isFirstLoad)
            {
                m_rowsPanel.Children.Clear();
            }
            return true;
        }

        /// <summary>
        /// 按当前宽度排列帮助项并依次显示
        /// </summary>
        public void CalculateItem()
        {
            double itemWidth = 150 + 10 + HelpLine.DefaultWidth;
            int columnCount = Math.Max(1, (int)((ActualWidth + HelpLine.DefaultWidth) / itemWidth));
            m_columnCount = columnCount;

            foreach (StackPanel row in m_rowsPanel.Children)
            {
                row.Children.Clear();
            }
            m_rowsPanel.Children.Clear();

            StackPanel rowPanel = null;
            for (int i = 0; i < m_items.Count; i++)
            {
                int rowIndex = i / columnCount;
                if (i % columnCount == 0)
                {
                    if (rowPanel != null)
                    {
                        // 换行箭头放在上一行末尾一侧
                        HelpLine downLine = new HelpLine();
                        downLine.ArrowsDirection = HelpLine.Direction.Bottom;
                        downLine.HorizontalAlignment = (rowIndex % 2 == 1) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                        downLine.Margin = new Thickness(50, 0, 50, 0);
                        m_rowsPanel.Children.Add(WrapLine(downLine));
                        m_items[i - 1].SetNextLine(downLine);
                    }
                    rowPanel = new StackPanel();
                    rowPanel.Orientation = Orientation.Horizontal;
                    // 偶数行从左到右，奇数行从右到左
                    rowPanel.FlowDirection = (rowIndex % 2 == 0) ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
                    rowPanel.HorizontalAlignment = (rowIndex % 2 == 0) ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                    m_rowsPanel.Children.Add(rowPanel);
                }
                else
                {
                    HelpLine line = new HelpLine();
                    line.VerticalAlignment = VerticalAlignment.Center;
                    rowPanel.Children.Add(line);
                    m_items[i - 1].SetNextLine(line);
                }
                rowPanel.Children.Add(m_items[i]);
            }
            if (m_items.Count > 0)
            {
                m_items[m_items.Count - 1].SetNextLine(null);
            }

            // 第一项加载完成后开始逐项显示
            if (m_items.Count > 0)
            {
                HelpItem first = m_items[0];
                if (first.IsLoaded)
                {
                    ShowItem(first);
                }
                else
                {
                    RoutedEventHandler handler = null;
                    handler = delegate(object sender, RoutedEventArgs e)
                    {
                        first.Loaded -= handler;
                        ShowItem(first);
                    };
                    first.Loaded += handler;
                }
            }
        }

        /// <summary>
        /// 显示一个帮助项，完成后显示下一项
        /// </summary>
        private void ShowItem(HelpItem item)
        {
            if (m_subscribedItems.Add(item))
            {
                item.ShowItem(ShowEffect.ShowEffect_Fadeout, item_ShowCompleted);
            }
            else
            {
                item.ShowItemV2(ShowEffect.ShowEffect_Fadeout);
            }
        }

        /// <summary>
        /// 换行箭头单独占一行
        /// </summary>
        private static StackPanel WrapLine(HelpLine line)
        {
            StackPanel panel = new StackPanel();
            panel.HorizontalAlignment = line.HorizontalAlignment;
            panel.Children.Add(line);
            return panel;
        }

        /// <summary>
        /// 一项显示完成后显示下一项
        /// </summary>
        private void item_ShowCompleted(object sender, ShowCompleEventArgs e)
        {
            int index = m_items.IndexOf(e.Item);
            if (index >= 0 && index + 1 < m_items.Count)
            {
                ShowItem(m_items[index + 1]);
            }
        }

        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HelpItem item = sender as HelpItem;
            EventHandler<MouseHelpItemEventArgs> handler = MouseDoubleHelpItemHandler;
            if (item != null && handler != null)
            {
                handler(this, new MouseHelpItemEventArgs(item));
            }
        }

        void HelpBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            CalculateItem();
        }

        void HelpBrowse_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 只有每行可容纳的项数变化时才重新排列
            if (IsLoaded && e.WidthChanged)
            {
                double itemWidth = 150 + 10 + HelpLine.DefaultWidth;
                int columnCount = Math.Max(1, (int)((ActualWidth + HelpLine.DefaultWidth) / itemWidth));
                if (columnCount != m_columnCount)
                {
                    CalculateItem();
                }
            }
        }
    }
}
