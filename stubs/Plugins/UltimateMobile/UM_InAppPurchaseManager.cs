// Stand-in for Ultimate Mobile's in-app purchase manager: an app store that answers UNPAID, not the
// real plug-in. Connect reports connected; Purchase finishes unsuccessfully; nothing is owned, so
// IsProductPurchased is false and RestorePurchases restores nothing. Only a test's own call,
// UM_InAppPurchaseManager.SetPaidForTest(productId), makes a product paid: then Purchase finishes
// successfully and a paid non-consumable is owned (IsProductPurchased, restored by RestorePurchases).
// Results come on the frame loop (Engine.Post), a frame after the call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_InAppPurchaseManager
{
    // The stand-in's own catalogue: the product ids the game sells, with plain prices.
    static readonly UM_InAppProduct[] catalogue =
    {
        new UM_InAppProduct("mj_shuffle5ea", UM_InAppType.CONSUMABLE, 990000),
        new UM_InAppProduct("mj_shuffle25ea", UM_InAppType.CONSUMABLE, 3990000),
        new UM_InAppProduct("mj_hint5ea", UM_InAppType.CONSUMABLE, 990000),
        new UM_InAppProduct("mj_hint25ea", UM_InAppType.CONSUMABLE, 3990000),
        new UM_InAppProduct("mj_magicstick5ea", UM_InAppType.CONSUMABLE, 990000),
        new UM_InAppProduct("mj_magicstick25ea", UM_InAppType.CONSUMABLE, 3990000),
        new UM_InAppProduct("mj_package", UM_InAppType.CONSUMABLE, 4990000),
        new UM_InAppProduct("mj_noads", UM_InAppType.NON_CONSUMABLE, 2990000),
    };

    static readonly HashSet<string> paid = new HashSet<string>();
    static readonly HashSet<string> owned = new HashSet<string>();
    static int orders;

    public static UM_InAppPurchaseManager Client { get; } = new UM_InAppPurchaseManager();

    public event Action<UM_BillingConnectionResult> OnServiceConnected = delegate { };
    public event Action<UM_PurchaseResult> OnPurchaseFinished = delegate { };
    public event Action<UM_BaseResult> OnRestoreFinished = delegate { };

    /// <summary>For tests only: the store takes payment for this product from now on.</summary>
    public static void SetPaidForTest(string productId)
    {
        paid.Add(productId);
        UM_InAppProduct product = GetProductById(productId);
        if (product != null && product.Type == UM_InAppType.NON_CONSUMABLE) owned.Add(productId);
    }

    /// <summary>For tests only: back to a store where nothing is paid or owned.</summary>
    public static void ResetForTest()
    {
        paid.Clear();
        owned.Clear();
    }

    public static UM_InAppProduct GetProductById(string id)
    {
        foreach (UM_InAppProduct product in catalogue)
            if (product.id == id) return product;
        return null;
    }

    public void Connect()
    {
        Engine.Post(() => OnServiceConnected(new UM_BillingConnectionResult { isSuccess = true }));
    }

    public void Purchase(string productId)
    {
        UM_InAppProduct product = GetProductById(productId) ?? new UM_InAppProduct(productId, UM_InAppType.CONSUMABLE, 0);
        bool success = paid.Contains(productId);
        if (success) owned.Add(productId);
        UM_PurchaseResult result = success ? Paid(product) : new UM_PurchaseResult { product = product };
        Engine.Post(() => OnPurchaseFinished(result));
    }

    public bool IsProductPurchased(string productId) { return owned.Contains(productId); }

    public void Consume(string productId) { owned.Remove(productId); }

    public void FinishTransaction(string productId) { }

    public void RestorePurchases()
    {
        List<UM_PurchaseResult> restored = new List<UM_PurchaseResult>();
        foreach (UM_InAppProduct product in catalogue)
            if (product.Type == UM_InAppType.NON_CONSUMABLE && owned.Contains(product.id)) restored.Add(Paid(product));
        Engine.Post(() =>
        {
            foreach (UM_PurchaseResult result in restored) OnPurchaseFinished(result);
            OnRestoreFinished(new UM_BaseResult { IsSucceeded = restored.Count > 0 });
        });
    }

    static UM_PurchaseResult Paid(UM_InAppProduct product)
    {
        string order = "STANDIN." + (++orders).ToString("D4");
        string json = "{\"orderId\":\"" + order + "\",\"productId\":\"" + product.id + "\",\"purchaseTime\":"
            + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"token." + order + "\"}";
        return new UM_PurchaseResult
        {
            isSuccess = true,
            product = product,
            Google_PurchaseInfo = new GooglePurchaseTemplate { OriginalJson = json, Signature = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("stand-in:" + order)) },
            IOS_PurchaseInfo = new IOSStoreKitResult { ProductIdentifier = product.id },
        };
    }
}

public enum UM_InAppType { CONSUMABLE, NON_CONSUMABLE }

public class UM_InAppProduct
{
    public string id;
    public UM_InAppType Type;
    public long PriceAmountMicros;
    public string CurrencyCode = "USD";
    public string LocalizedPrice;

    public UM_InAppProduct(string id, UM_InAppType type, long priceMicros)
    {
        this.id = id;
        Type = type;
        PriceAmountMicros = priceMicros;
        LocalizedPrice = "$" + (priceMicros / 1000000m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }
}

public class UM_BaseResult
{
    public bool IsSucceeded;
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
    public UM_InAppProduct product;
    public GooglePurchaseTemplate Google_PurchaseInfo;
    public IOSStoreKitResult IOS_PurchaseInfo;
}

public class GooglePurchaseTemplate
{
    public string OriginalJson;
    public string Signature;
}

public class IOSStoreKitResult
{
    public string ProductIdentifier;
}
