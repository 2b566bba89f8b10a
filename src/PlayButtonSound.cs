using UnityEngine;

public class PlayButtonSound : MonoBehaviour
{
    public AudioManager.eSound sound;

    /// <summary>
    /// A disabled UIButton plays no sound; objects without a UIButton always play it.
    /// </summary>
    public void OnClick()
    {
        UIButton button = GetComponent<UIButton>();
        if (button != null)
        {
            // если есть кнопка и она нажимается то проиграть звук
            if (button.enabled)
            {
                AudioManager.PlayOneShot(sound, -1);
            }
        }
        else
        {
            // если кнопки нет, то просто воспроизвести звук
            AudioManager.PlayOneShot(sound, -1);
        }
    }
}
