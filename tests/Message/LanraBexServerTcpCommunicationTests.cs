using System;
using System.Collections.Concurrent;
using System.Threading;
using LanraBex.Comm;
using LanraBex.Message;
using Xunit;

namespace Tests.Message
{
    [Collection("Message")]
    public class LanraBexServerTcpCommunicationTests
    {
        private static LanraBexServerTcpCommunication Connect(int port, out VComm comm)
        {
            comm = new VComm();
            Assert.True(comm.Connection("127.0.0.1", port));
            LanraBexServerTcpCommunication communication = new LanraBexServerTcpCommunication(comm, new ServerInfo { ServerIP = "127.0.0.1", Port = port });
            // wired as ServerCommunicationManager wires it
            comm.ReceiveData += (c, data) => communication.ComposeMessageBag(data);
            return communication;
        }

        private static LanraBexMessageBag Request(int value)
        {
            // 0x10003 writes and reads its first two Int32 values symmetrically
            LanraBexMessageBag bag = new LanraBexMessageBag(0x10003);
            bag.MessageData.Add(value);
            bag.MessageData.Add(0);
            return bag;
        }

        private static LanraBexMessageBag Answer(LanraBexMessageBag request)
        {
            return LanraBexPeer.Reply(request, ResponseResult.Success, (int)request.MessageData[0] * 10, 0);
        }

        [Fact]
        public void RepliesAreMatchedToTheirRequestsByOrderID()
        {
            using (LanraBexPeer peer = new LanraBexPeer(43001, request => null))
            {
                VComm comm;
                LanraBexServerTcpCommunication communication = Connect(43001, out comm);
                BlockingCollection<Tuple<LanraBexMessageBag, LanraBexMessageBag>> answers = new BlockingCollection<Tuple<LanraBexMessageBag, LanraBexMessageBag>>();
                SendBagCallback callback = (c, rndMsg, sndMsg) => answers.Add(Tuple.Create(rndMsg, sndMsg));

                LanraBexMessageBag first = Request(1), second = Request(2);
                int firstOrderID = communication.SendMessageBag(first, callback, 5000);
                int secondOrderID = communication.SendMessageBag(second, callback, 5000);
                Assert.NotEqual(0, firstOrderID);
                Assert.NotEqual(firstOrderID, secondOrderID);

                LanraBexMessageBag request1, request2;
                Assert.True(peer.Requests.TryTake(out request1, 5000));
                Assert.True(peer.Requests.TryTake(out request2, 5000));
                Assert.Equal(firstOrderID, request1.Head.OrderID);
                // the peer answers the second request first
                peer.Send(Answer(request2));
                peer.Send(Answer(request1));

                Tuple<LanraBexMessageBag, LanraBexMessageBag> answer;
                Assert.True(answers.TryTake(out answer, 5000));
                Assert.Same(second, answer.Item2);
                Assert.Equal(20, answer.Item1.MessageData[0]);
                Assert.True(answers.TryTake(out answer, 5000));
                Assert.Same(first, answer.Item2);
                Assert.Equal(10, answer.Item1.MessageData[0]);
                Assert.Equal(first.Head.OrderID, answer.Item1.Head.OrderID);
                comm.DisConnection();
            }
        }

        [Fact]
        public void ReplyAfterTheTimeoutIsNotPassedToTheCallback()
        {
            using (LanraBexPeer peer = new LanraBexPeer(43002, request => null))
            {
                VComm comm;
                LanraBexServerTcpCommunication communication = Connect(43002, out comm);
                BlockingCollection<LanraBexMessageBag> received = new BlockingCollection<LanraBexMessageBag>();
                communication.MessageBagReceived += (sender, e) => received.Add(e.MessageBag);
                int callbacks = 0;

                communication.SendMessageBag(Request(3), (c, rndMsg, sndMsg) => Interlocked.Increment(ref callbacks), 200);
                LanraBexMessageBag request;
                Assert.True(peer.Requests.TryTake(out request, 5000));
                Thread.Sleep(400);
                peer.Send(Answer(request));

                LanraBexMessageBag late;
                Assert.True(received.TryTake(out late, 5000));
                Assert.Equal(request.Head.OrderID, late.Head.OrderID);
                Assert.Equal(0, callbacks);

                // in time, the same exchange reaches the callback
                communication.SendMessageBag(Request(4), (c, rndMsg, sndMsg) => Interlocked.Increment(ref callbacks), 5000);
                Assert.True(peer.Requests.TryTake(out request, 5000));
                peer.Send(Answer(request));
                Assert.True(received.TryTake(out late, 5000));
                Assert.Equal(1, callbacks);
                comm.DisConnection();
            }
        }

        [Fact]
        public void AfterTheOrderIDWrapsATimedOutRequestGivesWayToTheNewOne()
        {
            int unanswered = 0;
            // only the request that takes the unanswered OrderID again is answered
            using (LanraBexPeer peer = new LanraBexPeer(43006, request => (int)request.MessageData[0] == 6 && request.Head.OrderID == unanswered ? Answer(request) : null))
            {
                VComm comm;
                LanraBexServerTcpCommunication communication = Connect(43006, out comm);
                BlockingCollection<LanraBexMessageBag> answers = new BlockingCollection<LanraBexMessageBag>();

                // no reply comes, and its 1 ms timeout passes
                unanswered = communication.SendMessageBag(Request(5), (c, rndMsg, sndMsg) => answers.Add(rndMsg), 1);
                Assert.NotEqual(0, unanswered);
                // the OrderID goes round (65535 numbers) back to the unanswered one
                int orderID = 0;
                for (int i = 0; i < 0x20000 && orderID != unanswered; i++)
                {
                    orderID = communication.SendMessageBag(Request(6), (c, rndMsg, sndMsg) => answers.Add(rndMsg), 5000);
                }
                Assert.Equal(unanswered, orderID);

                LanraBexMessageBag answer;
                Assert.True(answers.TryTake(out answer, 10000));
                Assert.Equal(60, answer.MessageData[0]);
                comm.DisConnection();
            }
        }
    }
}
