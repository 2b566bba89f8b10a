/*
 * Cuts a source image into jigsaw pieces by rendering. Generate first fills a table of cells with
 * interlocking side shapes, then sets up a shared mask texture and builds pieces one at a time.
 * For each cell the template is reshaped, the masked image is shifted under it, and a frame later
 * a camera render is captured into a new texture owned by a new piece. _cachedObjects and the
 * camera targets carry state between these steps, and Finally or Free release it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Lantern.Scripts.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGames.Puzzle {
    public class FragmentGenerator : MonoBehaviour {
        public FragmentTemplate Template;
        public Camera FragmentCamera;
        public Camera MaskCamera;
        public SoftMaskNoBlendScript SoftMask;
        public Image MaskedImage;
        public RectTransform MaskedImageTransform;
        public GameObject MaskContainer;

        /// <summary>
        /// Extra pixels added to each piece texture's width and height beyond the cell and its
        /// tabs.
        /// </summary>
        [SerializeField]
        private float TextureBorder = 10f;

        /// <summary>
        /// Mask texture shared by all pieces of one run. It is created on subscribe in
        /// MakeFragments and released in Finally or Free.
        /// </summary>
        private RenderTexture _maskRenderTexture;

        /// <summary>
        /// Pieces built so far in the current run, kept so a cancelled run can destroy them.
        /// </summary>
        private List<FragmentObject> _cachedObjects = new List<FragmentObject>();

        public IObservable<FragmentObject[]> Generate(Image srcImage, RectTransform targetRect, int rows, int columns) {
            // Nothing is built until subscription, and the table is complete before any piece is
            // made.
            return FillRandomTable(rows, columns, targetRect).SelectMany(table => MakeFragments(table, srcImage, targetRect));
        }

        public void Free() {
            if (FragmentCamera != null) {
                FragmentCamera.targetTexture = null;
            }

            if (MaskCamera != null) {
                MaskCamera.targetTexture = null;
            }

            if (_maskRenderTexture != null) {
                _maskRenderTexture.Release();
                Destroy(_maskRenderTexture);
            }
        }

        private IObservable<T> Skip<T>(int frame) => Observable.Empty<T>().DelayFrame(frame);

        private IObservable<FragmentObject[]> MakeFragments(Fragment[,] table, Image srcImage, RectTransform targetRect) {
            return Make(table, srcImage, targetRect).DoOnSubscribe(() => {
                // Every cell has the same texture size, so the first cell sizes the shared mask
                // texture.
                var first = table[0, 0];
                gameObject.SetActive(true);
                MaskedImage.sprite = srcImage.sprite;
                MaskedImage.rectTransform.sizeDelta = srcImage.rectTransform.rect.size;
                _maskRenderTexture = new RenderTexture(first.TextureWidth, first.TextureHeight, 0, RenderTextureFormat.ARGB32);
                SoftMask.AlphaMask = _maskRenderTexture;
                SoftMask.SetMask();
                MaskCamera.targetTexture = _maskRenderTexture;
            }).Finally(() => {
                if (gameObject != null) {
                    gameObject.SetActive(false);
                }

                if (FragmentCamera != null) {
                    FragmentCamera.targetTexture = null;
                }

                if (_maskRenderTexture != null) {
                    _maskRenderTexture.Release();
                    srcImage.enabled = false;
                    Destroy(_maskRenderTexture);
                }

                if (MaskCamera != null) {
                    if (MaskCamera.targetTexture != null) {
                        MaskCamera.targetTexture.Release();
                        Destroy(MaskCamera.targetTexture);
                    }

                    MaskCamera.targetTexture = null;
                }

                // The pieces now belong to the caller, so the list is emptied without destroying
                // them.
                _cachedObjects.Clear();
            });
        }

        /// <summary>
        /// Pieces are made strictly in sequence because they all reuse one template, mask and
        /// camera pair. On cancel, the pieces built so far and their textures are destroyed, with
        /// the texture of the piece in progress.
        /// </summary>
        private IObservable<FragmentObject[]> Make(Fragment[,] table, Image srcImage, RectTransform targetRect) {
            // Concat subscribes to each piece's sequence only after the previous one completes,
            // and ToArray emits all pieces together once the last is done.
            return FragmentSequence(table).Select(y => MakeFragment(y, srcImage, targetRect)).Concat().DoOnCancel(() => {
                foreach (var obj in _cachedObjects) {
                    if (obj != null) {
                        ((RenderTexture) obj.Image.texture).Release();
                        Destroy(obj.Image.texture);
                        Destroy(obj.gameObject);
                    }
                }
                if (FragmentCamera != null && FragmentCamera.targetTexture != null) {
                    FragmentCamera.targetTexture.Release();
                    Destroy(FragmentCamera.targetTexture);
                }
            }).ToArray();
        }

        private IObservable<Fragment> FragmentSequence(Fragment[,] table) {
            return Observable.Create<Fragment>(observable => {
                // All cells are emitted synchronously at subscription; the pacing comes from
                // Concat and the frame wait in MakeFragment.
                var array = table.ToArray<Fragment>();
                foreach (var x in array) {
                    observable.OnNext(x);
                }

                observable.OnCompleted();
                return Disposable.Empty;
            });
        }

        private IObservable<FragmentObject> MakeFragment(Fragment fragment, Image srcImage, RectTransform targetRect) {
            // In the first phase, lays out the template and masked image for this cell, gives the
            // fragment camera a fresh texture and renders the mask.
            return Observable.Create<FragmentObject>(observable => {
                MaskedImageTransform.sizeDelta = new Vector2(fragment.TextureWidth, fragment.TextureHeight);
                Template.Setup(fragment);
                var row = fragment.Row;
                var column = fragment.Column;
                // Shifts the image opposite to the cell's offset from the centre. With a 400-wide
                // rect and 4 rows, Width is 100: row 0 gives 0 + 200 - 50 = 150, and row 3 gives
                // -300 + 200 - 50 = -150.
                var maskedImagePosX = -row * fragment.Width + targetRect.rect.width / 2f - fragment.Width / 2f;
                // Same on the other axis with the sign flipped. With Height 100 and a 400-high
                // rect, column 0 gives -150 and column 3 gives 150.
                var maskedImagePosY = -(-column * fragment.Height + targetRect.rect.height / 2f - fragment.Height / 2f);
                MaskedImage.rectTransform.anchoredPosition = new Vector2(maskedImagePosX, maskedImagePosY);
                var diff = srcImage.rectTransform.anchoredPosition - targetRect.anchoredPosition;
                var offset = new Vector3(diff.x, diff.y, 0);
                MaskedImage.rectTransform.localPosition += offset;
                CreateRenderTexture(fragment);
                MaskCamera.Render();
                SoftMask.SetMask();
                observable.OnCompleted();
                return Disposable.Empty;
            }).Concat(Skip<FragmentObject>(1), Observable.Create<FragmentObject>(observable => {
                MaskCamera.Render();
                SoftMask.SetMask();
                // Taken before rendering and handed to the new RawImage, so each piece holds its
                // own texture.
                var renderTexture = FragmentCamera.targetTexture;
                FragmentCamera.Render();
                var fragmentGameObject = new GameObject("Fragment");
                var rt = fragmentGameObject.AddComponent<RectTransform>();
                rt.sizeDelta = new Vector2(fragment.TextureWidth, fragment.TextureHeight);
                var imageGameObject = new GameObject("Image");
                var fragmentImage = imageGameObject.AddComponent<RawImage>();
                fragmentImage.texture = renderTexture;
                var draggablePuzzlePiece = fragmentImage.gameObject.AddComponent<DraggablePuzzlePiece>();
                draggablePuzzlePiece.CanvasGroup = imageGameObject.GetOrAddComponent<CanvasGroup>();
                fragmentImage.SetNativeSize();
                fragmentImage.transform.SetParent(imageGameObject.transform, false);
                imageGameObject.transform.SetParent(fragmentGameObject.transform, false);
                var fragmentObject = fragmentGameObject.AddComponent<FragmentObject>();
                fragmentObject.Image = fragmentImage;
                fragmentObject.Piece = draggablePuzzlePiece;
                draggablePuzzlePiece.FragmentObject = fragmentObject;
                fragmentObject.Fragment = fragment;
                fragmentObject.TargetRectTransform = targetRect;
                // Placed under the source image at the negated image offset, so in the example
                // above row 0 sits at x = -150 and row 3 at x = 150.
                rt.SetParent(srcImage.transform, false);
                rt.anchoredPosition = -MaskedImage.rectTransform.anchoredPosition;
                _cachedObjects.Add(fragmentObject);
                observable.OnNext(fragmentObject);
                observable.OnCompleted();
                return Disposable.Empty;
            }));
        }

        private void CreateRenderTexture(Fragment fragment) {
            // A new texture for each piece. It is not released here, since it becomes the piece's
            // image.
            var renderTexture = new RenderTexture(fragment.TextureWidth, fragment.TextureHeight, 0, RenderTextureFormat.ARGB32);
            FragmentCamera.targetTexture = renderTexture;
        }

        private IObservable<Fragment[,]> FillRandomTable(int rows, int columns, RectTransform targetRect) {
            // Runs on the main thread because it reads and writes Unity transforms.
            return Observable.Start(() => {
                // Rows divide the width and columns the height, so Row indexes horizontal position
                // and Column vertical position.
                var width = targetRect.rect.width / rows;
                var height = targetRect.rect.height / columns;
                Template.transform.localScale = new Vector3(width / 100f, height / 100f, 1);
                var tabRt = Template.topTab.GetComponent<RectTransform>();
                var tabWidth = tabRt.rect.width;
            
                // Leaves room for a scaled tab on both sides, plus the border. A cell 100 wide
                // with a tab 20 wide and scale 1 gives 100 + 40 + 10 = 150.
                var textureWidth = (int) (width + tabWidth * 2f * Template.transform.localScale.x + TextureBorder);
                var textureHeight = (int) (height + tabWidth * 2f * Template.transform.localScale.y + TextureBorder);
                var table = new Fragment[rows, columns];
                for (var row = 0; row != rows; row++) {
                    for (var col = 0; col != columns; col++) {
                        // Left and top take the already filled neighbour's facing side, so
                        // FromNeighbor makes them interlock. On the first row or column they are
                        // Fill.
                        var leftNeighbor = row > 0 ? table[row - 1, col].rightSide : Fragment.SideType.Fill;
                        var topNeighbor = col > 0 ? table[row, col - 1].bottomSide : Fragment.SideType.Fill;
                        // Right and bottom have no cell yet, so None lets FromNeighbor pick at
                        // random. The last row or column gets Fill instead.
                        var rightNeighbor = row == rows - 1 ? Fragment.SideType.Fill : Fragment.SideType.None;
                        var bottomNeighbor = col == columns - 1 ? Fragment.SideType.Fill : Fragment.SideType.None;
                        table[row, col].InitFromNeighbors(leftNeighbor, topNeighbor, rightNeighbor, bottomNeighbor);
                        table[row, col].Row = row;
                        table[row, col].Column = col;
                        table[row, col].Width = width;
                        table[row, col].Height = height;
                        table[row, col].TextureHeight = textureHeight;
                        table[row, col].TextureWidth = textureWidth;
                    }
                }

                return table;
            }, Scheduler.MainThread);
        }
    }
}
