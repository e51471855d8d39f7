using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
/// <summary>
/// Login request that does not show errors itself and fetches event stats after a non-silent
/// success.
/// </summary>
public sealed class LoginRequest : ServerRequest<SettingsRequest, PayloadResponse>
{
    public bool IsSilent;
    public LoginRequest() : base(706, StringTable.Get(-474692434))
    {
        this.SetShowErrors(false);
        // This is registered as the deferred handler, which gets every response, so it checks for success.
        this.SetDeferredHandler(new ServerRequest<SettingsRequest, PayloadResponse>.ResponseCallback(this._OnLoginResponse));
    }
    private void _OnLoginResponse(PayloadResponse response, ManagedSocket socket)
    {
        // A null response or one with an error leaves event stats alone.
        if (response != null && response.Error == null && !this.IsSilent)
        {
            EventStatCache.Instance.RequestData();
        }
    }
}
