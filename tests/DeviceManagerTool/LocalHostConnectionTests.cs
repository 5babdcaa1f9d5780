using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using LanraBex.Message;
using Tests.Message;
using Xunit;

namespace Tests.DeviceManagerTool
{
    /// <summary>
    /// The tool's connection to the local LanraBex host: the tool port stored by SaveServerConfig is
    /// the one GetCommunication connects to, and the virtual-COM binding goes over it.
    /// </summary>
    [Collection("Message")]
    public class LocalHostConnectionTests
    {
        private static readonly string s_ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ServerConfig.xml");

        [Fact]
        public void BindingGoesToTheHostOnTheSavedToolPort()
        {
            using (LanraBexPeer peer = new LanraBexPeer(47101, request => LanraBexPeer.Reply(request, ResponseResult.Success, request.MessageData.ToArray())))
            {
                try
                {
                    ServerCommunicationManager.Singleton.SaveServerConfig(47101);
                    List<KeyValuePair<int, KeyValuePair<string, int>>> setList = new List<KeyValuePair<int, KeyValuePair<string, int>>>
                    {
                        new KeyValuePair<int, KeyValuePair<string, int>>(7, new KeyValuePair<string, int>("00.11.22.33.44.55", 1)),
                    };
                    BlockingCollection<bool> results = new BlockingCollection<bool>();

                    WelneTro.DeviceManagerTool.VirtualSerialPortManager.Single.SetC2000BindingVirtualSerialPort(setList, ok => results.Add(ok));

                    LanraBexMessageBag request;
                    Assert.True(peer.Requests.TryTake(out request, 5000));
                    Assert.Equal(0x00010001, request.CmdID);
                    bool result;
                    Assert.True(results.TryTake(out result, 5000));
                    Assert.True(result);
                    Assert.Contains("47101", File.ReadAllText(s_ConfigFile));
                }
                finally
                {
                    File.Delete(s_ConfigFile);
                }
            }
        }

        [Fact]
        public void NoHostOnTheToolPortGivesNoCommunication()
        {
            try
            {
                ServerCommunicationManager.Singleton.SaveServerConfig(47102);
                BlockingCollection<Tuple<LanraBexServerTcpCommunication>> results = new BlockingCollection<Tuple<LanraBexServerTcpCommunication>>();

                ServerCommunicationManager.Singleton.GetCommunication(communication => results.Add(Tuple.Create(communication)));

                Tuple<LanraBexServerTcpCommunication> result;
                Assert.True(results.TryTake(out result, 5000));
                Assert.Null(result.Item1);
            }
            finally
            {
                File.Delete(s_ConfigFile);
            }
        }
    }
}
