namespace CTI32NetLib
{
    class PortInfo
    {
        // This is an "Object" holding the IP 'Address and Port' to which we must direct our media traffic
        // for the physical port, and the device assigned to it.
        public int PortId;
        public bool InUse;
        public bool IsRouted;
        public int MediaPort;
        public DevAssignment DevAssignment;
        public string MediaIp = "";

        public PortInfo(int id, string startingMediaIp, int startingMediaPort)
        {
            this.PortId = id;               // Just store it, to print later
            this.MediaIp = startingMediaIp;
            // Each port gets two media ports apart, so port id 3 from base 10000 gets 10006.
            this.MediaPort = startingMediaPort + id * 2;      // We give 2 ports between PortIds
        }
    }
}
