/// <summary>
/// What the win dialog's buttons ask the game for.
/// </summary>
public interface IWinDialogCallbacks
{
    void Restart();
    void NextLevel();
}
