// Stand-in for the UI toolkit's UIColorPicker: a chosen colour with its change event.
using System.Collections.Generic;
using UnityEngine;

public class UIColorPicker : MonoBehaviour
{
	public Color value = Color.white;
	public List<EventDelegate> onChange = new List<EventDelegate>();
}
