/*
 * Reads a device's live status by MAC and builds a BaseDeviceObject from it, with every C2000API
 * call serialized under the shared s_C2000APILock. GetDeviceStatusInfo first gets the device info
 * and model config, then the model info, whose network, COM and socket counts are overridden from
 * the config. It then picks how to read the status: a model-specific BaseSettingHandler, the
 * native GetC2000Status query, or, for model ids 5104 to 5119, a generic handler read through
 * GetStatusParamV3. GetStatusByCustom and GetStatusByCustomV3 fill the same identity fields and
 * list sizes and differ only in which handler method fills the lists. A single instance is reached
 * through Singleton, held by the nested class.
 */
using System;
using System.Text;
using LanraBex.Entity;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows.Common
{
    public class DeviceStatusManager
    {

        /// <summary>
        /// Gives the one shared instance, created the first time this property is read.
        /// </summary>
        public static DeviceStatusManager Singleton
        {
            get
            {
                return Nested.Singleton;
            }
        }
        private DeviceStatusManager()
        {
        }

       
		  


		/// <summary>
		/// 获取设备状态信息
		/// </summary>
		public BaseDeviceObject GetDeviceStatusInfo(string mac)
		{
			BaseDeviceObject baseDeviceObj = null;
			DEVICEINFO info = new DEVICEINFO();
			int res = 0;
			lock (C2000API.s_C2000APILock)
			{
				// A non-zero result means the info was read; with 0 the method skips everything
				// and returns null at the end.
				res = C2000API.GetDeviceInfo(mac, ref info, 200);
			}
			if (res != 0)
			{
				DeviceModelConfigInfo modelConfigInfo = DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);
				if (modelConfigInfo == null)
				{
					// A model with no config entry gives no status object.
					return null;
				}
				C2000MODEL[] models = new C2000MODEL[1];

				res = 0;
				lock (C2000API.s_C2000APILock)
				{
					res = C2000API.GetC2000ModelInfo(info.dwModel, models);
				}
				// When the model query returns 0, the counts come from the config and res is
				// forced to 1, so the status path below runs whatever the query returns; for
				// example ComCount 2 and ConnCount 4 give 1 network, 2 COM and 8 socket slots.
				if (res == 0)
				{
					models[0].dwNetCount = 1;
					models[0].dwComCount = (uint)modelConfigInfo.ComCount;
					models[0].dwSocketCount = (uint)modelConfigInfo.ComCount * (uint)modelConfigInfo.ConnCount;
					res = 1;
				}
				//模块
				if (res != 0)
				{
					bool isGetParamByCustom = false;

					// Model 5131 always tries the custom handler first; other models do so only
					// when SettingType is at least 1000 and VersionCompare returns true for the
					// configured custom version against the device's version.
					if (info.dwModel == 5131 || (modelConfigInfo.SettingType>=1000 && DeviceSettingManager.Singleton.VersionCompare ( modelConfigInfo.CustomSettingVersion,  DeviceConvertor.GetVersion(info.dwVersion,info.dwModel))))
					{
						BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler((int)info.dwModel);
						if (handler != null)
						{
							isGetParamByCustom = true;
							baseDeviceObj = GetStatusByCustom(info, modelConfigInfo,handler);
						}
					}

					// Still null when no handler was found or its GetStatusParam returned false,
					// so the native query is tried next.
					if (baseDeviceObj == null)
					{
						C2000NETSTATUS[] netwroks = new C2000NETSTATUS[models[0].dwNetCount];
						C2000SOCKETSTATUS[] sockets = new C2000SOCKETSTATUS[models[0].dwSocketCount];
						C2000COMSTATUS[] coms = new C2000COMSTATUS[models[0].dwComCount];

						int netLenth = netwroks.Length;
						int socketLenth = sockets.Length;
						int comLenth = coms.Length;
						res = 0;
						lock (C2000API.s_C2000APILock)
						{
							// The array lengths go in by reference so the API can report how many
							// entries it filled.
							res = C2000API.GetC2000Status(mac, netwroks, ref netLenth, sockets, ref socketLenth, coms, ref comLenth, 500);
						}
						if (res != 0)
						{
							baseDeviceObj = DeviceConvertor.StatusInfoToDeviceObject(info, netwroks, sockets, coms);
						}
						else if (!isGetParamByCustom)
						{
							// Reached only when the native query returned 0 and no handler was
							// tried above, so a handler never runs twice in one call.
							BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler((int)info.dwModel);
							if (handler != null)
							{
								baseDeviceObj = GetStatusByCustom(info, modelConfigInfo,handler);
							}
							else if (modelConfigInfo.ModelId >= 5104 && modelConfigInfo.ModelId <= 5119)
							{
								//通用的方式采集
								handler = new BaseSettingHandler();
								// The generic handler reads status records 144 long through the V3
								// method.
								handler.StatusDataLength = 144;
								baseDeviceObj = GetStatusByCustomV3(info, modelConfigInfo, handler);
							}
						}
					}
				}
				// May still be null when every path failed.
				return baseDeviceObj;
			}
			return null;
		}

		/// <summary>
		/// 通用的方式获取状态
		/// </summary>
		private BaseDeviceObject GetStatusByCustom(DEVICEINFO info, DeviceModelConfigInfo modelConfigInfo,BaseSettingHandler handler)
		{
			// Copies identity fields from the device info and lets the handler fill the lists; a
			// false result from GetStatusParam discards the whole object.
			BaseDeviceObject baseDevice = new BaseDeviceObject();
			baseDevice.Key = info.strMAC;
			baseDevice.Name = info.strName;
			baseDevice.ObjectClassID = ClassID.DEVICE;
			baseDevice.MAC = info.strMAC;
			baseDevice.IP = info.strIP;
			baseDevice.SettingType = modelConfigInfo.SettingType;
			DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);
			// Falls back to the native model string, read into a 256-character buffer, when the
			// config has no model name.
			if (modelConfig != null && !string.IsNullOrEmpty(modelConfig.DeviceModelName))
			{
				baseDevice.Model = modelConfig.DeviceModelName;
			}
			else
			{
				StringBuilder sb = new StringBuilder(256);
				lock (C2000API.s_C2000APILock)
				{
					C2000API.GetModelString(info.dwModel, sb, 256);
				}
				baseDevice.Model = sb.ToString();
			}

			baseDevice.ModelId = info.dwModel;
			baseDevice.Version = DeviceConvertor.GetVersion(info.dwVersion,info.dwModel);


			baseDevice.NetWorkList = new NetWorkParameters[1];
			// List sizes follow the same config counts used for the native query, one socket slot
			// per connection per COM port.
			baseDevice.SocketList = new SocketParameters[modelConfigInfo.ComCount * modelConfigInfo.ConnCount];
			baseDevice.ComList = new ComParameters[modelConfigInfo.ComCount];
			if (!handler.GetStatusParam(baseDevice))
			{

				return null;
			}
			return baseDevice;
		}


		/// <summary>
		/// 通用的方式获取状态
		/// </summary>
		private BaseDeviceObject GetStatusByCustomV3(DEVICEINFO info, DeviceModelConfigInfo modelConfigInfo, BaseSettingHandler handler)
		{
			// Same as GetStatusByCustom, except the lists are filled by GetStatusParamV3.
			BaseDeviceObject baseDevice = new BaseDeviceObject();
			baseDevice.Key = info.strMAC;
			baseDevice.Name = info.strName;
			baseDevice.ObjectClassID = ClassID.DEVICE;
			baseDevice.MAC = info.strMAC;
			baseDevice.IP = info.strIP;
			baseDevice.SettingType = modelConfigInfo.SettingType;
			DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);
			if (modelConfig != null && !string.IsNullOrEmpty(modelConfig.DeviceModelName))
			{
				baseDevice.Model = modelConfig.DeviceModelName;
			}
			else
			{
				StringBuilder sb = new StringBuilder(256);
				lock (C2000API.s_C2000APILock)
				{
					C2000API.GetModelString(info.dwModel, sb, 256);
				}
				baseDevice.Model = sb.ToString();
			}
			baseDevice.ModelId = info.dwModel;

			baseDevice.Version = DeviceConvertor.GetVersion(info.dwVersion,info.dwModel);


			baseDevice.NetWorkList = new NetWorkParameters[1];
			baseDevice.SocketList = new SocketParameters[modelConfigInfo.ComCount * modelConfigInfo.ConnCount];
			baseDevice.ComList = new ComParameters[modelConfigInfo.ComCount];

			if (!handler.GetStatusParamV3(baseDevice))
			{
				return null;
			}

			return baseDevice;
		}

	

        private class Nested
        {
                // Explicit static constructor to tell C# compiler
                // not to mark type as beforefieldinit
                static Nested()
                {
                }

                /// <summary>
                /// The private constructor means this field holds the only instance.
                /// </summary>
                public static readonly DeviceStatusManager Singleton = new DeviceStatusManager();
        }
    }
}
