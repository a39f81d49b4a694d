/*
 * Purchasing contract: callers assign set-only response, cancel and failure callbacks, add product
 * ids, buy by id, consume receipts singly or all, and request reviews.
 */
using System;
using System.Collections.Generic;

namespace SyneMex.IAP
{
    public interface IPurchaser
    {
        Action<Dictionary<string, string>> OnPurchaseResponseEvent { set; }
        Action OnPurchaseCanceledEvent { set; }
        Action<string> OnPurchaseFailedEvent { set; }

        string AskForReviewURL { set; }

        void AskForReview();

        void AddProducts(string[] products);
        void Purchase(string productId);

        void ConsumePurchase(string receiptId);
        void ConsumeAllPurchases();
    }
}
