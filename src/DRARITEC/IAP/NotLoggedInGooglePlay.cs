/*
 * An IAPException subtype that is built from a message alone.
 */
namespace DRARITEC.IAP
{
    public class NotLoggedInGooglePlay : IAPException
    {
        public NotLoggedInGooglePlay(string message) : base(message)
        {
        }
    }
}
