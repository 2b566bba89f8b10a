/*
 * Exposes a product definition and the store product bound to it later through IProduct. Id and
 * ProductType always come from the definition. Store values return null, or -1 for Price, until
 * IAPManager assigns Product in OnInitialized. IsPurchased is a plain flag owned by IAPManager,
 * which sets it from saved data and from validation results.
 */
namespace DRARITEC.IAP
{
    using System.Text;

    using UnityEngine.Purchasing;

    internal class ProductWrapper : IProduct
    {
        private readonly ProductDefinition _productDefinition;
        /// <summary>
        /// Null until the store reports a product with this definition's id.
        /// </summary>
        private Product _product;

        public ProductWrapper(ProductDefinition productDefinition)
        {
            _productDefinition = productDefinition;
        }

        public string Id
        {
            get { return _productDefinition.id; }
        }

        public string LocalizedTitle
        {
            get { return _product != null ? _product.metadata.localizedTitle : null; }
        }

        public string LocalizedDescription
        {
            get { return _product != null ? _product.metadata.localizedDescription : null; }
        }

        public string LocalizedPrice
        {
            get { return _product != null ? _product.metadata.localizedPriceString : null; }
        }

        public string Currency
        {
            get { return _product != null ? _product.metadata.isoCurrencyCode : null; }
        }

        public float Price
        {
            // Converts the store's localized price to float; -1 marks an unbound product.
            get { return _product != null ? (float) _product.metadata.localizedPrice : -1f; }
        }

        public string TransactionId
        {
            get { return _product != null ? _product.transactionID : null; }
        }

        public ProductType ProductType
        {
            get { return _productDefinition.type; }
        }

        public bool CanBePurchased
        {
            // All three must hold. A bound, available non-consumable that is already marked
            // purchased gives false.
            get { return _product != null && _product.availableToPurchase && !IsPurchased; }
        }

        /// <summary>
        /// Stays true for non-consumables once validated; consumables are reset to false after
        /// confirmation.
        /// </summary>
        public bool IsPurchased { get; set; }

        public Product Product
        {
            get { return _product; }
            set { _product = value; }
        }

        /// <summary>
        /// Multi-line dump of every property; an unbound product shows empty store fields and Price
        /// -1.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("Id: " + Id);
            builder.AppendLine("Can be purchased: " + CanBePurchased);
            builder.AppendLine("Is purchased: " + IsPurchased);
            builder.AppendLine("Localized title: " + LocalizedTitle);
            builder.AppendLine("Localized description: " + LocalizedDescription);
            builder.AppendLine("Localized price: " + LocalizedPrice);
            builder.AppendLine("Currency: " + Currency);
            builder.AppendLine("Price: " + Price);
            builder.AppendLine("Transaction id: " + TransactionId);
            builder.AppendLine("ProductType: " + ProductType);
            return builder.ToString();
        }
    }
}
