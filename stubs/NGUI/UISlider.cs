// Stand-in for the UI toolkit's UISlider: a progress bar the user can drag.
public class UISlider : UIProgressBar
{
}
