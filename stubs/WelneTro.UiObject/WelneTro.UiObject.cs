// Stand-in for WelneTro.UiObject, the object model of the WelneTro workstation server's client
// platform: class ids, server numbers, object identities and save modes (WelneTro.MessageCommonStruct),
// named objects (operators, operator groups, security objects and locks, alarm classes, templates
// and filter ways, alarms, device points) and the displayers the object tree shows them through.
// The assembly is not available; this holds only the members 022 LanraBex.Windows calls, as plain
// objects keeping the values they are given. No server fills them here. The platform's class
// hierarchy is not known: a class id derives only from itself.
using System;
using System.Collections.Generic;
using WelneTro.MessageCommonStruct;
using WelneTro.UiGlobal;

namespace WelneTro.UiObject
{
    public enum UiClassID
    {
        Invalid = 0,
        ClassRoot,
        NameObject,
        NodeObject,
        Server,
        WelneTro,
        Directory,
        Dir_Builtin,
        Area,
        PhysicalComputer,
        PhysicalDevice,
        PhysicalMultipleIO,
        AlarmControl,
        UIClassID_UiController,
        UIClassID_UiDeviceLine,
        UIClassID_UiObjectPoint,
        ValueAnalogDevicePoint,
        AlarmStateDevicePoint,
        DevicePointClass,
        P_AlarmClass,
        P_ObjectBaseDataManager,
        Client_TemplateBaseData,
        CLASS_ALARMFILTERWAY,
        CLASS_ALARMFILTERWAY_BRUSHRESULT,
        CLASS_ALARMFILTERWAY_CUSTOMALARMLEVEL,
        CLASS_ALARMFILTERWAY_PROALARMLEVEL,
        OpGroupInterface,
        OpGroupService,
        OpGroupSystem,
        ucidUserSercurity,
        SystemPrivilegeObject,
        Operator = 1201,
        OperatorGroup,
        PrivilegeObject,
        PrivilegeLock,
        OPERATOR = Operator,
        CID_OperatorGroup = OperatorGroup,
        UiOperatorGroup = OperatorGroup,
        UiPrivilegeObject = PrivilegeObject,
        UiPrivilegeLock = PrivilegeLock,
        ucidPrivilegeLock = PrivilegeLock,
    }

    public static class UiClassIDExtension
    {
        public static bool IsDerivedFrom(this UiClassID classId, UiClassID baseClassId)
        {
            return UiNameObject.IsDerivedFrom(classId, baseClassId);
        }
    }

    /// <summary>
    /// Number of a server in the server tree; 0 is no server.
    /// </summary>
    public struct UiServerNO : IEquatable<UiServerNO>
    {
        public static readonly UiServerNO Empty = new UiServerNO();

        public UiServerNO(int value) : this() { Value = value; }

        public int Value { get; private set; }

        public bool IsEmpty { get { return Value == 0; } }

        public bool Equals(UiServerNO other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is UiServerNO && Equals((UiServerNO)obj); }
        public override int GetHashCode() { return Value; }
        public override string ToString() { return Value.ToString(); }
        public static bool operator ==(UiServerNO a, UiServerNO b) { return a.Value == b.Value; }
        public static bool operator !=(UiServerNO a, UiServerNO b) { return a.Value != b.Value; }
    }

    public enum AlarmLevel { Information, Waring, Critical, Self }

    public enum UiNameObjectStatusIndex { Normal, eNormal = Normal }

    /// <summary>
    /// What the tree shows of an object: its identity and name.
    /// </summary>
    public class ItemDisplayer
    {
        public UiClassID ObjectClassId { get; set; }
        public int Id { get; set; }
        public UiServerNO ServerNO { get; set; }
        public string FullName { get; set; }
        public UiNameObject NameObject { get; set; }
        public UiObjectAttribute NameObjectAttributeAttribute { get; set; } = new UiObjectAttribute();
    }

    public class ItemNameObjectDisplayer : ItemDisplayer { }

