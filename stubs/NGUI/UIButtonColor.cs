// Stand-in for the UI toolkit's UIButtonColor: the base of the button.
public class UIButtonColor : UIWidgetContainer
{
}
