/*
 * Implements a parental gate that spells out a random three-digit number in localized words and
 * checks the digits typed for it. Each enable picks a new number, clears the input and relabels
 * the three word slots. OnSubmit compares the typed text, closes the window, then calls the
 * success or error callback that the opener set with SetCallbacks. Keyboard drives the input and
 * asks IsCorrectNumber when to submit early.
 */
using Zenrivia;
using Zenrivia.UI;
using System;
using UnityEngine;

public class ParentControlWindow : Zenrivia.Window
{
    public UILabel[] digitLabels;

    public UILabel textInput;

    private Color activeTextColor;
    private int correctNumber;
    private Action onSuccess;
    private Action onError;

    /// <summary>
    /// Indexed by the hundreds digit minus one.
    /// </summary>
    private string[] _firstDigitLocalizationKey = {
            "UI.ParentalGate.FirstDigit.1", 
            "UI.ParentalGate.FirstDigit.2", 
            "UI.ParentalGate.FirstDigit.3",
            "UI.ParentalGate.FirstDigit.4",
            "UI.ParentalGate.FirstDigit.5",
            "UI.ParentalGate.FirstDigit.6",
            "UI.ParentalGate.FirstDigit.7",
            "UI.ParentalGate.FirstDigit.8",
            "UI.ParentalGate.FirstDigit.9",
        };
    /// <summary>
    /// Indexed by the tens digit minus two, since the tens digit starts at 2.
    /// </summary>
    private string[] _secondDigitLocalizationKey = {
            "UI.ParentalGate.SecondDigit.2", 
            "UI.ParentalGate.SecondDigit.3", 
            "UI.ParentalGate.SecondDigit.4",
            "UI.ParentalGate.SecondDigit.5",
            "UI.ParentalGate.SecondDigit.6",
            "UI.ParentalGate.SecondDigit.7",
            "UI.ParentalGate.SecondDigit.8",
            "UI.ParentalGate.SecondDigit.9",
        };
    /// <summary>
    /// Indexed by the units digit minus one.
    /// </summary>
    private string[] _thirdDigitLocalizationKey = {
            "UI.ParentalGate.ThirdDigit.1", 
            "UI.ParentalGate.ThirdDigit.2", 
            "UI.ParentalGate.ThirdDigit.3",
            "UI.ParentalGate.ThirdDigit.4",
            "UI.ParentalGate.ThirdDigit.5",
            "UI.ParentalGate.ThirdDigit.6",
            "UI.ParentalGate.ThirdDigit.7",
            "UI.ParentalGate.ThirdDigit.8",
            "UI.ParentalGate.ThirdDigit.9",
        };

    void OnEnable()
    {
        textInput.text = String.Empty;
        // Integer Random.Range excludes its maximum, so hundreds and units fall in 1–8 and tens in
        // 2–8. For example, draws 4, 7 and 3 give 473, which selects key indexes 3, 5 and 2.
        correctNumber = UnityEngine.Random.Range(1, 9) * 100 + UnityEngine.Random.Range(2, 9) * 10 + UnityEngine.Random.Range(1, 9);
        digitLabels[0].text = _firstDigitLocalizationKey[correctNumber / 100 - 1].Localize();
        digitLabels[1].text = _secondDigitLocalizationKey[correctNumber % 100 / 10 - 2].Localize();
        digitLabels[2].text = _thirdDigitLocalizationKey[correctNumber % 10 - 1].Localize();
    }

    /// <summary>
    /// Replaces any earlier pair of callbacks, so only the latest opener is notified.
    /// </summary>
    public void SetCallbacks(Action OnSuccess, Action OnError)
    {
        onSuccess = null;
        onError = null;
        onSuccess = OnSuccess;
        onError = OnError;
    }
    /// <summary>
    /// Drops both callbacks when the window is destroyed.
    /// </summary>
    void OnDestroy()
    {
        onSuccess = null;
        onError = null;
    }

    /// <summary>
    /// Decides from textInput's stripped text, not from the argument; empty text is never correct.
    /// </summary>
    public bool IsCorrectNumber(string text)
    {
        string escaperText = NGUIText.StripSymbols(textInput.text);
        
        if (!String.IsNullOrEmpty(escaperText))
            return int.Parse(escaperText) == correctNumber;
        
        return false;
    }

    /// <summary>
    /// Empty input does nothing; any non-empty input closes the window through one of the two
    /// paths.
    /// </summary>
    public void OnSubmit()
    {
        string escaperText = NGUIText.StripSymbols(textInput.text);
        
        if (!String.IsNullOrEmpty(escaperText))
            if (int.Parse(escaperText) == correctNumber)
            {
                CorrectInput();
            }
            else
            {
                WrongInput();
            }
    }
    private void CorrectInput()
    {
        // Close is called first, and the callback runs only after it, in the same order as
        // WrongInput.
        Close();
        if (onSuccess != null)
        {
            onSuccess.Invoke();
        }
    }

    private void WrongInput()
    {
        Close();
        if (onError != null)
        {
            onError.Invoke();
        }
    }

    public void OnChangeInput()
    {

    }
}
