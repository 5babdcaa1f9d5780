using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using LanraBex.Comm;
using LanraBex.Message;
using LanraBex.Windows.Common;
using Tests.Message;
using Xunit;

namespace Tests.Framework
{
    [Collection("Message")]
    public class VirtualSerialPortManagerTests
    {
        private static LanraBexServerTcpCommunication Connect(int port, out VComm comm)
        {
            comm = new VComm();
            Assert.True(comm.Connection("127.0.0.1", port));
            LanraBexServerTcpCommunication communication = new LanraBexServerTcpCommunication(comm, new ServerInfo { ServerIP = "127.0.0.1", Port = port });
            comm.ReceiveData += (c, data) => communication.ComposeMessageBag(data);
            return communication;
        }

        [Fact]
        public void BindingSendsEachPortAndPassesTheServerAnswerOn()
        {
            // the server echoes the bindings it accepted and flags "restart needed" in the status
            using (LanraBexPeer peer = new LanraBexPeer(45101, request =>
            {
                LanraBexMessageBag reply = LanraBexPeer.Reply(request, ResponseResult.Success, request.MessageData.ToArray());
                reply.Head.ReservesID1 = 0x8000;
                return reply;
            }))
            {
                VComm comm;
                VirtualSerialPortManager manager = new VirtualSerialPortManager(Connect(45101, out comm));
                List<KeyValuePair<int, KeyValuePair<string, int>>> setList = new List<KeyValuePair<int, KeyValuePair<string, int>>>
                {
                    new KeyValuePair<int, KeyValuePair<string, int>>(5, new KeyValuePair<string, int>("00.11.22.33.44.55", 1)),
                    new KeyValuePair<int, KeyValuePair<string, int>>(6, new KeyValuePair<string, int>("00.11.22.33.44.55", 2)),
                };
                BlockingCollection<Tuple<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult, int>> answers = new BlockingCollection<Tuple<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult, int>>();

                manager.SetC2000BindingVirtualSerialPort(setList, (result, errorCode, statusId) => answers.Add(Tuple.Create(result, errorCode, statusId)));

                LanraBexMessageBag request;
                Assert.True(peer.Requests.TryTake(out request, 5000));
                Assert.Equal(0x00010001, request.CmdID);
                Assert.Equal(setList, request.MessageData.ConvertAll(o => (KeyValuePair<int, KeyValuePair<string, int>>)o));

                Tuple<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult, int> answer;
                Assert.True(answers.TryTake(out answer, 5000));
                Assert.Equal(setList, answer.Item1);
                Assert.Equal(ResponseResult.Success, answer.Item2);
                Assert.Equal(0x8000, answer.Item3 & 0x8000);
                comm.DisConnection();
            }
        }

        [Fact]
        public void RefusedBindingGivesTheErrorCodeAndNoBindings()
        {
            using (LanraBexPeer peer = new LanraBexPeer(45102, request => LanraBexPeer.Reply(request, ResponseResult.NotAllow)))
            {
                VComm comm;
                VirtualSerialPortManager manager = new VirtualSerialPortManager(Connect(45102, out comm));
                BlockingCollection<Tuple<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult>> answers = new BlockingCollection<Tuple<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult>>();

                manager.SetC2000BindingVirtualSerialPort(new List<KeyValuePair<int, KeyValuePair<string, int>>>
                {
                    new KeyValuePair<int, KeyValuePair<string, int>>(5, new KeyValuePair<string, int>("00.11.22.33.44.55", 1)),
                }, (result, errorCode, statusId) => answers.Add(Tuple.Create(result, errorCode)));

                Tuple<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult> answer;
                Assert.True(answers.TryTake(out answer, 5000));
                Assert.Equal(ResponseResult.NotAllow, answer.Item2);
                Assert.Empty(answer.Item1);
                comm.DisConnection();
            }
        }
    }
}
