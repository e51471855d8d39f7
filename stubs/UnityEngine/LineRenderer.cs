// Stand-in for the engine's LineRenderer: keeps its points and widths; draws nothing.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] m_Positions = new Vector3[0];

		private float m_StartWidth;
		private float m_EndWidth;

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref m_Positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}
	}
}
