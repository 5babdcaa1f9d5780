/*
 * Reads and writes a device's MQTT configuration through the KonNaDAPI native calls.
 * GetMQTTSetting sends an empty request and parses the reply bytes into an MQTTGetStruct.
 * SetMQTTSetting serializes an MQTTSetStruct, trims it when SSL is off, and hands it to
 * OnSetMQTTSetting, which sends it in chunks of up to 512 bytes and sends each chunk only after
 * the previous one is acknowledged. Every request goes through ExecCommand, which opens and closes
 * its own handles and runs the callback before it returns, so calls share no connection state; the
 * only shared state is the lazily created single instance.
 */
using System;
using System.Linq;
using LanraBex.DeviceAPI;
using System.IO;
using LanraBex.Message;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// MQTT配置帮助类
    /// </summary>
    public class MQTTSettingHelper
    {
        #region 单例
        private static MQTTSettingHelper s_Single;
        public static MQTTSettingHelper Single
        {
            get
            {
                // The instance is created on the first read of Single, and later reads return that
                // same instance.
                if (s_Single == null)
                {
                    s_Single = new MQTTSettingHelper();
                }
                return s_Single;
            }
        }

        /// <summary>
        /// The constructor is private, so Single is the only way to get an instance.
        /// </summary>
        private MQTTSettingHelper()
        {

        }
        #endregion

        #region 获取MQTT设置
        /// <summary>
        /// 获取MQTT设置
        /// </summary>
        /// <param name="ip">设备IP</param>
        /// <param name="mac">设备MAC</param>
        /// <param name="action">返回MQTT配置结构体</param>
        public void GetMQTTSetting(string ip, string mac,int modelId, Action<MQTTGetStruct> action)
        {
            // The request uses command 0xFF23 with an empty payload and waits for reply command
            // 0xFF24; data is null whenever a handle could not be opened or the protocol call
            // returned nonzero.
            this.ExecCommand(ip, mac, modelId, new byte[0], 0xFF23,
                0xFF24, (data) =>
                {
                    if (data != null)
                    {
                        try
                        {
                            // If parsing throws, the error is logged and the callback still runs
                            // with a default MQTTGetStruct, the same value it gets when no reply
                            // arrived.
                            MQTTGetStruct result = (MQTTGetStruct)DeviceDataParse.BytesToStruct(data, typeof(MQTTGetStruct));
                            if (action != null)
                            {
                                action(result);
                            }
                        }
                        catch (Exception ea)
                        {
                            WelneTro.TestHelper.OutputMsg("获取MQTT配置失败：" + ea.ToString(),true);
                            if (action != null)
                            {
                                action(new MQTTGetStruct());
                            }
                        }
                    }
                    else
                    {
                        if (action != null)
                        {
                            action(new MQTTGetStruct());
                        }
                    }
                });
        }
        #endregion

        #region 设置MQTT设置
        /// <summary>
        /// 设置MQTT设置
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mac"></param>
        /// <param name="mqtt"></param>
        /// <param name="action"></param>
        public void SetMQTTSetting(string ip, string mac,int modelId, MQTTSetStruct mqtt, Action<bool> action)
        {
            //先将结构体转为byte数组
            byte[] sendData = DeviceDataParse.StructToBytes(mqtt);
            // When SSL is 0, only the first 196 bytes of the serialized struct are kept;
            // Array.Copy throws if the struct serializes to fewer than 196 bytes.
            if (mqtt.SSL == 0)
            {
                //如果不开启SSL时，证书文件内容不发送
                byte[] newData = new byte[196];
                Array.Copy(sendData, newData, newData.Length);
                sendData = newData;
            }
            WelneTro.TestHelper.OutputMsg("开始设置MQTT参数，长度："+sendData.Length.ToString(), true);
            // Chunked sending starts at offset 0, and the outer callback only adds logging around
            // the final result.
            OnSetMQTTSetting(ip, mac, modelId, sendData, 0, (result) =>
            {
                WelneTro.TestHelper.OutputMsg("设置MQTT参数返回，结果："+result.ToString(), true);
                if (action != null)
                {
                    action(result);
                }
            });
        }

        /// <summary>
        /// 设置MQTT设置
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mac"></param>
        /// <param name="sendData"></param>
        /// <param name="index"></param>
        /// <param name="action"></param>
        private void OnSetMQTTSetting(string ip, string mac,int modelId, byte[] sendData, int index, Action<bool> action)
        {
            // Recursion ends once index reaches the end of the data, which means every chunk was
            // acknowledged; an empty sendData reports true without sending anything.
            if (index >= sendData.Length)
            {
                if (action != null)
                {
                    action(true);
                }
            }
            else
            {
                // Each chunk is 512 bytes except possibly the last; for 1200 bytes the chunks are
                // 512 at offset 0, 512 at 512 and 176 at 1024.
                int length = 512;
                if (sendData.Length < index + 512)
                {
                    length = sendData.Length - index;
                }
                byte[] data = new byte[length];
                Array.Copy(sendData, index, data, 0, data.Length);
                bool isEnd = false;
                // In the 1200-byte example only the chunk at 1024 is marked as the end, because
                // 1024 + 176 >= 1200.
                if (index + data.Length >= sendData.Length)
                {
                    isEnd = true;
                }

                // The message holds the chunk offset, the chunk length, the end flag as 1 or 0,
                // and then the chunk bytes, written in that order.
                MemoryStream ms = new MemoryStream();
                ParseUtility.WriteObject(ms, index);
                ParseUtility.WriteObject(ms, data.Length);
                ParseUtility.WriteObject(ms, Convert.ToInt32(isEnd));
                ParseUtility.WriteObject(ms, data);
                // Index is advanced before the send, so the reply callback's recursive call starts
                // at the next chunk.
                index += length;//下一次发送的内容文件
                WelneTro.TestHelper.OutputMsg(string.Format("开始发送设置MQTT参数命令，内容数据长度：{0}", data.Length), true);
                this.ExecCommand(ip, mac,modelId, ms.ToArray(), 0xFF21,
                    0xFF22, (data1) =>
                    {
                        bool result = false;
                        // A chunk counts as acknowledged only if the reply has at least 4 bytes
                        // and its first Int32, read in machine byte order by BitConverter, is
                        // nonzero.
                        if (data1 != null && data1.Length >= 4 && BitConverter.ToInt32(data1, 0) != 0)
                        {
                            result = true;
                        }
                        WelneTro.TestHelper.OutputMsg("设置MQTT参数命令返回，结果："+result.ToString(), true);
                        // On any failed chunk the callback receives false once and no further
                        // chunks are sent.
                        if (result)
                        {
                            //获得成功，继续发送剩余内容
                            OnSetMQTTSetting(ip, mac,modelId, sendData, index, action);
                        }
                        else
                        {
                            if (action != null)
                            {
                                action(result);
                            }
                        }
                    });
            }
        }
        #endregion

        #region 执行命令

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="ip">设备IP</param>
        /// <param name="mac">设备MAC</param>
        /// <param name="sendData">发送过去的数据</param>
        /// <param name="sCmd">发送得命令</param>
        /// <param name="rCmd">接受返回的数据</param>
        /// <param name="action">返回接受的数据</param>
        private void ExecCommand(string ip, string mac,int modelId, byte[] sendData, int sCmd, int rCmd, Action<byte[]> action)
        {
            // Each command opens a fresh UDP connection using ports 21677 and 21678 and the device
            // IP.
            IntPtr udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, ip, 0);
            if (KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
            {
                // The device handle is built from the model id and the MAC address.
                IntPtr deviceHandle = KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);
                if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    // revLength goes in as the 500-byte capacity and is afterwards used as the
                    // received byte count to size the copy passed to the callback.
                    byte[] revData = new byte[500];
                    int revLength = revData.Length;
                    bool bResult = false;
                    // A return value of 0 is the only result treated as success.
                    if (KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, sCmd, sendData, sendData.Length, rCmd, revData, ref revLength, 2000) == 0)
                    {
                        bResult = true;
                    }
                    else
                    {
                        WelneTro.TestHelper.OutputMsg(string.Format("执行MQTT命令[{0}]失败",sCmd.ToString("X")), true);
                    }
                    // Both handles are closed before the callback runs, so a callback that starts
                    // another ExecCommand, as the chunk loop does, never overlaps these handles.
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                    KonNaDAPI.CloseKndHandle(udpHandle);
                    if (bResult)
                    {
                        if (action != null)
                        {
                            byte[] temp = new byte[revLength];
                            Array.Copy(revData, temp, revLength);
                            action(temp);
                        }
                    }
                    else
                    {
                        if (action != null)
                        {
                            action(null);
                        }
                    }
                }
                else
                {
                    // Only the UDP handle exists at this point, so only that handle is closed.
                    KonNaDAPI.CloseKndHandle(udpHandle);
                    if (action != null)
                    {
                        action(null);
                    }
                }
            }
            else if (action != null)
            {
                action(null);
            }
        }
        #endregion
    }
}
