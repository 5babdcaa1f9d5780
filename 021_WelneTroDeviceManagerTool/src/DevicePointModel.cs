/*
 * Holds one device data point for WPF binding: its register address and protocol settings, the raw
 * value last received, and a display string built from that value. Setting DevicePointValue is the
 * central step. It saves the previous raw value and formats the new one from
 * DevicePointDisplayFormat, AddressCount, InvalidValue, the value-to-text dictionary and Ratio. It
 * then appends the unit, stamps the local time and raises change notifications. The description is
 * computed only inside that setter, so those settings must be in place before a value is assigned;
 * changing them later does not refresh DevicePointDescription. The file also declares
 * DataConversionType, where NoConver shares the value of LowRegister.
 */
using System;
using System.Collections.Generic;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Media;
 

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Only DevicePointIndex, DevicePointName, DevicePointType, DevicePointValue, DevicePointUnit,
    /// DevicePointDescription, LastUpdateTime and Foreground raise PropertyChanged. Every other
    /// property changes silently, so a bound view does not update when those others are set after
    /// binding.
    /// </summary>
    public class DevicePointModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string m_LastDevicePointValue = "";//最近的值
        /// <summary>
        /// Each instance starts with its own dark gray brush; Clone shares that brush object with
        /// the copy.
        /// </summary>
        private System.Windows.Media.Brush m_Foreground = new SolidColorBrush(Color.FromRgb(51, 51, 51));

        /// <summary>
        /// Maps integer raw values to display text. When it has entries, the default branch of the
        /// DevicePointValue setter looks values up in it; when it is empty, that branch only checks
        /// InvalidValue. The property setter stores the caller's dictionary instance rather than
        /// copying entries.
        /// </summary>
        private Dictionary<int, string> m_DynamicPointOrValuePoint = new Dictionary<int, string>();

        /// <summary>
        /// The default of 1 means no scaling; only a value other than 1 enables the
        /// divide-then-look-up path in the DevicePointValue setter.
        /// </summary>
        private double m_Ratio = 1; //比例因子，采集值/比例因子=转换值
        #region DevicePointModel

        public DevicePointModel()
        {
            try
            {
                // The icon path is built from the application base directory, so it does not
                // depend on the current working directory. If building the image throws, the
                // exception text goes to TestHelper.OutputMsg and EditDevicePointImage stays null.
                var uri = new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "edit.png"));
                var devicePointImage = new System.Windows.Media.Imaging.BitmapImage(uri);
                this.EditDevicePointImage = devicePointImage;
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
        }

        private int m_pvrIndex = 0;
        private string m_pvrDesc = "";

        private int m_DevicePointIndex;
        /// <summary>
        /// 点位索引
        /// </summary>

        public int DevicePointIndex
        {
            get { return m_DevicePointIndex; }
            set { m_DevicePointIndex = value; OnPropertyChanged("DevicePointIndex"); }
        }

        private string m_DevicePointName;
        /// <summary>
        /// 点位名
        /// </summary>

        public string DevicePointName
        {
            get { return m_DevicePointName; }
            set { m_DevicePointName = value; OnPropertyChanged("DevicePointName"); }
        }

        private int m_DevicePointClassId;
        /// <summary>
        /// 点位分类id
        /// </summary>

        public int DevicePointClassId
        {
            get { return m_DevicePointClassId; }
            set { m_DevicePointClassId = value;  }
        }

        private string m_DevicePointClass;
        /// <summary>
        /// 点位分类
        /// </summary>

        public string DevicePointClass
        {
            get { return m_DevicePointClass; }
            set { m_DevicePointClass = value;  }
        }

        private FieldType m_DevicePointType;
        /// <summary>
        /// 字段类型Id
        /// </summary>

        public FieldType DevicePointType
        {
            get { return m_DevicePointType; }
            set { m_DevicePointType =value;  OnPropertyChanged("DevicePointType"); }
        }

        private string m_DevicePointValue;
        /// <summary>
        /// 点位值
        /// </summary>

        public string DevicePointValue
        {
            get { return m_DevicePointValue; }
            set
            {
                // Captured before the overwrite, so LastDevicePointValue holds the previous raw
                // string. On the first assignment it becomes null, because m_DevicePointValue
                // starts unset.
                this.LastDevicePointValue = m_DevicePointValue;
                m_DevicePointValue = value;

                // Starts as the raw string. Each branch below replaces it only when it recognizes
                // the value, so unmatched cases display the raw text.
                string targetStr = value.ToString();

                // Format codes 1 to 3 get dedicated handling. Any other code, including the
                // default 0, falls to the dictionary and invalid-value logic.
                switch (DevicePointDisplayFormat)
                {
                    case 1://IP
                        // The raw value must be a decimal integer string in uint range, or
                        // Convert.ToUInt32 throws. The raw value and LastDevicePointValue have
                        // already been updated by then, but the description and timestamp have
                        // not.
                        uint ipValue = Convert.ToUInt32(value);
                        // An InvalidValue of 0 turns the sentinel check off in every branch, so a
                        // raw 0 is never shown as "-". Example: InvalidValue 4294967295 with raw
                        // "4294967295" displays "-".
                        if (InvalidValue != 0 && ipValue == InvalidValue)
                        {
                            targetStr = "-";
                        }
                        else
                        {
                            targetStr = DeviceDataParse.UIntToIPString(ipValue);
                        }
                        break;
                    case 2:// 机型                         
                        int devModel = Convert.ToInt32(value);
                        if (InvalidValue != 0 && devModel == InvalidValue)
                        {
                            targetStr = "-";
                        }
                        else
                        {
                            // If the main model lookup returns text equal to the raw value, that
                            // is treated as no match and the sub-model lookup is tried with the
                            // same number.
                            targetStr = DeviceModelManager.Single.GetDeviceModelString(devModel);
                            if (targetStr == value)
                            {
                                targetStr = DeviceModelManager.Single.GetSubDeviceModelString(Convert.ToInt32(value));
                            }
                        }
                        break;
                    case 3://版本号                        
                        // The register count picks the version width: 1 register is read as a
                        // 16-bit value, 2 as a 32-bit value. Any other count leaves the raw text.
                        if (this.AddressCount == 1)
                        {
                            ushort ver = Convert.ToUInt16(value);
                            if (InvalidValue != 0 && ver == InvalidValue)
                            {
                                targetStr = "-";
                            }
                            else
                            {
                                targetStr = DeviceDataParse.UShortToVersionString(ver);
                            }
                        }
                        else if (this.AddressCount == 2)
                        {
                            var uintValue = Convert.ToUInt32(value);
                            if (InvalidValue != 0 && uintValue == InvalidValue)
                            {
                                targetStr = "-";
                            }
                            else
                            {
                                targetStr = DeviceDataParse.UIntToVersionString(uintValue);
                            }
                        }
                        break;
                    default:
                        // With a non-empty dictionary, the text comes from the dictionary when a
                        // key matches; otherwise the raw text is kept.
                        if (m_DynamicPointOrValuePoint.Count > 0)
                        {
                            int intValue = 0;
                            // Integer strings are looked up directly, without applying Ratio. A
                            // number that is neither the sentinel nor a key keeps its raw text.
                            if (int.TryParse(value, out intValue))
                            {
                                if (InvalidValue != 0 && intValue == InvalidValue)
                                {
                                    targetStr = "-";
                                }
                                else if (m_DynamicPointOrValuePoint.ContainsKey(intValue))
                                {
                                    targetStr = m_DynamicPointOrValuePoint[intValue];
                                }
                            }
                            else if (Ratio != 1)
                            {
                                double dvalue = 0;
                                if (double.TryParse(value, out dvalue))
                                {
                                    intValue = (int)(dvalue / Ratio);
                                    if (m_DynamicPointOrValuePoint.ContainsKey(intValue))
                                    {
                                        targetStr = m_DynamicPointOrValuePoint[intValue];
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Without a dictionary, the value is only compared with the sentinel;
                            // a non-numeric string passes through unchanged.
                            double dValue = 0;
                            if (double.TryParse(value, out dValue))
                            {
                                if (InvalidValue != 0 && dValue == InvalidValue)
                                {
                                    targetStr = "-";
                                }
                            }
                        }
                        break;
                }
                // The unit is appended with no separator, and a null unit adds nothing. Example:
                // "12" with unit "V" gives "12V".
                this.DevicePointDescription = string.Format("{0}{1}", targetStr, this.DevicePointUnit);

                // Stamped as local-time text after DevicePointDescription has raised its own
                // notification. Listeners therefore see DevicePointDescription, LastUpdateTime and
                // DevicePointValue change in that order.
                this.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                OnPropertyChanged("DevicePointValue");
            }
        }

        /// <summary>
        /// Raises no notification; apart from direct assignment, it changes only through the
        /// DevicePointValue setter.
        /// </summary>
        public string LastDevicePointValue
        {
            get { return m_LastDevicePointValue; }
            set { m_LastDevicePointValue = value; }
        }

        private string m_DevicePointUnit;
        /// <summary>
        /// 点位单位
        /// </summary>

        public string DevicePointUnit
        {
            get { return m_DevicePointUnit; }
            set { m_DevicePointUnit = value; OnPropertyChanged("DevicePointUnit"); }
        }

        private string m_DevicePointDescription;
        /// <summary>
        /// 点位描述
        /// </summary>

        public string DevicePointDescription
        {
            get { return m_DevicePointDescription; }
            set { m_DevicePointDescription = value; OnPropertyChanged("DevicePointDescription"); }
        }

        private string m_LastUpdateTime;
        /// <summary>
        /// 设置值时的最新时间
        /// </summary>
        public string LastUpdateTime
        {
            get { return m_LastUpdateTime; }
            set { m_LastUpdateTime = value; OnPropertyChanged("LastUpdateTime"); }
        }

        public System.Windows.Media.Brush Foreground
        {
            get { return m_Foreground; }
            set { m_Foreground = value; OnPropertyChanged("Foreground"); }
        }

        /// <summary>
        /// Replacing the dictionary neither notifies nor reformats the current value; the new
        /// entries apply from the next DevicePointValue assignment.
        /// </summary>
        public Dictionary<int, string> DynamicPointOrValuePoint
        {
            get { return m_DynamicPointOrValuePoint; }
            set { m_DynamicPointOrValuePoint = value; }
        }

        private int m_DevicePointDisplayFormat;
        /// <summary>
        /// 点位显示格式
        /// </summary>
        public int DevicePointDisplayFormat
        {
            // Read only inside the DevicePointValue setter, so a new format shows up only after
            // the next value assignment.
            get { return m_DevicePointDisplayFormat; }
            set { m_DevicePointDisplayFormat = value; }
        }



        private int m_ModelId;
        /// <summary>
        /// 点位所属设备型号
        /// </summary>

        public int ModelId
        {
            get { return m_ModelId; }
            set { m_ModelId = value; }
        }

        private bool m_IsCanControl;
        /// <summary>
        /// 是否可设置(是否支持读写)
        /// </summary>
        public bool IsCanControl
        {
            get { return m_IsCanControl; }
            set { m_IsCanControl = value; }
        }

        private int m_Address;
        /// <summary>
        /// 数据地址
        /// </summary>
        public int Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        /// <summary>
        /// Besides the read or write length, this selects the version width when
        /// DevicePointDisplayFormat is 3.
        /// </summary>
        private int m_AddressCount;
        /// <summary>
        /// 要写入或读取的数据长度
        /// </summary>
        public int AddressCount
        {
            get { return m_AddressCount; }
            set { m_AddressCount = value; }
        }

        private DataConversionType m_ConversionType;
        /// <summary>
        /// 转换方式
        /// </summary>
        public DataConversionType ConversionType
        {
            get { return m_ConversionType; }
            set { m_ConversionType = value; }
        }

        private int m_ValueLength;
        /// <summary>
        /// 点位长度
        /// </summary>
        public int ValueLength
        {
            get { return m_ValueLength; }
            set { m_ValueLength = value; }
        }

        private int m_MinValue;
        /// <summary>
        /// 设置最小值
        /// </summary>
        public int MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }

        private uint m_MaxValue;
        /// <summary>
        /// 设置最大值
        /// </summary>
        public uint MaxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }

        private int m_Bit;
        /// <summary>
        /// 字节转换起始位
        /// </summary>
        public int Bit
        {
            get { return m_Bit; }
            set { m_Bit = value; }
        }

        private int m_ReadCommand;
        /// <summary>
        /// 读命令 （特殊情况下能用到）
        /// </summary>
        public int ReadCommand
        {
            get { return m_ReadCommand; }
            set { m_ReadCommand = value; }
        }

        private int m_WriteSingleCommand;
        /// <summary>
        /// 单次写值命令
        /// </summary>
        public int WriteSingleCommand
        {
            get { return m_WriteSingleCommand; }
            set { m_WriteSingleCommand = value; }
        }


        /// <summary>
        /// 多次写值命令
        /// </summary>
        private int m_WriteMultipleCommand;

        public int WriteMultipleCommand
        {
            get { return m_WriteMultipleCommand; }
            set { m_WriteMultipleCommand = value; }
        }

        private bool m_IsWriteProtection;
        /// <summary>
        /// 是否写保护
        /// </summary>
        public bool IsWriteProtection
        {
            get { return m_IsWriteProtection; }
            set { m_IsWriteProtection = value; }
        }

        private bool m_IsAutoUploadData;
        /// <summary>
        /// 是否实时上传
        /// </summary>
        public bool IsAutoUploadData
        {
            get { return m_IsAutoUploadData; }
            set { m_IsAutoUploadData = value; }
        }

        private System.Windows.Media.Imaging.BitmapImage m_EditDevicePointImage;
        /// <summary>
        /// 图片
        /// </summary>

        public System.Windows.Media.Imaging.BitmapImage EditDevicePointImage
        {
            get { return m_EditDevicePointImage; }
            set { m_EditDevicePointImage = value; }
        }

        /// <summary>
        /// 采集值/比例因子=转换值
        /// </summary>
        public double Ratio
        {
            get { return m_Ratio; }
            set { m_Ratio = value; }
        }

        /// <summary>
        /// Zero means no invalid sentinel. Any other value makes a matching raw value display as
        /// "-" in the IP, model, version, integer-dictionary and plain-number paths.
        /// </summary>
        private double m_InvalidValue = 0;

        /// <summary>
        /// 无效数据判定
        /// </summary>
        public double InvalidValue
        {
            get { return m_InvalidValue; }
            set { m_InvalidValue = value; }
        }

        private int m_Accuracy = 0;

        /// <summary>
        /// 数据精度
        /// </summary>
        public int Accuracy
        {
            get { return m_Accuracy; }
            set { m_Accuracy = value; }
        }


        /// <summary>
        /// 设备状态位索引
        /// </summary>
        public int PVRIndex
        {
            get { return this.m_pvrIndex; }
            set
            {
                this.m_pvrIndex = value;
            }
        }

        /// <summary>
        /// 状态描述
        /// </summary>

        public string PVRDesc
        {
            get { return m_pvrDesc; }
            set { this.m_pvrDesc = value; }
        }

        private bool m_IsSupportHideText = true;
        /// <summary>
        /// 支持屏蔽标志
        /// </summary>
        public bool IsSupportHideText
        {
            get { return m_IsSupportHideText; }
            set { m_IsSupportHideText = value; }
        }

        private bool m_DefaultHide = false;
        /// <summary>
        /// 默认隐藏
        /// </summary>
        public bool DefaultHide
        {
            get { return this.m_DefaultHide; }
            set { this.m_DefaultHide = value; }
        }

        private bool m_CommandBreak = false;
        /// <summary>
        /// 最后一个数值的模拟量的索引，即16个模拟量后有8个数字量，数字量的打断标志为true，以前都是模拟量
        /// </summary>
        public bool CommandBreak
        {
            get { return this.m_CommandBreak; }
            set { this.m_CommandBreak = value; }
        }
        #endregion DevicePointModel


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// WPF bindings refresh only when the name passed here matches the property name exactly.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 克隆对象
        /// </summary>
        /// <returns></returns>
        public DevicePointModel Clone()
        {
            // Makes a shallow copy: the clone shares the dictionary, brush and image with the
            // original. The PropertyChanged backing field is copied too, so handlers attached to
            // the original also receive the clone's notifications.
            return this.MemberwiseClone() as DevicePointModel;
        }
    }

    /// <summary>
    /// 转换方式
    /// </summary>
    public enum DataConversionType
    {
        /// <summary>
        /// NoConver below has this same value 0, so the two names cannot be told apart once stored,
        /// and Enum.ToString may report either.
        /// </summary>
        LowRegister = 0x00,        //低地址寄存器
        HighRegister = 0x01,       //高地址寄存器
        LowBits = 0x02,            //低BIT
        HighBits = 0x03,           //高BIT

        //调用方使用的其它转换方式
        NoConver = LowRegister,    //不转换（按C#底层小端解析）
        LowHigh = 0x04,            //每个寄存器内高低字节互换，如 AA BB CC DD -> BB AA DD CC
        HighLow = 0x05,            //整个数值倒序，如 AA BB CC DD -> DD CC BB AA
        ReverseSequence = 0x06,    //按位取值时每个寄存器内字节互换
        Big = 0x07,                //大端
        NetworkByteOrder = 0x08    //网络字节序
    }
}
