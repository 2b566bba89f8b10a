/*
 * Filters UI raycasts so that a point counts as a hit only where the Image's sprite pixel has
 * alpha above zero. The screen point is turned into a local point from the rect's bottom-left
 * corner, mapped to texel coordinates inside the sprite's texture region, and that pixel is read.
 * Start caches the Image, and the sprite is read again on every query.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Image))]
    [AddComponentMenu("UI/Extensions/Raycast Mask")]
    public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
    {
        private Image _image;
        private Sprite _sprite;

        private void Start()
        {
            _image = GetComponent<Image>();
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            _sprite = _image.sprite;

            RectTransform t = (RectTransform)transform;
            Vector2 localPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(t, sp, eventCamera, out localPos);
            // localPos is measured from the pivot, so adding pivot times size moves the origin to
            // the bottom-left corner: with pivot 0.5 and width 100, x=-50 becomes 0.
            Vector2 p = new Vector2(localPos.x + t.pivot.x * t.rect.width, localPos.y + t.pivot.y * t.rect.height);

            Rect spriteRect = _sprite.textureRect;

            Rect rect = t.rect;
            int x = 0;
            int y = 0;

            switch (_image.type)
            {
                // In Sliced mode, border texels map one to one and only the centre is scaled. With
                // width 200, left and right borders 10 and sprite width 40, p.x=105 gives
                // 10+(95/180)*20≈20.6, which is texel 20.
                case Image.Type.Sliced:
                    Vector4 b = _sprite.border;
                    if (p.x < b.x)
                    {
                        x = Mathf.FloorToInt(spriteRect.x + p.x);
                    }
                    else if (p.x > rect.width - b.z)
                    {
                        x = Mathf.FloorToInt(spriteRect.x + (spriteRect.width - (rect.width - p.x)));
                    }
                    else
                    {
                        x = Mathf.FloorToInt(spriteRect.x + (b.x + ((p.x - b.x)/(rect.width - b.x - b.z))*
                                                             (spriteRect.width - b.x - b.z)));
                    }

                    if (p.y < b.y)
                    {
                        y = Mathf.FloorToInt(spriteRect.y + p.y);
                    }
                    else if (p.y > rect.height - b.w)
                    {
                        y = Mathf.FloorToInt(spriteRect.y + (spriteRect.height - (rect.height - p.y)));
                    }
                    else
                    {
                        y = Mathf.FloorToInt(spriteRect.y + (b.y + ((p.y - b.y)/(rect.height - b.y - b.w))*
                                                             (spriteRect.height - b.y - b.w)));
                    }
                    break;
                default:
                    // All other image types scale the whole rect to the sprite region; for
                    // example, p.x 50 of width 100 on a 64-wide region gives 32.
                    x = Mathf.FloorToInt(spriteRect.x + spriteRect.width * (p.x / rect.width));
                    y = Mathf.FloorToInt(spriteRect.y + spriteRect.height * (p.y / rect.height));
                    break;
            }
            // GetPixel throws if the texture isn't readable, and the filter then destroys itself
            // and reports a miss.
            try
            {
                Color raycastTargetColor = _sprite.texture.GetPixel(x, y);
                return raycastTargetColor.a > 0;
            }
            catch (UnityException e)
            {
                Debug.LogWarning("Mask texture not readable, set your Sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
                Destroy(this);
                return false;
            }
        }
    }
}
