/// <summary>
/// Downloads a server status document for a given version as a Unity coroutine and parses its JSON
/// into a ServerStatus. Run FetchStatus to completion, then read GetResult, which stays null after
/// a timeout, a request error or a body that fails to parse.
/// </summary>
public sealed class ServerStatusFetcher {
	private string baseUrl;

	private ServerStatus result;

	public ServerStatusFetcher(string url){
		this.baseUrl=url;
	}
	public ServerStatus GetResult(){
		return this.result;
	}
	public string BuildUrl(string version){
		return string.Format("{0}?v={1}", this.baseUrl, version);
	}
	public System.Collections.IEnumerator FetchStatus(string version, int timeoutMs){
		this.result=null;
		UnityEngine.WWW request;
		request=new UnityEngine.WWW(this.BuildUrl(version));
		System.DateTime startedAtUtc;
		startedAtUtc=System.DateTime.UtcNow;
		// Polls every half second, so the timeout can be overshot by up to about half a second.
		while(!request.isDone&&(System.DateTime.UtcNow-startedAtUtc).TotalMilliseconds<(double)timeoutMs) {
			yield return new UnityEngine.WaitForSeconds(0.5f);
		}
		if(request.isDone&&string.IsNullOrEmpty(request.error)) {
			try {
				string text=request.text;
				this.result=JsonHelper.DeserializeGeneric<ServerStatus>(text);
			}
			catch(System.Exception) {
			}
		}
	}
	public static bool IsValidIpAddress(string value){
		System.Net.IPAddress address;
		address=null;
		return System.Net.IPAddress.TryParse(value, out address);
	}
}
