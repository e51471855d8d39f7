// Stand-in for the standard assets' blur image effect: a component that blurs nothing.
namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : UnityEngine.MonoBehaviour
	{
	}
}
