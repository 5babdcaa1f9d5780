/*
 * Blocks the calling thread until a flag turns true or a timeout passes, calling
 * UiApplication.DoEvents every 10 ms while it waits.
 */
using System.Threading;

namespace WelneTro
{
    public class ThreadRunHelper
    {
        /// <summary>
        /// 等服务时使界面依然显示
        /// </summary>
        /// <param name="finished">服务已完成标志</param>
        /// <param name="timeOut">超时时间(若小于0则是无限超时, 即finished为true时才结束)</param>
        public static void MakeUIAlive(ref bool finished, int timeOut = 3000)
        {
            int sleepTime = 10;
            int alreadySleepTime = 0;
            // Only sleep time is counted, so the wait can run longer than timeOut; 3000 allows at
            // most 300 rounds and 0 returns at once.
            while (!finished && (timeOut < 0 || alreadySleepTime < timeOut))
            {
                Thread.Sleep(sleepTime);
                UiApplication.DoEvents();
                alreadySleepTime += sleepTime;
            }
        }
    }
}
