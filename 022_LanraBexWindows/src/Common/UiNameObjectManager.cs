/*
 * Wraps request and reply exchanges with a server for one kind of named object: reading one
 * object, updating it, adding it under a container, deleting it and listing its children. Each
 * method builds a UiMessageBag from a message type and the connection's TopLevelServerNO, then
 * fills MessageData in a fixed positional order. It sends the bag and turns the reply inside a
 * callback into a value for the caller's action, so results arrive through callbacks rather than
 * return values. One lazily created instance is reached through Single, and two plain data holders
 * for device models and their commands sit alongside.
 */
using System;
using System.Collections.Generic;
using WelneTro.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.MessageCommonStruct;

namespace LanraBex.Windows.Common
{
    public class UiNameObjectManager
    {
        /// <summary>
        /// Shared instance behind Single; it stays null until Single is first read.
        /// </summary>
        private static UiNameObjectManager s_Manager = null;

        public static UiNameObjectManager Single
        {
            get
            {
                // The first read creates the instance, and every later read returns that same one.
                if (s_Manager == null)
                {
                    s_Manager = new UiNameObjectManager();
                }
                return s_Manager;
            }
        }

        /// <summary>
        /// A private constructor leaves Single as the only way to obtain an instance.
        /// </summary>
        private UiNameObjectManager() { }

        /// <summary>
        /// Requests one object by class and id. The action receives the first object in the reply,
        /// or null when the connection is null, no reply came, the reply failed, or it holds no
        /// non-empty object list at index 1.
        /// </summary>
        public void GetNameObject(UiServerTcpCommunication communication, int nId, UiClassID nClassID, Action<UiNameObject> action)
        {
            if (null != communication)
            {
                UiMessageBag msgBag = new UiMessageBag(
                    (int)UiMessageTypeEnum.GetNameObjectByIDMsg,
                    communication.TopLevelServerNO,
                    MsgProperty.None, false);
                // The payload is positional: the save mode goes at index 0 and a one-element
                // identity list at index 1.
                msgBag.MessageData.Add(UiObjectSaveMode.TempProperty);
                msgBag.MessageData.Add(new List<UiObjectIdentity>() { new UiObjectIdentity(nClassID, nId) });

                communication.SendMessageBag(msgBag,
                    (comm, rndMsg, sndMsg) =>
                    {
                        UiNameObject resultObject = null;
                        if ((null != rndMsg) && (rndMsg.Head.ErrorCode.IsSucceeded()))
                        {
                            // The `as` cast yields null when index 1 holds another type, which
                            // leaves the result null instead of throwing.
                            List<UiNameObject> list = rndMsg.MessageData[1] as List<UiNameObject>;
                            if ((null != list) && (list.Count > 0))
                            {
                                resultObject = list[0];
                            }
                        }
                        if (null != action)
                        {
                            action(resultObject);
                        }
                    });
            }
            else
            {
                if (null != action)
                {
                    action(null);
                }
            }
        }

        /// <summary>
        /// Sends one object for update. The header error code is the first result, and a succeeding
        /// reply that lists per-object results replaces it with the first entry's OperationResult.
        /// For example, a succeeding header with list[0] reporting a failure hands that failure to
        /// the action.
        /// </summary>
        public void UpdateNameObject(UiServerTcpCommunication communication, UiNameObject nameObject, Action<ResponseError> action)
        {
            if ((null != communication) && (null != nameObject))
            {
                UiMessageBag msgBag = new UiMessageBag(
                    (int)UiMessageTypeEnum.UpdateObjectMsg,
                    communication.TopLevelServerNO,
                    MsgProperty.None, false);
                msgBag.MessageData.Add(new List<UiNameObject>() { nameObject });

                communication.SendMessageBag(msgBag,
                    (comm, rndMsg, sndMsg) =>
                    {
                        // A missing reply is reported as ErrorHandle.
                        ResponseError result = (null != rndMsg) ? rndMsg.Head.ErrorCode : ResponseError.ErrorHandle;
                        if (result.IsSucceeded() && (rndMsg.MessageData.Count > 0))
                        {
                            List<OperatingResultsStruct> list = rndMsg.MessageData[0] as List<OperatingResultsStruct>;
                            if ((null != list) && (list.Count > 0))
                            {
                                result = list[0].OperationResult;
                            }
                        }

                        if (null != action)
                        {
                            action(result);
                        }
                    });
            }
            else
            {
                if (null != action)
                {
                    action(ResponseError.ErrorHandle);
                }
            }
        }

        /// <summary>
        /// Adds nameObject under the container named by class and id. MessageData is replaced by a
        /// two-item list with the container identity first and the object second, and the action
        /// receives only the reply header's error code.
        /// </summary>
        public void AddNameObject(UiServerTcpCommunication communication, UiClassID containerClassId, int containerId, UiNameObject nameObject, Action<ResponseError> action)
        {
            if (null != communication)
            {
                UiMessageBag msgBag = new UiMessageBag(
                    (int)UiMessageTypeEnum.AddObjectMsg,
                    communication.TopLevelServerNO,
                    MsgProperty.None, false)
                {
                    MessageData = new List<object> 
                    {
                        new UiObjectIdentity (containerClassId,containerId),
                     nameObject }
                };

                communication.SendMessageBag(msgBag,
                    (comm, rndMsg, sndMsg) =>
                    {
                        if (null != action)
                        {
                            action((null != rndMsg) ? rndMsg.Head.ErrorCode : ResponseError.ErrorHandle);
                        }
                    });
            }
            else
            {
                if (null != action)
                {
                    action(ResponseError.ErrorHandle);
                }
            }
        }

