/*
 * Connects Unity IAP to the game through a lazily created singleton that implements
 * IStoreListener. Initialize first signs in through StoreLoginHandler. The login callback then
 * calls InitializeStore again, and only at that point is Unity Purchasing configured with every id
 * as a consumable. Each purchase becomes a PurchaseInfo, goes to the purchase handlers and is left
 * Pending with the store; a purchase whose receipt has a payload is also written to a persistent
 * PurchaseLog. ConfirmPurchase finishes the purchase with the store and marks it done in the log,
 * and pending log entries are replayed once the store is ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Mineria.Data;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public sealed partial class PurchaseManager : DisposableObject, IStoreListener
{

    /// <summary>
    /// Makes SetUpStore run only once across repeated Initialize calls.
    /// </summary>
    private bool isSetUp;
    private DisposableEvent voidHandlers = new DisposableEvent();
    /// <summary>
    /// Receives every success, failure and replayed purchase as a PurchaseInfo.
    /// </summary>
    private DisposableEvent purchaseHandlers = new DisposableEvent();
    /// <summary>
    /// Told after SetCountAndNotify stores a new count.
    /// </summary>
    private DisposableEvent changedHandlers = new DisposableEvent();

    /// <summary>
    /// A single delegate, not a list. SetMessageHandler replaces any earlier one, and SendMessage
    /// skips the call while it is null.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PurchaseManager.PurchaseMessageHandler messageHandler;

    /// <summary>
    /// Guards both creation and teardown of the shared instance.
    /// </summary>
    private static object instanceLock = new object();
    private static PurchaseManager instance = null;

    private IStoreController storeController;
    private IExtensionProvider extensionProvider;

    /// <summary>
    /// Limits UnityPurchasing.Initialize to one call, even when Initialize runs again after login.
    /// </summary>
    private bool purchasingInitialized;

    /// <summary>
    /// Created on the first InitializeStore call; its login state decides what later calls do.
    /// </summary>
    private StoreLoginHandler storeLogin;

    public PurchaseManager()
    {
        
    }

    /// <summary>
    /// Double-checked: the lock is taken only while no instance exists, and the second check stops
    /// two threads from both creating one.
    /// </summary>
    public static PurchaseManager GetInstance()
    {
        if (PurchaseManager.instance == null)
        {
            lock (PurchaseManager.instanceLock)
            {
                if (PurchaseManager.instance == null)
                {
                    PurchaseManager.instance = new PurchaseManager();
                }
            }
        }
        return PurchaseManager.instance;
    }

    /// <summary>
    /// After this, GetInstance builds a new manager with no handlers and no store connection.
    /// </summary>
    public static void DestroyInstance()
    {
        lock (PurchaseManager.instanceLock)
        {
            if (PurchaseManager.instance != null)
            {
                ResourceHelper.DestroyAndClear<PurchaseManager>(ref PurchaseManager.instance);
            }
        }
    }

    public PurchaseManager.PurchaseMessageHandler GetMessageHandler()
    {
        return this.messageHandler;
    }

    public void SetMessageHandler(PurchaseManager.PurchaseMessageHandler handler)
    {
        this.messageHandler = handler;
    }

    public void SendMessage(string message, object data)
    {
        if (this.GetMessageHandler() != null)
        {
            this.GetMessageHandler()(message, data);
        }
    }

    public void AddVoidHandler(PurchaseManager.VoidPurchaseHandler handler)
    {
        this.voidHandlers.Register(handler);
    }

    public void RemoveVoidHandler(PurchaseManager.VoidPurchaseHandler handler)
    {
        this.voidHandlers.Unregister(handler);
    }

    public void AddPurchaseHandler(PurchaseManager.PurchaseInfoHandler handler)
    {
        this.purchaseHandlers.Register(handler);
    }

    public void RemovePurchaseHandler(PurchaseManager.PurchaseInfoHandler handler)
    {
        this.purchaseHandlers.Unregister(handler);
    }

    public void AddChangedHandler(Action handler)
    {
        this.changedHandlers.Register(handler);
    }

    public void RemoveChangedHandler(Action handler)
    {
        this.changedHandlers.Unregister(handler);
    }

    protected override void _DisposeInternal()
    {
        this.voidHandlers.Dispose();
        this.purchaseHandlers.Dispose();
        this.changedHandlers.Dispose();
        this.TearDownStore();
    }

    /// <summary>
    /// Order matters here. The count is stored and the changed handlers run before the purchase
    /// starts, so they see the new value even if starting fails.
    /// </summary>
    public void SetCountAndNotify(string productId, int count, string payload)
    {
        PlayerPrefs.SetInt(StringTable.igx(-474621969), count);
        this.changedHandlers.Invoke();
        this.StartPurchase(productId, payload);
    }

    /// <summary>
    /// Can be called again. A repeat either finishes setup after login or replays pending
    /// purchases, depending on the login and store state.
    /// </summary>
    public void Initialize(string[] productIds)
    {
        if (!this.isSetUp)
        {
            this.SetUpStore();
            this.isSetUp = true;
        }
        this.InitializeStore(productIds);
    }

    public void ConfirmPurchase(PurchaseManager.PurchaseInfo info)
    {
        this.FinishPurchase(info);
    }

    private int GetStoreId()
    {
        return 10;
    }

    /// <summary>
    /// Unity IAP calls this when setup succeeds. StartPurchase and FinishPurchase depend on the
    /// controller kept here.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.storeController = controller;
        this.extensionProvider = extensions;

        for (int i = 0; i < controller.products.all.Length; i++)
        {
            Product prod = controller.products.all[i];

            // The localized price string is passed for both of the last two arguments.
            ProductCatalog.GetInstance().AddProduct(prod.definition.id, prod.metadata.isoCurrencyCode, prod.metadata.localizedPriceString, prod.metadata.localizedPriceString);
        }
        // Purchases left pending in the log from earlier runs go to the handlers as soon as the
        // store is ready.
        this.ProcessPendingPurchases();
    }

    public void OnInitializeFailed(InitializationFailureReason reason)
    {
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        // ReportFailure puts this flag into IsFailure, so IsFailure is true only for a user
        // cancellation. Other failures carry just FailureMessage.
        this.ReportFailure(reason.ToString(), reason == PurchaseFailureReason.UserCancelled);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // SendMessage listeners get the raw event args before any parsing.
        this.SendMessage(StringTable.igx(-474621967), args);
        PurchaseManager.PurchaseInfo purchaseInfo = new PurchaseManager.PurchaseInfo();
        purchaseInfo.StoreId = this.GetStoreId();
        // Receipt and RawReceipt start as the full store receipt and are replaced only by a
        // non-empty Payload.
        purchaseInfo.Receipt = args.purchasedProduct.receipt;
        purchaseInfo.RawReceipt = args.purchasedProduct.receipt;
        purchaseInfo.ProductId = args.purchasedProduct.definition.id;
        purchaseInfo.TransactionId = args.purchasedProduct.transactionID;
        purchaseInfo.Product = args.purchasedProduct;
        try
        {
            // Receipt JSON that fails to parse falls to the catch, which keeps the full receipt.
            // Such a purchase, and one without a Payload, is not written to the log.
            PaymentReceipt receipt = JsonHelper.DeserializeGeneric<PaymentReceipt>(args.purchasedProduct.receipt);
            if (receipt != null && !string.IsNullOrEmpty(receipt.Payload))
            {
                purchaseInfo.Receipt = (purchaseInfo.RawReceipt = receipt.Payload);
                purchaseInfo.Receipt = receipt.Payload;
                // Logged as pending, so it is replayed on later starts until ConfirmPurchase marks
                // it finished.
                PurchaseManager.PurchaseLog.lgi(purchaseInfo, false);
            }
        }
        catch
        {
            purchaseInfo.Receipt = (purchaseInfo.RawReceipt = args.purchasedProduct.receipt);
        }
        this.purchaseHandlers.Invoke(purchaseInfo);
        // Pending keeps the transaction open with Unity IAP until FinishPurchase calls
        // ConfirmPendingPurchase.
        return PurchaseProcessingResult.Pending;
    }

    private void ProcessPendingPurchases()
    {
        List<PurchaseManager.PurchaseInfo> list = PurchaseManager.PurchaseLog.lgi();
        if (list != null)
        {
            // Each pending record goes to the handlers again, so a handler can receive the same
            // purchase more than once across restarts.
            foreach (PurchaseManager.PurchaseInfo current in list)
            {
                this.purchaseHandlers.Invoke(current);
            }
        }
    }

    private void SetUpStore()
    {
    }

    private void TearDownStore()
    {
    }

    private void StartPurchase(string productId, string payload)
    {
        // The controller is null before OnInitialized, and in that case the attempt is reported as
        // a failure with IsFailure false.
        if (this.storeController != null)
        {
            storeController.InitiatePurchase(productId, payload);
        }
        else
        {
            this.ReportFailure(StringTable.igx(-474621991), false);
        }
    }

    private void ReportFailure(string reason, bool cancelled)
    {
        this.SendMessage(StringTable.igx(-474621967), reason);
        // A failure info carries only the store id, message and flag, and it is not written to the
        // log.
        PurchaseManager.PurchaseInfo info = new PurchaseManager.PurchaseInfo
        {
            StoreId = this.GetStoreId(),
            FailureMessage = string.Format(StringTable.igx(-474622023), reason),
            IsFailure = cancelled
        };
        this.purchaseHandlers.Invoke(info);
    }

    private void InitializeStore(string[] productIds)
    {
        PurchaseManager.ProductRequestContext context = new PurchaseManager.ProductRequestContext();
        context.productIds = productIds;
        context.owner = this;

        // Works in three stages: the first call starts the login, a call after login configures
        // purchasing once, and later calls replay pending purchases. While the login is still in
        // progress, a call does nothing.
        if (storeLogin == null)
        {
            storeLogin = new StoreLoginHandler();
            // Registered only once, so the login callback always re-enters with the product ids
            // from this first call.
            storeLogin.AddLoginCallback(new Action<UnityEngine.Store.UserInfo>(context.lfu));
            storeLogin.Initialize(Resources.Load<AppStoresSupport.AppStoreSettings>(StringTable.igx(-474622076)));
        }
        else if (storeLogin.GetState() == StoreLoginHandler.LoginState.Login)
        {
            if (!this.purchasingInitialized)
            {
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                for (int i = 0; i < context.productIds.Length; i++)
                {
                    string id = context.productIds[i];
                    builder.AddProduct(id, ProductType.Consumable);
                }

                // Asks the store to fetch the receipt payload that ProcessPurchase looks for.
                builder.Configure<IUnityChannelConfiguration>().fetchReceiptPayloadOnPurchase = true;
                UnityPurchasing.Initialize(this, builder);

                this.purchasingInitialized = true;
            }
            else
            {
                if (this.storeController != null)
                {
                    this.ProcessPendingPurchases();
                }
            }
        }
    }

    private void FinishPurchase(PurchaseManager.PurchaseInfo info)
    {
        // With no controller nothing happens, not even the log update, so the purchase stays
        // pending and is replayed later.
        if (this.storeController != null)
        {
            Product product = info.Product as Product;
            if (product != null)
            {
                // Only an info holding a Unity Product is confirmed with the store. In either
                // case, the log entry below is marked finished.
                this.storeController.ConfirmPendingPurchase(product);
            }
            PurchaseManager.PurchaseLog.lgi(info, true);
        }
    }

    private sealed partial class ProductRequestContext
    {
        internal string[] productIds;

        internal PurchaseManager owner;

        public ProductRequestContext()
        {
            
        }

        /// <summary>
        /// Once the store has signed in, the products are asked for again.
        /// </summary>
        internal void lfu(UnityEngine.Store.UserInfo info)
        {
            owner.InitializeStore(productIds);
        }
    }

    /// <summary>
    /// Travels from ProcessPurchase or ReportFailure to the handlers, and comes back through
    /// ConfirmPurchase.
    /// </summary>
    public sealed class PurchaseInfo
    {
        [StringKey("A")]
        public int StoreId;
        [StringKey("B")]
        public string Receipt;
        [StringKey("C")]
        public string ProductId;
        [StringKey("D")]
        public string TransactionId;
        [StringKey("E")]
        public string Currency;
        [StringKey("F")]
        public string RawReceipt;
        [StringKey("G")]
        public string ErrorDetail;
        [StringKey("H")]
        public string FailureMessage;
        [StringKey("I")]
        public bool IsFailure;
        /// <summary>
        /// Holds the Unity Product for a live purchase, which FinishPurchase needs in order to
        /// confirm it.
        /// </summary>
        [Singleton]
        public object Product;

        public PurchaseInfo()
        {
            
        }
    }

    public sealed class PurchaseRecord
    {
        [StringKey("A")]
        public PurchaseManager.PurchaseInfo Purchase;
        /// <summary>
        /// Stays true until FinishPurchase logs the same transaction as finished.
        /// </summary>
        [StringKey("C")]
        public bool IsPending;

        public PurchaseRecord()
        {
            
        }
    }

    public sealed partial class PurchaseLog
    {
        /// <summary>
        /// Records are never removed; finished ones stay with IsPending false.
        /// </summary>
        [StringKey("A")]
        public PurchaseManager.PurchaseRecord[] Records;

        public PurchaseLog()
        {
            
        }

        /// <summary>
        /// Records a purchase by transaction id: pending until it is confirmed as finished.
        /// </summary>
        public static void lgi(PurchaseManager.PurchaseInfo info, bool finished)
        {
            PurchaseManager.PurchaseLog log = Load();
            List<PurchaseManager.PurchaseRecord> records = new List<PurchaseManager.PurchaseRecord>();
            if (log.Records != null)
            {
                records.AddRange(log.Records);
            }
            // Matching is by TransactionId. Logging T1 as pending and later as finished updates
            // one record instead of adding a second.
            PurchaseManager.PurchaseRecord record = records.Find(r => r.Purchase != null && r.Purchase.TransactionId == info.TransactionId);
            if (record == null)
            {
                record = new PurchaseManager.PurchaseRecord();
                records.Add(record);
            }
            record.Purchase = info;
            record.IsPending = !finished;
            log.Records = records.ToArray();
            // The whole log is read and rewritten on every call.
            AppEnvironment.SavePersistent<PurchaseManager.PurchaseLog>(log, LogFile);
        }

        /// <summary>
        /// The purchases still waiting for confirmation.
        /// </summary>
        public static List<PurchaseManager.PurchaseInfo> lgi()
        {
            List<PurchaseManager.PurchaseInfo> list = new List<PurchaseManager.PurchaseInfo>();
            PurchaseManager.PurchaseLog log = Load();
            if (log.Records != null)
            {
                for (int i = 0; i < log.Records.Length; i++)
                {
                    // Only pending records are returned, in stored order.
                    if (log.Records[i].IsPending)
                    {
                        list.Add(log.Records[i].Purchase);
                    }
                }
            }
            return list;
        }

        private const string LogFile = "purchases";

        private static PurchaseManager.PurchaseLog Load()
        {
            PurchaseManager.PurchaseLog log = AppEnvironment.LoadPersistent<PurchaseManager.PurchaseLog>(LogFile);
            // A missing saved file yields an empty log, so callers need no null check.
            return log ?? new PurchaseManager.PurchaseLog();
        }
    }

    public delegate void VoidPurchaseHandler();

    public delegate void PurchaseInfoHandler(PurchaseManager.PurchaseInfo info);

    public delegate void PurchaseMessageHandler(string message, object data);
}
