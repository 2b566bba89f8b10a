/*
 * Moves all but one puzzle fragment out of the puzzle and onto a perimeter area, as an observable
 * that emits the moved fragments once the animation ends. Move first works out the grid size from
 * the largest row and column. It then picks one fragment to leave in place, computes one target
 * point per remaining fragment, and chains into the animation with SelectMany. Nothing runs until
 * the observable is subscribed. Disposing the subscription kills the animation before it emits.
 */
using System;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MiniGames.Puzzle {
    public class PerimeterMover : MonoBehaviour, IPuzzleMover {
        [SerializeField] private RectTransform _unsolvedPerimentr;
        
        [SerializeField] private Vector3 _fragmentScale = new Vector3(0.5f, 0.5f, 0.5f);
        [SerializeField] private float _fragmentPositionOffset = 0.025f;
        [SerializeField] private float _moveTime = 1;

        public IObservable<FragmentObject[]> Move(FragmentObject[] fragments) {
            return Observable.Create<FragmentObject[]>(observable => {
                // Max throws on an empty array, so at least one fragment is needed.
                int numRow = fragments.Max(x => x.Row) + 1;
                int numColumn = fragments.Max(x => x.Column) + 1;
                
                // ExcludeRandom works on a copy made by ToArray, so setting an entry to null does
                // not change the caller's array.
                FragmentObject[] fragmentsToMove = ExcludeRandom(fragments.ToArray(), numRow, numColumn);
                
                observable.OnNext(fragmentsToMove);
                observable.OnCompleted();
                
                return Disposable.Empty;
            }).SelectMany(unsolvedFragments => {
                // All fragments are assumed to share the first fragment's rect size.
                Vector2 fragmentSize = fragments.First().GetComponent<RectTransform>().rect.size;
                Vector2[] targetPoints = MakeTargetPoints(fragmentSize, unsolvedFragments.Length);

                return SpreadFragmentsAnimation(unsolvedFragments, targetPoints);
            });
        }

        /// <summary>
        /// Completes at once with no values.
        /// </summary>
        public IObservable<Unit> Hide() => Observable.Empty<Unit>();

        private IObservable<FragmentObject[]> SpreadFragmentsAnimation(FragmentObject[] fragments, Vector2[] targetPoints) {
            return Observable.Create<FragmentObject[]>(observable => {
                Sequence animateSeq = DOTween.Sequence();

                for(int i = 0; i < fragments.Length; i++) {
                    FragmentObject fragment = fragments[i];
                    RectTransform fragmentTransform = fragment.GetComponent<RectTransform>();
                    
                    // Passing true keeps the world position, so each fragment moves from where it
                    // sat in the puzzle.
                    fragmentTransform.SetParent(_unsolvedPerimentr.transform, true);
                    // Stores the world position from before the move.
                    fragment.InPuzzleLocalPosition = fragmentTransform.position;
                    
                    Sequence inTurnSeq = DOTween.Sequence();
                    
                    // Scale, local move and a random z-rotation between -15 and 15 degrees are
                    // joined, so they run in parallel over _moveTime.
                    inTurnSeq.Join(fragmentTransform.DOScale(_fragmentScale, _moveTime));
                    
                    Vector2 target = targetPoints[i];
                    inTurnSeq.Join(fragmentTransform.DOLocalMove(target, _moveTime));
                    
                    inTurnSeq.Join(fragmentTransform.DORotate(new Vector3(0,0,Random.Range(-15f, 15f)), _moveTime));
                    
                    // The fragment is drawn above its earlier siblings in the perimeter.
                    fragmentTransform.SetAsLastSibling();
                    inTurnSeq.OnComplete(() => {
                        fragment.SavedPosition = fragment.gameObject.transform.localPosition;
                    });
                    
                    //offset
                    animateSeq.Join(inTurnSeq).AppendInterval(2f / fragments.Length);
                }

                // Emits only if the whole sequence finishes; a plain Kill on dispose skips this
                // callback.
                animateSeq.OnComplete(() => {
                    observable.OnNext(fragments);
                    observable.OnCompleted();
                });
                animateSeq.Play();

                return Disposable.Create(() => animateSeq.Kill());
            });
        }


        private Vector2[] MakeTargetPoints(Vector2 fragmentSize, int numFraments) {
            return MinigameUtils
                .GenerateUnsolvedPuzzleFragmentsPosition(_unsolvedPerimentr.rect, numFraments, _fragmentPositionOffset, fragmentSize);
        }

        /// <summary>
        /// Indexes fragments as row * columns + column, so the array must be in row-major order.
        /// Interior cells are preferred. In a 3x3 grid only cell 4, the centre, qualifies. With 2
        /// rows, no row passes the loop test, so any cell may be picked.
        /// </summary>
        private FragmentObject[] ExcludeRandom(FragmentObject[] fragments, int rows, int columns) {
            var canBeExcluded =
                new System.Collections.Generic.List<FragmentObject>((rows-1)*(columns-1));
            var indexOfFirst = 0;
            for (var row = 1; row != rows-1; row++) {
                for (var column = 1; column < columns - 1; column++) {
                    if (row * columns + column != indexOfFirst) {
                        canBeExcluded.Add(fragments[row*columns + column]);
                    }
                }
            }

            FragmentObject excluded;
            if (canBeExcluded.Count == 0) {
                var row = Random.Range(0, rows); 
                var column = Random.Range(0, columns);
                excluded = fragments[row * columns + column];
            }
            else {
                var index = Random.Range(0, canBeExcluded.Count);
                excluded = canBeExcluded[index];
            }
            // Nulls the entry, so the filter below drops exactly this fragment.
            fragments[excluded.Row * columns + excluded.Column] = null;
            // The fragment left in the puzzle goes to the back of its siblings.
            excluded.transform.SetAsFirstSibling();
            
            return fragments.Where(obj => obj != null).ToArray();
        }
    }
}
