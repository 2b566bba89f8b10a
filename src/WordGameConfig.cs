using UnityEngine;

[System.Serializable]
public class WordGameLevel
{
    public GameType Type;
    public string Word;
    public Sprite LevelImage;
    public string QuestClipFile;

    /// <summary>
    /// Which prompt the level gives: Simple, voice only, or with a picture.
    /// </summary>
    public enum GameType
    {
        Simple,
        OnlyVoice,
        Picture
    }
}

[System.Serializable]
public class WordGameConfig : MonoBehaviour
{
    public WordGameLevel[] LevelWords;
}
