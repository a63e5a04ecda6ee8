using System;
using System.IO;
using System.Threading;

namespace CTI32BaseLibrary
{
	public delegate void StreamEvent(StreamEventArgs sea);
	public delegate void StreamEndOfDataEvent(StreamEndOfDataEventArgs seodea);
	public delegate void StreamStopped();

	public class StreamEventArgs : EventArgs
	{
		public byte[] DataBlock;
		public long ByteCount;
	}

	public class StreamEndOfDataEventArgs : EventArgs
	{
		/// <summary>
		/// Set by a handler to keep following the file as it grows.
		/// </summary>
		public bool ContinueStreaming;
	}

	/// <summary>
	/// Streams a file in blocks on its own thread. At the end of the data it asks its handlers
	/// whether to go on; when one says so, it waits for the file to grow and streams the rest.
	/// StreamStopped tells that the streaming ended by itself, not through StopStreaming.
	/// </summary>
	public class FileStreamer
	{
		public event StreamEvent StreamEvent;
		public event StreamEndOfDataEvent StreamEndOfDataEvent;
		public event StreamStopped StreamStopped;

		private const int GrowthWaitMs = 250;
		private readonly int blockSize;
		private string fileName;
		private Thread thread;
		private volatile bool stop;

		public FileStreamer(int blockSize)
		{
			this.blockSize = blockSize;
		}

		public void SetFileName(string fileName)
		{
			this.fileName = fileName;
		}

		/// <summary>
		/// Opens the file (a missing one throws here) and streams it from offset on.
		/// </summary>
		public void StartStreaming(long offset)
		{
			FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			file.Position = offset;
			stop = false;
			thread = new Thread(() => Stream(file));
			thread.IsBackground = true;
			thread.Name = "FileStreamer";
			thread.Start();
		}

		/// <summary>
		/// Stops streaming and waits for the streaming thread to end.
		/// </summary>
		public void StopStreaming()
		{
			StopStreamingNoWait();
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join();
		}

		/// <summary>
		/// Stops streaming without waiting; for use from a stream event handler.
		/// </summary>
		public void StopStreamingNoWait()
		{
			stop = true;
		}

		private void Stream(FileStream file)
		{
			try
			{
				byte[] block = new byte[blockSize];
				while (!stop)
				{
					int count = file.Read(block, 0, blockSize);
					if (count > 0)
					{
						StreamEventArgs sea = new StreamEventArgs();
						sea.DataBlock = block;
						sea.ByteCount = count;
						if (StreamEvent != null)
							StreamEvent(sea);
						continue;
					}
					StreamEndOfDataEventArgs seodea = new StreamEndOfDataEventArgs();
					if (StreamEndOfDataEvent != null)
						StreamEndOfDataEvent(seodea);
					if (!seodea.ContinueStreaming)
						break;
					Thread.Sleep(GrowthWaitMs);
				}
			}
			finally
			{
				file.Close();
			}
			if (!stop && StreamStopped != null)
				StreamStopped();
		}
	}
}
