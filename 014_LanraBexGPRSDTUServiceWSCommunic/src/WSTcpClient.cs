/*
 * TCP client for this protocol. It sets up the base class's message packager to cut incoming bytes
 * into 40-byte heads, bodies and 4-byte trailing check codes, then builds WSMessageBag objects
 * from them. The packager uses HeadChecker to parse the head, BodyLengthParser to learn how many
 * bytes follow it, and MessageChecker to compare check codes. A packaging failure closes the
 * connection. ParseMessageBag turns an exception during body parsing into an UnvalidMsg result
 * code instead of letting it propagate.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using WelneTro;
using WelneTro.Communication;
using WelneTro.Communication.CheckCodeAlgorithm;
using WelneTro.Communication.Sockets;
using WelneTro.DataSerialization;
using WelneTro.MessagePackaging;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class WSTcpClient : TcpClient<WSMessageHead, WSMessageBag>
    {
        protected WSTcpClient(Socket socket)
            : base(socket)
        {
            this.AutoReconnectEnabled = false;
        }

        public WSTcpClient(string ipAddress, int port)
            : base(ipAddress, port, SocketImpMode.ListenAsync)
        {
            this.AutoReconnectEnabled = false;
        }

        protected override void InitMessagePacker()
        {
            // Matches the framing written by WSMessageBag.ToBytes: a 40-byte head, then the body,
            // then a 4-byte check code at the tail.
            InitMessagePacker(WSMessageHead.MSG_HEAD_LENGTH, WSMessageHead.CHECK_CODE_LENGTH, CheckCodePosition.Tail);
            this.MessagePackager.PackageFailed += MessagePackager_PackageFailed;
            this.MessagePackager.HeadChecker = this.HeadChecker;
            this.MessagePackager.BodyLengthParser = this.BodyLengthParser;
            this.MessagePackager.MessageChecker = this.MessageChecker;
        }

        private void MessagePackager_PackageFailed(object sender, MessagePackageEventArgs e)
        {
            // Closes the connection first, then logs the packager's reason.
            this.Close();
            TestHelper.OutputMsg(string.Format("因打包失败主动断开客户端的连接, 原因: {0}", e.PackageLog), true);
        }

        protected override bool FireMessageBagCallBackOnMainThreadWhenTimeout
        {
            get
            {
                return false;
            }
        }

        #region 消息收发成功时对消息的验证设置

        private WSMessageHead HeadChecker(byte[] messageHeadInBytes)
        {
            // Returns null for a head that ParseHead rejects for its length or marker.
            return WSMessageHead.ParseHead(messageHeadInBytes);
        }

        private int BodyLengthParser(WSMessageHead msgHead)
        {
            int bodyLength = 0;
            if (msgHead != null)
            {
                // The count includes the 4 check-code bytes, so a head with BodyLength 100 asks
                // for 104 more bytes. A null head gives 0.
                bodyLength = msgHead.BodyLength + WSMessageHead.CHECK_CODE_LENGTH;
            }
            return bodyLength;
        }

        private bool MessageChecker(byte[] messageBytes, byte[] checkCodeBytes)
        {
            bool isSuccess = false;
            // Returns false without logging when the message is shorter than a head or the check
            // code is not exactly 4 bytes.
            if ((messageBytes != null && messageBytes.Length >= WSMessageHead.MSG_HEAD_LENGTH) &&
                (checkCodeBytes != null && checkCodeBytes.Length == WSMessageHead.CHECK_CODE_LENGTH))
            {
                int offSet = 0;
                // Recomputes the same Sum that WSMessageBag.ToBytes writes after the body, and
                // compares it with the received 4 bytes.
                uint msgCheckCode = CheckCodeAlgorithmHelper.Sum(messageBytes);
                uint dataCheckCode = BaseParseUtility.ReadUInt32(checkCodeBytes, ref offSet);
                isSuccess = (msgCheckCode == dataCheckCode);
                if (!isSuccess)
                {
                    WelneTro.TestHelper.OutputMsg(string.Format("验证校验码出错!(计算的校验码: {0:X};接收的校验码: {1:X})",
                        msgCheckCode, dataCheckCode), true);
                }
            }
            return isSuccess;
        }

        #endregion

        #region 报文体解析

        protected override WSMessageBag ParseMessageBag(WSMessageHead messageHead, byte[] bodyByteArray, byte[] checkCodeArray)
        {
            WSMessageBag msgBag = null;
            if (messageHead != null)
            {
                // The bag keeps the received head. A head already carrying an error code leaves
                // MessageData empty, because ParseBody then skips its parser.
                msgBag = new WSMessageBag(messageHead);
                try
                {
                    msgBag.ParseBody(bodyByteArray);
                }
                catch (Exception ex)
                {
                    WelneTro.TestHelper.OutputMsg(string.Format("解析消息(0x:{1})出错, 原因: {0}", ex.Message,messageHead.MsgID), true);
                    // Any values parsed before the exception stay in MessageData. Only the result
                    // code marks the failure.
                    msgBag.MessageBagHead.ResultCode = WSResultCode.UnvalidMsg;
                }
            }
            return msgBag;
        }

        #endregion
    }
}
