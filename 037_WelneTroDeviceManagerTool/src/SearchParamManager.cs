using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 串口搜索参数。Baudrate、Parity 为 SerialPortCommonManager 中的代码（波特率代码 -1 表示全部，3 为9600），
    /// SearchProtocolTypeList 为要搜索的协议：0=IO 1=LoRa 2=DTU，为空表示全部
    /// </summary>
    public class SerialPortSearchParam
    {
        public int Com { get; set; } = 1;
        public int Baudrate { get; set; } = 3;
        public int Parity { get; set; } = 0;
        public int DataBit { get; set; } = 8;
        public int StopBit { get; set; } = 1;
        public int StartAddress { get; set; } = 1;
        public int EndAddress { get; set; } = 10;
        /// <summary>
        /// 每个地址的应答超时，毫秒
        /// </summary>
        public int TimeOut { get; set; } = 1000;
        public List<int> SearchProtocolTypeList { get; set; } = new List<int>();
        /// <summary>
        /// 搜到一个设备即停止
        /// </summary>
        public bool StopSearchingWhenSearchOne { get; set; }
    }

    /// <summary>
    /// 搜索参数的读取与保存（Config/SerialPortSearchParam.xml）
    /// </summary>
    public class SearchParamManager
    {
        private static SearchParamManager s_Single;

        public static SearchParamManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new SearchParamManager();
                }
                return s_Single;
            }
        }

        private SearchParamManager()
        {
        }

        private static string ConfigFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "SerialPortSearchParam.xml"); }
        }

        /// <summary>
        /// 读取串口搜索参数；文件不存在或某项缺失/无效时该项取默认值
        /// </summary>
        public SerialPortSearchParam GetSerialPortSearchParam()
        {
            SerialPortSearchParam param = new SerialPortSearchParam();
            try
            {
                if (File.Exists(ConfigFile))
                {
                    XElement root = XElement.Load(ConfigFile);
                    param.Com = ReadInt(root, "Com", param.Com);
                    param.Baudrate = ReadInt(root, "Baudrate", param.Baudrate);
                    param.Parity = ReadInt(root, "Parity", param.Parity);
                    param.DataBit = ReadInt(root, "DataBit", param.DataBit);
                    param.StopBit = ReadInt(root, "StopBit", param.StopBit);
                    param.StartAddress = ReadInt(root, "StartAddress", param.StartAddress);
                    param.EndAddress = ReadInt(root, "EndAddress", param.EndAddress);
                    param.TimeOut = ReadInt(root, "TimeOut", param.TimeOut);
                    bool stop;
                    XElement stopEle = root.Element("StopSearchingWhenSearchOne");
                    if (stopEle != null && bool.TryParse(stopEle.Value.Trim(), out stop))
                    {
                        param.StopSearchingWhenSearchOne = stop;
                    }
                    XElement types = root.Element("SearchProtocolTypeList");
                    if (types != null)
                    {
                        foreach (var ele in types.Elements("Type"))
                        {
                            int type;
                            if (int.TryParse(ele.Value.Trim(), out type) && !param.SearchProtocolTypeList.Contains(type))
                            {
                                param.SearchProtocolTypeList.Add(type);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("读取串口搜索参数出错：" + ex.ToString(), true);
            }
            return param;
        }

        /// <summary>
        /// 保存串口搜索参数
        /// </summary>
        public void SaveSerialPortSearchParam(SerialPortSearchParam param)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            XElement root = new XElement("SerialPortSearchParam",
                new XElement("Com", param.Com),
                new XElement("Baudrate", param.Baudrate),
                new XElement("Parity", param.Parity),
                new XElement("DataBit", param.DataBit),
                new XElement("StopBit", param.StopBit),
                new XElement("StartAddress", param.StartAddress),
                new XElement("EndAddress", param.EndAddress),
                new XElement("TimeOut", param.TimeOut),
                new XElement("StopSearchingWhenSearchOne", param.StopSearchingWhenSearchOne),
                new XElement("SearchProtocolTypeList",
                    (param.SearchProtocolTypeList ?? new List<int>()).Select(t => new XElement("Type", t))));
            root.Save(ConfigFile);
        }

        private static int ReadInt(XElement root, string name, int defaultValue)
        {
            int value;
            XElement ele = root.Element(name);
            if (ele != null && int.TryParse(ele.Value.Trim(), out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
