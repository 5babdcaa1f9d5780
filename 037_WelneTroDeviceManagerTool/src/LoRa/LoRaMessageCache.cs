/*
 * Records one sent message that awaits a reply: the Environment.TickCount at send time, which is
 * compared against a 10 second limit, and the callback that receives the outcome.
 */
using System;

namespace WelneTro.DeviceManagerTool.LoRa
{
    class LoRaMessageCache
    {
        private int m_StartTime;
        private Action<bool, WelneTro.DeviceManagerTool.LoRa.Message.LoRaMessage> m_Action;

        public int StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }

        public Action<bool, WelneTro.DeviceManagerTool.LoRa.Message.LoRaMessage> Action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }
    }
}
