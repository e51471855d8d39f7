// Stand-in for the UI toolkit's UIScrollBar: the slider beside a scroll view.
public class UIScrollBar : UISlider
{
}
