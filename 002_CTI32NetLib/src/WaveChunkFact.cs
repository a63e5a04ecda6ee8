/*
 * Fact chunk handled like the data chunk: reading skips its body, and Write emits only the id and
 * size, not the body.
 */
using System.IO;

namespace CTI32NetLib
{
	class WaveChunkFact : WaveChunk
	{
		internal const uint FACT = 0x74636166;
		internal WaveChunkFact()
			: base(FACT)
		{ }
		internal WaveChunkFact(BinaryReader br) : base(br)
		{
			ChunkId = FACT;
			br.BaseStream.Seek(ChunkDataSize,SeekOrigin.Current);
		}
		internal override void Write(BinaryWriter bw)
		{
			bw.Write(FACT);
			bw.Write(ChunkDataSize);
		}
	}
}
