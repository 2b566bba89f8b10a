/*
 * Builds puzzle pieces through FragmentGenerator and keeps the array it emits. DestroyAll tears
 * down each piece's texture, piece and object, then frees the generator's own textures. OnDestroy
 * only frees the generator.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGames.Puzzle
{
    public class Constructor : MonoBehaviour
    {
        [SerializeField] 
        public FragmentGenerator FragmentGenerator;
    
        private FragmentObject[] _fragmentObjects;

        public IObservable<FragmentObject[]> Construct(int columns, int rows, Image targetImage, RectTransform targetRect)
        {
        
            // Arguments go to Generate in rows-then-columns order. _fragmentObjects is set only
            // when the array is emitted, after every piece has been built.
            return FragmentGenerator.Generate(targetImage, targetRect, rows, columns).Do(fragmentObjects =>
            {
                _fragmentObjects = fragmentObjects;
            });
        }

        public void DestroyAll()
        {
            if (_fragmentObjects != null)
            {
                foreach (var obj in _fragmentObjects) {
                    // The Unity bool check skips entries that are null or already destroyed.
                    if (obj) {
                        if (obj.Image.texture != null) {
                            var renderTexture = obj.Image.texture as RenderTexture;
                            if (renderTexture != null) {
                                renderTexture.Release();
                            }
                            Destroy(obj.Image.texture);
                        }
                        if (obj.Piece) {
                            Destroy(obj.Piece.gameObject);
                        }
                        Destroy(obj.gameObject);
                    }
                }
            }

            FragmentGenerator.Free();
            System.GC.Collect();
        }

        private void OnDestroy()
        {
            FragmentGenerator.Free();
        }
    }
}
