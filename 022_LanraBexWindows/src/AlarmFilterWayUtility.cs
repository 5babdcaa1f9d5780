/*
 * Keeps, for each remote server machine code, a cache of alarm filter way objects and four lookup
 * maps that point from an alarm class, brush result, custom level or predefined level to the IDs
 * of the filter types that match it. Once RegistEvent hooks connection creation, each connection's
 * received messages keep the cache current: a successful object tree reply starts a full reload,
 * plural and single object notices fetch one object, and delete notices drop one. Every fetched or
 * reloaded object is stored in m_AlarmFilterWayList and then indexed by
 * UpdateAlarmFilterWayRelation. The public Get methods only read these structures, and the Added,
 * Changed, Deleted and LoadCompleted events tell listeners what changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro;
using WelneTro.UiMessage;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using WelneTro.UiObject;
using WelneTro.MessageCommonStruct;
using LanraBex.Helper;
using SyvoRo.Data;

namespace LanraBex.Windows
{
    public class AlarmFilterWayUtility
    {
        public static AlarmFilterWayUtility Singleton
        {
            get
            {
                // Returns the one instance held by Nested, and the private constructor leaves this
                // as the only way to get an instance.
                return Nested.Singleton;
            }
        }

        /// <summary>
        /// Maps machine code to filter way id to the cached object. A machine's inner dictionary is
        /// created when its first object is fetched or reloaded, and it is removed when that
        /// connection is removed.
        /// </summary>
        private Dictionary<string, Dictionary<int, UiAlarmFilterWay>> m_AlarmFilterWayList
            = new Dictionary<string, Dictionary<int, UiAlarmFilterWay>>();

        /// <summary>
        /// Maps machine code to filter way id to alarm class to the IDs of the filter types in that
        /// way that list the class. Custom alarm class queries read this same map.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>> m_AlarmFilterWayAlarmClassList
            = new Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>>();

        /// <summary>
        /// Each of the four relation maps has its own lock. UpdateAlarmFilterWayRelation and the
        /// readers take these locks one after another and never nested, so one map can be updated
        /// while another is being read.
        /// </summary>
        private readonly object m_AlarmFilterWayAlarmClassListLock = new object();

        /// <summary>
        /// Same shape as the alarm class map, but the innermost key is a filter type's predefined
        /// alarm level minus one.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>> m_AlarmFilterWayProAlarmLevelList
            = new Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>>();

        private readonly object m_AlarmFilterWayProAlarmLevelListLock = new object();

        /// <summary>
        /// Same shape, keyed by a filter type's custom alarm level minus one.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>> m_AlarmFilterWayCustomAlarmLevelList
            = new Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>>();

        private readonly object m_AlarmFilterWayCustomAlarmLevelListLock = new object();

        /// <summary>
        /// Same shape, keyed by each brush result value a filter type lists.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>> m_AlarmFilterWayBrushResultList
            = new Dictionary<string, Dictionary<int, Dictionary<int, List<int>>>>();

        private readonly object m_AlarmFilterWayBrushResultListLock = new object();

        /// <summary>
        /// Connections whose scheme reload request is still waiting for its object tree reply.
        /// </summary>
        private HashSet<UiServerTcpCommunication> m_PendingReloadList = new HashSet<UiServerTcpCommunication>();

        /// <summary>
        /// Guards m_PendingReloadList, which is written by GetAllAlarmFilterWay and its reply
        /// callback and also read by the message handler.
        /// </summary>
        private readonly object m_PendingReloadListLock = new object();

        private AlarmFilterWayUtility()
        {
        }

        /// <summary>
        /// The sender is the filter way id as a boxed int, and the args carry the machine code and
        /// the object. The event is raised only after the object is in the cache.
        /// </summary>
        public event EventHandler<ObjectInfoChangeArgs> AlarmFilterWayChanged;
        public event EventHandler<ObjectInfoChangeArgs> AlarmFilterWayAdded;
        /// <summary>
        /// Raised before the object leaves the cache, so handlers can still read it through
        /// GetAlarmFilterWay.
        /// </summary>
        public event EventHandler<ObjectInfoChangeArgs> AlarmFilterWayDeleted;
        /// <summary>
        /// Raised at the end of every reload callback, even when the reply was null or failed. The
        /// sender is the connection and the args are null.
        /// </summary>
        public event EventHandler<EventArgs> LoadAlarmFilterWayCompleted;

        /// <summary>
        /// Only connections created after this call get a MessageBagReceived subscription. Calling
        /// it twice attaches each handler twice, so every notice would be handled twice.
        /// </summary>
        public void RegistEvent()
        {
            ServerManager.GlobalServerManager.CommunicationCreated += ServerManager_CommunicationCreated;
            ServerManager.GlobalServerManager.CommunicationRemoved += ServerManager_CommunicationRemoved;
        }

        /// <summary>
        /// Builds a new list in which predefined level ways come first, then custom level ways,
        /// then brush result ways, with all other classes appended. Where each way lands depends on
        /// what was already inserted, so the final order also depends on dictionary enumeration
        /// order.
        /// </summary>
        public List<UiAlarmFilterWay> GetAlarmFilterWayList(string machineCode)
        {
            Dictionary<int, UiAlarmFilterWay> dictAlarmFilterWay = null;
            // A null or empty code, or an unknown machine, returns null. A known machine with no
            // ways returns an empty list.
            if (!string.IsNullOrEmpty(machineCode) && m_AlarmFilterWayList.TryGetValue(machineCode, out dictAlarmFilterWay))
            {
                List<UiAlarmFilterWay> result = new List<UiAlarmFilterWay>();
                foreach(var key in dictAlarmFilterWay.Keys)
                {
                    if(dictAlarmFilterWay[key].ObjectClassId == UiClassID.CLASS_ALARMFILTERWAY_PROALARMLEVEL)
                    {
                        // A predefined level way always goes to the front.
                        result.Insert(0, dictAlarmFilterWay[key]);
                    }
                    else if (dictAlarmFilterWay[key].ObjectClassId == UiClassID.CLASS_ALARMFILTERWAY_CUSTOMALARMLEVEL)
                    {
                        // A custom level way goes at index 1 when a predefined way already sits at
                        // index 0, and otherwise at the front.
                        if(result.Count > 0)
                        {
                            if (result[0].ObjectClassId == UiClassID.CLASS_ALARMFILTERWAY_PROALARMLEVEL)
                            {
                                result.Insert(1, dictAlarmFilterWay[key]);
                            }
                            else
                            {
                                result.Insert(0, dictAlarmFilterWay[key]);
                            }
                        }
                        else
                        {
                            result.Add(dictAlarmFilterWay[key]);
                        }
                    }
                    else if (dictAlarmFilterWay[key].ObjectClassId == UiClassID.CLASS_ALARMFILTERWAY_BRUSHRESULT)
                    {
                        // A brush result way goes at index 2 behind a custom way at index 1,
                        // otherwise at index 1. With zero or one entries it is appended. Example:
                        // keys enumerated as predefined P, custom C, brush B, other O give [P],
                        // then [P,C], then [P,C,B], then [P,C,B,O]. Enumerated as other A, brush
                        // B, custom C, predefined D, they give [A,B], then [C,A,B], then
                        // [D,C,A,B].
                        if (result.Count > 1)
                        {
                            if (result[1].ObjectClassId == UiClassID.CLASS_ALARMFILTERWAY_CUSTOMALARMLEVEL)
                            {
                                result.Insert(2, dictAlarmFilterWay[key]);
                            }
                            else
                            {
                                result.Insert(1, dictAlarmFilterWay[key]);
                            }
                        }
                        else
                        {
                            result.Add(dictAlarmFilterWay[key]);
                        }
                    }
                    else
                    {
                        // Ways of any other class are appended in enumeration order.
                        result.Add(dictAlarmFilterWay[key]);
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the cached instance itself, so changes made by the caller show in the cache.
        /// Returns null for an empty code, an unknown machine or an unknown id.
        /// </summary>
        public UiAlarmFilterWay GetAlarmFilterWay(string machineCode, int id)
        {
            Dictionary<int, UiAlarmFilterWay> dictAlarmFilterWay = null;
            if (!string.IsNullOrEmpty(machineCode) && m_AlarmFilterWayList.TryGetValue(machineCode, out dictAlarmFilterWay)
                && dictAlarmFilterWay.ContainsKey(id))
            {
                return dictAlarmFilterWay[id];
            }
            return null;
        }

        void ServerManager_CommunicationRemoved(object sender, CommunicationEventArgs e)
        {
            if (e.Communication != null)
            {
                // Unsubscribing stops notices from a removed connection from touching the cache.
                e.Communication.MessageBagReceived -= Communication_MessageBagReceived;

                // Dictionary.Remove throws on a null key, so a missing machine code is skipped.
                if (!string.IsNullOrEmpty(e.Communication.RemoteStringMachineCode))
                {
                    m_AlarmFilterWayList.Remove(e.Communication.RemoteStringMachineCode);
                }
            }
        }

        void ServerManager_CommunicationCreated(object sender, CommunicationEventArgs e)
        {
            if (e.Communication != null)
            {
                e.Communication.MessageBagReceived += Communication_MessageBagReceived;
            }
        }

        void Communication_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            if (e.MessageBag != null)
            {
                switch (e.MessageBag.CmdID)
                {
                    case MsgCmdID.CMD_GET_PLURALOBJECTS:
                        // A plural objects notice carries the object at index 1. Only the filter
                        // way class and classes derived from it cause a fetch, and the fetch is
                        // treated as new, so it raises Added.
                        if (e.MessageBag.MessageData.Count > 1)
                        {
                            UiNameObject obj = e.MessageBag.MessageData[1] as UiNameObject;
                            if (obj != null && UiNameObject.IsDerivedFrom(
                                obj.ObjectClassId, UiClassID.CLASS_ALARMFILTERWAY))
                            {
                                GetAlarmFilterWayObject(e.Communication, obj.Id, true);
                            }
                        }
                        break;
                    case MsgCmdID.CMD_GET_WITHPARAMOBJECTTREE:
                    case MsgCmdID.CMD_GET_INITPARAMOBJECTTREE:
                        // A full reload starts only after a successful object tree request. The
                        // reply to the reload this class sends itself does not start another one.
                        if(ResultCodeEnumJudgeHelper.IsSucceeded(e.MessageBag.Head.ErrorCode))
                        {
                            // HashSet.Remove returns true only when the connection was pending.
                            // Each reload request therefore suppresses exactly one tree reply, and
                            // the entry is cleared so that later tree replies start reloads again.
                            // CMD_GET_INITPARAMOBJECTTREE is never sent by this class, so a
                            // successful one always starts a reload.
                            bool ownReply = false;
                            if (e.MessageBag.CmdID == MsgCmdID.CMD_GET_WITHPARAMOBJECTTREE)
                            {
                                lock (m_PendingReloadListLock)
                                {
                                    ownReply = m_PendingReloadList.Remove(e.Communication);
                                }
                            }
                            if (!ownReply)
                            {
                                GetAllAlarmFilterWay(e.Communication);
                            }
                        }
                        break;
                    case MsgCmdID.CMD_GET_SINGLEOBJECT:
                        // A single object notice carries the object at index 2. It is fetched with
                        // isNew false, so it raises Changed rather than Added.
                        if (e.MessageBag.MessageData.Count > 2)
                        {
                            UiNameObject obj = e.MessageBag.MessageData[2] as UiNameObject;
                            if (obj != null && UiNameObject.IsDerivedFrom(
                                obj.ObjectClassId, UiClassID.CLASS_ALARMFILTERWAY))
                            {
                                GetAlarmFilterWayObject(e.Communication, obj.Id, false);
                            }
                        }
                        break;
                    case MsgCmdID.CMD_DELETE_OBJECT:
                        if (e.MessageBag.MessageData.Count > 0)
                        {
                            // This is a direct cast, so index 0 holding something other than a
                            // UiObjectIdentity throws InvalidCastException here, unlike the as
                            // casts in the other cases.
                            UiObjectIdentity uoi = (UiObjectIdentity)e.MessageBag.MessageData[0];
                            if (UiNameObject.IsDerivedFrom(uoi.ClassId, UiClassID.CLASS_ALARMFILTERWAY))
                            {
                                // Relation entries are removed even when the object was never
                                // cached.
                                DeleteAlarmFilterWayObject(e.Communication.RemoteStringMachineCode, uoi.Id);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the server for every filter way object of this connection in full mode and then
        /// replaces this machine's cache and relation entries with the reply.
        /// </summary>
        private void GetAllAlarmFilterWay(UiServerTcpCommunication communicator)
        {
            UiMessageBag getBag = new UiMessageBag(
                (int)MsgCmdID.CMD_GET_WITHPARAMOBJECTTREE,
                communicator.TopLevelServerNO,
                MsgProperty.None,
                false);
            // The request carries the save mode, the class id, a flag and the top-level server
            // number, in that order. The reply is expected to carry the object list at index 6.
            getBag.MessageData.Add(UiObjectSaveMode.FullMode);
            getBag.MessageData.Add(UiClassID.CLASS_ALARMFILTERWAY);
            getBag.MessageData.Add(true);
            getBag.MessageData.Add(communicator.TopLevelServerNO.Value);

            // The connection is marked pending before the send, so the marker already exists when
            // the reply reaches the message handler.
            lock (m_PendingReloadListLock)
            {
                m_PendingReloadList.Add(communicator);
            }

            communicator.SendMessageBag(getBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
            {
                // The handler clears the marker only on a successful tree reply, so after a null
                // or failed reply it is dropped here. Otherwise it would suppress the next
                // unrelated reload.
                if (rndMsg == null || ResultCodeEnumJudgeHelper.IsFailed(rndMsg.Head.ErrorCode))
                {
                    lock (m_PendingReloadListLock)
                    {
                        m_PendingReloadList.Remove(communicator);
                    }
                }
                if (rndMsg != null && ResultCodeEnumJudgeHelper.IsFailed(rndMsg.Head.ErrorCode))
                {
                    // Only a failed reply shows error text. A null reply skips straight to the
                    // completion event without any message.
                    WelneTro.TestHelper.OutputErrorMsg(Services.GetText(rndMsg.Head.ErrorCode), true);
                }
                else
                {
                    if (rndMsg != null && rndMsg.MessageData != null && rndMsg.MessageData.Count > 6)
                    {
                        List<UiNameObject> listUia = rndMsg.MessageData[6] as List<UiNameObject>;
                        if (listUia != null)
                        {
                            Dictionary<int, UiAlarmFilterWay> dict = null;
                            // The machine's dictionary is created on the first reload that returns
                            // a list.
                            if (!m_AlarmFilterWayList.TryGetValue(comm.RemoteStringMachineCode, out dict))
                            {
                                dict = new Dictionary<int, UiAlarmFilterWay>();
                                m_AlarmFilterWayList.Add(comm.RemoteStringMachineCode, dict);
                            }
                            // Clearing before refilling removes ways the server no longer returns.
                            dict.Clear();
                            foreach(var uo in listUia)
                            {
                                UiAlarmFilterWay uao = uo as UiAlarmFilterWay;
                                if (uao != null)
                                {
                                    // If the list holds two objects with the same id, the first
                                    // one stays in the cache. Relations are rebuilt for each of
                                    // them, though, so the maps end up reflecting the later one's
                                    // filter types.
                                    if (!dict.ContainsKey(uao.Id))
                                    {
                                        dict.Add(uao.Id, uao);
                                    }
                                    UpdateAlarmFilterWayRelation(comm.RemoteStringMachineCode, uao);
                                }
                            }
                        }
                    }
                }
                // Fires whatever the outcome, so listeners that wait for the load are always
                // released.
                if (LoadAlarmFilterWayCompleted != null)
                {
                    LoadAlarmFilterWayCompleted(comm, null);
                }
            });
        }

        /// <summary>
        /// Fetches one filter way by id in full mode, stores or replaces it in the cache, raises
        /// Added when isNew is true and Changed otherwise, then reindexes it.
        /// </summary>
        private void GetAlarmFilterWayObject(UiServerTcpCommunication communicator, int id, bool isNew)
        {
            UiMessageBag getBag = new UiMessageBag(
                (int)MsgCmdID.CMD_GET_SINGLEOBJECT,
                communicator.TopLevelServerNO,
                MsgProperty.None,
                false);
            // MessageData is replaced with a new list holding the save mode and then a one-element
            // identity list for the requested id.
            getBag.MessageData = new List<object>();
            getBag.MessageData.Add(UiObjectSaveMode.FullMode);
            List<UiObjectIdentity> listUIO = new List<UiObjectIdentity>();
            listUIO.Add(new UiObjectIdentity(UiClassID.CLASS_ALARMFILTERWAY, id));
            getBag.MessageData.Add(listUIO);

            communicator.SendMessageBag(getBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag sndMsg)
            {
                if (rndMsg != null)
                {
                    if (rndMsg.MessageData.Count > 1)
                    {
                        // The reply's object list is read at index 1, and only its first element
                        // is used. An empty list or a non-filter-way object leaves the cache
                        // untouched and raises no event.
                        List<UiNameObject> listUno = rndMsg.MessageData[1] as List<UiNameObject>;
                        if (listUno != null && listUno.Count > 0)
                        {
                            UiAlarmFilterWay uao = listUno[0] as UiAlarmFilterWay;
                            if (uao != null)
                            {
                                Dictionary<int, UiAlarmFilterWay> dict = null;
                                if (!m_AlarmFilterWayList.TryGetValue(comm.RemoteStringMachineCode, out dict))
                                {
                                    dict = new Dictionary<int, UiAlarmFilterWay>();
                                    m_AlarmFilterWayList.Add(comm.RemoteStringMachineCode, dict);
                                }
                                // An existing entry is overwritten, so listeners and later lookups
                                // see the new instance.
                                if (dict.ContainsKey(uao.Id))
                                {
                                    dict[uao.Id] = uao;
                                }
                                else
                                {
                                    dict.Add(uao.Id, uao);
                                }
                                // The event fires before the relation maps are rebuilt below. A
                                // handler that queries the GetContains methods during the event
                                // still sees this way's previous filter types.
                                if (isNew)
                                {
                                    if (AlarmFilterWayAdded != null)
                                    {
                                        AlarmFilterWayAdded(uao.Id, new ObjectInfoChangeArgs(
                                            comm.RemoteStringMachineCode, uao));
                                    }
                                }
                                else
                                {
                                    if (AlarmFilterWayChanged != null)
                                    {
                                        AlarmFilterWayChanged(uao.Id, new ObjectInfoChangeArgs(
                                            comm.RemoteStringMachineCode, uao));
                                    }
                                }
                                UpdateAlarmFilterWayRelation(comm.RemoteStringMachineCode, uao);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Raises Deleted, removes the cached object, and then clears the way's relation entries.
        /// That last step runs even when the cache held no such id, as long as the machine code is
        /// not empty.
        /// </summary>
        private void DeleteAlarmFilterWayObject(string machineCode, int id)
        {
            if (!string.IsNullOrEmpty(machineCode))
            {
                Dictionary<int, UiAlarmFilterWay> dict = null;
                if (m_AlarmFilterWayList.TryGetValue(machineCode, out dict))
                {
                    if (dict.ContainsKey(id))
                    {
                        if (AlarmFilterWayDeleted != null)
                        {
                            AlarmFilterWayDeleted(id, new ObjectInfoChangeArgs(machineCode, dict[id]));
                        }
                        dict.Remove(id);
                    }
                }

                DeleteAlarmFilterWayRelation(machineCode, id);
            }
        }

        /// <summary>
        /// Removes the way's entry from each of the four maps in turn, each under its own lock. A
        /// missing machine or id leaves that map unchanged.
        /// </summary>
        private void DeleteAlarmFilterWayRelation(string machineCode, int id)
        {
            lock (m_AlarmFilterWayAlarmClassListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfw = null;
                if (m_AlarmFilterWayAlarmClassList.TryGetValue(machineCode, out dictAfw))
                {
                    if (dictAfw.ContainsKey(id))
                    {
                        dictAfw.Remove(id);
                    }
                }
            }

            lock (m_AlarmFilterWayBrushResultListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfw = null;
                if (m_AlarmFilterWayBrushResultList.TryGetValue(machineCode, out dictAfw))
                {
                    if (dictAfw.ContainsKey(id))
                    {
                        dictAfw.Remove(id);
                    }
                }
            }

            lock (m_AlarmFilterWayCustomAlarmLevelListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfw = null;
                if (m_AlarmFilterWayCustomAlarmLevelList.TryGetValue(machineCode, out dictAfw))
                {
                    if (dictAfw.ContainsKey(id))
                    {
                        dictAfw.Remove(id);
                    }
                }
            }

            lock (m_AlarmFilterWayProAlarmLevelListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfw = null;
                if (m_AlarmFilterWayProAlarmLevelList.TryGetValue(machineCode, out dictAfw))
                {
                    if (dictAfw.ContainsKey(id))
                    {
                        dictAfw.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds this way's entry in all four maps from its FilterTypeList, each map under its
        /// own lock. Example: filter type 5 with AlarmClass [1,2] and filter type 7 with AlarmClass
        /// [2] give the alarm class map {1:[5], 2:[5,7]} for this way.
        /// </summary>
        private void UpdateAlarmFilterWayRelation(string machineCode, UiAlarmFilterWay alarmFilterWay)
        {
            lock (m_AlarmFilterWayAlarmClassListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfwArean = null;
                if (!m_AlarmFilterWayAlarmClassList.TryGetValue(machineCode, out dictAfwArean))
                {
                    dictAfwArean = new Dictionary<int, Dictionary<int, List<int>>>();
                    m_AlarmFilterWayAlarmClassList.Add(machineCode, dictAfwArean);
                }
                // The old entry is replaced by a fresh one, so keys that no filter type lists
                // anymore disappear rather than linger.
                if (dictAfwArean.ContainsKey(alarmFilterWay.Id))
                {
                    dictAfwArean.Remove(alarmFilterWay.Id);
                }
                Dictionary<int, List<int>> dictArean = new Dictionary<int, List<int>>();
                dictAfwArean.Add(alarmFilterWay.Id, dictArean);

                foreach (UiFilterType uft in alarmFilterWay.FilterTypeList)
                {
                    foreach(int alarmClass in uft.AlarmClass)
                    {
                        if (dictArean.ContainsKey(alarmClass))
                        {
                            // The Contains check keeps each filter type ID once per key, even when
                            // a filter type lists the same value twice.
                            if (!dictArean[alarmClass].Contains(uft.ID))
                            {
                                dictArean[alarmClass].Add(uft.ID);
                            }
                        }
                        else
                        {
                            List<int> listFilterType = new List<int>();
                            listFilterType.Add(uft.ID);
                            dictArean.Add(alarmClass, listFilterType);
                        }
                    }
                }
            }

            lock (m_AlarmFilterWayBrushResultListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfwDict = null;
                if (!m_AlarmFilterWayBrushResultList.TryGetValue(machineCode, out dictAfwDict))
                {
                    dictAfwDict = new Dictionary<int, Dictionary<int, List<int>>>();
                    m_AlarmFilterWayBrushResultList.Add(machineCode, dictAfwDict);
                }
                if (dictAfwDict.ContainsKey(alarmFilterWay.Id))
                {
                    dictAfwDict.Remove(alarmFilterWay.Id);
                }
                Dictionary<int, List<int>> dictDict = new Dictionary<int,List<int>>();
                dictAfwDict.Add(alarmFilterWay.Id, dictDict);

                foreach (UiFilterType uft in alarmFilterWay.FilterTypeList)
                {
                    foreach(int brushResult in uft.BrushResult)
                    {
                        if (dictDict.ContainsKey(brushResult))
                        {
                            if (!dictDict[brushResult].Contains(uft.ID))
                            {
                                dictDict[brushResult].Add(uft.ID);
                            }
                        }
                        else
                        {
                            List<int> listFilterType = new List<int>();
                            listFilterType.Add(uft.ID);
                            dictDict.Add(brushResult, listFilterType);
                        }
                    }
                }
            }

            lock (m_AlarmFilterWayCustomAlarmLevelListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfwCAL = null;
                if (!m_AlarmFilterWayCustomAlarmLevelList.TryGetValue(machineCode, out dictAfwCAL))
                {
                    dictAfwCAL = new Dictionary<int, Dictionary<int, List<int>>>();
                    m_AlarmFilterWayCustomAlarmLevelList.Add(machineCode, dictAfwCAL);
                }
                if (dictAfwCAL.ContainsKey(alarmFilterWay.Id))
                {
                    dictAfwCAL.Remove(alarmFilterWay.Id);
                }
                Dictionary<int, List<int>> dictCAL = new Dictionary<int, List<int>>();
                dictAfwCAL.Add(alarmFilterWay.Id, dictCAL);

                foreach (UiFilterType uft in alarmFilterWay.FilterTypeList)
                {
                    foreach (int customAlarmLevel in uft.CustomAlarmLevel)
                    {
                        // Custom levels are stored minus one: a level of 3 becomes key 2, and a
                        // level of 0 would become key -1. Callers of
                        // GetContainsCustomAlarmClassFilterType must therefore pass the level
                        // already reduced by one.
                        if (dictCAL.ContainsKey(customAlarmLevel - 1))
                        {
                            if (!dictCAL[customAlarmLevel - 1].Contains(uft.ID))
                            {
                                dictCAL[customAlarmLevel - 1].Add(uft.ID);
                            }
                        }
                        else
                        {
                            List<int> listFilterType = new List<int>();
                            listFilterType.Add(uft.ID);
                            dictCAL.Add(customAlarmLevel - 1, listFilterType);
                        }
                    }
                }
            }

            lock (m_AlarmFilterWayProAlarmLevelListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictAfwPAL = null;
                if (!m_AlarmFilterWayProAlarmLevelList.TryGetValue(machineCode, out dictAfwPAL))
                {
                    dictAfwPAL = new Dictionary<int, Dictionary<int, List<int>>>();
                    m_AlarmFilterWayProAlarmLevelList.Add(machineCode, dictAfwPAL);
                }
                if (dictAfwPAL.ContainsKey(alarmFilterWay.Id))
                {
                    dictAfwPAL.Remove(alarmFilterWay.Id);
                }
                Dictionary<int, List<int>> dictPAL = new Dictionary<int, List<int>>();
                dictAfwPAL.Add(alarmFilterWay.Id, dictPAL);

                foreach (UiFilterType uft in alarmFilterWay.FilterTypeList)
                {
                    foreach (int preDefAlarmLevel in uft.PreDefAlarmLevel)
                    {
                        // Predefined levels are shifted down by one the same way, so a level of 1
                        // is stored under key 0.
                        if (dictPAL.ContainsKey(preDefAlarmLevel - 1))
                        {
                            if (!dictPAL[preDefAlarmLevel - 1].Contains(uft.ID))
                            {
                                dictPAL[preDefAlarmLevel - 1].Add(uft.ID);
                            }
                        }
                        else
                        {
                            List<int> listFilterType = new List<int>();
                            listFilterType.Add(uft.ID);
                            dictPAL.Add(preDefAlarmLevel - 1, listFilterType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list that joins the filter type IDs matching the alarm class with those
        /// matching the predefined level key, which is the level minus one. Nothing is removed
        /// twice, so a type matching both appears twice, and when nothing matches the list is
        /// empty. Dictionary.TryGetValue throws ArgumentNullException when machineCode is null.
        /// </summary>
        public List<int> GetContainsAlarmClassFilterType(string machineCode, int alarmFilterWayId, int alarmClass, int alarmLevel)
        {
            List<int> result = new List<int>();

            lock (m_AlarmFilterWayAlarmClassListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictArean = null;
                if (m_AlarmFilterWayAlarmClassList.TryGetValue(machineCode, out dictArean))
                {
                    Dictionary<int, List<int>> dictFilterType = null;
                    if (dictArean.TryGetValue(alarmFilterWayId, out dictFilterType))
                    {
                        List<int> rstFilterType = null;
                        if (dictFilterType.TryGetValue(alarmClass, out rstFilterType))
                        {
                            if (rstFilterType != null && rstFilterType.Count > 0)
                            {
                                result.AddRange(rstFilterType);
                            }
                        }
                    }
                }
            }

            // The second lock is taken after the first is released, so an update running in
            // between can leave the two halves reflecting different versions of the way.
            lock (m_AlarmFilterWayProAlarmLevelListLock)
            {
                Dictionary<int, Dictionary<int,List<int>>> dictArean = null;
                if (m_AlarmFilterWayProAlarmLevelList.TryGetValue(machineCode, out dictArean))
                {
                    Dictionary<int, List<int>> dictFilterType = null;
                    if (dictArean.TryGetValue(alarmFilterWayId, out dictFilterType))
                    {
                        List<int> rstFilterType = null;
                        if (dictFilterType.TryGetValue(alarmLevel, out rstFilterType))
                        {
                            if (rstFilterType != null && rstFilterType.Count > 0)
                            {
                                result.AddRange(rstFilterType);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetContainsAlarmClassFilterType, but the level part reads the custom level
        /// map. The custom class is looked up in the same alarm class map as ordinary classes.
        /// </summary>
        public List<int> GetContainsCustomAlarmClassFilterType(string machineCode, int alarmFilterWayId, int customAlarmClass, int customAlarmLevel)
        {
            List<int> result = new List<int>();

            lock (m_AlarmFilterWayAlarmClassListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictArean = null;
                if (m_AlarmFilterWayAlarmClassList.TryGetValue(machineCode, out dictArean))
                {
                    Dictionary<int, List<int>> dictFilterType = null;
                    if (dictArean.TryGetValue(alarmFilterWayId, out dictFilterType))
                    {
                        List<int> rstFilterType = null;
                        if (dictFilterType.TryGetValue(customAlarmClass, out rstFilterType))
                        {
                            if (rstFilterType != null && rstFilterType.Count > 0)
                            {
                                result.AddRange(rstFilterType);
                            }
                        }
                    }
                }
            }

            lock (m_AlarmFilterWayCustomAlarmLevelListLock)
            {
                Dictionary<int, Dictionary<int,List<int>>> dictArean = null;
                if (m_AlarmFilterWayCustomAlarmLevelList.TryGetValue(machineCode, out dictArean))
                {
                    Dictionary<int, List<int>> dictFilterType = null;
                    if (dictArean.TryGetValue(alarmFilterWayId, out dictFilterType))
                    {
                        List<int> rstFilterType = null;
                        if (dictFilterType.TryGetValue(customAlarmLevel, out rstFilterType))
                        {
                            if (rstFilterType != null && rstFilterType.Count > 0)
                            {
                                result.AddRange(rstFilterType);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads only the brush result map and returns a new list, which is empty when the machine,
        /// the way or the value is unknown.
        /// </summary>
        public List<int> GetContainsBrushResultFilterType(string machineCode, int alarmFilterWayId, int brushResult)
        {
            List<int> result = new List<int>();

            lock (m_AlarmFilterWayBrushResultListLock)
            {
                Dictionary<int, Dictionary<int, List<int>>> dictArean = null;
                if (m_AlarmFilterWayBrushResultList.TryGetValue(machineCode, out dictArean))
                {
                    Dictionary<int, List<int>> dictFilterType = null;
                    if (dictArean.TryGetValue(alarmFilterWayId, out dictFilterType))
                    {
                        List<int> rstFilterType = null;
                        if (dictFilterType.TryGetValue(brushResult, out rstFilterType))
                        {
                            if (rstFilterType != null && rstFilterType.Count > 0)
                            {
                                result.AddRange(rstFilterType);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Holds the single instance in a static readonly field. The runtime runs its initializer
        /// once, before Singleton first reads it.
        /// </summary>
        private class Nested
        {
            public static readonly AlarmFilterWayUtility Singleton = new AlarmFilterWayUtility();
        }
    }
}
