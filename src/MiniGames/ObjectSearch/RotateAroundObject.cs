/*
 * Makes an object circle around originObject by putting it under a new pivot child of originObject
 * and setting the pivot's local Euler angles every frame from angles that build up over time. The
 * sign of every step follows directionClockwise, and clockwise objects are mirrored on X. Clicking
 * _child gives a short burst of extra Y speed that falls off linearly and plays a sound.
 */
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace MiniGames.ObjectSearch
{
	public class RotateAroundObject : MonoBehaviour
	{
		public bool directionClockwise;
		public Transform originObject;

		public float rotationSpeedX;

		public float rotationSpeedY = 10f;
		public float rotationSpeedZ;
		/// <summary>
		/// Degrees added to the starting Y angle, negated for counter-clockwise.
		/// </summary>
		public float startAngleOffset = 0.0f;

		// углы поворота по соответствующим осям 
		float angleY = 0;
		float angleX = 0;
		float angleZ = 0;
		Transform mTransform;

		[SerializeField]
		private GameObject _child;

		/// <summary>
		/// Inspector speeds kept at Awake, so a new boost always starts from them.
		/// </summary>
		private Vector3 originRotationSpeed;

		void Awake()
		{
			originRotationSpeed.y = rotationSpeedY;
			originRotationSpeed.x = rotationSpeedX;
			originRotationSpeed.z = rotationSpeedZ;

			angleY = startAngleOffset * ((directionClockwise) ? 1 : -1);
			angleX = 0;
			angleZ = 0;

			var pivot = new GameObject(name);
			mTransform = pivot.transform;
			// The pivot is created at the origin's position, so rotating it swings this object
			// around that point; SetParent with true keeps the pivot's world placement.
			mTransform.position = originObject.transform.position;
			transform.SetParent(mTransform);
			mTransform.SetParent(originObject, true);

			if (directionClockwise)
			{
				transform.localScale = new Vector3(transform.localScale.x * -1,
					transform.localScale.y, transform.localScale.z);
			}

			// Update overwrites these angles in its first frame, continuing from angleY.
			mTransform.Rotate(Vector3.up, angleY);
			mTransform.Rotate(Vector3.right, angleX * ((directionClockwise) ? 1 : -1));
			mTransform.Rotate(Vector3.forward, angleZ * ((directionClockwise) ? 1 : -1));

			_child.GetOrAddComponent<ObservablePointerClickTrigger>()
				.OnPointerClickAsObservable()
				.Subscribe(_ =>
				{
					TemporarilyFaster(50);
					ObjectSearchGame.PlaySearchSoundByName("search_roll");
				})
				.AddTo(gameObject);
		}

		void OnDestroy()
		{
			// Kills any DOTween tweens still running on the pivot.
			mTransform.DOKill();
		}

		void Update()
		{
			// каждый кадр углы увеличиваются на угловую скорость умноженную на прошедшее с прошлого кадра время
			angleY += rotationSpeedY*Time.deltaTime * ((directionClockwise) ? 1 : -1);
			angleX += rotationSpeedX * Time.deltaTime * ((directionClockwise) ? 1 : -1);
			angleZ += rotationSpeedZ * Time.deltaTime * ((directionClockwise) ? 1 : -1);

			//устанавливаем новый угол для родительского объекта
			mTransform.localEulerAngles = new Vector3(angleX, angleY, angleZ);
		}

		public void TemporarilyFaster(float deltaSpeed)
		{
			rotationSpeedY = originRotationSpeed.y;
			rotationSpeedX = originRotationSpeed.x;
			rotationSpeedZ = originRotationSpeed.z;

			StartCoroutine(TemporaryFast(deltaSpeed));
		}

		/// <summary>
		/// Adds deltaFast to the base Y speed and removes 40 units per second from it. With base 10
		/// and deltaFast 50, the speed starts at 60, is about 35 after 0.625 s, and is back to 10
		/// after 1.25 s.
		/// </summary>
		private System.Collections.IEnumerator TemporaryFast(float deltaFast)
		{
			var deseleration = 40.0f;
			var speed = rotationSpeedY;

			while (deltaFast > 0)
			{
				deltaFast -= deseleration * Time.deltaTime;
				rotationSpeedY = speed + deltaFast;
				yield return null;
			}

			rotationSpeedY = speed;
		}
	}
}