    public static class ItemDisplayerBuilder
    {
        public static ItemDisplayer CreateItemDisplayer(UiNameObject obj, bool isTemp)
        {
            return new ItemNameObjectDisplayer { ObjectClassId = obj.ObjectClassId, Id = obj.Id, ServerNO = obj.ServerNO, FullName = obj.FullName, NameObject = obj };
        }
    }

    /// <summary>
    /// Attribute flags of an object per class, which the server sets: none here.
    /// </summary>
    public class UiObjectAttribute
    {
        public bool TestAttribute(UiClassID classId, UiObjectAttributeType attribute) { return false; }
    }

    public class UiNameObject
    {
        private readonly Dictionary<int, ImageInfo> m_images = new Dictionary<int, ImageInfo>();

        public class ImageInfo
        {
            public DateTime Time { get; set; }
            public byte[] Bitmap { get; set; }
        }

        public UiClassID ObjectClassId { get; set; }
        public int Id { get; set; }
        public UiServerNO ServerNO { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// A new object of the class: the model class for the known ids, otherwise a plain named object.
        /// </summary>
        public static UiNameObject CreateObject(UiClassID classId)
        {
            UiNameObject obj;
            switch (classId)
            {
                case UiClassID.Operator: obj = new UiOperator(); break;
                case UiClassID.OperatorGroup: obj = new UiOperatorGroup(); break;
                case UiClassID.PrivilegeObject: obj = new UiPrivilegeObject(); break;
                case UiClassID.PrivilegeLock: obj = new UiPrivilegeLock(); break;
                case UiClassID.P_AlarmClass: obj = new UiAlarmClass(); break;
                case UiClassID.Client_TemplateBaseData: obj = new UiAlarmTemplate(); break;
                case UiClassID.CLASS_ALARMFILTERWAY: obj = new UiAlarmFilterWay(); break;
                case UiClassID.DevicePointClass: obj = new UiDevicePointClass(); break;
                default: obj = new UiNameObject(); break;
            }
            obj.ObjectClassId = classId;
            return obj;
        }

        public static bool IsDerivedFrom(UiClassID classId, UiClassID baseClassId)
        {
            return classId == baseClassId;
        }

        public Dictionary<int, ImageInfo> GetAllImageInfo() { return m_images; }

        public void SetPhotoImage(int index, DateTime time, byte[] bitmap) { m_images[index] = new ImageInfo { Time = time, Bitmap = bitmap }; }

        public void ClearPhotoImage(int index) { m_images.Remove(index); }

        public override string ToString() { return FullName; }
    }

    public class UiOperator : UiNameObject
    {
        public string OpName { get; set; }
        public string Password { get; set; }
        public string Department { get; set; }
        public string IdNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public HashSet<UiMJobjectKey> Persons { get; set; } = new HashSet<UiMJobjectKey>();
    }

    public class UiOperatorGroup : UiNameObject
    {
        private Dictionary<UiServerNO, Dictionary<long, int>> m_privilegeObject = new Dictionary<UiServerNO, Dictionary<long, int>>();
        private Dictionary<UiServerNO, Dictionary<long, int>> m_privilegeLock = new Dictionary<UiServerNO, Dictionary<long, int>>();

        public Dictionary<UiServerNO, Dictionary<long, int>> GetPrivilegeObject() { return m_privilegeObject; }
        public void SetPrivilegeObject(Dictionary<UiServerNO, Dictionary<long, int>> value) { m_privilegeObject = value; }
        public Dictionary<UiServerNO, Dictionary<long, int>> GetPrivilegeLock() { return m_privilegeLock; }
        public void SetPrivilegeLock(Dictionary<UiServerNO, Dictionary<long, int>> value) { m_privilegeLock = value; }
    }

    public class UiPrivilegeBase : UiNameObject
    {
        /// <summary>
        /// The privileges granted, each (privilege class id &lt;&lt; 32) + privilege id.
        /// </summary>
        public HashSet<ulong> PrivilegeSet { get; set; } = new HashSet<ulong>();
    }

