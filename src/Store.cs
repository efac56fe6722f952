/*
 * Wraps Unity IAP. When the object wakes it registers every configured shop item as a
 * subscription, and once the store initializes it caches localized prices. Completed purchases are
 * recorded through Saves and reported to analytics. Purchase and restore callers pass in delegates
 * that are kept in single shared fields, so results from ProcessPurchase and OnPurchaseFailed
 * reach whichever caller set them last. Separately, checkSubscriptions picks the latest-ending
 * saved item per product and sends its receipt to a validation server through
 * RequestValidateReceipt, and ValidateSubscription feeds the reply into
 * addResultOfValidationAndroid to store renewals and mark cancellations.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;

/// <summary>
/// Invoked when a purchase or restore cannot start, or when the store reports a failed purchase.
/// </summary>
public delegate void purchaseErrorDelegate();
public delegate void restoreEndDelegate();
/// <summary>
/// Receives the store part of the validation server reply, or null on any failure, plus the raw
/// reply text, which may itself be null or empty.
/// </summary>
public delegate void ValidationResponseDel(Dictionary<string, object> storeResponse, string responce);


public class Store : MonoBehaviour, IStoreListener
{
        /// <summary>
        /// When true, RequestValidateReceipt posts to the sandbox validation script instead of the
        /// regular one.
        /// </summary>
        public static bool SANDBOX_PURCHASES = false;
        
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
        
        /// <summary>
        /// Single slot shared by BuyProductID and RestorePurchases; ProcessPurchase calls it with
        /// true only when Saves.addShopItem returns 0.
        /// </summary>
        private EventDelegateBool delComp;
        private purchaseErrorDelegate delError;
        private restoreEndDelegate delEnd;

        /// <summary>
        /// Set by the most recent Awake; ValidateSubscription reaches RequestValidateReceipt
        /// through it.
        /// </summary>
        public static Store instance;

	void Awake()
	{
        	instance = this;
        
            	// The controller is static, so a Store that wakes after initialization has
            	// finished does not register the products again.
            	if (m_StoreController == null)
            	{
               	InitializePurchasing();
            	}
		
	}

    	private void InitializePurchasing()
	{
	
            	if (IsInitialized()) return;

            	var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// ShopConfig.instance must already exist here. Each item is registered as a subscription,
		// using the same inapp_id for both the Apple and Google stores.
		List<ShopItem> allItems = ShopConfig.instance.getAllShopItems();
		foreach(ShopItem si in allItems)
		{
                builder.AddProduct(si.inapp_id, ProductType.Subscription, new IDs()
                {
                    { si.inapp_id, AppleAppStore.Name },
                    { si.inapp_id, GooglePlay.Name }
                });
	    	}
            	// Initialization is asynchronous: OnInitialized or OnInitializeFailed is called
            	// later, and until then IsInitialized stays false.
            	UnityPurchasing.Initialize(this, builder);

	}
    
   	private bool IsInitialized()
   	{
        	return m_StoreController != null && m_StoreExtensionProvider != null;
    	}
    
    	/// <summary>
    	/// Failures found here call _delError synchronously. The outcome of an accepted purchase
    	/// arrives later through ProcessPurchase or OnPurchaseFailed, using the stored delegates.
    	/// </summary>
    	public void BuyProductID(string productId, EventDelegateBool _delComp, purchaseErrorDelegate _delError)
    	{
        	delComp = _delComp;
        	delError = _delError;

        	if (IsInitialized())
        	{
            	Product product = m_StoreController.products.WithID(productId);

            	// An unknown id makes WithID return null, which takes the same error path as an
            	// unavailable product.
            	if (product != null && product.availableToPurchase)
            	{
                	m_StoreController.InitiatePurchase(product);
            	}
            	else
            	{
                	Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                	_delError();
            	}
        	}
        	else
        	{
            	Debug.Log("BuyProductID FAIL. Not initialized.");
            	_delError();
        	}
    	}

    	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    	public void RestorePurchases(EventDelegateBool _delRestore, purchaseErrorDelegate _delError, restoreEndDelegate _delEnd)
    	{
		// The three delegates are stored before the initialization check, so they replace any
		// pending purchase callbacks even when restore fails at once.
		delEnd = _delEnd;
        		delComp = _delRestore;
     		delError = _delError;
       		if (!IsInitialized())
       		{
            		Debug.Log("RestorePurchases FAIL. Not initialized.");
           		delError();
            		return;
       		}

       		// Only Apple players run an explicit restore; on every other platform delEnd is called
       		// straight away and nothing is restored.
       		if (Application.platform == RuntimePlatform.IPhonePlayer ||
           		Application.platform == RuntimePlatform.OSXPlayer)
       		{
           		Debug.Log("RestorePurchases started ...");

           		var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
           		// Restored transactions arrive through ProcessPurchase, where the stored delComp
           		// (here _delRestore) is called for each one; this callback only marks the end of
           		// the request.
           		apple.RestoreTransactions((result) => 
           		{
              			// The first phase of restoration. If no more responses are received on ProcessPurchase() then
               		// no purchases are available to be restored.
			delEnd();
               		Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
           		});
       		}
       		else	
       		{
		delEnd();
           		Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
       		}
   	}

    	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    	{
        	m_StoreController = controller;
        	m_StoreExtensionProvider = extensions;

		// Saves each product's localized price text, its numeric price as a float and its currency
		// code, keyed by product id, which the purchase analytics later read back with
		// Saves.getCostValue.
		foreach(Product product in m_StoreController.products.all)
		{
			Saves.setCost (product.definition.id, product.metadata.localizedPriceString, Convert.ToSingle(product.metadata.localizedPrice), product.metadata.isoCurrencyCode);
		}
    	}

    	public void OnInitializeFailed(InitializationFailureReason error)
    	{
        	// No retry is made, so IsInitialized stays false and later buy and restore calls go to
        	// their error delegates.
        	Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
   	}

    	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
   	{
	
		// A purchase without a receipt is neither recorded nor passed to a delegate, yet it is
		// still returned as complete below.
		if(args.purchasedProduct.hasReceipt)
		{
			var receiptData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(args.purchasedProduct.receipt);
			// The Payload holds JSON text whose json part is itself a quoted, escaped string.
			// Trace for "json":"{\"purchaseToken\":\"t\"}": the first replace turns it into
			// "json":"{"purchaseToken":"t"}", and dropping the quotes around the braces gives
			// "json":{"purchaseToken":"t"}. One Deserialize then yields json as a dictionary.
			var payloadStr = receiptData["Payload"].ToString().Replace("\\\"", "\"");
			payloadStr = payloadStr.Replace("\\\\\\", string.Empty);
			payloadStr = payloadStr.Replace("\"{", "{");
			payloadStr = payloadStr.Replace("}\"", "}");
			payloadStr = payloadStr.Replace("\\\\\"", "\"");

			
			var payload = (Dictionary<string, object>)MiniJSON.Json.Deserialize(payloadStr);
			var jsonInfo = (Dictionary<string, object>)payload["json"];
			var signature = payload["signature"].ToString();
			// Both json and signature must be present, along with purchaseToken; a missing key
			// throws KeyNotFoundException from the dictionary indexer.
			var purchaseToken= jsonInfo["purchaseToken"].ToString();

			string storageId = args.purchasedProduct.definition.storeSpecificId;
			// Keeps only the part after the last dot: for "a.b.item", LastIndexOf gives 3, plus
			// one is 4, and Substring(4, 4) is "item". Ids without a dot stay as they are.
			if(storageId.Contains("."))
			{
				int predLast = storageId.LastIndexOf(".", StringComparison.Ordinal)+1;
				storageId = storageId.Substring(predLast, storageId.Length - predLast);
			}
			// The record runs from now to a hundred years ahead, with the final flag set to true;
			// a return of 0 counts as success for the delegate and the analytics below.
			int res = Saves.addShopItem(args.purchasedProduct.definition.storeSpecificId, args.purchasedProduct.transactionID, purchaseToken, DateTime.UtcNow, DateTime.UtcNow.AddYears(100), true);
		
			if(delComp != null)
				delComp (res == 0);

			if(res == 0)
			{
				// Rebuilds the full configured id from the bundle identifier and the trimmed id to
				// find the shop item whose inapp_id keys the price lookups.
				ShopItem si = ShopConfig.instance.getShopItemForInappId(Application.identifier + "." + storageId);
				Analitycs.sendEventToOurServer("ShopWin::realBuyItem success inappId = " + storageId + ", transactionId = " + args.purchasedProduct.transactionID, true);
				Analitycs.sendEvent("purchase", new Dictionary<string, object> {
						{"inappId",si.inapp_id},
						{"inappDateTime",Utils.localTime().ToString()},
						{"inappNumber",Saves.getBoughtCount()},
						{"value",Saves.getCostValue(si.inapp_id)}
					});
				Analitycs.sendRevenue(si.inapp_id, 1, Saves.getCostValue(si.inapp_id), args.purchasedProduct.receipt, signature);
			}
			else
			{

				Analitycs.sendEvent("purchased_error", new Dictionary<string, object> {
						{"inappId",storageId},
						{"inappDateTime",Utils.localTime().ToString()},
						{"inappNumber",Saves.getBoughtCount()}
					});

				Debug.Log("ShopItem::realBuyItem 2 result = " + res + ", inapp_id = " 
					+ storageId + " receipt = " + purchaseToken +
					" transactionId = " + args.purchasedProduct.transactionID);
				Analitycs.sendEventToOurServer("ShopItem::realBuyItem error result = " + res 
					+ ", inapp_id = " + storageId + " receipt = " + purchaseToken 
					+ " transactionId = " + args.purchasedProduct.transactionID, true);
			}
		}
		// Complete tells Unity IAP the purchase is finished in every branch, including failed
		// saves and purchases without a receipt, so the store does not deliver it again.
		return PurchaseProcessingResult.Complete;
    	}



    	/// <summary>
    	/// Walks every in_app entry of an iOS validation receipt and saves each transaction not yet
    	/// stored. It then checks the latest pending renewal entry to mark bi cancelled once. The
    	/// returned info holds the last entry's transaction id and the result of the last save.
    	/// </summary>
    	private PurchaseInfo addResultOfValidationIOS(Dictionary<string, object> data, string responceStr, string recipt, BoughtItem bi = null)
   	{
        	PurchaseInfo pi = new PurchaseInfo(-1, String.Empty, 0);
        
        	Debug.Log("Store::addResultOfValidationIOS responce data = " + MiniJSON.Json.Serialize(data));
        	if (data != null && data.ContainsKey("receipt"))
        	{
            	var receipt = (Dictionary<string, object>)data["receipt"];

            // Get the array of all purchases 
   		var all_purchases = (List<object>)receipt["in_app"];
	   		foreach (var purchase in all_purchases)
			{

			var tmp_purchase = (Dictionary<string, object>)purchase;
			
                Debug.Log("Store::addResultOfValidationIOS objData = " + MiniJSON.Json.Serialize(tmp_purchase));

                
		            //Converting the purchase time from unix timestamp to date time object
                var purchase_time = (Convert.ToDouble(tmp_purchase["purchase_date_ms"]) / 1000).ConvertFromUnixTimestamp();
                // Without expires_date_ms the expiry defaults to the current time.
                var expire_time = DateTime.UtcNow;
                if (tmp_purchase.ContainsKey("expires_date_ms"))
                {
                    //Converting the purchase expiration time from unix timestamp to date time object
                    expire_time = (Convert.ToDouble(tmp_purchase["expires_date_ms"]) / 1000).ConvertFromUnixTimestamp();
                }
                Debug.Log("Store::addResultOfValidationIOS boughtTime = " + purchase_time.ToString() + ", expararionTime = " + expire_time.ToString());
      
                string inapp_id = tmp_purchase["product_id"].ToString();
                // Strips the bundle identifier and dot by length: with identifier "a.b" and
                // product "a.b.item", predLast is 4 and the id becomes "item".
                if (inapp_id.Contains(Application.identifier + "."))
                {
                    int predLast = (Application.identifier + ".").Length;
                    inapp_id = inapp_id.Substring(predLast, inapp_id.Length - predLast);
                }

                string transaction_id = tmp_purchase["transaction_id"].ToString();
                pi.transactionId = transaction_id;
                // Known transactions are skipped, so sending the same receipt again adds nothing
                // and leaves result at its earlier value.
                if (!Saves.isTransactionExist(transaction_id))
                    pi.result = Saves.addShopItem(inapp_id, transaction_id, recipt, purchase_time, expire_time, Convert.ToBoolean(tmp_purchase["is_trial_period"]));
            }
            //Checks the cancellation status (You will get the detailed cancellation reason)

            if (data.ContainsKey("pending_renewal_info"))
            {
                var all_info = (List<object>)data["pending_renewal_info"];
                if (all_info.Count > 0)
                {
                    // Only the last pending renewal entry is checked. An auto_renew_status of 0 is
                    // treated as cancellation, and bi.cansled limits this to once per item.
                    var pending_renewal_info = (Dictionary<string, object>)all_info[all_info.Count - 1];
                    int auto_renew_status = Convert.ToInt32(pending_renewal_info["auto_renew_status"]);
                    if (bi != null && auto_renew_status == 0 && !bi.cansled)
                    {
                        Debug.Log("Store::checkSubscriptions cancel ");
                        bi.cansled = true;
                        Saves.updateShopItem(bi);
                                            
                        string strReason = string.Empty;
                        if (receipt.ContainsKey("cancellation_reason"))
                        {
                            // Codes other than 0 and 1, or a missing cancellation_reason, leave
                            // the reason empty.
                            switch (Convert.ToInt32(receipt["cancellation_reason"]))
                            {
                                case 0:
                                    strReason = "canceled_by_the_user";
                                    break;
                                case 1:
                                    strReason = "canceled_by_the_system";
                                    break;
                            }
			    }
			   // inappNumber here is the count of in_app entries in the receipt.
			   Analitycs.sendEvent("purchased_subscription_cansled", new Dictionary<string, object>{
				   {"inappId", bi.inapp_id},
				   {"inappType", "subs"},
				   {"inappDateTime", Utils.localTime().ToString()},
				   {"inappNumber", all_purchases.Count},
				   {"cancelReason", strReason}
			   });
                    }
                }
            }
        }
        return pi;
    }

    /// <summary>
    /// Reads a Google Play validation response, saves it when its orderId is unseen, and marks bi
    /// cancelled once when cancelReason is present. step records how far parsing got so that both
    /// error reports show where it stopped. Any exception is reported and the partly filled info is
    /// still returned.
    /// </summary>
    private PurchaseInfo addResultOfValidationAndroid(string sku,Dictionary<string, object> data, string responceStr, string recipt, BoughtItem bi = null)
    {
        PurchaseInfo pi = new PurchaseInfo(-1, string.Empty, 0);
							int step = 0;
        	try
        	{
			if (data != null)
			{




					//transaction
					string orderId = data["orderId"].ToString();
					// orderId is required; a missing key throws and is reported by the catch with
					// step still 0.
					pi.transactionId = orderId;
					step = 1;
					//dates
					DateTime purchaseTime = DateTime.UtcNow;
					// Purchase time falls back from purchaseTimeMillis to startTimeMillis, and
					// then to the current time.
					if (data.ContainsKey("purchaseTimeMillis"))
					{
						double purchaseTimeUnix = Convert.ToDouble(data["purchaseTimeMillis"]) / 1000;
						purchaseTime = purchaseTimeUnix.ConvertFromUnixTimestamp();
					}
					else if (data.ContainsKey("startTimeMillis"))
					{
						double startTimeMillis = Convert.ToDouble(data["startTimeMillis"]) / 1000;
						purchaseTime = startTimeMillis.ConvertFromUnixTimestamp();
					}

					step = 2;
					// Without expiryTimeMillis the end time is the current time.
					DateTime endTime = DateTime.UtcNow;

					if (data.ContainsKey("expiryTimeMillis"))
					{
						double endTimeUnix = Convert.ToDouble(data["expiryTimeMillis"]) / 1000;
						endTime = endTimeUnix.ConvertFromUnixTimestamp();
					}
											step = 3;
					

					pi.transactionNumber = -1;
					// Renewal orders end in a ".." counter: "X..3" gives transactionNumber 3, and
					// orders without one keep -1.
					if(orderId.Contains(".."))
					{
						string countStr = orderId.Substring(orderId.LastIndexOf("..", StringComparison.Ordinal) + 2);
						pi.transactionNumber = Convert.ToInt32(countStr);
					}
						step = 4;

				bool isTrial = false;
				// A non-empty developerPayload is parsed as JSON, and its is_free_trial value
				// becomes the trial flag of the saved record.
				if(data.ContainsKey ("developerPayload") && data["developerPayload"].ToString().Length != 0)
				{
					Dictionary<string, object> payload = (Dictionary<string, object>)MiniJSON.Json.Deserialize (data ["developerPayload"].ToString ());
					if (payload.ContainsKey ("is_free_trial")) {
						isTrial = Convert.ToBoolean (payload ["is_free_trial"]);
					}
				}
				step = 5;
				// An order that is already stored is not saved again, and result keeps its initial
				// value.
				if(!Saves.isTransactionExist(orderId))
				
                    pi.result = Saves.addShopItem(sku, orderId, recipt, purchaseTime, endTime, isTrial);
                    step = 6;
                    if (bi != null)
                    {
                        // The mere presence of cancelReason marks bi cancelled. Codes 0 to 3 map
                        // to reason names, and any other code sends an empty reason.
                        if(data.ContainsKey("cancelReason"))
                        {
                            if(!bi.cansled)
                            {
                                bi.cansled = true;
                                Saves.updateShopItem(bi);
                                
                                int cancelReason = Convert.ToInt32(data["cancelReason"]);
                                string strReason = string.Empty;
                                switch (cancelReason)
                                {
                                    case 0:
                                        strReason = "canceled_by_the_user";
                                        break;
                                    case 1:
                                        strReason = "canceled_by_the_system";
                                        break;
                                    case 2:
                                        strReason = "subscription_was_replaced";
                                        break;
				    case 3:
					strReason = "canceled_by_the_developer";
					break;
                                }
                                Analitycs.sendEvent("purchased_subscription_cansled", new Dictionary<string, object>{
                                        {"inappId", bi.inapp_id},
                                        {"inappType", "subs"},
                                        {"inappDateTime", Utils.localTime().ToString()},
                                        {"inappNumber", pi.transactionNumber},
                                        {"cancelReason", strReason}
                                        });
                                
                            }
                        }
                    }
			}
			else
			{
				// Reached when the server returned no store data; the report carries the raw reply
				// and, when bi is given, its stored receipt.
				Analitycs.sendEventToOurServer("addResultOfValidationAndroid::purchase_validation_error : responceStr = " + responceStr + (bi != null ? ", receipt = " + bi.receipt : string.Empty) + ", data = " + MiniJSON.Json.Serialize(data) + ", step = " + step, true);
			}
        	}
        	catch(Exception ex)
        	{
			Analitycs.sendEventToOurServer("addResultOfValidationAndroid::purchase_validation_crash : responceStr = " + responceStr + (bi != null ? ", receipt = " + bi.receipt : string.Empty) + ", data = " + MiniJSON.Json.Serialize(data) + ", step = " + step + ", ex = " + ex.Message, true);
        	}
        	return pi;
    	}
    
    	/// <summary>
    	/// Sends the item's stored receipt for validation under the full product id. The reply
    	/// always goes to the Android handler, with the short inapp_id as sku and null as the
    	/// receipt to save.
    	/// </summary>
    	private void ValidateSubscription(BoughtItem bi)
    	{
        	Debug.Log("ValidateSubscription bi.transactionId = " + bi.transactionId);
		instance.RequestValidateReceipt(Application.identifier + "." + bi.inapp_id, bi.receipt, "subscribtion", delegate(Dictionary<string, object> data, string responceStr)
			{
				Debug.Log("ValidateSubscription responceStr = " + responceStr);
				PurchaseInfo pi = addResultOfValidationAndroid(bi.inapp_id, data, responceStr, null, bi);
				// si is looked up by the short bi.inapp_id, and its inapp_id keys the price used
				// in both events.
				ShopItem si = ShopConfig.instance.getShopItemForInappId(bi.inapp_id);
				// successfull is true whenever the server returned store data, even when nothing
				// new was saved.
				Analitycs.sendEvent("purchased_validation_result", new Dictionary<string, object> {
					{"inappId",si.inapp_id},
					{"renewNumber",pi.transactionNumber},
					{"inappDateTime",Utils.localTime().ToString()},
					{"inappNumber", Saves.getBoughtCount()},
					{"value",Saves.getCostValue(si.inapp_id)},
					{"successfull", data != null},
					{"responceStr", responceStr}
				});
				// A result of 0 means a new renewal was saved and is counted as revenue; replies
				// for orders already stored send no renew event.
				if (pi.result == 0)
				{
					Analitycs.sendEvent("purchased_subscription_renew", new Dictionary<string, object>{
							{"inappId",si.inapp_id},
							{"renewNumber",pi.transactionNumber},
							{"inappDateTime",Utils.localTime().ToString()},
							{"inappNumber", Saves.getBoughtCount()},
							{"value",Saves.getCostValue(si.inapp_id)}
						});
               				 Analitycs.sendRevenue(si.inapp_id, 1, Saves.getCostValue(si.inapp_id));

               				 Analitycs.sendEventToOurServer("checkSubscriptions::addRenewSubscriptions success inappId = " + bi.inapp_id + ", transactionId = " + pi.transactionId, true);
				}
			});
    	}

	/// <summary>
	/// For each inapp_id, picks the saved item with a non-empty receipt and the latest endTime,
	/// then validates only those. For example, two items for one id ending on day 10 and day 20
	/// keep the day 20 one; equal end times keep the first item seen.
	/// </summary>
	public void checkSubscriptions()
	{
		Dictionary<string, BoughtItem> allreadyRenewed = new Dictionary<string, BoughtItem>();

		List<BoughtItem> allItems = Saves.getBoughtItems();
		foreach (BoughtItem bi in allItems)
		{
            Debug.Log("checkSubscriptions bi.transactionId = " + bi.transactionId + " bi.receipt = " + bi.receipt);
            if (bi.receipt != null && bi.receipt.Length > 0)
                {
                    if (allreadyRenewed.ContainsKey(bi.inapp_id))
                    {
                        if ((bi.endTime - allreadyRenewed[bi.inapp_id].endTime).TotalSeconds > 0)
                            allreadyRenewed[bi.inapp_id] = bi;
                    }
                    else
                    {
                        Debug.Log("checkSubscriptions allreadyRenewed.Add bi.transactionId = " + bi.transactionId);
                        allreadyRenewed.Add(bi.inapp_id, bi);
                    }
                }
		}

        Debug.Log("checkSubscriptions allreadyRenewed.Count = " + allreadyRenewed.Count);
        foreach (KeyValuePair<string, BoughtItem> pair in allreadyRenewed)
            ValidateSubscription(pair.Value);
	}

	/// <summary>
	/// Posts the receipt, always labelled as google_play, to the validation script and calls del
	/// once. A null or empty reply, unparsable JSON, a false or missing success, or store data
	/// without orderId all give null; the raw text is passed along in every case.
	/// </summary>
	public void RequestValidateReceipt(string productId, string receiptStr, string type, ValidationResponseDel del)
	{
	        Debug.Log("Store::RequestValidateReceipt productId = " + productId + ", receiptStr = " + receiptStr);

		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{"platform", "google_play"},
			{"receipt", receiptStr},
			{"bundle", Application.identifier},
			{"product_id", productId},
			{"purchase_type", type}
		};

		string scriptStr = "inapp_validation";
		if(SANDBOX_PURCHASES)
			scriptStr = "inapp_validation_sandbox";

		WebLoader.SendDataToServer(scriptStr, "eng_validation_service.php", data, delegate(string responce)
		{
			// An empty reply skips parsing and analytics and goes straight to del with null.
			if (responce == null || responce.Length == 0)
			{
				del(null, responce);
				return;
			}

			Debug.Log("Store::RequestValidateReceipt responce = " + responce);
			Dictionary<string, object> responseData = null;
			try
			{
				// A parse error is caught and reported, so responseData stays null and falls into
				// the not-success branch below.
				responseData = MiniJSON.Json.Deserialize(responce) as Dictionary<string, object>;
			}
			catch
			{
				Analitycs.sendEventToOurServer("Store::RequestValidateReceipt responce parse Exception responce = " + responce, true);	
			}

			if (responseData != null && responseData.ContainsKey("success") && Convert.ToBoolean (responseData ["success"])) {

				Dictionary<string, object> storeResponse = (Dictionary<string, object>)responseData ["responce"];
				// A successful reply must carry a responce object with an orderId, since
				// addResultOfValidationAndroid reads that key first.
				if (storeResponse == null || !storeResponse.ContainsKey ("orderId")) {
					Analitycs.sendEvent ("Purchase_verification_failed", new Dictionary<string, object> { 
						{ "reason", "wrong_responce" }, 
						{ "responce", responce } 
						});
					Analitycs.sendEventToOurServer ("RequestValidateReceipt::error wrong storeResponce " + responce, true);
					del (null, responce);
						
				} else {
					del (storeResponse, responce);
				}
			} else {
				Debug.Log ("Store::RequestValidateReceipt error not success " + responce);
				Analitycs.sendEventToOurServer ("RequestValidateReceipt::error not success " + responce, true);
					Analitycs.sendEvent ("Purchase_verification_failed", new Dictionary<string, object> { 
						{ "reason", "not_success" }, 
						{ "responce", responce } 
						});
					del (null, responce);
				}
			});
	}
	


    /// <summary>
    /// Calls whichever error delegate was stored last, whether it came from BuyProductID or
    /// RestorePurchases.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
	    if(delError != null)
		    delError();
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
	
}
