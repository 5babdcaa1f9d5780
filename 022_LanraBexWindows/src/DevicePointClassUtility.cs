/*
 * Keeps a cache of device point class objects for each connected server, keyed by remote machine
 * code and then by class id, and keeps it in step with server notifications. After RegistEvent,
 * the message bags of every newly created communication are inspected. A successful device design
 * notice clears that machine's cache and requests all classes again. New and modified notices
 * fetch the single object and raise Added or Changed, and delete notices remove it and raise
 * Deleted. When a communication is removed its cache is dropped and its handler detached, and
 * readers use the two public getters, which return null for unknown machines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WelneTro.UiObject;
using WelneTro.UiMessage;
using WelneTro.MessageCommonStruct;

namespace LanraBex.Windows
{
    public class DevicePointClassUtility
    {
        private const int CmdNotifyDeviceDesign = 327681;
        private const int CmdNotifyObjectNew = 61441;
        private const int CmdNotifyObjectDelete = 61443;
        private const int CmdNotifyObjectModifyContent = 61444;

        /// <summary>
        /// Each time these events are raised, the sender argument is the integer class id rather
        /// than this object, and the args carry the machine code and the class object.
        /// </summary>
        public event EventHandler<ObjectInfoChangeArgs> DevicePointClassChanged;
        public event EventHandler<ObjectInfoChangeArgs> DevicePointClassAdded;
        public event EventHandler<ObjectInfoChangeArgs> DevicePointClassDeleted;

        /// <summary>
        /// The one instance lives in Nested's static field, which the runtime initializes once, so
        /// every caller shares the same cache.
        /// </summary>
        public static DevicePointClassUtility Singleton
        {
            get { return Nested.Singleton; }
        }

        /// <summary>
        /// The outer key is the remote machine code; the inner SortedDictionary keeps classes
        /// ordered by id, so GetDevicePointClassList returns them in ascending id order.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, UiDevicePointClass>> m_DevicePointClassList = new Dictionary<string, SortedDictionary<int, UiDevicePointClass>>();

        private DevicePointClassUtility()
        {
        }

        /// <summary>
        /// Only communications created after this call get the message handler, so it must run once
        /// the framework window's ServerManager exists; calling it again adds the handlers a second
        /// time and each notification is then handled twice.
        /// </summary>
        public void RegistEvent()
        {
            FrameworkWindowHolder.FrameworkWindow.ServerManager.CommunicationCreated += new EventHandler<CommunicationEventArgs>(ServerManager_CommunicationCreated);
            FrameworkWindowHolder.FrameworkWindow.ServerManager.CommunicationRemoved += new EventHandler<CommunicationEventArgs>(ServerManager_CommunicationRemoved);
        }

        /// <summary>
        /// Returns null for a null or empty machine code, an unknown machine, or an id not cached
        /// for that machine; it never asks the server.
        /// </summary>
        public UiDevicePointClass GetDevicePointClass(string machineCode, int devicePointClassId)
        {
            if (!string.IsNullOrEmpty(machineCode))
            {
                UiDevicePointClass cls = null;
                SortedDictionary<int, UiDevicePointClass> list;
                if (m_DevicePointClassList.TryGetValue(machineCode, out list))
                {
                    list.TryGetValue(devicePointClassId, out cls);
                }

                return cls;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list copied from the cached values, so callers may change it without
        /// touching the cache; null when the machine code is empty or has no entry yet.
        /// </summary>
        public List<UiDevicePointClass> GetDevicePointClassList(string machineCode)
        {
            if (!string.IsNullOrEmpty(machineCode))
            {
                SortedDictionary<int, UiDevicePointClass> list = null;
                if (m_DevicePointClassList.TryGetValue(machineCode, out list))
                {
                    return list.Values.ToList();
                }

                return null;
            }

            return null;
        }

        #region Private
        void ServerManager_CommunicationRemoved(object sender, CommunicationEventArgs e)
        {
            // release source if communication remove
            string machineCode = e.Communication.RemoteStringMachineCode;
            ReleaseResourceByCommunication(machineCode);

            //UnRegist event
            e.Communication.MessageBagReceived -= Communication_MessageBagReceived;
        }

        void ServerManager_CommunicationCreated(object sender, CommunicationEventArgs e)
        {
            // get all device class
            e.Communication.MessageBagReceived += Communication_MessageBagReceived;
        }

        /// <summary>
        /// Runs for every message bag from every subscribed communication; commands other than the
        /// four constants fall through the switch untouched.
        /// </summary>
        void Communication_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            UiMessageBag msg = e.MessageBag;
            switch (msg.CmdID)
            {
                case CmdNotifyDeviceDesign:
                    {
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(msg.Head.ErrorCode))
                        {
                            // clear all 
                            string machineCode = e.Communication.RemoteStringMachineCode;
                            // Clearing first means both getters return null for this machine until
                            // the asynchronous reload reply arrives.
                            ReleaseResourceByCommunication(machineCode);
                            GetAllDevicePointClass(e.Communication);
                        }
                    }
                    break;

                case CmdNotifyObjectNew:
                    {
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(msg.Head.ErrorCode))
                        {
                            // A new-object notice carries the object at index 1, so at least two
                            // items are needed; only objects whose class derives from
                            // DevicePointClass trigger a fetch with isNew set, which later raises
                            // DevicePointClassAdded.
                            if (msg.MessageData.Count > 1)
                            {
                                // get new point data
                                UiNameObject nameObj = msg.MessageData[1] as UiNameObject;
                                if (nameObj != null && UiNameObject.IsDerivedFrom(nameObj.ObjectClassId, UiClassID.DevicePointClass))
                                {
                                    this.GetDevicePointClass(e.Communication, nameObj.Id, true);
                                }
                            }
                        }
                    }
                    break;

                case CmdNotifyObjectDelete:
                    {
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(msg.Head.ErrorCode))
                        {
                            if (msg.MessageData.Count > 0)
                            {
                                UiObjectIdentity obj = (UiObjectIdentity)msg.MessageData[0];
                                if (UiNameObject.IsDerivedFrom(obj.ClassId, UiClassID.DevicePointClass))
                                {
                                    DeleteDevicePointClass(e.Communication, obj.Id);
                                }
                            }
                        }
                    }
                    break;

                case CmdNotifyObjectModifyContent:
                    {
                        // Unlike the other cases this one does not check the error code; the
                        // modified object sits at index 2, so at least three items are required,
                        // and the fetch runs with isNew false so DevicePointClassChanged is
                        // raised.
                        if (msg.MessageData.Count > 2)
                        {
                            UiNameObject nameObj = msg.MessageData[2] as UiNameObject;
                            if (nameObj != null && UiNameObject.IsDerivedFrom(nameObj.ObjectClassId, UiClassID.DevicePointClass))
                            {
                                this.GetDevicePointClass(e.Communication, nameObj.Id, false);
                            }

                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends a C2S_ReqObjectInfo request holding the save mode and a one-item identity list.
        /// When the reply arrives, the first object of the list at reply index 1 is stored in the
        /// cache before the Added or Changed event is raised, so handlers already see it through
        /// GetDevicePointClass. A missing reply, short data or an object of another type is
        /// ignored.
        /// </summary>
        private void GetDevicePointClass(UiServerTcpCommunication communication, int id, bool isNew)
        {
            UiMessageBag msg = new UiMessageBag((int)UiMessageTag.C2S_ReqObjectInfo, communication.TopLevelServerNO, MsgProperty.DefaultTrans, false);
            msg.MessageData = new List<object>();

            msg.MessageData.Add(UiObjectSaveMode.Original);
            List<UiObjectIdentity> param = new List<UiObjectIdentity>();
            param.Add(new UiObjectIdentity(UiClassID.DevicePointClass, id));

            msg.MessageData.Add(param);

            communication.SendMessageBag(msg, (comm, rndMsg, sendMsg) =>
            {
                if (rndMsg != null && rndMsg.MessageData.Count > 1)
                {
                    List<UiNameObject> list = rndMsg.MessageData[1] as List<UiNameObject>;
                    if (list != null && list.Count > 0)
                    {
                        UiDevicePointClass cls = list[0] as UiDevicePointClass;
                        if (cls != null)
                        {
                            this.UpdateDevicePointClassList(comm.RemoteStringMachineCode, cls);

                            if (isNew)
                            {
                                if (DevicePointClassAdded != null)
                                {
                                    this.DevicePointClassAdded(id, new ObjectInfoChangeArgs(comm.RemoteStringMachineCode, cls));
                                }
                            }
                            else
                            {
                                if (DevicePointClassChanged != null)
                                {
                                    this.DevicePointClassChanged(id, new ObjectInfoChangeArgs(comm.RemoteStringMachineCode, cls));
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Raises DevicePointClassDeleted only when the id was cached for that machine, passing the
        /// removed object; the machine's inner dictionary stays even when it becomes empty.
        /// </summary>
        private void DeleteDevicePointClass(UiServerTcpCommunication communication, int id)
        {
            SortedDictionary<int, UiDevicePointClass> clsList;
            if (this.m_DevicePointClassList.TryGetValue(communication.RemoteStringMachineCode, out clsList))
            {
                UiDevicePointClass cls;
                if (clsList.TryGetValue(id, out cls))
                {
                    clsList.Remove(id);

                    if (this.DevicePointClassDeleted != null)
                    {
                        this.DevicePointClassDeleted(id, new ObjectInfoChangeArgs(communication.RemoteStringMachineCode, cls));
                    }
                }
            }
        }

        private void ReleaseResourceByCommunication(string machineCode)
        {
            if (!string.IsNullOrEmpty(machineCode))
            {
                this.m_DevicePointClassList.Remove(machineCode);
            }
        }

        /// <summary>
        /// Asks for every object of the DevicePointClass class including subclasses; the reply's
        /// object list is expected at index 6, so the reply must hold at least seven items. Each
        /// listed object is merged into the cache, and no event is raised for them.
        /// </summary>
        private void GetAllDevicePointClass(UiServerTcpCommunication communication)
        {
            UiMessageBag msg = new UiMessageBag((int)UiMessageTag.C2S_ReqAllSameClassObjectInfo, communication.TopLevelServerNO, MsgProperty.DefaultTrans, false);

            msg.MessageData.Add(UiObjectSaveMode.Original); //Get Original object
            msg.MessageData.Add(UiClassID.DevicePointClass);    //Get object by class ID
            msg.MessageData.Add(true);                   //Is contain sub class
            msg.MessageData.Add(-1);            // can't set id, must be -1

            communication.SendMessageBag(msg, (comm, rndMsg, rstMsg) =>
            {
                if (rndMsg != null && rndMsg.MessageData != null && rndMsg.MessageData.Count > 6)
                {
                    List<UiNameObject> objList = rndMsg.MessageData[6] as List<UiNameObject>;
                    if (objList != null)
                    {
                        string machineCode = comm.RemoteStringMachineCode;
                        foreach (UiDevicePointClass point in objList)
                        {
                            this.UpdateDevicePointClassList(machineCode, point);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Inserts or replaces one class: for a known machine the entry with the same id is removed
        /// before the new one is added, so a repeated id overwrites rather than throws; an unknown
        /// machine gets a new sorted dictionary.
        /// </summary>
        void UpdateDevicePointClassList(string machineCode, UiDevicePointClass devicePointClass)
        {
            SortedDictionary<int, UiDevicePointClass> list;
            if (this.m_DevicePointClassList.TryGetValue(machineCode, out list))
            {
                list.Remove(devicePointClass.Id);
                list.Add(devicePointClass.Id, devicePointClass);
            }
            else
            {
                list = new SortedDictionary<int, UiDevicePointClass>();
                list.Add(devicePointClass.Id, devicePointClass);
                this.m_DevicePointClassList.Add(machineCode, list);
            }
        }
        #endregion

        private class Nested
        {
            public static readonly DevicePointClassUtility Singleton = new DevicePointClassUtility();
        }
    }
}
