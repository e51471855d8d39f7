/*
 * Disables the Animator on this object while its renderer is out of every camera's view, and
 * re-enables it when visible again.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class AnimationOnVisible : MonoBehaviour
    {
        private Animator _anim;

        // Use this for initialization
        void Start()
        {
            _anim = GetComponent<Animator>();
        }

        void OnBecameInvisible()
        {
            if (_anim != null)
            {
                _anim.enabled = false;
            }
        }

        void OnBecameVisible()
        {
            if (_anim != null)
            {
                _anim.enabled = true;
            }
        }
    }
}
