/*
 * Holds a write-only compressing stream that splits input into fixed-size blocks, compresses them
 * on thread-pool threads and writes them back in input order; a latency tracker that averages
 * timing samples on its own thread and pushes a clock offset to ServerClock; and several GUI
 * pieces, chiefly a chat popup that builds its buttons from the tapped message. In
 * ParallelDeflateStream, Write fills pooled buffers, DeflateOne compresses a full buffer and
 * queues its index, and EmitPendingBuffers writes a queued block only when its sequence number is
 * next; Close must run to write the trailer and set the final CRC. LatencyTracker.AddSample only
 * enqueues, and the worker thread started in its constructor calls Analyze once a second.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.Diagnostics;

using System.IO;

using System.Linq;

using System.Text;

using System.Threading;




using UnityEngine;




using Object = UnityEngine.Object;

using Debug = UnityEngine.Debug;

using Mineria.GUI;

using SH.GUI.Dialog;

using SH.Model;





public sealed class ParallelDeflateStream : Stream
{
	/// <summary>
	/// Pool of work buffers; blocks move through _toFill and _toWrite as indices into this list.
	/// </summary>
	private List<CompressionBuffer> _contextBuffers;
	
	private bool _leaveOpen;
	
	/// <summary>
	/// Guard against reentry into EmitPendingBuffers; FlushOutput also returns at once while it is
	/// set.
	/// </summary>
	private bool _emitting;
	
	private Stream _outStream;
	
	/// <summary>
	/// Upper bound on the pool size, at least 4 and 16 unless changed before the first write.
	/// </summary>
	private int _maxBufferPairs;
	
	private AutoResetEvent _compressedEvent;
	
	private bool _disposed;
	
	private bool _firstWriteDone;
	
	/// <summary>
	/// Index of the buffer currently being filled, or -1 when the next Write must take one from
	/// _toFill.
	/// </summary>
	private int _currentlyFilling;
	
	/// <summary>
	/// Sequence number of the latest buffer taken for filling; each block's
	/// CompressionBuffer.Length is set to it.
	/// </summary>
	private int _lastFilled;
	
	/// <summary>
	/// Sequence number of the last block written out; a block is written only when its sequence is
	/// exactly one higher.
	/// </summary>
	private int _lastWritten;
	
	/// <summary>
	/// Highest sequence number DeflateOne has finished, kept as a maximum under _latestLock.
	/// </summary>
	private int _latestCrcTaskComplete;
	
	private int _Crc32;
	
	private Crc32Calculator _runningCrc;
	
	/// <summary>
	/// Indices of compressed buffers waiting to be written; DeflateOne fills it from pool threads,
	/// so every access holds its monitor.
	/// </summary>
	private Queue<int> _toWrite;
	
	/// <summary>
	/// Indices of free buffers; only the caller's thread touches it, so it is not locked.
	/// </summary>
	private Queue<int> _toFill;
	
	private long _totalBytesProcessed;
	
	private CompressionStrength _compressionLevel;
	
	/// <summary>
	/// First exception raised on a compression thread, rethrown by the next Write, Flush or Close.
	/// </summary>
	private volatile Exception _pendingException;
	
	/// <summary>
	/// Set once a pending exception has been thrown; afterwards Flush and Close return without
	/// doing anything.
	/// </summary>
	private bool _handlingException;
	
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private FlushOptions _strategy;
	
	public ParallelDeflateStream(Stream stream) : this(stream, CompressionStrength.Default, FlushOptions.Default, false)
	{
	}
	
	public ParallelDeflateStream(Stream stream, CompressionStrength level) : this(stream, level, FlushOptions.Default, false)
	{
	}
	
	public ParallelDeflateStream(Stream stream, bool leaveOpen) : this(stream, CompressionStrength.Default, FlushOptions.Default, leaveOpen)
	{
	}
	
	public ParallelDeflateStream(Stream stream, CompressionStrength level, bool leaveOpen) : this(stream, level, FlushOptions.Default, leaveOpen)
	{
	}
	
	private int _bufferSize = DefaultBufferSize;
	
	private object _latestLock = new object();
	
	private object _pendingExceptionLock = new object();
	
	public ParallelDeflateStream(Stream stream, CompressionStrength level, FlushOptions strategy, bool leaveOpen)
	{
		this._outStream = stream;
		this._compressionLevel = level;
		this.SetStrategy(strategy);
		this._leaveOpen = leaveOpen;
		// The pool itself is built on the first non-empty Write, so block size and buffer count
		// must be set before then to take effect.
		this.SetBufferBlocks(16);
	}
	
	private static readonly int DefaultBufferSize = 65536;
	
	private static readonly int BufferPairsPerCore = 4;
	
	public FlushOptions GetStrategy()
	{
		return this._strategy;
	}
	
	private void SetStrategy(FlushOptions strategy)
	{
		this._strategy = strategy;
	}
	
	public int GetBufferBlocks()
	{
		return this._maxBufferPairs;
	}
	
	public void SetBufferBlocks(int value)
	{
		if (value < 4)
		{
			throw new ArgumentException(StringTable.igx(-474619296), StringTable.igx(-474619275));
		}
		this._maxBufferPairs = value;
	}
	
	public int GetBlockSize()
	{
		return this._bufferSize;
	}
	
	public void SetBlockSize(int value)
	{
		if (value < 1024)
		{
			throw new ArgumentOutOfRangeException(StringTable.igx(-474619349), StringTable.igx(-474619336));
		}
		this._bufferSize = value;
	}

	public int GetCrc32()
	{
		return this._Crc32;
	}
	
	public long GetTotalBytesIn()
	{
		return this._totalBytesProcessed;
	}
	
	private void InitializePool()
	{
		this._toWrite = new Queue<int>();
		this._toFill = new Queue<int>();
		this._contextBuffers = new List<CompressionBuffer>();
		// Pool size is 4 buffers per core, capped by _maxBufferPairs: 8 cores give 32, cut to 16
		// with the default cap.
		int num = ParallelDeflateStream.BufferPairsPerCore * Environment.ProcessorCount;
		num = Math.Min(num, this._maxBufferPairs);
		for (int i = 0; i < num; i++)
		{
			this._contextBuffers.Add(new CompressionBuffer(this._bufferSize, this._compressionLevel, this.GetStrategy(), i));
			this._toFill.Enqueue(i);
		}
		this._compressedEvent = new AutoResetEvent(false);
		this._runningCrc = new Crc32Calculator();
		// Counters start at -1 so the first filled block gets sequence 0 and the first block
		// written must be 0.
		this._currentlyFilling = -1;
		this._lastFilled = -1;
		this._lastWritten = -1;
		this._latestCrcTaskComplete = -1;
	}
	
	public override void Write(byte[] buffer, int offset, int count)
	{
		bool flag = false;
		if (this._disposed)
		{
			throw new InvalidOperationException();
		}
		// A failure from a background compression surfaces here and is cleared, so it is thrown
		// only once.
		if (this._pendingException != null)
		{
			this._handlingException = true;
			Exception ex = this._pendingException;
			this._pendingException = null;
			throw ex;
		}
		if (count == 0)
		{
			return;
		}
		// The pool is created lazily, and Reset clears this flag so the next write builds a fresh
		// pool.
		if (!this._firstWriteDone)
		{
			this.InitializePool();
			this._firstWriteDone = true;
		}

		do
		{
			// Writes finished blocks without blocking, except when the previous pass found no free
			// buffer: then flag makes it wait for a compression to finish.
			this.EmitPendingBuffers(false, flag);
			flag = false;
			int num2;
			if (this._currentlyFilling >= 0)
			{
				num2 = this._currentlyFilling;
			}
			else
			{
				if (this._toFill.Count == 0)
				{
					// No free buffer; count is unchanged, so the loop runs again and waits inside
					// EmitPendingBuffers.
					flag = true;
					continue;
				}
				num2 = this._toFill.Dequeue();
				this._lastFilled++;
			}
			CompressionBuffer workItem = this._contextBuffers[num2];
			int num3;
			// Copies as much as fits: with 65536-byte blocks, writing 100000 bytes fills one
			// buffer with 65536 and sends it off, then leaves 34464 in a second buffer as
			// _currentlyFilling.
			if (workItem.Input.Length - workItem.Remaining > count)
			{
				num3 = count;
			}
			else
			{
				num3 = workItem.Input.Length - workItem.Remaining;
			}
			// Tags the buffer with its sequence number, which EmitPendingBuffers uses to restore
			// input order.
			workItem.Length = this._lastFilled;
			Buffer.BlockCopy(buffer, offset, workItem.Input, workItem.Remaining, num3);
			count -= num3;
			offset += num3;
			workItem.Remaining += num3;
			if (workItem.Remaining == workItem.Input.Length)
			{
				// A full buffer goes to the thread pool and the next write starts a new one.
				if (!ThreadPool.QueueUserWorkItem(new WaitCallback(this.DeflateOne), workItem))
				{
					throw new Exception(StringTable.igx(-474619159));
				}
				this._currentlyFilling = -1;
			}
			else
			{
				this._currentlyFilling = num2;
			}
		}
		while (count > 0);
	}
	
	private void FinishStream()
	{
		// Compresses empty input with the Finish flag into a small buffer to produce the stream's
		// closing bytes.
		byte[] array = new byte[128];
		ZStream compressor = new ZStream();
		int num = compressor.StartInflate(this._compressionLevel, false);
		compressor.InputBuffer = null;
		compressor.NextInputIndex = 0;
		compressor.AvailableInput = 0;
		compressor.OutputBuffer = array;
		compressor.NextOutputIndex = 0;
		compressor.AvailableOutput = array.Length;
		num = compressor.InflateBuffer(CompressionDictionary.Finish);
		// Any result other than 0 or 1 throws with the compressor's message.
		if (num != 1 && num != 0)
		{
			throw new Exception(StringTable.igx(-474619189) + compressor.Message);
		}
		if (array.Length - compressor.AvailableOutput > 0)
		{
			this._outStream.Write(array, 0, array.Length - compressor.AvailableOutput);
		}
		compressor.EndInflate();
		// The running CRC covers only blocks already written, which is why FlushOutput drains
		// every block before calling this.
		this._Crc32 = this._runningCrc.GetHashValue();
	}
	
	private void FlushOutput(bool lastInput)
	{
		if (this._disposed)
		{
			throw new InvalidOperationException();
		}
		if (this._emitting)
		{
			return;
		}
		// A partly filled buffer is compressed synchronously on the calling thread so its bytes
		// are not held back.
		if (this._currentlyFilling >= 0)
		{
			CompressionBuffer workItem = this._contextBuffers[this._currentlyFilling];
			this.DeflateOne(workItem);
			this._currentlyFilling = -1;
		}
		if (lastInput)
		{
			// For the final flush, waits until every compressed block is written before the
			// trailer is added.
			this.EmitPendingBuffers(true, false);
			this.FinishStream();
		}
		else
		{
			this.EmitPendingBuffers(false, false);
		}
	}
	
	public override void Flush()
	{
		if (this._pendingException != null)
		{
			this._handlingException = true;
			Exception ex = this._pendingException;
			this._pendingException = null;
			throw ex;
		}
		if (this._handlingException)
		{
			return;
		}
		// Flush writes what is ready without finishing the stream; more writes may follow.
		this.FlushOutput(false);
	}
	
	public override void Close()
	{
		if (this._pendingException != null)
		{
			this._handlingException = true;
			Exception ex = this._pendingException;
			this._pendingException = null;
			throw ex;
		}
		if (this._handlingException)
		{
			return;
		}
		// A second Close does nothing; the output stream is closed only when leaveOpen was false.
		if (this._disposed)
		{
			return;
		}
		this.FlushOutput(true);
		if (!this._leaveOpen)
		{
			this._outStream.Close();
		}
		this._disposed = true;
	}
	
	public void ReleaseAll()
	{
		this.Close();
		this._contextBuffers = null;
		this.Dispose(true);
	}
	
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
	}
	
	public void Reset(Stream stream)
	{
		// Before the first write there is no pool and nothing to reset. Afterwards the stream,
		// closed or not, can be reused on a new output stream; all counters and the CRC start
		// over.
		if (!this._firstWriteDone)
		{
			return;
		}
		this._toWrite.Clear();
		this._toFill.Clear();
		foreach (CompressionBuffer workItem in this._contextBuffers)
		{
			this._toFill.Enqueue(workItem.Level);
			workItem.Length = -1;
		}
		this._firstWriteDone = false;
		this._totalBytesProcessed = 0L;
		this._runningCrc = new Crc32Calculator();
		this._disposed = false;
		this._currentlyFilling = -1;
		this._lastFilled = -1;
		this._lastWritten = -1;
		this._latestCrcTaskComplete = -1;
		this._outStream = stream;
	}
	
	private void EmitPendingBuffers(bool doAll, bool mustWait)
	{
		if (this._emitting)
		{
			return;
		}
		this._emitting = true;
		// A full drain or a caller with no free buffer first waits for at least one compression to
		// finish.
		if (doAll || mustWait)
		{
			this._compressedEvent.WaitOne();
		}
		do
		{
			int firstSkip = -1;
			int num;
			// Lock timeout: 200 ms while draining everything, infinite when a buffer is needed,
			// zero for an opportunistic pass.
			if (doAll)
			{
				num = 200;
			}
			else if (mustWait)
			{
				num = -1;
			}
			else
			{
				num = 0;
			}
			int timeout = num;
			int nextToWrite;
			do
			{
				if (Monitor.TryEnter(this._toWrite, timeout))
				{
					nextToWrite = -1;
					try
					{
						if (this._toWrite.Count > 0)
						{
							nextToWrite = this._toWrite.Dequeue();
						}
					}
					finally
					{
						Monitor.Exit(this._toWrite);
					}
					if (nextToWrite >= 0)
					{
						CompressionBuffer workItem = this._contextBuffers[nextToWrite];
						// Out of order: the block goes back to the queue. Seeing the same block
						// skipped twice means no queued block is next, so the loop waits for
						// another compression to finish.
						if (workItem.Length != this._lastWritten + 1)
						{
							lock (this._toWrite)
							{
								this._toWrite.Enqueue(nextToWrite);
							}
							if (firstSkip == nextToWrite)
							{
								this._compressedEvent.WaitOne();
								firstSkip = -1;
							}
							else if (firstSkip == -1)
							{
								firstSkip = nextToWrite;
							}
						}
						else
						{
							firstSkip = -1;
							// Offset holds the compressed length, Position the block's CRC and
							// Remaining its input length, so the CRC is combined in input order.
							this._outStream.Write(workItem.Output, 0, workItem.Offset);
							this._runningCrc.AppendCrc(workItem.Position, workItem.Remaining);
							this._totalBytesProcessed += workItem.Remaining;
							workItem.Remaining = 0;
							this._lastWritten = workItem.Length;
							// The buffer is free for filling again once its output is written.
							this._toFill.Enqueue(workItem.Level);
							// After the awaited block is written the remaining pass no longer
							// blocks.
							if (timeout == -1)
							{
								timeout = 0;
							}
						}
					}
				}
				else
				{
					nextToWrite = -1;
				}
			}
			while (nextToWrite >= 0);
		}
		while (doAll && this._lastWritten != this._latestCrcTaskComplete);
		this._emitting = false;
	}
	
	private void DeflateOne(object state)
	{
		CompressionBuffer workItem = (CompressionBuffer)state;
		try
		{
			// CRC is taken over the raw input before compression and stored in Position for
			// EmitPendingBuffers.
			Crc32Calculator crc = new Crc32Calculator();
			crc.AppendBuffer(workItem.Input, 0, workItem.Remaining);
			this.DeflateBuffer(workItem);
			workItem.Position = crc.GetHashValue();
			lock (this._latestLock)
			{
				if (workItem.Length > this._latestCrcTaskComplete)
				{
					this._latestCrcTaskComplete = workItem.Length;
				}
			}
			// The index is queued for writing before the event is set, so a waiting writer finds
			// it.
			lock (this._toWrite)
			{
				this._toWrite.Enqueue(workItem.Level);
			}
			this._compressedEvent.Set();
		}
		catch (Exception pendingException)
		{
			// Only the first failure is kept; later ones are dropped.
			lock (this._pendingExceptionLock)
			{
				if (this._pendingException == null)
				{
					this._pendingException = pendingException;
				}
			}
		}
	}
	
	private bool DeflateBuffer(CompressionBuffer workItem)
	{
		ZStream compressor = workItem.Encoder;
		compressor.FlushInflate();
		compressor.NextInputIndex = 0;
		compressor.AvailableInput = workItem.Remaining;
		compressor.NextOutputIndex = 0;
		compressor.AvailableOutput = workItem.Output.Length;
		// Compresses until all input is consumed and the output buffer is not full, then a call
		// with the Sync value ends the block.
		do
		{
			compressor.InflateBuffer(CompressionDictionary.None);
		}
		while (compressor.AvailableInput > 0 || compressor.AvailableOutput == 0);
		compressor.InflateBuffer(CompressionDictionary.Sync);
		// TotalOut is the block's compressed byte count, written by EmitPendingBuffers from
		// Output.
		workItem.Offset = (int)compressor.TotalOut;
		return true;
	}
	
	public override bool CanSeek
	{
		get
		{
			return false;
		}
	}
	
	public override bool CanRead
	{
		get
		{
			return false;
		}
	}
	
	public override bool CanWrite
	{
		get
		{
			return this._outStream.CanWrite;
		}
	}
	
	public override long Length
	{
		get
		{
			throw new NotSupportedException();
		}
	}
	
	public override long Position
	{
		get
		{
			// Reports the output stream's position, that is compressed bytes, not bytes taken in.
			return this._outStream.Position;
		}
		set
		{
			throw new NotSupportedException();
		}
	}
	
	public override int Read(byte[] buffer, int offset, int count)
	{
		throw new NotSupportedException();
	}
	
	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}
	
	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}
}

public sealed partial class LatencyTracker : Mineria.Data.DisposableObject
{
	/// <summary>
	/// Mean network round trip over the sample window in milliseconds, updated by Analyze.
	/// </summary>
	public double AverageRoundTrip;
	
	public double AverageJitter;
	
	/// <summary>
	/// Holds the mean of GetServerHoldTime over the window.
	/// </summary>
	public double AverageLoss;
	
	/// <summary>
	/// The last 20 samples of any kind; _reliableSamples keeps only the last 20 reliable ones for
	/// the clock offset.
	/// </summary>
	private Mineria.Data.CircularBuffer<Sample> _samples;
	
	private Mineria.Data.CircularBuffer<Sample> _reliableSamples;
	
	private ThreadSafeQueue<Sample> _pending;
	
	private Thread _worker;
	
	public LatencyTracker()
	{
		this._samples = new Mineria.Data.CircularBuffer<Sample>(20);
		this._reliableSamples = new Mineria.Data.CircularBuffer<Sample>(20);
		this._pending = new ThreadSafeQueue<Sample>();
		this._worker = new Thread(new ParameterizedThreadStart(this.RunLoop));
		// The worker thread runs Analyze until the tracker is disposed.
		this._worker.Start();
	}

	protected override void _DisposeInternal()
	{
	}
	
	public void AddSample(DateTime sentAt, DateTime receivedAt, DateTime ackAt, DateTime replyAt, bool isReliable)
	{
		this._pending.Enqueue(new Sample{SentAt = sentAt, ReceivedAt = receivedAt, AckAt = ackAt, ReplyAt = replyAt, IsReliable = isReliable});
	}

	public void Reset()
	{
		// Does not drain _pending, so queued samples still arrive on the next Analyze.
		this._samples.Clear();
		this._reliableSamples.Clear();
		this.AverageRoundTrip = 0.0;
		this.AverageJitter = 0.0;
		this.AverageLoss = 0.0;
	}

	/// <summary>
	/// Shortest round trip in the window, in milliseconds; 0 without samples.
	/// </summary>
	public double Min
	{
		get { return this.RoundTripBound(false); }
	}

	/// <summary>
	/// Longest round trip in the window, in milliseconds; 0 without samples.
	/// </summary>
	public double Max
	{
		get { return this.RoundTripBound(true); }
	}

	private double RoundTripBound(bool max)
	{
		double bound = 0.0;
		for (int i = 0; i < this._samples.Length; i++)
		{
			double value = this._samples[this._samples.FirstIndex + i].GetRoundTrip();
			// The first sample seeds the bound, so an empty window returns 0.0.
			if (i == 0 || (max ? value > bound : value < bound))
			{
				bound = value;
			}
		}
		return bound;
	}
	
	public void Analyze()
	{
		Sample sample;
		bool hasSamples = false;
		bool hasReliableSamples = false;
		try
		{
			sample = null;
			// Moves queued samples into the windows; each of the three steps catches and logs its
			// own exception so a failure in one does not skip the rest.
			while (this._pending.TryDequeue(out sample))
			{
				this._samples.Push(sample);
				hasSamples = true;
				if (sample.IsReliable)
				{
					this._reliableSamples.Push(sample);
					hasReliableSamples = true;
				}
			}
		}
		catch (Exception ex)
		{
			DebugLog.LogException(ex);
		}
		try
		{
			// Averages are recomputed only when new samples arrived, over the whole window, not
			// only the new ones.
			if (hasSamples)
			{
				double roundTripSum = 0.0;
				double jitterSum = 0.0;
				double lossSum = 0.0;
				for (int i = 0; i < this._samples.Length; i++)
				{
					roundTripSum += this._samples[this._samples.FirstIndex + i].GetRoundTrip();
					jitterSum += this._samples[this._samples.FirstIndex + i].GetJitter();
					lossSum += this._samples[this._samples.FirstIndex + i].GetServerHoldTime();
				}
				this.AverageRoundTrip = roundTripSum / (double)this._samples.Length;
				this.AverageJitter = jitterSum / (double)this._samples.Length;
				this.AverageLoss = lossSum / (double)this._samples.Length;
			}
		}
		catch (Exception ex)
		{
			DebugLog.LogException(ex);
		}
		try
		{
			// More than 3 reliable samples are needed before the clock offset is updated.
			if (hasReliableSamples && this._reliableSamples.Length > 3)
			{
				double[] offsets = new double[this._reliableSamples.Length];
				int i;
				for (i = 0; i < this._reliableSamples.Length; i++)
				{
					offsets[i] = this._reliableSamples[this._reliableSamples.FirstIndex + i].GetClockOffset();
				}
				Array.Sort<double>(offsets);
				double offsetSum = 0.0;
				// Trimmed mean: sort the offsets and drop a quarter at each end. With 8 samples,
				// indices 2 to 5 are averaged; with 20, the middle 10.
				int trim = this._reliableSamples.Length / 4;
				int j;
				int used = 0;
				for (j = trim; j < this._reliableSamples.Length - trim; j++)
				{
					offsetSum += offsets[j];
					used++;
				}
				if (used > 0)
				{
					ServerClock.SetOffset(offsetSum / (double)used);
				}
			}
		}
		catch (Exception ex)
		{
			DebugLog.LogException(ex);
		}
	}
	
	private void RunLoop(object state)
	{
		// Loops once a second until _isDisposed is set.
		while (!this._isDisposed)
		{
			this.Analyze();
			Thread.Sleep(1000);
		}
	}
	
	private sealed partial class Sample
	{
		public DateTime SentAt;
		
		public DateTime ReceivedAt;
		
		public DateTime AckAt;
		
		public DateTime ReplyAt;
		
		public bool IsReliable;

		public Sample()
		{
		}

		/// <summary>
		/// Round trip on the network in milliseconds: the whole wait less the time the server held
		/// the message.
		/// </summary>
		public double GetRoundTrip()
		{
			// Sent at 0 and replied at 100 with the server holding 20 gives 80.
			return (this.ReplyAt - this.SentAt).TotalMilliseconds - this.GetServerHoldTime();
		}

		/// <summary>
		/// Jitter: how far the way out and the way back differ, once the known clock offset is
		/// taken out.
		/// </summary>
		public double GetJitter()
		{
			// With out-leg 50, back-leg 30 and a known offset of 10: |50 - 30 - 20| = 0.
			return Math.Abs((this.ReceivedAt - this.SentAt).TotalMilliseconds - (this.ReplyAt - this.AckAt).TotalMilliseconds - 2.0 * ServerClock.GetOffset());
		}

		/// <summary>
		/// Time lost at the server, from arrival to departure, in milliseconds.
		/// </summary>
		public double GetServerHoldTime()
		{
			return (this.AckAt - this.ReceivedAt).TotalMilliseconds;
		}

		/// <summary>
		/// Server clock minus client clock in milliseconds, assuming the way out and back take
		/// equally long.
		/// </summary>
		public double GetClockOffset()
		{
			// Out-leg 40, back-leg 40, server 10 ms ahead: sent 0, received 50, ack 70, reply 100,
			// so (50 + (70 - 100)) / 2 = 10.
			return ((this.ReceivedAt - this.SentAt).TotalMilliseconds + (this.AckAt - this.ReplyAt).TotalMilliseconds) / 2.0;
		}
	}
}

public sealed class BuildingIconControl : ClickableControl
{
	public BuildingIconControl(UnityEngine.GameObject obj, BuildingDialog dialog) : base(StringTable.igx(-474630354), obj, dialog)
	{
	}
	
	protected override bool CanActivate()
	{
		// Active only for a loaded building of type 17 that is not upgrading and whose target
		// state is 0.
		return this.GetSourceData() != null && (int)this.ResolveTarget().state == 0 && !this.GetSourceData().IsUpgrading && this.GetSourceData().BuildingType == 17L;
	}
	
	protected override void OnActivated()
	{
		// With no troops in training the training dialog opens on its own after clearing
		// light-dismiss dialogs; otherwise it is shown through the controller.
		if (this.GetSourceData().TotalTroopsInTraining == 0L)
		{
			Mineria.GUI.UIDialog.ClearLightDismissDialogs();
			TroopTrainingDialog2.Create(this.ResolveTarget(), this.GetSourceData());
		}
		else
		{
			this.controller.ShowDialog(TroopTrainingDialog2.Create(this.ResolveTarget(), this.GetSourceData()));
		}
	}
}

public sealed class ListItemFactory14 : Mineria.GUI.IVirtualizedItemFactory2
{
	public ListItemFactory14()
	{
	}

	public Mineria.GUI.IVirtualizedListItem2 Create(UnityEngine.GameObject obj)
	{
		// Wraps each pooled list object in a new ItemView.
		return new ItemView(obj);
	}
}

public sealed class SlotView
{
	private UnityEngine.GameObject _gameObject;
	
	public SlotView(UnityEngine.GameObject obj)
	{
		this._gameObject = obj;
	}
	
	public UnityEngine.GameObject GetGameObject()
	{
		return this._gameObject;
	}
	
	public UILabel GetLabel()
	{
		// The label sits on the object itself, the sprite on a named child.
		return this._gameObject.GetComponent<UILabel>();
	}
	
	public UISprite GetSprite()
	{
		return MineriaExtensions.GetChild<UISprite>(this._gameObject, StringTable.igx(-474652315));
	}
}

public sealed partial class GuildInviteDialog : AnchoredPopupDialog
{
	private ChatMessage _message;
	
	private ChatDialog _chatDialog;
	
	/// <summary>
	/// Cached delegate for OnConfirmationResponse, created on first use and shared by all
	/// instances.
	/// </summary>
	private static ServerRequest<LookupRequest, Mineria.Network.BaseResponse>.ResponseCallback _confirmationCallback;
	
	public GuildInviteDialog()
	{
	}
	
	private void InviteSender()
	{
		// Each action closes this popup first, then acts on the message's sender.
		this.CloseDialog();
		Guild.RequestLordJoin(this._message.Sender);
	}
	
	private void ShowSenderProfile()
	{
		this.CloseDialog();
		// For kind 6 with a sender in a guild, shows the message's guild directly when it carries
		// one, else loads it by the sender's guild id.
		if (this._message.Kind == 6 && this._message.Sender.GuildInfo != null)
		{
			Guild guild = this._message.GuildToJoin;
			if (guild != null)
			{
				SH.GUI.Dialog.GuildDialog.Show(null, guild);
			}
			else
			{
				SH.GUI.Dialog.GuildDialog.LoadAndShow(this._message.Sender.GuildInfo.GuildID, this._chatDialog);
			}
		}
		else
		{
			LordProfileDialog.ShowInHostForLord(this._chatDialog.Host, this._message.Sender);
		}
	}
	
	private void ToggleIgnore()
	{
		this.CloseDialog();
		// Already ignored senders are removed from the ignore list; others go to PromptSendMessage
		// with the same name and id.
		if (Player.Current.IsUserIgnored(this._message.Sender.UserID))
		{
			Player.Current.RemoveIgnoredUser(this._message.Sender.Name, this._message.Sender.UserID);
		}
		else
		{
			Player.Current.PromptSendMessage(this._message.Sender.Name, this._message.Sender.UserID);
		}
	}
	
	private void OpenMessageDialog()
	{
		this.CloseDialog();
		LordMessageDialog.Create(this._message.Sender);
	}
	
	private void ShowConfirmation()
	{
		// The confirmation is created before this popup closes, and its handler still reads
		// _message afterwards.
		ConfirmDialog2.CreateAlternateDialog(Localization.Get(StringTable.igx(-474620529)), TextHelper.FormatLocalized(StringTable.igx(-474659084), new object[]
		{
			this._message.Sender.NameWithShortCode
		})).AddSelectionHandler(new ConfirmDialog2.DialogCallback(this.OnConfirmationClosed));
		this.CloseDialog();
	}
	
	private void ShowMessageToast()
	{
		NativeToast.ShowNativeToast(TextHelper.StripFilteredWords(this._message.Message));
		MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474633769)));
	}
	
	private void ApplyToGuild()
	{
		Guild guildToJoin = this._message.GuildToJoin;
		if (guildToJoin != null)
		{
			this.CloseDialog();
			// The request is sent only when the player has no guild; otherwise an error is shown.
			if (Player.Current.GuildInfo == null)
			{
				Guild.RequestJoinGuildThen(guildToJoin, null);
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_ALREADY_JOINED);
			}
		}
	}
	
	private void JoinGuild()
	{
		Guild guildToJoin = this._message.GuildToJoin;
		if (guildToJoin != null)
		{
			this.CloseDialog();
			if (Player.Current.GuildInfo == null)
			{
				Guild.RequestJoinGuild(guildToJoin);
			}
			else
			{
				MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_ALREADY_JOINED);
			}
		}
	}
	
	protected void _InitializeDialog(UnityEngine.Rect anchorRect, ChatMessage message, ChatDialog chatDialog)
	{
		this._backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		this._fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
		this._message = message;
		this._chatDialog = chatDialog;
		this.SetMessage(Localization.Get(StringTable.igx(-474659114)));
		List<AnchoredPopupDialog.ButtonSpec> list = new List<AnchoredPopupDialog.ButtonSpec>();
		// System messages get only map buttons for their bookmarks; other messages get the action
		// list below.
		if (message.IsSystemMessage)
		{
			List<MapBookmark> bookmarks = this._message.SplitIntoSegments();
			if (bookmarks.Count > 0)
			{
				// A single bookmark uses its own button layout with no label callback; several get
				// up to two labelled buttons.
				if (bookmarks.Count == 1)
				{
					GuildInviteDialog.FirstMessageHolder firstHolder = new GuildInviteDialog.FirstMessageHolder();
					firstHolder.message = bookmarks[0];
					list.Add(new AnchoredPopupDialog.ButtonSpec
					{
						ObjectPath = StringTable.igx(-474642906),
						OnPressed = new Action(firstHolder.ShowOnMap)
					});
				}
				else
				{
					for (int i = 0; i < Mathf.Min(2, bookmarks.Count); i++)
					{
						GuildInviteDialog.MessageHolder holder = new GuildInviteDialog.MessageHolder();
						holder.message = bookmarks[i];
						list.Add(new AnchoredPopupDialog.ButtonSpec
						{
							ObjectPath = StringTable.igx(-474659152),
							OnPressed = new Action(holder.ShowOnMap),
							OnFound = new ValueCallback<UnityEngine.GameObject>(holder.SetButtonLabel)
						});
					}
				}
			}
		}
		else
		{
			// Kind 6 offers apply or join by the guild's JoinType and then skips the world-chat
			// invite; other JoinType values add no guild button.
			if (this._message.Kind == 6)
			{
				GuildInviteDialog.GuildJoinHolder guildHolder = new GuildInviteDialog.GuildJoinHolder();
				guildHolder.guild = this._message.GuildToJoin;
				if (guildHolder.guild != null)
				{
					if (guildHolder.guild.JoinType == 0)
					{
						list.Add(new AnchoredPopupDialog.ButtonSpec
						{
							ObjectPath = StringTable.igx(-474659179),
							OnPressed = new Action(this.ApplyToGuild),
							OnFound = new ValueCallback<UnityEngine.GameObject>(guildHolder.UpdateApplyButton)
						});
					}
					else if (guildHolder.guild.JoinType == 1)
					{
						list.Add(new AnchoredPopupDialog.ButtonSpec
						{
							ObjectPath = StringTable.igx(-474658997),
							OnPressed = new Action(this.JoinGuild),
							OnFound = new ValueCallback<UnityEngine.GameObject>(guildHolder.UpdateJoinButton)
						});
					}
				}
			}
			else if (chatDialog.IsWorldChatActive())
			{
				list.Add(new AnchoredPopupDialog.ButtonSpec
				{
					ObjectPath = StringTable.igx(-474659026),
					OnPressed = new Action(this.InviteSender),
					OnFound = new ValueCallback<UnityEngine.GameObject>(this.UpdateInviteButton)
				});
			}
			// These three buttons are added for every non-system message.
			list.AddRange(new AnchoredPopupDialog.ButtonSpec[]
			{
				new AnchoredPopupDialog.ButtonSpec
				{
					ObjectPath = StringTable.igx(-474659070),
					OnPressed = new Action(this.ShowMessageToast)
				},
				new AnchoredPopupDialog.ButtonSpec
				{
					ObjectPath = StringTable.igx(-474658834),
					OnPressed = new Action(this.OpenMessageDialog)
				},
				new AnchoredPopupDialog.ButtonSpec
				{
					ObjectPath = StringTable.igx(-474649117),
					OnPressed = new Action(this.ShowSenderProfile)
				}
			});
			// Up to two bookmarks from the message text become labelled map buttons.
			List<MapBookmark> bookmarks = this._message.SplitIntoSegments();
			for (int i = 0; i < Mathf.Min(2, bookmarks.Count); i++)
			{
				GuildInviteDialog.ApplicantHolder applicantHolder = new GuildInviteDialog.ApplicantHolder();
				applicantHolder.applicant = bookmarks[i];
				list.Add(new AnchoredPopupDialog.ButtonSpec
				{
					ObjectPath = StringTable.igx(-474659152),
					OnPressed = new Action(applicantHolder.ShowOnMap),
					OnFound = new ValueCallback<UnityEngine.GameObject>(applicantHolder.SetButtonLabel)
				});
			}
			string ignoreButtonPath;
			// The ignore button's object is chosen by whether the sender is already ignored.
			if (Player.Current.IsUserIgnored(message.Sender.UserID))
			{
				ignoreButtonPath = StringTable.igx(-474655228);
			}
			else
			{
				ignoreButtonPath = StringTable.igx(-474658868);
			}
			list.Add(new AnchoredPopupDialog.ButtonSpec
			{
				ObjectPath = ignoreButtonPath,
				OnPressed = new Action(this.ToggleIgnore)
			});
			// Added only in world chat, for kind 0 messages, when ScoutLimit is 0.
			if (this._chatDialog.IsWorldChatActive() && GameSettings2.Current.ScoutLimit == 0 && this._message.Kind == 0)
			{
				list.Add(new AnchoredPopupDialog.ButtonSpec
				{
					ObjectPath = StringTable.igx(-474658903),
					OnPressed = new Action(this.ShowConfirmation)
				});
			}
		}
		// OnFound callbacks run on the created button objects to grey or label them.
		this.LayoutPopup(anchorRect, AnchoredPopupDialog.CreateButtons(this.DialogObject, list.ToArray()), 16f, 12f, 20f, 6f, AnchoredPopupDialog.ArrowSide.Left);
	}
	
	public static GuildInviteDialog Create(UnityEngine.Rect anchorRect, ChatMessage message, ChatDialog chatDialog)
	{
		return Mineria.GUI.UIDialog.CreateDialog<GuildInviteDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474624522), new object[]
		{
			anchorRect,
			message,
			chatDialog
		});
	}
	
	private void OnConfirmationClosed(int index)
	{
		// Index 0 sends a lookup with the message ID; any other choice does nothing.
		if (index == 0)
		{
			ServerRequest<LookupRequest, Mineria.Network.BaseResponse> request = new ServerInfoRequest().WithRequest(new LookupRequest
			{
				firstText = this._message.ID
			});
			if (GuildInviteDialog._confirmationCallback == null)
			{
				GuildInviteDialog._confirmationCallback = new ServerRequest<LookupRequest, Mineria.Network.BaseResponse>.ResponseCallback(GuildInviteDialog.OnConfirmationResponse);
			}
			request.SetDeferredHandler(GuildInviteDialog._confirmationCallback);
		}
	}
	
	private void UpdateInviteButton(GameObject obj)
	{
		// Greyed when the player has no guild or the sender already has one.
		MineriaExtensions.Grayscale(
			obj,
			Player.Current.GuildInfo == null ||
			this._message.Sender.GuildInfo != null);
	}
	
	private static void OnConfirmationResponse(Mineria.Network.BaseResponse response, ManagedSocket socket)
	{
		if (Mineria.Network.BaseResponse.SUCCESS(response))
		{
			MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474658932)));
		}
	}
	
	private sealed partial class FirstMessageHolder
	{
		internal MapBookmark message;

		public FirstMessageHolder()
		{
		}

		/// <summary>
		/// Shows the bookmarked spot on the map.
		/// </summary>
		internal void ShowOnMap()
		{
			SH.Scene.MainScene.ToggleTileAt(WorldMap.Current.FindContinent(message.ContinentCode), new Vector2(message.PosX, message.PosY));
		}
	}
	
	private sealed partial class MessageHolder
	{
		internal MapBookmark message;

		public MessageHolder()
		{
		}

		/// <summary>
		/// Shows the bookmarked spot on the map.
		/// </summary>
		internal void ShowOnMap()
		{
			SH.Scene.MainScene.ToggleTileAt(WorldMap.Current.FindContinent(message.ContinentCode), new Vector2(message.PosX, message.PosY));
		}

		/// <summary>
		/// Labels the button with the bookmark's description.
		/// </summary>
		internal void SetButtonLabel(GameObject button)
		{
			button.GetComponentInChildren<UILabel>().text = message.Description;
		}
	}
	
	private sealed partial class GuildJoinHolder
	{
		internal Guild guild;

		public GuildJoinHolder()
		{
		}

		/// <summary>
		/// The apply button is greyed unless Guild.RequestJoinGuild would send the request: no guild yet, the
		/// same faction and enough level.
		/// </summary>
		internal void UpdateApplyButton(GameObject button)
		{
			MineriaExtensions.Grayscale(button, Player.Current.GuildInfo != null || guild.Faction != Player.Current.Faction || Player.Current.Level < guild.PowerLvRequired);
		}

		/// <summary>
		/// The join button is greyed unless Guild.RequestJoinGuildThen would send the request: no guild yet, the
		/// same faction and enough level.
		/// </summary>
		internal void UpdateJoinButton(GameObject button)
		{
			MineriaExtensions.Grayscale(button, Player.Current.GuildInfo != null || guild.Faction != Player.Current.Faction || Player.Current.Level < guild.PowerLvRequired);
		}
	}
	
	private sealed partial class ApplicantHolder
	{
		internal MapBookmark applicant;

		public ApplicantHolder()
		{
		}

		/// <summary>
		/// Shows the bookmarked spot on the map.
		/// </summary>
		internal void ShowOnMap()
		{
			SH.Scene.MainScene.ToggleTileAt(WorldMap.Current.FindContinent(applicant.ContinentCode), new Vector2(applicant.PosX, applicant.PosY));
		}

		/// <summary>
		/// Labels the button with the bookmark's description.
		/// </summary>
		internal void SetButtonLabel(GameObject button)
		{
			button.GetComponentInChildren<UILabel>().text = applicant.Description;
		}
	}
}
