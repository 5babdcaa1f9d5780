/*
 * Builds and parses the fixed 40-byte message head: ten 4-byte fields marshalled to and from the
 * private TransferHead struct. The head starts with the FIX_HEAD marker and ends with the body
 * length at offset 36. ToBytes copies the properties into the struct and marshals it into a byte
 * array. ParseHead does the reverse and returns null for input of the wrong length or marker. Bit
 * 31 of MsgOrder, EncryptionFlag and ZipFlag serves as the flag read by HasFollowMsg, EncryptedMsg
 * and ZippedMsg.
 */
using System;
using System.Runtime.InteropServices;
using WelneTro;
using WelneTro.Communication;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class WSMessageHead : MessageBagHead
    {
        #region 报文头数据结构
        /// <summary>
        /// Field order defines the wire layout. With the default sequential struct layout, ten
        /// 4-byte fields give 40 bytes, which matches MSG_HEAD_LENGTH, and put bodyLength at offset
        /// 36. Values are copied straight from memory, so they use the machine's native byte order.
        /// Reordering or adding fields shifts both the size and the offset.
        /// </summary>
        private struct TransferHead
        {
            public int fixedHead;
            public float version;
            public int encryptionFlag;
            public int zipFlag;
            public uint loginFlag;
            public int msgOrder;
            public int orderID;
            public int messageID;
            public int resultCode;
            public int bodyLength;
        }

        #endregion

        /// <summary>
        /// Every valid head must begin with this value. ParseHead rejects any other first field.
        /// </summary>
        public const int FIX_HEAD = 195755777;
        public const int MSG_HEAD_LENGTH = 40;
        /// <summary>
        /// Size of the check code that WSMessageBag.ToBytes appends after the body.
        /// </summary>
        public const int CHECK_CODE_LENGTH = 4;
        public const float VERSION = 1.0f;

        public WSResultCode ResultCode { get; set; }

        public override bool HasFollowMsg
        {
            get
            {
                // True when bit 31 of MsgOrder is set, meaning MsgOrder is negative. The setter
                // discards its value, so this flag changes only through MsgOrder.
                return (MsgOrder & 0x80000000) == 0x80000000;
            }
            set
            {

            }
        }
        /// <summary>
        /// 是否被加密过
        /// </summary>
        public bool EncryptedMsg
        {
            get
            {
                return (EncryptionFlag & 0x80000000) == 0x80000000;
            }
        }
        /// <summary>
        /// 是否被压缩过
        /// </summary>
        public bool ZippedMsg
        {
            get
            {
                return (ZipFlag & 0x80000000) == 0x80000000;
            }
        }
        /// <summary>
        /// 是否是加密消息(0x80000000 加密 其他否)
        /// </summary>
        public int EncryptionFlag { get; set; }
        /// <summary>
        /// 是否是压缩消息(0x80000000 压缩 其他否)
        /// </summary>
        public int ZipFlag { get; set; }
        /// <summary>
        /// 是否是登录请求
        /// </summary>
        public uint LoginFlag { get; set; }

        public WSMessageHead(int messageID)
            : base(messageID)
        {
            // New heads start as OK, so BodyToBytes and ParseBody run their parsers unless an
            // error code is set later.
            this.ResultCode = WSResultCode.OK;
        }

        public override int BodyLengthOffSet
        {
            get
            {
                // Nine 4-byte fields precede bodyLength in TransferHead: 9 × 4 = 36.
                return 36;
            }
        }

        public override bool IsSucceeded
        {
            get
            {
                return this.ResultCode.IsOK();
            }
        }

        public override byte[] ToBytes()
        {
            TransferHead transferHead = new TransferHead();
            transferHead.fixedHead = FIX_HEAD;
            transferHead.version = VERSION;
            transferHead.encryptionFlag = EncryptionFlag;
            transferHead.zipFlag = ZipFlag;
            transferHead.loginFlag = LoginFlag;
            transferHead.msgOrder = this.MsgOrder;
            transferHead.orderID = this.OrderID;
            transferHead.messageID = this.MsgID;
            // Stored as the enum's int value. Error codes have bit 31 set, so they appear as
            // negative ints on the wire.
            transferHead.resultCode = (int)ResultCode;
            transferHead.bodyLength = this.BodyLength;

            byte[] pwDataBlock = new byte[MSG_HEAD_LENGTH];
            // Unmanaged buffer of exactly 40 bytes, freed in the finally block even if marshalling
            // throws.
            IntPtr intPtr = Marshal.AllocHGlobal(MSG_HEAD_LENGTH);

            try
            {
                Marshal.StructureToPtr(transferHead, intPtr, true);
                Marshal.Copy(intPtr, pwDataBlock, 0, pwDataBlock.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }

            return pwDataBlock;
        }

        /// <summary>
        /// Returns null, after logging, in three cases: null input, input not exactly 40 bytes
        /// long, or a first field different from FIX_HEAD. Otherwise it returns a new head with
        /// every field copied from the bytes.
        /// </summary>
        public static unsafe WSMessageHead ParseHead(byte[] bytes)
        {
            WSMessageHead head;
            WSMessageHead msgHead = null;
            if (bytes != null)
            {
                if (bytes.Length == MSG_HEAD_LENGTH)
                {
                    int fixHead;
                    float version;
                    int encryptionFlag, zipFlag;
                    uint loginFlag; ;
                    int msgOrder, bodyLength, orderID, messageID, resultCode;
                    TransferHead transferHead;
                    // Pins the array so PtrToStructure can read the 40 bytes in place without the
                    // garbage collector moving them. This is why the method is marked unsafe.
                    fixed (byte* intPtr = bytes)
                    {
                        transferHead = (TransferHead)Marshal.PtrToStructure((IntPtr)intPtr, typeof(TransferHead));
                    }

                    fixHead = transferHead.fixedHead;
                    if (fixHead == FIX_HEAD)
                    {
                        version = transferHead.version;
                        encryptionFlag = transferHead.encryptionFlag;
                        zipFlag = transferHead.zipFlag;
                        loginFlag = transferHead.loginFlag;
                        msgOrder = transferHead.msgOrder;
                        orderID = transferHead.orderID;
                        messageID = transferHead.messageID;
                        resultCode = transferHead.resultCode;
                        bodyLength = transferHead.bodyLength;


                        // The constructor sets the message ID and an OK result code, and the
                        // received code then overwrites that OK.
                        head = new WSMessageHead(messageID);
                        head.Version = version;
                        head.EncryptionFlag = encryptionFlag;
                        head.ZipFlag = zipFlag;
                        head.LoginFlag = loginFlag;
                        head.MsgOrder = msgOrder;
                        head.OrderID = orderID;
                        // Any int casts to WSResultCode without error. IsOK later judges it only
                        // by bit 31.
                        head.ResultCode = (WSResultCode)resultCode;
                        head.BodyLength = bodyLength;
                        msgHead = head;
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("消息协议头不正确, 收到的协议头: {0:X}", fixHead), true);
                    }
                }
                else
                {
                    TestHelper.OutputMsg(
                        string.Format("消息头组包里数据字节长度不等于消息头固有长度, 数据长度: {0}; 消息头固有长度: {1}",
                        bytes.Length, WSMessageHead.MSG_HEAD_LENGTH), true);
                }
            }
            else
            {
                TestHelper.OutputMsg("消息头组包里数据字节为空", true);
            }
            return msgHead;
        }
    }
}
