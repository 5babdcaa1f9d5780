/*
 * Defines the fixed 24-byte message header and converts it to and from bytes with BitConverter, so
 * multi-byte fields use the machine's byte order. ToBytes writes seven fields in sequence:
 * identifier, protocol id, OrderID, ReservesID1, CommandID, ReservesID2 and DataLength. Parse
 * skips the first eight bytes and reads OrderID, StatusID, CommandID, ErrorCode and DataLength at
 * the same offsets, so the slots filled from the two reserve fields are read back as status and
 * error code. Parse serves as the packager's header checker, where a null result counts as a bad
 * header.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;

using LanraBex.Helper;

namespace LanraBex.Message
{
    /// <summary>
    /// 消息包头
    /// </summary>
    public class MessageHead
    {
        public MessageHead() { }

        /// <summary>
        /// 头长度
        /// </summary>
        public static readonly int HeadLength=24;

        /// <summary>
        /// 头标识
        /// </summary>
        public static readonly int FixedHeadID = 0x44FF00BB;
        /// <summary>
        /// 包版本Id
        /// </summary>
        public static readonly int CurrentProtocolID = 0x00000001;

        #region 属性
        
        #region 请求命令

        /// <summary>
        /// Occupies bytes 8–9 in both ToBytes and Parse; the communicator matches replies to
        /// pending requests by this value.
        /// </summary>
        private ushort m_OrderID;

        /// <summary>
        /// 事务编号
        /// </summary>        
        public ushort OrderID
        {
            get { return m_OrderID; }
            set { m_OrderID = value; }
        }

        /// <summary>
        /// Filled only by Parse, from bytes 10–11; ToBytes puts ReservesID1 in that slot instead.
        /// </summary>
        private ushort m_StatusID;

        /// <summary>
        /// 状态编号
        /// </summary>        
        public ushort StatusID
        {
            get { return m_StatusID; }
            set { m_StatusID = value; }
        }

        private ushort m_ReservesID1;

        /// <summary>
        /// 预设定项
        /// </summary>
        public ushort ReservesID1
        {
            get { return m_ReservesID1; }
            set { m_ReservesID1 = value; }
        }

        /// <summary>
        /// Written by ToBytes to bytes 16–19, the slot that Parse reads as ErrorCode.
        /// </summary>
        private int m_ReservesID2;

        /// <summary>
        /// 预设定项
        /// </summary>
        public int ReservesID2
        {
            get { return m_ReservesID2; }
            set { m_ReservesID2 = value; }
        }

        private int m_CommandID;

        /// <summary>
        /// 指令号
        /// </summary>        
        public int CommandID
        {
            get { return m_CommandID; }
            set { m_CommandID = value; }
        } 

        #endregion     

        #region 应答数据包新增字段
        /// <summary>
        /// 包体数据长度
        /// </summary>
        private int m_DataLength;
        /// <summary>
        /// Bytes 20–23; the communicator's body length parser adds 4 to it for the trailing check
        /// code, so DataLength 10 means 14 body bytes follow the header.
        /// </summary>
        public int DataLength
        {
            get { return m_DataLength; }
            set { m_DataLength = value; }
        }

        private ResponseResult m_ErrorCode;
        /// <summary>
        /// 错误代码,当应答包时用
        /// </summary>
        public ResponseResult ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }

        #endregion

        #endregion

        /// <summary>
        /// 反转换成数据包
        /// </summary>
        public byte[] ToBytes()
        {
            //创建MemoryStream对象
            MemoryStream memStream = new MemoryStream(HeadLength);

            //定义标识位
            var fixedHeadIDArray = BitConverter.GetBytes(FixedHeadID);
            //定义包版本号
            var protocolIDArray = BitConverter.GetBytes(CurrentProtocolID);
            // ushort fields give 2 bytes and int fields 4, so the seven writes total 4+4+2+2+4+4+4
            // = 24 bytes, equal to HeadLength.
            var orderIDArray = BitConverter.GetBytes(m_OrderID);
            var reservesID1Array = BitConverter.GetBytes(m_ReservesID1);
            var commandIDArray = BitConverter.GetBytes(m_CommandID);
            var reservesID2Array = BitConverter.GetBytes(m_ReservesID2);
            var dataLengthArray = BitConverter.GetBytes(m_DataLength);

            //将标识写入数据流
            memStream.Write(fixedHeadIDArray, 0, fixedHeadIDArray.Length);
            memStream.Write(protocolIDArray, 0, protocolIDArray.Length);
            memStream.Write(orderIDArray, 0, orderIDArray.Length);
            memStream.Write(reservesID1Array, 0, reservesID1Array.Length);
            memStream.Write(commandIDArray, 0, commandIDArray.Length);
            memStream.Write(reservesID2Array, 0, reservesID2Array.Length);
            memStream.Write(dataLengthArray, 0, dataLengthArray.Length);

            //返回
            return memStream.ToArray();
        }

        /// <summary>
        /// 从字节数组中恢复出包
        /// </summary>
        /// <param name="data">包含此包的字节数组</param>
        public static MessageHead Parse(byte[] data)
        {
            try
            {
                //返回值
                MessageHead head = new MessageHead();
                // Offsets 0–7 hold the identifier and protocol id; they are skipped here and not
                // compared with FixedHeadID or CurrentProtocolID.
                int startPos = 8;

                #region 解析包中的数据

                head.OrderID = BitConverter.ToUInt16(data, startPos);
                startPos += 2;
                head.StatusID = BitConverter.ToUInt16(data, startPos);
                startPos += 2;
                head.CommandID = BitConverter.ToInt32(data, startPos);
                startPos += 4;
                // An enum cast accepts any int, so an undefined error value still yields a
                // ResponseResult.
                head.ErrorCode = (ResponseResult)BitConverter.ToInt32(data, startPos);
                startPos += 4;
                head.DataLength = BitConverter.ToInt32(data, startPos);

                #endregion

                return head;
            }
            catch
            {
                // A null or too short array makes BitConverter throw; returning null lets the
                // packager report the header as failed instead of the exception escaping.
                return null;
            }
        }
    }
}
