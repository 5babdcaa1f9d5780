using System;
using System.Collections.Generic;
using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B2UJE0401CB1嵌入式服务器处理对象
    /// </summary>
    public class B2UJE0401CB1Handler : MultipleSerialConnectHandler
    {
        /// <summary>
        /// 初始化B2UJE0401CB1Handler类型的新实例。
        /// </summary>
        public B2UJE0401CB1Handler()
        {
            // Fixes the model id and the setting and status data lengths this handler works with.
            this.ModelId = (uint)ModelTypeEnum.B2UJE0401CB1;
            this.SettingDataLength = 812;
            this.StatusDataLength = 528;
        }

        /// <summary>
        /// 读取DTU参数
        /// </summary>
        /// <param name="obj">DTU对象实例</param>
        /// <returns>读取是否成功</returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            // A null object fails without contacting the device.
            if (obj == null)
            {
                return false;
            }

            // Version gate: a true comparison returns the result of the newer parameter read
            // directly.
            if (DeviceSettingManager.Singleton.VersionCompare("4.1.0.0", obj.Version))
            {
                return GetDeviceParam(obj);
            }
            else
            {
                // Socket slots are sized to ComList before the legacy read, so ComList must
                // already be set.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                #region 之前版本逻辑
                // Legacy read by MAC with the argument 2000; a null buffer counts as a failed
                // read.
                byte[] buf = GetC2000SettingV2(obj.MAC, 2000);
                if (buf == null)
                {
                    return false;
                }

                // Fills obj from the buffer in the 1004 layout that SetParam's legacy path writes
                // back.
                this.SettingFromBytes1004(buf, obj);
                // Option lists are attached only when this comparison returns true; otherwise obj
                // keeps any lists it had.
                if (DeviceSettingManager.Singleton.VersionCompare("5.0", obj.Version))
                {
                    obj.BaudrateList = GetBaudrateList();
                    obj.ParityList = GetParityList();
                    obj.StopBitList = GetStopbitList();
                    obj.DataBitList = GetDatabitList();
                }
                #endregion
            }

            return true;
        }

        /// <summary>
        /// 写入DTU参数
        /// </summary>
        /// <param name="obj">DTU对象实例</param>
        /// <returns>写入是否成功</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Uses the same gate as GetParam, so reads and writes stay in one format for a given
            // version.
            if (DeviceSettingManager.Singleton.VersionCompare("4.1.0.0", obj.Version))
            {
                return SetDeviceParam(obj);
            }
            else
            {
                byte[] buf = this.SettingToBytes1004(obj);
                // Writes the legacy buffer back by MAC, passing the extra arguments on to the base
                // write.
                return SetC2000SettingV2(obj.MAC, buf, 2000, -1, true, 4);
            }

        }

        /// <summary>
        /// 读取DTU状态
        /// </summary>
        /// <param name="obj">DTU对象实例</param>
        /// <returns>读取是否成功</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (DeviceSettingManager.Singleton.VersionCompare("4.1.0.0", obj.Version))
            {
                return GetDeviceStatusParam(obj);
            }
            else
            {
                // Legacy status path: SocketList is reset to one empty slot per serial port before
                // the base status read.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                return base.GetStatusParam(obj);
            }
        }

        /// <summary>
        /// 获取波特率列表
        /// </summary>
        /// <returns>波特率列表</returns>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // Each key is the baud rate itself, and the text is the same number.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(2400,"2400"),
                new KeyValuePair<int,string>(4800,"4800"),
                new KeyValuePair<int,string>(9600,"9600"),
                new KeyValuePair<int,string>(19200,"19200"),
                new KeyValuePair<int,string>(28800, "28800"),
                new KeyValuePair<int,string>(38400,"38400"),
                new KeyValuePair<int,string>(57600, "57600"),
                new KeyValuePair<int,string>(115200, "115200"),
            };
        }

        /// <summary>
        /// 获取校验方式列表
        /// </summary>
        /// <returns>校验方式列表</returns>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            // Parity codes are 0 for none, 1 for odd and 2 for even, with localized text.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int,string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int,string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
            };
        }

        /// <summary>
        /// 获取停止位列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            // Keys are codes, not bit counts: 2 stands for 1.5 stop bits and 3 for 2.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(1,"1"),
                new KeyValuePair<int,string>(2,"1.5"),
                new KeyValuePair<int,string>(3,"2"),
            };
        }

        /// <summary>
        /// 获取数据位列表，只有固定的8位
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // A single choice of 8 data bits.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(8,"8"),
            };
        }
    }
}
