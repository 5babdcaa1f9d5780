/*
 * Maps integer object type IDs to concrete types that implement IMsgSerializableEx, and builds
 * instances from those IDs. Registration fills one shared dictionary in three ways: directly, by
 * scanning an assembly, or by reading an XML config that lists dll files to scan. CreateInstance
 * then looks the ID up and calls the type's parameterless constructor. Types must be registered
 * before they can be created. Failures are written through TestHelper.OutputMsg and are not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace WelneTro.DataSerialization
{
    public class InstanceCreator
    {
        /// <summary>
        /// Returns null in four cases: the ID is unregistered, the type has no parameterless
        /// constructor, the object is not a TObject, or the constructor throws. Only the last two
        /// of these cases log a message.
        /// </summary>
        public TObject CreateInstance<TObject>(int objectTypeID)
            where TObject : class,IMsgSerializableEx
        {
            TObject instance = null;
            int id = objectTypeID;
            try
            {
                Type type = null;
                if (m_tObjectTypeDic.TryGetValue(id, out type))
                {
                    ConstructorInfo ctor = type.GetConstructor(new Type[0]);
                    if (ctor != null)
                    {
                        // The `as` cast gives null, not an exception, when the registered type
                        // does not derive from TObject.
                        instance = ctor.Invoke(null) as TObject;
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("尝试创建类型为({0})的对象失败, 原因: 未定义无参的构造函数", id), true);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(string.Format("尝试创建类型为({0})的对象失败, 原因: {1}", id, ex.Message), true);
            }

            return instance;
        }
        /// <summary>
        /// Builds one temporary instance of each matching type only to read its ObjectTypeID, so
        /// constructor side effects run at registration time.
        /// </summary>
        public void RegisterObjectType<TBaseObject>(Assembly assembly)
            where TBaseObject : class,IMsgSerializableEx
        {
            Type tBaseType = typeof(TBaseObject);
            try
            {
                Type[] tTypes = assembly.GetTypes();
                Type[] ctorParamTypes = new Type[0];
                foreach (var tType in tTypes)
                {
                    // Abstract types are skipped, and reflection treats interfaces as abstract
                    // too. TBaseObject itself is included when it is concrete.
                    if (tBaseType.IsAssignableFrom(tType) && !tType.IsAbstract)
                    {
                        ConstructorInfo ctor = tType.GetConstructor(ctorParamTypes);
                        if (ctor != null)
                        {
                            IMsgSerializableEx instance = ctor.Invoke(null) as IMsgSerializableEx;
                            if (instance != null)
                            {
                                // Any failure in GetTypes or in a constructor ends the whole scan.
                                // Types already added stay registered.
                                this.RegisterObjectType(instance.ObjectTypeID, instance.GetType());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(string.Format("注册类集合({0})失败, 原因: {1}", tBaseType, ex.Message), true);
            }
        }
        public void RegisterObjectType<TBaseObject>(string objectTypeConfigFileName)
            where TBaseObject : class,IMsgSerializableEx,new()
        {
            if (File.Exists(objectTypeConfigFileName))
            {
                XmlConfigHelper xmlConfig = new XmlConfigHelper(objectTypeConfigFileName, "Config");
                XElement xConfigRoot = xmlConfig.Root;
                if (xConfigRoot != null)
                {
                    // Only dll elements with a non-empty FileName attribute are used.
                    var xDllElements = from xDll in xConfigRoot.Elements("dll")
                                       where ((xDll.Attribute("FileName") != null) && !string.IsNullOrEmpty(xDll.Attribute("FileName").Value))
                                       select xDll;
                    Assembly assembly = Assembly.GetEntryAssembly();
                    // Dlls are looked up next to the entry assembly unless a FilePath attribute
                    // gives another directory.
                    string rootFilePath = Path.GetDirectoryName(assembly.Location);
                    foreach (var xDll in xDllElements)
                    {
                        string filePath = rootFilePath;
                        string fileName = xDll.Attribute("FileName").Value;
                        if ((xDll.Attribute("FilePath") != null) && !string.IsNullOrEmpty(xDll.Attribute("FilePath").Value))
                        {
                            filePath = xDll.Attribute("FilePath").Value;
                        }
                        // If FileName is an absolute path, Path.Combine returns it unchanged, so
                        // FilePath has no effect.
                        filePath = Path.Combine(filePath, fileName);
                        if (File.Exists(filePath))
                        {
                            // Each dll has its own try, so a dll that fails to load does not stop
                            // the dlls after it.
                            try
                            {
                                Assembly tAssembly = Assembly.LoadFile(filePath);
                                this.RegisterObjectType<TBaseObject>(tAssembly);
                            }
                            catch (Exception ex)
                            {
                                TestHelper.OutputMsg(string.Format("加载dll文件({0})失败, 原因: {1}", filePath, ex.Message), true);
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg(string.Format("注册实例失败, 原因: dll文件({0})不存在", filePath), true);
                        }
                    }
                }
            }
            else
            {
                TestHelper.OutputMsg(string.Format("注册实例失败, 原因: 实例配置文件({0})不存在", objectTypeConfigFileName), true);
            }
        }
        public void RegisterObjectType(int objectTypeID, Type objectType)
        {
            // Duplicate IDs are ignored and the first registration wins. For example, if two types
            // both report ID 5, the one met first keeps the slot.
            if (!m_tObjectTypeDic.ContainsKey(objectTypeID))
            {
                m_tObjectTypeDic.Add(objectTypeID, objectType);
            }
        }
        public void ClearObjectType()
        {
            m_tObjectTypeDic.Clear();
        }

        /// <summary>
        /// Holds ID-to-type entries that all registration methods write and CreateInstance reads.
        /// </summary>
        private Dictionary<int, Type> m_tObjectTypeDic = new Dictionary<int, Type>();
    }
}
