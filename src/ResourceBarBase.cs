/*
 * Holds current and max values for three resource bars and passes each change to that bar's
 * ResourceAnimation. Setting a current value updates its bar at once. Setting a max updates the
 * bar with the stored current value, then queues a second update through UpdateManager that drives
 * the same bar to max over max. Each getter and setter pair uses only its own fields and
 * animation.
 */
using System;
using Mineria.Data;
using Mineria.Utils;
using SH.GUI.Control;
using UnityEngine;

public abstract partial class ResourceBarBase : DisposableObject
{
	protected ResourceAnimation PrimaryAnimation;
	protected ResourceAnimation SecondaryAnimation;
	protected ResourceAnimation TertiaryAnimation;
	private long primaryCurrent;
	private long primaryMax;
	private long secondaryCurrent;
	private long secondaryMax;
	private long tertiaryCurrent;
	private long tertiaryMax;

	public ResourceBarBase(GameObject root)
	{
		PrimaryAnimation = root.GetChild<ResourceAnimation>(StringTable.Get(-474627738));
		SecondaryAnimation = root.GetChild<ResourceAnimation>(StringTable.Get(-474627762));
		TertiaryAnimation = root.GetChild<ResourceAnimation>(StringTable.Get(-474627752));
	}

	public long GetPrimaryCurrent()
	{
		return primaryCurrent;
	}

	public void SetPrimaryCurrent(long value)
	{
		primaryCurrent = value;
		UpdateAnimation(PrimaryAnimation, primaryCurrent, primaryMax);
	}

	public long GetPrimaryMax()
	{
		return primaryMax;
	}

	public void SetPrimaryMax(long value)
	{
		primaryMax = value;
		UpdateAnimation(PrimaryAnimation, primaryCurrent, primaryMax);
		// The immediate update comes first; the full-bar update follows on a later update.
		AnimateTo(PrimaryAnimation, primaryMax);
	}

	public long GetSecondaryCurrent()
	{
		return secondaryCurrent;
	}

	public void SetSecondaryCurrent(long value)
	{
		secondaryCurrent = value;
		UpdateAnimation(SecondaryAnimation, secondaryCurrent, secondaryMax);
	}

	public long GetSecondaryMax()
	{
		return secondaryMax;
	}

	public void SetSecondaryMax(long value)
	{
		secondaryMax = value;
		UpdateAnimation(SecondaryAnimation, secondaryCurrent, secondaryMax);
		AnimateTo(SecondaryAnimation, secondaryMax);
	}

	public long GetTertiaryCurrent()
	{
		return tertiaryCurrent;
	}

	public void SetTertiaryCurrent(long value)
	{
		tertiaryCurrent = value;
		UpdateAnimation(TertiaryAnimation, tertiaryCurrent, tertiaryMax);
	}

	public long GetTertiaryMax()
	{
		return tertiaryMax;
	}

	public void SetTertiaryMax(long value)
	{
		tertiaryMax = value;
		UpdateAnimation(TertiaryAnimation, tertiaryCurrent, tertiaryMax);
		AnimateTo(TertiaryAnimation, tertiaryMax);
	}

	protected void UpdateAnimation(ResourceAnimation animation, long current, long max)
	{
		// Max is floored at 1, so a zero or negative max never reaches the animation. Example:
		// current 0 with max 0 passes 0 of 1.
		animation.UpdateResource(current, Math.Max(1L, max), 0.5f);
	}

	protected void AnimateTo(ResourceAnimation animation, long target)
	{
		ReloadContext context = new ReloadContext();
		context.target = target;
		context.animation = animation;
		context.owner = this;
		// Each call queues its own context holding the target passed at that moment, so two quick
		// max changes run two updates in order.
		UpdateManager.BeginInvoke(new Action(context.Run));
	}

	private sealed partial class ReloadContext
	{
		internal long target;
		internal ResourceAnimation animation;
		internal ResourceBarBase owner;

		/// <summary>
		/// The second animation runs toward the new max.
		/// </summary>
		internal void Run()
		{
			// Passing the target as both current and max fills the bar. A target of 0 becomes 0 of
			// 1 through the floor in UpdateAnimation.
			owner.UpdateAnimation(animation, target, target);
		}
	}
}
