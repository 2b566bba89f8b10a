/// <summary>
/// Its constructor and both call methods have empty bodies and do nothing.
/// </summary>
public class AndroidJavaClassStub
{
    public AndroidJavaClassStub()
    {

    }

    public void Call(params object[] args)
    {

    }

    public void CallStatic(string methodName, string name, int requestCode, string[] permissions)
    {

    }
}
