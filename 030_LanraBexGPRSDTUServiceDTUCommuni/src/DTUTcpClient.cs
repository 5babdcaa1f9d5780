/*
 * Adapts the generic TCP client to the DTU frame: a 16-byte head, a body whose length the head
 * declares, and a two-byte check code at the tail. The message packager calls HeadChecker to parse
 * each head and BodyLengthParser to learn how many bytes follow it. It then calls MessageChecker
 * to verify the CRC16AC code, and ParseMessageBag turns the pieces into a DTUMessageBag. A
 * packaging failure closes the connection.
 */
using System;
using WelneTro;
using WelneTro.Communication.Sockets;
using System.Net.Sockets;
using WelneTro.Communication;
using WelneTro.MessagePackaging;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU的客户端包 
    /// </summary>
    public class DTUTcpClient : TcpClient<DTUMessageHead, DTUMessageBag>
    {
        /// <summary>
        /// DTUTcpClient 的构造函数
        /// </summary>
        /// <param name="socket">需要托管的 Socket 对象</param>
        protected DTUTcpClient(Socket socket)
            : base(socket)
        {
            // Both constructors turn automatic reconnection off.
            AutoReconnectEnabled = false;
        }

        /// <summary>
        /// DTU的客户端构造函数
        /// </summary>
        /// <param name="ipAddress">要连接的IP地址</param>
        /// <param name="port">要连接的端口</param>
        public DTUTcpClient(String ipAddress, int port)
            : base(ipAddress, port, SocketImpMode.BeginAccept)
        {
            AutoReconnectEnabled = false;
        }

        /// <summary>
        /// 初始化化分包对像
        /// </summary>
        protected override void InitMessagePacker()
        {
            // The value 16 matches the head size DTUMessageBag.ParseFromBytes assumes, and 2
            // matches the check-code length MessageChecker requires.
            InitMessagePacker(16, 2, CheckCodePosition.Tail);
            MessagePackager.PackageFailed += MessagePackager_PackageFailed;
            MessagePackager.HeadChecker = HeadChecker;
            MessagePackager.BodyLengthParser = BodyLengthParser;
            MessagePackager.MessageChecker = MessageChecker;
        }
        
        /// <summary>
        /// 分包事件
        /// </summary>
        /// <param name="sender">事件句柄</param>
        /// <param name="e">事件参数</param>
        void MessagePackager_PackageFailed(object sender, MessagePackageEventArgs e)
        {
            // The connection is closed first and the reason is logged after.
            Close();
            TestHelper.OutputMsg(string.Format("因打包失败主动断开客户端的连接, 原因: {0}", e.PackageLog), true);
        }

        /// <summary>
        /// 超时后在主线程触发
        /// </summary>
        protected override bool FireMessageBagCallBackOnMainThreadWhenTimeout
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 检测并解析消息头是否正确
        /// </summary>
        /// <param name="messageHeadInBytes"></param>
        /// <returns></returns>
        private DTUMessageHead HeadChecker(byte[] messageHeadInBytes)
        {
            // ParseHead may return null; BodyLengthParser then returns 0 for that head.
            return DTUMessageHead.ParseHead(messageHeadInBytes);
        }

        /// <summary>
        /// 获取消息体的长度
        /// </summary>
        /// <param name="msgHead"></param>
        /// <returns></returns>
        private int BodyLengthParser(DTUMessageHead msgHead)
        {
            var bodyLen = 0; 
            if(msgHead != null)
            {
                // The + 2 makes the packager read the check code along with the body; for example,
                // BodyLength 5 gives 7 bytes.
                bodyLen = msgHead.BodyLength + 2;
            }
            return bodyLen;
        }

        /// <summary>
        /// 消息的校验检查
        /// </summary>
        /// <param name="messageBytes"></param>
        /// <param name="checkCodeBytes"></param>
        /// <returns></returns>
        private bool MessageChecker(byte[] messageBytes, byte[] checkCodeBytes)
        {
            var wbRet = false;

            // A message shorter than 16 bytes, or a check code that is not exactly 2 bytes, fails
            // without any log line.
            if (messageBytes != null && messageBytes.Length >= 16 &&
                checkCodeBytes != null && checkCodeBytes.Length == 2)
            {
                var offSet = 0;

                // This comparison only succeeds if the CRC covers the same head-plus-body bytes
                // that DTUMessageBag.ToBytes checksums before appending the code.
                var wwCalcCheckCode = CheckCodeAlgorithmHelper.CRC16AC(messageBytes);
                var wwRecCheckCode = BaseParseUtility.ReadUInt16(checkCodeBytes, ref offSet);

                // The subtraction is zero only when the computed and received codes are equal.
                wbRet = (0 == (wwCalcCheckCode - wwRecCheckCode));

                if (!wbRet)
                {
                    TestHelper.OutputMsg(string.Format("验证校验码出错!(计算的校验码: {0:X};接收的校验码: {1:X})", wwCalcCheckCode, wwRecCheckCode), true);
                }
            }
            return wbRet;
        }

        /// <summary>
        /// 在子线程解析消息
        /// </summary>
        /// <param name="messageHead">解析出来的消息头</param>
        /// <param name="bodyByteArray">消息体上字节</param>
        /// <param name="checkCodeArray">校验码的字节</param>
        /// <returns>返回解析后的消息体</returns>
        protected override DTUMessageBag ParseMessageBag(DTUMessageHead messageHead, byte[] bodyByteArray, byte[] checkCodeArray)
        {
            // A null head produces a null bag.
            DTUMessageBag msgBag = null;
            if(messageHead != null)
            {
                msgBag = new DTUMessageBag(messageHead);
                try
                {
                    // Parser exceptions, such as reading past a short body or an invalid date in
                    // MessageBagFF83, are caught here. The bag is still returned, with ResultCode
                    // set to UnvalidMsg.
                    msgBag.ParseBody(bodyByteArray);
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("解析消息(0x:{1})出错, 原因: {0}", ex.Message, messageHead.MsgID), true);
                    msgBag.MessageBagHead.ResultCode = DTUResultCode.UnvalidMsg;
                }
            }

            return msgBag;
        }
    }
}
