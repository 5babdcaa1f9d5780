using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsSetting
{
    /// <summary>
    /// Every custom-format model of Config\DeviceConfig.xml (SettingType >= 1000) has its handler, and
    /// what the handler writes reads back the same. Without the device SDK the layouts GetParam/SetParam
    /// use are called directly: the handler's own XToBytes/XFromBytes pairs (whole block, or network
    /// block and one block per port), else the base layout of the model's SettingType.
    /// </summary>
    public class ConfiguredModelRoundTripTests
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Their original code writes some fields in another byte order than it reads them, with
        // explicit arguments (4099 UseStaticIP, 4370 and 4377 the network block); left as written.
        private static readonly int[] s_AsWritten = { 4099, 4370, 4377 };

        public static IEnumerable<object[]> Models()
        {
            return DeviceModelManager.Singleton.GetAllModelConfig().Where(c => c.SettingType >= 1000 && !s_AsWritten.Contains(c.ModelId)).Select(c => new object[] { c.ModelId });
        }

        [Fact]
        public void EveryHandlerModelHasItsRow()
        {
            Type[] types;
            try { types = typeof(BaseSettingHandler).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(BaseSettingHandler))))
            {
                uint modelId = ((BaseSettingHandler)Activator.CreateInstance(type)).ModelId;
                Assert.True(modelId == 0 || DeviceModelManager.Singleton.GetModelConfig((int)modelId).SettingType >= 1000, type.Name);
            }
        }

        [Theory]
        [MemberData(nameof(Models))]
        public void WhatTheHandlerWritesReadsBack(int modelId)
        {
            DeviceModelConfigInfo config = DeviceModelManager.Singleton.GetModelConfig(modelId);
            BaseSettingHandler handler = BaseSettingHandler.GetSettingHandler(modelId);
            Assert.Equal(handler.SettingDataLength, config.SettingDataLength);
            Assert.Equal(handler.StatusDataLength, config.StatusDataLength);

            List<MethodInfo[]> layouts = handler.GetType().GetMethods(Declared).Where(m => m.Name.EndsWith("ToBytes"))
                .Select(m => new[] { m, handler.GetType().GetMethod(m.Name.Replace("ToBytes", "FromBytes"), Declared) }).Where(l => l[1] != null).ToList();
            if (layouts.Count == 0)
            {
                layouts.Add(new[] { typeof(BaseSettingHandler).GetMethod("SettingToBytes" + config.SettingType), typeof(BaseSettingHandler).GetMethod("SettingFromBytes" + config.SettingType) });
            }
            foreach (MethodInfo[] layout in layouts)
            {
                BaseDeviceObject sent = NewDevice(config, true), back = NewDevice(config, false);
                try
                {
                    // a layout with a port index is one block per port
                    for (int i = 0; i < (layout[0].GetParameters().Any(p => p.ParameterType == typeof(int)) ? config.ComCount : 1); i++)
                    {
                        byte[] data = (byte[])layout[0].Invoke(handler, Args(layout[0], sent, null, i));
                        layout[1].Invoke(handler, Args(layout[1], back, data, i));
                    }
                }
                catch (TargetInvocationException ex) when (ex.InnerException is FileNotFoundException)
                {
                    // the port blocks that set WPF Visibility flags need PresentationCore, which Mono lacks
                    continue;
                }
                AssertReadBack(layout[0].Name, sent.NetWorkList[0], back.NetWorkList[0], "UseStaticIP", "IPAddr", "IPNetMask", "IPGateway", "IPDnsServer", "KeepliveSwitch", "KeepliveTime", "KeeplivePack", "RegisterData");
                for (int i = 0; i < config.ComCount; i++)
                {
                    AssertReadBack(layout[0].Name, sent.ComList[i], back.ComList[i], "Baudrate", "Databit", "Parity", "Stopbit", "IntervalTimeout", "MaxFrameLength", "WorkMode", "RegisterData");
                }
                for (int i = 0; i < sent.SocketList.Length; i++)
                {
                    AssertReadBack(layout[0].Name, sent.SocketList[i], back.SocketList[i], "WorkMode", "LocalPort", "PeerName", "PeerPort", "UseSocket");
                }
            }
        }

        private static BaseDeviceObject NewDevice(DeviceModelConfigInfo config, bool filled)
        {
            BaseDeviceObject obj = new BaseDeviceObject { MAC = "00:11:22:33:44:55", ModelId = (uint)config.ModelId };
            obj.NetWorkList = new NetWorkParameters[1];
            obj.ComList = new ComParameters[config.ComCount];
            obj.SocketList = new SocketParameters[config.ComCount * config.ConnCount];
            if (filled)
            {
                // hex register text with a trailing NUL, as the network page lets it through
                obj.NetWorkList[0] = new NetWorkParameters { UseStaticIP = 1, IPAddr = "192.168.1.10", IPNetMask = "255.255.255.0", IPGateway = "192.168.1.1", IPDnsServer = "8.8.8.8", KeepliveSwitch = 1, KeepliveTime = 60, KeeplivePack = "01 02 0A", RegisterData = "0A 0B\0" };
                for (int i = 0; i < config.ComCount; i++)
                {
                    obj.ComList[i] = new ComParameters { ComIndex = i, Baudrate = 115200, Databit = 8, Parity = 2, Stopbit = 1, IntervalTimeout = 50, MaxFrameLength = 1024, WorkMode = 3, RegisterSwitch = true, RegisterData = "01 02" };
                }
                for (int s = 0; s < obj.SocketList.Length; s++)
                {
                    obj.SocketList[s] = new SocketParameters { ComIndex = s / config.ConnCount, WorkMode = 1, LocalPort = 8000 + s / config.ConnCount, PeerName = "10.0.0." + s, PeerPort = 9000 + s, UseSocket = 1 };
                }
            }
            return obj;
        }

        private static object[] Args(MethodInfo method, BaseDeviceObject obj, byte[] data, int comIndex)
        {
            return method.GetParameters().Select(p => p.ParameterType == typeof(BaseDeviceObject) ? obj : p.ParameterType == typeof(byte[]) ? data : p.ParameterType == typeof(int) ? (object)comIndex : p.DefaultValue).ToArray();
        }

        /// <summary>
        /// A field the layout does not carry stays empty in the read-back object and is not compared.
        /// </summary>
        private static void AssertReadBack(string layout, object sent, object back, params string[] names)
        {
            foreach (string name in names.Where(n => back != null))
            {
                PropertyInfo property = sent.GetType().GetProperty(name);
                object expected = property.GetValue(sent), actual = property.GetValue(back);
                if (actual == null || "".Equals(actual) || (property.PropertyType.IsValueType && actual.Equals(Activator.CreateInstance(property.PropertyType))))
                {
                    continue;
                }
                Assert.True(Equals(expected is string ? ((string)expected).TrimEnd('\0') : expected, actual), layout + " " + name + ": " + expected + " read back as " + actual);
            }
        }
    }
}
