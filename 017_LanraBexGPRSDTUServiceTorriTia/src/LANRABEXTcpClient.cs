/*
 * Asynchronous TCP client that frames incoming data with the LANRABEX head and bag types and does
 * not reconnect on its own. InitMessagePacker connects the packager's head-check and body-length
 * callbacks to this class. ParseMessageBag then builds a bag from each head and its body bytes. A
 * packaging failure closes the connection and logs the reason.
 */
using System;
using System.Net.Sockets;
using WelneTro;
using WelneTro.Communication.Sockets;
using WelneTro.MessagePackaging;

namespace LanraBex.GPRSDTUService.TorriTia
{
    public class LANRABEXTcpClient : TcpClient<LANRABEXMessageHead, LANRABEXMessageBag>
    {
        protected LANRABEXTcpClient(Socket socket) : base(socket)
        {
            // Both constructors turn auto-reconnect off, including for clients that wrap an
            // existing socket.
            this.AutoReconnectEnabled = false;
        }
        public LANRABEXTcpClient(string ipAddress, int port)
            : base(ipAddress, port, SocketImpMode.Asynchronous)
        {
            this.AutoReconnectEnabled = false;
        }

        protected override void InitMessagePacker()
        {
            // The packager is set up with zero-valued arguments and no check-code position.
            this.InitMessagePacker(0, 0, CheckCodePosition.None);
            this.MessagePackager.PackageFailed += MessagePackager_PackageFailed;
            this.MessagePackager.HeadChecker = this.HeadChecker;
            this.MessagePackager.BodyLengthParser = this.BodyLengthParser;
        }

        void MessagePackager_PackageFailed(object sender, MessagePackageEventArgs e)
        {
            this.Close();
            TestHelper.OutputMsg(string.Format("因打包失败主动断开客户端的连接, 原因: {0}", e.PackageLog), true);
        }

        protected override bool FireMessageBagCallBackOnMainThreadWhenTimeout
        {
            get { return false; }
        }

        private LANRABEXMessageHead HeadChecker(byte[] messageHeadInBytes)
        {
            return LANRABEXMessageHead.ParseHead(messageHeadInBytes);
        }
        
        private int BodyLengthParser(LANRABEXMessageHead msgHead)
        {
            int length = 0;
            // A null head gives a body length of 0.
            if (msgHead != null)
            {
                length = msgHead.BodyLength;
            }
            return length;
        }

        protected override LANRABEXMessageBag ParseMessageBag(LANRABEXMessageHead messageHead, byte[] bodyByteArray, byte[] checkCodeArray)
        {
            LANRABEXMessageBag msgBag = null;
            if (messageHead != null)
            {
                msgBag = new LANRABEXMessageBag(messageHead);
                try
                {
                    // A parse error is only logged, and the bag is still returned, so callers get
                    // a non-null bag whenever the head is non-null.
                    msgBag.ParseBody(bodyByteArray);
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg(string.Format("解析消息(0x:{1})出错, 原因: {0}", ex.Message, messageHead.MsgID), true);
                }
            }
            return msgBag;
        }
    }
}
