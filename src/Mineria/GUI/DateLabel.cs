/*
 * Sets the attached UILabel's text once to the current local day of the month.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class DateLabel : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            var label = GetComponent<UILabel>();
            if (label != null)
            {
                label.text = System.DateTime.Now.Day.ToString();
            }
        }
    }
}
