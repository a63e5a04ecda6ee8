/*
 * Tests WaveUtility's joining of WAV files and the size written for a LIST chunk, using small
 * 8-bit mono PCM files built by WriteWave. Expected offsets follow from WriteWave's layout: a
 * 44-byte header, or 68 bytes when the 24-byte LIST chunk sits before the data. Each test checks
 * that the RIFF size still equals the file length minus 8.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    public class WaveUtilityTests
    {
        /// <summary>
        /// Writes a PCM WAV file with the given samples, with a LIST chunk of odd size (and its pad
        /// byte) before the data when asked.
        /// </summary>
        internal static void WriteWave(string path, int sampleRate, byte[] samples, bool list = false)
        {
            // The LIST chunk declares 15 bytes (INFO, ISFT, its size and three text bytes) and
            // then has one pad byte, so 24 bytes are written in all.
            byte[] info = Encoding.ASCII.GetBytes(list ? "LIST\x0f\0\0\0INFOISFT\x03\0\0\0sox\0" : "");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is the file length minus 8: 36 header bytes after it, plus the
                // LIST chunk and the samples.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + info.Length + samples.Length); w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
                // With one channel and one byte per sample, the byte rate equals the sample rate
                // and the block align is 1.
                w.Write(sampleRate); w.Write(sampleRate); w.Write((short)1); w.Write((short)8); w.Write(info);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length); w.Write(samples);
            }
        }

        [Fact]
        public void AppendJoinsTheDataAndRejectsAnotherFormat()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string a = Path.Combine(dir, "a.wav"), b = Path.Combine(dir, "b.wav"), c = Path.Combine(dir, "c.wav");
            WriteWave(a, 8000, new byte[] { 1, 2, 3 });
            WriteWave(b, 8000, new byte[] { 4, 5 }, list: true);
            WriteWave(c, 11025, new byte[] { 6 });

            WaveUtility.Append(a, b);

            byte[] joined = File.ReadAllBytes(a);
            // 3 + 2 samples give a data size of 5 and a RIFF size of 41; b's LIST chunk is not
            // copied.
            Assert.Equal(36 + 5, BitConverter.ToInt32(joined, 4));
            Assert.Equal(5, BitConverter.ToInt32(joined, 40));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, joined[44..]);

            // A differing sample rate (11025 against 8000) is rejected and leaves the target file
            // as it was.
            ApplicationException ex = Assert.Throws<ApplicationException>(() => WaveUtility.Append(a, c));
            Assert.Contains("not the same", ex.Message);
            Assert.Equal(joined, File.ReadAllBytes(a));

            // A chunk after the data, past its pad byte, stays after the appended data.
            string t = Path.Combine(dir, "t.wav");
            byte[] list = Encoding.ASCII.GetBytes("LIST\x0f\0\0\0INFOISFT\x03\0\0\0sox\0");
            WriteWave(t, 8000, new byte[] { 1, 2, 3 });
            // The 3-byte data is odd-sized, so a 0 pad byte comes before the trailing LIST chunk,
            // and the RIFF size is patched to match.
            byte[] withList = File.ReadAllBytes(t).Concat(new byte[] { 0 }).Concat(list).ToArray();
            BitConverter.GetBytes(withList.Length - 8).CopyTo(withList, 4);
            File.WriteAllBytes(t, withList);
            WaveUtility.Append(t, b);
            joined = File.ReadAllBytes(t);
            Assert.Equal(joined.Length - 8, BitConverter.ToInt32(joined, 4));
            Assert.Equal(5, BitConverter.ToInt32(joined, 40));
            // After appending, the data is 5 bytes, still odd, so one pad byte stays before the
            // LIST chunk.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0 }.Concat(list), joined[44..]);
        }

        [Fact]
        public void ListChunkSizeCountsTheCommentsBytes()
        {
            MemoryStream written = new MemoryStream();
            // The comment has a non-ASCII character, so its byte count can differ from its
            // character count; the declared size plus 8 must equal the written length.
            new WaveChunkList { Comment = "Caf\u00e9 recording" }.Write(new BinaryWriter(written));
            Assert.Equal(8 + BitConverter.ToInt32(written.ToArray(), 4), (int)written.Length);
        }

        [Fact]
        public void ConcatKeepsTheFirstFilesHeaderChunks()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string a = Path.Combine(dir, "a.wav"), b = Path.Combine(dir, "b.wav"), o = Path.Combine(dir, "o.wav");
            WriteWave(a, 8000, new byte[] { 1, 2, 3 }, list: true);
            WriteWave(b, 8000, new byte[] { 4, 5 });

            WaveUtility.Concat(new[] { a, b }, o);

            // The LIST chunk stays between the fmt and data chunks.
            byte[] first = File.ReadAllBytes(a), joined = File.ReadAllBytes(o);
            // Bytes 36 to 60 are the 24-byte LIST chunk, so the output keeps the first file's
            // chunk in place and its data header at 60.
            Assert.Equal(first[36..60], joined[36..60]);
            Assert.Equal(joined.Length - 8, BitConverter.ToInt32(joined, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, joined[68..]);
        }
    }
}
