/*
 * Runs a SIP OPTIONS request as a blocking transaction. Options registers the transaction in the
 * shared _Transactions table under its id, sends the request, and waits until either the shutdown
 * handle or its own event fires. OptionsReply looks up the reply's id, stores the reply in m_Reply
 * and sets the event that Options waits on. The table entry is removed when Options returns or
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;
using HmpElements.Interface;

namespace CTI32NetLib
{
    class HmpOptionsTransaction : HmpTransaction
    {
        #region Constructors

        public HmpOptionsTransaction() : base() { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the SIP status code from the reply. It returns -1 on shutdown, or when the
        /// stored reply is not an options reply, and in those cases headers and sdp stay null.
        /// </summary>
        public int Options(HmpUri destinationUri, HmpUri sourceUri, string acceptHeaderValue, out string[] headers, out string[] sdp)
        {
            headers = null;
            sdp = null;

            MTransactionalOptionsInvoke tSipMessageEvent = new MTransactionalOptionsInvoke();
            tSipMessageEvent.SourceUri = sourceUri;
            tSipMessageEvent.DestinationUri = destinationUri;
            tSipMessageEvent.AcceptHeaderValue = acceptHeaderValue;
            tSipMessageEvent.TransactionalHandle = this.m_TransactionId;

            // The transaction is registered before the send, so a reply that arrives before the
            // wait starts still finds it. The ManualResetEvent stays set until the wait reads it.
            lock (_Transactions) _Transactions.Add(m_TransactionId, this);

            try
            {
                // Send the list to HMP EP20/EP201 Phone
                MOkReply mOkReply;
                mOkReply = (MOkReply)ClientConnection.SendMessageAsync(tSipMessageEvent);
                // A nonzero Ok means the request was not accepted. The exception passes through
                // finally, so the table entry is still removed.
                if (mOkReply.Ok != 0)
                    throw new ApplicationException("HmpTransaction::Options - OPTIONS request failed.");

                int ix;
                while (true)
                {
                    // Index 0 is the shared shutdown handle and index 1 is this transaction's
                    // event, in the order the base constructor sets. If both are set, WaitAny
                    // returns the lower index, which is shutdown.
                    ix = WaitHandle.WaitAny(m_WaitHandles);
                    switch (ix)
                    {
                        case 0:
                            Log("HmpTransaction::Options - System Shutdown.   Returning.");
                            return -1;
                        case 1:
                        case WaitHandle.WaitTimeout:
                            Log("HmpTransaction::Options - Event Id {0} Success", m_TransactionId);
                            MTransactionalOptionsReply mTransactionalOptionsReply = m_Reply as MTransactionalOptionsReply;
                            if (mTransactionalOptionsReply != null)
                            {
                                headers = mTransactionalOptionsReply.ResponseHeaders;
                                sdp = mTransactionalOptionsReply.ResponseSdp;
                                return mTransactionalOptionsReply.SipStatusCode;
                            }
                            else
                                return -1;
                    }
                }
            }
            finally
            {
                // Removed on every exit so that later replies with this id only get logged; its
                // wait handle can then be closed.
                lock (_Transactions) _Transactions.Remove(m_TransactionId);
                m_ManualResetEvent.Close();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The table lock is held across both the lookup and the Set. Options removes the entry
        /// under the same lock before it closes the event, so Set can never reach a closed event.
        /// </summary>
        internal static void OptionsReply(MTransactionalOptionsReply mTransactionalOptionsReply)
        {
            lock (_Transactions)
            {
                HmpTransaction hmpTransaction;
                if (_Transactions.TryGetValue(mTransactionalOptionsReply.TransactionalHandle, out hmpTransaction))
                {
                    hmpTransaction.m_Reply = mTransactionalOptionsReply;
                    hmpTransaction.m_ManualResetEvent.Set();
                    Log("HmpTransaction::OptionsReply - Event Id {0} Triggered.", mTransactionalOptionsReply.TransactionalHandle);
                }
                else
                {
                    Log("HmpTransaction::OptionsReply - Event Id {0} Target Not in Dictionary", mTransactionalOptionsReply.TransactionalHandle);
                }
            }
        }

        #endregion

    }
}
