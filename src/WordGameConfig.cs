using UnityEngine;

[System.Serializable]
public class WordGameLevel
{
    public GameType Type;
    public string Word;
    public Sprite LevelImage;
    public string QuestClipFile;

    /// <summary>
    /// Which prompt the level gives: Simple, voice only, or with a picture; with Fall the letters
    /// fall into the panel one by one.
    /// </summary>
    public enum GameType
    {
        Simple,
        OnlyVoice,
        Picture,
        Fall
    }
}

[System.Serializable]
public class WordGameConfig : MonoBehaviour
{
    public WordGameLevel[] LevelWords;
}
