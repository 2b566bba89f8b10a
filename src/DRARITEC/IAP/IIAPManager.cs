namespace DRARITEC.IAP
{
    /// <summary>
    /// The in-app purchase service (IAPManager).
    /// </summary>
    public interface IIAPManager
    {
    }
}
