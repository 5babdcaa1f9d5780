using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 串口/Socket参数设置页的基类（_252SubDeviceSettingPage、_660SubDeviceSettingPage）：页面控件绑定的参数，
    /// 以及设置向导绑定虚拟串口时读写的 LanraBexList、SelectedLanraBex、CanMappingLanraBex
    /// </summary>
    public class BaseComSettingPage : UserControl
    {
        //依赖属性：设备型号ID
        public static readonly DependencyProperty ModelIdProperty =
            DependencyProperty.Register("ModelId", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int ModelId
        {
            get { return (int)GetValue(ModelIdProperty); }
            set { SetValue(ModelIdProperty, value); }
        }

        //依赖属性：网络（Socket）参数是否显示
        public static readonly DependencyProperty SocketSettingVisibilityProperty =
            DependencyProperty.Register("SocketSettingVisibility", typeof(Visibility), typeof(BaseComSettingPage), new PropertyMetadata(Visibility.Visible));
        public Visibility SocketSettingVisibility
        {
            get { return (Visibility)GetValue(SocketSettingVisibilityProperty); }
            set { SetValue(SocketSettingVisibilityProperty, value); }
        }

        //依赖属性：串口工作方式是否显示
        public static readonly DependencyProperty ComWorkTypeVisibilityProperty =
            DependencyProperty.Register("ComWorkTypeVisibility", typeof(Visibility), typeof(BaseComSettingPage), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ComWorkTypeVisibility
        {
            get { return (Visibility)GetValue(ComWorkTypeVisibilityProperty); }
            set { SetValue(ComWorkTypeVisibilityProperty, value); }
        }

        //依赖属性：串口类型（232/485/422）是否显示
        public static readonly DependencyProperty ComModeVisibilityProperty =
            DependencyProperty.Register("ComModeVisibility", typeof(Visibility), typeof(BaseComSettingPage), new PropertyMetadata(Visibility.Visible));
        public Visibility ComModeVisibility
        {
            get { return (Visibility)GetValue(ComModeVisibilityProperty); }
            set { SetValue(ComModeVisibilityProperty, value); }
        }

        //依赖属性：Socket工作方式列表
        public static readonly DependencyProperty SocketWorkTypeListProperty =
            DependencyProperty.Register("SocketWorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> SocketWorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(SocketWorkTypeListProperty); }
            set { SetValue(SocketWorkTypeListProperty, value); }
        }

        //依赖属性：串口类型列表
        public static readonly DependencyProperty ComTypeListProperty =
            DependencyProperty.Register("ComTypeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> ComTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ComTypeListProperty); }
            set { SetValue(ComTypeListProperty, value); }
        }

        //依赖属性：串口工作方式列表
        public static readonly DependencyProperty ComWorkTypeListProperty =
            DependencyProperty.Register("ComWorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> ComWorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ComWorkTypeListProperty); }
            set { SetValue(ComWorkTypeListProperty, value); }
        }

        //依赖属性：波特率列表
        public static readonly DependencyProperty BaudrateListProperty =
            DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        //依赖属性：数据位列表
        public static readonly DependencyProperty DatabitListProperty =
            DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }

        //依赖属性：校验位列表
        public static readonly DependencyProperty ParityListProperty =
            DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        //依赖属性：停止位列表
        public static readonly DependencyProperty StopbitListProperty =
            DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }

        //依赖属性：流控列表
        public static readonly DependencyProperty FlowControlListProperty =
            DependencyProperty.Register("FlowControlList", typeof(List<KeyValuePair<int, string>>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> FlowControlList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FlowControlListProperty); }
            set { SetValue(FlowControlListProperty, value); }
        }

        //依赖属性：本地端口
        public static readonly DependencyProperty SocketLocalPortProperty =
            DependencyProperty.Register("SocketLocalPort", typeof(string), typeof(BaseComSettingPage), new PropertyMetadata(""));
        public string SocketLocalPort
        {
            get { return (string)GetValue(SocketLocalPortProperty); }
            set { SetValue(SocketLocalPortProperty, value); }
        }

        //依赖属性：服务器地址
        public static readonly DependencyProperty ServerNameProperty =
            DependencyProperty.Register("ServerName", typeof(string), typeof(BaseComSettingPage), new PropertyMetadata(""));
        public string ServerName
        {
            get { return (string)GetValue(ServerNameProperty); }
            set { SetValue(ServerNameProperty, value); }
        }

        //依赖属性：服务器端口
        public static readonly DependencyProperty ServerPortProperty =
            DependencyProperty.Register("ServerPort", typeof(string), typeof(BaseComSettingPage), new PropertyMetadata(""));
        public string ServerPort
        {
            get { return (string)GetValue(ServerPortProperty); }
            set { SetValue(ServerPortProperty, value); }
        }

        //依赖属性：是否使用虚拟串口
        public static readonly DependencyProperty IsUseLanraBexProperty =
            DependencyProperty.Register("IsUseLanraBex", typeof(bool), typeof(BaseComSettingPage), new PropertyMetadata(false));
        public bool IsUseLanraBex
        {
            get { return (bool)GetValue(IsUseLanraBexProperty); }
            set { SetValue(IsUseLanraBexProperty, value); }
        }

        //依赖属性：波特率
        public static readonly DependencyProperty BaudrateProperty =
            DependencyProperty.Register("Baudrate", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(9600));
        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        //依赖属性：数据位
        public static readonly DependencyProperty DatabitProperty =
            DependencyProperty.Register("Databit", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(8));
        public int Databit
        {
            get { return (int)GetValue(DatabitProperty); }
            set { SetValue(DatabitProperty, value); }
        }

        //依赖属性：校验位
        public static readonly DependencyProperty ParityProperty =
            DependencyProperty.Register("Parity", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        //依赖属性：停止位
        public static readonly DependencyProperty StopbitProperty =
            DependencyProperty.Register("Stopbit", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(1));
        public int Stopbit
        {
            get { return (int)GetValue(StopbitProperty); }
            set { SetValue(StopbitProperty, value); }
        }

        //依赖属性：流控
        public static readonly DependencyProperty FlowControlProperty =
            DependencyProperty.Register("FlowControl", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int FlowControl
        {
            get { return (int)GetValue(FlowControlProperty); }
            set { SetValue(FlowControlProperty, value); }
        }

        //依赖属性：字节间隔（打包时间）
        public static readonly DependencyProperty BytesIntervalTimeOutProperty =
            DependencyProperty.Register("BytesIntervalTimeOut", typeof(string), typeof(BaseComSettingPage), new PropertyMetadata(""));
        public string BytesIntervalTimeOut
        {
            get { return (string)GetValue(BytesIntervalTimeOutProperty); }
            set { SetValue(BytesIntervalTimeOutProperty, value); }
        }

        //依赖属性：最大帧长
        public static readonly DependencyProperty MaxFrameLengthProperty =
            DependencyProperty.Register("MaxFrameLength", typeof(string), typeof(BaseComSettingPage), new PropertyMetadata(""));
        public string MaxFrameLength
        {
            get { return (string)GetValue(MaxFrameLengthProperty); }
            set { SetValue(MaxFrameLengthProperty, value); }
        }

        //依赖属性：帧头长度
        public static readonly DependencyProperty DataStartFrameIndexLengthProperty =
            DependencyProperty.Register("DataStartFrameIndexLength", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int DataStartFrameIndexLength
        {
            get { return (int)GetValue(DataStartFrameIndexLengthProperty); }
            set { SetValue(DataStartFrameIndexLengthProperty, value); }
        }

        //依赖属性：帧头
        public static readonly DependencyProperty DataStartFrameIndexProperty =
            DependencyProperty.Register("DataStartFrameIndex", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int DataStartFrameIndex
        {
            get { return (int)GetValue(DataStartFrameIndexProperty); }
            set { SetValue(DataStartFrameIndexProperty, value); }
        }

        //依赖属性：帧尾长度
        public static readonly DependencyProperty DataEndFrameIndexLengthProperty =
            DependencyProperty.Register("DataEndFrameIndexLength", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int DataEndFrameIndexLength
        {
            get { return (int)GetValue(DataEndFrameIndexLengthProperty); }
            set { SetValue(DataEndFrameIndexLengthProperty, value); }
        }

        //依赖属性：帧尾
        public static readonly DependencyProperty DataEndFrameIndexProperty =
            DependencyProperty.Register("DataEndFrameIndex", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int DataEndFrameIndex
        {
            get { return (int)GetValue(DataEndFrameIndexProperty); }
            set { SetValue(DataEndFrameIndexProperty, value); }
        }

        //依赖属性：串口类型：1=232 2=485 3=422
        public static readonly DependencyProperty ComTypeProperty =
            DependencyProperty.Register("ComType", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(2));
        public int ComType
        {
            get { return (int)GetValue(ComTypeProperty); }
            set { SetValue(ComTypeProperty, value); }
        }

        //依赖属性：串口工作方式
        public static readonly DependencyProperty ComWorkTypeProperty =
            DependencyProperty.Register("ComWorkType", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int ComWorkType
        {
            get { return (int)GetValue(ComWorkTypeProperty); }
            set { SetValue(ComWorkTypeProperty, value); }
        }

        //依赖属性：客户端模式（Socket工作方式0、2），可填服务器地址
        public static readonly DependencyProperty IsClientModelProperty =
            DependencyProperty.Register("IsClientModel", typeof(bool), typeof(BaseComSettingPage), new PropertyMetadata(true));
        public bool IsClientModel
        {
            get { return (bool)GetValue(IsClientModelProperty); }
            set { SetValue(IsClientModelProperty, value); }
        }

        //依赖属性：TCP模式（Socket工作方式0、1）
        public static readonly DependencyProperty IsTcpModelProperty =
            DependencyProperty.Register("IsTcpModel", typeof(bool), typeof(BaseComSettingPage), new PropertyMetadata(true));
        public bool IsTcpModel
        {
            get { return (bool)GetValue(IsTcpModelProperty); }
            set { SetValue(IsTcpModelProperty, value); }
        }

        //依赖属性：可选的虚拟串口号
        public static readonly DependencyProperty LanraBexListProperty =
            DependencyProperty.Register("LanraBexList", typeof(List<int>), typeof(BaseComSettingPage), new PropertyMetadata(null));
        public List<int> LanraBexList
        {
            get { return (List<int>)GetValue(LanraBexListProperty); }
            set { SetValue(LanraBexListProperty, value); }
        }

        //依赖属性：绑定的虚拟串口号，0为不绑定
        public static readonly DependencyProperty SelectedLanraBexProperty =
            DependencyProperty.Register("SelectedLanraBex", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0));
        public int SelectedLanraBex
        {
            get { return (int)GetValue(SelectedLanraBexProperty); }
            set { SetValue(SelectedLanraBexProperty, value); }
        }

        //依赖属性：是否可选择虚拟串口（设备已整体映射到同一虚拟串口时为false）
        public static readonly DependencyProperty CanMappingLanraBexProperty =
            DependencyProperty.Register("CanMappingLanraBex", typeof(bool), typeof(BaseComSettingPage), new PropertyMetadata(true));
        public bool CanMappingLanraBex
        {
            get { return (bool)GetValue(CanMappingLanraBexProperty); }
            set { SetValue(CanMappingLanraBexProperty, value); }
        }

        //依赖属性：多连接（多个服务器）参数是否显示，由页面上的开关切换
        public static readonly DependencyProperty MultiConnectParamVisibleProperty =
            DependencyProperty.Register("MultiConnectParamVisible", typeof(Visibility), typeof(BaseComSettingPage), new PropertyMetadata(Visibility.Collapsed));
        public Visibility MultiConnectParamVisible
        {
            get { return (Visibility)GetValue(MultiConnectParamVisibleProperty); }
            set { SetValue(MultiConnectParamVisibleProperty, value); }
        }

        //依赖属性：Socket工作方式：0=TCP客户端 1=TCP服务器 2=UDP指定 3=UDP普通
        public static readonly DependencyProperty SocketWorkTypeProperty =
            DependencyProperty.Register("SocketWorkType", typeof(int), typeof(BaseComSettingPage), new PropertyMetadata(0, (obj, args) =>
            {
                // 0 and 2 are client modes and 0 and 1 are TCP, the same rule EnterPage applies.
                BaseComSettingPage page = obj as BaseComSettingPage;
                int workType = (int)args.NewValue;
                page.IsClientModel = workType == 0 || workType == 2;
                page.IsTcpModel = workType < 2;
            }));
        public int SocketWorkType
        {
            get { return (int)GetValue(SocketWorkTypeProperty); }
            set { SetValue(SocketWorkTypeProperty, value); }
        }
    }
}
