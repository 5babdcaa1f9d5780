using System.Collections.Generic;
using LanraBex.DataTest;
using Xunit;

namespace Tests.Tools
{
    public class ConnectionInfoTests
    {
        [Fact]
        public void ConnectionType_SetsTheSocketTypeShownInTheList()
        {
            ConnectionInfo info = new ConnectionInfo();
            Assert.Equal("TCP", info.SocketType);
            List<string> changed = new List<string>();
            info.PropertyChanged += (s, e) => changed.Add(e.PropertyName + "=" + info.SocketType);

            info.ConnectionType = ConnectedType.UDP;
            Assert.Equal("UDP", info.SocketType);
            info.ConnectionType = ConnectedType.DLLAPI;
            Assert.Equal("TCP", info.SocketType);
            info.ConnectionType = ConnectedType.UDP;
            info.ConnectionType = ConnectedType.Socket;
            Assert.Equal("TCP", info.SocketType);

            // ConnectionType is announced before SocketType follows it.
            Assert.Equal(new[] { "ConnectionType=TCP", "SocketType=UDP" }, changed.GetRange(0, 2));
        }
    }
}
