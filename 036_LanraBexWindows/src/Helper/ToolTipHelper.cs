/*
 * Shows a popup at the mouse while the pointer moves over a watched control, for as long as
 * ShouldShowToolTipFunc returns true for the pointer position. Mouse moves over the control open
 * or close the popup. Leaving the popup closes it at once. Leaving the control starts a 100 ms
 * check that closes the popup unless the pointer has moved onto it. The flag m_isMouseOver carries
 * that state from the popup's enter and leave events to the timer callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Timers;

namespace LanraBex.Windows.Helper
{
    public class ToolTipHelper
    {
        private Control m_testControl = null;
        /// <summary>
        /// 设置需要测试不同的测试控件
        /// </summary>
        public Control TestControl
        {
            get
            {
                return m_testControl;
            }
            set
            {
                // Handlers are removed from the old control before the new one is hooked. Without
                // this, the old control would keep driving the popup, and reassigning the same
                // control would not double-subscribe.
                if (m_testControl != value)
                {
                    if (m_testControl != null)
                    {
                        m_testControl.PreviewMouseMove -= TestControl_MouseMove;
                        m_testControl.MouseLeave -= TestControl_MouseLeave;
                    }
                    m_testControl = value;
                    if (value != null)
                    {
                        m_testControl.PreviewMouseMove += new MouseEventHandler(TestControl_MouseMove);
                        m_testControl.MouseLeave += new MouseEventHandler(TestControl_MouseLeave);
                    }
                }
            }
        }
        private Control m_toolTipContent;
        private Point m_toolTipStartPoint;
        /// <summary>
        /// The popup is placed at the mouse and lifted 17 units up.
        /// </summary>
        private Popup m_toolTip = new Popup()
        {
            AllowsTransparency = true,
            Placement = PlacementMode.Mouse,
            PopupAnimation = PopupAnimation.Slide,
            VerticalOffset = -17
        };
        public Func<Point, bool> ShouldShowToolTipFunc { get; set; }

        public ToolTipHelper()
        {
            // By default the popup shows for every position until a caller replaces the predicate.
            ShouldShowToolTipFunc = new Func<Point, bool>((point) => { return true; });
            m_toolTip.MouseEnter += new MouseEventHandler(m_toolTip_MouseEnter);
            m_toolTip.MouseLeave += new MouseEventHandler(m_toolTip_MouseLeave);
        }

        void m_toolTip_MouseLeave(object sender, MouseEventArgs e)
        {
            this.m_isMouseOver = false;
            m_toolTip.IsOpen = false;
        }

        void m_toolTip_MouseEnter(object sender, MouseEventArgs e)
        {
            this.m_isMouseOver = true;
        }


        public void StartToolTipCloseChecker()
        {

        }

        public void StopToolTipCloseChecker()
        {

        }

        private void TestControl_MouseLeave(object sender, MouseEventArgs e)
        {           
            if (m_toolTip.IsOpen)
            {
                // Each leave while the popup is open starts a new timer. This gives the pointer
                // 100 ms to reach the popup before the close check runs.
                Timer timer = new Timer();
                timer.Interval = 100;
                timer.Elapsed += timer_Elapsed;
                timer.Start();
            }
        }

        private bool m_isMouseOver;
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!m_isMouseOver)
            {
                // Elapsed from System.Timers runs off the UI thread, so closing the popup is
                // marshalled through the application dispatcher.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    m_toolTip.IsOpen = false;
                }));
            }
            (sender as Timer).Stop();

        }

        private void TestControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The position is relative to the watched control, and that is the point the predicate
            // receives.
            Point point = e.GetPosition(sender as Control);
            var func = ShouldShowToolTipFunc.Invoke(point);
            if (func)
            {
                if (!m_toolTip.IsOpen)
                {
                    OpenToolTip(point);
                }
                //提示框已经打开,不再走下边的逻辑
                return;
            }
            // Reached only when the predicate returns false, so the popup closes as the pointer
            // moves onto an area that should not show it.
            m_toolTip.IsOpen = false;
        }

        public Control ToolTipContent
        {
            get
            {
                return m_toolTipContent;
            }
            set
            {
                if (m_toolTipContent != value)
                {
                    m_toolTipContent = value;
                    // The content becomes the popup's child, so it is what the popup displays.
                    m_toolTip.Child = m_toolTipContent;
                }
            }
        }

        private void OpenToolTip(Point point)
        {
            m_toolTip.IsOpen = true;
            m_toolTipStartPoint = point;
        }
    }
}
