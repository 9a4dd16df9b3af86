// Stand-in for the Plugin.InAppBilling package: a billing service, so a plain stand-in. It
// connects, lists no purchases, and no purchase is ever made (the buyer does not pay).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;
using StandIn;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { InAppPurchase, Subscription }
    public enum PurchaseState { Purchased, Canceled, Refunded, Purchasing, Failed, Restored, Deferred, PaymentPending, Unknown }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
    }
}

namespace Plugin.InAppBilling
{
    public class InAppBillingImplementation
    {
        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            Phone.Log("billing: connect");
            return Task.FromResult(true);
        }

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            => Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

        /// <summary>
        /// This stub only logs and returns null, so nothing is ever bought; the real plugin opens
        /// Google Play's purchase flow.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, object verifyPurchase)
        {
            Phone.Log("billing: purchase " + productId + " not made");
            return Task.FromResult<InAppBillingPurchase>(null);
        }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }
}
