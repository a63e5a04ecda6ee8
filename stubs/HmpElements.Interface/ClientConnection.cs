// Stand-in for the HmpElements.Interface client: the connection through which CTI32NetLib sends
// its requests and receives the server's events.
using System;
using System.Collections.Generic;
using System.Threading;

namespace HmpElements.Interface
{
    /// <summary>Thrown by a send when the call that the request names is gone.</summary>
    public class HangupException : Exception
    {
        public HangupException(string message) : base(message) { }
    }

    /// <summary>Registers the handler that receives pushed messages of one type (null for reply types).</summary>
    public class MessageDispatch
    {
        internal static Dictionary<Type, Func<Message, MOkReply>> Handlers = new Dictionary<Type, Func<Message, MOkReply>>();

        public MessageDispatch(Type type, Func<Message, MOkReply> handler)
        {
            lock (Handlers)
            {
                Handlers[type] = handler;
            }
        }
    }

    public class BaseConnection
    {
        /// <summary>Set by the client to stop every connection.</summary>
        public static ManualResetEvent _ShutdownEvent;
    }

    public static class ClientConnection
    {
        public static Version Version { get; private set; }

        public static void Initialize()
        {
        }

        public static void Connect()
        {
            throw new InvalidOperationException("No HmpElements server is running.");
        }

        public static Message SendMessageAsync(Message message)
        {
            throw new InvalidOperationException("No HmpElements server is running.");
        }

        public static Message SendMessage(Message message)
        {
            return SendMessageAsync(message);
        }
    }
}
