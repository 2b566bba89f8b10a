namespace DRARITEC.IAP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Tracks one restore. It records the ids of validations started during the restore and raises
    /// RestoreFinsihed when the store's restore callback or a finished validation finds none
    /// pending. The flag passed is false if the store or any validation reported failure.
    /// </summary>
    internal class PurchaseRestorer
    {
        public event Action<bool> RestoreFinsihed;

        private bool _success = true;
        /// <summary>
        /// A list, not a set, so an id added twice needs two finishes to be cleared.
        /// </summary>
        private readonly List<string> _productsToRestore = new List<string>();

        public void OnTransactionsRestored(bool success)
        {
            if (!success)
            {
                _success = false;
            }

            // If validations are still pending, nothing fires here, and the last
            // PurchaseValidationFinished fires the event instead.
            FireRestoreFinishedIfNeeded();
        }

        public void PurchaseValidationStarted(IProduct product)
        {
            _productsToRestore.Add(product.Id);
        }

        public void PurchaseValidationFinished(IProduct product, bool success)
        {
            // List.Remove drops one occurrence of the id.
            _productsToRestore.Remove(product.Id);
            if (!success)
            {
                _success = false;
            }

            FireRestoreFinishedIfNeeded();
        }

        private void FireRestoreFinishedIfNeeded()
        {
            if (_productsToRestore.Any())
            {
                return;
            }

            var handler = RestoreFinsihed;
            if (handler != null)
            {
                handler(_success);
            }
        }
    }
}
