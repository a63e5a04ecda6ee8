using System;
using System.IO;

namespace CTI32NetLib
{
	class WaveChunkList : WaveChunk
	{
		public const uint LIST = 0x54_5349_4C;
		public const uint INFO = 0x4F_464E_49;
		public const uint ICMT = 0x54_4D43_49;

		private uint m_ICMT_chunk_size;
		private String m_Comment;
	
		#region properties

		internal uint ICMTChunkSize
		{
			get { return m_ICMT_chunk_size; }
			set { m_ICMT_chunk_size = value; }
		}
		internal String Comment
		{
			get { return m_Comment; }
			set { m_Comment = value; }
		}
		#endregion

		internal WaveChunkList() : base(LIST)
		{ }
		/// <summary>
		/// Only an INFO list whose first entry is ICMT is decoded; the RIFF reader steps over the
		/// rest of the chunk.
		/// </summary>
		internal WaveChunkList(BinaryReader br) : base(br)
		{
			ChunkId = WaveChunkList.LIST;
			uint info = br.ReadUInt32();
			uint icmt = br.ReadUInt32();
			if (info == WaveChunkList.INFO && icmt == WaveChunkList.ICMT)
			{
				ICMTChunkSize = br.ReadUInt32();
				// ICMTChunkSize comes straight from the file, and ReadBytes stops early at end of
				// stream.
				byte[] data = br.ReadBytes((int)ICMTChunkSize);   // could be a lot!!
				m_Comment = System.Text.Encoding.ASCII.GetString(data);
			}
		}
		/// <summary>
		/// Pads the comment to an even length with a NUL byte and recomputes the chunk size. This
		/// also changes Comment itself.
		/// </summary>
		internal override void Write(BinaryWriter bw)
		{
			uint len = (uint)Comment.Length;
			
			if (len % 2 != 0)
			{
				len += 1;
				Comment = Comment + '\0';
			}
			// Example: a 5-char comment pads to 6, so ChunkDataSize is 6 + 12 = 18 (INFO, ICMT and
			// the length field).
			ChunkDataSize = len + 4 + 4 + 4;
			bw.Write(LIST);
			bw.Write(ChunkDataSize);
			bw.Write(INFO);
			bw.Write(ICMT);
			bw.Write(len);
			// Written as ASCII, one byte a character as the reader takes it, so len bytes are
			// written; a non-ASCII character becomes '?'.
			bw.Write(System.Text.Encoding.ASCII.GetBytes(Comment));
		}
	}
}