    public class UiPrivilegeObject : UiPrivilegeBase { }
    public class UiPrivilegeLock : UiPrivilegeBase { }

    public class UiAlarmClass : UiNameObject
    {
        public int Level { get; set; }
    }

    public class UiAlarmTemplate : UiNameObject { }

    public class UiServer : UiNameObject
    {
        public int RecordMaxCount { get; set; }
    }

    public class UiAccessObject : UiNameObject
    {
        public HashSet<int> AreaIDs { get; set; } = new HashSet<int>();
    }

    public enum FingerPrinterIndex { LeftThumb, LeftIndex, LeftMiddle, LeftRing, LeftLittle, RightThumb, RightIndex, RightMiddle, RightRing, RightLittle }

    public class UiFilterType
    {
        public int ID { get; set; }
        public List<int> CustomAlarmLevel { get; set; } = new List<int>();
        public List<int> PreDefAlarmLevel { get; set; } = new List<int>();
        public List<int> AlarmClass { get; set; } = new List<int>();
        public List<int> BrushResult { get; set; } = new List<int>();
    }

    public class UiAlarmFilterWay : UiNameObject
    {
        public List<UiFilterType> FilterTypeList { get; set; } = new List<UiFilterType>();
    }

    public class UiAlarm : UiNameObject
    {
        public int nDeviceID { get; set; }
        public int PointIndex { get; set; }
        public bool Cleared { get; set; }
        public bool IsCleared() { return Cleared; }
    }

    public class UiDevicePoint : UiNameObject
    {
        [Flags]
        public enum IoDirection { IoDirection_Input = 1, IoDirection_Output = 2, Modification = 4, IoDirection_ALL = 7 }

        public IoDirection Direction { get; set; }
        public int Index { get; set; }
        public int ParentDeviceID { get; set; }
        public int FirstAreaID { get; set; }
        public string ValueString { get; set; }
        public object PointValue { get; set; }
        public HashSet<int> AreaIDs { get; set; } = new HashSet<int>();
    }

    public class UiDevicePointClass : UiNameObject { }

    /// <summary>
    /// Key of a person an operator is linked to.
    /// </summary>
    public struct UiMJobjectKey
    {
        public int ClassID { get; set; }
        public int ID { get; set; }
        public int ServerNO { get; set; }
    }
}

namespace WelneTro.MessageCommonStruct
{
    using WelneTro.UiObject;

    public struct UiObjectIdentity : IEquatable<UiObjectIdentity>
    {
        public static readonly UiObjectIdentity Empty = new UiObjectIdentity(UiClassID.Invalid, 0);

        public UiObjectIdentity(UiClassID classId, int id) : this() { ClassId = classId; Id = id; }

        public UiClassID ClassId { get; set; }
        public int Id { get; set; }

        public bool Equals(UiObjectIdentity other) { return ClassId == other.ClassId && Id == other.Id; }
        public override bool Equals(object obj) { return obj is UiObjectIdentity && Equals((UiObjectIdentity)obj); }
        public override int GetHashCode() { return ((int)ClassId << 16) ^ Id; }
        public static bool operator ==(UiObjectIdentity a, UiObjectIdentity b) { return a.Equals(b); }
        public static bool operator !=(UiObjectIdentity a, UiObjectIdentity b) { return !a.Equals(b); }
    }

    public enum UiObjectSaveMode
    {
        None = 0,
        Default,
        Original,
        IdentityFullName,
        TempProperty,
        IsDeleted,
        Update,
        FullMode,
        AllAtributteIncludes,
        SaveAllData,
        AllSaveMode,
        All,
        SM_LoadAll,
    }
}

namespace WelneTro.UiGlobal
{
    public enum UiObjectClassType { SysTopServer = 4 }

    public enum UiObjectAttributeType { IsOfficial, IsSQLDataBaseSource }
}
