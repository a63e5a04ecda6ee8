using System;   // Contains class Exception.
using System.Runtime.InteropServices;

namespace CTI32Engine
{
    /// <summary>
    /// This class maps and unmaps network drives.
    /// </summary>
    public class MapNetworkDrive
    {
        /// <summary>
        /// Map network drive and save the user profile.
        /// </summary>
        /// <param name="localname">Local drive to map. E.g., "Z:"</param>
        /// <param name="remotename">Remote resource to map to. E.g., "\\Server\Files$"</param>
        public static void Map(string localname, string remotename)
        {
            // Clears any existing mapping of this letter so it points at remotename. UnMap throws
            // when nothing is mapped; its error is kept for the case below.
            Exception unmapError = null;
            try{UnMap(localname);}                  // Unmap it so it is remapped.
            catch(Exception e){unmapError = e;}

            // WNetAddConnection2A takes a pointer to NETRESOURCE. A one-element array marshals as
            // that pointer.
            NETRESOURCEA[] netResource = new NETRESOURCEA[1];
            netResource[0]              = new NETRESOURCEA();
            netResource[0].dwType       = RESOURCETYPE_DISK;
            // CONNECT_UPDATE_PROFILE records the mapping in the user profile, so it is restored at
            // next logon.
            int flags                   = CONNECT_UPDATE_PROFILE;
            netResource[0].lpLocalName  = localname;
            netResource[0].lpRemoteName = remotename;
            // A null provider lets Windows choose the network provider from remotename.
            netResource[0].lpProvider   = null;

            // Null password and user name connect with the current user's credentials.
            int err = WNetAddConnection2A(netResource, null, null, flags);

            // Error: Drive might already be mapped. In this case, ignore the error and return,
            // unless the unmap failed: then the letter still points at the old share.
            if(err == ERROR_ALREADY_ASSIGNED) 
            {
                if(unmapError != null)
                    throw unmapError;
                return;
            }

            // Failed
            if(err != NO_ERROR) 
                throw new Exception("Error Mapping Drive.  Error Code: " + err.ToString());
        }

        /// <summary>
        /// Unmap network drive and save the user profile.
        /// </summary>
        /// <param name="localname">Drive to unmap. E.g., "Z:"</param>
        public static void UnMap(string localname)
        {
          // FORCE_FALSE does not cancel a connection that has open files. Windows returns an error
          // instead, and that error is thrown here.
          int err = WNetCancelConnection2A(localname, CONNECT_UPDATE_PROFILE, FORCE_FALSE);

          if (err != NO_ERROR)    // Failed
              throw new Exception("Error Mapping Drive.  Error Code: " + err.ToString());
        }

        //******************************************************************************
        // Declarations
        private const int FORCE_FALSE = 0;
        private const int FORCE_TRUE = 1;

        private const int NO_ERROR = 0;     

        private const int CONNECT_UPDATE_PROFILE = 1;

        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int RESOURCETYPE_PRINT = 0x00000002;
        private const int RESOURCETYPE_ANY = 0;

        private const int RESOURCE_CONNECTED = 0x00000001;
        private const int RESOURCE_REMEMBERED = 0x00000003;
        private const int RESOURCE_GLOBALNET = 0x00000002;

        private const int RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001;
        private const int RESOURCEDISPLAYTYPE_GENERIC = 0x00000000;
        private const int RESOURCEDISPLAYTYPE_SERVER = 0x00000002;
        private const int RESOURCEDISPLAYTYPE_SHARE = 0x00000003;

        private const int RESOURCEUSAGE_CONNECTABLE = 0x00000001;
        private const int RESOURCEUSAGE_CONTAINER = 0x00000002;

        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_ALREADY_ASSIGNED = 85;
        private const int ERROR_BAD_DEV_TYPE = 66;
        private const int ERROR_BAD_DEVICE = 1200;
        private const int ERROR_BAD_NET_NAME = 67;
        private const int ERROR_BAD_PROFILE = 1206;
        private const int ERROR_BAD_PROVIDER = 1204;
        private const int ERROR_BUSY = 170;
        private const int ERROR_CANCELLED = 1223;
        private const int ERROR_CANNOT_OPEN_PROFILE = 1205;
        private const int ERROR_DEVICE_ALREADY_REMEMBERED = 1202;
        private const int ERROR_EXTENDED_ERROR = 1208;
        private const int ERROR_INVALID_PASSWORD = 86;
        private const int ERROR_NO_NET_OR_BAD_PATH = 1203;

        /// <summary>
        /// Ansi layout with LPStr fields matches the ANSI "A" entry points declared below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
        private struct NETRESOURCEA
        {
            /// <summary>
            /// dwScope, dwDisplayType, dwUsage and lpComment stay 0/null. Only dwType and the names
            /// are used when adding a connection.
            /// </summary>
            public int dwScope;

            public int dwType;


            public int dwDisplayType;


            public int dwUsage;

            [MarshalAs(UnmanagedType.LPStr)]
            public string lpLocalName;

            [MarshalAs(UnmanagedType.LPStr)]
            public string lpRemoteName;

            [MarshalAs(UnmanagedType.LPStr)]
            public string lpComment;

            [MarshalAs(UnmanagedType.LPStr)]
            public string lpProvider;
        }

        [DllImport("mpr.dll")]
        static extern private int WNetAddConnection2A([MarshalAs(UnmanagedType.LPArray)] NETRESOURCEA[] lpNetResource,
            [MarshalAs(UnmanagedType.LPStr)] string lpPassword, [MarshalAs(UnmanagedType.LPStr)] string UserName, int dwFlags);

        [DllImport("mpr.dll")]
        static extern private int WNetCancelConnection2A([MarshalAs(UnmanagedType.LPStr)] string lpName, 
            int dwFlags, int fForce);
    }
}
