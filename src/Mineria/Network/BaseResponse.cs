using System;


namespace Mineria.Network
{
	/// <summary>
	/// Base response contract.
	/// </summary>
    public class BaseResponse
    {
		/// <summary>
		/// The error, if any. In case this is null, it means that the response is successful.
		/// </summary>
		[StringKey("ERR")]
		public ErrorMessage Error;

		/// <summary>
		/// The server-side recorded time when the response arrives the client, expecting Jan.1.1970 UTC.
		/// </summary>
		[StringKey("ARR")]
		public DateTime ArrivalTime;

		/// <summary>
		/// The server-side recorded time when the response leaves the server, expecting Jan.1.1970 UTC.
		/// </summary>
		[StringKey("DPT")]
		public DateTime DepartureTime;

		/// <summary>
		/// 0 without an error, otherwise the error's id.
		/// </summary>
		public int StatusCode
		{
			get { return Error == null ? 0 : Error.Id; }
		}

		/// <summary>
		/// A null response counts as a failure, as does any non-null Error.
		/// </summary>
		public static bool SUCCESS(BaseResponse res)
		{
			return res != null && res.Error == null;
		}
    }


    public class ErrorMessage
    {
		public const int ERROR_UNKNOWN = 0;
		
		[StringKey("A")]
		public int Id;

		[StringKey("B")]
        public string Message;

		[StringKey("C")]
		public string StackTrace;
    }
}
