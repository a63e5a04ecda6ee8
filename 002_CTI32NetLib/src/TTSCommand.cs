using System;
using System.Threading;

namespace CTI32NetLib
{
    /// <summary>
    /// One speech request. Each request gets a new GUID as its ID, which is used to match the
    /// reply.
    /// </summary>
    class TTSCommand
    {
        public TTSCommand()
        {
            ID = Guid.NewGuid().ToString();
        }
        public String Text { get; set; }
        public String Filename { get; set; }
        public String Voice { get; set; }
        public String ID { get; private set; }
        public ManualResetEvent MRE = new ManualResetEvent(false);
        public bool ReturnCode = false;
        /// <summary>
        /// Blocks the caller for up to the TTSTimeout setting. It returns false when the reply
        /// failed, when there is no reply, or on timeout, and these cases look the same to the
        /// caller.
        /// </summary>
        public bool SendCommand()
        {
            TTSListener.Instance.EnqueueTTSTask(this);
            bool replied = MRE.WaitOne(Properties.Settings.Default.TTSTimeout);
            // A command left unanswered leaves the waiting map; the handle is closed once no
            // reply can still set it.
            if (TTSListener.Instance.Forget(ID) || replied)
                MRE.Close();
            return ReturnCode;
        }
        
    }
}
