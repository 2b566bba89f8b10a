/*
 * Drives digit entry for a ParentControlWindow. On-screen keys, the number row and the keypad
 * append digits to a label, and Backspace removes the last one. Input is submitted automatically
 * as soon as the text matches the window's number or reaches the length limit.
 */
using UnityEngine;

public class Keyboard : MonoBehaviour
{
	[SerializeField]
	private UILabel _field;
	[SerializeField]
	private ParentControlWindow _parentControlWindow;
	/// <summary>
	/// Length limit for the typed text; with the default 3, entry stops after three digits.
	/// </summary>
	[SerializeField]
	private int _maxNumber = 3;

	public void KeyClick(int number)
	{
		AddNumber(number);
	}

	public void Enter()
	{
		_parentControlWindow.OnSubmit();
	}

	public void Remove()
	{
		if (_field.text.Length == 0)
		{
			return;
		}

		_field.text = _field.text.Substring(0, _field.text.Length - 1);
	}

	/// <summary>
	/// True only when text is exactly _maxNumber long and the window rejects the current field
	/// text.
	/// </summary>
	public bool IsFullButWrong(string text)
	{
		if (text.Length == _maxNumber)
			return !_parentControlWindow.IsCorrectNumber(_field.text);
			
		return false;
	}

	/// <summary>
	/// Example with limit 3: field "57" plus key 2 becomes "572". A match submits as correct;
	/// otherwise the now full field submits as wrong. A fourth key is ignored by the length guard.
	/// </summary>
	private void AddNumber(int number)
	{
		if (_field.text.Length >= _maxNumber)
		{
			return;
		}

		_field.text = string.Format("{0}{1}", _field.text, number);

		if (_parentControlWindow.IsCorrectNumber(_field.text) || IsFullButWrong(_field.text))
			_parentControlWindow.OnSubmit();
	}

	/// <summary>
	/// Polls digits 1 to 9 from both the number row and the keypad; Backspace maps to Remove.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown (KeyCode.Keypad1) || Input.GetKeyDown (KeyCode.Alpha1))
			KeyClick (1);
		if (Input.GetKeyDown (KeyCode.Keypad2) || Input.GetKeyDown (KeyCode.Alpha2))
			KeyClick (2);
		if (Input.GetKeyDown (KeyCode.Keypad3) || Input.GetKeyDown (KeyCode.Alpha3))
			KeyClick (3);

		if (Input.GetKeyDown (KeyCode.Keypad4) || Input.GetKeyDown (KeyCode.Alpha4))
			KeyClick (4);
		if (Input.GetKeyDown (KeyCode.Keypad5) || Input.GetKeyDown (KeyCode.Alpha5))
			KeyClick (5);
		if (Input.GetKeyDown (KeyCode.Keypad6) || Input.GetKeyDown (KeyCode.Alpha6))
			KeyClick (6);

		if (Input.GetKeyDown (KeyCode.Keypad7) || Input.GetKeyDown (KeyCode.Alpha7))
			KeyClick (7);
		if (Input.GetKeyDown (KeyCode.Keypad8) || Input.GetKeyDown (KeyCode.Alpha8))
			KeyClick (8);
		if (Input.GetKeyDown (KeyCode.Keypad9) || Input.GetKeyDown (KeyCode.Alpha9))
			KeyClick (9);

		if (Input.GetKeyDown (KeyCode.Backspace))
			Remove ();

	}

}
