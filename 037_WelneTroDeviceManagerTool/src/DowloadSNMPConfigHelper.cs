/*
 * Turns a user-selected SNMP configuration file (JSON) into binary device records and downloads
 * them to one network device. Download parses the file into three parts. The first is a root OID
 * record. The second is an ordered list of descriptor nodes: table headers, the cells under them
 * and single points. The third is a list of value-conversion expressions. It then opens a device
 * handle and a UDP handle and sends each part in a fixed order on thread-pool threads. Each stage
 * calls the next only on success. Every failure path closes both handles and reports false through
 * the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.DataSerialization;
using WelneTro.Utility.MultiLanguage;
using LanraBex.DeviceAPI;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 下载SNMP配置功能帮助类
    /// </summary>
    public class DowloadSNMPConfigHelper
    {
        /// <summary>
        /// 初始化一个<see cref="DowloadSNMPConfigHelper"/>类型的新实例
        /// </summary>
        private DowloadSNMPConfigHelper()
        { }

        /// <summary>
        /// 单例
        /// </summary>
        public static DowloadSNMPConfigHelper Single
        {
            // Lazily creates the shared instance on first access; the constructor is private, so
            // this property is the only way to obtain one.
            get
            {
                if (s_Single == null) s_Single = new DowloadSNMPConfigHelper();
                return s_Single;
            }
        }

        /// <summary>
        /// 单例对象
        /// </summary>
        private static DowloadSNMPConfigHelper s_Single;

        /// <summary>
        /// 下载SNMP配置
        /// </summary>
        /// <param name="info">网络设备信息</param>
        /// <param name="action">处理回调</param>
        public void Download(NetDevice info, Action<bool, string> action)
        {
            // A null device returns at once without invoking the callback, so callers cannot rely
            // on always being called back.
            if (info == null) return;
            var openFileDialog = new OpenFileDialog();
            // The filter restricts the dialog to *.snmpfg files, with a localized description in
            // front of the pattern.
            openFileDialog.Filter = MultiLanguageHelper.GetMultiLanguage("Common.SNMPFile") + "(*.snmpfg)|*.snmpfg";
            // ShowDialog returns a nullable bool; cancelling or closing the dialog yields false or
            // null, and then nothing happens and no callback is made.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                var selectPath = openFileDialog.FileName;

                // This catch covers only the synchronous part: file reading, JSON parsing, value
                // conversion, serialization and handle creation. Failures in the later thread-pool
                // stages are reported by those stages themselves.
                try
                {
                    // The file is read as UTF-8 and must hold a JSON object whose optional
                    // sections are "root", "sys", "items" and "expressions".
                    var strFileText = File.ReadAllText(selectPath, Encoding.UTF8);
                    var ptList = new List<snmp_point_des_node>();

                    var root = JsonConvert.DeserializeObject<JObject>(strFileText);

                    // The "root" array lists the enterprise-specific OID arcs, each in an "OID"
                    // property, that follow the fixed prefix written below.
                    var oidArray = root["root"] as JArray;
                    // base_oid is a fixed 24-slot array; six slots go to the prefix, so a root
                    // array longer than 18 entries throws on indexing and ends in the catch below.
                    var treeData = new snmp_point_mib_para { base_oid = new uint[24] };
                    if (oidArray != null)
                    {
                        var StrOidList = "1.3.6.1.4.1";
                        // oid_len counts the six prefix arcs plus one per root entry; for example,
                        // three entries give 9.
                        treeData.oid_len = (ushort)(oidArray.Count + 6);
                        treeData.base_oid[0] = 1;
                        treeData.base_oid[1] = 3;
                        treeData.base_oid[2] = 6;
                        treeData.base_oid[3] = 1;
                        treeData.base_oid[4] = 4;
                        treeData.base_oid[5] = 1;
                        var index = 6;
                        // Each entry is written both as a numeric arc into base_oid and as text
                        // appended to the dotted string. With entries 9999 and 1, base_oid becomes
                        // 1,3,6,1,4,1,9999,1 and oid_symbol becomes "1.3.6.1.4.1.9999.1".
                        foreach (var item in oidArray)
                        {
                            // Convert.ToUInt32 throws on a non-numeric or negative OID, and the
                            // whole download aborts through the catch.
                            treeData.base_oid[index] = Convert.ToUInt32(((JValue)item["OID"]).ToString());
                            StrOidList = StrOidList + "." + ((JValue)item["OID"]).ToString();
                            index++;
                        }
                        treeData.oid_symbol = StrOidList;
                    }

                    // An absent "sys" object leaves sysInfo at its defaults, but it is still
                    // attached to the root record.
                    var sysInfo = new snmpSysInfo();
                    var sysObj = root["sys"] as JObject;
                    if (sysObj != null)
                    {
                        // These seven properties are read without a null check, so a "sys" object
                        // that lacks any of them fails the cast or call and aborts the parse. The
                        // "manufaceturer" spellings are the property names the file must contain.
                        sysInfo.sys_name = ((JValue)sysObj["name"]).ToString();
                        sysInfo.sys_des = ((JValue)sysObj["des"]).ToString();
                        sysInfo.manufacturer = ((JValue)sysObj["manufaceturer"]).ToString();
                        sysInfo.equipclass = ((JValue)sysObj["equipclass"]).ToString();
                        sysInfo.eName = ((JValue)sysObj["eName"]).ToString();
                        sysInfo.eManufacturer = ((JValue)sysObj["eManufaceturer"]).ToString();
                        sysInfo.eModel = ((JValue)sysObj["eModel"]).ToString();
                        // The optional fields below are set only when present. The two indexes
                        // must also parse as int; a non-numeric value is skipped silently and the
                        // field keeps its default.
                        if (sysObj["alarmPointIndex"] != null)
                        {
                            var outValue = 0;
                            if (int.TryParse(((JValue)sysObj["alarmPointIndex"]).ToString(), out outValue))
                            {
                                // The parsed int is narrowed to ushort by the cast, so only values
                                // from 0 to 65535 arrive unchanged.
                                sysInfo.alarm_point_index = (ushort)outValue;
                            }
                        }
                        if (sysObj["airDisConnectIndex"] != null)
                        {
                            var outValue = 0;
                            if (int.TryParse(((JValue)sysObj["airDisConnectIndex"]).ToString(), out outValue))
                            {
                                sysInfo.air_point_index = (ushort)outValue;
                            }
                        }
                        if (sysObj["hard_version"] != null)
                        {
                            sysInfo.hard_version = ((JValue)sysObj["hard_version"]).ToString();
                        }
                        if (sysObj["protocol_version"] != null)
                        {
                            sysInfo.protocol_version = ((JValue)sysObj["protocol_version"]).ToString();
                        }
                        if (sysObj["year"] != null)
                        {
                            sysInfo.year = ((JValue)sysObj["year"]).ToString();
                        }
                        if (sysObj["date"] != null)
                        {
                            sysInfo.date = ((JValue)sysObj["date"]).ToString();
                        }
                        if (sysObj["equipclass1"] != null)
                        {
                            sysInfo.equipclass1 = ((JValue)sysObj["equipclass1"]).ToString();
                        }
                    }
                    // The system info travels inside the root OID record, not with the point
                    // nodes.
                    treeData.sysInfo = sysInfo;

                    // The "items" array produces the node list. An entry with a "Columns" property
                    // becomes a table header followed by its cell nodes; any other entry becomes a
                    // single point node.
                    var itemArray = root["items"] as JArray;
                    if (itemArray != null && itemArray.Count > 0)
                    {
                        foreach (var item in itemArray)
                        {
                            if (item["Columns"] != null)
                            {
                                //表格节点
                                var table = default(snmp_table_des);
                                // The table OID is parsed as UInt32 here but is later narrowed to
                                // ushort in each cell's table_oid.
                                table.oid = Convert.ToUInt32(((JValue)item["OID"]).ToString());

                                // Cell nodes are grouped by 1-based row index, so the cells of one
                                // row from all columns sit together in a single list.
                                var rowPtDic = new Dictionary<int, List<snmp_point_des_node>>();

                                var columnAry = item["Columns"] as JArray;
                                ushort ColumnCount = 0;
                                // RowCount is overwritten by every column that has a non-empty
                                // Rows array. It ends as the row count of the last such column,
                                // not the maximum over all columns.
                                ushort RowCount = 0;
                                if (columnAry != null)
                                {
                                    // Column indexes start at 1 and advance for every column
                                    // entry, including columns without rows.
                                    ushort ColumnIndex = 1;
                                    ColumnCount = (ushort)columnAry.Count;
                                    foreach (var columnItem in columnAry)
                                    {
                                        if (columnItem["Rows"] != null)
                                        {
                                            var rowAry = columnItem["Rows"] as JArray;
                                            if (rowAry != null && rowAry.Count > 0)
                                            {
                                                RowCount = (ushort)rowAry.Count;
                                                ushort RowIndex = 1;
                                                foreach (var rowItem in rowAry)
                                                {
                                                    // A row without RowAttr produces no cell, but
                                                    // RowIndex still advances below. Columns rows [attr,
                                                    // none, attr] in column 2 therefore give cells at
                                                    // (2,1) and (2,3).
                                                    if (rowItem["RowAttr"] != null)
                                                    {
                                                        var ptColumn = default(snmp_column_des);
                                                        ptColumn.table_oid = (ushort)table.oid;
                                                        ptColumn.point_num = Convert.ToUInt16(((JValue)rowItem["PointIndex"]).ToString());
                                                        // The device point type is not stored on the cell;
                                                        // it only selects how GetPointValue encodes the
                                                        // default value.
                                                        var DevicePointType = Convert.ToInt32(((JValue)rowItem["DevicePointType"]).ToString());
                                                        
                                                        // Column and row are the 1-based positions counted
                                                        // in the loops, not values read from the file.
                                                        ptColumn.column = ColumnIndex;
                                                        ptColumn.row = RowIndex;

                                                        ptColumn.point_attr = new snmp_point_attribute();
                                                        // Without a DefaultValue, the cell keeps this 8-byte
                                                        // zero buffer, the same fixed width GetPointValue
                                                        // returns.
                                                        var pointValue = new byte[8];
                                                        if (rowItem["RowAttr"] != null)
                                                        {
                                                            ptColumn.point_attr.point_type = (byte)Convert.ToInt32(((JValue)rowItem["RowAttr"]["PointType"]).ToString());
                                                            ptColumn.point_attr.access_type = (byte)Convert.ToInt32(((JValue)rowItem["RowAttr"]["AccessType"]).ToString());
                                                            ptColumn.point_attr.para = (byte)Convert.ToInt32(((JValue)rowItem["RowAttr"]["PointPara"]).ToString());
                                                            if (rowItem["RowAttr"]["DefaultValue"] != null)
                                                            {
                                                                // PointType, AccessType and PointPara must be
                                                                // present and numeric, or the parse aborts. Each is
                                                                // cast to byte, so only values from 0 to 255 survive
                                                                // unchanged.
                                                                pointValue = GetPointValue(ptColumn.point_num, DevicePointType, ptColumn.point_attr.point_type, ((JValue)rowItem["RowAttr"]["DefaultValue"]).ToString());
                                                            }
                                                            if (rowItem["RowAttr"]["DecimalNumber"] != null)
                                                            {
                                                                var outValue = 0;
                                                                if (int.TryParse(((JValue)rowItem["RowAttr"]["DecimalNumber"]).ToString(), out outValue))
                                                                {
                                                                    // The decimal-place count is stored in the
                                                                    // attribute's reserve byte; a non-numeric value
                                                                    // leaves it at zero.
                                                                    ptColumn.point_attr.reserve = (byte)outValue;
                                                                }
                                                            }
                                                        }

                                                        var ColumnNode = default(snmp_point_des_node);
                                                        // node_type 2 marks a table cell here, 1 marks a
                                                        // table header and 3 marks a single point. The
                                                        // header must precede its cells in ptList.
                                                        ColumnNode.node_type = 2;
                                                        ColumnNode.column_des = ptColumn;
                                                        ColumnNode.default_value = pointValue;

                                                        // A row's list is created the first time any column
                                                        // contributes a cell to that row.
                                                        List<snmp_point_des_node> list = null;
                                                        if (!rowPtDic.TryGetValue(RowIndex, out list))
                                                        {
                                                            list = new List<snmp_point_des_node>();
                                                            rowPtDic.Add(RowIndex, list);
                                                        }
                                                        list.Add(ColumnNode);
                                                    }

                                                    // RowIndex advances whether or not a cell was
                                                    // produced, so positions stay aligned with the JSON
                                                    // row order.
                                                    RowIndex++;
                                                }
                                            }
                                        }

                                        // ColumnIndex advances even for columns with no Rows
                                        // array, which keeps the numbering equal to the position
                                        // in the Columns array.
                                        ColumnIndex++;
                                    }
                                }
                                
                                // The header counts come from the JSON structure, not from the
                                // number of cells actually produced.
                                table.column_cnt = ColumnCount;
                                table.row_cnt = RowCount;

                                // The header node is added before any of its cells, which are
                                // appended row by row just after.
                                var TableNode = default(snmp_point_des_node);
                                TableNode.node_type = 1;
                                TableNode.table_des = table;
                                ptList.Add(TableNode);

                                // Each row's cells, in column order, follow the header as one
                                // block per row.
                                if (rowPtDic.Count > 0)
                                {
                                    foreach (var rowItem in rowPtDic)
                                    {
                                        ptList.AddRange(rowItem.Value);
                                    }
                                }
                            }
                            else
                            {
                                // PointIndex, PointCount and DevicePointType are required for a
                                // plain point; a missing or non-numeric value aborts the whole
                                // parse.
                                var pt = default(snmp_point_des);
                                pt.oid = Convert.ToUInt32(((JValue)item["OID"]).ToString());
                                pt.point_num = Convert.ToUInt16(((JValue)item["PointIndex"]).ToString());
                                pt.point_cnt = Convert.ToUInt16(((JValue)item["PointCount"]).ToString());
                                var DevicePointType = Convert.ToInt32(((JValue)item["DevicePointType"]).ToString());

                                pt.point_attr = new snmp_point_attribute();
                                // PointAttr is optional for plain points. Without it, the
                                // attribute stays default and the value stays eight zero bytes.
                                var pointValue = new byte[8];
                                if (item["PointAttr"] != null)
                                {
                                    pt.point_attr.point_type = (byte)Convert.ToInt32(((JValue)item["PointAttr"]["PointType"]).ToString());
                                    pt.point_attr.access_type = (byte)Convert.ToInt32(((JValue)item["PointAttr"]["AccessType"]).ToString());
                                    pt.point_attr.para = (byte)Convert.ToInt32(((JValue)item["PointAttr"]["PointPara"]).ToString());
                                    if (item["PointAttr"]["DefaultValue"] != null)
                                    {
                                        pointValue = GetPointValue(pt.point_num, DevicePointType, pt.point_attr.point_type, ((JValue)item["PointAttr"]["DefaultValue"]).ToString());
                                    }
                                    if (item["PointAttr"]["DecimalNumber"] != null)
                                    {
                                        var outValue = 0;
                                        if (int.TryParse(((JValue)item["PointAttr"]["DecimalNumber"]).ToString(), out outValue))
                                        {
                                            pt.point_attr.reserve = (byte)outValue;
                                        }
                                    }
                                }

                                var PtNode = default(snmp_point_des_node);
                                // node_type 3 marks a single, non-table point. These nodes are
                                // interleaved with table blocks in file order.
                                PtNode.node_type = 3;
                                PtNode.point_des = pt;
                                PtNode.default_value = pointValue;

                                ptList.Add(PtNode);
                            }
                        }
                    }

                    // Each "expressions" entry fans out into one conversion record per
                    // ExpressionList element, all sharing the entry's point index and type.
                    var converList = new List<SnmpPointConver>();
                    var exprArray = root["expressions"] as JArray;
                    if (exprArray != null && exprArray.Count > 0)
                    {
                        foreach (var item in exprArray)
                        {
                            // The index and type are cast to ushort and byte below, so values
                            // outside those ranges are narrowed.
                            var ptnum = Convert.ToInt32(((JValue)item["PointIndex"]).ToString());
                            var exptype = Convert.ToInt32(((JValue)item["DevicePointType"]).ToString());
                            var expList = item["ExpressionList"] as JArray;
                            if (expList != null && expList.Count > 0)
                            {
                                // SN numbers the conditions of one point from 1 and restarts for
                                // each entry. Three conditions give SN 1, 2 and 3.
                                var sn = 1;
                                foreach (var subItem in expList)
                                {
                                    var ptcon = default(SnmpPointConver);
                                    ptcon.point_num = (ushort)ptnum;
                                    ptcon.SN = (byte)sn;
                                    ptcon.condition = (byte)Convert.ToInt32(((JValue)subItem["Condition"]).ToString());
                                    // Condition and execute data are always encoded with snmpType
                                    // 2. For point index 0 this takes the int path; otherwise
                                    // DevicePointType selects the encoding.
                                    ptcon.condition_data = GetPointValue(ptcon.point_num, exptype, 2, ((JValue)subItem["ConditionData"]).ToString());
                                    ptcon.execute_data = GetPointValue(ptcon.point_num, exptype, 2, ((JValue)subItem["ExecuteData"]).ToString());
                                    ptcon.point_type = (byte)exptype;
                                    converList.Add(ptcon);
                                    sn++;
                                }
                            }
                        }
                    }

                    #region 根OID信息

                    // The root record is marshalled to bytes and written into a staging stream.
                    // The CRC is computed over exactly what that stream holds, so the device can
                    // check the same bytes that precede the CRC.
                    var tm = new MemoryStream();
                    var rootData = DeviceDataParse.StructToBytes(treeData);
                    BaseParseUtility.WriteObject(tm, rootData);

                    var crc = CheckCodeAlgorithmHelper.CRC16AC(tm.ToArray());
                    var rootStream = new MemoryStream();
                    // The frame sent for the root OID is the staged bytes followed by their CRC.
                    BaseParseUtility.WriteObject(rootStream, tm.ToArray());
                    BaseParseUtility.WriteObject(rootStream, BitConverter.GetBytes(crc));
                    byte[] rootOid = rootStream.ToArray();
                    tm.Close();
                    rootStream.Close();
                    #endregion

                    #region Agent上行配置结构
                    // Every node, in ptList order, is marshalled and concatenated. That order
                    // (header before its cells) is what the device receives.
                    var agent = new MemoryStream();
                    foreach (var item in ptList)
                    {
                        byte[] buffer = DeviceDataParse.StructToBytes(item);

                        BaseParseUtility.WriteObject(agent, buffer);
                    }

                    // The CRC covers only the concatenated node bytes, not the count and CRC
                    // fields written in front of them.
                    var agentCrc = CheckCodeAlgorithmHelper.CRC16AC(agent.ToArray());
                    var agentFile = new MemoryStream();
                    // The agent block layout is node count (ushort), then CRC, then node data.
                    // Only node counts up to 65535 fit the count field.
                    BaseParseUtility.WriteObject(agentFile, BitConverter.GetBytes((ushort)ptList.Count));
                    BaseParseUtility.WriteObject(agentFile, BitConverter.GetBytes(agentCrc));
                    BaseParseUtility.WriteObject(agentFile, agent.ToArray());

                    #endregion

                    // This block is what OnDownloadSNMPData later splits into 512-byte chunks.
                    var data = agentFile.ToArray();

                    var deviceHandle = IntPtr.Zero;
                    var udpHandle = IntPtr.Zero;

                    // The device handle is created from the model and MAC address. If that fails,
                    // the callback reports false and nothing is sent.
                    deviceHandle = KonNaDAPI.CreateNetworkDeviceW(info.ModelId, IntPtr.Zero, info.MACAddress);
                    if (!KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                    {
                        TestHelper.OutputMsg("下载SNMP配置失败，原因：创建设备对象失败，返回句柄为：" + deviceHandle.ToString(), true);
                        if (action != null)
                        {
                            action(false, "");
                        }
                        return;
                    }
                    // The UDP connection needs both ports and the device IP. If it fails, the
                    // already-open device handle is closed before reporting.
                    udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, info.IPAddress, 0);
                    if (!KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                    {
                        KonNaDAPI.CloseKndHandle(deviceHandle);
                        TestHelper.OutputMsg("下载SNMP配置失败，原因：创建通讯对象失败，返回句柄为：" + udpHandle.ToString(), true);
                        if (action != null)
                        {
                            action(false, "");
                        }
                        return;
                    }

                    // From here the work continues on thread-pool threads. The root OID goes
                    // first; only on success does the chunked point data follow.
                    OnDownloadRootOIDData(udpHandle, deviceHandle, rootOid, rootResult =>
                    {
                        if (!rootResult)
                        {
                            KonNaDAPI.CloseKndHandle(deviceHandle);
                            KonNaDAPI.CloseKndHandle(udpHandle);
                            if (action != null)
                            {
                                action(false, "");
                            }
                            return;
                        }
                        // Point data starts at offset 0. Only after its final verify step succeeds
                        // does the expression stage begin.
                        OnDownloadSNMPData(udpHandle, deviceHandle, data, 0, result =>
                        {
                            if (result)
                            {
                                // The prepare command runs synchronously on the current pool
                                // thread. It is sent even when converList is empty, in which case
                                // DownloadConver reports success at once.
                                if (StartDownloadConver(udpHandle, deviceHandle, converList))
                                {
                                    // Both handles are closed only after the whole batch chain has
                                    // finished, whatever its result, and the batch result is what
                                    // the caller receives.
                                    DownloadConver(udpHandle, deviceHandle, converList, 0, (converResult, msg) =>
                                    {
                                        KonNaDAPI.CloseKndHandle(deviceHandle);
                                        KonNaDAPI.CloseKndHandle(udpHandle);
                                        if (action != null)
                                        {
                                            action(converResult, "");
                                        }
                                    });
                                }
                                else
                                {
                                    // A failed prepare command ends the sequence, and the handles
                                    // are closed before the callback so the caller sees a finished
                                    // state.
                                    KonNaDAPI.CloseKndHandle(deviceHandle);
                                    KonNaDAPI.CloseKndHandle(udpHandle);
                                    if (action != null)
                                    {
                                        action(false, "");
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                // result is false here, so the caller receives false after both
                                // handles are closed.
                                KonNaDAPI.CloseKndHandle(deviceHandle);
                                KonNaDAPI.CloseKndHandle(udpHandle);
                                if (action != null)
                                {
                                    action(result, "");
                                }
                            }
                        });
                    });
                }
                catch (Exception ex)
                {
                    // Parse errors are logged in full, and the caller gets a short localized-free
                    // failure text instead of the exception.
                    TestHelper.OutputMsg("解析SNMP配置文件出错：" + ex.ToString(), true);
                    if (action != null)
                        action(false, "解析SNMP配置文件失败!");
                }
            }
        }

        /// <summary>
        /// Announces how many expressions will follow and waits synchronously, up to 5000 ms, for
        /// the device reply. Returns true only when the call succeeds and the reply's first int is
        /// 0.
        /// </summary>
        private bool StartDownloadConver(IntPtr udpHandle, IntPtr deviceHandle, List<SnmpPointConver> list)
        {
            var os = new MemoryStream();
            // The count is written as an int here, while DownloadConver writes it as UInt16.
            BaseParseUtility.WriteObject(os, list.Count);
            bool isSucceed = false;
            TestHelper.OutputMsg("开始发送准备下载表达式命令，数量：" + list.Count.ToString(), true);
            var requestData = os.ToArray();
            var outBuffer = new byte[100];
            var outSize = outBuffer.Length;
            // outSize goes in as the buffer capacity and comes back as the reply length. The reply
            // is read only when at least four bytes arrived.
            if (KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 65344, requestData, requestData.Length, 65345, outBuffer, ref outSize, 5000) == 0)
            {
                if (outSize >= 4)
                {
                    int nRes = BitConverter.ToInt32(outBuffer, 0);
                    if (nRes == 0)
                        isSucceed = true;
                    TestHelper.OutputMsg(string.Format("准备下载表达式命令返回，结果：" + nRes.ToString(), 0), true);
                }
                else
                {
                    TestHelper.OutputMsg(string.Format("准备下载表达式命令失败，响应数据长度：" + outSize.ToString(), 0), true);
                }
            }
            else
            {
                TestHelper.OutputMsg(string.Format("准备下载表达式命令失败", 0), true);

            }
            return isSucceed;
        }

        /// <summary>
        /// Sends expressions in batches of up to 20 and calls itself with the advanced index after
        /// each accepted batch. Once index reaches the list end, it reports success; the first
        /// rejected or failed batch reports false with any error code text.
        /// </summary>
        private void DownloadConver(IntPtr udpHandle, IntPtr deviceHandle, List<SnmpPointConver> list, int index, Action<bool, string> action)
        {
            // This is the end of the recursion; it also handles an empty list on the very first
            // call.
            if (list.Count <= index)
            {
                if (action != null)
                {
                    action(true, "");
                }
                return;
            }

            // The batch holds at most 20 records starting at index. With 45 records, the calls
            // send 20, 20 and 5 at indexes 0, 20 and 40, and the fourth call, at 45, reports
            // success.
            var tempList = new List<SnmpPointConver>();
            for (int i = index; i < list.Count; i++)
            {
                tempList.Add(list[i]);
                if (tempList.Count >= 20)
                    break;
            }
            // The index is advanced before sending, so the recursive call resumes right after this
            // batch.
            index = index + tempList.Count;

            var os = new MemoryStream();
            // Every batch carries the total count and its own count as UInt16, followed by the
            // marshalled records.
            BaseParseUtility.WriteObject(os, (UInt16)list.Count);
            BaseParseUtility.WriteObject(os, (UInt16)tempList.Count);
            foreach (var item in tempList)
            {
                byte[] buffer = DeviceDataParse.StructToBytes(item);

                BaseParseUtility.WriteObject(os, buffer);
            }
            var requestData = os.ToArray();
            var outBuffer = new byte[100];
            var outSize = outBuffer.Length; ;
            var isSucceed = false;
            var strMsg = "";
            TestHelper.OutputMsg("开始下载表达式，数量：" + tempList.Count.ToString() + " 数据：" + BitConverter.ToString(requestData), true);
            if (KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 65346, requestData, requestData.Length, 65347, outBuffer, ref outSize, 5000) == 0)
            {
                // A successful reply needs eight bytes: a result code followed by the device's
                // count of accepted records, which is only logged.
                if (outSize >= 8)
                {
                    var response = BitConverter.ToInt32(outBuffer, 0);
                    var succesCount = 0;
                    if (response == 0)
                    {
                        isSucceed = true;
                        succesCount = BitConverter.ToInt32(outBuffer, 4);
                    }
                    else
                    {
                        strMsg = "错误码：" + response.ToString();
                    }
                    TestHelper.OutputMsg(string.Format("下载表达式返回，结果：" + response.ToString() + " 成功数量：" + succesCount.ToString(), 0), true);
                }
                else
                {
                    TestHelper.OutputMsg(string.Format("下载表达式失败，响应数据长度：" + outSize.ToString(), 0), true);
                }
            }
            else
            {
                TestHelper.OutputMsg(string.Format("下载表达式失败", 0), true);

            }
            // Recursion happens synchronously on the same thread, so the depth is one level per
            // batch of 20.
            if (isSucceed)
            {
                DownloadConver(udpHandle, deviceHandle, list, index, action);
                return;
            }
            else
            {
                if (action != null)
                {
                    action(isSucceed, strMsg);
                }
            }
        }

        /// <summary>
        /// Encodes a textual value into a fixed 8-byte buffer. The buffer is zero-padded, or all
        /// zeros when the value is blank, fails to convert or its type is not handled.
        /// </summary>
        private byte[] GetPointValue(int pointIndex, int devicePointType, int snmpType, string value)
        {
            // The result is always eight bytes, even when the conversion yields fewer, such as
            // four for int or float.
            var newArray = new byte[8];
            try
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    byte[] valueBuffer = new byte[8];
                    // Point index 0 is handled apart from the device point type: snmpType 2 means
                    // a number, and anything else means text.
                    if (pointIndex == 0)
                    {
                        if (snmpType == 2)
                        {
                            // The value is parsed as double and truncated toward zero, so "12.7"
                            // becomes 12, stored as a 4-byte int.
                            valueBuffer = BitConverter.GetBytes((int)Convert.ToDouble(value));
                        }
                        else
                        {
                            // Text is encoded as GBK and cut to the first eight bytes; a longer
                            // string loses its tail.
                            var b = Encoding.GetEncoding("GBK").GetBytes(value);
                            var len = b.Length;
                            if (b.Length > 8) len = 8;
                            Array.Copy(b, valueBuffer, len);
                        }
                    }
                    else
                    {
                        // All numeric paths parse through double first, so integers beyond its
                        // exact range (above 2^53) may lose precision before the cast.
                        var longValue = Convert.ToDouble(value);
                        // Each case picks the binary width and type written. A device point type
                        // not listed leaves valueBuffer as eight zero bytes.
                        switch (devicePointType)
                        {
                            case 20:
                                {
                                    valueBuffer = BitConverter.GetBytes((int)longValue);
                                    break;
                                }
                            case 21:
                                {
                                    valueBuffer = BitConverter.GetBytes((float)longValue);
                                    break;
                                }
                            case 22:
                                {
                                    valueBuffer = BitConverter.GetBytes((int)longValue);
                                    break;
                                }
                            case 805:
                                {
                                    valueBuffer = BitConverter.GetBytes(longValue);
                                    break;
                                }
                            case 803:
                                {
                                    valueBuffer = BitConverter.GetBytes((uint)longValue);
                                    break;
                                }
                            case 801:
                                {
                                    valueBuffer = BitConverter.GetBytes((long)longValue);
                                    break;
                                }
                            case 804:
                                {
                                    valueBuffer = BitConverter.GetBytes((ulong)longValue);
                                    break;
                                }
                        }
                    }
                    // Every encoding above yields at most eight bytes, so the copy fits into
                    // newArray.
                    Array.Copy(valueBuffer, newArray, valueBuffer.Length);
                }
            }
            catch (Exception ex)
            {
                // Conversion errors are only logged; the caller still receives the zeroed buffer
                // and the download continues.
                TestHelper.OutputMsg("转换SNMP点值出错：" + ex.ToString(), true);
            }
            return newArray;
        }

        /// <summary>
        /// Sends the agent block in chunks of at most 512 bytes on a pool thread. Each request
        /// carries the total length, the chunk offset, the chunk length and the chunk bytes. After
        /// the last chunk is accepted, a verify command is sent, and its result is the callback
        /// value.
        /// </summary>
        private void OnDownloadSNMPData(IntPtr udpHandle, IntPtr deviceHandle, byte[] data, int offset, Action<bool> action)
        {
            // Runs off the calling thread, so the callback executes on a thread-pool thread.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                TestHelper.OutputMsg(string.Format("开始下载SNMP配置数据，总数据长度：{0}", data.Length), true);
                try
                {
                    // The loop ends only through the breaks below; progress is kept in offset, not
                    // in i.
                    for (var i = 0; i < data.Length;)
                    {
                        byte[] bOid = null;
                        // A chunk is 512 bytes while more than that remains, and the remainder
                        // otherwise. For 1100 bytes, the chunks are 512 at 0, 512 at 512 and 76 at
                        // 1024.
                        if (data.Length > offset + 512)
                        {
                            bOid = new byte[512];
                            Array.Copy(data, offset, bOid, 0, bOid.Length);
                        }
                        else
                        {
                            bOid = new byte[data.Length - offset];
                            Array.Copy(data, offset, bOid, 0, bOid.Length);
                        }

                        var outBuffer = new byte[100];
                        var outSize = outBuffer.Length;
                        var isSucceed = false;


                        TestHelper.OutputMsg(string.Format("下载SNMP配置数据，偏移：{0} 数据长度：{1}", offset, bOid.Length), true);

                        var requestData = new MemoryStream();

                        // The header fields let the device place each chunk and know when the
                        // whole block has arrived.
                        BaseParseUtility.WriteObject(requestData, data.Length);
                        BaseParseUtility.WriteObject(requestData, offset);
                        BaseParseUtility.WriteObject(requestData, bOid.Length);
                        BaseParseUtility.WriteObject(requestData, bOid);
                        // offset moves past the chunk before the send, so it already points at the
                        // next chunk when the loop continues.
                        offset = offset + bOid.Length;

                        bOid = requestData.ToArray();

                        if (KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 65314, bOid, bOid.Length, 65315, outBuffer, ref outSize, 5000) == 0)
                        {
                            if (outSize >= 4)
                            {
                                int nRes = BitConverter.ToInt32(outBuffer, 0);
                                if (nRes == 0)
                                    isSucceed = true;
                                TestHelper.OutputMsg(string.Format("下载SNMP配置数据返回，结果：" + nRes.ToString(), 0), true);
                            }
                            else
                            {
                                TestHelper.OutputMsg(string.Format("下载SNMP配置数据失败，响应数据长度：" + outSize.ToString(), 0), true);
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg(string.Format("下载SNMP配置数据失败", 0), true);

                        }

                        // A chunk counts as accepted only when the protocol call succeeded and the
                        // reply's first int is 0.
                        if (isSucceed)
                        {
                            // When offset reaches the total length, all data has been sent; an
                            // empty verify request then decides the final result.
                            if (offset >= data.Length)
                            {
                                bOid = new byte[0];
                                isSucceed = false;
                                // isSucceed was reset just above, so a failed verify call or a
                                // short reply reports false.
                                if (KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 65316, bOid, bOid.Length, 65317, outBuffer, ref outSize, 5000) == 0)
                                {
                                    if (outSize >= 4)
                                    {
                                        var nRes = BitConverter.ToInt32(outBuffer, 0);
                                        if (nRes == 0)
                                            isSucceed = true;
                                        TestHelper.OutputMsg(string.Format("校验SNMP配置数据返回，结果：" + nRes.ToString(), 0), true);
                                    }
                                    else
                                    {
                                        TestHelper.OutputMsg(string.Format("校验SNMP配置数据失败，响应数据长度：" + outSize.ToString(), 0), true);
                                    }
                                }
                                if (action != null)
                                    action.Invoke(isSucceed);
                                break;
                            }
                            continue;
                        }
                        else
                        {
                            // Any rejected chunk stops the transfer at once and reports false;
                            // chunks are not retried.
                            if (action != null)
                                action.Invoke(false);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions inside the worker are logged and turned into a false callback.
                    TestHelper.OutputMsg("下载SNMP配置数据出错：" + e.ToString(), true);
                    if (action != null)
                        action.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Sends the whole root OID frame in one request on a pool thread. The callback gets true
        /// only when the call succeeds and the reply starts with a 0 result.
        /// </summary>
        private void OnDownloadRootOIDData(IntPtr udpHandle ,  IntPtr deviceHandle ,  byte[] rootData , Action<bool> action )
        {
            // The frame is small enough to go in one request; its full bytes are logged in hex
            // before sending.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                TestHelper.OutputMsg(string.Format("开始下载根OID数据，总数据长度：{0} 数据：{1}", rootData.Length , BitConverter.ToString(rootData) ), true);
                try
                {
                    var outBuffer = new byte[100];
                    var outSize = outBuffer.Length;
                    var isSucceed = false;
                    // nRes stays -1 in the log when the reply is shorter than four bytes, and that
                    // case counts as failure.
                    if ( KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 65330, rootData, rootData.Length, 65331, outBuffer, ref outSize, 5000) == 0)
                    {
                        int nRes = -1;
                        if ( outSize >= 4 )
                        {
                            nRes = BitConverter.ToInt32(outBuffer, 0);
                            if (nRes == 0)
                                isSucceed = true;
                        }
                        TestHelper.OutputMsg(string.Format("下载根OID数据返回，结果：{0}" , nRes ) , true);
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("下载根OID数据失败"), true);

                    }

                    // The callback is invoked exactly once on normal completion, with the success
                    // flag computed above.
                    if (action != null)
                        action.Invoke(isSucceed);
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg("下载根OID数据出错：" + e.ToString(), true);
                    if (action != null)
                        action.Invoke(false);
                }
            } );
        }
    }
}
