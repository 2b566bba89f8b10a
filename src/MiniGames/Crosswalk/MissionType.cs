namespace MiniGames.Crosswalk
{
    /// <summary>
    /// Which field a mission is played on (SceneFactory) and which controller runs it.
    /// </summary>
    public enum MissionType
    {
        Easy,
        Medium,
        Hard
    }
}
