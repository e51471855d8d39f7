/*
 * Wraps a flash sprite with a playing state. Refresh shows it and records the start time, Finish
 * ends play and leaves it visible only when the flag is set, and Hide always hides it. The update
 * hooks do nothing, and IsExpired always returns false.
 */
using System;
using System.Diagnostics;
using Mineria.Data;

public sealed class SpriteHolder : DisposableObject, IUpdatable
{
	private DateTime m_StartTime;
	private UISprite m_FlashSprite;
	private Boolean m_Playing;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Boolean m_Flag;

	public SpriteHolder(UISprite flashSprite)
	{
		m_FlashSprite = flashSprite;
		// Starts hidden; only Refresh, or Finish with the flag set, shows it.
		m_FlashSprite.gameObject.SetActive(false);
	}

	public UISprite GetSprite()
	{
		return m_FlashSprite;
	}

	public Boolean IsActive()
	{
		return m_Playing;
	}

	public Boolean GetFlag()
	{
		return m_Flag;
	}

	public void SetFlag(Boolean value)
	{
		this.m_Flag = value;
	}

	/// <summary>
	/// Shows the sprite and starts its play time.
	/// </summary>
	public void Refresh()
	{
		m_StartTime = DateTime.UtcNow;
		m_Playing = true;
		m_FlashSprite.gameObject.SetActive(true);
	}

	public Boolean IsRunning()
	{
		// False if the object was hidden by other means while playing.
		return m_Playing && m_FlashSprite.gameObject.activeSelf;
	}

	/// <summary>
	/// Ends the play; the sprite stays shown only when the flag is set.
	/// </summary>
	public void Finish()
	{
		m_Playing = false;
		m_FlashSprite.gameObject.SetActive(m_Flag);
	}

	public void Hide()
	{
		m_Playing = false;
		m_FlashSprite.gameObject.SetActive(false);
	}

	public Boolean IsExpired()
	{
		return false;
	}

	public void OnUpdate()
	{
	}

	public void BeforeUpdate()
	{
	}

	public void AfterUpdate()
	{
	}

	protected override void _DisposeInternal()
	{
	}
}
