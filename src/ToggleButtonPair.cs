/*
 * Loads a two-button prefab under a parent and turns its clicks into one selection event. The
 * first button reports true and the second false, each after the same click sound. Dispose
 * destroys both button wrappers before their shared root object, then disposes the event.
 */
using System;

using UnityEngine;

using Mineria.Data;
using Mineria.GUI;

using SH.GUI;

public sealed class ToggleButtonPair: DisposableObject
{
	#region Fields
	private GameObject mAttackButtonObject;

	private UI3DButton mAttackImage;
	private UI3DButton mCloseImage;

	private Mineria.Data.DisposableEvent edBtnOnClick = new Mineria.Data.DisposableEvent();
	#endregion

	#region Constructor
	public ToggleButtonPair(Transform pParent)
	{
		mAttackButtonObject = ResourceHelper.LoadInstance(StringTable.Get(-474649619));
		mAttackButtonObject.transform.parent = pParent;

		mAttackImage = new UI3DButton(mAttackButtonObject.GetChild(StringTable.Get(-474649615)), 95);
		mCloseImage = new UI3DButton(mAttackButtonObject.GetChild(StringTable.Get(-474649649)), 95);


		mAttackImage.OnClick += m_AttackImage_OnClick;
		mCloseImage.OnClick += m_CloseImage_OnClick;
	}
	#endregion

	#region Event Methods
	/// <summary>
	/// Every listener registered here receives the same bool for each click.
	/// </summary>
	public void AddListener(SelectionHandler pEventHandle)
	{
		edBtnOnClick.Register(pEventHandle);
	}

	public void RemoveListener(SelectionHandler pEventHandle)
	{
		edBtnOnClick.Unregister(pEventHandle);
	}

	void m_AttackImage_OnClick(object sender, EventArgs e)
	{
		Mineria.Audio.AudioManager.PlaySound(StringTable.Get(-474652078));

		edBtnOnClick.Invoke(true);
	}

	void m_CloseImage_OnClick(object sender, EventArgs e)
	{
		Mineria.Audio.AudioManager.PlaySound(StringTable.Get(-474652078));

		edBtnOnClick.Invoke(false);
	}

	#endregion

	#region Public Methods
	public GameObject GetRoot()
	{
		return mAttackButtonObject;
	}
	#endregion

	#region Overrides
	protected override void _DisposeInternal()
	{
		// The buttons are destroyed before the root object that holds their child objects.
		ResourceHelper.DestroyAndClear<UI3DButton>(ref mAttackImage);
		ResourceHelper.DestroyAndClear<UI3DButton>(ref mCloseImage);

		ResourceHelper.DestroyAndClear<GameObject>(ref mAttackButtonObject);

		edBtnOnClick.Dispose();
	}
	#endregion

	/// <summary>
	/// pSelected is true from the first button and false from the second.
	/// </summary>
	public delegate void SelectionHandler(bool pSelected);
}
