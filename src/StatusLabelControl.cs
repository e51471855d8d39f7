/// <summary>
/// Sets one label to the login URL from ServerSettings. When the URL equals one of two fixed
/// strings, a matching prefix goes in front of it; otherwise the URL is shown alone.
/// </summary>
public sealed class StatusLabelControl : Mineria.GUI.UIControl
{
	public StatusLabelControl(UnityEngine.GameObject gameObject) : base(StringTable.Get(-474632275), gameObject)
	{
		string url = ServerSettings.BuildLoginUrl();
		// For strings, == compares the values ordinally, not the references.
		if (url == StringTable.Get(-474632306))
		{
			this.UIObject.GetChild<UILabel>(new object[]
			{
				StringTable.Get(-474640313),
				StringTable.Get(-474624785)
			}).text = StringTable.Get(-474640301) + ServerSettings.BuildLoginUrl();
		}
		else if (url == StringTable.Get(-474640285))
		{
			this.UIObject.GetChild<UILabel>(new object[]
			{
				StringTable.Get(-474640313),
				StringTable.Get(-474624785)
			}).text = StringTable.Get(-474640339) + ServerSettings.BuildLoginUrl();
		}
		else
		{
			this.UIObject.GetChild<UILabel>(new object[]
			{
				StringTable.Get(-474640313),
				StringTable.Get(-474624785)
			}).text = ServerSettings.BuildLoginUrl();
		}
	}
}
