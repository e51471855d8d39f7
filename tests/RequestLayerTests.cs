using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// The socket's constructor needs a hidden string, so matching a reply to its request by id and
/// routing a push by its code (ManagedSocket.OnMessage/OnResponse) cannot run here. These tests
/// cover what runs: the frame PendingRequest builds and reads, and the latency tracker it feeds.
/// Bodies are plain JSON strings, since typed DTOs need the serializer's hidden member keys.
/// </summary>
public class RequestLayerTests
{
	private sealed class Handler : IItemHandler
	{
		public int Code;
		public object Body;
		public List<object> Calls = new List<object>();

		public void Handle(object item) { Calls.Add(item ?? "null"); }
		public void Handle(ManagedSocket socket) { Calls.Add("socket"); }
		public bool Handle() { return false; }
		public int ActionCode { get { return Code; } }
		public object RequestData { get { return Body; } }
		public Type ResponseType { get { return typeof(string); } }
	}

	[Theory]
	[InlineData(258, 705, new byte[] { 2, 1, 0, 0, 0xC1, 2, 0, 0 })]
	[InlineData(0, -2, new byte[] { 0, 0, 0, 0, 0xFE, 0xFF, 0xFF, 0xFF })]
	public void FrameIsIdThenCodeLittleEndianThenJsonBody(int id, int code, byte[] header)
	{
		byte[] data = new ManagedSocket.PendingRequest(new Handler { Code = code, Body = "hi" }, id, null).GetMessageData();
		Assert.Equal(header, data[..8]);
		Assert.Equal("\"hi\"", Encoding.UTF8.GetString(data, 8, data.Length - 8));
	}

	[Fact]
	public void ReplyBodyReachesTheHandlerAndATerminatedOneGivesNull()
	{
		Handler handler = new Handler();
		ManagedSocket.PendingRequest request = new ManagedSocket.PendingRequest(handler, 3, null);
		request.MessageBytes(new byte[] { 3, 0, 0, 0, 9, 0, 0, 0, (byte)'"', (byte)'o', (byte)'k', (byte)'"' });
		request.MessageTerminate();
		Assert.Equal(new object[] { "ok", "socket", "null", "socket" }, handler.Calls);
		Assert.Null(request.Arrival());
	}

	[Fact]
	public void LatencyTrackerTakesRoundTripAndClockOffsetFromServerTimes()
	{
		LatencyTracker tracker = new LatencyTracker();
		tracker.Dispose();
		// Lets the worker thread finish its last pass, so only this test analyzes.
		Thread.Sleep(1200);
		DateTime t = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		try
		{
			// Server clock 500 ms ahead; 40 ms out, 10 ms at the server, 40 or 60 ms back.
			for (int i = 0; i < 4; i++)
			{
				tracker.AddSample(t, t.AddMilliseconds(540), t.AddMilliseconds(550), t.AddMilliseconds(i == 3 ? 110 : 90), true);
			}
			tracker.Analyze();
			Assert.Equal(80.0, tracker.Min);
			Assert.Equal(100.0, tracker.Max);
			Assert.Equal(85.0, tracker.AverageRoundTrip);
			// The trimmed mean leaves out the slow sample, whose offset reads 490.
			Assert.Equal(500.0, ServerClock.GetOffset());
		}
		finally
		{
			ServerClock.SetOffset(0);
		}
	}
}
