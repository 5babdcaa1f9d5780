/*
 * Carries one connection change for NetConnectionStatusChanged: the server, device MAC, IP, model
 * and COM index, the connection ID, whether the connection opened or closed, how many connections
 * the MAC now has, and the message status ID. The constructor fills every property except
 * DeviceInfos, which the manager's worker sets just before raising the event.
 */
using System;
using LanraBex.DeviceAPI;
using LanraBex.Message;

namespace LanraBex.Windows.Common
{
    public class NetConnectionStatusArgs : EventArgs
    {
        public NetConnectionStatusArgs(ServerInfo info, string mac, string ip, int modelId, int comIndex,int connectedId, bool isConnected, int comConnectedCount,UInt16 statusID)
        {
            this.CurrentServerInfo = info;
            this.MAC = mac;
            this.IP = ip;
            this.ComIndex = comIndex;
            this.IsConnected = isConnected;
            this.ConnectedId = connectedId;
            this.ComConnectedCount = comConnectedCount;
            this.ModelId = modelId;
            this.StatusID = statusID;
        }

        public ServerInfo CurrentServerInfo { get; set; }
        public string MAC { get; set; }

        public string IP { get; set; }
        public int ComIndex { get; set; }

        public int ConnectedId { get; set; }

        public bool IsConnected { get; set; }

        public int ComConnectedCount { get; set; }
        public int ModelId { get; set; }

        public UInt16 StatusID { get; set; }

        public DEVICEINFO[]  DeviceInfos{ get; set; }
    }
}
