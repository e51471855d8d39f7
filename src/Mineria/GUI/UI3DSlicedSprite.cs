/*
 * Lays out a horizontally stretchable sprite from three renderers: fixed-size Left and Right caps
 * on either side of a Middle piece stretched to Width pixels. The Width and Align setters rebuild
 * the layout only when the value changes, and Start builds it once. PixelToUnits converts pixels
 * to local units, and the positions treat every sprite as centred on its own transform.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Mineria.GUI
{
    public class UI3DSlicedSprite : MonoBehaviour
    {
        public SpriteRenderer Left;
        public SpriteRenderer Middle;
        public SpriteRenderer Right;

        public int PixelToUnits;

        public enum HorizontalAlignment {
            Left,
            Middle,
            Right
        }
        HorizontalAlignment _alignment;
        public HorizontalAlignment Align {
            get { return _alignment; }
            set {
                if(_alignment != value) {
                    _alignment = value;
                    _AdjustLayout();
                }
            }
        }

        int _width;
        public int Width {
            get { return _width; }
            set {
                if(_width != value) {
                    _width = value;
                    _AdjustLayout();
                }
            }
        }

        public float PhysicalWidth {
            // Total width in local units. Caps of 20 px each, Width 50 and PixelToUnits 100 give
            // (20+20+50)/100 = 0.9.
            get { return (Left.sprite.rect.width + Right.sprite.rect.width + _width) / PixelToUnits; }
        }

        private void _AdjustLayout()
        {
            // Scales Middle so its sprite covers Width pixels; a 10 px sprite with Width 50 gets
            // an x scale of 5.
            Middle.transform.localScale = new Vector3(_width / Middle.sprite.rect.width, 1, 1);
            Middle.transform.localPosition = Vector3.zero;
            float physicalWidth = (float)_width / (float)PixelToUnits;

            Left.transform.localScale = Vector3.one;
            // Places each cap so its inner edge touches the Middle edge. With Width 50, a 20 px
            // cap and PixelToUnits 100, Left is centred at -(0.5+0.2)/2 = -0.35, spanning -0.45 to
            // -0.25.
            Left.transform.localPosition = new Vector3((physicalWidth + Left.sprite.rect.width / PixelToUnits) / -2, 0, 0);

            Right.transform.localScale = Vector3.one;
            Right.transform.localPosition = new Vector3((physicalWidth + Right.sprite.rect.width / PixelToUnits) / 2, 0, 0);;

            // horizontal movement to adjust alignment
            float delta;
            // Left moves the left cap's outer edge to x = 0; in the example above delta = 0.1+0.35
            // = 0.45, so the whole sprite spans 0 to 0.9. Right, and any unlisted value, puts the
            // right cap's outer edge at 0, and Middle keeps the sprite centred.
            switch(_alignment) {
            case HorizontalAlignment.Left:
                delta = (Left.sprite.rect.width / PixelToUnits / 2) - Left.transform.localPosition.x;
                break;
            case HorizontalAlignment.Middle:
                delta = 0;
                break;
            case HorizontalAlignment.Right:
            default:
                delta = (Right.sprite.rect.width / PixelToUnits / -2) - Right.transform.localPosition.x;
                break;
            }
            Left.transform.localPosition += new Vector3(delta, 0, 0);
            Middle.transform.localPosition += new Vector3(delta, 0, 0);
            Right.transform.localPosition += new Vector3(delta, 0, 0);
        }

        void Start()
        {
            _AdjustLayout();
        }
    }
}
