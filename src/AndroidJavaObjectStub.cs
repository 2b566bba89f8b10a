/// <summary>
/// Its constructor and Call method have empty bodies and do nothing.
/// </summary>
public class AndroidJavaObjectStub
{
    public AndroidJavaObjectStub()
    {

    }

    public void Call(params object[] args)
    {

    }
}
