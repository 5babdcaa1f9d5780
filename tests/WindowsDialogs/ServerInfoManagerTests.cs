using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LanraBex.Message;
using LanraBex.Windows.Common;
using Xunit;

namespace Tests.WindowsDialogs
{
    public class ServerInfoManagerTests
    {
        [Fact]
        public void ServerList_LoadsFromConfig_AndAddUpdateDeleteAreSaved()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            string file = Path.Combine(dir, "ServerInfoConfig.xml");
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, "<Config><Server Name=\"A\" IP=\"10.0.0.1\" Port=\"9786\" /><Server Name=\"B\" IP=\"10.0.0.2\" /></Config>");

            var list = ServerInfoManager.Singleton.GetServerInfoList();
            Assert.Equal(new[] { "A", "B" }, list.Select(s => s.ServerName));
            Assert.Equal(9786, list[1].Port); // ServerInfo's default port when the file gives none

            ServerInfoManager.Singleton.AddServerInfo(new ServerInfo { ServerName = "C", ServerIP = "127.0.0.1", Port = 9800 });
            ServerInfo b = ServerInfoManager.Singleton.GetServerInfoList()[1];
            b.ServerIP = "10.0.0.22";
            ServerInfoManager.Singleton.UpdateServerInfo();
            ServerInfoManager.Singleton.DeleteServerInfo(ServerInfoManager.Singleton.GetServerInfoList()[0]);

            var saved = XElement.Load(file).Elements("Server")
                .Select(e => (string)e.Attribute("Name") + "|" + (string)e.Attribute("IP") + "|" + (string)e.Attribute("Port"));
            Assert.Equal(new[] { "B|10.0.0.22|9786", "C|127.0.0.1|9800" }, saved);
            Assert.Equal(new[] { "B", "C" }, ServerInfoManager.Singleton.GetServerInfoList().Select(s => s.ServerName));
        }
    }
}
