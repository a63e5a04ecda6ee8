// Stand-in for the HmpElements.Interface client: the connection through which CTI32NetLib sends
// its requests and receives the server's events. Behind it runs the in-process stand-in server
// (StandInServer.cs); no network server is involved.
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
        static StandInServer server;
        static readonly Dictionary<int, Queue<Message>> queues = new Dictionary<int, Queue<Message>>();
        static readonly HashSet<int> draining = new HashSet<int>();

        public static Version Version { get; private set; }

        public static void Initialize()
        {
        }

        /// <summary>Starts the stand-in server behind this connection, once.</summary>
        public static void Connect()
        {
            lock (queues)
            {
                if (server == null)
                {
                    server = new StandInServer(BaseConnection._ShutdownEvent);
                    Version = typeof(ClientConnection).Assembly.GetName().Version;
                }
            }
        }

        public static Message SendMessageAsync(Message message)
        {
            StandInServer s = server;
            if (s == null)
            {
                throw new InvalidOperationException("Not connected to HmpElements: call Connect first.");
            }
            return s.Handle(message);
        }

        public static Message SendMessage(Message message)
        {
            return SendMessageAsync(message);
        }

        /// <summary>
        /// Queues a message for the client's dispatch handlers. Messages with the same key (the
        /// client handle they name) are delivered in order, on a pool thread, one at a time.
        /// </summary>
        internal static void Push(int key, Message message)
        {
            lock (queues)
            {
                Queue<Message> queue;
                if (!queues.TryGetValue(key, out queue))
                {
                    queues[key] = queue = new Queue<Message>();
                }
                queue.Enqueue(message);
                if (draining.Add(key))
                {
                    ThreadPool.QueueUserWorkItem(_ => Drain(key));
                }
            }
        }

        static void Drain(int key)
        {
            while (true)
            {
                Message message;
                lock (queues)
                {
                    Queue<Message> queue = queues[key];
                    if (queue.Count == 0)
                    {
                        draining.Remove(key);
                        return;
                    }
                    message = queue.Dequeue();
                }
                Func<Message, MOkReply> handler;
                lock (MessageDispatch.Handlers)
                {
                    MessageDispatch.Handlers.TryGetValue(message.GetType(), out handler);
                }
                if (handler != null)
                {
                    handler(message);
                }
            }
        }
    }
}
