/*
 * Pairs the data returned in an ACK with the event that wakes the waiting sender.
 */
using System.Threading;

namespace CTI32NetLib
{
    class MessageLink
    {
        public string ReturnMessage;
        public ManualResetEvent ManualResetEvent = new ManualResetEvent(false);
    }
}
