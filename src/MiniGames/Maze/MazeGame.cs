/*
 * Runs a maze mini-game in which the player drags a character along a path made of grid-aligned
 * trigger cells, using either a prefab picked by level number or the reused tutorial maze.
 * LoadMaze or LoadMazeTutorial must set _mazePath before Init runs. Init places the character and
 * builds the grid lookup that input, hints and push-backs all index. OnUpdate turns pointer drags
 * into MoveCharacter steps that snap onto the path. Hints use FindPath's wave search to show
 * arrows and can have a helper fly the character to the finish. A Finish trigger starts the camera
 * outro, fade and final scene before ShowWin.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

#endregion

namespace MiniGames.Maze
{
	public class MazeGame : MiniGame
	{
		/// <summary>
		/// Farthest distance on the XZ plane that one MoveCharacter call moves the character toward
		/// the pointer hit.
		/// </summary>
		[SerializeField] private float _radius = 1.5f;
		/// <summary>
		/// A drag counts only within _dragRadius plus |_dragRadiusModifier * z / _mapSizeY| of the
		/// character; with z = 5 and _mapSizeY = 10 that is 5 + 1.5 = 6.5.
		/// </summary>
		[SerializeField] private float _dragRadius = 5f;
		[SerializeField] private float _dragRadiusModifier = 3f;

		#region const

		private const string TriggerName = "PathTrigger";
		/// <summary>
		/// Divisor that turns each segment length into seconds for the path flight, so one world
		/// unit takes 0.1 s.
		/// </summary>
		private const float TelvavelSpeed = 10f;

		#endregion

		/// <summary>
		/// Type of the last occupied cell seen by DetectActivePathTrigger; an empty cell leaves it
		/// unchanged.
		/// </summary>
		private MazePath.eNodeType _activePathTriggerType;

		/// <summary>
		/// Indexed [x, y] with x = round(world x - min x) and y = round(world z - min z); a null
		/// entry means no path there.
		/// </summary>
		private Transform[,] _mapPathTriggers;
		private MazePath.eNodeType[,] _mapPathTriggersTypes;

		private int _mapSizeX;
		private int _mapSizeY;
		/// <summary>
		/// Rounded minimum and maximum node x and z; the minimum is the grid origin for every
		/// world-to-cell conversion.
		/// </summary>
		private Vector2 _minMapTriggerPos;
		private Vector2 _maxMapTriggerPos;

		/// <summary>
		/// Last pointer hit handled; an identical hit on a later frame is ignored by MoveCharacter.
		/// </summary>
		private Vector3 _prevPosition;
		private Vector3 _startPosition;

		private GameObject _mazeGo;
		private MazePath _mazePath;

		private Transform _cameraTransform;

		[SerializeField] private CapsuleCollider _capsulCollider;

		[SerializeField] private TweenAlpha _fadeInOutTween;

		[SerializeField] private GameObject _lightGo;

		[SerializeField] private MazeFinalScene _mazeFinalScene;

		[SerializeField] private GameObject _telvavel;
		[SerializeField] private TweenPosition _telvavelTweenFly;

		[SerializeField] private GameObject _tutorialMazeGo;
		[SerializeField] private MazePath _tutorialMazePath;

		[SerializeField] private AudioSource _steps;

		/// <summary>
		/// Gates drag input: set only when the intro ends outside the tutorial, cleared by the
		/// helper flight and by the outro.
		/// </summary>
		private bool _canMoveCharacter;

        /// <summary>
        /// False until the first hint is applied, so the first hint only shows arrows and later
        /// ones also fly the character; OnStartGame resets it.
        /// </summary>
        private bool _secondHint = false;

		private void Awake()
		{
			_cameraTransform = Camera.main.transform;
		}

		private void OnDestroy()
		{
			// Kills every DOTween tween in the app, not only this object's.
			DOTween.KillAll(false);
		}

		/// <summary>
		/// The tutorial maze and path are serialized objects reused across runs, so they are only
		/// hidden; only instantiated level mazes are destroyed.
		/// </summary>
		protected override void OnRelease()
		{
			_tutorialMazePath.gameObject.SetActive(false);
			_tutorialMazeGo.gameObject.SetActive(false);

			if (_mazeGo != null && _mazeGo != _tutorialMazeGo)
			{
				Destroy(_mazeGo.gameObject);
			}
			if (_mazePath != null && _mazePath != _tutorialMazePath)
			{
				Destroy(_mazePath.gameObject);
			}
		}

		private void LoadMazeTutorial()
		{
			_mazePath = _tutorialMazePath;
			_mazeGo = _tutorialMazeGo;

			_mazePath.gameObject.SetActive(true);
			_mazeGo.gameObject.SetActive(true);
		}

		/// <summary>
		/// Level above 19 picks hard, above 9 medium, else easy, and the number is level % 10 + 1
		/// padded to two digits: level 14 gives "maze_medium_05", level 9 gives "maze_easy_10".
		/// </summary>
		public void LoadMaze()
		{
			var level = CurrentLevel;

			var mazeName = "maze_";

			if (level > 19)
				mazeName += "hard_";
			else if (level > 9)
				mazeName += "medium_";
			else
				mazeName += "easy_";

			var mazeNumber = level % 10 + 1;
			mazeName += mazeNumber < 10 ? "0" : string.Empty;
			mazeName += mazeNumber;
			_mazeGo = Instantiate(Resources.Load(mazeName)) as GameObject;
			// The "_path" prefab must carry a MazePath component, since Init reads its nodes
			// straight away.
			_mazePath = (Instantiate(Resources.Load(mazeName + "_path")) as GameObject).GetComponent<MazePath>();
		}

		protected override void OnTutorialPrepareScreen()
		{
			// Clears any previous maze before switching to the tutorial one.
			OnRelease();
			LoadMazeTutorial();
			Init();

			// First() starts the intro once, on the next fade-out only; the subscription ends with
			// this object or with _subscriptions.
			SceneFadeTransition.FadeOutFinished.First().Do(_ => StartCameraAnimation()).Subscribe().AddTo(gameObject).AddTo(_subscriptions);
		}

		protected override void OnStartGame()
		{
			LoadMaze();
			Init();

			SceneFadeTransition.FadeOutFinished.First().Do(_ => StartCameraAnimation()).Subscribe().AddTo(gameObject).AddTo(_subscriptions);
			AudioManager.PlaySound(AudioManager.eSound.MAZE_INTRO);
            _secondHint = false;
		}

        protected override CoreData.eMiniGame ActiveMiniGame {
            get { return CoreData.eMiniGame.MAZE; }
        }

		public void Init()
		{
			// Node 0 is the start; the character sits 0.75 units past it along +z.
			_startPosition = _mazePath.nodes [0];
			transform.parent = null;
			transform.position =  _startPosition+ Vector3.forward * 0.75f;
			transform.rotation = Quaternion.identity;
			_telvavel.GetComponent<Animation>().Play("Superman 2");

            _mazeFinalScene.gameObject.SetActive(false);
			// The helper is detached and hidden until a moving hint calls it in.
			_telvavel.transform.parent = null;
			_telvavel.SetActive(false);

			_cameraTransform.gameObject.SetActive(true);

			_lightGo.SetActive(true);

			// A path with fewer than two children gets its triggers generated before the grid is
			// parsed.
			if (_mazePath.transform.childCount < 2)
			{
				MazePath.CreatePathTriggers(_mazePath);
			}

			ParseMapTriggers();
			// Buffer(3) takes positions in separate groups of three frames, so footsteps are
			// unmuted or muted once per three frames depending on whether the first and last
			// position differ.
			transform.UpdateAsObservable().Select(x => transform.position).Buffer(3).Subscribe(positions => 
			{
				if (Vector3.Distance(positions.Last(), positions.First()) > Mathf.Epsilon) 
					{
						if (!_steps.isPlaying) 
						{
							_steps.volume = AudioManager.sfxVolume;
							_steps.Play();
						}
						_steps.mute = false;
					} 
					else 
					{
						_steps.mute = true;
					}
			}).AddTo(_subscriptions);
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.tag == "Finish" && !Tutorial.IsActive)
			{
				// Translate shifts the character by its x and z offset to the finish trigger
				// before the outro starts.
				transform.Translate(other.transform.position.x - transform.position.x, 0,
									other.transform.position.z - transform.position.z);
				Win();
			}
		}

		private void Win()
		{
			// Stops a helper approach tween so it cannot fire TelvavelMoveCharacter during the
			// outro.
			DOTween.Kill(_telvavel.transform, false);
			EndCameraAnimation();
		}

		private void TelvavelMoveCharacter()
		{
			// Parenting makes the helper travel with the character along the path.
			_telvavel.transform.parent = transform;


			var bestPath = FindPath();
			ShowPath(bestPath);
			MoveCharacterByPath(bestPath).Subscribe().AddTo(_subscriptions).AddTo(gameObject);
		}

		private void DoHint(bool withMove)
		{
			// FindPath hides all arrows before ShowPath lights the current route.
			ShowPath(FindPath());
			if (withMove)
			{
				_canMoveCharacter = false;
                // After one second the fly-in tween plays; when it ends, the helper is placed at
                // (_mapSizeX * 1.3, y, _mapSizeY * 1.3), faced at the character, turned 90° about
                // y, and flown over 1.5 s to 0.45 units right of the character, then
                // TelvavelMoveCharacter runs.
                Observable.Timer(TimeSpan.FromSeconds(1.0f)).DoOnCompleted(() =>
						{
							_telvavelTweenFly.transform.parent.gameObject.SetActive(true);
							_telvavelTweenFly.ResetToBeginning();
							_telvavelTweenFly.SetOnFinished(new EventDelegate.Callback(() =>
								{
									_telvavelTweenFly.transform.parent.gameObject.SetActive(false);
									_telvavel.transform.parent = null;
									_telvavel.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
									_telvavel.transform.position = new Vector3(_mapSizeX * 1.3f, 
										transform.position.y, _mapSizeY * 1.3f);
									_telvavel.SetActive(true);

									_telvavel.transform.LookAt(transform.position);
									_telvavel.GetComponent<Animation>().Play("Superman 2");
									var localEulerAngles = _telvavel.transform.localEulerAngles;
									_telvavel.transform.localEulerAngles = new Vector3(0, localEulerAngles.y + 90, 0);
									_telvavel.transform.DOMove(transform.position + new Vector3(0.45f, 0, 0), 1.5f).SetEase(Ease.OutQuad).OnComplete(TelvavelMoveCharacter);
								}));
								_telvavelTweenFly.PlayForward();
								AudioManager.PlaySound(AudioManager.eSound.MAZE_TELVAVEL_FLY);
						}).Subscribe().AddTo(_subscriptions);
			}
		}


		protected override void OnUpdate()
		{
			if (IsAnyWindowActive || !_canMoveCharacter)
			{
				return;
			}

			#region mouse

			if (Input.GetMouseButton(0))
			{
				// The pointer position comes from UICamera and the ray hits only the Ground layer.
				var ray = Camera.main.ScreenPointToRay(UICamera.lastEventPosition);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Ground")))
				{
					var dragRadius = _dragRadius + Mathf.Abs(_dragRadiusModifier * (transform.position.z / _mapSizeY));
					if (Vector3.Distance (Vector3.ProjectOnPlane (transform.position, Vector3.up), 
						Vector3.ProjectOnPlane (hit.point, Vector3.up)) < dragRadius)
					{
						// Each accepted drag restarts the base class timer.
						ResetTimer ();
						MoveCharacter (hit.point);
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Lee wave search on the grid: -2 marks no trigger, -1 an unvisited path cell, and other
		/// values the step count from the character's cell. It returns start-to-finish transforms,
		/// an empty list when the finish cannot be reached, and a single cell when no trigger is
		/// tagged Finish.
		/// </summary>
		public List<Transform> FindPath()
		{
			var resultPath = new List<Transform>();

			DetectActivePathTrigger();

			int x;
			int y;
			// Callers must keep the character inside the grid bounds, since the cell is indexed
			// without checks.
			GetCurrentMapPosition(out x, out y);

			var mapWeights = new int[_mapSizeX,_mapSizeY];

			// StartFinish
			var x2 = x;
			var y2 = y;

			// Подготовка
			for (int i = 0; i < _mapSizeX; i++)
			{
				for (int j = 0; j < _mapSizeY; j++)
				{
					if (_mapPathTriggers[i, j] != null)
					{
						// Every trigger renderer is switched off here, which clears arrows shown
						// by an earlier hint.
						_mapPathTriggers[i, j].GetComponentInChildren<Renderer>().enabled = false;
						if (_mapPathTriggers[i, j].tag == "Finish")
						{
							x2 = i;
							y2 = j;
						}
						mapWeights[i, j] = -1;
					}
					else
					{
						mapWeights[i, j] = -2;
					}
				}
			}

			// Поиск пути от Start
			// Шаг волны
			mapWeights[x, y] = 0;
			var step = 0;

			// Each pass scans the whole grid and labels the -1 neighbours of cells at the current
			// step; it stops once the finish is labeled or after one pass per cell.
			while (step < _mapSizeX*_mapSizeY && mapWeights[x2, y2] == -1)
			{
				for (int i = 0; i < _mapSizeX; i++)
				{
					for (int j = 0; j < _mapSizeY; j++)
					{
						if (mapWeights[i, j] == step)
						{
							if (i > 0 && mapWeights[i - 1, j] == -1)
							{
								mapWeights[i - 1, j] = step + 1; // сосед слева
							}
							if (j > 0 && mapWeights[i, j - 1] == -1)
							{
								mapWeights[i, j - 1] = step + 1; // сосед снизу
							}
							if (i < _mapSizeX - 1 && mapWeights[i + 1, j] == -1)
							{
								mapWeights[i + 1, j] = step + 1; // сосед справа
							}
							if (j < _mapSizeY - 1 && mapWeights[i, j + 1] == -1)
							{
								mapWeights[i, j + 1] = step + 1; // сосед сверху
							}
						}
					}
				}
				step++;
			}

			// Если путь найден, восстанавливаем его
			if (mapWeights[x2, y2] != -1)
			{
				// After the wave, step equals the finish's label, so for a finish at distance 3
				// the first walk-back step looks for a neighbour labeled 2, checking left, down,
				// right and up.
				var i2 = x2;
				var j2 = y2;
				while (i2 != x || j2 != y)
				{
					step--;
					resultPath.Add(_mapPathTriggers[i2, j2]);
					if (i2 > 0 && mapWeights[i2 - 1, j2] == step) 
						i2--;
					if (j2 > 0 && mapWeights[i2, j2 - 1] == step) 
						j2--;
					if (i2 < _mapSizeX - 1 && mapWeights[i2 + 1, j2] == step) 
						i2++;
					if (j2 < _mapSizeY - 1 && mapWeights[i2, j2 + 1] == step) 
						j2++;
				}
				resultPath.Add(_mapPathTriggers[i2, j2]);
				// Cells were gathered finish-first, so reversing puts the start first.
				resultPath.Reverse();
			}
			return resultPath;
		}

		/// <summary>
		/// Sets each cell's y rotation to the direction toward the next cell plus 180°, so a next
		/// cell along +x gives 90 + 180 = 270; the last cell reuses the previous angle, or 0 for a
		/// single cell.
		/// </summary>
		public void ShowPath(List<Transform> path)
		{
			var angle = 0f;
			for (var i = 0; i < path.Count; i++)
			{
				if (i != path.Count - 1)
				{
					var dir = (path[i + 1].position - path[i].position).normalized;
					angle = Mathf.Atan2(dir.x, dir.z) * 180 / Mathf.PI + 180;
				}
				path[i].localEulerAngles = new Vector3(0, angle, 0);
				path[i].GetComponentInChildren<Renderer>().enabled = true;
			}
		}

		/// <summary>
		/// Runs three steps in order: the "Fly 2" animation one frame after subscription, the
		/// helper's local pose after 0.25 s, then a linear DOPath through the cells. Disposing the
		/// subscription kills the path tween.
		/// </summary>
		public IObservable<Unit> MoveCharacterByPath(List<Transform> path)
		{
			return Observable.Concat(Observable.Start(() => { _telvavel.GetComponent<Animation>().Play("Fly 2"); }, Scheduler.MainThread).DelayFrameSubscription(1), Observable.Start(() => 
			{
				_telvavel.transform.localEulerAngles = Vector3.zero;
				_telvavel.transform.localPosition = new Vector3(0.7f, 0f, 0.09f);
			}, Scheduler.MainThread).Delay(TimeSpan.FromSeconds(0.25f)), Observable.Create<Unit>(observable => 
			{
				var totalDistance = 0f;

				for (var i = 0; i < path.Count - 1; i++)
				{
					// Duration is total length divided by TelvavelSpeed, so three cells one unit
					// apart take 0.2 s.
					totalDistance += Vector3.Distance(path[i].position, path[i + 1].position) / TelvavelSpeed;
				}

				var points = path.Select(x => x.position).ToArray();
				var sequence = transform.DOPath(points, totalDistance, PathType.Linear, PathMode.Full3D, 5)
				                                                .SetUpdate(false)
				                                                .OnWaypointChange(point =>
				                                                	{
				                                                		// At each waypoint the character turns to face the
				                                                		// next one; the last has nothing to face.
				                                                		if (point < points.Length - 1) 
				                                                		{
				                                                			transform.LookAt(points[point + 1]);
				                                                		}
				                                                	});
				sequence.OnComplete(observable.OnCompleted);
				sequence.Play();
				return Disposable.Create(() => sequence.Kill());
			}));
		}

		

		/// <summary>
		/// Grid size is the rounded span plus one, so nodes from x = 0 to x = 6 give 7 columns.
		/// Triggers are scaled to 0.75 and stored by rounded position; a later trigger in the same
		/// cell overwrites an earlier one.
		/// </summary>
		private void ParseMapTriggers()
		{
			_minMapTriggerPos = new Vector2(Mathf.Round(_mazePath.nodes.Min(x => x.x)), Mathf.Round(_mazePath.nodes.Min(x => x.z)));
			_maxMapTriggerPos = new Vector2(Mathf.Round(_mazePath.nodes.Max(x => x.x)), Mathf.Round(_mazePath.nodes.Max(x => x.z)));

			_mapSizeX = Mathf.RoundToInt(_maxMapTriggerPos.x - _minMapTriggerPos.x) + 1;
			_mapSizeY = Mathf.RoundToInt(_maxMapTriggerPos.y - _minMapTriggerPos.y) + 1;

			_mapPathTriggers = new Transform[_mapSizeX, _mapSizeY];
			_mapPathTriggersTypes = new MazePath.eNodeType[_mapSizeX, _mapSizeY];

			var items = _mazePath.Triggers;
			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				item.transform.localScale = Vector3.one * 0.75f;
				var x = Mathf.RoundToInt(item.transform.position.x - _minMapTriggerPos.x);
				var y = Mathf.RoundToInt(item.transform.position.z - _minMapTriggerPos.y);
				try
				{
					_mapPathTriggers[x, y] = item.transform;
					_mapPathTriggersTypes[x, y] = item.Type;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
					UnityEngine.Debug.LogFormat("index: {5} x:{0} y:{1} sizeX: {2} sizeY:{3} tPosition: {4}", x, y, _mapSizeX, _mapSizeY, item.transform.position, i);
				}
			}
		}

		protected override void OnApplyHint()
		{
            DoHint(_secondHint);

            // The hint timer is paused only for the moving hint.
            PauseHintTimer(_secondHint);

            _secondHint = true;
		}

		protected override void OnDenyHint()
		{
		}

		#region camera

		/// <summary>
		/// Kept so a restarted intro can kill one still running.
		/// </summary>
		private Sequence _cameraRotationAndMove;

		public void StartCameraAnimation()
		{
			// Инициализация камеры
			if (_cameraRotationAndMove != null)
			{
				_cameraRotationAndMove.Kill(false);
			}

			// The intro starts 0.75 units up and 2 units behind the start, then over 2 s tilts to
			// 75°, moves to the path's camera position and grows the character from 0.5 to 2.
			_cameraTransform.position = new Vector3(_startPosition.x, 0.75f, _startPosition.z - 2f);
			_cameraTransform.rotation = Quaternion.identity;
			transform.localScale = Vector3.one * 0.5f;

			var duration = 2f;
			_cameraRotationAndMove = DOTween.Sequence();
			_cameraRotationAndMove.Join(_cameraTransform.DORotate(new Vector3(75, 0, 0), duration).SetEase(Ease.InOutSine));
			_cameraRotationAndMove.Join(_cameraTransform.transform.DOMove(_mazePath.cameraPosition, duration).SetEase(Ease.InOutSine));
			_cameraRotationAndMove.Join(transform.DOScale(Vector3.one * 2f, duration).SetEase(Ease.InOutSine));
			_cameraRotationAndMove.OnComplete(StartCameraAnimationComplete);
			_cameraRotationAndMove.Play();
		}

		void StartCameraAnimationComplete()
		{
			Debug.Log("MAZE_INTRO");

			if (!Tutorial.IsActive)
			{
				// In the tutorial, input and the top panel stay off here.
				ShowTopPanel(true);
				_canMoveCharacter = true;
			}
		}

		void EndCameraAnimation()
		{
			_canMoveCharacter = false;
			ShowTopPanel(false);
			var duration = 1.5f;
			var cameraRotationAndMove = DOTween.Sequence();
			// Over 1.5 s the character returns to scale 1 and the camera levels out 1.5 units up
			// and 2.3 units behind it, while the fade starts from its 'from' alpha.
			cameraRotationAndMove.Join(transform.DOScale(Vector3.one, duration).SetEase(Ease.Linear));
			cameraRotationAndMove.Join(_cameraTransform.DORotate(new Vector3(0, 0, 0), duration, RotateMode.FastBeyond360).SetEase(Ease.Linear));
			cameraRotationAndMove.Join(_cameraTransform.DOMove(new Vector3(transform.position.x, 1.5f, transform.position.z - 2.3f), duration).SetEase(Ease.Linear));
			cameraRotationAndMove.Play();

			_fadeInOutTween.PlayForward();
			_fadeInOutTween.GetComponent<UIBasicSprite>().alpha = _fadeInOutTween.from;
			_fadeInOutTween.transform.parent.gameObject.SetActive(true);
			StartCoroutine(WaitFadeInAndShowFinalScene(_fadeInOutTween.duration));
		}

		IEnumerator WaitFadeInAndShowFinalScene(float duration)
		{
			// Waits out the fade before swapping the maze view for the final scene, then waits one
			// more fade length for the reverse fade before ShowWin.
			yield return new WaitForSeconds(duration);
			_telvavel.SetActive(true);
			_telvavel.GetComponent<Animation>().Play("Look At 1");
			AudioManager.PlaySound(AudioManager.eSound.MAZE_WIN);
			// Kills tweens on the character's transform, including any path flight or push-back,
			// before the final scene takes it over.
			DOTween.Kill(transform, false);
			_cameraTransform.gameObject.SetActive(false);
			_lightGo.gameObject.SetActive(false);
			_mazeFinalScene.gameObject.SetActive(true);
			_mazeFinalScene.Init(_fadeInOutTween.duration, transform, _telvavel.transform);
			_fadeInOutTween.PlayReverse();
			yield return new WaitForSeconds(duration);
			ShowWin();
		}

		#endregion

		#region supporting methods

		void GetCurrentMapPosition(out int x, out int y)
		{
			x = Mathf.RoundToInt(transform.position.x - _minMapTriggerPos.x);
			y = Mathf.RoundToInt(transform.position.z - _minMapTriggerPos.y);
		}

		/// <summary>
		/// An empty cell leaves the previous type in place, so the push-back check still sees the
		/// last occupied cell.
		/// </summary>
		void DetectActivePathTrigger()
		{
			int x;
			int y;
			GetCurrentMapPosition(out x, out y);

			if (_mapPathTriggers[x, y] != null)
			{
				_activePathTriggerType = _mapPathTriggersTypes[x, y];
			}
		}

		/// <summary>
		/// Moves to the first occupied neighbour, checked left, down, right, up, and turns by
		/// atan2(-sy, sx) + 90°: left gives 270°, down 180°. With no neighbour it tweens onto its
		/// own cell at 90°, which requires that cell to be occupied.
		/// </summary>
		void MoveBackCharacterToSafeCell()
		{
			var rotatateSide = 90;
			int x;
			int y;
			var sx = 0;
			var sy = 0;

			GetCurrentMapPosition(out x, out y);
			if (x > 0 && _mapPathTriggers[x - 1, y] != null)
			{
				x--;
				sx = -1;
				sy = 0;
			}
			else if (y > 0 && _mapPathTriggers[x, y - 1] != null)
			{
				y--;
				sx = 0;
				sy = -1;
			}
			else if (x < _mapSizeX - 1 && _mapPathTriggers[x + 1, y] != null)
			{
				x++;
				sx = 1;
				sy = 0;
			}
			else if (y < _mapSizeY - 1 && _mapPathTriggers[x, y + 1] != null)
			{
				y++;
				sx = 0;
				sy = 1;
			}

			var angle = Mathf.Atan2(-sy, sx) * Mathf.Rad2Deg + rotatateSide;
			transform.localEulerAngles = new Vector3(0, angle, 0);

			var pos1 = new Vector3(_mapPathTriggers[x, y].position.x, 0, _mapPathTriggers[x, y].position.z);
			// Y is set to 0, and the clip plays only after the 0.5 s move ends.
			transform.DOMove(pos1, 0.5f).OnComplete(EndMoveBackCharacter);
		}

		private void EndMoveBackCharacter()
		{
			// SWAMP plays the swamp clip; any other non-DEFAULT type plays the wolves clip.
			var name = _activePathTriggerType == MazePath.eNodeType.SWAMP ? "Maze.Swamp" : "Maze.Wolves";
			PlayClip(name).Subscribe().AddTo(_subscriptions);
		}

		private void MoveCharacter(Vector3 positionOnPlane)
		{
			if (_prevPosition != positionOnPlane)
			{
				_prevPosition = positionOnPlane;

				var pos = Vector3.ProjectOnPlane(positionOnPlane, Vector3.up);
				var tPos = Vector3.ProjectOnPlane(transform.position, Vector3.up);

				DetectActivePathTrigger();

				// Stepping onto a swamp or wolf cell (anything but DEFAULT) pushes the character back
				// instead of moving it. In the tutorial this check is skipped.
				if ((_activePathTriggerType != MazePath.eNodeType.DEFAULT)  && !Tutorial.IsActive)
				{
					AudioManager.PlaySound(_activePathTriggerType == MazePath.eNodeType.SWAMP ? AudioManager.eSound.MAZE_DANGER_CELL : AudioManager.eSound.MAZE_WOLF_CELL);
					MoveBackCharacterToSafeCell();
					return;
				}

				// A pointer farther than _radius only pulls the character _radius units toward it:
				// with a radius of 1.5 and a hit 4 units away it moves 1.5 units, and
				// MazePath.ClosestPoint then snaps the result onto the path.
				var p = Vector3.Distance(pos, tPos) > _radius
					 ? tPos + (pos - tPos).normalized * _radius
					 : pos;

				var pOnPath = _mazePath.ClosestPoint(p);
				var previousPosition = transform.position;
				transform.position = pOnPath;

				var movementDirection = transform.position - previousPosition;
				// Слегка разворачиваем оленя в сторону его движения
				var lookAt = transform.position + new Vector3(movementDirection.x, 0, movementDirection.z);
				transform.LookAt(lookAt);
			}
		}
		#endregion
	}
}
