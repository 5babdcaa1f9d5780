using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using System.Windows.Threading;
namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// A basic circular progress indicator control with some nice animation when visible
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        /// <summary>
        /// 定时刷新UI
        /// </summary>
        private readonly DispatcherTimer animationTimer;

        /// <summary>
        /// 进度条起始值
        /// </summary>
        private double m_MinValue;
        /// <summary>
        /// 进度条终止值
        /// </summary>
        private double m_MaxValue;
        /// <summary>
        /// 当前进度条的值
        /// </summary>
        private double m_Value;
        /// <summary>
        /// 进度条每次增加值
        /// </summary>
        private double m_Step;
        #region Proprties
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text 
        {
            get
            {
                return txt.Text;
            }
            set
            {
                txt.Text = value;
            }

        }
        /// <summary>
        /// 进度条起始值
        /// </summary>
        /// <value>The min value.</value>
        public double MinValue
        {
            get 
            {
                return m_MinValue;
            }
            private set
            {
                m_MinValue = value;
            }
        }
        /// <summary>
        /// 进度条终止值
        /// </summary>
        /// <value>The max value.</value>
        public double MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            private set
            {
                m_MaxValue = value;
            }
        }
        /// <summary>
        /// 当前进度条的值
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                // Only the upper bound is clamped. A value below MinValue is stored as given.
                if (value > MaxValue)
                {
                    m_Value = MaxValue;
                }
                else
                {
                    m_Value = value;
                }

                RefreshText();
            }
        }
        /// <summary>
        /// 进度条每次增加值
        /// </summary>
        /// <value>The step.</value>
        public double Step
        {
            get
            {
                return m_Step;
            }
            private set
            {
                m_Step = value;
            }
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingControl"/> class.
        /// </summary>
        public LoadingControl()
        {
            InitializeComponent();

            // ContextIdle priority makes ticks run only after higher-priority dispatcher work such
            // as input and rendering.
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher)
            {
                Interval = new TimeSpan(0, 0, 0, 0, 90)
            };
            // Removing the handler before adding it keeps exactly one subscription.
            animationTimer.Tick -= HandleAnimationTick;
            animationTimer.Tick += HandleAnimationTick;
            // The control starts hidden, and ShowLoadingControl makes it visible.
            this.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 显示进度条
        /// </summary>
        public void ShowLoadingControl(string text)
        {
            Application app = Application.Current;
            // Runs the work synchronously on the application dispatcher so worker threads can call
            // this. Nothing happens once shutdown has begun.
            if ((app.Dispatcher != null) && (!app.Dispatcher.HasShutdownStarted))
            {
                app.Dispatcher.Invoke(new Action(() =>
                {
                    this.Start();
                    // Min equals max here, so RefreshText hides the percentage line until a caller
                    // sets a real range.
                    SetPeriod(0, 0, 1);
                    this.Text = text;
                    this.Visibility = Visibility.Visible;
                }));
            }
        }
        /// <summary>
        /// 隐藏进度条
        /// </summary>
        public void HideLoadingControl()
        {
            Application app = Application.Current;
            if ((app.Dispatcher != null) && (!app.Dispatcher.HasShutdownStarted))
            {
                app.Dispatcher.Invoke(new Action(() =>
                {
                    this.Stop();
                    this.Visibility = Visibility.Collapsed;
                }));
            }
        }

        /// <summary>
        /// Starts the animation.
        /// </summary>
        public void Start()
        {
            animationTimer.Start();
        }

        /// <summary>
        /// Stops the animation.
        /// </summary>
        public void Stop()
        {
            animationTimer.Stop();
        }

        /// <summary>
        /// Handles the animation tick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // A 36-degree turn matches the spacing between dots, so each 90 ms tick shifts the
            // pattern by one slot. A full turn takes 10 ticks, or 900 ms.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        /// <summary>
        /// Handles the Loaded event of the ctrlCanvas control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            var pi = Math.PI;
            var zeroOffset = pi;
            // The circle has ten 36-degree slots and nine dots, which leaves a gap after the
            // faintest one. An offset of pi places C0 at the top.
            var step = pi/5;
            SetPosition(C0, zeroOffset, 0, step);
            SetPosition(C1, zeroOffset, 1, step);
            SetPosition(C2, zeroOffset, 2, step);
            SetPosition(C3, zeroOffset, 3, step);
            SetPosition(C4, zeroOffset, 4, step);
            SetPosition(C5, zeroOffset, 5, step);
            SetPosition(C6, zeroOffset, 6, step);
            SetPosition(C7, zeroOffset, 7, step);
            SetPosition(C8, zeroOffset, 8, step);
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="ellipse">The ellipse.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="posOffSet">The position off set.</param>
        /// <param name="step">The step.</param>
        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Each dot's top-left corner lies on a radius-50 circle around (50,50). With 20-pixel
            // dots their centres circle (60,60), the middle of the 120-pixel canvas and its
            // rotation origin. For example, C0 has sin(pi)=0 and cos(pi)=-1, giving Left 50 and
            // Top 0.
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + posOffSet * step) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + posOffSet * step) * 50);
        }

        /// <summary>
        /// Handles the Unloaded event of the ctrlCanvas control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Handles the VisibleChanged event of the ctrlCanvas control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool) e.NewValue;
            if (isVisible)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }
        /// <summary>
        /// 设置进度条
        /// </summary>
        /// <param name="minValue">进度条起始值</param>
        /// <param name="maxValue">进度条终止值</param>
        /// <param name="step">进度条每次增加值</param>
        public void SetPeriod(double minValue, double maxValue, double step = 1)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            // Assigning Value refreshes the text against the new bounds.
            Value = MinValue;
            // A step of zero or less becomes 1, so Advance always moves forward.
            if (step <= 0)
            {
                step = 1;
            }
            Step = step;
        }
        /// <summary>
        /// 步进
        /// </summary>
        public void Advance()
        {
            // Stops exactly at MaxValue instead of overshooting.
            if (Value + Step > MaxValue)
            {
                Value = MaxValue;
            }
            else
            {
                Value += Step;
            }
        }
        /// <summary>
        /// 刷新进度条文字
        /// </summary>
        private void RefreshText()
        {
            // A zero or reversed range hides the percentage.
            if (MinValue >= MaxValue)
            {
                txtSchedule.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtSchedule.Visibility = Visibility.Visible;
                if (MaxValue > 0)
                {
                    // The percentage is Value over MaxValue, not over the range. With min 10, max
                    // 20 and value 15 it shows "75%".
                    txtSchedule.Text = (Value / MaxValue).ToString("0%");
                }
                else
                {
                    // Avoids dividing when MaxValue is zero or negative.
                    txtSchedule.Text = string.Format("{0}%", 0);
                }
            }
        }
    }
}
