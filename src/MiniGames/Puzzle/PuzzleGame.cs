/*
 * Runs a picture-puzzle minigame by loading a texture for the level, cutting it into fragments
 * through the constructor and passing them through the mover, then letting the player drag pieces
 * by polling mouse input every frame. A piece dropped within a tolerance of its target counts as
 * solved. Otherwise it counts as a mistake and the piece animates back. Solved pieces are tweened
 * into place, reparented under the target image and counted. When the count reaches the target,
 * the level clip plays while the fragments fade and the image grows to full anchors. _fragments
 * stays null until the construction pipeline emits, and Control ignores presses until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using Random = UnityEngine.Random;

namespace MiniGames.Puzzle
{
	public class PuzzleGame : MiniGame
	{
		[SerializeField] private Vector2 _defaultAnchorMinSize = new Vector2(0.1f, 0.2f);
		[SerializeField] private Vector2 _defaultAnchorMaxSize = new Vector2(0.9f, 0.95f);
		[SerializeField] private Constructor _constructor;
		[SerializeField] private Image _targetImage;
		[SerializeField] private Image _underImage;
		[SerializeField] private RectTransform _cutRectTransform;

		private Texture2D _chosenTexture;

		/// <summary>
		/// Drop tolerance compared against the distance between a piece and its target position; it
		/// keeps 1 until EnableDragging computes it from the fragment layout.
		/// </summary>
		private float _maxError = 1f;
		private IPuzzleMover _puzzleMover;
		private IEnumerable<FragmentObject> _fragments;

		[SerializeField] private Vector3 _fragmentScale = new Vector3(0.5f, 0.5f, 0.5f);
		[SerializeField] private GraphicRaycaster _raycaster;
		[SerializeField] private float _maxFragmentDropError = 0.2f;
		[SerializeField] private float _winFadeTime = 1f;
		private bool _restoring;
		private int _solvedCount;
		private int _needToSolve;
		private DraggablePuzzlePiece _draggingFragmentObject;
		private Vector2 _prevPosition;

		protected override void OnTutorialPrepareScreen()
		{
			_chosenTexture = Resources.Load("Tutorial") as Texture2D;
			Init(_chosenTexture);
		}

		protected override void OnStartGame()
		{
			ResetTimer();
			ResetMistakes();

			// Textures repeat every ten levels, so level 23 loads "Texture3".
			int textureIndex = CurrentLevel % 10;
			_chosenTexture = Resources.Load("Texture" + textureIndex) as Texture2D;

			Init(_chosenTexture);

			// Grid grows by one row and one column every ten levels: level 23 gives counter 2, so
			// 5 columns, 4 rows and 20 pieces.
			int levelSetCounter = CurrentLevel / 10; //start at 0
			int columns = 3 + levelSetCounter;
			int rows = 2 + levelSetCounter;

			_solvedCount = 0;
			// Provisional target; EnableDragging replaces it with the number of fragments actually
			// built.
			_needToSolve = columns * rows;
			_fragments = null;
			Construct(rows, columns)
				.Subscribe(EnableDragging, (e) => { Debug.LogException(e); })
				.AddTo(_subscriptions)
				.AddTo(gameObject);
		}

		protected override void OnRelease()
		{
			if (_chosenTexture != null)
			{
				Resources.UnloadAsset(_chosenTexture);
			}

			if (_constructor != null)
			{
				_constructor.DestroyAll();
			}
		}

		private void Init(Texture2D texture)
		{
			// Init also runs before a replay, so it clears old fragments and restores the parent
			// anchors that ScaleImage stretched to full size during the previous win.
			_constructor.DestroyAll();

			var parentTransform = (RectTransform)_targetImage.transform.parent;
			parentTransform.anchorMax = _defaultAnchorMaxSize;
			parentTransform.anchorMin = _defaultAnchorMinSize;

			// The sprite covers the whole texture with a centred pivot, and both images share it.
			var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one / 2f);
			_targetImage.sprite = 
			_underImage.sprite = sprite;
			_targetImage.enabled = true;
		}

		public IObservable<FragmentObject[]> Construct(int columns, int rows)
		{
			// Fragments from the constructor go through the mover, and only what the mover emits
			// is stored in _fragments.
			return _constructor.Construct(columns, rows, _targetImage, _cutRectTransform)
				.SelectMany(fragments =>
				{
					return _puzzleMover.Move(fragments);
				})
				.Do(fragments =>
				{
					_fragments = fragments;
				});
		}

		protected override CoreData.eMiniGame ActiveMiniGame { get { return CoreData.eMiniGame.PUZZLE; } }

		protected override void OnApplyHint()
		{
			// Only still-enabled fragments qualify, because SolveFragment disables a fragment as
			// soon as it starts solving it; a hint animates over 2 seconds.
			FragmentObject randomFragment = _fragments.Where(x => x.enabled).Random();
			SolveFragment(randomFragment.Piece, 2f)
				.DoOnCompleted(CountSolve)
				.Subscribe()
				.AddTo(_subscriptions);
		}

		private void Awake()
		{
			_puzzleMover = GetComponent<IPuzzleMover>();
			// With multi-touch off, a single pointer drives Control.
			Input.multiTouchEnabled = false;
		}

		protected override void OnUpdate()
		{
			Control();
		}

		private void OnDestroy()
		{
			Release();
		}

		protected override void OnDenyHint()
		{

		}

		private void EnableDragging(FragmentObject[] fragments)
		{
			// Groups the fragments with Paginate(2) and takes the largest distance between the
			// first and last target positions of any group; a one-element group contributes 0.
			float distance = fragments.Paginate(2).Max(x =>
			{
				FragmentObject[] enumerable = x as FragmentObject[] ?? x.ToArray();
				Vector2 first = enumerable.First().InPuzzleLocalPosition;
				Vector2 last = enumerable.Last().InPuzzleLocalPosition;
				
				return (first - last).magnitude;
			});

			// For example, a largest distance of 200 with the default factor 0.2 gives a tolerance
			// of 40.
			_maxError = distance * _maxFragmentDropError;
			_needToSolve = fragments.Length;
		}

		private void OnDragEnded()
		{
			DraggablePuzzlePiece draggablePuzzlePiece = _draggingFragmentObject;
			var pos = (Vector2) draggablePuzzlePiece.transform.position;
			Vector2 targetPos = draggablePuzzlePiece.FragmentObject.InPuzzleLocalPosition;
			var diff = pos - targetPos;
			// Comparing squared lengths avoids a square root: a tolerance of 40 accepts any
			// squared offset below 1600.
			if (diff.sqrMagnitude < _maxError*_maxError)
			{
				// A correct drop resets both the timer and the mistake count.
				ResetTimer();
				ResetMistakes();
				PlaySound("puzzle_stay");
				SolveFragment(draggablePuzzlePiece)
					.DoOnCompleted(CountSolve)
					.Subscribe()
					.AddTo(_subscriptions);

			}
			else
			{
				MakeMistake();

				PlaySound("puzzle_wrong");
				// A wrong drop shrinks the piece to _fragmentScale, tilts it up to 15 degrees
				// either way and returns it to its parent's origin over 0.5 s of unscaled time.
				Sequence sequence = DOTween.Sequence();
				sequence.Join(draggablePuzzlePiece.transform.DOScale(_fragmentScale, 0.5f).SetUpdate(true));
				sequence.Join(draggablePuzzlePiece.transform.DORotate(new Vector3(0, 0, Random.Range(-15f, 15f)), 0.5f).SetUpdate(true));
				sequence.Join(draggablePuzzlePiece.transform.DOLocalMove(Vector2.zero, 0.5f).SetUpdate(true));
				sequence.Play();
			}

			// OnDrag turned raycast blocking off on the held piece; turning it back on lets the
			// piece be hit and picked again.
			_draggingFragmentObject.CanvasGroup.blocksRaycasts = true;
			_draggingFragmentObject = null;
		}

		private void CountSolve()
		{
			_solvedCount++;
			// The win sequence starts once the count reaches the target.
			if (_solvedCount >= _needToSolve)
			{
				PauseHintTimer(true);
				PlayWinAnimation();
			}    
		}

		public IObservable<Unit> SolveAll(float animationTime = 0.2f)
		{
			// _fragments is read on the main thread at subscription time, and Concat starts each
			// piece's animation only after the previous one completes.
			return Observable.Start(() => _fragments, Scheduler.MainThreadIgnoreTimeScale)
				.SelectMany(fragments =>
					fragments.Select(fragment => SolveFragment(fragment.Piece, animationTime)).Concat());
		}

		public static void OnDrag(DraggablePuzzlePiece draggablePuzzlePiece, PointerEventData pointerData)
		{
			if (draggablePuzzlePiece == null)
				return;

			RectTransform pressRectTransform = draggablePuzzlePiece.GetComponent<RectTransform>();

			// With no event camera, the pointer delta is added straight to the world position;
			// otherwise the position goes through screen space, gets the delta added and is
			// converted back at the same depth.
			if (pointerData.pressEventCamera == null)
			{
				Vector3 pos = pressRectTransform.position;
				pos.x += pointerData.delta.x;
				pos.y += pointerData.delta.y;

				pressRectTransform.position = pos;

			}
			else
			{
				Vector3 screenPos = pointerData.pressEventCamera.WorldToScreenPoint(pressRectTransform.position);
				screenPos.x += pointerData.delta.x;
				screenPos.y += pointerData.delta.y;

				pressRectTransform.position = pointerData.pressEventCamera.ScreenToWorldPoint(screenPos);    
			}

			draggablePuzzlePiece.CanvasGroup.blocksRaycasts = false;
		}

		public void Control()
        {
            if (IsAnyWindowActive)
                return;

			// A press counts only after fragments exist and none of them is tweening. If a piece
			// is still held because a release was missed, the press drops it instead of picking a
			// new one.
			if(Input.GetMouseButtonDown(0) && _fragments != null && _fragments.All(x => !DOTween.IsTweening(x.Piece)))
			{
			    if (_draggingFragmentObject)
			    {
			        OnDragEnded();
			        return;
			    }

                // A synthetic pointer event lets the graphic raycaster be queried directly from
                // polled input.
                var pointerData = new PointerEventData(EventSystem.current)
                {
                    position = Input.mousePosition,
                    pressPosition = Input.mousePosition,
                    pointerPressRaycast = new RaycastResult
                    {
                        module = _raycaster
                    }
                };
			    _prevPosition = Input.mousePosition;

			    List<RaycastResult> results = new List<RaycastResult>();
			    _raycaster.Raycast(pointerData, results);

                // Takes the first hit that carries a piece whose fragment is still enabled, so
                // solved pieces are skipped; with no match the default result is invalid and
                // nothing is picked.
                RaycastResult raycast = results.FirstOrDefault(x =>
			    {
			        var draggablePuzzlePiece = x.gameObject.GetComponent<DraggablePuzzlePiece>();
                    return draggablePuzzlePiece && draggablePuzzlePiece.FragmentObject.enabled;
			    });

			    if (raycast.isValid)
			    {
			        _draggingFragmentObject = raycast.gameObject.GetComponent<DraggablePuzzlePiece>();
                    OnBeginDrag(_draggingFragmentObject);
			    }
			}
			else if(Input.GetMouseButtonUp(0))
			{
			    if (_draggingFragmentObject)
			    {
			        OnDragEnded();
			    }
			}
			else if (Input.GetMouseButton(0))
			{
			    if (_draggingFragmentObject)
			    {
			        // The delta is measured from the mouse position stored on the previous press
			        // or drag frame.
			        var delta = (Vector2) Input.mousePosition - _prevPosition;
			        var pointerData = new PointerEventData(EventSystem.current)
			        {
			            position = Input.mousePosition,
                        pressPosition = Input.mousePosition,
			            delta = delta,
                        pointerPressRaycast = new RaycastResult
                        {
                            module = _raycaster
                        }
			        };

                    OnDrag(_draggingFragmentObject, pointerData);
                    _prevPosition = Input.mousePosition;
			    }
			}
		}

		private IObservable<Unit> SolveFragment(DraggablePuzzlePiece draggablePuzzlePiece, float time = 0.2f)
		{
			return Observable.Create<Unit>(observable =>
			{
                // Stops any running tweens on the piece without completing them, so a wrong-drop
                // or pick-up animation cannot fight the solve animation.
                draggablePuzzlePiece.transform.DOKill(false);
				var sequence = DOTween.Sequence();
				sequence.Join(draggablePuzzlePiece.transform.DOMove(draggablePuzzlePiece.FragmentObject.InPuzzleLocalPosition, time).SetUpdate(true));
				sequence.Join(draggablePuzzlePiece.transform.DOScale(1, time).SetUpdate(true));
				sequence.Join(draggablePuzzlePiece.transform.DORotate(Vector3.zero, time).SetUpdate(true));
				// The fragment is disabled before the animation finishes, so hints and picking
				// ignore it while it is in flight.
				draggablePuzzlePiece.FragmentObject.enabled = false;
				sequence.OnComplete(() =>
				{
					// Reparenting keeps the world position, and moving the piece to the last
					// sibling draws it above earlier solved pieces.
					draggablePuzzlePiece.transform.SetParent(_targetImage.transform, true);
					draggablePuzzlePiece.transform.SetAsLastSibling();
					observable.OnCompleted();
				});
				sequence.Play();

				// Disposing kills the sequence without completing it, so OnCompleted never fires
				// and CountSolve is not reached.
				return Disposable.Create(() =>
				{
					sequence.Kill(false);
				});
			});
		}

		public IObservable<Unit> PlayWinScale()
		{
			// On subscription the target image is enabled and all fragments fade out; only after
			// the fade does the parent grow while the mover hides, both running together.
			return Observable.Start(() => _fragments, Scheduler.MainThread)
				.SelectMany(x => Alpha(x, _winFadeTime))
				.DoOnSubscribe(() => { _targetImage.enabled = true; })
				.Concat(
					ScaleImage(_targetImage.transform.parent as RectTransform, _winFadeTime).Merge(_puzzleMover.Hide()));
		}

		private void PlayWinAnimation()
		{
			// The level clip and the win scaling run at the same time, and ShowWin fires when the
			// clip completes.
			Read().Merge(PlayWinScale())
				.Subscribe()
				.AddTo(_subscriptions)
				.AddTo(gameObject);
		}

		private static IObservable<Unit> Alpha(IEnumerable<FragmentObject> fragments, float fadeTime)
		{
			return Observable.Create<Unit>(observable =>
			{
				var sequence = DOTween.Sequence();
				foreach (var fragmentObject in fragments)
				{
					// Join runs every fragment's fade in parallel, so the whole fade takes one
					// fadeTime.
					sequence.Join(fragmentObject.Image.DOFade(0, fadeTime));
				}

				sequence
					.SetUpdate(true)
					.OnComplete(observable.OnCompleted)
					.Play();

				return Disposable.Create(() =>
				{
					sequence.Kill(false);
				});
			});
		}

		private static IObservable<Unit> ScaleImage(RectTransform targetTransform, float time)
		{
			return Observable.Create<Unit>(observable =>
			{
				var sequence = DOTween.Sequence();
				// Anchors of 0 and 1 make the rect fill its parent.
				sequence.Join(targetTransform.DOAnchorMax(Vector2.one, time));
				sequence.Join(targetTransform.DOAnchorMin(Vector2.zero, time));

				sequence
					.SetUpdate(true)
					.OnComplete(observable.OnCompleted)
					.Play();

				return Disposable.Create(() =>
				{
					sequence.Kill(false);
				});
			});
		}

		private IObservable<Unit> Read()
		{
			// The clip index uses the same level modulo 10 as the texture, so each picture has its
			// matching clip.
			return PlayClip(LocalizationKeys.Puzzle.PuzzleMissions[CurrentLevel%10])
				.DoOnCompleted(() =>
				{
					PlaySound("puzzle_win");
					ShowWin();
				});
		}

		private void OnBeginDrag(DraggablePuzzlePiece fragment)
		{
			var sequence = DOTween.Sequence();
			// Cancels earlier tweens and undoes the wrong-drop shrink and tilt over 0.3 s; unlike
			// the other tweens here, these use scaled time.
			fragment.transform.DOKill(false);
			sequence.Join(fragment.transform.DOScale(1, 0.3f));
			sequence.Join(fragment.transform.DORotate(Vector3.zero, 0.3f));
			sequence.Play();
		}

        public static void PlaySound(string soundName)
        {
            // Looks up the exact name first. On -1 it tries a random "_1" or "_2" suffix, because
            // the integer Random.Range excludes 3, and it plays a clip only if one was found.
            int _soundNum = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.PUZZLE_INTERACTIVE, soundName);
            if (_soundNum == -1)
            {
                int _rand = Random.Range(1, 3);
                _soundNum = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.PUZZLE_INTERACTIVE, soundName + "_" + _rand);
            }

            if(_soundNum != -1)
            {
                AudioManager.PlayOneShot(AudioManager.eSound.PUZZLE_INTERACTIVE, _soundNum);
            }
        }
	}
}
