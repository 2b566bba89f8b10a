/// <summary>
/// Has no behaviour; every member is empty.
/// </summary>
public class AndroidJavaClassStub
{
    public AndroidJavaClassStub()
    {

    }

    public void Call(params object[] method)
    {

    }

    public void CallStatic(string verifypermissions, string name, int requestCode, string[] permissions)
    {

    }
}
