/*
 * Bundles a socket with a byte buffer of a fixed length and a movable offset into it, as state
 * carried through socket operations.
 */
using System;
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets
{
    class SocketCommunicationState
    {
        public Socket ComSocket { get; private set; }
        public byte[] Buffer { get; private set; }
        public int BufferLength { get; private set; }
        public int BufferOffSet { get; set; }

        public SocketCommunicationState(Socket comSocket, int bufferLength)
        {
            this.ComSocket = comSocket;
            this.BufferLength = bufferLength;
            // A negative length leaves Buffer null, and zero gives an empty array.
            if (this.BufferLength >= 0)
            {
                this.Buffer = new byte[this.BufferLength];
            }
            this.BufferOffSet = 0;
        }
    }
}
