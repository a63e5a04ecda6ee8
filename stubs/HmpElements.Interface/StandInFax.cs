// Plain stand-in fax server: the fax ports, sending the pages of TIFF files to the far end and
// receiving the far end's fax (a blank page) into a TIFF file.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CTI32NetLib;

namespace HmpElements.Interface
{
    internal partial class StandInServer
    {
        /// <summary>How long one fax page takes to send or receive.</summary>
        internal const int FaxPageMs = 200;

        Message FaxAction(MFaxAction a)
        {
            Fax f = Find(a.FaxHandle) as Fax;
            int result = f == null ? -1 : 0;
            switch (a.Action)
            {
                case "GetPortCount":
                    result = FaxPorts;
                    break;
                case "OpenFax":
                    result = Add(new Fax(), a.Parm, a.FaxHandle);
                    break;
                case "GetFaxResourceInfo":
                    return f == null ? new MFaxReply { Result = -1 } : new MFaxReply { Result = 0, InternalHandle = f.Handle, DeviceName = f.Name, Busy = f.Allocated };
                case "GetFaxResource":
                    Fax free = devices.Values.OfType<Fax>().FirstOrDefault(x => !x.Allocated);
                    result = free == null ? -1 : free.Handle;
                    if (free != null)
                    {
                        free.Allocated = true;
                    }
                    break;
                case "FreeFaxResource":
                    if (f != null)
                    {
                        f.Allocated = false;
                    }
                    break;
                case "FaxCancel":
                    if (f != null && f.Line != null)
                    {
                        FaxEnds(f, FaxEventType.FaxError, FaxErrorCode.FM_Cancelled, 0, 0);
                    }
                    break;
                // The fax mode is accepted and ignored here.
                case "SetFaxMode":
                    break;
                case "SendFax":
                case "ReceiveFax":
                    StartFax(f, a);
                    break;
                default:
                    result = -1;
                    break;
            }
            return new MFaxReply { Result = result };
        }

        void StartFax(Fax f, MFaxAction a)
        {
            Channel c = Find(a.DeviceHandle) as Channel;
            if (c != null && c.Gone)
            {
                throw new HangupException("The call on " + c.Name + " has ended.");
            }
            f.Line = c;
            if (c == null || c.Disconnected)
            {
                f.Line = null;
                Later(0, () => FaxEnds(f, FaxEventType.FaxError, FaxErrorCode.FM_TxNoDIS_DTC_DSR, 0, 0));
                return;
            }
            bool send = a.Action == "SendFax";
            int pages = 1;
            if (send)
            {
                string missing = a.Filenames.FirstOrDefault(n => !File.Exists(n));
                if (missing != null)
                {
                    Later(0, () => FaxEnds(f, FaxEventType.FaxError, FaxErrorCode.FM_TFFd_PageNotFound, 0, 0));
                    return;
                }
                pages = a.Filenames.Sum(TiffPages);
            }
            int done = 0;
            f.Timer = new Timer(_ =>
            {
                lock (sync)
                {
                    if (f.Line != c)
                    {
                        return;
                    }
                    done++;
                    if (!send)
                    {
                        WriteBlankTiff(a.Filenames[0]);
                    }
                    if (done < pages)
                    {
                        ClientConnection.Push(f.ClientHandle, new MFaxEvent { FaxHandle = f.ClientHandle, FaxEventType = FaxEventType.FaxPageBreak, FaxEventStats = Stats(c, send ? done : 0, send ? 0 : done, FaxErrorCode.FM_Complete) });
                    }
                    else
                    {
                        FaxEnds(f, FaxEventType.FaxCompletedNormally, FaxErrorCode.FM_Complete, send ? done : 0, send ? 0 : done);
                    }
                }
            }, null, FaxPageMs, FaxPageMs);
        }

        void FaxEnds(Fax f, FaxEventType type, FaxErrorCode error, int sent, int received)
        {
            Channel c = f.Line;
            f.Line = null;
            f.Timer?.Dispose();
            f.Timer = null;
            ClientConnection.Push(f.ClientHandle, new MFaxEvent { FaxHandle = f.ClientHandle, FaxEventType = type, FaxEventStats = Stats(c, sent, received, error) });
        }

        /// <summary>The far end's number stands for its station identifier.</summary>
        static FaxEventStats Stats(Channel c, int sent, int received, FaxErrorCode error)
        {
            string farEnd = c == null ? "" : c.RemoteUser;
            // Encoding, width, resolution and bit rate are fixed values here, whatever file was
            // sent.
            return new FaxEventStats
            {
                Encoding = 1, Width = 1728, YRresolution = 3850, BitRate = 14400,
                FaxMessageCode = FaxMessageCode.T30_EOP, FaxErrorCode = error,
                PagesTransmitted = sent, PagesReceived = received, TxSenderIdent = farEnd, RxSenderIdent = farEnd,
            };
        }

        /// <summary>The pages of a TIFF file (its chain of image directories); any other file is one page.</summary>
        static int TiffPages(string filename)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(filename)))
            {
                if (r.BaseStream.Length < 8)
                {
                    return 1;
                }
                byte[] head = r.ReadBytes(4);
                bool little = head[0] == 'I' && head[1] == 'I' && head[2] == 42;
                bool big = head[0] == 'M' && head[1] == 'M' && head[3] == 42;
                if (!little && !big)
                {
                    return 1;
                }
                Func<int, uint> read = n =>
                {
                    byte[] b = r.ReadBytes(n);
                    if (big) Array.Reverse(b);
                    return n == 2 ? BitConverter.ToUInt16(b, 0) : BitConverter.ToUInt32(b, 0);
                };
                int pages = 0;
                for (uint ifd = read(4); ifd != 0 && ifd + 2 <= r.BaseStream.Length && pages < 10000; pages++)
                {
                    r.BaseStream.Position = ifd;
                    uint entries = read(2);
                    r.BaseStream.Position = ifd + 2 + 12 * entries;
                    ifd = read(4);
                }
                return Math.Max(pages, 1);
            }
        }

        /// <summary>Writes a one-page, blank, uncompressed bilevel TIFF (1728 x 1143, fax standard resolution).</summary>
        static void WriteBlankTiff(string filename)
        {
            const int width = 1728, height = 1143, rowBytes = width / 8, entries = 9, dataOffset = 8 + 2 + entries * 12 + 4;
            using (BinaryWriter w = new BinaryWriter(File.Create(filename)))
            {
                w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
                w.Write(8);
                w.Write((ushort)entries);
                Action<ushort, ushort, uint> entry = (tag, type, value) => { w.Write(tag); w.Write(type); w.Write(1); w.Write(value); };
                entry(256, 4, width);                    // ImageWidth
                entry(257, 4, height);                   // ImageLength
                entry(258, 3, 1);                        // BitsPerSample
                entry(259, 3, 1);                        // Compression: none
                entry(262, 3, 0);                        // Photometric: white is zero
                entry(273, 4, dataOffset);               // StripOffsets
                entry(277, 3, 1);                        // SamplesPerPixel
                entry(278, 4, height);                   // RowsPerStrip
                entry(279, 4, rowBytes * height);        // StripByteCounts
                w.Write(0);
                w.Write(new byte[rowBytes * height]);
            }
        }
    }
}
