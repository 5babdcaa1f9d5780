/*
 * Pairs a message queued by SendMessage with the callback that later receives its result. The send
 * worker takes these from the head of the queue one at a time and passes both to TempSendMessage.
 */
using System;

namespace WelneTro.DeviceManagerTool.LoRa
{
    class LoRaSendMessageInfo
    {
        private WelneTro.DeviceManagerTool.LoRa.Message.LoRaMessage m_Message;
        private Action<bool, WelneTro.DeviceManagerTool.LoRa.Message.LoRaMessage> m_Action;

        public WelneTro.DeviceManagerTool.LoRa.Message.LoRaMessage Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        public Action<bool, WelneTro.DeviceManagerTool.LoRa.Message.LoRaMessage> Action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }
    }
}
