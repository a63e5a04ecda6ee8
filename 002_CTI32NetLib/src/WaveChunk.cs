/*
 * Base for the chunks of a RIFF wave file, each with an id, a data size and the header's offset in
 * the file. FromBinaryReader reads a 4-byte id and builds the subclass for it. A subclass's
 * reading constructor reads the size and then its own body. Write emits the chunk's header and any
 * body the subclass keeps.
 */
using System.IO;

namespace CTI32NetLib
{
	abstract class WaveChunk
	{
		private uint m_ChunkId;
		private uint m_ChunkDataSize;
		#region abstract
		abstract internal void Write(BinaryWriter bw);
		#endregion
		#region Properties
		internal uint ChunkId
		{
			get { return m_ChunkId; }
			set { m_ChunkId = value; }
		}

		internal uint ChunkDataSize
		{
			get { return m_ChunkDataSize; }
			set { m_ChunkDataSize = value; }
		}
		/// <summary>
		/// -1 marks a chunk built in memory rather than read from a stream.
		/// </summary>
		private long m_FilePosition = -1;
		internal long FilePosition
		{
			get { return m_FilePosition; }
			set { m_FilePosition = value; }
		}
		#endregion
		internal WaveChunk(uint chunkId)
		{
			m_ChunkId = chunkId;
		}
		internal WaveChunk(BinaryReader br)
		{
			// The caller has already consumed the 4-byte id, so the header began 4 bytes back,
			// e.g. Position 16 gives FilePosition 12.
			m_FilePosition = br.BaseStream.Position - 4; // track header position
			m_ChunkDataSize = br.ReadUInt32();
		}
		internal static WaveChunk FromBinaryReader(BinaryReader br)
		{
			uint chunkId = br.ReadUInt32();

			switch (chunkId)
			{
				case WaveChunkRIFF.RIFF:
					return new WaveChunkRIFF(br);
				case WaveChunkFmt.FMT:
					return new WaveChunkFmt(br);
				case WaveChunkData.DATA:
					return new WaveChunkData(br);
				case WaveChunkFact.FACT:
					return new WaveChunkFact(br);
				case WaveChunkList.LIST:
					return new WaveChunkList(br);
			}
			// An unrecognized id yields null with its 4 bytes already consumed; WaveChunkRIFF
			// treats that as the end of usable chunks.
			return null;
		}
	}
}
