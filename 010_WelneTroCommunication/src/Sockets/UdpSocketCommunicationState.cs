/*
 * Adds the remote endpoint to the socket state, since a UDP datagram's peer is not fixed by a
 * connection.
 */
using System.Net;
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets
{
    class UdpSocketCommunicationState:SocketCommunicationState
    {
        public EndPoint RemoteEndPoint { get; set; }
        public UdpSocketCommunicationState(Socket comSocket, int bufferLength)
            : base(comSocket, bufferLength)
        {
        }
    }
}
