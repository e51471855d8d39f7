// Stand-in for the UI toolkit's UIWidgetContainer: the base of the controls that hold widgets.
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}
