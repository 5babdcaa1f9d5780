// Stand-in for WelneTro.UiMessage, the message layer and server connection of the WelneTro
// workstation server's client platform: message bags with their head and error code, the command
// ids, the structs messages carry, and the UiServerTcpCommunication connection. The assembly is
// not available; only the members 022 LanraBex.Windows calls. There is no server: a connection is
// never open, and every message sent is answered at once with an empty reply whose error code is
// NotConnected. Command ids are numbered here only to tell them apart; no server reads them.
// (The native socket library of the same assembly, UiOverlappedSocket.cs, is compiled in too.)
using System;
using System.Collections.Generic;
using WelneTro.MessageCommonStruct;
using WelneTro.UiObject;

namespace WelneTro.MessageCommonStruct
{
    public enum ResponseError
    {
        OK = 0,
        NO_ERROR = OK,
        NoError = OK,
        None = OK,
        Success = OK,
        eNoError = OK,
        ErrorHandle = 1,
        msgErrIncorrectMessage,
        NotConnected,
    }

    public static class ResultCodeEnumJudgeHelper
    {
        public static bool IsSucceeded(this ResponseError error) { return error == ResponseError.OK; }
        public static bool IsFailed(this ResponseError error) { return error != ResponseError.OK; }
    }
}

namespace WelneTro.UiMessage
{
    public enum MsgProperty { None = 0, Empty = None, DefaultTrans, ControlCenter }

    public class UiMessageHead
    {
        public ResponseError ErrorCode { get; set; }

        /// <summary>
        /// More replies of the same message follow.
        /// </summary>
        public bool HasFollowMsg { get; set; }
    }

    public class UiMessageBag
    {
        public UiMessageBag(long cmdId, UiServerNO serverNo, MsgProperty property = MsgProperty.None, bool isResponse = false)
        {
            CmdID = (int)cmdId;
            ServerNO = serverNo;
            Property = property;
            Head = new UiMessageHead();
            MessageData = new List<object>();
        }

        public int CmdID { get; private set; }
        public UiServerNO ServerNO { get; private set; }
        public MsgProperty Property { get; private set; }
        public UiMessageHead Head { get; private set; }
        public List<object> MessageData { get; set; }
    }

    /// <summary>
    /// Reply to a message: the connection, the reply and the message sent.
    /// </summary>
    public delegate void SendBagCallback(UiServerTcpCommunication comm, UiMessageBag responseMessage, UiMessageBag requestMessage);

    public class CommunicationEventArgs : EventArgs
    {
        public CommunicationEventArgs(UiServerTcpCommunication communication) { Communication = communication; }
        public UiServerTcpCommunication Communication { get; private set; }
    }

    public class MessageBagEventArgs : EventArgs
    {
        public MessageBagEventArgs(UiServerTcpCommunication communication, UiMessageBag messageBag)
        {
            Communication = communication;
            MessageBag = messageBag;
        }

        public UiServerTcpCommunication Communication { get; private set; }
        public UiMessageBag MessageBag { get; private set; }
    }

