/*
 * Reads a whole wave file into a RIFF chunk and its list of recognized subchunks. It remembers the
 * first format, data and list chunk for quick access. FromFile opens the file and parses from its
 * start. The reading constructor walks the chunks using each one's size and offset. WaveUtility
 * uses the recorded offsets to copy sample bytes and to rewrite sizes in place.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CTI32NetLib
{
	class WaveChunkRIFF : WaveChunk
	{
		#region const
		internal const uint RIFF = 0x46464952;
		internal const uint WAVE = 0x45564157;
		#endregion

		#region member variables
		private uint m_RiffType;
		/// <summary>
		/// Every recognized chunk in file order, duplicates included.
		/// </summary>
		private List<WaveChunk> m_WaveChunks = new List<WaveChunk>();
		private WaveChunkFmt m_WaveChunkFmt;
		private WaveChunkData m_WaveChunkData;
		private WaveChunkList m_WaveChunkList;
		#endregion
		#region property
		internal List<WaveChunk> WaveChunks
		{
			get { return m_WaveChunks; }
		}

		internal WaveChunkFmt WaveChunkFmt
		{
			get { return m_WaveChunkFmt; }
			set { m_WaveChunkFmt = value; }
		}
		internal WaveChunkData WaveChunkData
		{
			get { return m_WaveChunkData; }
			set { m_WaveChunkData = value; }
		}
		internal WaveChunkList WaveChunkList
		{
			get { return m_WaveChunkList; }
			set { m_WaveChunkList = value; }
		}
		#endregion
		/// <summary>
		/// A new RIFF body holds only the 4-byte wave type, hence size 4.
		/// </summary>
		internal WaveChunkRIFF() : base(RIFF)
		{
			ChunkDataSize = 4;
			m_RiffType = WAVE;
		}
		/// <summary>
		/// The streams are closed even when parsing throws. The cast fails for a file whose first
		/// chunk is some other recognized type, while an unrecognized first id returns null.
		/// </summary>
		static internal WaveChunkRIFF FromFile(String filename)
		{
			WaveChunkRIFF retVal = null;
			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			try
			{
				retVal = (WaveChunkRIFF)WaveChunkRIFF.FromBinaryReader(br);
			}
			finally
			{
				br.Close(); fs.Close();
			}

			return retVal;
		}
		internal WaveChunkRIFF(BinaryReader br) : base(br)
		{
			ChunkId = RIFF;

			// Rejects a header whose declared size runs past the stream's end once the 8 header
			// bytes are allowed for.
			if (ChunkDataSize + 8 > br.BaseStream.Length && ChunkDataSize > br.BaseStream.Length - 8)
				throw new ApplicationException("FileLength is shorter than ChunkDataSize in the RIFF Header.");
			m_RiffType = br.ReadUInt32();

			if (m_RiffType != WAVE)
				throw new ApplicationException("Bad WAVE Header");
			// Continues while at least 4 bytes for another id remain inside the declared RIFF
			// body, which ends at ChunkDataSize + 8.
			while ((uint)br.BaseStream.Position + 3 < ChunkDataSize + 8)
			{
				WaveChunk wc = WaveChunk.FromBinaryReader(br);
				if (wc != null)
				{
					// Whatever the chunk read of itself, the next one starts after its size and pad byte.
					br.BaseStream.Seek(wc.FilePosition + 8 + wc.ChunkDataSize + wc.ChunkDataSize % 2, SeekOrigin.Begin);
					m_WaveChunks.Add(wc);
					// The first chunk of each kind wins; later duplicates remain only in
					// WaveChunks.
					if (wc is WaveChunkFmt && m_WaveChunkFmt == null)
					{
						m_WaveChunkFmt = (WaveChunkFmt)wc;
					}
					if (wc is WaveChunkData && m_WaveChunkData == null)
					{
						m_WaveChunkData = (WaveChunkData)wc;
					}
					if (wc is WaveChunkList && m_WaveChunkList == null)
					{
						m_WaveChunkList = (WaveChunkList)wc;
					}
				}
				else
				{
					// CORRUPT WAVE FILE!
					ChunkDataSize = (uint)(br.BaseStream.Position - 4 - 8);
					break;
				}
			}
		}
		/// <summary>
		/// Writes only the 12-byte RIFF header with the current size, so subchunks must be written
		/// separately at their own offsets.
		/// </summary>
		internal override void Write(BinaryWriter bw)
		{
			bw.Write(RIFF);
			bw.Write(ChunkDataSize);
			bw.Write(WAVE);
		}
	}
}