        /// <summary>
        /// Deletes the object named by class and id; the action receives the header error code, or
        /// ErrorHandle when no reply arrives.
        /// </summary>
        public void DeleteNameObject(UiServerTcpCommunication communication, UiClassID classId, int id, Action<ResponseError> action)
        {
            UiMessageBag msgBag = new UiMessageBag(
                (int)UiMessageTypeEnum.DeleteObjectMsg,
                communication.TopLevelServerNO,
                MsgProperty.None, false);
            msgBag.MessageData.Add(new UiObjectIdentity(classId, id));

            communication.SendMessageBag(msgBag,
                (comm, rndMsg, sndMsg) =>
                {
                    if (null != action)
                    {
                        action((null != rndMsg) ? rndMsg.Head.ErrorCode : ResponseError.ErrorHandle);
                    }
                });
        }

        /// <summary>
        /// Lists the children of childClassId under the given parent, with IsDerivedClass set so
        /// derived classes are included too. The reply can arrive as several messages that are
        /// merged before the action runs.
        /// </summary>
        public void GetChildNameObject(UiServerTcpCommunication communication, UiClassID classId, int id, UiClassID childClassId, Action<List<UiNameObject>> action)
        {
            UiMessageBag msgBag = new UiMessageBag(
                (int)UiMessageTypeEnum.GetSpecialSubObjMsg,
                communication.TopLevelServerNO,
                MsgProperty.None, false);
            msgBag.MessageData.Add(UiObjectSaveMode.TempProperty);
            msgBag.MessageData.Add(new UiObjectIdentity(classId, id));
            msgBag.MessageData.Add(new List<GetSpecialSubObjectsType> { new GetSpecialSubObjectsType { ClassID = childClassId, IsDerivedClass = true } });

            // This list is captured by the callback, so objects from successive reply messages
            // collect into one result.
            List<UiNameObject> nameObjectList = new List<UiNameObject>();
            communication.SendMessageBag(msgBag, (com, responseMessage, requestmsg) =>
            {
                // A missing or failed reply ends the request with null instead of a partial list.
                if ((null == responseMessage) || (false == responseMessage.Head.ErrorCode.IsSucceeded()))
                {
                    if (null != action)
                    {
                        action(null);
                    }
                    return;
                }
                // Each reply message carries its objects at index 2; a null or empty list there
                // adds nothing.
                List<UiNameObject> objectList = responseMessage.MessageData[2] as List<UiNameObject>;
                if ((null != objectList) && (objectList.Count > 0))
                {
                    nameObjectList.AddRange(objectList);
                }

                // The action fires only on the message without a follow-up. For example, three
                // replies carrying 2, 0 and 3 objects produce a single call with 5 objects.
                if ((false == responseMessage.Head.HasFollowMsg) && (null != action))
                {
                    action(nameObjectList);
                }
            });
        }
    }

    /// <summary>
    /// Mutable holder for a device model's id, name, flag, two counts and command list; ToString
    /// returns Name, so any display that formats the object as text shows the name.
    /// </summary>
    public class DeviceModelInfo
    {
        private int m_ModelId = 0;
        public int ModelId { get { return m_ModelId; } set { m_ModelId = value; } }

        string m_Name = "";
        public string Name { get { return m_Name; } set { m_Name = value; } }

        private int m_Flag = 0;
        public int Flag { get { return m_Flag; } set { m_Flag = value; } }

        private int m_SetttingInfoByteCount = 0;
        public int SetttingInfoByteCount { get { return m_SetttingInfoByteCount; } set { m_SetttingInfoByteCount = value; } }

        private int m_ComChannelCount = 0;
        public int ComChannelCount { get { return m_ComChannelCount; } set { m_ComChannelCount = value; } }

        /// <summary>
        /// The command list starts empty rather than null, though the setter can replace it with
        /// any list, null included.
        /// </summary>
        private List<DeviceCommandInfo> m_CommandInfoList = new List<DeviceCommandInfo>();
        public List<DeviceCommandInfo> CommandInfoList { get { return m_CommandInfoList; } set { m_CommandInfoList = value; } }

        public override string ToString()
        {            
            return Name;
        }      
    }


    /// <summary>
    /// Holds a command id together with Reg and Count, all defaulting to zero.
    /// </summary>
    public class DeviceCommandInfo
    {
        private int m_CmdId = 0;
        public int CmdId { get { return m_CmdId; } set { m_CmdId = value; } }

        private int m_Reg = 0;
        public int Reg { get { return m_Reg; } set { m_Reg = value; } }

        private int m_Count = 0;
        public int Count { get { return m_Count; } set { m_Count = value; } }
    }
}
