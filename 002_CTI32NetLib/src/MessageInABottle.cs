/*
 * Carries one received UDP datagram together with its sender endpoint and the receiving port.
 */
using System.Net;
using System.Net.Sockets;

namespace CTI32NetLib
{
    class MessageInABottle
    {
        public byte[] Packet;
        public IPEndPoint IPEndPoint;
        public UdpPort UdpPort;
    }
}
