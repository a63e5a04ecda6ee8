/*
 * Parses four command-line arguments (listen address, listen port, reply address and reply port)
 * and returns -1 if there are not exactly four or any of them fails to parse. Otherwise it starts
 * the speech listener with a log attached and blocks in its receive loop.
 */
using System;
using VoiceElements.Common;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
namespace HmpElementsTTS
{
    class Program
    {
        static int Main(string[] args)
        {
            if(args.Length!=4)
            {
                return -1;
            }
            Log log = new Log("HmpElementsTTS.log");

            string listenAddress = args[0];
            string listenPort = args[1];
            string sendToAddress = args[2];
            string sendToPort = args[3];
            int listenPortInt=0;
            int sendToPortInt =0;
            IPAddress listenIPAddress=   null;

            IPAddress sendIPAddress = null;
            bool parseSuccess = int.TryParse(listenPort, out listenPortInt);
            if (!parseSuccess)
            {
                return -1;
            }
            parseSuccess = int.TryParse(sendToPort, out sendToPortInt);
            if (!parseSuccess)
            {
                return -1;
            }
            parseSuccess = IPAddress.TryParse(listenAddress, out listenIPAddress);
            if (!parseSuccess)
            {
                return -1;
            }
            parseSuccess = IPAddress.TryParse(sendToAddress, out sendIPAddress);
            if (!parseSuccess)
            {
                return -1;
            }
            TTSListener.TTSListener tts = new TTSListener.TTSListener(listenAddress, listenPortInt, sendToAddress, sendToPortInt);
            
            // The log must be assigned before StartListener, because StartListener writes to it on
            // its first lines.
            tts.Log = log;
            log.Write("Started Listener");
            tts.StartListener();
            // This is reached only after StartListener's receive loop has ended. It then waits for
            // a console line before returning 0.
            Console.ReadLine();

            

            return 0;
        }


    }
}
