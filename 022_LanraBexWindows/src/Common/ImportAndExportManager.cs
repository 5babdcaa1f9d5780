using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LanraBex.Entity;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 串口服务器参数配置文件(XML)的导入导出。
    /// 参数对象的每个可读写的简单属性(数值、布尔、字符串、枚举)按属性名保存为XML特性：
    ///   单台设备：&lt;ComSettingConfig&gt;&lt;NetWork Index=".." .../&gt;&lt;Socket Index=".." .../&gt;&lt;Com Index=".." .../&gt;&lt;/ComSettingConfig&gt;
    ///   批量设置：&lt;BatchComSettingConfig IsLocalPortIncrease=".." IsPeerPortIncrease=".."&gt;&lt;NetWork .../&gt;&lt;Socket .../&gt;&lt;Com .../&gt;&lt;/BatchComSettingConfig&gt;
    /// </summary>
    public class ImportAndExportManager
    {
        private const string COM_SETTING_ROOT = "ComSettingConfig";
        private const string BATCH_COM_SETTING_ROOT = "BatchComSettingConfig";
        private const string NETWORK_NODE = "NetWork";
        private const string SOCKET_NODE = "Socket";
        private const string COM_NODE = "Com";
        private const string INDEX_ATTRIBUTE = "Index";

        public static ImportAndExportManager Singleton
        {
            get { return Nested.Singleton; }
        }

        private ImportAndExportManager()
        {
        }

        #region 单台设备
        /// <summary>
        /// 导入设备参数：文件中每个网口、Socket、串口的参数按Index写入device已有的对应参数对象，device没有的Index忽略
        /// </summary>
        public bool ImportComSettingConfig(string fileName, BaseDeviceObject device, out string message)
        {
            message = "";
            try
            {
                XElement root = LoadConfig(fileName, COM_SETTING_ROOT);
                ImportList(root, NETWORK_NODE, device.NetWorkList);
                ImportList(root, SOCKET_NODE, device.SocketList);
                ImportList(root, COM_NODE, device.ComList);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 导出设备参数
        /// </summary>
        public bool ExportComSettingConfig(string fileName, BaseDeviceObject device, out string message)
        {
            message = "";
            try
            {
                XElement root = new XElement(COM_SETTING_ROOT);
                root.SetAttributeValue("Model", device.ModelId);
                ExportList(root, NETWORK_NODE, device.NetWorkList);
                ExportList(root, SOCKET_NODE, device.SocketList);
                ExportList(root, COM_NODE, device.ComList);
                root.Save(fileName);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
        #endregion

        #region 批量设置
        /// <summary>
        /// 导入批量设置参数：一组网口、Socket、串口参数，以及本地端口、对端端口是否逐个递增
        /// </summary>
        public bool ImportBatchComSettingCinfig(string fileName, NetWorkParameters netWork, SocketParameters socket, ComParameters com, out bool isLocalPortIncrease, out bool isPeerPortIncrease, out string message)
        {
            isLocalPortIncrease = true;
            isPeerPortIncrease = true;
            message = "";
            try
            {
                XElement root = LoadConfig(fileName, BATCH_COM_SETTING_ROOT);
                if (root.Attribute("IsLocalPortIncrease") != null)
                {
                    isLocalPortIncrease = Convert.ToBoolean(root.Attribute("IsLocalPortIncrease").Value);
                }
                if (root.Attribute("IsPeerPortIncrease") != null)
                {
                    isPeerPortIncrease = Convert.ToBoolean(root.Attribute("IsPeerPortIncrease").Value);
                }
                ImportObject(root.Element(NETWORK_NODE), netWork);
                ImportObject(root.Element(SOCKET_NODE), socket);
                ImportObject(root.Element(COM_NODE), com);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 导出批量设置参数
        /// </summary>
        public bool ExportBatchComSettingCinfig(string fileName, NetWorkParameters netWork, SocketParameters socket, ComParameters com, bool isLocalPortIncrease, bool isPeerPortIncrease, out string message)
        {
            message = "";
            try
            {
                XElement root = new XElement(BATCH_COM_SETTING_ROOT);
                root.SetAttributeValue("IsLocalPortIncrease", isLocalPortIncrease);
                root.SetAttributeValue("IsPeerPortIncrease", isPeerPortIncrease);
                root.Add(ExportObject(NETWORK_NODE, netWork));
                root.Add(ExportObject(SOCKET_NODE, socket));
                root.Add(ExportObject(COM_NODE, com));
                root.Save(fileName);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 读取配置文件，根节点名称不对时视为格式错误
        /// </summary>
        private XElement LoadConfig(string fileName, string rootName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }
            XElement root = XElement.Load(fileName);
            if (root.Name.LocalName != rootName)
            {
                throw new FormatException(rootName);
            }
            return root;
        }

        private void ImportList<T>(XElement root, string nodeName, T[] list) where T : class
        {
            if (list == null)
            {
                return;
            }
            foreach (XElement node in root.Elements(nodeName))
            {
                int index = Convert.ToInt32(node.Attribute(INDEX_ATTRIBUTE).Value);
                if (index >= 0 && index < list.Length && list[index] != null)
                {
                    ImportObject(node, list[index]);
                }
            }
        }

        private void ExportList<T>(XElement root, string nodeName, T[] list) where T : class
        {
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] != null)
                {
                    XElement node = ExportObject(nodeName, list[i]);
                    node.SetAttributeValue(INDEX_ATTRIBUTE, i);
                    root.Add(node);
                }
            }
        }

        /// <summary>
        /// 把节点上与属性同名的特性写入对象
        /// </summary>
        private void ImportObject(XElement node, object obj)
        {
            if (node == null || obj == null)
            {
                return;
            }
            foreach (PropertyInfo property in GetSettingProperties(obj.GetType()))
            {
                XAttribute attribute = node.Attribute(property.Name);
                if (attribute != null)
                {
                    property.SetValue(obj, ParseValue(attribute.Value, property.PropertyType), null);
                }
            }
        }

        private XElement ExportObject(string nodeName, object obj)
        {
            XElement node = new XElement(nodeName);
            if (obj != null)
            {
                foreach (PropertyInfo property in GetSettingProperties(obj.GetType()))
                {
                    object value = property.GetValue(obj, null);
                    if (value != null)
                    {
                        node.SetAttributeValue(property.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// 可读写、非索引器、类型为数值、布尔、字符串或枚举的公共属性
        /// </summary>
        private IEnumerable<PropertyInfo> GetSettingProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property =>
                property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                && property.GetGetMethod() != null && property.GetSetMethod() != null
                && (property.PropertyType.IsPrimitive || property.PropertyType.IsEnum || property.PropertyType == typeof(string) || property.PropertyType == typeof(decimal)));
        }

        private object ParseValue(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        #endregion

        private class Nested
        {
            public static readonly ImportAndExportManager Singleton = new ImportAndExportManager();
        }
    }
}
