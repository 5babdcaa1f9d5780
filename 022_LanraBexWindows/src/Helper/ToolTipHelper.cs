/*
 * Shows a popup at the mouse while the pointer moves over a watched control and a predicate
 * accepts the position, and hides it as soon as the predicate rejects a position. Leaving the
 * control while the popup is open starts a 100 ms timer. When the timer fires, the popup closes
 * unless the pointer has moved onto it, which the popup's own enter and leave handlers record in
 * m_isMouseOver. Leaving the popup closes it at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Timers;

namespace LanraBex.Windows.Helper
{
    public class ToolTipHelper
    {
        private Popup m_toolTip = new Popup()
        {
            AllowsTransparency = true,
            Placement = PlacementMode.Mouse,
            PopupAnimation = PopupAnimation.Slide,
            VerticalOffset = -17,
        };

        private Control m_testControl;

        private Control m_toolTipContent;

        private Point m_toolTipStartPoint;

        /// <summary>
        /// Receives the position relative to the control; it defaults to always true and must not
        /// be null, because the move handler calls it unconditionally.
        /// </summary>
        public Func<Point, bool> ShouldShowToolTipFunc { get; set; }

        private bool m_isMouseOver = false;

        public Control TestControl
        {
            get { return m_testControl; }
            // Unhooks the old control before hooking the new one, so replacing or clearing the
            // control never leaves two controls driving one popup.
            set
            {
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
                        // PreviewMouseMove tunnels, so moves are seen even when a child element
                        // handles the mouse event.
                        m_testControl.PreviewMouseMove += TestControl_MouseMove;
                        m_testControl.MouseLeave += TestControl_MouseLeave;
                    }
                }
            }
        }

        void TestControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_toolTip.IsOpen)
            {                
                // A new timer is made on each leave while the popup is open; the delay gives the
                // pointer time to reach the popup before the check runs.
                Timer timer = new Timer(100);//创建一个单调的计时器，100ms后过期
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the close is posted to the application dispatcher; Stop
        /// is needed because System.Timers.Timer repeats by default.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!m_isMouseOver)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    m_toolTip.IsOpen = false;
                }));
            }
            (sender as Timer).Stop();
        }

        void TestControl_MouseMove(object sender, MouseEventArgs e)
        {
            var controlPoint = e.GetPosition(sender as Control);
            if (ShouldShowToolTipFunc(controlPoint))
            {
                // Opening only when closed avoids setting IsOpen again on every move over the
                // control.
                if (!m_toolTip.IsOpen)
                {
                    this.OpenToolTip(controlPoint);
                }
            }
            else
            { 
                m_toolTip.IsOpen = false;
            }
        }

        public Control ToolTipContent
        {
            get { return m_toolTipContent; }
            set
            {
                if (m_toolTipContent != value)
                {
                    m_toolTipContent = value;
                    // The content is shown by becoming the popup's single child.
                    m_toolTip.Child = m_toolTipContent;
                }
            }
        }

        private void OpenToolTip(Point point)
        {
            m_toolTip.IsOpen = true;
            m_toolTipStartPoint = point;
        }

        public ToolTipHelper()
        {
            this.ShouldShowToolTipFunc = point => true;
            m_toolTip.MouseEnter += m_toolTip_MouseEnter;
            m_toolTip.MouseLeave += m_toolTip_MouseLeave;            
        }

        void m_toolTip_MouseLeave(object sender, MouseEventArgs e)
        {
            m_isMouseOver = false;
            m_toolTip.IsOpen = false;
        }  

        void m_toolTip_MouseEnter(object sender, MouseEventArgs e)
        {            
            m_isMouseOver = true;            
        }

        public void StartToolTipCloseChecker()
        {
            
        }

        public void StopToolTipCloseChecker()
        {
           
        }
    }    
}
