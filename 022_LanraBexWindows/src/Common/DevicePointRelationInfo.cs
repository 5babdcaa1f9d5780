using LanraBex.Entity;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// One DevicePoint entry of a model's relation file (see DevicePointConfigManager):
    /// the register block it occupies and how its value is read and written.
    /// </summary>
    public class DevicePointRelationInfo
    {
        private int m_Index;
        private ushort m_StartAddress;
        private ushort m_AddressCount;
        private FieldType m_DevicePointType = FieldType.Int;
        private int m_Bit;
        private DataConversionType m_ConversionType = DataConversionType.None;
        private int m_ValueLength;
        private int m_MinValue;
        private uint m_MaxValue;
        private int m_ReadCommand;
        private int m_WriteSingleCommand;
        private int m_WriteMultipleCommand;
        private bool m_IsWriteProtection;
        private bool m_IsAutoUploadData;
        private double m_Ratio = 1;
        private bool m_IsSupportHide;

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }
        public ushort StartAddress
        {
            get { return m_StartAddress; }
            set { m_StartAddress = value; }
        }
        public ushort AddressCount
        {
            get { return m_AddressCount; }
            set { m_AddressCount = value; }
        }
        public FieldType DevicePointType
        {
            get { return m_DevicePointType; }
            set { m_DevicePointType = value; }
        }
        public int Bit
        {
            get { return m_Bit; }
            set { m_Bit = value; }
        }
        public DataConversionType ConversionType
        {
            get { return m_ConversionType; }
            set { m_ConversionType = value; }
        }
        public int ValueLength
        {
            get { return m_ValueLength; }
            set { m_ValueLength = value; }
        }
        public int MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }
        public uint MaxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }
        public int ReadCommand
        {
            get { return m_ReadCommand; }
            set { m_ReadCommand = value; }
        }
        public int WriteSingleCommand
        {
            get { return m_WriteSingleCommand; }
            set { m_WriteSingleCommand = value; }
        }
        public int WriteMultipleCommand
        {
            get { return m_WriteMultipleCommand; }
            set { m_WriteMultipleCommand = value; }
        }
        public bool IsWriteProtection
        {
            get { return m_IsWriteProtection; }
            set { m_IsWriteProtection = value; }
        }
        public bool IsAutoUploadData
        {
            get { return m_IsAutoUploadData; }
            set { m_IsAutoUploadData = value; }
        }
        public double Ratio
        {
            get { return m_Ratio; }
            set { m_Ratio = value; }
        }
        public bool IsSupportHide
        {
            get { return m_IsSupportHide; }
            set { m_IsSupportHide = value; }
        }
    }
}
