using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanraBex.Message;
using LanraBex.Message.MessagePackaging;

namespace Tests.Message
{
    /// <summary>
    /// A LanraBex server stand-in on 127.0.0.1 for the tests: it reads frames with the project's
    /// packager and serializers, records each request and sends what <c>answer</c> returns (null: no answer).
    /// </summary>
    internal sealed class LanraBexPeer : IDisposable
    {
        private readonly TcpListener m_Listener;
        private readonly Func<LanraBexMessageBag, LanraBexMessageBag> m_Answer;
        private TcpClient m_Client;
        private NetworkStream m_Stream;

        public readonly BlockingCollection<LanraBexMessageBag> Requests = new BlockingCollection<LanraBexMessageBag>();

        public LanraBexPeer(int port, Func<LanraBexMessageBag, LanraBexMessageBag> answer)
        {
            m_Answer = answer;
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A reply to a request: same command and OrderID, the error code in the head.
        /// </summary>
        public static LanraBexMessageBag Reply(LanraBexMessageBag request, ResponseResult result, params object[] data)
        {
            LanraBexMessageBag reply = new LanraBexMessageBag(request.CmdID);
            reply.Head.OrderID = request.Head.OrderID;
            // MessageHead.ToBytes writes ReservesID2 where Parse reads ErrorCode.
            reply.Head.ReservesID2 = (int)result;
            reply.MessageData.AddRange(data);
            return reply;
        }

        public void Send(LanraBexMessageBag bag)
        {
            byte[] bytes = SerializerManager.Singleton.ToBytes(bag);
            lock (this)
            {
                m_Stream.Write(bytes, 0, bytes.Length);
            }
        }

        private void Serve()
        {
            try
            {
                using (TcpClient client = m_Listener.AcceptTcpClient())
                {
                    m_Client = client;
                    m_Stream = client.GetStream();
                    MessagePackager<MessageHead> packager = new MessagePackager<MessageHead>(MessageHead.HeadLength, 4, CheckCodePosition.End);
                    packager.HeadChecker = MessageHead.Parse;
                    packager.BodyLengthParser = head => head.DataLength + 4;
                    packager.PackageSucceeded += (sender, e) =>
                    {
                        LanraBexMessageBag request = SerializerManager.Singleton.ParseBody(e.MessageHead, e.BodyByteArray);
                        Requests.Add(request);
                        LanraBexMessageBag reply = m_Answer(request);
                        if (reply != null)
                        {
                            Send(reply);
                        }
                    };
                    byte[] buffer = new byte[4096];
                    int count;
                    while ((count = m_Stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] chunk = new byte[count];
                        Buffer.BlockCopy(buffer, 0, chunk, 0, count);
                        packager.PackageMessage(chunk);
                    }
                }
            }
            catch (Exception)
            {
                // listener stopped or connection reset: the peer is done
            }
        }

        /// <summary>
        /// Stops listening and closes the connection, so no thread stays blocked in a socket call.
        /// </summary>
        public void Dispose()
        {
            m_Listener.Stop();
            if (m_Client != null)
            {
                m_Client.Close();
            }
        }
    }
}
