/*
 * Handles each request the UDP base listener receives: a tilde-separated message of id, output
 * file name, text and an optional voice description. A kill request replies and then ends the
 * process. Any other request has its text spoken as XML into an 8 kHz mono μ-law audio file, and
 * the id followed by ~0 on success or ~-1 on failure is sent back to the fixed receiver.
 * PerformAction runs on thread-pool threads, so requests can be spoken concurrently, each with its
 * own voice and stream objects.
 */
using System;
using System.Net.Sockets;
using System.Text;
using SpeechLib;
using System.Diagnostics;

namespace TTSListener
{
    public class TTSListener:UdpListener
    {
        public TTSListener(string host, int port, string destinationHost, int destinationPort)
            : base(host,port,destinationHost,destinationPort)
        {

        }

        public override void PerformAction(object oCommand)
        {
            // This value is sent only by the early return below, and it carries no id.
            string responseItem = "-1";
            try
            {
                bool success = false;
                string msg = oCommand.ToString();
                Log.Write("PerformAction: {0}", msg);

                // Example: "17~out.wav~<speak>Hi</speak>~Voice A" gives id 17, file out.wav, the
                // XML text and the voice "Voice A". The text itself must not contain '~', or the
                // fields shift.
                string[] split = msg.Split(new char[] {'~'});
                if(split.Length<3)
                {
                    //No command or lclid
                    responseItem = "-1";
                    byte[] byBad = Encoding.ASCII.GetBytes(responseItem);
                    UdpClient.Send(byBad, byBad.Length, Receiver);
                    return;
                }
                string text = split[2];
                string lclid = split[0];
                string fileName = split[1];
                string voiceName = "";
                // Any other count, including five or more fields, leaves the voice empty, so the
                // default voice is used.
                if(split.Length==4)
                {
                    //Have voice
                    voiceName = split[3];
                }
                Log.Write("Voice: {0}", voiceName);
                //Check for shutdown
                if (voiceName.ToUpper() == "KILL" && fileName.ToUpper() =="KILL" && text.ToUpper() =="KILL")
                {
                    Log.Write("Received kill command");
                    // If Kill below throws, clearing this still ends StartListener's loop after
                    // its next released wait.
                    IsAlive = false;
                    //End the speak and return the result code of 0
                    responseItem = lclid + "~0";
                    // The reply is sent before the kill because nothing after a successful kill
                    // runs, including the log line below.
                    byte[] byKill = Encoding.ASCII.GetBytes(responseItem);
                    UdpClient.Send(byKill, byKill.Length, Receiver);
                    try
                    {
                        Process.GetCurrentProcess().Kill();
                        Log.Write("Successfully killed process");
                    }
                    catch (Exception processKillException)
                    {
                        Log.WriteException(processKillException, "Could not kill process");
                    }
                    return;
                }

                SpeechLib.SpVoice voxVoice = new SpeechLib.SpVoice();
                if (!string.IsNullOrEmpty(voiceName))
                {
                    SpeechLib.ISpeechObjectTokens oVoices = voxVoice.GetVoices();

                    // Every token whose trimmed, case-insensitive description matches is assigned,
                    // so the last duplicate wins. With no match the default voice stays.
                    foreach (SpeechLib.SpObjectToken oVox in oVoices)
                    {
                        if (oVox.GetDescription().Trim().ToUpper() == voiceName.Trim().ToUpper())
                        {
                            voxVoice.Voice = oVox;
                        }
                    }
                }
                SpeechLib.SpFileStream oStream = new SpeechLib.SpFileStream();
                // The format type is set only when the stream exposes a format object. It is set
                // before Open creates the file.
                SpeechLib.SpAudioFormat spAudioFormat = oStream.Format;
                if (spAudioFormat != null)
                {
                    spAudioFormat.Type = SpeechLib.SpeechAudioFormatType.SAFTCCITT_uLaw_8kHzMono;

                }

                try
                {
                    
                    oStream.Open(fileName, SpeechLib.SpeechStreamFileMode.SSFMCreateForWrite, false);
                    voxVoice.AudioOutputStream = oStream;
                    // SVSFIsXML makes the engine parse the text as XML markup. WaitUntilDone(-1)
                    // blocks with no timeout until speaking finishes, so the file is complete
                    // before success is set.
                    voxVoice.Speak(text, SpeechLib.SpeechVoiceSpeakFlags.SVSFIsXML);
                    //Wait until the speech has finished
                    voxVoice.WaitUntilDone(-1);

                    success = true;
                }
                catch (Exception ex1)
                {

                    Log.WriteException(ex1, "Error in Performing Speak!");
                }

                finally
                {
                    //Close the file
                    try
                    {
                        // Errors from closing and releasing are swallowed so they cannot change
                        // the result code or stop the reply.
                        oStream.Close();
                    }
                    catch
                    {
                    }
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(voxVoice);
                    }
                    catch
                    {
                    }
                }

                
                //Send back success or failure
                if (success)
                {
                    responseItem = lclid + "~0";
                }
                else
                {
                    responseItem = lclid + "~-1";

                }
                
                //Send back the result code
                byte[] byRet=   Encoding.ASCII.GetBytes(responseItem);

                Log.Write("Returning Response: {0}", responseItem);

                // The reply always goes to Receiver, the endpoint fixed at construction.
                UdpClient.Send(byRet, byRet.Length, Receiver);
            }
            catch (Exception ex)
            {

                // If an exception reaches here, for example from a send or a COM call outside the
                // inner try, no reply is sent for this request.
                Log.WriteException(ex, "Unhandled Exception!");

            }
        }
    }
}
