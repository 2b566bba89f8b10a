/*
 * Runs a train mini-game in which each passenger carries a ticket number and must be dropped onto
 * the wagon whose index equals that number. Awake places the wagons in a ring by copying one
 * template, and the whole train turns through the locomotive's yaw, which is mirrored in
 * LogicalRotationY. On a press, OnUpdate commits to dragging either the train or the front
 * passenger and keeps that choice until release. A correct drop or a hint runs
 * MovePassengerToTrain, which turns to the wagon, flies the passenger to its door and shifts the
 * queue forward. CheckGameComplete then prepares the next passenger or starts the departure that
 * ends in Win; _isAnimation blocks input while that chain runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UniRx;
using Random = UnityEngine.Random;

namespace MiniGames.Wagons
{
    public class WagonGame : MiniGame
    {
        [SerializeField] private float _flyToDoorTime = 0.3f;
        /// <summary>
        /// Fraction of screen width at each side where holding a dragged passenger scrolls the
        /// train.
        /// </summary>
        [SerializeField, Range(0.05f, 0.5f)] private float _passengerDraggingBorder = 0.1f;
        /// <summary>
        /// Spacing between queued passengers; slot i sits at _firstPassengerPosition plus i times
        /// this.
        /// </summary>
        [SerializeField] Vector3 _passengerOffset = new Vector3(0.1f, 0f, 0.1f);
        public int numWagons = 9;
        [SerializeField] public float WagonRotationAngle = 31.4f;

        [SerializeField] private Transform _firstPassengerPosition;
        [SerializeField] private WagonConfig _wagonConfig;
        private List<Wagon> _wagons = new List<Wagon>();
        /// <summary>
        /// Upper clamp for the train rotation, and the centering target whenever the rotation is
        /// positive.
        /// </summary>
        private const float HEAD_WAGON_ANGLE = 31;

        private IDisposable _centering;
        private AudioSource _dragSource;
        private bool _isAnimation;
        /// <summary>
        /// Captured at the start of OnUpdate and compared in LateUpdate to detect whether the train
        /// turned this frame, which drives the drag sound.
        /// </summary>
        private float _prevRotation;
        private float _timeMusicLeft;
        private float _timeMusicStarted;
        private Vector3 _boundsSize;

        public Transform headWagonTransform;
        private int _numPassengers;
        public List<Passenger> passengers;
        private Vector3 _prevTouchPos;
        private Passenger ActivePassenger
        {
            // First passenger in list order that is still active in the hierarchy, or null when
            // none is. SetupPassengers puts the active ones first, so this is the front of the
            // queue.
            get { return passengers.FirstOrDefault(x => x.gameObject.activeInHierarchy); }
        }
        public Wagon wagon;

        private CoreData CoreData
        {
            get { return CoreData.Instance; }
        }

        protected override CoreData.eMiniGame ActiveMiniGame
        {
            get { return CoreData.eMiniGame.WAGONS; }
        }

        public float LogicalRotationY { get; set; }
        /// <summary>
        /// null while nothing is dragged, true while the train is dragged, false while the active
        /// passenger is dragged.
        /// </summary>
        private bool? _isDraggingTrain;
        private UnityEngine.Object _dragTarget;
        [SerializeField] private Transform _locomotivTransform;

        private void Awake()
        {
            InitWagons();
        }

        private void InitWagons()
        {
            // Bounds width of the template wagon, which MoveTrain uses to turn a world-space drag
            // distance into degrees.
            _boundsSize = wagon.mRenderer.bounds.size;
            _wagons.Add(wagon);
            for (int i = 1; i < numWagons; i++)
            {
                GameObject wagonCopy = Instantiate(wagon.gameObject);
                wagonCopy.name = wagon.name;
                wagonCopy.transform.parent = transform;
                wagonCopy.transform.position = wagon.transform.position;
                // Copy i is turned WagonRotationAngle * i degrees about the world Y axis. With the
                // defaults of 9 wagons at 31.4°, the last copy sits at 251.2°.
                wagonCopy.transform.RotateAround(Vector3.zero, Vector3.up, WagonRotationAngle * i);
                _wagons.Add(wagonCopy.GetComponent<Wagon>());
            }

            for (int i = 0; i < _wagons.Count; i++)
            {
                // The list index passed here is the ticket number matched in MouseUp and
                // MovePassengerToDoor.
                _wagons[i].Init(i);
            }
        }

        protected override void OnTutorialPrepareScreen()
        {
            SetupPassengers(_wagonConfig.TutorialLevel);
            // Starts the train turned far away; the tutorial then rolls it back to 0.
            SetRotation(179f);
        }

        public void SetupPassengers(WagonGame.WagonLevel level)
        {
            _numPassengers = level.passengersCount;

            var tmpTickets = level.ticketNumbers.ToList();

            // Partial Fisher-Yates shuffle: each of the first passengersCount slots gets a random
            // distinct passenger. It needs passengers.Count to be at least passengersCount.
            for (int i = 0; i < _numPassengers; i++)
            {
                int index = Random.Range(i, passengers.Count);
                Passenger tmp = passengers[i];
                passengers[i] = passengers[index];
                passengers[index] = tmp;
            }

            for (int i = 0; i < _numPassengers; i++)
            {
                passengers[i].gameObject.SetActive(true);
                // Tickets are drawn without replacement, so the level needs at least
                // passengersCount ticket numbers; duplicates in the list are handed out as they
                // are.
                int index = Random.Range(0, tmpTickets.Count);
                passengers[i].Init(tmpTickets[index]);
                tmpTickets.RemoveAt(index);
            }

            for (int i = _numPassengers; i < passengers.Count; i++)
            {
                passengers[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _numPassengers; i++)
            {
                passengers[i].transform.position = _firstPassengerPosition.position + i * _passengerOffset;
                // Kept so that a passenger can be returned to this slot after a drag or a door
                // flight.
                passengers[i].startPosition = passengers[i].transform.position;
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_firstPassengerPosition.position, 0.05f);
        }

        protected override void OnStartGame()
        {
            // Stops any centering tween so it does not override the SetRotation(0) below.
            CancelCentering();
            _isAnimation = false;
            foreach (var wagon in _wagons.Where(t => t != null))
            {
                wagon.OpenDoor();
            }
            var level = _wagonConfig.GetLevel(CurrentLevel);
            SetupPassengers(level);
            SetRotation(0);
        }

        protected override void OnApplyHint()
        {
            AudioManager.PlayZenriviaVoiceEmpty(LocalizationKeys.Trains.Numbers[ActivePassenger.TicketNumber]);
            // A hint performs the same move as a correct drop for the front passenger.
            MovePassengerToTrain(ActivePassenger).DoOnCompleted(CheckGameComplete).Subscribe().AddTo(_subscriptions).AddTo(gameObject);
        }

        private void Win()
        {
            AudioManager.PlayZenriviaVoiceEmpty("Trains.TrainDeparts");
            AudioManager.PlaySound(AudioManager.eSound.WAGONS_END_LEVEL_TRAIN_LEAVE);
            // eulerAngles.y lies in 0..360. For example, from 90° the angle is 90 + 180 + 359 =
            // 629, which gives about 1.75 s at 360°/s.
            float duration = GetDuration(_locomotivTransform.eulerAngles.y, -359, 360);
            CancelCentering();
            RotateToAngleObservable(-359, duration)
                    .DoOnCompleted(() =>
                    {
                        AudioManager.PlaySound(AudioManager.eSound.WAGONS_WIN);
                        ShowWin();
                    })
                    .Subscribe()
                    .AddTo(_subscriptions)
                    .AddTo(gameObject);
        }

        public IObservable<Unit> SelectNextPassenger(float animDuration)
        {
            // The LINQ query is lazy, so ActivePassenger is read when the merge is subscribed;
            // inside MovePassengerToTrain that happens after the door move. Each passenger from
            // the active one onward moves to the slot matching its distance from it, so the active
            // one goes to slot 0. With no active passenger nothing passes SkipWhile and the merge
            // completes at once.
            return Observable.Merge(passengers.SkipWhile(x => x != ActivePassenger).Select(x =>
            {
                var activeIndex = passengers.IndexOf(ActivePassenger);
                var currentIndex = passengers.IndexOf(x);
                var target = _firstPassengerPosition.position + (currentIndex - activeIndex)*_passengerOffset;
                return x.SetPosition(target, animDuration);
            }));
        }

        protected override void OnUpdate()
        {
            // Recorded before any input is handled, so LateUpdate compares against the rotation
            // this frame started with, even when input is blocked.
            _prevRotation = LogicalRotationY;
            if (_isAnimation || IsAnyWindowActive) return;

            if (Input.GetMouseButtonDown(0))
            {
                MouseDown();
            }
            else if (Input.GetMouseButtonUp(0) && _dragTarget != null)
            {
                MouseUp();
            }
            else if (Input.GetMouseButton(0) && _dragTarget != null)
            {
                Dragging();
            }
        }

        private void Dragging()
        {
            if (!_isDraggingTrain.HasValue) return;
            var currentTouchPos = new Vector3(UICamera.lastEventPosition.x, UICamera.lastEventPosition.y, _prevTouchPos.z);
            // The difference of two screen points taken at the stored depth gives the drag as a
            // world-space offset.
            var offset = Camera.main.ScreenToWorldPoint(currentTouchPos) - Camera.main.ScreenToWorldPoint(_prevTouchPos);
            if (_isDraggingTrain.Value)
            {
                MoveTrain(offset.x);
            }
            else
            {
                ActivePassenger.Drag(offset);
                if (currentTouchPos.x < _passengerDraggingBorder*Screen.width)
                {
                    // Inside an edge band the train keeps scrolling at 3 world units per second,
                    // converted to degrees by MoveTrain: left edge positive, right edge negative.
                    MoveTrain(3f * Time.deltaTime);
                }
                if (currentTouchPos.x > (1-_passengerDraggingBorder)*Screen.width)
                {
                    MoveTrain(-3f*Time.deltaTime);
                }
            }
            _prevTouchPos = currentTouchPos;
        }

        private void MouseUp()
        {
            if (!_isDraggingTrain.HasValue) return;
            PauseHintTimer(false);
            if (_isDraggingTrain.Value)
            {
                CenterOn(TargetRotationOfCenterWagon());
            }
            else
            {
                AudioManager.StopSound(AudioManager.eSound.WAGONS_DRAG_TRAIN);
                AudioManager.StopSound(AudioManager.eSound.WAGONS_START_DRAG_HUMAN);
                var activePassengerScreenPosition = Camera.main.WorldToScreenPoint(ActivePassenger.transform.position);
                var ray = Camera.main.ScreenPointToRay(activePassengerScreenPosition);
                bool isOnWagon = false;
                // Ignores the Character layer so the passenger's own collider does not block the
                // ray to the wagon behind it.
                int mask = ~(1 << LayerMask.NameToLayer("Character"));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 100, mask))
                {
                    // Success only if the hit object is the wagon at the index equal to the
                    // passenger's ticket.
                    isOnWagon = _wagons.Any(w => w.transform == hit.transform && _wagons.IndexOf(w) == ActivePassenger.TicketNumber);
                }
                if (isOnWagon)
                {
                    ActivePassenger.transform.localScale = Vector3.one;
                    // When the last passenger is dropped, the hint timer stays paused through the
                    // final animation.
                    if (passengers.Count(x => x.gameObject.activeInHierarchy) == 1)
                        PauseHintTimer(true);
                    MovePassengerToTrain(ActivePassenger)
                        .DoOnCompleted(CheckGameComplete)
                        .Subscribe()
                        .AddTo(_subscriptions)
                        .AddTo(gameObject);
                }
                else
                {
                    AudioManager.PlaySound(AudioManager.eSound.WAGONS_WRONG_TURN);
                    ActivePassenger.EndDrag(false);
                    MakeMistake();
                }
            }
            // Drag state is cleared for both kinds of drag so the next press starts fresh.
            _dragTarget = null;
            _isDraggingTrain = null;
        }

        private void MouseDown()
        {
            RaycastHit hit;
            var ray = Camera.main.ScreenPointToRay(UICamera.lastEventPosition);
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.transform.tag == "Player")
                {
                    // The tagged collider is a child; the Passenger component sits on its parent.
                    var passenger = hit.transform.parent.GetComponent<Passenger>();
                    // Only the front passenger can be grabbed, and only while no DOTween tween is
                    // running on it, for instance while it shifts along the queue.
                    if (passenger == ActivePassenger && !DOTween.IsTweening(passenger.transform))
                    {
                        _dragTarget = passenger;
                        _isDraggingTrain = false;
                        AudioManager.StopSound(AudioManager.eSound.WAGONS_DRAG_TRAIN);
                        AudioManager.StopSound(AudioManager.eSound.WAGONS_START_DRAG_HUMAN);
                        AudioManager.PlaySound(AudioManager.eSound.WAGONS_START_DRAG_HUMAN);
                        // z stores the depth from the camera to the hit point, which
                        // ScreenToWorldPoint needs in Dragging.
                        _prevTouchPos = new Vector3(UICamera.lastEventPosition.x, UICamera.lastEventPosition.y, hit.point.z - Camera.main.transform.position.z);
                        passenger.StartDrag();
                        PauseHintTimer(true);
                        AudioManager.PlayZenriviaVoiceEmpty(LocalizationKeys.Trains.Numbers[ActivePassenger.TicketNumber]);
                        return;
                    }
                }
                else if (hit.transform.tag == "GameController")
                {
                    _dragTarget = hit.transform;
                    _isDraggingTrain = true;
                    PauseHintTimer(true);
                    CancelCentering();
                    AudioManager.StopSound(AudioManager.eSound.WAGONS_DRAG_TRAIN);
                    AudioManager.StopSound(AudioManager.eSound.WAGONS_START_DRAG_HUMAN);
                    _prevTouchPos = new Vector3(UICamera.lastEventPosition.x, UICamera.lastEventPosition.y, hit.point.z - Camera.main.transform.position.z);
                    return;
                }
            }
            // Any other hit, or no hit at all, leaves nothing being dragged.
            _isDraggingTrain = null;
            _dragTarget = null;
        }

        public IObservable<Unit> RotateToAngleObservable(float to, float duration)
        {
            // Observable.Start reads LogicalRotationY at subscription time on the main thread, so
            // the tween starts from the current rotation and not from its value when the
            // observable was built.
            return Observable.Start(() => LogicalRotationY, Scheduler.MainThread)
                .Select(from => RotateToAngleObservable(_locomotivTransform, from, to, duration))
                .Switch()
                .Finally(() =>
                {
                    if (_locomotivTransform)
                    {
                        // Afterwards LogicalRotationY is resynced through DeltaAngle from the target,
                        // keeping its unwrapped range rather than adopting the 0..360 euler value.
                        float deltaAngle = Mathf.DeltaAngle(to, _locomotivTransform.eulerAngles.y);
                        // Example: with to = -359 and a final euler y of 1, DeltaAngle is 0 and
                        // LogicalRotationY becomes -359 instead of 1.
                        LogicalRotationY = to + deltaAngle;
                    }
                });
        }

        private void OnDestroy()
        {
            _locomotivTransform.DOKill();
        }

        public static IObservable<Unit> RotateToAngleObservable(Transform target, float from, float to, float duration)
        {
            return Observable.Create<Unit>(observable =>
            {
                // With no target the sequence completes at once without rotating.
                if (target == null)
                {
                    observable.OnCompleted();
                    return Disposable.Empty;
                }
                // Kills other tweens on the target so two rotations never run at the same time.
                target.DOKill();

                Vector3 fromRotation = new Vector3(0, from, 0);
                Vector3 toRotation = new Vector3(0, to, 0);
                Tweener tweener;
                if (from == 0)
                {
                    // From 0 it tweens euler angles with FastBeyond360, so a target such as -359
                    // gives nearly a full turn instead of a 1° step.
                    tweener = target.DORotate(toRotation, duration, RotateMode.FastBeyond360);
                }
                else
                {
                    // Otherwise it snaps to the start angle and tweens between quaternions.
                    target.rotation = Quaternion.Euler(fromRotation);
                    Quaternion toRotationQuat = Quaternion.Euler(toRotation);
                    tweener = target.DORotateQuaternion(toRotationQuat, duration);
                }
                // SetUpdate(true) makes the tween ignore Time.timeScale. Completion is signalled
                // only from OnComplete, so a killed tween never completes the sequence.
                tweener.SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(observable.OnCompleted);
                return Disposable.Create(() => tweener.Kill());
            });
        }

        private IObservable<Unit> MovePassengerToDoor(Passenger passenger)
        {
            return Observable.Create<Unit>(observable =>
            {
                var doorPosition = _wagons[passenger.TicketNumber].doorTransform.position;
                // The target height is kept just above the passenger's start height, so the flight
                // moves only horizontally.
                doorPosition.y = passenger.startPosition.y + 0.05f;
                var move = passenger.transform.DOMove(doorPosition, _flyToDoorTime).
                    SetUpdate(true).
                    OnComplete(() =>
                    {
                        _wagons[passenger.TicketNumber].CloseDoor();
                        passenger.EndDrag(true);
                        // After the door closes the passenger is put back at its slot position.
                        passenger.transform.position = passenger.startPosition;
                        AudioManager.PlaySound(AudioManager.eSound.WAGONS_CORRECT_TURN);
                        observable.OnCompleted();
                    });
                // Kill(true) finishes the tween first, so disposing still runs the OnComplete
                // callback.
                return Disposable.Create(() => move.Kill(true));
            });
        }

        public IObservable<Unit> MovePassengerToTrain(Passenger passenger)
        {
            return Observable
                .Concat(RotateToAngleObservable(-WagonRotationAngle * passenger.TicketNumber, _flyToDoorTime), MovePassengerToDoor(passenger), SelectNextPassenger(0.5f))
                .DoOnSubscribe(() => { _isAnimation = true; });
        }

        private void CheckGameComplete()
        {
            // Any passenger still active means play continues; otherwise the train departs.
            if (passengers.Any(passenger => passenger.gameObject.activeSelf))
            {
                ResetTimer();
                ResetMistakes();
                ShowCorrectMove(-1);
                _isAnimation = false;
            }
            else
            {
                Win();
            }
        }

        private void MoveTrain(float offset)
        {
            // Degrees = offset / wagon width × -angle. With a width of 0.5 and an offset of 0.5
            // that is -31.4°. The result is clamped to [-31.4 × 8 = -251.2, 31] with the defaults.
            SetRotation(Mathf.Clamp(LogicalRotationY + offset / _boundsSize.x * -WagonRotationAngle,
                -WagonRotationAngle * (numWagons - 1), HEAD_WAGON_ANGLE));
        }

        public void SetRotation(float rotation)
        {
            // LogicalRotationY keeps the angle as given, unwrapped, while the transform only
            // stores its quaternion.
            LogicalRotationY = rotation;
            _locomotivTransform.rotation = Quaternion.Euler(new Vector3(0, rotation, 0));
        }

        void LateUpdate()
        {
            foreach (var wagon in _wagons)
            {
                // Visibility is decided from the quaternion's y component, not from the euler
                // angle.
                wagon.gameObject.SetActive(wagon.transform.rotation.y > 0);
            }
            headWagonTransform.gameObject.SetActive(headWagonTransform.rotation.y > 0);

            // While the train turns during a drag, the looping drag sound is started or its
            // remaining clip time is recorded. Once movement stops, the sound keeps playing until
            // that much time has passed since the last movement.
            if (Math.Abs(_prevRotation - LogicalRotationY) > Mathf.Epsilon && _dragTarget != null)
            {
                if (!AudioManager.IsSoundPlaying(AudioManager.eSound.WAGONS_DRAG_TRAIN))
                {
                    _dragSource = AudioManager.PlaySound(AudioManager.eSound.WAGONS_DRAG_TRAIN, -1, true);
                }
                else if (_dragSource)
                {
                    _timeMusicLeft = _dragSource.clip.length - _dragSource.time;
                }
                _timeMusicStarted = Time.realtimeSinceStartup;
            }
            else
            {
                if (AudioManager.IsSoundPlaying(AudioManager.eSound.WAGONS_DRAG_TRAIN) && _timeMusicStarted + _timeMusicLeft < Time.realtimeSinceStartup)
                {
                    AudioManager.StopSound(AudioManager.eSound.WAGONS_DRAG_TRAIN);
                }
            }
        }

        private float TargetRotationOfCenterWagon()
        {
            // Snaps to the nearest wagon step. For example, -80 / 31.4 ≈ 2.55 rounds to 3, which
            // gives -94.2.
            if(LogicalRotationY > 0) return HEAD_WAGON_ANGLE;
            var headWagonsRotationStep = Mathf.RoundToInt(-LogicalRotationY / WagonRotationAngle);
            var offsetFrom = -WagonRotationAngle*headWagonsRotationStep;
            return offsetFrom;
        }

        private void CenterOn(float to)
        {
            CancelCentering();
            // Stored so that a new train drag or a game start can cancel the tween.
            _centering = RotateToAngleObservable(to, 1f).Subscribe().AddTo(gameObject);
        }

        private void CancelCentering()
        {
            if (_centering != null)
            {
                _centering.Dispose();
                _centering = null;
            }
        }

        protected override void OnShowHintDialog()
        {
            // Ends any drag that is in progress when the hint dialog opens.
            MouseUp();
        }

        [Serializable]
        public class WagonLevel
        {
            public int passengersCount;
            public List<int> ticketNumbers;
        }

        public static float GetDuration(float startRotation, float targetRotation, float speed)
        {
            // Positive starts add 180 before the target's magnitude is added. For example, a start
            // of 0 to a target of -359 at speed 360 gives 359/360 ≈ 1 s.
            float angle = 0;
            if (startRotation > 0)
            {
                angle = startRotation + 180;
            }
            else
            {
                angle = Mathf.Abs(startRotation);
            }
            angle += Mathf.Abs(targetRotation);
            float duration = angle / speed;
            return duration;
        }
    }
}
