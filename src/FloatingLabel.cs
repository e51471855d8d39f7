/*
 * Loads a label prefab under a parent transform, finds its text, bubble and frame children, and
 * shows or hides them according to a display mode. Changing the mode, anchoring an emblem or
 * setting the text each calls _Refresh, which redraws the whole label from the current fields.
 * Setting the text also widens the bubble to fit the measured text, so the frames can then be
 * placed against the bubble's new left edge. When an emblem is anchored, the frame sprite gives
 * way to a marker object that is created once and kept for reuse. Disposing drops the child
 * references and destroys the root instance.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

//=======================================================================================
public sealed class FloatingLabel : DisposableObject
{
	//===================================================================================
	public enum LabelMode
	{
		Full = 0,
		IconOnly = 1,
		TextOnly = 2,
	}
	//===================================================================================
	private LabelMode mMode;
	private Emblem mEmblem;
	private GameObject mRoot;
	private GameObject mBubble;
	private UISpriteArray mFrames;
	private TextMesh mText;
	private MarkerPrefabHost mMarker;
	/// <summary>
	/// Extra width added to the measured text; only Text(string) reads it, so a new padding takes
	/// effect at the next text change.
	/// </summary>
	private float mPadding = 13f;
	//===================================================================================
	public FloatingLabel(string aPrefab, Transform aParent)
	{
		mRoot = ResourceHelper.LoadInstance(aPrefab);
		mRoot.transform.parent = aParent;
		mText = MineriaExtensions.GetChild<TextMesh>(mRoot, StringTable.Get(-474635657));
		mBubble = MineriaExtensions.GetChild(mRoot, StringTable.Get(-474635710));
		mFrames = MineriaExtensions.GetChild<UISpriteArray>(mRoot, StringTable.Get(-474635681));
		// The marker stays null until _Refresh first needs it for an emblem.
		mMarker = null;
	}
	//===================================================================================
	public LabelMode Mode
	{
		get
		{
			return mMode;
		}
		set
		{
			// Assigning the current mode again does nothing, so no redundant refresh.
			if (mMode != value)
			{
				mMode = value;
				_Refresh();
			}
		}
	}
	//===================================================================================
	public void Anchor(Emblem value)
	{
		mEmblem = value;
		_Refresh();
	}
	//===================================================================================
	public GameObject GetRoot()
	{
		return mRoot;
	}
	//===================================================================================
	public GameObject GetBubble()
	{
		return mBubble;
	}
	//===================================================================================
	public UISpriteArray GetFrames()
	{
		return mFrames;
	}
	//===================================================================================
	public void Padding(float value)
	{
		mPadding = value;
	}
	//===================================================================================
	public string Text()
	{
		return mText.text;
	}
	public void Text(string value)
	{
		mText.text = value;
		// Only the bubble's x scale changes, to text width plus padding; for example, text 100
		// wide with the default 13 gives 113. This must come before _Refresh, because Full mode
		// positions the frames from this scale.
		mBubble.transform.localScale = new Vector3(GameViewHelper.MeasureTextSize(value).x + mPadding, mBubble.transform.localScale.y, mBubble.transform.localScale.z);
		_Refresh();
	}
	//===================================================================================
	public void TextColor(Color value)
	{
		mText.color = value;
	}
	//===================================================================================
	public void LabelColor(Color value)
	{
		mText.color = value;
	}
	//===================================================================================
	protected override void _DisposeInternal()
	{
		mText = null;
		mBubble = null;
		mMarker = null;
		// The root is destroyed after the child references are dropped, since those children live
		// under it.
		ResourceHelper.DestroyAndClear<GameObject>(ref mRoot);
	}
	//===================================================================================
	private void _Refresh()
	{
		// The bubble and text are used without null checks; only the frames are optional.
		switch (mMode)
		{
			case LabelMode.Full:
				mBubble.SetActive(true);
				mText.gameObject.SetActive(true);
				if (mFrames != null)
				{
					mFrames.gameObject.SetActive(true);
					mFrames.GetComponent<SpriteRenderer>().enabled = true;
					// Places the frames just inside the bubble's left edge: with a bubble scale of
					// 113, x is -56.5 + 2 = -54.5, and z is offset by -0.1.
					mFrames.transform.localPosition = new Vector3(mBubble.transform.localScale.x / -2f + 2f, 0f, -0.1f);
				}
				break;
			case LabelMode.TextOnly:
				mBubble.SetActive(true);
				mText.gameObject.SetActive(true);
				if (mFrames != null)
				{
					mFrames.gameObject.SetActive(false);
				}
				break;
			case LabelMode.IconOnly:
				mBubble.SetActive(false);
				mText.gameObject.SetActive(false);
				if (mFrames != null)
				{
					mFrames.gameObject.SetActive(true);
					mFrames.GetComponent<SpriteRenderer>().enabled = true;
					// With the bubble hidden, the frames take the bubble's position.
					mFrames.transform.localPosition = mBubble.transform.localPosition;
				}
				break;
		}

		// Runs after the switch, so in Full and IconOnly modes the sprite enabled above is
		// switched off again whenever an emblem is anchored, letting the marker draw it instead.
		if (mFrames != null && mMode != LabelMode.TextOnly && mEmblem != null)
		{
			mFrames.GetComponent<SpriteRenderer>().enabled = false;
			if (mMarker == null)
			{
				// Created once and reused; its root is rescaled to 0.3 and restyled on every
				// refresh.
				mMarker = new MarkerPrefabHost(mFrames.transform);
			}
			mMarker.GetRootObject().transform.localScale = Vector3.one * 0.3f;
			mMarker.SetStyle(mEmblem);
		}
	}
	//===================================================================================
}
//=======================================================================================
