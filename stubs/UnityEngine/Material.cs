// Stand-in for the engine's Material: keeps its shader, colour and texture.
namespace UnityEngine
{
	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
			color = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
		}

		public Shader shader { get; set; }
		public Color color { get; set; }
		public Texture mainTexture { get; set; }
	}
}
