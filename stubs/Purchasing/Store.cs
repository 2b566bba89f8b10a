// Stand-in for the app store (Google Play billing) behind the Unity IAP stand-in: the host's side.
// It answers unpaid: only a product that a test approved with Approve can be bought or restored.
// A bought product gets a Google Play style receipt whose purchase token the server stand-in
// accepts; it stays owned (keeps its receipt on a new initialization) until Host.Reset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace StandIn
{
    public static class Store
    {
        private const decimal DefaultPrice = 149m;

        private static readonly object _lock = new object();
        private static readonly HashSet<string> _approved = new HashSet<string>();
        private static readonly Dictionary<string, Purchase> _owned = new Dictionary<string, Purchase>();
        private static readonly List<Purchase> _purchases = new List<Purchase>();
        private static readonly List<string> _confirmed = new List<string>();
        private static readonly List<KeyValuePair<int, Action>> _later = new List<KeyValuePair<int, Action>>();
        private static int _transactions;

        static Store()
        {
            Engine.Resetting += Reset;
            Engine.BeforeUpdate += RunDue;
            Reset();
        }

        /// <summary>Prices in rubles by product id or store-specific id; 149 for a product not listed.</summary>
        private static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>
        {
            { "minigame1", 149m },
            { "minigame2", 149m },
            { "backpack1", 75m },
            { "stickers", 75m }
        };

        /// <summary>Lets the buyer pay for this product (its id or store-specific id): buying and restoring it succeed.</summary>
        public static void Approve(string productId)
        {
            lock (_lock) _approved.Add(productId);
        }

        /// <summary>The product ids confirmed with ConfirmPendingPurchase (or a Complete result), in order.</summary>
        public static IReadOnlyList<string> Confirmed
        {
            get { lock (_lock) return _confirmed.ToList(); }
        }

        internal static bool IsApproved(ProductDefinition definition)
        {
            lock (_lock) return _approved.Contains(definition.id) || _approved.Contains(definition.storeSpecificId);
        }

        /// <summary>Whether this purchase token belongs to a purchase the store made of that product (id or store-specific id).</summary>
        internal static bool IsValidToken(string product, string token)
        {
            lock (_lock) return _purchases.Any(p => p.Token == token && (p.StoreSpecificId == product || p.ProductId == product));
        }

        internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            Later(() =>
            {
                if (definitions.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else
                {
                    var controller = new StoreController(listener, definitions.Select(MakeProduct).ToArray());
                    listener.OnInitialized(controller, controller);
                }
            });
        }

        /// <summary>The purchase of an approved product: the one it already owns, else a new transaction.</summary>
        internal static Purchase Buy(ProductDefinition definition)
        {
            lock (_lock)
            {
                if (_owned.TryGetValue(definition.id, out var owned)) return owned;
                int n = ++_transactions;
                var purchase = new Purchase
                {
                    ProductId = definition.id,
                    StoreSpecificId = definition.storeSpecificId,
                    TransactionId = string.Format("GPA.3300-{0:D4}-{1:D4}-{2:D5}", n, n * 7 % 10000, n * 31 % 100000),
                    Token = "standin-" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N")
                };
                purchase.Receipt = ReceiptFor(purchase);
                _owned[definition.id] = purchase;
                _purchases.Add(purchase);
                return purchase;
            }
        }

        /// <summary>Records the confirmation; a confirmed consumable is consumed (no longer owned).</summary>
        internal static void Confirm(ProductDefinition definition)
        {
            lock (_lock)
            {
                _confirmed.Add(definition.id);
                if (definition.type == ProductType.Consumable) _owned.Remove(definition.id);
            }
        }

        /// <summary>Runs the action at the start of the next frame's Update.</summary>
        internal static void Later(Action action)
        {
            _later.Add(new KeyValuePair<int, Action>(Engine.FrameCount + 1, action));
        }

        private static void RunDue()
        {
            var due = _later.Where(l => l.Key <= Engine.FrameCount).ToList();
            foreach (var item in due)
            {
                _later.Remove(item);
                try { item.Value(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static Product MakeProduct(ProductDefinition definition)
        {
            decimal price;
            if (!Prices.TryGetValue(definition.id, out price) && !Prices.TryGetValue(definition.storeSpecificId, out price))
                price = DefaultPrice;
            var product = new Product(definition, new ProductMetadata
            {
                localizedTitle = definition.id + " (" + Host.ProductName + ")",
                localizedDescription = definition.id,
                localizedPrice = price,
                localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + " \u20bd",
                isoCurrencyCode = "RUB"
            });
            lock (_lock)
                if (_owned.TryGetValue(definition.id, out var owned))
                {
                    product.transactionID = owned.TransactionId;
                    product.receipt = owned.Receipt;
                }
            return product;
        }

        // Unity's receipt for Google Play: Payload is a JSON string whose "json" field is the
        // purchase data, itself a JSON string holding the purchase token.
        private static string ReceiptFor(Purchase purchase)
        {
            var data = new JObject
            {
                ["orderId"] = purchase.TransactionId,
                ["packageName"] = Host.BundleIdentifier,
                ["productId"] = purchase.StoreSpecificId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = purchase.Token
            };
            var payload = new JObject { ["json"] = data.ToString(Formatting.None) };
            var receipt = new JObject
            {
                ["Store"] = "GooglePlay",
                ["TransactionID"] = purchase.TransactionId,
                ["Payload"] = payload.ToString(Formatting.None)
            };
            return receipt.ToString(Formatting.None);
        }

        private static void Reset()
        {
            lock (_lock)
            {
                _approved.Clear();
                _owned.Clear();
                _purchases.Clear();
                _confirmed.Clear();
                _transactions = 0;
            }
            _later.Clear();
        }

        internal class Purchase
        {
            public string ProductId;
            public string StoreSpecificId;
            public string TransactionId;
            public string Token;
            public string Receipt;
        }
    }
}
