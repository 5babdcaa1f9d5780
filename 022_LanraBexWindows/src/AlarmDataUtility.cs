/*
 * Keeps a cache of alarm classes and alarm templates for each server connection, keyed first by
 * the connection's remote machine code and then by object Id, and raises events when entries are
 * added, changed or deleted. GetAllAlarmClassLater starts the work: it subscribes to the server
 * manager and asks every open connection for all classes and templates, while connections created
 * later are hooked through ServerManager_CommunicationCreated. Incoming message bags keep the
 * cache current: some commands trigger a full reload, some fetch a single object and pass it to
 * UpdateObjectInfo, and one removes a cached entry. Callers read through the callback-based
 * GetAlarmClassList and GetAlarmTemplateList, which first make sure a load request has been
 * answered for that machine code, as recorded in m_TagList. Both caches share m_LockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.MessageCommonStruct;
using System.Threading;

namespace LanraBex.Windows
{
    /// <summary>
    /// Represents the ObjectInfoChangeArgs class.
    /// </summary>
    public class ObjectInfoChangeArgs : EventArgs
    {
        /// <summary>
        /// NameObject
        /// </summary>
        private UiNameObject m_NameObject;
        /// <summary>
        /// m_MachineCode
        /// </summary>
        private string m_MachineCode;
        /// <summary>
        /// Gets NameObject.
        /// </summary>
        public UiNameObject NameObject
        {
            get { return m_NameObject; }
        }
        /// <summary>
        /// Gets MachineCode.
        /// </summary>
        public string MachineCode
        {
            get { return m_MachineCode; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectInfoChangeArgs" /> class.
        /// </summary>
        /// <param name="machineCode">The machineCode.</param>
        /// <param name="nameObject">NameObject</param>
        public ObjectInfoChangeArgs(string machineCode, UiNameObject nameObject)
        {
            // Both values are stored as given, with no null check, and the class has no setters,
            // so subscribers receive a fixed pair of machine code and object.
            m_NameObject = nameObject;
            m_MachineCode = machineCode;
        }
    }
    /// <summary>
    /// Represents the AlarmDataUtility class.
    /// </summary>
    public class AlarmDataUtility
    {
        /// <summary>
        /// EventHandler
        /// </summary>
        public event EventHandler<ObjectInfoChangeArgs> AlarmInfoChanged;
        /// <summary>
        /// EventHandler
        /// </summary>
        public event EventHandler<ObjectInfoChangeArgs> AddedAlarm;
        /// <summary>
        /// EventHandler
        /// </summary>
        public event EventHandler<ObjectInfoChangeArgs> DeletedAlarm;
        /// <summary>
        /// List
        /// </summary>
        private List<string> m_TagList = new List<string>();
        /// <summary>
        /// commList
        /// </summary>
        private Dictionary<UiServerTcpCommunication, string> commList = new Dictionary<UiServerTcpCommunication, string>();
        /// <summary>
        /// Object
        /// </summary>
        private object m_LockObject = new object();
        /// <summary>
        /// SortedDictionary
        /// </summary>
        private SortedDictionary<string, SortedDictionary<int, UiAlarmClass>> m_AlarmClassList = new SortedDictionary<string, SortedDictionary<int, UiAlarmClass>>();
        /// <summary>
        /// SortedDictionary
        /// </summary>
        private SortedDictionary<string, SortedDictionary<int, UiAlarmTemplate>> m_AlarmTemplateList = new SortedDictionary<string, SortedDictionary<int, UiAlarmTemplate>>();
        /// <summary>
        /// Gets Singleton.
        /// </summary>
        public static AlarmDataUtility Singleton
        {
            // The single instance lives in a static readonly field of the private Nested class, so
            // it is created by the CLR type initializer, which runs once; the private constructor
            // stops other code from creating instances.
            get { return Nested.Singleton; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmDataUtility" /> class.
        /// </summary>
        private AlarmDataUtility()
        {
        }
        /// <summary>
        /// Methods
        /// </summary>
        public void RegistEvent()
        {
            // Each handler is removed before it is added, so repeated calls to RegistEvent leave
            // one subscription per handler rather than stacking duplicates; with standard delegate
            // events, removing a handler that is not attached has no effect.
            FrameworkWindowHolder.FrameworkWindow.ServerManager.CommunicationCreated -= ServerManager_CommunicationCreated;
            FrameworkWindowHolder.FrameworkWindow.ServerManager.CommunicationRemoved -= ServerManager_CommunicationRemoved;
            FrameworkWindowHolder.FrameworkWindow.ServerManager.CommunicationCreated += ServerManager_CommunicationCreated;
            FrameworkWindowHolder.FrameworkWindow.ServerManager.CommunicationRemoved += ServerManager_CommunicationRemoved;
            // Once this flag is set, GetAllAlarmClassLater skips its whole body, including the
            // initial load, so calling RegistEvent() first means the connections that are already
            // open are not queried there.
            m_isRegisterEvent =true;
        }
        /// <summary>
        /// bool
        /// </summary>
        private bool m_isRegisterEvent; 
        /// <summary>
        /// Get All AlarmClass Later
        /// </summary>
        public void GetAllAlarmClassLater()
        {
            // The flag limits this block to one run per instance; later calls do nothing, even if
            // more connections have opened since.
            if (!m_isRegisterEvent)
            {
                RegistEvent();
                // Connections that are not open at this moment get neither the load requests nor
                // the handlers from this loop.
                foreach (UiServerTcpCommunication comm in FrameworkWindowHolder.FrameworkWindow.ServerManager.Communications)
                {
                    if (comm.IsOpen)
                    {
                        // Both requests send and return at once; the caches fill only when the
                        // reply callbacks passed to SendMessageBag run.
                        GetAllAlarmClass(comm);
                        GetAllAlarmTemplate(comm);
                        // The same remove-then-add order as in RegistEvent stops a connection that
                        // ServerManager_CommunicationCreated has already hooked from receiving
                        // each message twice.
                        comm.MessageBagReceived -= new EventHandler<MessageBagEventArgs>(Communication_MessageBagReceived);
                        comm.Closed -= new EventHandler<CommunicationEventArgs>(Communication_Closed);
                        comm.Closed += new EventHandler<CommunicationEventArgs>(Communication_Closed);
                        comm.MessageBagReceived += new EventHandler<MessageBagEventArgs>(Communication_MessageBagReceived);
                    }       
                }
            }
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="tcpcom">tcpcom</param>
        public void RegistEvent(UiServerTcpCommunication tcpcom)
        {
            // No handler is removed first, so each call adds one more subscription, and every
            // close or message would then be handled once per subscription.
            tcpcom.Closed += new EventHandler<CommunicationEventArgs>(Communication_Closed);
            tcpcom.MessageBagReceived += new EventHandler<MessageBagEventArgs>(Communication_MessageBagReceived);
        }

        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs</param>
        private void ServerManager_CommunicationRemoved(object sender, CommunicationEventArgs e)
        {
            // The machine code is read before the handlers are detached; a null communication
            // yields "" and ReleaseResourceByCommunication then removes nothing.
            string machineCode = GetMachineCode(e.Communication);
            // This drops the cached classes and templates for that machine, but m_TagList is left
            // as it is; entries there are removed only by Communication_Closed.
            ReleaseResourceByCommunication(machineCode);
            e.Communication.MessageBagReceived -= new EventHandler<MessageBagEventArgs>(Communication_MessageBagReceived);
            e.Communication.Closed -= new EventHandler<CommunicationEventArgs>(Communication_Closed);
        }

        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs</param>
        private void ServerManager_CommunicationCreated(object sender, CommunicationEventArgs e)
        {
            // A new connection is hooked with the same remove-then-add order so it never holds
            // duplicate handlers; no load request is sent here, because loading is triggered by
            // the messages handled in Communication_MessageBagReceived.
            e.Communication.Closed -= new EventHandler<CommunicationEventArgs>(Communication_Closed);
            e.Communication.MessageBagReceived -= new EventHandler<MessageBagEventArgs>(Communication_MessageBagReceived);
            e.Communication.Closed += new EventHandler<CommunicationEventArgs>(Communication_Closed);
            e.Communication.MessageBagReceived += new EventHandler<MessageBagEventArgs>(Communication_MessageBagReceived);
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs</param>
        private void Communication_Closed(object sender, CommunicationEventArgs e)
        {
            string machineCode = GetMachineCode(e.Communication);
            // List.Remove deletes only the first matching entry; the cached classes and templates
            // stay in place, and the next GetAlarm*List call for this machine sends a new load
            // request because the tag is gone.
            m_TagList.Remove(machineCode);
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        private void ReleaseResourceByCommunication(string machineCode)
        {
            // A null or empty code leaves both caches unchanged, which also covers the "" that
            // GetMachineCode returns for a null connection.
            if (!string.IsNullOrEmpty(machineCode))
            {
                m_AlarmClassList.Remove(machineCode);
                m_AlarmTemplateList.Remove(machineCode);
            }
        }
        /// <summary>
        /// Get All AlarmTemplate
        /// </summary>
        /// <param name="communication">UiServerTcpCommunication</param>
        private void GetAllAlarmTemplate(UiServerTcpCommunication communication)
        {
            // Message 12 goes to the connection's top-level server and carries, in order, the
            // load-all mode, the template class id, true and -1; GetAllAlarmClass builds the same
            // request with the alarm class id.
            UiMessageBag msgBag = new UiMessageBag(12, communication.TopLevelServerNO, MsgProperty.None, false);
            msgBag.MessageData.Add(UiObjectSaveMode.SM_LoadAll);
            msgBag.MessageData.Add(UiClassID.Client_TemplateBaseData);
            msgBag.MessageData.Add(true);
            msgBag.MessageData.Add(-1);
            communication.SendMessageBag(msgBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
            {
                // A reply is used only when it has more than six items, because the object list is
                // read from index 6.
                if (rndMsg != null && rndMsg.MessageData.Count > 6)
                {
                    // The as-cast gives null when index 6 holds something else, and then nothing
                    // is cached; the foreach casts each element to UiAlarmTemplate, which throws
                    // InvalidCastException for any other type.
                    List<UiNameObject> temps = rndMsg.MessageData[6] as List<UiNameObject>;
                    if (temps != null)
                    {
                        string machineCode = GetMachineCode(comm);
                        // The lock has no braces, so it covers the whole foreach, and the full
                        // reply is merged while m_LockObject is held.
                        lock (m_LockObject)
                        foreach (UiAlarmTemplate temp in temps)
                        {
                            SortedDictionary<int, UiAlarmTemplate> tempDic;
                            if (m_AlarmTemplateList.TryGetValue(machineCode, out tempDic))
                            {
                                // Remove followed by Add replaces an entry. For example, if Id 3
                                // is cached and the reply holds Id 3 again, the new object takes
                                // its place. Ids that are missing from the reply stay cached, and
                                // this bulk load raises no events.
                                tempDic.Remove(temp.Id);
                                tempDic.Add(temp.Id, temp);
                            }
                            else
                            {
                                // The first template seen for a machine creates its inner
                                // dictionary; every later template for that machine goes through
                                // the branch above.
                                tempDic = new SortedDictionary<int, UiAlarmTemplate>();
                                tempDic.Add(temp.Id, temp);
                                m_AlarmTemplateList.Add(machineCode, tempDic);
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Get ObjectFrom Server
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <param name="action">Action</param>
        private void GetObjectFromServer(string machineCode, Action action)
        {
            UiServerTcpCommunication comm = GetCommunicationByMachineCode(machineCode);
            // With no matching connection, the callback runs at once on the caller's thread and
            // m_TagList is left unchanged, so the next request for this machine tries the server
            // again.
            if (comm == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            // Message 7 asks the top-level server for one identity, P_ObjectBaseDataManager with
            // Id -1; the reply content itself is not read.
            UiMessageBag msgBag = new UiMessageBag(7, comm.TopLevelServerNO, MsgProperty.None, false);
            msgBag.MessageData = new List<object>();
            msgBag.MessageData.Add(UiObjectSaveMode.SM_LoadAll);
            List<UiObjectIdentity> identityList = new List<UiObjectIdentity>();
            identityList.Add(new UiObjectIdentity(UiClassID.P_ObjectBaseDataManager, -1));
            msgBag.MessageData.Add(identityList);
            comm.SendMessageBag(msgBag, delegate(UiServerTcpCommunication comm2, UiMessageBag rndMsg, UiMessageBag sendMsg)
            {
                // The machine code is marked as loaded whatever the reply holds, and then the
                // callback runs. It reads the caches that GetAllAlarmClass and GetAllAlarmTemplate
                // fill, not this reply. A second completed request adds the code a second time.
                m_TagList.Add(machineCode);
                action();
            });
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="communication">UiServerTcpCommunication</param>
        private void GetAllAlarmClass(UiServerTcpCommunication communication)
        {
            // This mirrors GetAllAlarmTemplate but asks for P_AlarmClass objects and fills
            // m_AlarmClassList.
            UiMessageBag msgBag = new UiMessageBag(12, communication.TopLevelServerNO, MsgProperty.None, false);
            msgBag.MessageData.Add(UiObjectSaveMode.SM_LoadAll);
            msgBag.MessageData.Add(UiClassID.P_AlarmClass);
            msgBag.MessageData.Add(true);
            msgBag.MessageData.Add(-1);
            communication.SendMessageBag(msgBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
            {
                // As with the template reply, a null reply is ignored.
                if (rndMsg != null && rndMsg.MessageData != null && rndMsg.MessageData.Count > 6)
                {
                    // The as-cast yields null for any other type at index 6; the foreach cast to
                    // UiAlarmClass throws for an element of another type.
                    List<UiNameObject> classes = rndMsg.MessageData[6] as List<UiNameObject>;
                    if (classes != null)
                    {
                        string machineCode = GetMachineCode(comm);
                        // Without braces, this lock covers the whole merge loop.
                        lock (m_LockObject)
                        foreach (UiAlarmClass cls in classes)
                        {
                            SortedDictionary<int, UiAlarmClass> classDic;
                            if (m_AlarmClassList.TryGetValue(machineCode, out classDic))
                            {
                                // An existing Id is replaced and a new Id is added, so the last
                                // copy of a duplicate Id in the reply wins; no event is raised.
                                classDic.Remove(cls.Id);
                                classDic.Add(cls.Id, cls);
                            }
                            else
                            {
                                // Creates the inner dictionary for the first class received from
                                // this machine.
                                classDic = new SortedDictionary<int, UiAlarmClass>();
                                classDic.Add(cls.Id, cls);
                                m_AlarmClassList.Add(machineCode, classDic);
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs</param>
        private void Communication_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            UiMessageBag messageBag = e.MessageBag;
            // Dispatch is by CmdID alone; any id not listed falls to the default case and is
            // ignored.
            switch (messageBag.CmdID)
            {
                case 327681:
                case 327689:
                    {
                        // On success, both full reloads are sent again; they overwrite entries by
                        // Id but do not remove Ids absent from the new reply.
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(messageBag.Head.ErrorCode))
                        {
                            GetAllAlarmClass(e.Communication);
                            GetAllAlarmTemplate(e.Communication);
                        }
                    }
                    break;
                case 61441:
                    {
                        // The error code must report success and the bag must hold at least two
                        // items, because the changed object is read from index 1.
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(messageBag.Head.ErrorCode) && messageBag.MessageData.Count > 1)
                        {
                            UiNameObject temp = messageBag.MessageData[1] as UiNameObject;
                            if (temp != null)
                            {
                                // The fetch overload ignores objects that are neither alarm
                                // classes nor alarm templates.
                                GetObjectFromServer(e.Communication, temp);
                            }
                        }
                    }
                    break;
                case 61443:
                    {
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(messageBag.Head.ErrorCode) && messageBag.MessageData.Count > 0)
                        {
                            string machineCode = GetMachineCode(e.Communication);
                            // This is a direct cast, unlike the as-casts elsewhere, so an item of
                            // another type at index 0 throws instead of being skipped.
                            UiObjectIdentity identify = (UiObjectIdentity)messageBag.MessageData[0];
                            if (identify.ClassId == UiClassID.P_AlarmClass)
                            {
                                bool isLocked = false;
                                try
                                {
                                    // Monitor.Enter with a ref flag sets isLocked only after the
                                    // lock is taken, so the finally block releases it only when it
                                    // was acquired; DeletedAlarm subscribers run while the lock is
                                    // held, and other threads that use the caches wait until they
                                    // return.
                                    Monitor.Enter(m_LockObject, ref isLocked);
                                    SortedDictionary<int, UiAlarmClass> classDic;
                                    UiAlarmClass tempClass;
                                    // Both lookups must succeed; an unknown machine code or Id
                                    // removes nothing and raises no event.
                                    if (m_AlarmClassList.TryGetValue(machineCode, out classDic) && classDic.TryGetValue(identify.Id, out tempClass))
                                    {
                                        classDic.Remove(identify.Id);
                                        OnDeletedAlarm(machineCode, tempClass);
                                    }
                                }
                                finally
                                {
                                    if (isLocked)
                                        Monitor.Exit(m_LockObject);
                                }
                            }
                            else if (identify.ClassId == UiClassID.Client_TemplateBaseData)
                            {
                                // Template deletions follow the same steps as class deletions and
                                // raise the same DeletedAlarm event, so subscribers tell the two
                                // apart by the object type.
                                bool isLocked = false;
                                try
                                {
                                    Monitor.Enter(m_LockObject, ref isLocked);
                                    SortedDictionary<int, UiAlarmTemplate> tempDic;
                                    UiAlarmTemplate tempTemplate;
                                    if (m_AlarmTemplateList.TryGetValue(machineCode, out tempDic) && tempDic.TryGetValue(identify.Id, out tempTemplate))
                                    {
                                        tempDic.Remove(identify.Id);
                                        OnDeletedAlarm(machineCode, tempTemplate);
                                    }
                                }
                                finally
                                {
                                    if (isLocked)
                                        Monitor.Exit(m_LockObject);
                                }
                            }
                        }
                    }
                    break;
                case 61444:
                    {
                        // This branch does not check the head error code; it needs more than two
                        // items, because the object is read from index 2.
                        if (messageBag.MessageData.Count > 2)
                        {
                            UiNameObject temp = messageBag.MessageData[2] as UiNameObject;
                            if (temp != null)
                            {
                                GetObjectFromServer(e.Communication, temp);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
              
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <param name="nameObject">nameObject</param>
        public void OnAddedAlarm(string machineCode, UiNameObject nameObject)
        {
            // The event is raised only when it has subscribers, with a new argument object for
            // each call; OnDeletedAlarm and OnAlarmInfoChaned follow the same pattern.
            if (AddedAlarm != null)
            {
                AddedAlarm(this, new ObjectInfoChangeArgs(machineCode, nameObject));
            }
        }

        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <param name="nameObject">nameObject</param>
        public void OnDeletedAlarm(string machineCode, UiNameObject nameObject)
        {
            if (DeletedAlarm != null)
            {
                DeletedAlarm(this, new ObjectInfoChangeArgs(machineCode, nameObject));
            }
        }

        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <param name="nameObject">nameObject</param>
        public void OnAlarmInfoChaned(string machineCode, UiNameObject nameObject)
        {
            if (AlarmInfoChanged != null)
            {
                AlarmInfoChanged(this, new ObjectInfoChangeArgs(machineCode, nameObject));
            }
        }

        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <param name="nameObject">nameObject</param>
        public void UpdateObjectInfo(string machineCode, UiNameObject nameObject)
        {
            // isAdd starts true and becomes false only when an existing Id is replaced. An object
            // whose ObjectClassId matches neither branch is not stored, yet AddedAlarm is still
            // raised for it.
            bool isAdd = true;
            if (nameObject.ObjectClassId == UiClassID.P_AlarmClass)
            {
                lock (m_LockObject)
                {
                    SortedDictionary<int, UiAlarmClass> classes;
                    if (m_AlarmClassList.TryGetValue(machineCode, out classes))
                    {
                        // For example, if machine "M1" already holds class Id 5, an update with Id
                        // 5 replaces it and raises AlarmInfoChanged, while Id 7 is added and
                        // raises AddedAlarm.
                        if (classes.ContainsKey(nameObject.Id))
                        {
                            classes.Remove(nameObject.Id);
                            isAdd = false;
                        }
                        classes.Add(nameObject.Id, nameObject as UiAlarmClass);
                    }
                    else
                    {
                        // The first class for a machine creates its dictionary; this counts as an
                        // add.
                        classes = new SortedDictionary<int, UiAlarmClass>();
                        classes.Add(nameObject.Id, nameObject as UiAlarmClass);
                        m_AlarmClassList.Add(machineCode, classes);
                    }
                }
            }
            else if (nameObject.ObjectClassId == UiClassID.Client_TemplateBaseData)
            {
                bool isLocked = false;
                try
                {
                    // This is the explicit form of lock, with the same release-only-if-acquired
                    // rule used in the delete branch.
                    Monitor.Enter(m_LockObject, ref isLocked);
                    SortedDictionary<int, UiAlarmTemplate> temps;
                    if (m_AlarmTemplateList.TryGetValue(machineCode, out temps))
                    {
                        // This follows the same replace-or-add rule as alarm classes, using the
                        // template cache.
                        if (temps.ContainsKey(nameObject.Id))
                        {
                            temps.Remove(nameObject.Id);
                            isAdd = false;
                        }
                        temps.Add(nameObject.Id, nameObject as UiAlarmTemplate);
                    }
                    else
                    {
                        temps = new SortedDictionary<int, UiAlarmTemplate>();
                        temps.Add(nameObject.Id, nameObject as UiAlarmTemplate);
                        m_AlarmTemplateList.Add(machineCode, temps);
                    }
                }
                finally
                {
                    if (isLocked)
                        Monitor.Exit(m_LockObject);
                }
            }
            // The events are raised after the lock has been released, so subscribers here do not
            // hold up other threads that use the caches.
            if (isAdd)
            {
                OnAddedAlarm(machineCode, nameObject);
            }
            else
            {
                OnAlarmInfoChaned(machineCode, nameObject);
            }
        }
        /// <summary>
        /// Methods
        /// </summary>
        /// <param name="communication">UiServerTcpCommunication</param>
        /// <param name="temp">temp</param>
        private void GetObjectFromServer(UiServerTcpCommunication communication, UiNameObject temp)
        {
            // Only alarm classes and alarm templates are fetched; other objects are dropped
            // without a request.
            if (temp.ObjectClassId == UiClassID.P_AlarmClass || temp.ObjectClassId == UiClassID.Client_TemplateBaseData)
            {
                // The machine code is taken before sending, so the reply is filed under the
                // connection that sent the request.
                string machineCode = GetMachineCode(communication);
                // This request is addressed to the object's own ServerNO, not to the connection's
                // TopLevelServerNO as the bulk loads are.
                UiMessageBag msgBag = new UiMessageBag(7, temp.ServerNO, MsgProperty.None, false);
                msgBag.MessageData = new List<object>();
                msgBag.MessageData.Add(UiObjectSaveMode.SM_LoadAll);
                List<UiObjectIdentity> identityList = new List<UiObjectIdentity>();
                identityList.Add(new UiObjectIdentity(temp.ObjectClassId, temp.Id));
                msgBag.MessageData.Add(identityList);
                communication.SendMessageBag(msgBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag sendMsg)
                {
                    // The reply needs at least two items; only the first object of the list at
                    // index 1 is passed on, and an empty list changes nothing.
                    if (rndMsg != null && rndMsg.MessageData.Count > 1)
                    {
                        List<UiNameObject> objs = rndMsg.MessageData[1] as List<UiNameObject>;
                        if (objs != null && objs.Count > 0)
                        {
                            UpdateObjectInfo(machineCode, objs[0]);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Get Alarm Template List
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <returns></returns>
        private List<UiAlarmTemplate> GetAlarmTemplateList(string machineCode)
        {
            List<UiAlarmTemplate> temps = new List<UiAlarmTemplate>();
            bool isLocked = false;
            try
            {
                // The copy is made under the lock so that concurrent merges cannot change the
                // dictionary during enumeration.
                Monitor.Enter(m_LockObject, ref isLocked);
                SortedDictionary<int, UiAlarmTemplate> tempDic;
                if (m_AlarmTemplateList.TryGetValue(machineCode, out tempDic))
                {
                    // The values come out of the SortedDictionary in ascending Id order; an
                    // unknown machine code gives an empty list.
                    foreach (UiAlarmTemplate temp in tempDic.Values)
                    {
                        temps.Add(temp);
                    }
                }
            }
            finally
            {
                if (isLocked)
                    Monitor.Exit(m_LockObject);
            }

            // The returned list is new, so callers can change it without touching the cache, but
            // the template objects in it are the cached instances.
            return temps;
        }
        /// <summary>
        /// Get Alarm Class List
        /// </summary>
        /// <param name="machineCode">machineCode</param>
        /// <returns></returns>
        private List<UiAlarmClass> GetAlarmClassList(string machineCode)
        {
            // This copy is taken under m_LockObject, like the template list.
            List<UiAlarmClass> clses = new List<UiAlarmClass>();
            SortedDictionary<int, UiAlarmClass> alarmDic;
            // Without braces, the lock covers the if statement and its loop.
            lock (m_LockObject)
            if (m_AlarmClassList.TryGetValue(machineCode, out alarmDic))
            {
                foreach (UiAlarmClass cls in alarmDic.Values)
                {
                    clses.Add(cls);
                }
            }
            return clses;
        }
        /// <summary>
        /// Represents the Nested class.
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// Field
            /// </summary>
            public static readonly AlarmDataUtility Singleton = new AlarmDataUtility();
        }
        /// <summary>
        /// Get CommunicationBy MachineCode
        /// </summary>
        /// <param name="machineCode">The machineCode.</param>
        /// <returns></returns>
        private UiServerTcpCommunication GetCommunicationByMachineCode(string machineCode)
        {
            // Returns the first connection whose machine code matches by ordinal string equality,
            // or null when none matches.
            foreach (UiServerTcpCommunication comm in FrameworkWindowHolder.FrameworkWindow.ServerManager.Communications)
            {
                string station = GetMachineCode(comm);
                if (station == machineCode)
                {
                    return comm;
                }
            }
            return null;
        }
        /// <summary>
        /// Get AlarmClass
        /// </summary>
        /// <param name="machineCode">The machineCode.</param>
        /// <param name="alarmClassID">alarmClassID</param>
        /// <returns></returns>
        public UiAlarmClass GetAlarmClass(string machineCode, int alarmClassID)
        {
            SortedDictionary<int, UiAlarmClass> classesDic;
            // Returns null when either the machine code or the Id is unknown; this lookup reads
            // the cache without taking m_LockObject.
            if (m_AlarmClassList.TryGetValue(machineCode, out classesDic))
            {
                UiAlarmClass temp;
                if (classesDic.TryGetValue(alarmClassID, out temp))
                {
                    return temp;
                }
            }
            return null;
        }
        /// <summary>
        /// Get AlarmTemplateList
        /// </summary>
        /// <param name="machineCode">The machineCode.</param>
        /// <param name="action">Action</param>
        public void GetAlarmTemplateList(string machineCode, Action<List<UiAlarmTemplate>> action)
        {
            // When the machine is already marked as loaded, the callback runs synchronously with a
            // copy of the cache.
            if (m_TagList.Contains(machineCode))
            {
                List<UiAlarmTemplate> temps = GetAlarmTemplateList(machineCode);
                action(temps);
                return;
            }
            // Otherwise a load request is sent first. For example, on the first call for "M1" the
            // callback runs after the reply arrives and "M1" is added to m_TagList, and a second
            // call then takes the fast path above.
            GetObjectFromServer(machineCode,()=>
            {
                List<UiAlarmTemplate> temps = GetAlarmTemplateList(machineCode);
                action(temps);
            });
        }
        /// <summary>
        /// Get AlarmClassList
        /// </summary>
        /// <param name="machineCode">The machineCode.</param>
        /// <param name="action">The action.</param>
        public void GetAlarmClassList(string machineCode, Action<List<UiAlarmClass>> action)
        {
            // This mirrors GetAlarmTemplateList, returning classes in ascending Id order.
            if (m_TagList.Contains(machineCode))
            {
                List<UiAlarmClass> clses = GetAlarmClassList(machineCode);
                action(clses);
                return;
            }
            GetObjectFromServer(machineCode, () =>
            {
                List<UiAlarmClass> clses = GetAlarmClassList(machineCode);
                action(clses);
            });
        }
        /// <summary>
        /// Get MachineCode
        /// </summary>
        /// <param name="communication">The communication.</param>
        /// <returns></returns>
        public string GetMachineCode(UiServerTcpCommunication communication)
        {
            // A null connection maps to "", which ReleaseResourceByCommunication treats as no
            // machine.
            return communication == null ? "" : communication.RemoteStringMachineCode;
        }
    }
}
