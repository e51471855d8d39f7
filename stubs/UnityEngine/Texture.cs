// Stand-in for the engine's Texture: an image asset that keeps its size and draws nothing.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
}
