using System;
using System.IO;

namespace CTI32NetLib
{
	/// <summary>
	/// A static utility class to append a wave to another wave file.
	/// It is assumed that both wave files are in the same format and 
	/// the append file has a header and data chunk of the same sort as
	/// the target file.
	/// </summary>
	public class WaveUtility
	{
		/// <summary>
		/// appends a PCM header and data file to another
		/// this only works if there is already a WaveChunkRIFF and WaveChunkData 
		/// in the target base file.
		/// </summary>
		/// <param name="baseFile"></param>
		/// <param name="appendedFile"></param>
		static public void Append(String baseFile, String appendedFile)
		{
			// Both files are parsed and fully checked before the base file is opened for writing.
			WaveChunkRIFF wv_base = WaveChunkRIFF.FromFile(baseFile);
			WaveChunkRIFF wv_append = WaveChunkRIFF.FromFile(appendedFile);

			if (wv_base == null)
				throw new ApplicationException(String.Format("Bad Wave File {0}", baseFile));
			if (wv_base.WaveChunkFmt == null)
				throw new ApplicationException(String.Format("Cant Find Fmt Chunk in File {0}", baseFile));
			if (wv_base.WaveChunkData == null)
				throw new ApplicationException(String.Format("Cant Find Data Chunk in File {0}", baseFile));

			if (wv_append == null)
				throw new ApplicationException(String.Format("Bad Wave File {0}", appendedFile));
			if (wv_append.WaveChunkFmt == null)
				throw new ApplicationException(String.Format("Cant Find Fmt Chunk in File {0}", appendedFile));
			if (wv_append.WaveChunkData == null)
				throw new ApplicationException(String.Format("Cant Find Data Chunk in File {0}", appendedFile));

			// Every fmt field except the extra bytes must match, because raw sample bytes are
			// copied without conversion.
			if (wv_base.WaveChunkFmt.AverageBytesPerSecond != wv_append.WaveChunkFmt.AverageBytesPerSecond ||
				wv_base.WaveChunkFmt.BlockAlign != wv_append.WaveChunkFmt.BlockAlign ||
				wv_base.WaveChunkFmt.CompressionCode != wv_append.WaveChunkFmt.CompressionCode ||
				wv_base.WaveChunkFmt.NumberOfChannels != wv_append.WaveChunkFmt.NumberOfChannels ||
				wv_base.WaveChunkFmt.SampleRate != wv_append.WaveChunkFmt.SampleRate ||
				wv_base.WaveChunkFmt.SignificantBitsPerSample != wv_append.WaveChunkFmt.SignificantBitsPerSample)
			{
				throw new ApplicationException("The Two Wave File Formats are not the same!");
			}

			FileStream fs = new FileStream(baseFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			BinaryWriter bw = new BinaryWriter(fs);

			try
			{
				// Writing starts right after the existing data chunk. Chunks stored after it (past its
				// pad byte) are read first and written again after the appended data.
				long dataEnd = wv_base.WaveChunkData.FilePosition + wv_base.WaveChunkData.ChunkDataSize + 8;
				byte[] trailing = new byte[Math.Max(0, fs.Length - dataEnd - wv_base.WaveChunkData.ChunkDataSize % 2)];
				fs.Position = fs.Length - trailing.Length;
				fs.ReadExactly(trailing);
				fs.Position = dataEnd; // skip past existing data
				// read in append file and write stright through in 256K chunks.

				FileStream fs2 = new FileStream(appendedFile, FileMode.Open, FileAccess.Read, FileShare.Read);
				BinaryReader br = new BinaryReader(fs2);

				try
				{
					br.BaseStream.Position = wv_append.WaveChunkData.FilePosition + 8; // skip past data header
					uint length = wv_append.WaveChunkData.ChunkDataSize;
					// Copies in 256 KB blocks so a large file is never held in memory. A short
					// read still subtracts the full block size.
					while (length > 0)
					{
						// append data in 256K chunks.
						byte[] data = null;
						if (length < 256 * 1024)
						{
							data = br.ReadBytes((int)length);
							length -= length;
						}
						else
						{
							data = br.ReadBytes(256 * 1024);
							length -= 256 * 1024;
						}
						bw.Write(data);
					}
				}
				finally
				{
					br.Close();
					fs2.Close();
				}

				// The data's pad byte, if its size is odd, then the chunks that followed it.
				if (trailing.Length > 0 && (wv_base.WaveChunkData.ChunkDataSize + wv_append.WaveChunkData.ChunkDataSize) % 2 != 0)
					bw.Write((byte)0);
				bw.Write(trailing);

				// The RIFF size is what now follows its header, and the data size grows by the
				// appended byte count. The headers are rewritten only after the data is written, so
				// a failed copy leaves the old sizes in place.
				wv_base.ChunkDataSize = (uint)(fs.Position - wv_base.FilePosition - 8);
				wv_base.WaveChunkData.ChunkDataSize += wv_append.WaveChunkData.ChunkDataSize;
				fs.Position = wv_base.FilePosition;
				wv_base.Write(bw);
				fs.Position = wv_base.WaveChunkData.FilePosition;
				wv_base.WaveChunkData.Write(bw);
			}
			finally
			{
				bw.Close();
				fs.Close();
			}
		}  // end of append

		/// <summary>
		/// Concat a list of header and data PCM files into one larger file.
		/// </summary>
		/// <param name="inputFiles"></param>
		/// <param name="outputFile"></param>
		static public void Concat(String[] inputFiles, String outputFile)
		{			
			if (inputFiles == null || inputFiles.Length < 2)
			{
				throw new ApplicationException("You must specify an array of at least 2 files!");
			}

			WaveChunkRIFF wv_base = WaveChunkRIFF.FromFile(inputFiles[0]);

			if (wv_base == null)
				throw new ApplicationException(String.Format("Bad Wave File {0}", inputFiles[0]));
			if (wv_base.WaveChunkFmt == null)
				throw new ApplicationException(String.Format("Cant Find Fmt Chunk in File {0}", inputFiles[0]));
			if (wv_base.WaveChunkData == null)
				throw new ApplicationException(String.Format("Cant Find Data Chunk in File {0}", inputFiles[0]));
			// The RIFF size starts as the data chunk's offset. Example: data at offset 36 gives
			// 36, which is 4 for "WAVE" plus the header chunks, plus the 8-byte data header.
			wv_base.ChunkDataSize = (uint)wv_base.WaveChunkData.FilePosition; // start out with just header size
			wv_base.WaveChunkData.ChunkDataSize = 0; // nothing written to data other than header.

			WaveChunkRIFF[] wv_append = new WaveChunkRIFF[inputFiles.Length];

			bool success = false; // success in writing

			// The output file is opened before the try block, so a failure while writing the first
			// headers is not cleaned up.
			FileStream fs_out = new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None);
			BinaryWriter bw = new BinaryWriter(fs_out);

			// The output reuses the first file's header offsets: its header, with every chunk
			// before the data (such as LIST), is copied as it is, and the sizes written over it.
			using (FileStream fs_first = new FileStream(inputFiles[0], FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] header = new byte[wv_base.WaveChunkData.FilePosition];
				fs_first.ReadExactly(header);
				bw.Write(header);
			}
			fs_out.Position = wv_base.FilePosition;
			wv_base.Write(bw);
			fs_out.Position = wv_base.WaveChunkFmt.FilePosition;
			wv_base.WaveChunkFmt.Write(bw);
			fs_out.Position = wv_base.WaveChunkData.FilePosition;
			wv_base.WaveChunkData.Write(bw);
			fs_out.Position = wv_base.WaveChunkData.FilePosition + 8; // skip past existing data

			try
			{
				// The loop starts at 0, so the first file's data is included, and its format check
				// against itself always passes.
				for (int i = 0; i < inputFiles.Length; i++)
				{
					wv_append[i] = WaveChunkRIFF.FromFile(inputFiles[i]);

					if (wv_append[i] == null)
						throw new ApplicationException(String.Format("Bad Wave File {0}", inputFiles[i]));
					if (wv_append[i].WaveChunkFmt == null)
						throw new ApplicationException(String.Format("Cant Find Fmt Chunk in File {0}", inputFiles[i]));
					if (wv_append[i].WaveChunkData == null)
						throw new ApplicationException(String.Format("Cant Find Data Chunk in File {0}", inputFiles[i]));

					if (wv_base.WaveChunkFmt.AverageBytesPerSecond != wv_append[i].WaveChunkFmt.AverageBytesPerSecond ||
						wv_base.WaveChunkFmt.BlockAlign != wv_append[i].WaveChunkFmt.BlockAlign ||
						wv_base.WaveChunkFmt.CompressionCode != wv_append[i].WaveChunkFmt.CompressionCode ||
						wv_base.WaveChunkFmt.NumberOfChannels != wv_append[i].WaveChunkFmt.NumberOfChannels ||
						wv_base.WaveChunkFmt.SampleRate != wv_append[i].WaveChunkFmt.SampleRate ||
						wv_base.WaveChunkFmt.SignificantBitsPerSample != wv_append[i].WaveChunkFmt.SignificantBitsPerSample)
					{
						throw new ApplicationException(String.Format("Wave File Format in file {0} is not the same as the first file!",
							inputFiles[i]));
					}

					// read in append file and write stright through in 256K chunks.

					FileStream fs_in = new FileStream(inputFiles[i], FileMode.Open, FileAccess.Read, FileShare.Read);
					BinaryReader br = new BinaryReader(fs_in);

					try
					{
						br.BaseStream.Position = wv_append[i].WaveChunkData.FilePosition + 8; // skip past data header
						uint length = wv_append[i].WaveChunkData.ChunkDataSize;
						while (length > 0)
						{
							// append data in 256K chunks.
							byte[] data = null;
							if (length < 256 * 1024)
							{
								data = br.ReadBytes((int)length);
								length -= length;
							}
							else
							{
								data = br.ReadBytes(256 * 1024);
								length -= 256 * 1024;
							}
							bw.Write(data);
						}
					}
					finally
					{
						br.Close();
						fs_in.Close();
					}

					// update the chunk sizes for RIFF and DATA.
					wv_base.ChunkDataSize += wv_append[i].WaveChunkData.ChunkDataSize;
					wv_base.WaveChunkData.ChunkDataSize += wv_append[i].WaveChunkData.ChunkDataSize;
				}

				// The RIFF and data headers are rewritten with the final sizes once every input is
				// copied.
				fs_out.Position = wv_base.FilePosition;
				wv_base.Write(bw);
				fs_out.Position = wv_base.WaveChunkData.FilePosition;
				wv_base.WaveChunkData.Write(bw);
				success = true;
			}
			finally
			{
				bw.Close();
				fs_out.Close();
				// On any failure the partial output is deleted. An error from the delete is
				// swallowed so the original exception still propagates.
				if (success == false)
				{
					try
					{
						File.Delete(outputFile); // don't leave big output file around if failed
					}
					catch
					{
					}
				}				
			}
		}  // end of concat
	}
}
