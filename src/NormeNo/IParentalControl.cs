using System;

namespace NormeNo
{
    /// <summary>
    /// Asks the parent before a banner is opened.
    /// </summary>
    public interface IParentalControl
    {
        event Action AgeConfirmed;

        void ShowParentalControl();
    }
}
