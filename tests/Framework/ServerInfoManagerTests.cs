using System;
using System.Linq;
using LanraBex.Message;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.Framework
{
    public class ServerInfoManagerTests
    {
        /// <summary>
        /// A manager as the next start of the program builds it: it reads the saved list again.
        /// </summary>
        private static ServerInfoManager LoadAgain()
        {
            return (ServerInfoManager)Activator.CreateInstance(typeof(ServerInfoManager), true);
        }

        [Fact]
        public void ServerListChangesAreSavedForTheNextStart()
        {
            string name = "Test" + Guid.NewGuid().ToString("N");
            ServerInfo serverInfo = new ServerInfo { ServerName = name, ServerIP = "127.0.0.1", Port = 9786 };

            ServerInfoManager.Singleton.AddServerInfo(serverInfo);
            try
            {
                Assert.Contains(serverInfo, ServerInfoManager.Singleton.GetServerInfoList());
                ServerInfo loaded = LoadAgain().GetServerInfoList().Single(s => s.ServerName == name);
                Assert.Equal("127.0.0.1", loaded.ServerIP);
                Assert.Equal(9786, loaded.Port);

                // the server manager edits the shared instance, then asks for a save
                serverInfo.Port = 9787;
                ServerInfoManager.Singleton.UpdateServerInfo();
                Assert.Equal(9787, LoadAgain().GetServerInfoList().Single(s => s.ServerName == name).Port);
            }
            finally
            {
                ServerInfoManager.Singleton.DeleteServerInfo(serverInfo);
            }
            Assert.DoesNotContain(LoadAgain().GetServerInfoList(), s => s.ServerName == name);
        }
    }
}
