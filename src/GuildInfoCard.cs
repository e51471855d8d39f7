using Mineria.Data;
using SH.GUI.Dialog;
using SH.Model;
using UnityEngine;

/// <summary>
/// Guild flag container.
/// </summary>
public sealed class GuildInfoCard : Mineria.Data.DisposableObject
{
	/// <summary>
	/// The guild flag.
	/// </summary>
	EmblemView guildFlag;

	/// <summary>
	/// The guild name.
	/// </summary>
	UILabel guildName;

	/// <summary>
	/// The guild info.
	/// </summary>
	GuildInfo m_GuildInfo;

	/// <summary>
	/// Initializes a new instance of the <see cref="GuildInfoCard"/> class.
	/// </summary>
	/// <param name="gameObject">Game object.</param>
	public GuildInfoCard(GameObject gameObject)
	{
		// These panel parts are hidden every time; the card shows only the flag and the guild
		// name.
		var wGuildPanel = gameObject.GetChild("panel_guild");
		wGuildPanel.GetChild("zhiwei_guanguan").SetActive(false);
		wGuildPanel.GetChild("zhiwei_huizhang").SetActive(false);
		wGuildPanel.GetChild("rank").SetActive(false);
		gameObject.GetChild("faction_intro_win").SetActive(false);
		
		var wFlagRoot = ResourceHelper.AddResourceChild("UI/GuildFlag2", gameObject.GetChild("btn_view_guild"));
		// The flag prefab is nudged down by 8 units and scaled to 0.9 to fit the button.
		wFlagRoot.transform.localPosition = new Vector3(0f, -8f, 0f);
		wFlagRoot.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		this.guildFlag = new EmblemView(wFlagRoot);
		this.guildName = wGuildPanel.GetChild<UILabel>("guild_name");
		gameObject.GetEventListener("btn_view_guild").onClick = OnGuildNameOrFlag;
	}

	/// <summary>
	/// Gets the guild info.
	/// </summary>
	/// <returns>The guild info.</returns>
	public GuildInfo GetGuildInfo()
	{
		return this.m_GuildInfo;
	}

	/// <summary>
	/// Sets the guild info.
	/// </summary>
	/// <param name="value">The guild info.</param>
	public void SetGuildInfo(GuildInfo value)
	{
		this.m_GuildInfo = value;
		// A null value clears the stored info but leaves the previous flag and name on screen.
		if (this.m_GuildInfo != null)
		{
			this.guildFlag.SetEmblem(Emblem.FromPacked(this.m_GuildInfo.CoA));
			this.guildName.text = this.m_GuildInfo.GuildName;
		}
	}

	/// <summary>
	/// Destroys this instance.
	/// </summary>
	protected override void _DisposeInternal()
	{
	}

	/// <summary>
	/// Handle event when the guild name or flag was clicked.
	/// </summary>
	/// <param name="inButton">Button.</param>
	void OnGuildNameOrFlag(GameObject inButton)
	{
		// The click is ignored until guild info has been set.
		if (this.m_GuildInfo != null)
		{
			GuildDialog.LoadAndShow(this.m_GuildInfo.GuildID, this);
		}
	}
}
