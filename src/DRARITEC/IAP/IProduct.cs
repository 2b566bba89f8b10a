namespace DRARITEC.IAP
{
    /// <summary>
    /// A product of the store as the game sees it.
    /// </summary>
    public interface IProduct
    {
        string Id { get; }

        string LocalizedPrice { get; }

        bool CanBePurchased { get; }

        bool IsPurchased { get; }
    }
}
