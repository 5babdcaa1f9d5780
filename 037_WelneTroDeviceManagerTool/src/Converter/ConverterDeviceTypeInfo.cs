/*
 * Holds the converter device-type data that the tool reads from and writes to a converter, as
 * property-change-notifying models suited to data binding. ConverterDeviceTypeInfo is a summary
 * entry decoded from a byte reply. ConverterDeviceTypeDetailInfo carries the serial settings plus
 * a list of ConverterRegisterInfo blocks. Setting RegisterType on a block rebuilds its allowed
 * read and write command lists and picks default commands, so code that restores saved values must
 * set RegisterType before ReadCommand and WriteCommand.
 */
namespace WelneTro.DeviceManagerTool.Converter
{
    using System;
    using System.Text;
    using WelneTro.DataSerialization;
    using System.Collections.ObjectModel;
    /// <summary>
    /// One entry of the device-type list; the list query keeps an entry only when its Name is not
    /// blank and its Index matches the slot it asked for.
    /// </summary>
    public class ConverterDeviceTypeInfo : BasePropertyChangedNotifier
    {
        private int m_Index;

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; OnPropertyChanged("Index"); }
        }

        private string m_Name = ""; 
        
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; OnPropertyChanged("Name"); }
        }

        private int m_RegisterCount;

        public int RegisterCount
        {
            get { return m_RegisterCount; }
            set { m_RegisterCount = value; OnPropertyChanged("RegisterCount"); }
        }

        /// <summary>
        /// Decodes one entry from recvData starting at offset and leaves offset just past it: a
        /// 32-bit index, a 32-byte name field, a 16-bit register count and a further 16-bit value.
        /// Callers can read consecutive entries by reusing the same offset.
        /// </summary>
        public void FromBytes(byte[] recvData, ref int offset)
        {
            this.Index = BaseParseUtility.ReadInt32(recvData, ref offset);

            byte[] nameBytes = BaseParseUtility.ReadByteArray(recvData, ref offset, 32);
            // The name field is fixed at 32 bytes of GBK text, so trailing NUL padding is trimmed
            // off after decoding.
            this.Name = Encoding.GetEncoding("GBK").GetString(nameBytes).Trim().Trim(new char[] { '\0' });

            this.RegisterCount = BaseParseUtility.ReadInt16(recvData, ref offset);

            // The value is read only to advance offset past the end of the record; it is not
            // stored.
            BaseParseUtility.ReadInt16(recvData, ref offset);
        }
    }

    /// <summary>
    /// The defaults (9600, 8, parity 0, stop bit 1, 100 and 100) stay in place until a device reply
    /// or the user overwrites them.
    /// </summary>
    public class ConverterDeviceTypeDetailInfo : BasePropertyChangedNotifier
    {
        private int m_Baudrate = 9600;

        public int Baudrate
        {
            get { return m_Baudrate; }
            set { m_Baudrate = value; OnPropertyChanged("Baudrate"); }
        }
        private int m_Databit = 8;

        public int Databit
        {
            get { return m_Databit; }
            set { m_Databit = value; OnPropertyChanged("Databit"); }
        }
        private int m_Parity;

        public int Parity
        {
            get { return m_Parity; }
            set { m_Parity = value; OnPropertyChanged("Parity"); }
        }
        private int m_Stopbit = 1;

        public int Stopbit
        {
            get { return m_Stopbit; }
            set { m_Stopbit = value; OnPropertyChanged("Stopbit"); }
        }
        private int m_HeadTimeOut = 100;

        public int HeadTimeOut
        {
            get { return m_HeadTimeOut; }
            set { m_HeadTimeOut = value; OnPropertyChanged("HeadTimeOut"); }
        }
        private int m_TailTimeOut = 100;

        public int TailTimeOut
        {
            get { return m_TailTimeOut; }
            set { m_TailTimeOut = value; OnPropertyChanged("TailTimeOut"); }
        }

        /// <summary>
        /// Order matters here: it is serialized and parsed in list order as fixed 8-byte register
        /// records.
        /// </summary>
        private ObservableCollection<ConverterRegisterInfo> m_RegisterInfoList = new ObservableCollection<ConverterRegisterInfo>();
        public ObservableCollection<ConverterRegisterInfo> RegisterInfoList
        {
            get { return m_RegisterInfoList; }
            set { m_RegisterInfoList = value; OnPropertyChanged("RegisterInfoList"); }
        }
    }

    /// <summary>
    /// Describes one register block. A new instance starts in the same state that RegisterType 0
    /// produces: read command 1, write commands 5 and 15.
    /// </summary>
    public class ConverterRegisterInfo : BasePropertyChangedNotifier
    {
        private int m_StartRegister;

        public int StartRegister
        {
            get { return m_StartRegister; }
            set { m_StartRegister = value; OnPropertyChanged("StartRegister"); }
        }
        private int m_RegisterCount;

        public int RegisterCount
        {
            get { return m_RegisterCount; }
            set { m_RegisterCount = value; OnPropertyChanged("RegisterCount"); }
        }
        private int m_RegisterType;

        /// <summary>
        /// The lists are cleared and refilled in place, not replaced, so anything holding the
        /// collection instances sees the new choices. Each branch also sets ReadCommand and
        /// WriteCommand, which overwrites any value assigned before this property.
        /// </summary>
        public int RegisterType
        {
            get { return m_RegisterType; }
            set 
            { 
                m_RegisterType = value; 
                OnPropertyChanged("RegisterType");
                if (value == 0)
                {
                    this.ReadCommandList.Clear();
                    this.ReadCommandList.Add(1);
                    this.WriteCommandList.Clear();
                    this.WriteCommandList.Add(5);
                    this.WriteCommandList.Add(15);

                    this.ReadCommand = 1;
                    this.WriteCommand = 5;
                }
                else if (value == 1)
                {
                    // Type 1 offers read command 2 and no write command; WriteCommand 0 marks that
                    // no write is available.
                    this.ReadCommandList.Clear();
                    this.ReadCommandList.Add(2);
                    this.WriteCommandList.Clear();

                    this.ReadCommand = 2;
                    this.WriteCommand = 0;
                }
                else if (value == 2)
                {
                    // Type 2 behaves like type 1 but with read command 4.
                    this.ReadCommandList.Clear();
                    this.ReadCommandList.Add(4); 
                    this.WriteCommandList.Clear();

                    this.ReadCommand = 4;
                    this.WriteCommand = 0;
                }
                else
                {
                    // Every other value, including negative ones, falls here: read command 3,
                    // write commands 6 and 16.
                    this.ReadCommandList.Clear();
                    this.ReadCommandList.Add(3);                    
                    this.WriteCommandList.Clear();
                    this.WriteCommandList.Add(6);
                    this.WriteCommandList.Add(16);

                    this.ReadCommand = 3;
                    this.WriteCommand = 6;
                }
                // These notify on the list properties themselves, in addition to the change events
                // that the collections raise while being cleared and refilled.
                OnPropertyChanged("ReadCommandList");
                OnPropertyChanged("WriteCommandList");
            }
        }
        private int m_ReadCommand;

        public int ReadCommand
        {
            get { return m_ReadCommand; }
            set { m_ReadCommand = value; OnPropertyChanged("ReadCommand"); }
        }

        private ObservableCollection<int> m_ReadCommandList = new ObservableCollection<int>();
        public ObservableCollection<int> ReadCommandList
        {
            get { return m_ReadCommandList; }
            set { m_ReadCommandList = value; OnPropertyChanged("ReadCommandList"); }
        }

        private int m_WriteCommand;

        public int WriteCommand
        {
            get { return m_WriteCommand; }
            set { m_WriteCommand = value; OnPropertyChanged("WriteCommand"); }
        }

        private ObservableCollection<int> m_WriteCommandList = new ObservableCollection<int>();
        public ObservableCollection<int> WriteCommandList
        {
            get { return m_WriteCommandList; }
            set { m_WriteCommandList = value; OnPropertyChanged("WriteCommandList"); }
        }

        /// <summary>
        /// Filled directly rather than through RegisterType, so m_RegisterType stays 0 while the
        /// lists already match type 0.
        /// </summary>
        public ConverterRegisterInfo()
        {
            this.ReadCommandList.Add(1);
            this.WriteCommandList.Add(5);
            this.WriteCommandList.Add(15);
            this.ReadCommand = 1;
            this.WriteCommand = 5;
        }
    }
}
