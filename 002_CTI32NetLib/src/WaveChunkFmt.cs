/*
 * Format chunk holding the audio format fields, read in file order and written back in the same
 * order. The 16 fixed bytes are always present. Past them come an optional extension: a 2-byte
 * size and then extra bytes, used whenever ChunkDataSize exceeds 16. WaveUtility compares these
 * fields to decide whether two files can be joined.
 */
using System.IO;

namespace CTI32NetLib
{
	class WaveChunkFmt : WaveChunk
	{
		public const uint FMT = 0x20746D66;
		private ushort m_CompressionCode;
		private ushort m_NumberOfChannels;
		private uint m_SampleRate;
		private uint m_AverageBytesPerSecond;
		private ushort m_BlockAlign;
		private ushort m_SignificantBitsPerSample;
		private ushort m_ExtraFormatBytesDataSize;
		private byte[] m_ExtraFormatBytes;

		#region Properties
		internal ushort CompressionCode
		{
			get { return m_CompressionCode; }
			set { m_CompressionCode = value; }
		}
		internal ushort NumberOfChannels
		{
			get { return m_NumberOfChannels; }
			set { m_NumberOfChannels = value; }
		}
		internal uint SampleRate
		{
			get { return m_SampleRate; }
			set { m_SampleRate = value; }
		}
		internal uint AverageBytesPerSecond
		{
			get { return m_AverageBytesPerSecond; }
			set { m_AverageBytesPerSecond = value; }
		}
		internal ushort BlockAlign
		{
			get { return m_BlockAlign; }
			set { m_BlockAlign = value; }
		}
		internal ushort SignificantBitsPerSample
		{
			get { return m_SignificantBitsPerSample; }
			set { m_SignificantBitsPerSample = value; }
		}
		internal ushort ExtraFormatBytesDataSize
		{
			get { return m_ExtraFormatBytesDataSize; }
			set { m_ExtraFormatBytesDataSize = value; }
		}
		internal byte[] ExtraFormatBytes
		{
			get { return m_ExtraFormatBytes; }
			set { m_ExtraFormatBytes = value; }
		}
		#endregion
		/// <summary>
		/// 16 is the byte count of the six fixed fields (2+2+4+4+2+2), so a new chunk is written
		/// without the extension.
		/// </summary>
		internal WaveChunkFmt() : base(FMT)
		{
			ChunkDataSize = 16;
			m_CompressionCode = 0;
			m_NumberOfChannels = 0;
			m_SampleRate = 0;
			m_AverageBytesPerSecond = 0;
			m_BlockAlign = 0;
			m_SignificantBitsPerSample = 0;
			m_ExtraFormatBytesDataSize = 0;
			m_ExtraFormatBytes = null;
		}
		internal WaveChunkFmt(BinaryReader br)
			: base(br)
		{
			ChunkId = FMT;
			m_CompressionCode = br.ReadUInt16();
			m_NumberOfChannels = br.ReadUInt16();
			m_SampleRate = br.ReadUInt32();
			m_AverageBytesPerSecond = br.ReadUInt32();
			m_BlockAlign = br.ReadUInt16();
			m_SignificantBitsPerSample = br.ReadUInt16();
			// Only a size above 16 means an extension size field follows the fixed fields.
			if (ChunkDataSize > 16)
			{
				m_ExtraFormatBytesDataSize = br.ReadUInt16();
				// A zero extension size is replaced by what the chunk size leaves over after the
				// 18 bytes of fixed fields and size field; e.g. ChunkDataSize 21 gives len 3,
				// stored as 3, with 4 bytes read to include the pad byte.
				if (m_ExtraFormatBytesDataSize == 0)
				{
					long len = ChunkDataSize - 18;
					m_ExtraFormatBytesDataSize = (ushort)len;
					if (len % 2 == 1)
						len += 1;
					m_ExtraFormatBytes = br.ReadBytes((ushort)len);
				}
				else
				{
					m_ExtraFormatBytes = new byte[m_ExtraFormatBytesDataSize];
					m_ExtraFormatBytes = br.ReadBytes(m_ExtraFormatBytesDataSize);
				}
			}
		}
		/// <summary>
		/// Mirrors the reader: the extension size field is written only when ChunkDataSize exceeds
		/// 16, and the extra bytes only when that size is nonzero.
		/// </summary>
		internal override void Write(BinaryWriter bw)
		{
			bw.Write(FMT);
			bw.Write(ChunkDataSize);
			bw.Write(m_CompressionCode);
			bw.Write(m_NumberOfChannels);
			bw.Write(m_SampleRate);
			bw.Write(m_AverageBytesPerSecond);
			bw.Write(m_BlockAlign);
			bw.Write(m_SignificantBitsPerSample);
			if (ChunkDataSize > 16)
			{
				bw.Write(m_ExtraFormatBytesDataSize);
				if (m_ExtraFormatBytesDataSize != 0)
				{
					// A missing array is replaced by a zero-filled one of the declared length, so
					// the written body still matches ExtraFormatBytesDataSize.
					if (m_ExtraFormatBytes == null)
						m_ExtraFormatBytes = new byte[m_ExtraFormatBytesDataSize];
					bw.Write(m_ExtraFormatBytes);
				}
			}
		}
	}
	
}
