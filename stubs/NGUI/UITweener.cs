// Stand-in for the UI toolkit's UITweener: moves a value from its start to its target over the duration, frame by frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mProgress;
	float mDirection = 1f;

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		EventDelegate.Add(onFinished, del);
	}

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	/// <summary>Puts the value back to the end the tween starts from.</summary>
	public void ResetToBeginning()
	{
		mProgress = mDirection > 0f ? 0f : 1f;
		Sample(mProgress, false);
	}

	/// <summary>Starts the object's tween of this kind (added if missing) from the beginning.</summary>
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null)
		{
			tween = go.AddComponent<T>();
		}
		tween.duration = duration;
		tween.mProgress = 0f;
		tween.mDirection = 1f;
		tween.onFinished.Clear();
		tween.enabled = true;
		return tween;
	}

	/// <summary>A duration of 0 or less reaches the target in the next frame.</summary>
	protected void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		mProgress += step * mDirection;
		if (style == Style.PingPong)
		{
			if (mProgress > 1f)
			{
				mProgress = 2f - mProgress;
				mDirection = -mDirection;
			}
			else if (mProgress < 0f)
			{
				mProgress = -mProgress;
				mDirection = -mDirection;
			}
		}
		if (style == Style.Once && (mDirection > 0f ? mProgress >= 1f : mProgress <= 0f))
		{
			mProgress = mDirection > 0f ? 1f : 0f;
			Sample(mProgress, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			Sample(mProgress, false);
		}
	}

	void Sample(float factor, bool isFinished)
	{
		OnUpdate(Ease(factor), isFinished);
	}

	/// <summary>Quarter and half cosine waves: slow at the start, the end, or both; 0 and 1 stay in place.</summary>
	float Ease(float v)
	{
		double quarter = v * Math.PI / 2.0;
		switch (method)
		{
			case Method.EaseIn:
				return (float)(1.0 - Math.Cos(quarter));
			case Method.EaseOut:
				return (float)Math.Sin(quarter);
			case Method.EaseInOut:
				return (float)((1.0 - Math.Cos(quarter * 2.0)) / 2.0);
		}
		return v;
	}

	/// <summary>Sets the tweened value for the eased factor (0 start, 1 target).</summary>
	protected virtual void OnUpdate(float factor, bool isFinished)
	{
	}
}
