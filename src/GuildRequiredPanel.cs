using System;
using UnityEngine;

/// <summary>
/// Shown in place of guild content when the player has no guild: one button to create a guild,
/// one to search for one.
/// </summary>
public sealed class GuildRequiredPanel : Mineria.GUI.UIControl
{
	private Action _onCreate;
	private Action _onSearch;

	public GuildRequiredPanel(GameObject parent, Action onCreate, Action onSearch)
		: base("GuildRequiredPanel", parent)
	{
		_onCreate = onCreate;
		_onSearch = onSearch;
		UIObject.GetChild("CreateButton").GetEventListener().onClick = _OnCreateClick;
		UIObject.GetChild("SearchButton").GetEventListener().onClick = _OnSearchClick;
	}

	private void _OnCreateClick(GameObject go)
	{
		_onCreate();
	}

	private void _OnSearchClick(GameObject go)
	{
		_onSearch();
	}
}