    public class UiServerInfo
    {
        public string ServerAddress { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Connection to one workstation server. There is no server: it is never open, raises no
    /// message, and answers every message with NotConnected.
    /// </summary>
    public class UiServerTcpCommunication
    {
        public UiServerTcpCommunication(UiServerInfo serverInfo, UiServerNO topLevelServerNO, int topLevelServerNodeID)
        {
            ServerInfo = serverInfo;
            TopLevelServerNO = topLevelServerNO;
            TopLevelServerNodeID = topLevelServerNodeID;
            RemoteStringMachineCode = string.Empty;
        }

        public event EventHandler<MessageBagEventArgs> MessageBagReceived;
        public event EventHandler<CommunicationEventArgs> Closed;

        public UiServerInfo ServerInfo { get; private set; }
        public UiServerNO TopLevelServerNO { get; private set; }
        public int TopLevelServerNodeID { get; private set; }
        public string RemoteStringMachineCode { get; private set; }
        public bool IsOpen { get { return false; } }

        public UiMessageBag SendMessageBagWait(UiMessageBag message)
        {
            UiMessageBag reply = new UiMessageBag(message.CmdID, message.ServerNO, message.Property, true);
            reply.Head.ErrorCode = ResponseError.NotConnected;
            return reply;
        }

        /// <summary>
        /// As SendMessageBag; timeoutCallback would run when no reply came within timeout ms.
        /// </summary>
        public void SendMessageBag(UiMessageBag message, SendBagCallback sendCallback, Action timeoutCallback, int timeout)
        {
            SendMessageBag(message, sendCallback);
        }

        public void SendMessageBag(UiMessageBag message, SendBagCallback sendCallback = null)
        {
            UiMessageBag reply = SendMessageBagWait(message);
            if (sendCallback != null)
            {
                sendCallback(this, reply, message);
            }
        }

        /// <summary>
        /// Sends the messages one after the other, each answered through the callback, then runs
        /// the completion.
        /// </summary>
        public void SendMessageBagInSequence(List<UiMessageBag> messages, SendBagCallback sendCallback, bool stopOnError = true, Action completed = null)
        {
            foreach (UiMessageBag message in messages)
            {
                UiMessageBag reply = SendMessageBagWait(message);
                if (sendCallback != null)
                {
                    sendCallback(this, reply, message);
                }
                if (stopOnError && reply.Head.ErrorCode != ResponseError.OK)
                {
                    return;
                }
            }
            if (completed != null)
            {
                completed();
            }
        }
    }

    public static class Msg
    {
        public const int msgReadObject = 1;
        public const int msgDeleteObject = 2;
        public const int msgOperatorChanged = 3;
        public const int icSysConfigProcessor_CreateObject = 4;
    }

    public static class MsgCmdID
    {
        public const int CMD_GET_SINGLEOBJECT = 101;
        public const int CMD_GET_PLURALOBJECTS = 102;
        public const int CMD_GET_WITHPARAMOBJECTTREE = 103;
        public const int CMD_GET_INITPARAMOBJECTTREE = 104;
        public const int CMD_DELETE_OBJECT = 105;
    }

    public static class CommandID { public const int UmidGetList = 201; }

    public static class UiMessageId
    {
        public const int ID_UM_Get_Object = 301;
        public const int ID_UM_Set_Objects_Info = 302;
    }

    public static class UiMessageID { public const int WRITE_SERVER_OBJECT_REQ = 401; }

    public static class UiMessageCmdID
    {
        public const int ReqQueryObject = 501;
        public const int ReqQueryObjectCuseAssociation = 502;
        public const int ReqWriteObject = 503;
    }

    public static class UiMessageTypeEnum
    {
        public const int AddObjectMsg = 601;
        public const int DeleteObjectMsg = 602;
        public const int UpdateObjectMsg = 603;
        public const int GetNameObjectByIDMsg = 604;
        public const int GetSpecialSubObjMsg = 605;

        public static class SqlString { public const int CommonDataSqlString = 606; }
    }

    /// <summary>
    /// Texts the server keeps per language, such as the results of a card swipe.
    /// </summary>
    public class MJDataMultiLanguageServer
    {
        private static readonly MJDataMultiLanguageServer s_singleton = new MJDataMultiLanguageServer();

        public static MJDataMultiLanguageServer Singleton { get { return s_singleton; } }

        public Dictionary<int, string> UiBrushCardResultCollection { get; private set; } = new Dictionary<int, string>();
    }

    public static class SingleObjectID { public const int Module_AuthorizationLicense = 1; }

    public enum UiMessageTag { C2S_ReqObjectInfo = 701, C2S_ReqAllSameClassObjectInfo }
    public enum UiWorkStation { MSG_OBJECT_GET = 801, MSG_OBJECT_ADD, MSG_OBJECT_MODIFY }
    public enum UiObjectMessage { NameObjectCreate = 901, AttributeUptate, GetName }
    public enum MultMsgSendEnum { DeviceDotsPotentialTemperature = 1001, AlarAlarmPush }
    public enum RequestMessageEnum { DevicePoint = 1101 }
    public enum RequestType { eRequestAccess = 1201, eRequestUiObject_GetSingleTable, eRequestUiObject_Modify }
    public enum RequestWorkStationMessage { GetFileMd5ByNameObject = 1301 }
    public enum MCType { ReadAuthorizationLicenseInformation = 1401, GetSpecifyAuthorizationLicenseInformation, RefreshAuthorizationLicense, SyncModify }

    /// <summary>
    /// Result of one operation in a reply.
    /// </summary>
    public class OperatingResultsStruct
    {
        public ResponseError OperationResult { get; set; }
    }

    public class GetSpecialSubObjectsType
    {
        public UiClassID ClassID { get; set; }
        public bool IsDerivedClass { get; set; }
    }

    /// <summary>
    /// A line for the server's operation log.
    /// </summary>
    public class WriteLogStruct
    {
        public WriteLogStruct(string text, int logType, int classId, int objectId, int serverNo)
        {
            Text = text;
            LogType = logType;
            ClassId = classId;
            ObjectId = objectId;
            ServerNo = serverNo;
        }

        public string Text { get; private set; }
        public int LogType { get; private set; }
        public int ClassId { get; private set; }
        public int ObjectId { get; private set; }
        public int ServerNo { get; private set; }
    }

    /// <summary>
    /// Request for one device point's value.
    /// </summary>
    public class DevicePointMsg
    {
        public uint DeviceID { get; set; }
        public uint PointIndex { get; set; }
        public uint Mask { get; set; }
    }

    public class DevicePointMsgReturn : DevicePointMsg
    {
        public UiNameObject NameObject { get; set; }
    }

    /// <summary>
    /// A device point's value pushed by the server.
    /// </summary>
    public class DevicePoint
    {
        public int ID { get; set; }
        public int DeviceIndex { get; set; }
        public object DeviceData { get; set; }
    }
}

namespace WelneTro.Services
{
    using WelneTro.UiObject;

    /// <summary>
    /// The alarms the workstation server reports. There is no server: there is no alarm manager.
    /// </summary>
    public static class AlarmService
    {
        public static AlarmManager AlarmManager { get { return null; } }
    }

    public class AlarmManager
    {
        public List<UiAlarm> GetAlarmsByDeviceIdEx(int deviceId, int topLevelServerNodeID) { return new List<UiAlarm>(); }
    }
}
