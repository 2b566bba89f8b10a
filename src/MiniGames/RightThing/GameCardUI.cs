/*
 * Shows one choice as a clickable card. Init fills its image and text and resets the animator, and
 * each click publishes the stored choice through Clicked. HightLight plays the Correct trigger
 * only on the right card. Clicked completes when the object is destroyed.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MiniGames.RightThing
{
	public class GameCardUI : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
	{
		private const string CorrectButtonState = "Correct";

		private const string DefaultButtonState = "Default";

		private ISubject<Choice> _clicked = new Subject<Choice>();

		[SerializeField]
		private Image _image;

		[SerializeField]
		private Text _text;

		[SerializeField]
		private Animator _animator;

		private Choice _choice;

		public IObservable<Choice> Clicked => _clicked;

		private void Awake()
		{
			// Uses an Animator on the same object when none is assigned in the inspector.
			if (!_animator)
			{
				_animator = GetComponent<Animator>();
			}
		}

		private void OnDestroy()
		{
			_clicked.OnCompleted();
		}

		public void Init(Choice choice)
		{
			_image.sprite = choice.Sprite;
			_text.text = choice.Text;
			_choice = choice;
			_animator.SetTrigger(DefaultButtonState);
		}

		public void HightLight()
		{
			if (_choice.IsCorrect)
			{
				_animator.SetTrigger(CorrectButtonState);
			}
			else
			{
				_animator.SetTrigger(DefaultButtonState);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			_clicked.OnNext(_choice);
		}
	}
}
