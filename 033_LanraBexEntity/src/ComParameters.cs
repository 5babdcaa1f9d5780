/*
 * Holds one serial port's settings as a bindable object. Each value sits in a private field behind
 * a property, and most setters write the field and then call OnPropertyChanged with the property's
 * name so bound controls refresh. Setters check neither range nor equality, so every assignment to
 * a notifying property raises PropertyChanged, even when the value is unchanged. Some setters only
 * store the value and raise nothing: ComIndex, FlowCtrlStatus, the frame byte arrays and their
 * lengths, MaxFrameCount, ClearBuffer, EnableSingleFrameSend, the network mode, channel and WiFi
 * strings, and CanSetRegister. A bound control shows their new value only when it reads the
 * property again. The two Visibility properties keep their value in int fields and cast it on each
 * get and set.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace LanraBex.Entity
{
    //串口信息
    public class ComParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// The ComIndex setter raises no notification, so a control bound to it is not told when
        /// code changes this index after binding.
        /// </summary>
        int m_ComIndex;
        int m_Baudrate;
        int m_Databit;
        int m_Parity;
        int m_Stopbit;
        int m_FlowCtrl;
        int m_FlowCtrlStatus;
        /// <summary>
        /// A new instance starts with an interval timeout of 20 and a maximum frame length of 1000.
        /// Apart from these two and the Visibility fields, every numeric field starts at zero, and
        /// the strings without an initializer (the AP and STA SSIDs and passwords) start null.
        /// </summary>
        uint m_IntervalTimeout = 20;
        uint m_MaxFrameLength = 1000;
        int m_InceptBytesLength;
        /// <summary>
        /// MarshalAs here describes a fixed four-byte inline array for interop marshaling only. The
        /// InceptBytes setter accepts an array of any length or null, and m_InceptBytesLength is
        /// stored separately, so the caller keeps the count and the array in step.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        byte[] m_InceptBytes;
        /// <summary>
        /// This is a separate count of the bytes in use in m_TermBytes. Nothing here ties it to the
        /// array's Length, and the array stays null until it is assigned.
        /// </summary>
        int m_TermBytesLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        byte[] m_TermBytes;
        int m_WorkMode;
        /// <summary>
        /// This starts as an empty string, so ComCode reads as "" rather than null until a caller
        /// assigns null.
        /// </summary>
        string m_ComCode = "";
        bool m_AutoUploadComCode;
        int m_TotalTimeout;
        int m_CollectCycle;
        uint m_MaxFrameCount;
        int m_ClearBuffer;
        int m_EnableSingleFrameSend;
        /// <summary>
        /// The trailing comment gives 0, 1 and 2 as the modes, but the NNetworkMode setter stores
        /// any uint without checking.
        /// </summary>
        uint m_nNetworkMode;                    //0--禁用，1-STA，2-AP
        /// <summary>
        /// The 1 to 11 range in the comment is not enforced, and 0 or any larger value is stored as
        /// given.
        /// </summary>
        uint m_nApChannel;                      //1-11 通道
        /// <summary>
        /// This and the three strings below start null, and the 32 in their comments is not checked
        /// by any setter.
        /// </summary>
        string m_ApSsid;                  //32位字符串
        string m_ApPwd;       //32位字符串
        string m_StaSsid;                 //32位字符串
        string m_StaPwd;      //32位字符串
        /// <summary>
        /// ComForwardingMode notifies on change. ShowComForwardingModeByStatus is a separate flag
        /// with its own notification, and neither setter reads or changes the other.
        /// </summary>
        int m_ComForwardingMode;
        bool m_ShowComForwardingModeByStatus;
        /// <summary>
        /// Visibility members can be bound straight to a control's Visibility (the fields keep the
        /// value as int, so the class loads where WPF is absent). Both start
        /// Collapsed, so the data-cache box and the timeout fields stay hidden until code sets them
        /// to Visible.
        /// </summary>
        int m_DataCacheVisibility = (int)Visibility.Collapsed;
        /// <summary>
        /// This flag is independent of m_DataCacheVisibility. Hiding the data-cache box does not
        /// clear it, so a previously set true value stays in place while the box is collapsed.
        /// </summary>
        bool m_DataCache;
        /// <summary>
        /// The lengths and byte orders for the frame start and stop fields are plain uints. Every
        /// setter stores them unchecked and notifies, and no code here relates them to InceptBytes
        /// or TermBytes.
        /// </summary>
        uint m_ComFrameStartLen;
        uint m_ComFrameStartByteOrder;
        uint m_ComFrameStopLen;
        uint m_ComFrameStopByteOrder;
        /// <summary>
        /// The CanSetRegister setter raises no notification, unlike the register values that
        /// follow, so a binding to it does not see later changes.
        /// </summary>
        bool m_CanSetRegister;
        /// <summary>
        /// The register switch is a bool here, whereas NetWorkParameters keeps its RegisterSwitch
        /// as an int.
        /// </summary>
        bool m_RegisterSwitch;
        int m_RegisterType;
        int m_RegisterLength;
        /// <summary>
        /// The register data starts empty, and RegisterLength is stored separately, so nothing here
        /// keeps the length equal to the string's length.
        /// </summary>
        string m_RegisterData = "";
        int m_ExtParamVisible = (int)Visibility.Collapsed;
        int m_HeadTimeOut;
        int m_AliveTime;
        int m_CacheValidTime;
        /// <summary>
        /// The HTTP and MQTT fields below all raise notifications through their setters, and the
        /// strings start empty rather than null.
        /// </summary>
        bool m_CanSetHttpMQTTParam;             //是否可以设置Http&MQTT参数
        bool m_IsRemoveHttpHead;                //是否过滤HTTP头数据
        int m_HttpMethod;                       //Http解析方法

        string m_HttpURL = "";                  //URL
        string m_HttpHead = "";                 //头域

        string m_MQTTUpTopic = "";              //上行主题
        string m_MQTTDownTopic = "";            //下行主题

        #region 属性改变后通知相关绑定控件更新
        //订阅检测属性变化事件
        public event PropertyChangedEventHandler PropertyChanged;
        //属性改变事件激活时，相关的绑定控件立自动更新数据
        internal void OnPropertyChanged(string propertyName)
        {
            // With no handler attached, the call does nothing, so setters can run safely before
            // any binding exists.
            if (this.PropertyChanged != null)
            {
                // The sender is this object and the argument carries the given name. Bindings
                // match that name against property names, so each setter's string literal must
                // stay equal to its property's name if a property is renamed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region 获取属性
        //串口号
        public int ComIndex
        {
            get
            {
                return m_ComIndex;
            }
            set
            {
                // This only stores the value and raises no PropertyChanged.
                m_ComIndex = value;
            }
        }

        //波特率
        public int Baudrate
        {
            get
            {
                return m_Baudrate;
            }
            set
            {
                m_Baudrate = value;
                // The event is raised after the field is written, so a handler that reads Baudrate
                // during the event already sees the new value.
                OnPropertyChanged("Baudrate");
            }
        }

        //数据位
        public int Databit
        {
            get
            {
                return m_Databit;
            }
            set
            {
                m_Databit = value;
                OnPropertyChanged("Databit");
            }
        }

        //校验位
        public int Parity
        {
            get
            {
                return m_Parity;
            }
            set
            {
                m_Parity = value;
                OnPropertyChanged("Parity");
            }
        }

        //停止位
        public int Stopbit
        {
            get
            {
                return m_Stopbit;
            }
            set
            {
                m_Stopbit = value;
                OnPropertyChanged("Stopbit");
            }
        }

        //流控
        public int FlowCtrl
        {
            get
            {
                return m_FlowCtrl;
            }
            set
            {
                m_FlowCtrl = value;
                OnPropertyChanged("FlowCtrl");
            }
        }

        //流控
        public int FlowCtrlStatus
        {
            get
            {
                return m_FlowCtrlStatus;
            }
            set
            {
                // FlowCtrlStatus is stored silently, while FlowCtrl above notifies, so only
                // FlowCtrl changes reach bound controls.
                m_FlowCtrlStatus = value;
            }
        }

        //字间隔超时
        public UInt32 IntervalTimeout
        {
            get
            {
                return m_IntervalTimeout;
            }
            set
            {
                // Any uint is accepted here, including zero, and it replaces the default of 20
                // without a check.
                m_IntervalTimeout = value;
                OnPropertyChanged("IntervalTimeout");
            }
        }

        //单帧最大长度
        public UInt32 MaxFrameLength
        {
            get
            {
                return m_MaxFrameLength;
            }
            set
            {
                // Any uint is accepted here, including zero, and it replaces the default of 1000
                // without a check.
                m_MaxFrameLength = value;
                OnPropertyChanged("MaxFrameLength");
            }
        }

        //帧起始字符
        public int InceptBytesLength
        {
            get
            {
                return m_InceptBytesLength;
            }
            set
            {
                // This count is stored silently and is not compared with the InceptBytes array's
                // length.
                m_InceptBytesLength = value;
            }
        }

        //帧起始字符
        public byte[] InceptBytes
        {
            get
            {
                return m_InceptBytes;
            }
            set
            {
                // This stores the caller's array reference itself, so later writes into that array
                // show through InceptBytes, and no notification is raised.
                m_InceptBytes = value;
            }
        }

        //帧结束字符
        public int TermBytesLength
        {
            get
            {
                return m_TermBytesLength;
            }
            set
            {
                m_TermBytesLength = value;
            }
        }

        //帧结束字符
        public byte[] TermBytes
        {
            get
            {
                return m_TermBytes;
            }
            set
            {
                // As with InceptBytes, the reference is kept as given, so null and arrays of any
                // length are accepted.
                m_TermBytes = value;
            }
        }

        //工作模式
        public int WorkMode
        {
            get
            {
                return m_WorkMode;
            }
            set
            {
                m_WorkMode = value;
                // WorkMode is stored as an int with no range check before the notification is
                // raised.
                OnPropertyChanged("WorkMode");
            }
        }

        //计件模式下上传的计件码
        public string ComCode
        {
            get
            {
                return m_ComCode;
            }
            set
            {
                // A null assignment is stored and announced like any other value, and after it
                // ComCode reads as null.
                m_ComCode = value;
                OnPropertyChanged("ComCode");
            }
        }

        //自动上报计件码 
        public bool AutoUploadComCode
        {
            get
            {
                return m_AutoUploadComCode;
            }
            set
            {
                m_AutoUploadComCode = value;
                OnPropertyChanged("AutoUploadComCode");
            }
        }

        //总超时时间
        public int TotalTimeout
        {
            get
            {
                return m_TotalTimeout;
            }
            set
            {
                m_TotalTimeout = value;
                OnPropertyChanged("TotalTimeout");
            }
        }

        //数据采集周期
        public int CollectCycle
        {
            get
            {
                return m_CollectCycle;
            }
            set
            {
                m_CollectCycle = value;
                OnPropertyChanged("CollectCycle");
            }
        }

        //单次上报最大数量
        public UInt32 MaxFrameCount   
        {
            get
            {
                return m_MaxFrameCount;
            }
            set
            {
                // MaxFrameCount is stored silently, with no notification.
                m_MaxFrameCount = value;
            }
        }

        //接收和发送前清空缓冲区
        public int ClearBuffer
        {
            get
            {
                return m_ClearBuffer;
            }
            set
            {
                // The flag is kept as an int and stored unchecked, with no notification.
                m_ClearBuffer = value;
            }
        }

        //开启单帧发送模式
        public int EnableSingleFrameSend
        {
            get
            {
                return m_EnableSingleFrameSend;
            }
            set
            {
                // The flag is kept as an int and stored unchecked, with no notification.
                m_EnableSingleFrameSend = value;
            }
        }

        //0--禁用，1-STA，2-AP
        public UInt32 NNetworkMode
        {
            get
            {
                return m_nNetworkMode;
            }
            set
            {
                // The mode is stored silently, so controls bound to it are not refreshed by this
                // setter.
                m_nNetworkMode = value;
            }
        }
        //1-11 通道
        public UInt32 NApChannel
        {
            get
            {
                return m_nApChannel;
            }
            set
            {
                // The channel is stored silently, and any uint is accepted.
                m_nApChannel = value;
            }
        }
        //32位字符串
        public string ApSsid
        {
            get
            {
                return m_ApSsid;
            }
            set
            {
                // The value is stored silently, the same as ApPwd, StaSsid and StaPwd below.
                m_ApSsid = value;
            }
        }
        //32位字符串
        public string ApPwd
        {
            get
            {
                return m_ApPwd;
            }
            set
            {
                m_ApPwd = value;
            }
        }
        //32位字符串
        public string StaSsid
        {
            get
            {
                return m_StaSsid;
            }
            set
            {
                m_StaSsid = value;
            }
        }
        //32位字符串
        public string StaPwd
        {
            get
            {
                return m_StaPwd;
            }
            set
            {
                m_StaPwd = value;
            }
        }

        //通讯转发模式
        public int ComForwardingMode
        {
            get
            {
                return m_ComForwardingMode;
            }
            set
            {
                // Any int is accepted as the forwarding mode, and bound controls are notified.
                m_ComForwardingMode = value;
                OnPropertyChanged("ComForwardingMode");
            }
        }

        //通讯转发模式
        public bool ShowComForwardingModeByStatus
        {
            get
            {
                return m_ShowComForwardingModeByStatus;
            }
            set
            {
                // This controls nothing by itself. It only stores the flag and notifies the
                // binding that reads it.
                m_ShowComForwardingModeByStatus = value;
                OnPropertyChanged("ShowComForwardingModeByStatus");
            }
        }

        //是否显示“数据缓存复选框”
        public Visibility DataCacheVisibility
        {
            get
            {
                // The stored int is cast back to the enum on every read. The initial
                // (int)Visibility.Collapsed therefore reads back as Collapsed.
                return (Visibility)m_DataCacheVisibility;
            }
            set
            {
                // The enum is stored as its int value before notifying, so any Visibility written
                // here reads back unchanged.
                m_DataCacheVisibility = (int)value;
                OnPropertyChanged("DataCacheVisibility");
            }
        }

        //开启数据缓存
        public bool DataCache
        {
            get
            {
                return m_DataCache;
            }

            set
            {
                // DataCache is stored and announced, and no other field changes with it.
                m_DataCache = value;
                OnPropertyChanged("DataCache");
            }
        }

        //帧起始字段长度
        public UInt32 ComFrameStartLen
        {
            get
            {
                return m_ComFrameStartLen;
            }
            set
            {
                // The frame start and stop setters each notify on their own, and no setter here
                // recalculates the others.
                m_ComFrameStartLen = value;
                OnPropertyChanged("ComFrameStartLen");
            }
        }

        //帧起始字段字节序
        public UInt32 ComFrameStartByteOrder
        {
            get
            {
                return m_ComFrameStartByteOrder;
            }
            set
            {
                m_ComFrameStartByteOrder = value;
                OnPropertyChanged("ComFrameStartByteOrder");
            }
        }

         
        //帧结尾字段长度
        public UInt32 ComFrameStopLen
        {
            get
            {
                return m_ComFrameStopLen;
            }
            set
            {
                m_ComFrameStopLen = value;
                OnPropertyChanged("ComFrameStopLen");
            }
        }

        //帧结尾字段字节序
        public UInt32 ComFrameStopByteOrder
        {
            get
            {
                return m_ComFrameStopByteOrder;
            }
            set
            {
                m_ComFrameStopByteOrder = value;
                OnPropertyChanged("ComFrameStopByteOrder");
            }
        }

        //是否可以设置注册包
        public bool CanSetRegister
        {
            get
            {
                return m_CanSetRegister;
            }
            set
            {
                // CanSetRegister is stored silently, with no notification.
                m_CanSetRegister = value;
            }
        }

        //注册开关，0：关闭       1：打开
        public bool RegisterSwitch
        {
            get
            {
                return m_RegisterSwitch;
            }
            set
            {
                m_RegisterSwitch = value;
                // Bound controls are notified of the new switch state.
                OnPropertyChanged("RegisterSwitch");
            }
        }

        //需要发送的注册包类型 
        public int RegisterType
        {
            get
            {
                return m_RegisterType;
            }
            set
            {
                // The register type is stored as any int and then announced.
                m_RegisterType = value;
                OnPropertyChanged("RegisterType");
            }
        }

        //注册包的长度
        public int RegisterLength
        {
            get
            {
                return m_RegisterLength;
            }
            set
            {
                m_RegisterLength = value;
                OnPropertyChanged("RegisterLength");
            }
        }

        //注册包的内容
        public string RegisterData
        {
            get
            {
                return m_RegisterData;
            }
            set
            {
                // The register data is announced, and RegisterLength is left as it was.
                m_RegisterData = value;
                OnPropertyChanged("RegisterData");
            }
        }

        //是否显示超时参数  
        public Visibility ExtParamVisible
        {
            get
            {
                // The getter casts m_ExtParamVisible the same way DataCacheVisibility does.
                return (Visibility)m_ExtParamVisible;
            }
            set
            {
                // The enum is kept as its int value, and then the change is announced.
                m_ExtParamVisible = (int)value;
                OnPropertyChanged("ExtParamVisible");
            }
        }

        //数据头超时
        public int HeadTimeOut
        {
            get
            {
                return m_HeadTimeOut;
            }
            set
            {
                // HeadTimeOut and the two time values below accept any int, including zero or
                // negative values.
                m_HeadTimeOut = value;
                OnPropertyChanged("HeadTimeOut");
            }
        }

        //连接侦听周期
        public int AliveTime
        {
            get
            {
                return m_AliveTime;
            }
            set
            {
                // AliveTime is stored unchecked and then announced.
                m_AliveTime = value;
                OnPropertyChanged("AliveTime");
            }
        }

        //缓存有效时间
        public int CacheValidTime
        {
            get
            {
                return m_CacheValidTime;
            }
            set
            {
                // CacheValidTime is stored unchecked and then announced.
                m_CacheValidTime = value;
                OnPropertyChanged("CacheValidTime");
            }
        }

        //是否可以设置Http&MQTT参数
        public bool CanSetHttpMQTTParam
        {
            get
            {
                return m_CanSetHttpMQTTParam;
            }
            set
            {
                // The flag is stored and announced, and the HTTP and MQTT values themselves stay
                // as they are.
                m_CanSetHttpMQTTParam = value;
                OnPropertyChanged("CanSetHttpMQTTParam");
            }
        }

        //是否过滤HTTP头数据 
        public bool IsRemoveHttpHead
        {
            get
            {
                return m_IsRemoveHttpHead;
            }
            set
            {
                m_IsRemoveHttpHead = value;
                OnPropertyChanged("IsRemoveHttpHead");
            }
        }

        //Http解析方法
        public int HttpMethod
        {
            get
            {
                return m_HttpMethod;
            }
            set
            {
                // HttpMethod is kept as a plain int, and no mapping to a method name happens here.
                m_HttpMethod = value;
                OnPropertyChanged("HttpMethod");
            }
        }

        //URL
        public string HttpURL
        {
            get
            {
                return m_HttpURL;
            }
            set
            {
                // The URL is stored as given, with no parsing or format check.
                m_HttpURL = value;
                OnPropertyChanged("HttpURL");
            }
        }

        //头域
        public string HttpHead
        {
            get
            {
                return m_HttpHead;
            }
            set
            {
                m_HttpHead = value;
                OnPropertyChanged("HttpHead");
            }
        }

        //上行主题
        public string MQTTUpTopic
        {
            get
            {
                return m_MQTTUpTopic;
            }
            set
            {
                m_MQTTUpTopic = value;
                OnPropertyChanged("MQTTUpTopic");
            }
        }

        //下行主题
        public string MQTTDownTopic
        {
            get
            {
                return m_MQTTDownTopic;
            }
            set
            {
                // Each string setter here stores null or any length and raises the event.
                m_MQTTDownTopic = value;
                OnPropertyChanged("MQTTDownTopic");
            }
        }
        #endregion
    }
}
