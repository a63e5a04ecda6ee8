/*
 * Base class for request-reply transactions. Each instance takes a unique id, its own reset event,
 * and a wait array that pairs the shared shutdown handle with that event. A static table maps ids
 * to pending transactions so that reply handlers can find them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;
using HmpElements.Interface;

namespace CTI32NetLib
{
    class HmpTransaction
    {
        #region Data Members

        protected static int _NextTransactionId = 0;
        internal static Dictionary<int, HmpTransaction> _Transactions = new Dictionary<int, HmpTransaction>();
        internal ManualResetEvent m_ManualResetEvent = new ManualResetEvent(false);
        protected WaitHandle[] m_WaitHandles;
        internal volatile Message m_Reply;
        protected int m_TransactionId;

        #endregion

        #region Devce Logging

        static public void Log(string s, params object[] args)
        {
            cti.LogMessage(s, args);
        }

        #endregion



        #region Constructors

        protected HmpTransaction()
        {
            // Interlocked.Increment keeps ids unique across threads, and the first id is 1.
            m_TransactionId = Interlocked.Increment(ref _NextTransactionId);
            m_WaitHandles = new WaitHandle[2] { HmpInterface.Shutdown, m_ManualResetEvent };
        }

        #endregion


    }
}
