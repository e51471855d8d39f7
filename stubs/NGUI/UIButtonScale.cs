// Stand-in for the UI toolkit's UIButtonScale: scales a button while it is pressed.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
}
