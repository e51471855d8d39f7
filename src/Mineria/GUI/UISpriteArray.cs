/*
 * Shows one sprite from Sprites on Render, chosen by Index.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using Debug=UnityEngine.Debug;

namespace Mineria.GUI
{
    /// <summary>
    /// UI sprite array.
    /// </summary>
    public class UISpriteArray:MonoBehaviour
    {
        public SpriteRenderer Render;
        public Sprite[] Sprites;

        private int _index=0;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index=value;
                if(Render!=null)
                {
                    // An index outside the array hides the renderer instead of throwing, while
                    // Index still returns the stored value; with no Render set, only the value is
                    // stored.
                    if(0<=_index && _index<Sprites.Length)
                    {
                        Render.enabled=true;
                        Render.sprite=Sprites[_index];
                    }
                    else
                    {
                        Render.enabled=false;
                    }
                }
            }
        }
    }
}
