using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LanraBex.Windows
{
    /// <summary>
    /// 播放GIF动画的图片控件（如加载中的菊花图）：StartAnimate 开始循环播放，StopAnimate 停在第一帧
    /// </summary>
    public class GifImage : Image
    {
        private readonly BitmapFrame[] m_Frames;
        private readonly TimeSpan[] m_Delays;
        private readonly DispatcherTimer m_Timer;
        private int m_FrameIndex;

        public GifImage(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                GifBitmapDecoder decoder = new GifBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                m_Frames = new BitmapFrame[decoder.Frames.Count];
                m_Delays = new TimeSpan[decoder.Frames.Count];
                for (int i = 0; i < decoder.Frames.Count; i++)
                {
                    m_Frames[i] = decoder.Frames[i];
                    m_Delays[i] = GetFrameDelay(decoder.Frames[i]);
                }
            }
            if (m_Frames.Length > 0)
            {
                Source = m_Frames[0];
            }
            m_Timer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher);
            m_Timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// 帧间隔取GIF图形控制扩展中的延时（单位1/100秒），没有或为0时按100毫秒
        /// </summary>
        private static TimeSpan GetFrameDelay(BitmapFrame frame)
        {
            try
            {
                BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
                if (metadata != null && metadata.ContainsQuery("/grctlext/Delay"))
                {
                    ushort delay = Convert.ToUInt16(metadata.GetQuery("/grctlext/Delay"));
                    if (delay > 0)
                    {
                        return TimeSpan.FromMilliseconds(delay * 10);
                    }
                }
            }
            catch
            {
            }
            return TimeSpan.FromMilliseconds(100);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_FrameIndex = (m_FrameIndex + 1) % m_Frames.Length;
            Source = m_Frames[m_FrameIndex];
            m_Timer.Interval = m_Delays[m_FrameIndex];
        }

        public void StartAnimate()
        {
            if (m_Frames.Length > 1 && !m_Timer.IsEnabled)
            {
                m_Timer.Interval = m_Delays[m_FrameIndex];
                m_Timer.Start();
            }
        }

        public void StopAnimate()
        {
            m_Timer.Stop();
            m_FrameIndex = 0;
            if (m_Frames.Length > 0)
            {
                Source = m_Frames[0];
            }
        }
    }
}
