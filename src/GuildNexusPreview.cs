using Mineria.Data;
using UnityEngine;

/// <summary>
/// The army panel of the cell scene: the army's resources against its loads. It owns the view
/// model it is given and disposes it with itself.
/// </summary>
public sealed class GuildNexusPreview : DisposableObject
{
	private IPlayerResources m_resources;
	private PlayerResourceDisplay m_display;
	private GameObject m_root;

	public GuildNexusPreview(IPlayerResources resources, GameObject root)
	{
		m_resources = resources;
		m_root = root;
		m_display = new PlayerResourceDisplay(resources, root);
		m_root.SetActive(true);
	}

	public void HideCloseButton(bool visible)
	{
		m_root.GetChild("CloseButton").SetActive(visible);
	}

	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref m_display);
		ResourceHelper.DestroyAndClear(ref m_resources);
		m_root = null;
		base._DisposeInternal();
	}
}
