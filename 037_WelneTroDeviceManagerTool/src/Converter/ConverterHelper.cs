/*
 * Drives the device-type and child-device configuration exchanges with a converter through
 * KonNaDAPI request/response calls. Each public operation opens its own device handle and
 * connection handle through GetCommunication. It sends one or more request codes with
 * DoC2000ProtocolFunction and decodes the replies with BaseParseUtility. Both handles are closed
 * in its finally block, so no connection state is kept between calls. Device-type details are read
 * back in pages requested by offset. They are written in 512-byte chunks through SendProtocolData
 * and then confirmed with a verification packet that carries the index, name, register count and a
 * CRC of the whole payload. Exceptions are caught inside each public method and reported as false,
 * an empty collection or an error text.
 */
namespace WelneTro.DeviceManagerTool.Converter
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using LanraBex.DeviceAPI;
    using System.Threading;
    using System.IO;
    using WelneTro.DataSerialization;
    using WelneTro.Communication.CheckCodeAlgorithm;
    using WelneTro.Communication;
    /// <summary>
    /// Has only a private constructor, so the one shared instance is reached through Single; the
    /// instance itself holds no connection fields.
    /// </summary>
    public class ConverterHelper
    {
        private ConverterHelper()
        { }

        private static ConverterHelper s_Single;
        /// <summary>
        /// The instance is created lazily on first access.
        /// </summary>
        public static ConverterHelper Single
        {
            get
            {
                if (s_Single == null)
                { s_Single = new ConverterHelper(); }

                return s_Single;
            }
        }

        /// <summary>
        /// 获取命令通道
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <param name="deviceHandle"></param>
        /// <param name="udpHandle"></param>
        public void GetCommunication(int modelId, string mac, string ip, ref IntPtr deviceHandle, ref IntPtr udpHandle, bool isRemote = false)
        {
            // Both handles are zeroed first, so on any failure the caller gets IntPtr.Zero rather
            // than stale values. Callers treat the pair as usable only when both are non-zero.
            // Callers own the returned handles and close whichever one is non-zero.
            deviceHandle = IntPtr.Zero;
            udpHandle = IntPtr.Zero;
            try
            {
                //先创建设备
                deviceHandle = KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);

                // An invalid device handle is zeroed, but the connection is still attempted;
                // callers then see a zero deviceHandle and skip the exchange.
                if (!KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    deviceHandle = IntPtr.Zero;
                    udpHandle = IntPtr.Zero;
                }

                //再创建通讯连接
                if (isRemote)
                {
                    // In remote mode a TCP connection to ip is created. The callback only sets a
                    // local flag, and nothing here waits on it.
                    bool isOpen = false;
                    udpHandle = KonNaDAPI.CreateTcpConnectW(ip, 21678, 0,
                          (IntPtr hAcceptConnect, IntPtr hConnec, IntPtr pParam) => { isOpen = true; },
                          IntPtr.Zero, 0, null, IntPtr.Zero, 0);
                }
                else
                {
                    // In local mode a UDP connection is created with local port 21677 and remote
                    // port 21678 toward ip.
                    udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, ip, 0);
                }

                // If the connection cannot be created, the device handle is released here so that
                // the caller is not left with half a pair.
                if (!KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                    deviceHandle = IntPtr.Zero;
                    udpHandle = IntPtr.Zero;
                }
            }
            catch
            {
                // An exception zeroes both handles without closing them.
                deviceHandle = IntPtr.Zero;
                udpHandle = IntPtr.Zero;
            }
        }

        void OnTcpOpen(IntPtr hAcceptConnect, IntPtr hConnec, IntPtr pParam)
        {

        }

        /// <summary>
        /// 获取设备类型列表
        /// </summary>
        /// <returns></returns>
        public List<ConverterDeviceTypeInfo> GetDeviceTypeList(int modelId, string mac, string ip, bool isRemote)
        {
            // Returns only the valid entries found. An empty list results when the connection
            // fails, when no slot answers, or when an exception interrupts the probing.
            List<ConverterDeviceTypeInfo> list = new List<ConverterDeviceTypeInfo>();
            IntPtr udpHandle = IntPtr.Zero;
            IntPtr deviceHandle = IntPtr.Zero;
            try
            {
                GetCommunication(modelId, mac, ip, ref deviceHandle, ref udpHandle, isRemote);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    // Probes slots 0 to 7, one request each, with the slot number sent as its
                    // 4-byte integer form.
                    for (int i = 0; i < 8; i++)
                    {
                        byte[] sendData = BitConverter.GetBytes(i);
                        int bufSize = 2048;
                        byte[] recvData = new byte[bufSize];

                        int result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE05,
                           sendData, sendData.Length, 0xFE06, recvData, ref bufSize, 5000);

                        // A result of -4 gets exactly one retry after a 500 ms pause; any other
                        // non-zero result is logged and the slot is skipped.
                        if (result == -4)
                        {
                            Thread.Sleep(500);
                            result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE05,
                               sendData, sendData.Length, 0xFE06, recvData, ref bufSize, 5000);
                        }
                        if (result == 0)
                        {
                            ConverterDeviceTypeInfo info = new ConverterDeviceTypeInfo();
                            TestHelper.OutputMsg("发送0xff07成功", true);
                            int offset = 0;
                            info.FromBytes(recvData, ref offset);
                            System.Console.WriteLine(string.Format("index1:{0} index2:{1} name:{2}", i, info.Index, info.Name));
                            // A reply is accepted only when it names the slot that was requested
                            // and has a non-blank name. For example, asking for slot 3 and getting
                            // back Index 5 drops the entry.
                            if (!string.IsNullOrWhiteSpace(info.Name) && info.Index == i)
                            {
                                list.Add(info);
                            }

                            // Short pause between successful queries before the next slot is sent.
                            Thread.Sleep(20);
                        }
                        else
                        {
                            TestHelper.OutputMsg("发送0xff07失败，结果：" + result.ToString(), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("读取协议配置参数信息出错，原因：" + ex.Message, true);
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                if (udpHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取设备类型
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetDeviceType(int modelId, string mac, string ip, int index, out ConverterDeviceTypeDetailInfo info, bool isRemote)
        {
            // Returns true only when a complete detail record was assembled and parsed; info stays
            // null when nothing was assembled.
            info = null;
            bool success = false;
            IntPtr udpHandle = IntPtr.Zero;
            IntPtr deviceHandle = IntPtr.Zero;
            try
            {
                GetCommunication(modelId, mac, ip, ref deviceHandle, ref udpHandle, isRemote);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    List<byte> allData = new List<byte>();
                    int length = 0;
                    int offset = 0;
                    // Pages through the stored record. Each request carries the type index and the
                    // offset wanted, and each reply carries a result code, total length, echoed
                    // offset, chunk length and the chunk bytes. The cap of 1000 bounds the loop if
                    // the end is never reached.
                    for (int i = 0; i < 1000; i++)
                    {
                        MemoryStream memory = new MemoryStream();
                        // The request is the type index followed by the offset, written in that
                        // order.
                        BaseParseUtility.WriteObject(memory, index);//设备类型的序号
                        BaseParseUtility.WriteObject(memory, offset);//偏移量
                        byte[] sendData = memory.ToArray();
                        memory.Dispose();
                        
                        int bufSize = 2048;
                        byte[] recvData = new byte[bufSize];

                        int result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE0D,
                           sendData, sendData.Length, 0xFE0E, recvData, ref bufSize, 5000);

                        if (result == -4)
                        {
                            Thread.Sleep(500);
                            result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE0D,
                                sendData, sendData.Length, 0xFE0E, recvData, ref bufSize, 5000);
                        }
                        if (result == 0)
                        {
                            int recvOffset = 0;
                            int resultCode = BaseParseUtility.ReadInt32(recvData, ref recvOffset);
                            TestHelper.OutputMsg("发送0xFE0D成功，结果码：" + resultCode.ToString(), true);
                            // A non-zero result code ends paging; the size check after the loop
                            // then decides whether anything usable arrived.
                            if (resultCode != 0)
                            {
                                break;//错误
                            }
                            // length and offset are taken from the reply, so the next request
                            // continues from the offset the device reports rather than a locally
                            // kept one.
                            length = BaseParseUtility.ReadInt32(recvData, ref recvOffset);
                            offset = BaseParseUtility.ReadInt32(recvData, ref recvOffset);
                            int dataLength = BaseParseUtility.ReadInt32(recvData, ref recvOffset);
                            // An empty chunk stops the loop so that a zero-length reply cannot
                            // repeat forever.
                            if (dataLength <= 0)
                                break;

                            byte[] data = BaseParseUtility.ReadByteArray(recvData, ref recvOffset, dataLength);

                            allData.AddRange(data);

                            // Paging ends once this chunk reaches the announced length. For
                            // example, with length 1100 and 512-byte chunks, the offsets go 0, 512
                            // and 1024, and the third chunk ends at 1024 + 76 = 1100.
                            if (offset + dataLength >= length)
                            {
                                break;
                            }
                            else
                            {
                                offset += dataLength;
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg("发送0xFE0D失败，结果：" + result.ToString(), true);
                            break;
                        }
                    }

                    // The assembled bytes must match the announced length exactly and hold at
                    // least the 24-byte header of six 32-bit values. Otherwise success stays
                    // false.
                    if (length > 0 && allData.Count == length && allData.Count >= 24)
                    {
                        success = true;
                        byte[] detail = allData.ToArray();
                        offset = 0;
                        info = new ConverterDeviceTypeDetailInfo();
                        // The header is read in the same order that SetDeviceType writes it.
                        info.Baudrate = BaseParseUtility.ReadInt32(detail, ref offset);
                        info.Databit = BaseParseUtility.ReadInt32(detail, ref offset);
                        info.Parity = BaseParseUtility.ReadInt32(detail, ref offset);
                        info.Stopbit = BaseParseUtility.ReadInt32(detail, ref offset);
                        info.HeadTimeOut = BaseParseUtility.ReadInt32(detail, ref offset);
                        info.TailTimeOut = BaseParseUtility.ReadInt32(detail, ref offset);
                        //解析寄存器
                        for (int i = 0; i < 200; i++)
                        {
                            // Each register record is 8 bytes (three 16-bit values and two single
                            // bytes); a partial trailing record is ignored, and at most 200
                            // records are read.
                            if (detail.Length < offset + 8) { break; }
                            ConverterRegisterInfo reg = new ConverterRegisterInfo();
                            reg.StartRegister = BaseParseUtility.ReadUInt16(detail, ref offset);
                            reg.RegisterCount = BaseParseUtility.ReadUInt16(detail, ref offset);
                            // RegisterType is set before the two commands because its setter
                            // resets them; the device values read next then replace those
                            // defaults.
                            reg.RegisterType = BaseParseUtility.ReadUInt16(detail, ref offset);
                            reg.ReadCommand = BaseParseUtility.ReadByte(detail, ref offset);
                            reg.WriteCommand = BaseParseUtility.ReadByte(detail, ref offset);
                            info.RegisterInfoList.Add(reg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
                success = false;
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                if (udpHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
            }
            return success;
        }

        /// <summary>
        /// 设置设备类型
        /// </summary>
        /// <param name="index"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SetDeviceType(int modelId, string mac, string ip, int index, string name, ConverterDeviceTypeDetailInfo info, out string errMsg, bool isRemote)
        {
            // errMsg is filled with a short description on failure; the boolean tells whether the
            // device accepted the final verification.
            bool success = false;
            IntPtr udpHandle = IntPtr.Zero;
            IntPtr deviceHandle = IntPtr.Zero;
            errMsg = "";
            try
            {
                GetCommunication(modelId, mac, ip, ref deviceHandle, ref udpHandle, isRemote);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    // Builds the full payload in the layout GetDeviceType parses: six 32-bit
                    // header values, then one 8-byte record per register.
                    MemoryStream allData = new MemoryStream();
                    BaseParseUtility.WriteObject(allData, info.Baudrate);
                    BaseParseUtility.WriteObject(allData, info.Databit);
                    BaseParseUtility.WriteObject(allData, info.Parity);
                    BaseParseUtility.WriteObject(allData, info.Stopbit);
                    BaseParseUtility.WriteObject(allData, info.HeadTimeOut);
                    BaseParseUtility.WriteObject(allData, info.TailTimeOut);

                    // The casts keep only the low bits, so values outside the 16-bit or 8-bit
                    // range are truncated in the payload.
                    foreach (ConverterRegisterInfo reg in info.RegisterInfoList)
                    {
                        BaseParseUtility.WriteObject(allData, (ushort)reg.StartRegister);
                        BaseParseUtility.WriteObject(allData, (ushort)reg.RegisterCount);
                        BaseParseUtility.WriteObject(allData, (ushort)reg.RegisterType);
                        BaseParseUtility.WriteObject(allData, (byte)reg.ReadCommand);
                        BaseParseUtility.WriteObject(allData, (byte)reg.WriteCommand);
                    }
                    byte[] allDatas = allData.ToArray();
                    allData.Dispose();
                    // Number of 512-byte chunks, rounded up. For example, a 1100-byte payload
                    // gives ceil(1100 / 512) = 3 chunks of 512, 512 and 76 bytes.
                    int allCount = (int)Math.Ceiling(allDatas.Length / 512.0);

                    int offset = 0;
                    bool recvSuccess = true;
                    TestHelper.OutputMsg(string.Format("开始下载设备类型参数，总长度：{0}", allDatas.Length), true);
                    for (int i = 0; i < allCount; i++)
                    {
                        // The chunk's start offset is captured before ReadBytes advances offset,
                        // because the frame must carry the start position.
                        int tmpOffset = offset;
                        byte[] readData = ReadBytes(allDatas, 512, ref offset);
                        if (readData != null && readData.Length > 0)
                        {
                            MemoryStream sendData = new MemoryStream();
                            // Every frame states the total payload length, this chunk's start
                            // offset and its length, followed by the chunk bytes.
                            BaseParseUtility.WriteObject(sendData, allDatas.Length);
                            BaseParseUtility.WriteObject(sendData, tmpOffset);
                            BaseParseUtility.WriteObject(sendData, readData.Length);
                            BaseParseUtility.WriteObject(sendData, readData);
                            byte[] send = sendData.ToArray();
                            sendData.Close();
                            sendData.Dispose();
                            // The first failed chunk stops the upload; errMsg then holds whatever
                            // SendProtocolData set.
                            recvSuccess = SendProtocolData(udpHandle, deviceHandle, send, 0, out errMsg);
                            if (!recvSuccess)
                            {
                                break;
                            }
                        }
                    }

                    // The verification step runs only after every chunk was acknowledged.
                    if (recvSuccess)
                    {
                        //校验转换器类型
                        UInt16 crc = CheckCodeAlgorithmHelper.CRC16AC(allDatas);
                        // The CRC covers the whole payload, not just one chunk, so the device can
                        // check the data it reassembled against it.
                        MemoryStream checkData = new MemoryStream();
                        BaseParseUtility.WriteObject(checkData, index);
                        // The name goes into a fixed 32-byte GBK field, cut to 32 bytes when
                        // longer and padded with zero bytes when shorter. This matches the 32-byte
                        // field that ConverterDeviceTypeInfo.FromBytes reads.
                        byte[] nameByte = Encoding.GetEncoding("GBK").GetBytes(name);
                        byte[] nameFix = new byte[32];
                        if (nameByte.Length > nameFix.Length)
                        {
                            Array.Copy(nameByte, nameFix, nameFix.Length);
                        }
                        else
                        {
                            Array.Copy(nameByte, nameFix, nameByte.Length);
                        }
                        BaseParseUtility.WriteObject(checkData, nameFix);
                        // The register count is sent as 16 bits, truncating lists longer than
                        // 65535 entries.
                        BaseParseUtility.WriteObject(checkData, (UInt16)info.RegisterInfoList.Count);
                        BaseParseUtility.WriteObject(checkData, crc);
                        byte[] check = checkData.ToArray();
                        checkData.Close();
                        checkData.Dispose();
                        byte[] recvData = new byte[100];
                        int bufSize = recvData.Length;
                        // A non-zero call result is reported as a verification timeout whatever
                        // the actual result code was.
                        if (KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE09,
                           check, check.Length, 0xFE0A, recvData, ref bufSize, 5000) == 0)
                        {
                            int mOffset = 0;
                            int resultCode = BaseParseUtility.ReadInt32(recvData, ref mOffset);
                            if (resultCode == 0)
                            {
                                success = true;
                                TestHelper.OutputMsg("下载设备类型参数成功!", true);
                            }
                            else
                            {
                                // The device's negative result codes map to descriptions through
                                // GetErrorDesc; other codes give an empty errMsg.
                                errMsg = GetErrorDesc(resultCode);
                                TestHelper.OutputMsg("下载设备类型参数失败，数据参数校验返回错误码：" + resultCode.ToString(), true);
                            }
                        }
                        else
                        {
                            errMsg = "数据参数校验超时";
                            TestHelper.OutputMsg(string.Format("下载设备类型参数失败：{0}", "数据参数校验失败"), true);
                        }
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("下载设备类型参数失败：{0}", "下载寄存器数据失败"), true);
                    }
                }
                else
                {
                    errMsg = "创建通讯失败";
                    TestHelper.OutputMsg(string.Format("下载设备类型参数失败：{0}", "创建通讯对象失败"), true);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                TestHelper.OutputMsg(ex.ToString(), true);
                success = false;
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                if (udpHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
            }
            return success;
        }

        /// <summary>
        /// Sends one chunk frame. Result codes 0 and 1 count as accepted, code 2 resends the same
        /// frame, and code 3 or any other code fails. index counts attempts, and callers pass 0.
        /// </summary>
        private bool SendProtocolData(IntPtr udpHandle, IntPtr deviceHandle, byte[] sendData, int index, out string errMsg)
        {
            errMsg = "";
            byte[] recvData = new byte[100];
            int bufSize = recvData.Length;
            TestHelper.OutputMsg("开始发送0xFE07命令，数据长度：" + sendData.Length.ToString(),true);
            int recvResult = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE07,
               sendData, sendData.Length, 0xFE08, recvData, ref bufSize, 5000);
            if (recvResult == 0)
            {
                int offset = 0;
                int recvResultCode = BaseParseUtility.ReadInt32(recvData, ref offset);
                // errMsg is set before the code is examined. Only negative codes have
                // descriptions, so codes 0 to 3 leave it empty.
                errMsg = GetErrorDesc(recvResultCode);
                TestHelper.OutputMsg("发送0xFE07命令返回，结果码：" + recvResultCode.ToString(), true);
                switch (recvResultCode)
                {
                    case 0:
                        return true;
                    case 1:
                        return true;
                    case 2:
                        //当前包写入失败
                        index++;
                        // Retry trace from index 0: the first send gets code 2 and moves to 1, the
                        // second moves to 2, and the third reaches 3 and gives up, so a chunk is
                        // sent at most three times.
                        if (index >= 3)
                        {
                            TestHelper.OutputMsg("下载失败，超过了重试的次数!", true);
                            return false;
                        }
                        else
                        {
                            TestHelper.OutputMsg("下载失败，重新下载本包!", true);
                            return SendProtocolData(udpHandle, deviceHandle, sendData, index, out errMsg);
                        }
                    // Code 3 ends the upload at once, with no retry.
                    case 3:
                        //下载出错
                        TestHelper.OutputMsg("下载出错，停止或从头下载!", true);
                        return false;
                    default:
                        return false;
                }
            }
            else
            {
                TestHelper.OutputMsg("发送0xFE07命令失败，返回结果：" + recvResult.ToString(), true);
                return false;
            }
        }

        /// <summary>
        /// 读取指定长度的数据，读不出返回NULL
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="readLength"></param>
        /// <param name="offset"></param>
        private byte[] ReadBytes(byte[] buffer, int readLength, ref int offset)
        {
            // Returns readLength bytes when they are all available. Otherwise it returns the
            // remainder, or null when offset is already at or past the end. offset advances by the
            // number of bytes returned.
            byte[] retBytes = null;
            if (buffer.Length >= readLength + offset)
            {
                retBytes = new byte[readLength];
                Array.Copy(buffer, offset, retBytes, 0, retBytes.Length);
                offset = offset + readLength;
            }
            else
            {
                // Example: with a 1100-byte buffer, readLength 512 and offset 1024, the full read
                // would need 1536 bytes, so the 76 remaining bytes are returned and offset becomes
                // 1100.
                int remaining = buffer.Length - offset;
                if (remaining > 0)
                {
                    retBytes = new byte[remaining];
                    Array.Copy(buffer, offset, retBytes, 0, retBytes.Length);
                    offset = offset + remaining;
                }
            }
            return retBytes;
        }

        /// <summary>
        /// 删除协议信息
        /// </summary>
        /// <param name="deleteList"></param>
        /// <param name="deleteSuccessList"></param>
        /// <param name="failedInfo"></param>
        /// <returns></returns>
        public bool DeleteDeviceType(int modelId, string mac, string ip, List<ConverterDeviceTypeInfo> deleteList, ref List<ConverterDeviceTypeInfo> deleteSuccessList, ref ConverterDeviceTypeInfo failedInfo, bool isRemote)
        {
            // Deletes types one at a time in list order and stops at the first failure.
            // deleteSuccessList must be non-null, and entries already deleted stay recorded in it.
            bool success = false;
            IntPtr udpHandle = IntPtr.Zero;
            IntPtr deviceHandle = IntPtr.Zero;
            try
            {
                GetCommunication(modelId, mac, ip, ref deviceHandle, ref udpHandle, isRemote);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    // Set once the connection opens, so an empty deleteList returns true without
                    // sending anything.
                    success = true;
                    foreach (ConverterDeviceTypeInfo info in deleteList)
                    {
                        byte[] sendData = BitConverter.GetBytes(info.Index);
                        int bufSize = 2048;
                        byte[] recvData = new byte[bufSize];

                        int result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE0B,
                           sendData, sendData.Length, 0xFE0C, recvData, ref bufSize, 5000);
                        if (result == 0)
                        {
                            int offset = 0;
                            int resultCode = BaseParseUtility.ReadInt32(recvData, ref offset);
                            TestHelper.OutputMsg("发送0xFE0B成功，返回结果码：" + resultCode.ToString(), true);
                            if (resultCode == 0)
                            {
                                // success is recomputed per item; after a full pass it is true
                                // only because every item reached this line.
                                deleteSuccessList.Add(info);
                                success = true;
                            }
                            else
                            {
                                // failedInfo receives the first entry that the device rejected or
                                // that got no reply; later entries are not attempted.
                                failedInfo = info;
                                success = false;
                                break;
                            }
                        }
                        else
                        {
                            failedInfo = info;
                            success = false;
                            TestHelper.OutputMsg("发送0xFE0B失败，结果：" + result.ToString(), true);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("删除设备类型出错，原因：" + ex.ToString(), true);
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                if (udpHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
            }
            return success;
        }

        /// <summary>
        /// 获取子设备
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, ConverterChildDeviceInfo> GetChildDeviceInfoList(int modelId, string mac, string ip, bool isRemote)
        {
            // Returns 32 child entries keyed 1 to 32 when the reply arrives, or an empty
            // dictionary on any failure.
            Dictionary<int, ConverterChildDeviceInfo> dic = new Dictionary<int, ConverterChildDeviceInfo>();
            IntPtr udpHandle = IntPtr.Zero;
            IntPtr deviceHandle = IntPtr.Zero;
            try
            {
                GetCommunication(modelId, mac, ip, ref deviceHandle, ref udpHandle, isRemote);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    // The request carries no payload; only the request and reply codes select the
                    // operation.
                    byte[] sendData = new byte[0];
                    int bufSize = 1024;
                    byte[] recvData = new byte[bufSize];

                    int result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xFE01,
                       sendData, 0, 0xFE02, recvData, ref bufSize, 5000);
                    if (result == 0)
                    {
                        int offset = 0;
                        // The reply is read as 32 consecutive child records sharing one running
                        // offset.
                        for (int i = 1; i <= 32; i++)
                        {
                            ConverterChildDeviceInfo info = new ConverterChildDeviceInfo();
                            info.FromBytes(recvData, ref offset);
                            // Index is assigned from the slot position after parsing, so keys and
                            // Index values run 1 to 32.
                            info.Index = i;
                            dic[i] = info;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("获取子设备配置参数出错，原因：" + ex.Message, true);
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                if (udpHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
            }
            return dic;
        }

        /// <summary>
        /// 设置子设备
        /// </summary>
        /// <returns></returns>
        public bool SetChildDeviceInfoList(int modelId, string mac, string ip, List<ConverterChildDeviceInfo> deviceInfoList, bool isRemote)
        {
            // Always writes exactly 32 child slots; list entries past the 32nd are ignored.
            IntPtr deviceHandle = IntPtr.Zero;
            IntPtr udpHandle = IntPtr.Zero;
            bool success = false;
            try
            {
                GetCommunication(modelId, mac, ip, ref deviceHandle, ref udpHandle, isRemote);
                if (deviceHandle != IntPtr.Zero && udpHandle != IntPtr.Zero)
                {
                    MemoryStream memory = new MemoryStream();
                    //固定写入32个子设备信息，不足部分补零
                    for (int i = 0; i < 32; i++)
                    {
                        // Slot i takes list entry i in order, so the list position decides which
                        // slot a child lands in.
                        if (deviceInfoList.Count > i)
                        {
                            byte[] info = deviceInfoList[i].ToBytes();
                            BaseParseUtility.WriteObject(memory, info);
                        }
                        else
                        {
                            // Unused slots are filled with 12 zero bytes, keeping the payload at a
                            // fixed 32 slots.
                            byte[] info = new byte[12];
                            BaseParseUtility.WriteObject(memory, info);
                        }
                    }
                    byte[] sendData = memory.ToArray();
                    int bufSize = 512;
                    byte[] recvData = new byte[bufSize];
                    int result = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle,
                        0xFE03,
                        sendData, sendData.Length,
                        0xFE04,
                        recvData, ref bufSize, 5000);
                    if (result == 0)
                    {
                        int offset = 0;
                        int resultCode = BaseParseUtility.ReadInt32(recvData, ref offset);
                        // success needs both a delivered reply and a zero result code from the
                        // device.
                        if (resultCode == 0)
                        {
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("设置子设备配置参数出错，原因：" + ex.Message, true);
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                if (udpHandle != IntPtr.Zero)
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
            }
            return success;
        }

        /// <summary>
        /// Maps the device's negative result codes -1 to -7 to descriptions for errMsg; any other
        /// code, including 0 and the positive chunk codes, gives an empty string.
        /// </summary>
        private string GetErrorDesc(int errorCode)
        {
            switch (errorCode)
            {
                case -1:
                    return "参数长度不正确";
                case -2:
                    return "串口参数非法";
                case -3:
                    return "Modbus参数非法";
                case -4:
                    return "参数校验失败";
                case -5:
                    return "参数为空";
                case -6:
                    return "写入失败";
                case -7:
                    return "其他错误";
                default:
                    return "";
            }
        }
    }
}
