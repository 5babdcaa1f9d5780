/*
 * Shows a spinning busy indicator with a caption and an optional percentage. A dispatcher timer
 * turns the spinner 36 degrees every 90 ms. HandleVisibleChanged and HandleUnloaded start and stop
 * the timer. ShowLoadingControl and HideLoadingControl run their work synchronously on the
 * application dispatcher, and SetPeriod, Value and Advance drive the percentage text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WelneTro.DeviceManagerTool.Dialog
{
	/// <summary>
	/// LoadingControl.xaml 的交互逻辑
	/// </summary>
	public partial class LoadingControl : UserControl
	{
		readonly DispatcherTimer animationTimer;

		public LoadingControl()
		{
			InitializeComponent();
			// ContextIdle priority runs ticks only after higher-priority dispatcher work, so the
			// animation gives way to layout and input.
			animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
			animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 90);
			// Removing the handler before adding it means only one handler stays attached.
			animationTimer.Tick-=HandleAnimationTick;
			animationTimer.Tick+=HandleAnimationTick;
			// Starts collapsed; ShowLoadingControl makes it visible.
			Visibility = Visibility.Collapsed;
		}

        public string Text
        {
            get { return txt.Text; }
            set { txt.Text = value; }
        }

        double m_MinValue;
        public double MinValue
        {
            get { return m_MinValue; }
            private set { m_MinValue = value; }
        }
        double m_MaxValue;
        public double MaxValue
        {
            get { return m_MaxValue; }
            private set { m_MaxValue = value; }
        }
        double m_Value;
        /// <summary>
        /// Values above MaxValue are clamped to it, and every set refreshes the percentage text.
        /// </summary>
        public double Value
        {
            get { return m_Value; }
            set { if (value > MaxValue)
                m_Value = MaxValue; 
            else
                m_Value = value;
                RefreshText();
            }
        }
        double m_Step;
        public double Step
        {
            get { return m_Step; }
            private set { m_Step = value; }
        }
        public void ShowLoadingControl(string text)
        {
            Application app = Application.Current;
            if (app.Dispatcher != null && !app.Dispatcher.HasShutdownStarted)
            {
                app.Dispatcher.Invoke(new Action(() =>
                {
                    Start();
                    // SetPeriod(0, 0, 1) makes MinValue equal MaxValue, so RefreshText hides the
                    // percentage and only the caption shows.
                    this.SetPeriod(0, 0, 1);
                    this.Text = text;
                    this.Visibility = Visibility.Visible;
                }));
            }
        }
        public void HideLoadingControl()
        {
            Application app = Application.Current;
            if (app.Dispatcher != null && !app.Dispatcher.HasShutdownStarted)
            {
                app.Dispatcher.Invoke(new Action(() =>
                {
                    Stop();
                    this.Visibility = Visibility.Collapsed;
                }));
            }
        }

		public void Start()
		{
			animationTimer.Start();
		}

		public void Stop()
		{
			animationTimer.Stop();
		}

		void HandleAnimationTick(object sender, EventArgs e)
		{
			// 36 degrees per tick makes ten steps per turn, and the modulo keeps Angle between 0
			// and 324.
			SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
		}

		void HandleLoaded(object sender, RoutedEventArgs e)
		{
			// Places the nine elements on a circle of radius 50 around (50, 50), a tenth of a turn
			// apart, starting at angle pi. Example: index 0 gives sin(pi)=0 and cos(pi)=-1, so
			// Left is 50 and Top is 0.
			const double offset = Math.PI;
			const double step = Math.PI * 2/ 10.0;

			SetPosition(C0, offset, 0, step);
			SetPosition(C1, offset, 1, step);
			SetPosition(C2, offset, 2, step);
			SetPosition(C3, offset, 3, step);
			SetPosition(C4, offset, 4, step);
			SetPosition(C5, offset, 5, step);
			SetPosition(C6, offset, 6, step);
			SetPosition(C7, offset, 7, step);
			SetPosition(C8, offset, 8, step);
		}

		static void SetPosition(System.Windows.Shapes.Ellipse ellipse, double offset, double posOffSet, double step)
		{
			ellipse.SetValue(Canvas.LeftProperty, 50.0 + Math.Sin(offset + posOffSet * step) * 50);
			ellipse.SetValue(Canvas.TopProperty, 50.0 + Math.Cos(offset + posOffSet * step) * 50);
		}

		void HandleUnloaded(object sender, RoutedEventArgs e)
		{
			Stop();
		}

        void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                this.Start();
            else
                this.Stop();
        }

        
        /// <summary>
        /// 设置进度条显示值间隔
        /// </summary>
        /// <param name="minValue">显示进度为0时对应的值 从0开始</param>
        /// <param name="maxValue">显示进度为100%时对应的值</param>
        /// <param name="step">显示进度的变化幅度</param>
        public void SetPeriod(double minValue, double maxValue, double step = 1)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.Value = this.MinValue;
            // A zero or negative step is replaced by 1.
            if (step <= 0)
                step = 1;
            this.Step = step;
        }
        /// <summary>
        /// 前进一步
        /// </summary>
        public void Advance()
        {
            // Stops at MaxValue instead of passing it, as the Value setter does.
            if (this.Value + this.Step > this.MaxValue)
                this.Value = this.MaxValue;
            else
                this.Value += this.Step;
        }

        private void RefreshText()
        {
            // Example: Value 3 with MaxValue 4 shows "75%". The ratio is taken against MaxValue
            // alone, and the text is hidden whenever MinValue is not below MaxValue.
            if (this.MinValue >= this.MaxValue)
            {
                this.txtSchedule.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.txtSchedule.Visibility = Visibility.Visible;
                // A MaxValue of zero or less shows "0%" instead of dividing by it.
                if (this.MaxValue > 0)
                    this.txtSchedule.Text = (this.Value / this.MaxValue).ToString("0%");
                else
                    this.txtSchedule.Text = string.Format("0%");
            }
        }
	}
}
