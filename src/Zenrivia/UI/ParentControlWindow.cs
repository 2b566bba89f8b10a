/*
 * A parental gate built on Unity UI Text and InputField: it writes a random three-digit number as
 * Russian number words and compares what is typed with it. The number is picked once in Start, so
 * reopening the same instance keeps it. OnSubmit colors the input selection, closes the window and
 * calls the success or error callback.
 */
using Zenrivia;
using Zenrivia.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace Zenrivia.UI
{
public class  ParentControlWindow : Zenrivia.Window
{
    [SerializeField]
    private Text[] digitLabels;

    [SerializeField]
    private InputField textInput;

    private Color activeTextColor;
    private int correctNumber;
    private Action onSuccess;
    private Action onError;
    /// <summary>
    /// Each word array is indexed by its digit minus one (hundreds, units) or minus two (tens).
    /// </summary>
    public string[] firstDigit = { "Сто", "Двести", "Триста", "Четыреста", "Пятьсот", "Шестьсот", "Семьсот", "Восемьсот", "Девятьсот" };
    public string[] secondDigit = { "Двадцать", "Тридцать", "Сорок", "Пятьдесят", "Шестьдесят", "Семьдесят", "Восемьдесят", "Девяносто" };
    public string[] thirdDigit = { "Один", "Два", "Три", "Четыре", "Пять", "Шесть", "Семь", "Восемь", "Девять" };

#region UI_LIFE_CYCLE
    private void Start()
    {
        // Hundreds and units are drawn from 1–8 and tens from 2–8, because the integer maximum is
        // exclusive. For example, 473 shows "Четыреста", "Семьдесят", "Три".
        correctNumber = UnityEngine.Random.Range(1, 9) * 100 + UnityEngine.Random.Range(2, 9) * 10 + UnityEngine.Random.Range(1, 9);

        digitLabels[0].text = firstDigit[correctNumber / 100 - 1];
        digitLabels[1].text = secondDigit[(correctNumber % 100) / 10 - 2];
        digitLabels[2].text = thirdDigit[correctNumber % 10 - 1];
    }
#endregion

    /// <summary>
    /// Overwrites earlier callbacks; until this is called, both stay null and a submission only
    /// closes the window.
    /// </summary>
    public void SetCallbacks(Action OnSuccess, Action OnError)
    {
        onSuccess = OnSuccess;
        onError = OnError;
    }

    public void OnSubmit()
    {
        string text = NGUIText.StripSymbols(textInput.text);
        // Empty input does nothing.
        if (!String.IsNullOrEmpty(text))
            if (int.Parse(text) == correctNumber)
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
        textInput.selectionColor = Color.green;
        Close();
        if (onSuccess != null)
        {
            onSuccess.Invoke();
        }
    }

    private void WrongInput()
    {
        textInput.selectionColor = Color.red;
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
}
