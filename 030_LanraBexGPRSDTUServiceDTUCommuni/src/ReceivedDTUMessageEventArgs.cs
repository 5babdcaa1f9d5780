/*
 * Event data that carries one received message bag, set by the constructor and readable or
 * replaceable through the property.
 */
using System;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    public class ReceivedDTUMessageEventArgs : EventArgs
    {
        private DTUMessageBag m_MessageBag;
        public DTUMessageBag MessageBag
        {
            get { return m_MessageBag; }
            set { m_MessageBag = value; }
        }

        public ReceivedDTUMessageEventArgs(DTUMessageBag bag)
        {
            this.m_MessageBag = bag;
        }      
    }
}
