/*
 * Tracks, per server and per device MAC, which COM-port connection entries are open, and turns
 * server messages about them into NetConnectionStatusChanged events. RegEvent records a server,
 * hooks its message and lost-connection events, starts a background worker and sends command
 * 131073. comm_MessageBagReceived updates m_ConnectedInfoList under a lock on that dictionary and
 * appends event arguments to a queue. The worker drains that queue one item every 50 ms and raises
 * the event away from the receiving thread. The query methods read the same dictionary under the
 * same lock, and some of them also take C2000API.s_C2000APILock inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Message;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using LanraBex.Helper;
using System.Threading;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// Only one instance exists, reached through Singleton, because the constructor is private.
    /// </summary>
    public class C2000NetConnectionManager
    {
        #region Nested
        private class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            /// <summary>
            /// Created when Nested is first touched, which happens on the first read of Singleton.
            /// The runtime runs type initialization once, even under concurrent access.
            /// </summary>
            internal static readonly C2000NetConnectionManager Singleton = new C2000NetConnectionManager();
        }
        #endregion

        public static C2000NetConnectionManager Singleton
        {
            get
            {
                return Nested.Singleton;
            }
        }

        #region NetConnectionStatusChanged
        /// <summary>
        /// Raised on a worker thread, not on the thread that received the message, so handlers that
        /// touch UI objects must dispatch to their own thread.
        /// </summary>
        public event EventHandler<NetConnectionStatusArgs> NetConnectionStatusChanged;
        /// <summary>
        /// Loop condition shared by every worker thread that HandlerNetConnectionStateFunc starts.
        /// It is set on each registration.
        /// </summary>
        private bool m_IsHandlerConnectionState = false;
        /// <summary>
        /// Set true once a 131073 reply has been handled, even if that reply carried no entries or
        /// no server info. Nothing in this class resets it.
        /// </summary>
        public bool IsLoaded = false;
        /// <summary>
        /// Maps server to MAC to the connection entries for that device. The message handler and
        /// the query methods use the dictionary itself as their lock object.
        /// </summary>
        private Dictionary<ServerInfo, Dictionary<string, List<ComConnectedInfo>>> m_ConnectedInfoList = new Dictionary<ServerInfo, Dictionary<string, List<ComConnectedInfo>>>();

        /// <summary>
        /// FIFO of pending events: the message handler appends to the end and the worker removes
        /// index 0, both under m_NetConnectionStatusArgsListLock.
        /// </summary>
        private List<NetConnectionStatusArgs> m_NetConnectionStatusArgsList = new List<NetConnectionStatusArgs>();
        private readonly object m_NetConnectionStatusArgsListLock = new object();
        private C2000NetConnectionManager()
        {

        }

        /// <summary>
        /// Does nothing for a null or already registered server, so a repeated call for the same
        /// server neither doubles the handlers nor starts a second worker.
        /// </summary>
        public void RegEvent(LanraBexServerTcpCommunication comm)
        {
            if (comm.ServerInfo != null && !m_ConnectedInfoList.ContainsKey(comm.ServerInfo))
            {
                m_ConnectedInfoList.Add(comm.ServerInfo, new Dictionary<string, List<ComConnectedInfo>>());
                // Removing before adding leaves a single subscription of this handler on the
                // communication object, and the same holds for the LostConnected handler on the
                // shared ServerCommunicationManager.
                comm.MessageBagReceived -= new EventHandler<MessageBagEventArgs>(comm_MessageBagReceived);
                comm.MessageBagReceived += new EventHandler<MessageBagEventArgs>(comm_MessageBagReceived);
                ServerCommunicationManager.Singleton.LostConnected -= new Action<ServerInfo, LanraBexServerTcpCommunication>(Singleton_LostConnected);                
                ServerCommunicationManager.Singleton.LostConnected += new Action<ServerInfo, LanraBexServerTcpCommunication>(Singleton_LostConnected);
                // Starts a new worker thread on each successful registration, before the request
                // below is sent, so the queue is already being drained when the reply arrives.
                HandlerNetConnectionStateFunc();
                // The reply with the same command ID is handled in the 131073 case of
                // comm_MessageBagReceived, which replaces the empty map just added for this
                // server.
                LanraBexMessageBag msgBag = new LanraBexMessageBag(131073);
                comm.SendMessageBag(msgBag, (SendBagCallback)null, 100000);
            }
        }

        /// <summary>
        /// Runs a background loop: each pass pops at most one queued NetConnectionStatusArgs,
        /// refreshes the device list when needed and raises NetConnectionStatusChanged with it.
        /// </summary>
        private void HandlerNetConnectionStateFunc()
        {
            m_IsHandlerConnectionState = true;
            new Thread(() =>
                {
                    bool isFirst = true;
                    // Every event raised until the next search gets this same array instance, not
                    // a copy.
                    DEVICEINFO[] deviceInfos = new DEVICEINFO[500];
                    NetConnectionStatusArgs netConnectionStatus = null;
                    while (m_IsHandlerConnectionState)
                    {
                        try
                        {
                            netConnectionStatus = null;
                            lock (m_NetConnectionStatusArgsListLock)
                            {
                                if (m_NetConnectionStatusArgsList.Count > 0)
                                {
                                    netConnectionStatus = m_NetConnectionStatusArgsList[0];
                                    m_NetConnectionStatusArgsList.Remove(netConnectionStatus);
                                }
                                else
                                {
                                    // An empty queue ends a burst, so the next connected event
                                    // triggers a fresh device search. For example, three events
                                    // queued together cause one search, and all three are raised
                                    // with the same array.
                                    isFirst = true;
                                }
                            }
                                

                            if (netConnectionStatus != null)
                            {
                                // Only a connected event triggers the search. A disconnect at the
                                // start of a burst keeps the previous array and leaves isFirst
                                // set, so the next connected event still searches.
                                if (isFirst && netConnectionStatus.IsConnected)
                                {
                                    // A new array is allocated each time, so subscribers that hold
                                    // the previous array do not see it overwritten. The value 500
                                    // is both the array length and the capacity passed to
                                    // SearchDevice.
                                    deviceInfos = new DEVICEINFO[500];
                                    // Calls into C2000API are serialized on this shared lock, here
                                    // and in the query methods below.
                                    lock (C2000API.s_C2000APILock)
                                    {
                                        C2000API.SearchDevice(deviceInfos, 500, 1000);
                                    }
                                    isFirst = false;
                                }

                                // If nobody is subscribed, the dequeued item is dropped without
                                // being raised.
                                if (NetConnectionStatusChanged != null)
                                {
                                    netConnectionStatus.DeviceInfos = deviceInfos;
                                    NetConnectionStatusChanged(this, netConnectionStatus);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and the loop carries on, so one failing item does
                            // not end the worker.
                            TestHelper.WriteLog("处理网络连接状态出错，原因：" + ex.Message);
                        }
                        // The pause runs on every pass, so each worker raises at most about 20
                        // events per second and an idle loop does not spin.
                        Thread.Sleep(50);
                    }
                }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The flag is cleared, stopping every worker, only once no registered server remains.
        /// </summary>
        void Singleton_LostConnected(ServerInfo serverInfo, LanraBexServerTcpCommunication arg2)
        {
            lock (m_ConnectedInfoList)
            {
                if (serverInfo != null && m_ConnectedInfoList.ContainsKey(serverInfo))
                {
                    m_ConnectedInfoList.Remove(serverInfo);
                }
                if (m_ConnectedInfoList.Count == 0)
                {
                    m_IsHandlerConnectionState = false;
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread raises MessageBagReceived. It only updates the map and queues
        /// arguments, and leaves raising the event to the worker.
        /// </summary>
        void comm_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            if (e.MessageBag == null)
            {
                return;
            }
            switch (e.MessageBag.CmdID)
            {
                // Full-list reply: this server's map is replaced by a fresh one rebuilt from the
                // message, so entries missing from the reply are forgotten.
                case 131073:
                    lock (m_ConnectedInfoList)
                    {
                        // A reply without items leaves the existing map untouched, but IsLoaded is
                        // still set below.
                        if (e.Communication.ServerInfo != null && e.MessageBag.MessageData.Count > 0)
                        {
                            var serverInfoDic = new Dictionary<string, List<ComConnectedInfo>>();
                            if (m_ConnectedInfoList.ContainsKey(e.Communication.ServerInfo))
                            {
                                m_ConnectedInfoList[e.Communication.ServerInfo] = serverInfoDic;                                
                            }
                            else
                            {
                                m_ConnectedInfoList.Add(e.Communication.ServerInfo, serverInfoDic);
                            }
                            foreach (var item in e.MessageBag.MessageData)
                            {
                                ComConnectedInfo connectedInfo = item as ComConnectedInfo;
                                if (connectedInfo != null)
                                {
                                    if (serverInfoDic.ContainsKey(connectedInfo.MAC))
                                    {
                                        serverInfoDic[connectedInfo.MAC].Add(connectedInfo);
                                    }
                                    else
                                    {
                                        serverInfoDic.Add(connectedInfo.MAC, new List<ComConnectedInfo>());
                                        serverInfoDic[connectedInfo.MAC].Add(connectedInfo);
                                    }

                                    // The count is the running total for this MAC while the reply
                                    // is being read. Three entries for one MAC queue events with
                                    // counts 1, 2 and 3, and only the last one reflects the final
                                    // total.
                                    int count = 0;
                                    if (serverInfoDic.ContainsKey(connectedInfo.MAC))
                                    {
                                        count = serverInfoDic[connectedInfo.MAC].Count;
                                    }
                                    // Arguments are queued only if a subscriber exists at this
                                    // moment. Events skipped here are not replayed later.
                                    if (NetConnectionStatusChanged != null)
                                    {
                                        NetConnectionStatusArgs args = new NetConnectionStatusArgs(e.Communication.ServerInfo,
                                            connectedInfo.MAC, connectedInfo.C2000IP, connectedInfo.C2000ModelID, connectedInfo.C2000ComIndex,
                                            connectedInfo.ConnectedID, true, count, e.MessageBag.Head.StatusID);
                                        lock(m_NetConnectionStatusArgsListLock)
                                        {
                                            m_NetConnectionStatusArgsList.Add(args);
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }
                    IsLoaded = true;
                    break;
                // Single connection opened: item 1 is the new entry. It is appended to its MAC's
                // list, and the server map is created if missing.
                case 192513:
                    if (e.Communication.ServerInfo != null && e.MessageBag.MessageData.Count > 1)
                    {
                        Dictionary<string, List<ComConnectedInfo>> serverInfoDic = null;
                        ComConnectedInfo connectedInfo = e.MessageBag.MessageData[1] as ComConnectedInfo;
                        lock (m_ConnectedInfoList)
                        {
                            if (m_ConnectedInfoList.TryGetValue(e.Communication.ServerInfo, out serverInfoDic))
                            {
                                if (serverInfoDic.ContainsKey(connectedInfo.MAC))
                                {
                                    serverInfoDic[connectedInfo.MAC].Add(connectedInfo);
                                }
                                else
                                {
                                    serverInfoDic.Add(connectedInfo.MAC, new List<ComConnectedInfo>());
                                    serverInfoDic[connectedInfo.MAC].Add(connectedInfo);
                                }
                            }
                            else
                            {
                                serverInfoDic = new Dictionary<string, List<ComConnectedInfo>>();
                                serverInfoDic.Add(connectedInfo.MAC, new List<ComConnectedInfo>());
                                serverInfoDic[connectedInfo.MAC].Add(connectedInfo);
                                m_ConnectedInfoList.Add(e.Communication.ServerInfo, serverInfoDic);
                            }
                        }

                        // The count is read after the append, so a MAC that already had two
                        // entries reports 3.
                        if (NetConnectionStatusChanged != null)
                        {
                            int count = 0;
                            if (serverInfoDic != null && serverInfoDic.ContainsKey(connectedInfo.MAC))
                            {
                                count = serverInfoDic[connectedInfo.MAC].Count;
                            }
                            NetConnectionStatusArgs args = new NetConnectionStatusArgs(e.Communication.ServerInfo, connectedInfo.MAC,
                                connectedInfo.C2000IP, connectedInfo.C2000ModelID, connectedInfo.C2000ComIndex, connectedInfo.ConnectedID,
                                true, count, e.MessageBag.Head.StatusID);
                            lock (m_NetConnectionStatusArgsListLock)
                            {
                                m_NetConnectionStatusArgsList.Add(args);
                            }
                            
                        }
                    }
                    break;
                // Connection closed: item 1 is the connection ID, item 2 the MAC text and item 3
                // the COM index, cast to short.
                case 192514:
                    if (e.Communication.ServerInfo != null && e.MessageBag.MessageData.Count > 2)
                    {
                        Dictionary<string, List<ComConnectedInfo>> serverInfoDic = null;
                        string mac = e.MessageBag.MessageData[2].ToString();
                        lock (m_ConnectedInfoList)
                        {
                            if (m_ConnectedInfoList.TryGetValue(e.Communication.ServerInfo, out serverInfoDic))
                            {
                                if (serverInfoDic.ContainsKey(mac))
                                {
                                    foreach (var item in serverInfoDic[mac])
                                    {
                                        if (item.ConnectedID == (int)e.MessageBag.MessageData[1])
                                        {
                                            serverInfoDic[mac].Remove(item);
                                            // Stops after the first match, because continuing the
                                            // foreach after Remove would throw, the list having
                                            // changed during enumeration.
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The event carries IsConnected false, an empty IP, and zero model and
                        // connection IDs. Its count is what remains, so two entries before the
                        // removal give 1.
                        if (NetConnectionStatusChanged != null)
                        {
                            int count = 0;
                            if (serverInfoDic != null && serverInfoDic.ContainsKey(mac))
                            {
                                count = serverInfoDic[mac].Count;
                            }

                            lock(m_NetConnectionStatusArgsListLock)
                            {
                                m_NetConnectionStatusArgsList.Add(new NetConnectionStatusArgs(e.Communication.ServerInfo, mac, "", 0,
                                (short)e.MessageBag.MessageData[3], 0, false, count, e.MessageBag.Head.StatusID));
                            }
                            
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Finds the MAC's list by exact key, then matches the MAC case-insensitively and the COM
        /// index. It returns true with the first match's ConnectedID, or false with connectedId 0.
        /// </summary>
        public bool GetComConnectionStatus(ServerInfo serverInfo, string mac, int comIndex, out int connectedId)
        {
            lock (m_ConnectedInfoList)
            {
                connectedId = 0;
                Dictionary<string, List<ComConnectedInfo>> serverInfoDic = null;
                if (m_ConnectedInfoList.TryGetValue(serverInfo, out serverInfoDic) && serverInfoDic.ContainsKey(mac))
                {
                    foreach (var item in serverInfoDic[mac])
                    {
                        if (item != null)
                        {
                            if (item.MAC.ToLower() == mac.ToLower() && item.C2000ComIndex == comIndex)
                            {
                                connectedId = item.ConnectedID;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Number of entries stored under the exact MAC key, or 0 when the server or the MAC is
        /// unknown.
        /// </summary>
        public int GetDeviceConnectedCount(ServerInfo serverInfo, string mac)
        {
            lock (m_ConnectedInfoList)
            {
                Dictionary<string, List<ComConnectedInfo>> serverInfoDic = null;
                if (m_ConnectedInfoList.TryGetValue(serverInfo,out serverInfoDic) && serverInfoDic.ContainsKey(mac))
                {
                    return serverInfoDic[mac].Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Falls back to the stored connection count (true if above zero) when GetC2000ModelInfo
        /// returns nonzero or the model ID is 5183. Every other case returns true without checking
        /// connections.
        /// </summary>
        public bool GetDeviceConnectionStatus(ServerInfo serverInfo, uint modelId, string mac,bool isComAllConnected=true)
        {
            C2000MODEL [] modelArr = new C2000MODEL [1];
            int ret = 0;
            lock (C2000API.s_C2000APILock)
            {
                ret = C2000API.GetC2000ModelInfo(modelId, modelArr);
            }

            if (ret != 0 || modelId==5183u)
            {
                if (GetDeviceConnectedCount(serverInfo, mac) > 0)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns MAC and IP pairs for devices that have at least one entry and whose model lookup
        /// returns nonzero. The IP comes from the first entry. With isAllComConnected, a device
        /// counts only when its entry count equals the model's dwComCount: 4 entries for a 4-port
        /// model is included, 3 is not.
        /// </summary>
        public List<KeyValuePair<string, string>> GetAllConnectedDevices(ServerInfo serverInfo, bool isAllComConnected=true)
        {
            lock (m_ConnectedInfoList)
            {
                List<KeyValuePair<string, string>> nList = new List<KeyValuePair<string, string>>();
                Dictionary<string, List<ComConnectedInfo>> serverInfoDic = null;
                if (m_ConnectedInfoList.TryGetValue(serverInfo,out serverInfoDic))
                {
                    if (serverInfoDic.Count>0)
                    {
                        foreach (var key in serverInfoDic.Keys)
                        {
                            if (serverInfoDic[key].Count > 0)
                            {
                                C2000MODEL[] modelArr = new C2000MODEL[1];
                                int ret = 0;
                                // Taken while m_ConnectedInfoList is already held, so the order
                                // here is the connection map first, then the API lock.
                                lock (C2000API.s_C2000APILock)
                                {
                                    ret = C2000API.GetC2000ModelInfo((uint)serverInfoDic[key][0].C2000ModelID, modelArr);
                                }
                                if (ret != 0)
                                {
                                    if (isAllComConnected)
                                    {
                                        if (modelArr[0].dwComCount == serverInfoDic[key].Count)
                                        {
                                            nList.Add(new KeyValuePair<string, string>(key, serverInfoDic[key][0].C2000IP));
                                        }
                                    }
                                    else
                                    {
                                        nList.Add(new KeyValuePair<string, string>(key, serverInfoDic[key][0].C2000IP));
                                    }
                                }
                            }
                        }
                    }
                }
                return nList;
            }
        }

        /// <summary>
        /// With comIndex -1 it returns the first entry for the MAC; otherwise it returns the first
        /// entry with that COM index. It returns null when the server, MAC or index is not found.
        /// </summary>
        public ComConnectedInfo GetConnectedInfo(ServerInfo serverInfo, string mac, int comIndex = -1)
        {
            ComConnectedInfo connInfo = null;

            lock (m_ConnectedInfoList)
            {
                Dictionary<string, List<ComConnectedInfo>> serverInfoDic = null;
                List<ComConnectedInfo> list = null;
                if (m_ConnectedInfoList.TryGetValue(serverInfo, out serverInfoDic) && serverInfoDic.TryGetValue(mac, out list) && list.Count > 0)
                {
                    if (comIndex == -1)
                    {
                        connInfo = list[0];
                    }
                    else
                    {
                        foreach (var item in list)
                        {
                            if (item.C2000ComIndex == comIndex)
                            {
                                connInfo = item;
                                break;
                            }
                        }
                    }
                }
            }

            return connInfo;
        }

    }
}
