/*
 * Exception the purchase manager throws when a call is not allowed in the current state, such as
 * before initialization.
 */
using System;

namespace DRARITEC.IAP
{
    public class IAPException : Exception
    {
        public IAPException()
        {
        }

        public IAPException(string message) : base(message)
        {
        }

        public IAPException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
