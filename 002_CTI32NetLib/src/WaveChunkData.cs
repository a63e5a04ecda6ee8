/*
 * Data chunk that keeps only its size and offset: reading skips over the sample bytes, and Write
 * emits just the 8-byte header so it can overwrite one in place.
 */
using System.IO;

namespace CTI32NetLib
{
	class WaveChunkData : WaveChunk
	{
		internal const uint DATA = 0x61_7461_64;
		internal WaveChunkData()
			: base(DATA)
		{
		}
		internal WaveChunkData(BinaryReader br)
			: base(br)
		{
			ChunkId = WaveChunkData.DATA;
			br.BaseStream.Seek(ChunkDataSize, SeekOrigin.Current);
		}
		internal override void Write(BinaryWriter bw)
		{
			bw.Write(DATA);			
			bw.Write(ChunkDataSize);
		}
	}
}
