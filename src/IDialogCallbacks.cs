/// <summary>
/// The answers of a yes/no dialog (HintDialog).
/// </summary>
public interface IDialogCallbacks
{
    void Apply();
    void Deny();
}
