/// <summary>
/// The dialog shown when a level is won.
/// </summary>
public interface IWinDialog
{
}
