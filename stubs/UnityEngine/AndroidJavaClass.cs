// Stand-in for the engine's AndroidJavaClass: there is no Java here, so calls do nothing and return defaults.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
		}
	}
}
