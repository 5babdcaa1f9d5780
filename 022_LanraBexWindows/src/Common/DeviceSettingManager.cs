/*
 * Reads and writes the settings of networked serial devices through the native C2000API,
 * converting between its structs and the app's BaseDeviceObject model. A read searches for the
 * device, reads its info and looks up its model, taking port counts from the native model info or
 * from the DeviceModelConfigInfo fallback. It then uses either a per-model BaseSettingHandler or
 * the fixed C2000 struct arrays, and model 599 has its own struct types. A write in
 * SetDeviceDetailInfo sets the name first, possibly over a remote-setting socket or after a
 * confirmation dialog, then C2000Setting writes port codes and parameters and SetC2000Setting asks
 * the device to apply them. Most native calls are wrapped in lock on C2000API.s_C2000APILock, so
 * they run one at a time with every other caller that takes that lock, and int results use nonzero
 * for success and 0 for failure.
 */
using System;
using System.Linq;
using System.Text;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.Helper;
using System.Xml.Linq;
using System.IO;
using WelneTro.Utility.MultiLanguage;
using System.Runtime.InteropServices;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 对设备参数设置的统一管理类
    /// </summary>
    public class DeviceSettingManager
    {
        /// <summary>
        /// Lazy singleton: Nested's static constructor runs the first time Nested.Singleton is
        /// read, and the CLR runs a type initializer only once, so exactly one instance is ever
        /// built, even with concurrent first calls.
        /// </summary>
        public static DeviceSettingManager Singleton
        {
            get
            {
                return Nested.Singleton;
            }
        }
        /// <summary>
        /// Keeping the instance in a nested type delays its creation until Singleton is first read,
        /// rather than whenever DeviceSettingManager itself is first touched.
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// Assigned once, by the static constructor below.
            /// </summary>
            public static readonly DeviceSettingManager Singleton;
            static Nested()
            {
                Singleton = new DeviceSettingManager();
            }
        }
        #region 设备名称更改通知
        /// <summary>
        /// 参数：设备Mac地址
        ///       设备IP地址
        ///       设备名称
        /// </summary>
        public event Action<string, string, string> DeviceNameChanged;
        #endregion

        #region 构造函数
        /// <summary>
        /// Private, so the only instance is the one Nested creates.
        /// </summary>
        private DeviceSettingManager()
        {
        }
        #endregion

        #region 公开方法
        /// <summary>
        /// 获取设备的详细参数(默认第一台设备)
        /// </summary>
        /// <returns></returns>
        public BaseDeviceObject GetDeviceDetailInfo(string mac = "")
        {
            // Finds the device by search (the first one found when mac is empty), reads its info
            // and fills its network, socket and COM lists. Returns null when the device is not
            // found, its info read fails, no model config exists, the custom handler fails or the
            // C2000 read fails.
            BaseDeviceObject deviceDetailInfo = null;
            // SearchDevice returns a default DEVICEINFO when nothing matches, so an empty strMAC
            // below means the device was not found and null is returned.
            DEVICEINFO deviceSearchInfo = SearchDevice(mac);
            if (!string.IsNullOrEmpty(deviceSearchInfo.strMAC))
            {
                if (string.IsNullOrEmpty(mac))
                {
                    // With no mac given, the first device's MAC is adopted so the comparison and
                    // the calls below use it.
                    mac = deviceSearchInfo.strMAC;
                }
                // Compared in lower case, so a mac given in either case matches the search result.
                if (deviceSearchInfo.strMAC.ToLower() == mac.ToLower())
                {
                    DEVICEINFO deviceInfo = new DEVICEINFO();
                    // A zero result means the info read failed, and deviceDetailInfo stays null.
                    if (GetDeviceInfo(mac, ref deviceInfo) != 0)
                    {
                        deviceDetailInfo = DeviceConvertor.DeviceInfoToDeviceObject(deviceInfo);

                        //从设备模型配置文件中读取数据库中的数据
                        C2000MODEL[] c2000Model = new C2000MODEL[1];
                        int ret1;
                        lock (C2000API.s_C2000APILock)
                        {
                            // Fills c2000Model[0] with the model's port counts; ret1 of 0 means
                            // the native library returned no info for this model.
                            ret1 = C2000API.GetC2000ModelInfo(deviceDetailInfo.ModelId, c2000Model);
                        }
                        DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)deviceDetailInfo.ModelId);
                        // Without a model config the read returns null, even when the native model
                        // info was found.
                        if (modelConfig == null)
                            return null;

                        if (ret1 == 0)//未获取到设备模型类型信息,使用读取到的配置文件判断端口个数
                        {
                            // Fallback sizing from the config, e.g. ComCount 4 and ConnCount 2
                            // give 1 network, 4 COM and 8 socket entries.
                            c2000Model[0].dwNetCount = 1;
                            c2000Model[0].dwComCount = (uint)modelConfig.ComCount;
                            c2000Model[0].dwSocketCount = (uint)(modelConfig.ComCount * modelConfig.ConnCount);
                        }

                        //使用自定义格式获取设置数据
                        if (modelConfig.SettingType >= 1000
                            && modelConfig.SettingDataLength > 0
                            && VersionCompare(modelConfig.CustomSettingVersion, deviceDetailInfo.Version))
                        {                            
                            // Custom format is used only when SettingType is 1000 or more,
                            // SettingDataLength is positive and VersionCompare accepts the device
                            // version. The lists are pre-sized from the config so the handler can
                            // fill them in place.
                            deviceDetailInfo.SettingType = modelConfig.SettingType;
                            deviceDetailInfo.NetWorkList = new NetWorkParameters[1];
                            deviceDetailInfo.SocketList = new SocketParameters[modelConfig.ComCount * modelConfig.ConnCount];
                            deviceDetailInfo.ComList = new ComParameters[modelConfig.ComCount];

                            // The handler is looked up by model id; a model without one makes the
                            // whole read return null.
                            BaseSettingHandler settingHandler = BaseSettingHandler.GetSettingHandler((int)deviceDetailInfo.ModelId);
                            if(settingHandler == null)
                                return null;

                            // GetParam fills deviceDetailInfo itself, and this branch returns
                            // before the name fallback at the end, so the name stays as the
                            // handler left it.
                            if (!settingHandler.GetParam(deviceDetailInfo))
                                return null;

                            return deviceDetailInfo;
                        }
                        else//使用C2000格式获取设置数据
                        {
                            // Model 599 is read with its own network and COM struct types, using
                            // fixed capacities of 1 network, 16 socket and 16 COM entries.
                            if (deviceDetailInfo.ModelId == 599)//mini2000
                            {
                                int nNetCount = 1;
                                int nSocketCount = 16;
                                int nComCount = 16;
                                M208_V1_7[] netSettingArray = new M208_V1_7[nNetCount];
                                C2000SOCKETSETTING[] socketSettingArray = new C2000SOCKETSETTING[nSocketCount];
                                M208_V1_7_SubDevice[] comSettingArray = new M208_V1_7_SubDevice[nComCount];
                                // The counts are passed by ref, and the values the call leaves in
                                // them size the lists built below.
                                if (GetC2000Setting(mac, netSettingArray, ref nNetCount, socketSettingArray, ref nSocketCount, comSettingArray, ref nComCount, 5000) != 0)
                                {
                                    // A successful read that reports no network entry leaves the
                                    // lists as DeviceInfoToDeviceObject set them.
                                    if (nNetCount > 0)
                                    {
                                        deviceDetailInfo.NetWorkList = new NetWorkParameters[nNetCount];
                                        deviceDetailInfo.SocketList = new SocketParameters[nSocketCount];
                                        deviceDetailInfo.ComList = new ComParameters[nComCount];
                                        // For this model only network and COM entries are
                                        // converted, so the SocketList slots stay null.
                                        for (int i = 0; i < nNetCount; i++)
                                        {
                                            deviceDetailInfo.NetWorkList[i] = DeviceConvertor.NetWorkInfoToNetWorkParameters(netSettingArray[i]);
                                        }
                                        for (int i = 0; i < nComCount; i++)
                                        {
                                            deviceDetailInfo.ComList[i] = DeviceConvertor.ComInfoToComParameters(comSettingArray[i]);
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed settings read discards the partly built object, and
                                    // the caller gets null.
                                    deviceDetailInfo = null;
                                }
                            }
                            else
                            {
                                // Arrays are sized from the native model info, or from the config
                                // fallback above when that info was missing.
                                C2000NETSETTING[] netSettingArray = new C2000NETSETTING[c2000Model[0].dwNetCount];
                                C2000SOCKETSETTING[] socketSettingArray = new C2000SOCKETSETTING[c2000Model[0].dwSocketCount];
                                C2000COMSETTING[] comSettingArray = new C2000COMSETTING[c2000Model[0].dwComCount];
                                int nNetCount = netSettingArray.Length;
                                int nSocketCount = socketSettingArray.Length;
                                int nComCount = comSettingArray.Length;
                                // The timeout is fixed at 5000 here, while the DEVICEINFO overload
                                // takes it as a parameter.
                                if (GetC2000Setting(mac, netSettingArray, ref nNetCount, socketSettingArray, ref nSocketCount, comSettingArray, ref nComCount, 5000) != 0)
                                {
                                    if (nNetCount > 0)
                                    {
                                        deviceDetailInfo.NetWorkList = new NetWorkParameters[nNetCount];
                                        deviceDetailInfo.SocketList = new SocketParameters[nSocketCount];
                                        deviceDetailInfo.ComList = new ComParameters[nComCount];
                                        for (int i = 0; i < nNetCount; i++)
                                        {
                                            deviceDetailInfo.NetWorkList[i] = DeviceConvertor.NetWorkInfoToNetWorkParameters(netSettingArray[i], deviceDetailInfo.ModelId);
                                        }
                                        for (int i = 0; i < nSocketCount; i++)
                                        {
                                            deviceDetailInfo.SocketList[i] = DeviceConvertor.SocketInfoToSocketParameters(socketSettingArray[i]);
                                        }
                                        for (int i = 0; i < nComCount; i++)
                                        {
                                            // The COM converter gets dwModel from the search
                                            // result here, while the DEVICEINFO overload passes
                                            // ModelId.
                                            deviceDetailInfo.ComList[i] = DeviceConvertor.ComInfoToComParameters(comSettingArray[i], deviceSearchInfo.dwModel);
                                        }
                                    }
                                }
                                else
                                {
                                    deviceDetailInfo = null;
                                }
                            }
                        }
                    }
                }
            }

            // A device without a name of its own gets the one stored in data.xml, or an empty
            // string when none is stored.
            if (deviceDetailInfo != null && string.IsNullOrEmpty(deviceDetailInfo.Name))
            {
                deviceDetailInfo.Name = GetDeviceName(deviceDetailInfo.MAC);
            }
            return deviceDetailInfo;
        }
        /// <summary>
        /// 获取设备的详细参数：isSearch为true时先搜索设备（同GetDeviceDetailInfo(mac)，空mac为第一台设备），
        /// 为false时设备已搜索到，按mac直接读取设备信息
        /// </summary>
        public BaseDeviceObject GetDeviceDetailInfo(string mac, bool isSearch)
        {
            // With isSearch false no search runs: GetDeviceInfo reads the device by mac, a zero
            // result gives null, and the rest goes through the DEVICEINFO overload with its
            // default 5000 timeout.
            if (isSearch)
            {
                return GetDeviceDetailInfo(mac);
            }
            DEVICEINFO deviceInfo = new DEVICEINFO();
            if (GetDeviceInfo(mac, ref deviceInfo) == 0)
            {
                return null;
            }
            return GetDeviceDetailInfo(deviceInfo);
        }
        /// <summary>
        /// 根据设备详细信息获取设备详细设置信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public BaseDeviceObject GetDeviceDetailInfo(DEVICEINFO deviceInfo, uint timeout = 5000)
        {
            // Same flow as the mac overload, but it starts from a DEVICEINFO the caller already
            // holds, so no search or info read is made. The MAC comes from deviceInfo.strMAC, and
            // timeout is passed to the C2000 settings reads.
            BaseDeviceObject deviceDetailInfo = null;

            deviceDetailInfo = DeviceConvertor.DeviceInfoToDeviceObject(deviceInfo);

            //从设备模型配置文件中读取数据库中的数据
            C2000MODEL[] c2000Model = new C2000MODEL[1];
            int ret1;
            lock (C2000API.s_C2000APILock)
            {
                ret1 = C2000API.GetC2000ModelInfo(deviceDetailInfo.ModelId, c2000Model);
            }
            DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)deviceDetailInfo.ModelId);
            if (modelConfig == null)
                return null;

            // Same fallback as the mac overload: 1 network, ComCount COM entries and ConnCount ×
            // ComCount sockets.
            if (ret1 == 0)//未获取到设备模型类型信息,使用读取到的配置文件判断端口个数
            {
                c2000Model[0].dwNetCount = 1;
                c2000Model[0].dwComCount = (uint)modelConfig.ComCount;
                c2000Model[0].dwSocketCount = (uint)(modelConfig.ConnCount * modelConfig.ComCount);
            }

            //使用自定义格式获取设置数据
            if (modelConfig.SettingType >= 1000 && VersionCompare(modelConfig.CustomSettingVersion, deviceDetailInfo.Version))
            {
                // Unlike the mac overload, this test does not require SettingDataLength to be
                // positive before choosing the custom format.
                deviceDetailInfo.SettingType = modelConfig.SettingType;
                deviceDetailInfo.NetWorkList = new NetWorkParameters[1];
                deviceDetailInfo.SocketList = new SocketParameters[modelConfig.ComCount * modelConfig.ConnCount];
                deviceDetailInfo.ComList = new ComParameters[modelConfig.ComCount];

                BaseSettingHandler settingHandler = BaseSettingHandler.GetSettingHandler((int)deviceDetailInfo.ModelId);
                if (settingHandler == null)
                    return null;

                // GetParam's result alone decides between the filled object and null, and this
                // return also skips the name fallback below.
                if (settingHandler.GetParam(deviceDetailInfo))
                    return deviceDetailInfo;
                else
                    return null;
            }
            else//使用C2000格式获取设置数据
            {
                // Model 599 again uses fixed capacities of 1, 16 and 16 with its own struct types.
                if (deviceDetailInfo.ModelId == 599)//mini2000
                {
                    int nNetCount = 1;
                    int nSocketCount = 16;
                    int nComCount = 16;
                    M208_V1_7[] netSettingArray = new M208_V1_7[nNetCount];
                    C2000SOCKETSETTING[] socketSettingArray = new C2000SOCKETSETTING[nSocketCount];
                    M208_V1_7_SubDevice[] comSettingArray = new M208_V1_7_SubDevice[nComCount];
                    if (GetC2000Setting(deviceInfo.strMAC, netSettingArray, ref nNetCount, socketSettingArray, ref nSocketCount, comSettingArray, ref nComCount, timeout) != 0)
                    {
                        if (nNetCount > 0)
                        {
                            deviceDetailInfo.NetWorkList = new NetWorkParameters[nNetCount];
                            deviceDetailInfo.SocketList = new SocketParameters[nSocketCount];
                            deviceDetailInfo.ComList = new ComParameters[nComCount];
                            for (int i = 0; i < nNetCount; i++)
                            {
                                deviceDetailInfo.NetWorkList[i] = DeviceConvertor.NetWorkInfoToNetWorkParameters(netSettingArray[i]);
                            }
                            for (int i = 0; i < nComCount; i++)
                            {
                                deviceDetailInfo.ComList[i] = DeviceConvertor.ComInfoToComParameters(comSettingArray[i]);
                            }
                        }
                    }
                    else
                    {
                        deviceDetailInfo = null;
                    }
                }
                else
                {
                    // Sizes come from the native model info or from the config fallback above.
                    C2000NETSETTING[] netSettingArray = new C2000NETSETTING[c2000Model[0].dwNetCount];
                    C2000SOCKETSETTING[] socketSettingArray = new C2000SOCKETSETTING[c2000Model[0].dwSocketCount];
                    C2000COMSETTING[] comSettingArray = new C2000COMSETTING[c2000Model[0].dwComCount];
                    int nNetCount = netSettingArray.Length;
                    int nSocketCount = socketSettingArray.Length;
                    int nComCount = comSettingArray.Length;
                    if (GetC2000Setting(deviceInfo.strMAC, netSettingArray, ref nNetCount, socketSettingArray, ref nSocketCount, comSettingArray, ref nComCount, timeout) != 0)
                    {
                        if (nNetCount > 0)
                        {
                            deviceDetailInfo.NetWorkList = new NetWorkParameters[nNetCount];
                            deviceDetailInfo.SocketList = new SocketParameters[nSocketCount];
                            deviceDetailInfo.ComList = new ComParameters[nComCount];
                            for (int i = 0; i < nNetCount; i++)
                            {
                                deviceDetailInfo.NetWorkList[i] = DeviceConvertor.NetWorkInfoToNetWorkParameters(netSettingArray[i], deviceDetailInfo.ModelId);
                            }
                            for (int i = 0; i < nSocketCount; i++)
                            {
                                deviceDetailInfo.SocketList[i] = DeviceConvertor.SocketInfoToSocketParameters(socketSettingArray[i]);
                            }
                            for (int i = 0; i < nComCount; i++)
                            {
                                // Here the COM converter gets ModelId, while the mac overload
                                // passes the search result's dwModel.
                                deviceDetailInfo.ComList[i] = DeviceConvertor.ComInfoToComParameters(comSettingArray[i], deviceDetailInfo.ModelId);
                            }
                        }
                    }
                    else
                    {
                        deviceDetailInfo = null;
                    }
                }
            }

            // Fills a missing name from data.xml, which yields an empty string when no entry
            // matches.
            if (deviceDetailInfo != null && string.IsNullOrEmpty(deviceDetailInfo.Name))
            {
                deviceDetailInfo.Name = GetDeviceName(deviceDetailInfo.MAC);
            }
            return deviceDetailInfo;
        }
        /// <summary>
        /// 远程升级时获取设备名称（升级时找不到设备列表中的设备名称）
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public string GetDeviceName(string mac)
        {
            // Looks the mac up in data.xml in the application base directory. Each child of the
            // root is scanned for Device elements whose Key attribute equals mac, ignoring case,
            // and the Name attribute of the first match is returned. An empty mac, a missing file,
            // no match or any exception while loading or reading gives an empty string.
            string result = "";
            if (!string.IsNullOrEmpty(mac))
            {
                try
                {
                    string dsfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
                    if (File.Exists(dsfile))
                    {
                        XDocument xDoc = XDocument.Load(dsfile);
                        if (xDoc != null && xDoc.Root != null)
                        {
                            foreach (XElement element in xDoc.Root.Elements())
                            {
                                if (element != null)
                                {
                                    var elements = element.Elements("Device").Where((XElement tempElement) =>
                                    {
                                        // A Device element without a Key attribute makes .Value
                                        // throw; the empty catch below then ends the whole lookup
                                        // with an empty result.
                                        return tempElement != null && tempElement.Attribute("Key").Value.ToLower() == mac.ToLower();
                                    });
                                    if (elements != null && elements.Count() > 0)
                                    {
                                        XElement xNode = elements.First();
                                        if (xNode != null && xNode.Attribute("Name") != null)
                                        {
                                            result = xNode.Attribute("Name").Value;
                                            // Stops at the first child group that holds a named
                                            // match; a match without a Name attribute does not
                                            // stop the scan.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }
            }
            return result;
        }

        /// <summary>
        /// 查找设备
        /// </summary>
        /// <param name="mac">为空时返回第一台设备,非空时根据mac地址过滤搜索到的设备</param>
        /// <returns></returns>
        public DEVICEINFO SearchDevice(string mac = "")
        {
            // Runs one native search into a 300-entry buffer with a timeout of 1000 and returns
            // the matching entry or the first one. A default DEVICEINFO, whose strMAC is empty,
            // signals that nothing was found.
            DEVICEINFO[] deviceInfo = new DEVICEINFO[300];
            if (!string.IsNullOrEmpty(mac))
            {
                int nRet = 0;
                lock (C2000API.s_C2000APILock)
                {
                    // nRet is the number of entries the search filled; the Length check also keeps
                    // i inside the 300-entry buffer.
                    nRet = C2000API.SearchDevice(deviceInfo, 300, 1000);
                }
                for (int i = 0; i < nRet; i++)
                {
                    if (deviceInfo.Length > i && deviceInfo[i].strMAC.ToLower() == mac.ToLower())
                    {
                        return deviceInfo[i];
                    }
                }
            }
            else
            {
                int nRet = 0;
                lock (C2000API.s_C2000APILock)
                {
                    nRet = C2000API.SearchDevice(deviceInfo, 300, 1000);
                }
                if (nRet > 0)
                {
                    // With an empty mac, the first entry the search returned.
                    return deviceInfo[0];
                }
            }
            return new DEVICEINFO();
        }

        /// <summary>
        /// 从本地配置中读取设备COM口数量
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public BaseDeviceObject GetDeviceComInfo(string mac, uint modelId)
        {
            // Builds a minimal device object that carries only identity and a COM list sized to
            // the port count, without reading settings from the device. The count comes from the
            // native model info, else the model config, else the device's connection count on the
            // first logged-in server. The name comes from the native model name, else the config
            // name, else the localized unknown-model text.
            BaseDeviceObject obj = null;
            int iComCount = 1;
            string modelConfigName = Services.Text.GetText("Common.UnknownModel");
            DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)modelId);
            if (modelConfig != null)
            {
                modelConfigName = modelConfig.DeviceModelName;
            }
            lock (C2000API.s_C2000APILock)
            {
                C2000MODEL[] c2000Model = new C2000MODEL[1];
                if (C2000API.GetC2000ModelInfo(modelId, c2000Model) != 0)
                {
                    iComCount = (int)c2000Model[0].dwComCount;
                    modelConfigName = c2000Model[0].strModel;
                }
                else if (modelConfig != null)
                {
                    iComCount = modelConfig.ComCount;
                }
                else
                {
                    // This server query runs while the API lock is held, so other C2000API users
                    // wait for it as well.
                    var serverList = ServerCommunicationManager.Singleton.GetLoginedServer();
                    if (serverList.Count > 0)
                    {
                        iComCount = C2000NetConnectionManager.Singleton.GetDeviceConnectedCount(serverList[0], mac);//根据服务器上的连接数获取
                    }
                }
            }
            obj = new BaseDeviceObject();
            // Any count of 0 or less, e.g. a device with no connections on the server, becomes 1,
            // so ComList always has at least one slot.
            if (iComCount <= 0)
            {
                iComCount = 1;
            }
            // The slots are left null; only the array length carries information.
            obj.ComList = new ComParameters[iComCount];
            obj.MAC = mac;
            obj.Model = modelConfigName;
            obj.ModelId = modelId;
            obj.ObjectClassID = ClassID.Device;
            obj.Key = mac;
            return obj;
        }

        /// <summary>
        /// 保存设备设置信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="action"></param>
        public void SetDeviceDetailInfo(BaseDeviceObject obj, Action<bool> action)
        {
            // Writes obj to the device and reports the outcome through action. On the dialog
            // route, action runs only from the dialog callback when the user answers Yes,
            // otherwise not at all. DeviceNameChanged uses the first network entry's IPAddr, so
            // NetWorkList needs at least one entry whenever a non-empty name is announced.
            bool bResult = false;
            // If any of the three lists is missing, nothing is sent and action gets false.
            if (obj.NetWorkList != null && obj.SocketList != null && obj.ComList != null)
            {
                DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                string strRemoteIP = obj.RemoteIP;
                int iRemotePort = obj.RemotePort;
                // Name handling runs only for models that have a config entry and are not 599; all
                // others go straight to the parameter write at the end.
                if (modelConfig != null && modelConfig.ModelId != 599)//mini2000不需要设备名称设置进行名称设置
                {
                    if (modelConfig.AllowSettingName)
                    {
                        int setNameResult = SetC2000Name(obj.MAC, obj.IP, new StringBuilder(obj.Name));
                        // SetC2000Name returns 0 on failure. The name is then retried over the
                        // remote-setting socket when obj carries a remote IP, a positive port and
                        // IsRemoteSetting, or over a dialog when remote setting is switched on in
                        // the system settings.
                        if (setNameResult == 0)
                        {
                            if (!string.IsNullOrEmpty(strRemoteIP) && iRemotePort > 0 && obj.IsRemoteSetting)//获取到远程设置的IP和端口
                            {
                                // If the socket cannot be opened, control leaves these branches
                                // and the parameters are still written at the end over the normal
                                // route, without a name change event.
                                if (OpenRemoteSetting(strRemoteIP, iRemotePort))//开启远程设置的局域网Socket
                                {
                                    setNameResult = SetC2000Name(obj.MAC, obj.IP, new StringBuilder(obj.Name));
                                    if (setNameResult != 0)
                                    {
                                        //名称修改通知
                                        if (DeviceNameChanged != null && obj.Name != "")
                                        {
                                            DeviceNameChanged(obj.MAC, obj.NetWorkList[0].IPAddr, obj.Name);
                                        }
                                    }
                                    // Parameters are written even when the retried name write
                                    // failed; only the event depends on that result.
                                    bResult = C2000Setting(modelConfig, obj);
                                    if (action != null)
                                    {
                                        action(bResult);
                                    }
                                    // Returns so the parameter write at the end of the method does
                                    // not run a second time.
                                    return;
                                }
                            }
                            else if (LanraBex.Windows.Dialog.SystemSettingDialog.s_IsOpenRemoteSetting && obj.IsRemoteSetting) //弹窗设置
                            {
                                LanraBex.Windows.Dialog.RemoteSettingDialog dialog = new LanraBex.Windows.Dialog.RemoteSettingDialog();
                                // The write runs inside the callback, and only when the user picks
                                // Yes. The method returns right after ShowDialog, so action is
                                // invoked solely from this callback.
                                dialog.ShowDialog((sender1, args) =>
                                {
                                    if (dialog.DialogResult == DialogResult.Yes)
                                    {
                                        setNameResult = SetC2000Name(obj.MAC, obj.IP, new StringBuilder(obj.Name));
                                        if (setNameResult != 0)
                                        {
                                            //名称修改通知
                                            if (DeviceNameChanged != null && obj.Name != "")
                                            {
                                                DeviceNameChanged(obj.MAC, obj.NetWorkList[0].IPAddr, obj.Name);
                                            }
                                        }
                                        bResult = C2000Setting(modelConfig, obj);
                                        if (action != null)
                                        {
                                            action(bResult);
                                        }
                                    }
                                }, false, false);
                                return;
                            }
                        }
                        else
                        {
                            // The first name write succeeded, so listeners hear of the new name
                            // before the parameters are written.
                            if (DeviceNameChanged != null && obj.Name != "")
                            {
                                DeviceNameChanged(obj.MAC, obj.NetWorkList[0].IPAddr, obj.Name);
                            }
                        }
                    }
                    else
                    {
                        // Models that do not allow a name write still raise the event, so
                        // listeners see the name obj carries even though it was not sent to the
                        // device.
                        if (DeviceNameChanged != null && obj.Name != "")
                        {
                            DeviceNameChanged(obj.MAC, obj.NetWorkList[0].IPAddr, obj.Name);
                        }
                    }
                }
                // Common path for model 599, a successful name write, a disallowed name write, or
                // a failed name write with no remote route that could be used.
                bResult = C2000Setting(modelConfig, obj);
                if (action != null)
                {
                    action(bResult);
                }
            }
            else
            {
                if (action != null)
                {
                    action(false);
                }
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// C2000参数设置，包括同一设备ModbusId设置
        /// </summary>
        /// <param name="modelConfig"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool C2000Setting(DeviceModelConfigInfo modelConfig, BaseDeviceObject obj)
        {
            // Port codes are written first when the model and version call for them, and a failure
            // there stops before any parameter is written. The format test mirrors the read side:
            // SettingType 1000 or more plus VersionCompare selects the custom handler.
            if (DeviceModelManager.Singleton.IsSettingComCode((int)obj.ModelId, obj.Version))
            {
                // Goes through Singleton, which is this same instance.
                if (!DeviceSettingManager.Singleton.SetComCodes(obj.MAC, obj.ComList))
                    return false;
            }

            if (modelConfig.SettingType >= 1000 && VersionCompare(modelConfig.CustomSettingVersion, obj.Version)) //使用自定义格式设置数据
            {
                BaseSettingHandler settingHandler = BaseSettingHandler.GetSettingHandler((int)obj.ModelId);
                if (settingHandler == null)
                    return false;

                if (settingHandler.SetParam(obj))
                    return true;
                else
                    return false;
            }
            else //使用C2000格式设置数据
            {
                // Model 599 always sends 1 network, 16 socket and 16 COM structs, and the socket
                // structs are left at their defaults.
                if (obj.ModelId == 599)//mini2000
                {
                    M208_V1_7[] pNS = new M208_V1_7[1];
                    C2000SOCKETSETTING[] pSS = new C2000SOCKETSETTING[16];
                    M208_V1_7_SubDevice[] pCS = new M208_V1_7_SubDevice[16];
                    try
                    {
                        // The lists must hold the model's own parameter subclasses, since a failed
                        // as-cast hands null to the converter. Any exception here, such as more
                        // than 16 COM entries, is swallowed, and the arrays are sent with whatever
                        // was filled.
                        pNS[0] = DeviceConvertor.NetWorkParametersToNetWorkInfo(obj.NetWorkList[0] as M208NetWorkParameters);
                        for (int i = 0; i < obj.ComList.Length; i++)
                        {
                            pCS[i] = DeviceConvertor.ComParametersToComInfo(obj.ComList[i] as M208SubDeviceParameters);
                        }
                    }
                    catch { }
                    // A nonzero result means the write succeeded, and SetC2000Setting has already
                    // asked the device to apply it.
                    if (SetC2000Setting(obj.MAC, obj.IP, pNS, pNS.Length, pSS, pSS.Length, pCS, pCS.Length) != 0)
                        return true;
                    else
                        return false;
                }
                else
                {
                    // Other models send arrays the same length as obj's lists, and each entry is
                    // converted with the model id.
                    C2000NETSETTING[] pNS = new C2000NETSETTING[obj.NetWorkList.Length];
                    C2000SOCKETSETTING[] pSS = new C2000SOCKETSETTING[obj.SocketList.Length];
                    C2000COMSETTING[] pCS = new C2000COMSETTING[obj.ComList.Length];
                    for (int i = 0; i < obj.NetWorkList.Length; i++)
                    {
                        pNS[i] = DeviceConvertor.NetWorkParametersToNetWorkInfo(obj.NetWorkList[i], obj.ModelId);
                    }
                    for (int i = 0; i < obj.SocketList.Length; i++)
                    {
                        pSS[i] = DeviceConvertor.SocketParametersToSocketInfo(obj.SocketList[i], obj.ModelId);
                    }
                    for (int i = 0; i < obj.ComList.Length; i++)
                    {
                        pCS[i] = DeviceConvertor.ComParametersToComInfo(obj.ComList[i], obj.ModelId);
                    }
                    if (SetC2000Setting(obj.MAC, obj.IP, pNS, pNS.Length, pSS, pSS.Length, pCS, pCS.Length) != 0)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// IP地址转换
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private uint ConvertIP(string ip)
        {
            if (!string.IsNullOrEmpty(ip))
            {
                byte[] bIp = new byte[4];
                string[] sSection = ip.Split('.');
                for (int i = 0; i < sSection.Length; i++)
                {
                    if (i < 4)
                    {
                        // Convert.ToInt32 throws on a non-numeric section, and the byte cast keeps
                        // only the low 8 bits, so 256 becomes 0.
                        bIp[i] = (byte)Convert.ToInt32(sSection[i]);
                    }
                }
                Array.Reverse(bIp);
                return BitConverter.ToUInt32(bIp, 0);
            }
            return uint.MaxValue;
        }
        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        private int GetDeviceInfo(string mac, ref DEVICEINFO deviceInfo)
        {
            // Reads the device info by MAC under the API lock with a 1000 timeout; a nonzero
            // result means deviceInfo was filled.
            int nRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                nRet = C2000API.GetDeviceInfo(mac, ref deviceInfo, 1000);
            }
            return nRet;
        }
        
        /// <summary>
        /// c2000参数获取
        /// </summary>
        /// <param name="lpszMac"></param>
        /// <param name="pNS"></param>
        /// <param name="pSS"></param>
        /// <param name="pCS"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private int GetC2000Setting(string lpszMac, [In, Out] C2000NETSETTING[] pNS, ref int nNetCount, [In, Out] C2000SOCKETSETTING[] pSS, ref int nSocketCount, [In, Out] C2000COMSETTING[] pCS, ref int nComCount, uint timeout = 5000)
        {
            // Passes the caller's arrays and counts straight to the native call under the lock.
            // The counts go in by ref, and timeout defaults to 5000.
            int nRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                nRet = C2000API.GetC2000Setting(lpszMac, pNS, ref nNetCount, pSS, ref nSocketCount, pCS, ref nComCount, timeout);
            }
            return nRet;
        }

        /// <summary>
        /// Overload for model 599's network and COM struct types, chosen by the argument types.
        /// </summary>
        private int GetC2000Setting(string lpszMac, [In, Out] M208_V1_7[] pNS, ref int nNetCount, [In, Out] C2000SOCKETSETTING[] pSS, ref int nSocketCount, [In, Out] M208_V1_7_SubDevice[] pCS, ref int nComCount, uint timeout = 5000)
        {
            int nRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                nRet = C2000API.GetC2000Setting(lpszMac, pNS, ref nNetCount, pSS, ref nSocketCount, pCS, ref nComCount, timeout);
            }
            return nRet;
        }


        /// <summary>
        /// 设置C2000名称
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <param name="c2000Name"></param>
        /// <returns></returns>
        private int SetC2000Name(string mac, string ip, StringBuilder c2000Name)
        {
            // Writes the name under the lock with a fixed 1000 timeout and returns the native
            // result, nonzero on success.
            int nRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                nRet = C2000API.SetC2000Name(mac, c2000Name, 1000);
            }
            return nRet;
        }

        /// <summary>
        /// C2000参数设置
        /// </summary>
        /// <param name="lpszMac"></param>
        /// <param name="pNS"></param>
        /// <param name="pSS"></param>
        /// <param name="pCS"></param>
        /// <returns></returns>
        private int SetC2000Setting(string lpszMac, string ip, [In, Out] C2000NETSETTING[] pNS, int nNetCount, [In, Out] C2000SOCKETSETTING[] pSS, int nSocketCount, [In, Out] C2000COMSETTING[] pCS, int nComCount)
        {
            // After a successful write, ApplySetting is called up to four times (i from 0 to 3)
            // until one call returns nonzero. Its outcome does not change the returned value,
            // which reflects only the write.
            int nRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                nRet = C2000API.SetC2000Setting(lpszMac, pNS, nNetCount, pSS, nSocketCount, pCS, nComCount, 1000);
            }
            if (nRet != 0)
            {
                for (int i = 0; i <= 3; i++)
                {
                    // The lock is taken for each attempt separately, so other API calls can run
                    // between attempts.
                    lock (C2000API.s_C2000APILock)
                    {
                        if (C2000API.ApplySetting(lpszMac, 1000) != 0)
                        {
                            break;
                        }
                    }
                }
            }
            return nRet;
        }

        /// <summary>
        /// Same write-then-apply sequence for model 599's struct types.
        /// </summary>
        private int SetC2000Setting(string lpszMac, string ip, [In, Out] M208_V1_7[] pNS, int nNetCount, [In, Out] C2000SOCKETSETTING[] pSS, int nSocketCount, [In, Out] M208_V1_7_SubDevice[] pCS, int nComCount)
        {
            int nRet = 0;
            lock (C2000API.s_C2000APILock)
            {
                nRet = C2000API.SetC2000Setting(lpszMac, pNS, nNetCount, pSS, nSocketCount, pCS, nComCount, 1000);
            }
            if (nRet != 0)
            {
                for (int i = 0; i <= 3; i++)
                {
                    lock (C2000API.s_C2000APILock)
                    {
                        if (C2000API.ApplySetting(lpszMac, 1000) != 0)
                        {
                            break;
                        }
                    }
                }
            }
            return nRet;
        }

        /// <summary>
        /// 获取c2000设置
        /// 仅可用于自定义格式
        /// 此接口调用,默认Socket读超时30秒(此设置目前只在7寸电梯使用，因为如果出现超时，要延迟60秒后才能获取到数据)
        /// Modbus写入超时更改为原来的1.5倍
        /// </summary>
        /// <param name="lpszMac"></param>
        /// <param name="len"></param>
        private byte[] GetC2000SettingV2(string lpszMac, int len, int timeout)
        {
            // Reads len bytes of custom-format settings. If the first read fails, the API's
            // byte-order flag for this device is flipped and the read is tried once more. The flip
            // stays in place afterwards whichever way the retry ends, and two failures give null.
            byte[] ret = null;
            lock (C2000API.s_C2000APILock)
            {
                ret = new byte[len];//设置数据
                // len goes in by ref, but ret keeps the length it was allocated with.
                if (!C2000API.GetC2000SettingV2(lpszMac, new byte[1], 0, ret, ref len, timeout))
                {
                    int littleEndian = 0;
                    C2000API.GetC2000LittleEndian(lpszMac, ref littleEndian);
                    if (littleEndian == 0)
                    {
                        littleEndian = 1;
                    }
                    else
                    {
                        littleEndian = 0;
                    }
                    C2000API.SetC2000LittleEndian(lpszMac, littleEndian);
                    if (!C2000API.GetC2000SettingV2(lpszMac, new byte[1], 0, ret, ref len, timeout))
                    {
                        ret = null;
                    }
                }
            }
            if (ret != null)
            {
                // Logs the bytes as space-separated hex, e.g. 01 0A FF.
                TestHelper.WriteLog("获取到设置数据：" + BitConverter.ToString(ret).Replace("-", " "));
            }
            return ret;
        }
        /// <summary>
        /// 设置c2000设置v2
        /// </summary>
        /// <param name="lpszMac"></param>
        /// <param name="data">设置内容</param>
        /// <param name="timeout">写入数据超时时间</param>
        /// <returns></returns>
        private bool SetC2000SettingV2(string lpszMac, byte[] data, int timeout)
        {
            // Writes the custom-format bytes, with the same flip-and-retry on byte order as the
            // read. A 4-byte reply is then checked: it is read as an Int32 once with each setting
            // of the byte-order argument and accepted if either reading is 1, e.g. 00 00 00 01 or
            // 01 00 00 00. Only then is ApplySetting called, and its result is not checked.
            bool ret = false;
            lock (C2000API.s_C2000APILock)
            {
                byte[] errInfo = new byte[4];//错误信息
                ret = C2000API.SetC2000SettingV2(lpszMac, data, data.Length, errInfo, errInfo.Length, timeout);
                if (!ret)
                {
                    int littleEndian = 0;
                    C2000API.GetC2000LittleEndian(lpszMac, ref littleEndian);
                    if (littleEndian == 0)
                    {
                        littleEndian = 1;
                    }
                    else
                    {
                        littleEndian = 0;
                    }
                    C2000API.SetC2000LittleEndian(lpszMac, littleEndian);
                    ret = C2000API.SetC2000SettingV2(lpszMac, data, data.Length, errInfo, errInfo.Length, timeout);
                }
                if (ret)
                {
                    //检查设备返回的错误信息 NetworkByteOrder=1 
                    int errorIndex = 0;
                    int eByteOreder1 = DeviceDataParse.ReadInt32(errInfo, ref errorIndex, true);
                    errorIndex = 0;
                    int eByteOreder2 = DeviceDataParse.ReadInt32(errInfo, ref errorIndex, false);
                    // Any other reply, such as all zeros, marks the write as failed even though
                    // the native call reported success.
                    if (eByteOreder1 != 1 && eByteOreder2 != 1)
                    {
                        ret = false;
                    }
                    else
                    {
                        C2000API.ApplySetting(lpszMac, (uint)timeout);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// 打开远程参数设置（软件和控制器在不同IP段IP设置)，Socket在pc机上构建，不依赖控制器
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool OpenRemoteSetting(string ip, int port)
        {
            // Closes any earlier remote-setting socket first, then opens one to ip and port with a
            // 1000 timeout; a failed open is followed by another close.
            CloseRemoteSetting();
            bool ret = false;
            lock (C2000API.s_C2000APILock)
            {
                // An empty ip becomes uint.MaxValue through ConvertIP, and a port above 65535
                // wraps in the ushort cast, e.g. 65536 becomes 0.
                ret = C2000API.CreateSocket(6, ConvertIP(ip), (ushort)port, 1000);
            }
            if (!ret)
            {
                CloseRemoteSetting();
            }
            return ret;
        }
        /// <summary>
        /// 此功能请只用来关闭远程参数设置 设备使用
        /// 关闭远程参数设置Socket
        /// </summary>
        /// <returns></returns>
        public bool CloseRemoteSetting()
        {
            // Uses the same native CreateSocket entry as OpenRemoteSetting, with fixed arguments
            // and a 100 timeout, and returns the native result.
            bool ret = false;
            lock (C2000API.s_C2000APILock)
            {
                ret = C2000API.CreateSocket(17, uint.MaxValue, (ushort)21678, 100);
            }
            return ret;
        }

        /// <summary>
        /// 设置串口编号
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="comParams"></param>
        /// <returns></returns>
        public bool SetComCodes(string mac, ComParameters[] comParams)
        {
            // Packs each port into a 24-byte record and writes all records at once with
            // SetC2000Ident. Bytes 0–3 hold AutoUploadComCode as 0 or 1, reversed from
            // BitConverter order, so the most significant byte comes first on a little-endian
            // machine. Bytes 4–23 hold ComCode in GBK, cut at 20 bytes and zero-padded. E.g. three
            // ports make a 72-byte buffer, and port 2's code starts at offset 52.
            bool bRet = false;
            try
            {
                if (comParams != null && comParams.Length > 0)
                {
                    // Stays true only while every ComCode is blank, and in that case a failed
                    // write still counts as success.
                    bool bNewVersionDevice = true;
                    byte[] bSetings = new byte[comParams.Length * 24];
                    for (int i = 0; i < comParams.Length; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(comParams[i].ComCode))
                        {
                            bNewVersionDevice = false;
                        }
                        //设置自动上传编号
                        byte[] cache1 = Encoding.GetEncoding("GBK").GetBytes(comParams[i].ComCode);
                        int encodingLen = 20;
                        if (cache1.Length < encodingLen)
                        {
                            encodingLen = cache1.Length;
                        }
                        byte[] cache2 = BitConverter.GetBytes(Convert.ToInt32(comParams[i].AutoUploadComCode));
                        Array.Reverse(cache2);
                        Array.Copy(cache2, 0, bSetings, i * 24, cache2.Length);
                        Array.Copy(cache1, 0, bSetings, i * 24 + 4, encodingLen);
                    }
                    // The packed records are copied to unmanaged memory for the native call and
                    // freed right after it returns.
                    IntPtr ipSet = Marshal.AllocHGlobal(bSetings.Length);
                    Marshal.Copy(bSetings, 0, ipSet, bSetings.Length);
                    bRet = C2000API.SetC2000Ident(mac, ipSet, comParams.Length, 1000);
                    Marshal.FreeHGlobal(ipSet);
                    if (!bRet)
                    {
                        if (bNewVersionDevice)
                        {
                            bRet = true;//串口编号为空信息；新设备；不用写入串口编号环节
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("设置串口编号出错，原因：" + ex.Message);
            }
            return bRet;
        }
        /// <summary>
        /// 读取串口编号
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="comParams"></param>
        public bool LoadComCodes(string mac, ComParameters[] comParams)
        {
            // Reads the same 24-byte-per-port layout SetComCodes writes and fills
            // AutoUploadComCode and ComCode in the caller's array in place. If the read fails, the
            // array is left unchanged and false is returned.
            bool bRet = false;
            try
            {
                if (comParams != null && comParams.Length > 0)
                {
                    int nAllSize = comParams.Length * 24;
                    IntPtr ptr = Marshal.AllocHGlobal(nAllSize);
                    bRet = C2000API.GetC2000Ident(mac, ptr, comParams.Length, 1000);
                    if (bRet)
                    {
                        byte[] bCache = new byte[comParams.Length * 24];
                        Marshal.Copy(ptr, bCache, 0, bCache.Length);

                        for (int i = 0; i < comParams.Length; i++)
                        {
                            byte[] cache1 = new byte[4];
                            byte[] cache2 = new byte[20];
                            if (bCache.Length >= i * 24 + 24)
                            {
                                Array.Copy(bCache, i * 24, cache1, 0, cache1.Length);
                                Array.Copy(bCache, i * 24 + 4, cache2, 0, cache2.Length);
                            }
                            // The flag bytes are reversed back, so a stored 00 00 00 01 reads as
                            // 1, and any nonzero value becomes true.
                            Array.Reverse(cache1);
                            comParams[i].AutoUploadComCode = Convert.ToBoolean(BitConverter.ToInt32(cache1, 0));
                            // Whitespace is trimmed first and then NUL padding, so A1 followed by
                            // 18 zero bytes becomes A1.
                            comParams[i].ComCode = Encoding.GetEncoding("GBK").GetString(cache2).Trim().Trim('\0');
                        }
                    }
                    Marshal.FreeHGlobal(ptr);
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("加载串口编号出错，原因：" + ex.Message);
            }
            return bRet;
        }
        /// <summary>
        /// 比较版本，版本为1.0.0.4格式
        /// </summary>
        /// <param name="configVersion"></param>
        /// <param name="currentVersion"></param>
        public bool VersionCompare(string configVersion, string currentVersion)
        {
            if (configVersion == currentVersion)//完全相同版本
                return true;

            if (string.IsNullOrWhiteSpace(configVersion))//为空
                return true;

            try
            {
                string[] config_versionArray = configVersion.Trim().Split('.');
                // A null currentVersion makes Trim throw, and the catch turns that into false.
                string[] current_versionArray = currentVersion.Trim().Split('.');

                byte[] config_version = new byte[4];
                byte[] current_version = new byte[4];

                for (int i = 0; i < 4; i++)
                {
                    if (config_versionArray.Length > i)
                    {
                        byte configPart;
                        // Parts that are not decimal bytes are read as hex, e.g. 1A becomes 26. A
                        // part like 300 fails both ways, since 0x300 does not fit a byte, and the
                        // method returns false.
                        if (byte.TryParse(config_versionArray[i], out configPart))
                            config_version[i] = configPart;
                        else
                            config_version[i] = Convert.ToByte(config_versionArray[i], 16);
                    }
                    if (current_versionArray.Length > i)
                    {
                        byte currentPart;
                        if (byte.TryParse(current_versionArray[i], out currentPart))
                            current_version[i] = currentPart;
                        else
                            current_version[i] = Convert.ToByte(current_versionArray[i], 16);
                    }
                }

                // Walks from the most significant part, and the first difference decides. Reaching
                // the last part with all parts equal counts as a match.
                for (int i = 0; i < 4; i++)
                {
                    if (config_version[i] < current_version[i])
                        return true;

                    if (i >= 3 && config_version[i] == current_version[i])
                        return true;

                    if (config_version[i] > current_version[i])
                        return false;
                }

                // Not reached, since the step for the fourth part always returns.
                return false;
            }
            catch { return false; }
        }
        #endregion
    }
}
