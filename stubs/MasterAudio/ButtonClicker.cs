// Stand-in for the audio plugin's ButtonClicker: a component that would play a sound on a click; it plays nothing.
namespace DarkTonic.MasterAudio
{
	public class ButtonClicker : UnityEngine.MonoBehaviour
	{
	}
}
