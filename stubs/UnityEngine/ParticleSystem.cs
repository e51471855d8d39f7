// Stand-in for the engine's ParticleSystem: emits nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool playOnAwake { get; set; } = true;

		public void Play(bool withChildren)
		{
		}

		public void Stop(bool withChildren)
		{
		}

		public void Clear(bool withChildren)
		{
		}
	}
}
