namespace MiniGames.Crosswalk
{
    /// <summary>
    /// How the field's lights behave (GameField.Init).
    /// </summary>
    public enum MissionMode
    {
        Easy,
        Medium,
        Hard
    }
}
