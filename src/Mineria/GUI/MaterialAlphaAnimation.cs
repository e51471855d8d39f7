using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Fades the material's alpha from StartAlpha to MiddleAlpha over EntrancePeriod, holds it for
	/// StaticPeriod, fades to EndAlpha over ExitPeriod, then disables itself until started again.
	/// </summary>
	public class MaterialAlphaAnimation : MonoBehaviour
	{
		public Material Target;
		public float StartAlpha;
		public float MiddleAlpha = 1f;
		public float EndAlpha;
		public float EntrancePeriod;
		public float StaticPeriod;
		public float ExitPeriod;

		private float _startTime;

		public void StartAnimation()
		{
			_startTime = Time.time;
			enabled = true;
			_SetAlpha(StartAlpha);
		}

		void Update()
		{
			float t = Time.time - _startTime;
			if (t < EntrancePeriod)
			{
				_SetAlpha(Mathf.Lerp(StartAlpha, MiddleAlpha, t / EntrancePeriod));
			}
			else if (t < EntrancePeriod + StaticPeriod)
			{
				_SetAlpha(MiddleAlpha);
			}
			else if (t < EntrancePeriod + StaticPeriod + ExitPeriod)
			{
				_SetAlpha(Mathf.Lerp(MiddleAlpha, EndAlpha, (t - EntrancePeriod - StaticPeriod) / ExitPeriod));
			}
			else
			{
				_SetAlpha(EndAlpha);
				enabled = false;
			}
		}

		private void _SetAlpha(float alpha)
		{
			if (Target != null)
			{
				Color color = Target.color;
				color.a = alpha;
				Target.color = color;
			}
		}
	}
}
