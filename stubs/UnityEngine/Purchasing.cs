// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with no payment: it initialises with the products asked for and declines every purchase a frame later, unless a test switches it to answer paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing {
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public class StandardPurchasingModule : IPurchasingModule {
		public static bool answerPaidForTests;
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }

	public class IDs : IEnumerable<KeyValuePair<string, string>> {
		readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();
		public void Add(string id, params string[] stores) { foreach (string s in stores) m_Ids[s] = id; }
		internal string For(string store, string fallback) => m_Ids.TryGetValue(store, out string id) ? id : fallback;
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => m_Ids.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ConfigurationBuilder {
		internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
			// Takes the Google Play id if one is given, otherwise the product id, whatever store
			// is running; Unity picks the id for the current store.
			m_Products.Add(new ProductDefinition(id, storeIDs != null ? storeIDs.For(GooglePlay.Name, id) : id, type));
			return this;
		}
	}

	public class ProductDefinition {
		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }
		public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
	}

	public class ProductMetadata {
		public string localizedPriceString { get; }
		public decimal localizedPrice { get; }
		public string isoCurrencyCode { get; }
		public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice) {
			localizedPriceString = priceString; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
		}
	}

	public class Product {
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true here; in Unity it reflects what the store reports.
		/// </summary>
		public bool availableToPurchase => true;
		public bool hasReceipt => receipt != null;
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
	}

	public class ProductCollection {
		readonly Product[] m_Products;
		internal ProductCollection(Product[] products) { m_Products = products; }
		public Product[] all => m_Products;
		public Product WithID(string id) => Array.Find(m_Products, p => p.definition.id == id);
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct { get; }
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
	}

	public static class UnityPurchasing {
		const decimal DefaultPrice = 149m;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			// Every product gets the same fixed price and currency, whereas a real store returns
			// metadata for each product.
			string priceString = DefaultPrice.ToString("0.00", CultureInfo.GetCultureInfo("ru-RU")) + " ₽";
			Product[] products = builder.m_Products.ConvertAll(d => new Product(d, new ProductMetadata(priceString, "RUB", DefaultPrice))).ToArray();
			Debug.Log("UnityPurchasing::Initialize " + products.Length + " products");
			Store store = new Store(listener, new ProductCollection(products));
			Host.NextFrame(() => listener.OnInitialized(store, store));
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions {
			readonly IStoreListener m_Listener;
			int m_Transactions;
			public ProductCollection products { get; }
			public Store(IStoreListener listener, ProductCollection products) { m_Listener = listener; this.products = products; }

			public void InitiatePurchase(Product product) {
				Debug.Log("UnityPurchasing::InitiatePurchase " + product?.definition.id);
				Host.NextFrame(() => {
					if (product == null || !StandardPurchasingModule.answerPaidForTests) {
						m_Listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
						return;
					}
					m_Transactions++;
					// The receipt is built here in Google Play's format with a made-up order id
					// and a random signature, not issued by a store.
					product.transactionID = "GPA.0000-" + m_Transactions;
					string json = "{\"orderId\":\"" + product.transactionID + "\",\"packageName\":\"" + Application.identifier + "\",\"productId\":\"" + product.definition.storeSpecificId
						+ "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"" + Guid.NewGuid().ToString("N") + "\"}";
					string payload = "{\"json\":" + Quote(json) + ",\"signature\":\"" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + "\"}";
					product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":" + Quote(payload) + "}";
					// The returned result is ignored, so Pending is handled like Complete; Unity
					// keeps pending purchases and delivers them again.
					m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}
			public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;
			public void RestoreTransactions(Action<bool> callback) { Host.NextFrame(() => callback(false)); }
			static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}
	}
}
