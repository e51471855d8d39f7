// Stand-in for the engine's RenderTexture: a render target that keeps its size; nothing is rendered into it.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}
}
