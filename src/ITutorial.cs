/// <summary>
/// A minigame's tutorial.
/// </summary>
public interface ITutorial
{
}
