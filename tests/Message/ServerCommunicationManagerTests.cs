using System;
using System.Collections.Concurrent;
using LanraBex.Message;
using Xunit;

namespace Tests.Message
{
    [Collection("Message")]
    public class ServerCommunicationManagerTests
    {
        private static Tuple<bool, ResponseResult> Wait(BlockingCollection<Tuple<bool, ResponseResult>> results)
        {
            Tuple<bool, ResponseResult> result;
            Assert.True(results.TryTake(out result, 5000), "no result");
            return result;
        }

        /// <summary>
        /// A server that grants login (0x40001) and logout (0x40002) with the session it was given.
        /// </summary>
        private static LanraBexMessageBag Grant(LanraBexMessageBag request)
        {
            if (request.CmdID == (int)MessageType.LoginHostRequested || request.CmdID == (int)MessageType.LogoutHostRequested)
            {
                return LanraBexPeer.Reply(request, ResponseResult.Success, request.MessageData[0], request.MessageData[1], "", "");
            }
            return null;
        }

        [Fact]
        public void LoginThenLogoutAgainstTheServer()
        {
            using (LanraBexPeer peer = new LanraBexPeer(43003, Grant))
            {
                ServerCommunicationManager manager = ServerCommunicationManager.Singleton;
                ServerInfo server = new ServerInfo { ServerIP = "127.0.0.1", Port = 43003 };
                BlockingCollection<Tuple<bool, ResponseResult>> results = new BlockingCollection<Tuple<bool, ResponseResult>>();
                BlockingCollection<LanraBexServerTcpCommunication> logins = new BlockingCollection<LanraBexServerTcpCommunication>();
                Action<LanraBexServerTcpCommunication> onLogined = communication => { if (communication.ServerInfo == server) logins.Add(communication); };
                BlockingCollection<ServerInfo> lost = new BlockingCollection<ServerInfo>();
                Action<ServerInfo, LanraBexServerTcpCommunication> onLost = (info, communication) => { if (info == server) lost.Add(info); };
                manager.Logined += onLogined;
                manager.LostConnected += onLost;
                try
                {
                    manager.LoginServer(server, "admin", "123", (responded, result) => results.Add(Tuple.Create(responded, result)));
                    Assert.Equal(Tuple.Create(true, ResponseResult.Success), Wait(results));

                    LanraBexMessageBag login;
                    Assert.True(peer.Requests.TryTake(out login, 5000));
                    Assert.Equal(manager.ClientWindowHandler, login.MessageData[0]);
                    Assert.Equal(manager.ClientWindowIdentify, login.MessageData[1]);
                    // Logined is raised once the server is kept
                    LanraBexServerTcpCommunication logined;
                    Assert.True(logins.TryTake(out logined, 5000));
                    Assert.Contains(server, manager.GetLoginedServer());
                    Assert.Same(logined, manager.GetCommunication(server));
                    Assert.Equal(new System.Collections.Generic.KeyValuePair<string, string>("admin", "123"), logined.LoginInfo);

                    Assert.True(manager.LogoutServer(server, "admin", "123", (responded, result) => results.Add(Tuple.Create(responded, result))));
                    Assert.Equal(Tuple.Create(true, ResponseResult.Success), Wait(results));
                    LanraBexMessageBag logout, unbound;
                    Assert.True(peer.Requests.TryTake(out logout, 5000));
                    Assert.Equal((int)MessageType.LogoutHostRequested, logout.CmdID);
                    Assert.True(peer.Requests.TryTake(out unbound, 5000));
                    Assert.Equal((int)MessageType.UnboundRequested, unbound.CmdID);
                    Assert.True(logined.IsLogOut);

                    // the closed connection takes the server off the logged-in list
                    ServerInfo info;
                    Assert.True(lost.TryTake(out info, 5000));
                    Assert.DoesNotContain(server, manager.GetLoginedServer());
                }
                finally
                {
                    manager.Logined -= onLogined;
                    manager.LostConnected -= onLost;
                }
            }
        }

        [Fact]
        public void RefusedLoginIsReportedAndNotKept()
        {
            using (LanraBexPeer peer = new LanraBexPeer(43004, request => LanraBexPeer.Reply(request, ResponseResult.IllegalOperation)))
            {
                ServerCommunicationManager manager = ServerCommunicationManager.Singleton;
                ServerInfo server = new ServerInfo { ServerIP = "127.0.0.1", Port = 43004 };
                BlockingCollection<Tuple<bool, ResponseResult>> results = new BlockingCollection<Tuple<bool, ResponseResult>>();
                BlockingCollection<ServerInfo> lost = new BlockingCollection<ServerInfo>();
                Action<ServerInfo, LanraBexServerTcpCommunication> onLost = (info, communication) => { if (info == server) lost.Add(info); };
                manager.LostConnected += onLost;
                try
                {
                    manager.LoginServer(server, "admin", "bad", (responded, result) => results.Add(Tuple.Create(responded, result)));

                    Assert.Equal(Tuple.Create(true, ResponseResult.IllegalOperation), Wait(results));
                    // the refused connection is dropped as lost
                    ServerInfo info;
                    Assert.True(lost.TryTake(out info, 5000));
                    Assert.DoesNotContain(server, manager.GetLoginedServer());
                    Assert.Null(manager.GetCommunication(server));
                }
                finally
                {
                    manager.LostConnected -= onLost;
                }
            }
        }

        [Fact]
        public void LoginWithNoServerReportsNoResponse()
        {
            ServerInfo server = new ServerInfo { ServerIP = "127.0.0.1", Port = 43005 };
            BlockingCollection<Tuple<bool, ResponseResult>> results = new BlockingCollection<Tuple<bool, ResponseResult>>();
            ServerCommunicationManager.Singleton.LoginServer(server, "admin", "123", (responded, result) => results.Add(Tuple.Create(responded, result)));

            Assert.False(Wait(results).Item1);
        }

        [Fact]
        public void LoginWithNoServerReportsNoSuccessCode()
        {
            ServerInfo server = new ServerInfo { ServerIP = "127.0.0.1", Port = 43007 };
            BlockingCollection<Tuple<bool, ResponseResult>> results = new BlockingCollection<Tuple<bool, ResponseResult>>();
            ServerCommunicationManager.Singleton.LoginServer(server, "admin", "123", (responded, result) => results.Add(Tuple.Create(responded, result)));

            Assert.NotEqual(ResponseResult.Success, Wait(results).Item2);
        }
    }
}
