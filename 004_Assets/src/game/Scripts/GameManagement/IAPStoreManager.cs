/*
 * Wraps Unity IAP for the game. On the Apple, Google Play or Amazon stores, Init registers every
 * product ID from five static purchase lists as a consumable, and Unity IAP later hands over the
 * controller through OnInitialized. Purchase starts one purchase at a time. ProcessPurchase maps
 * the bought product back to its static entry, sends a verification command to the server, and
 * confirms the transaction with the store only when that succeeds. A shared isPurchaseInProgress
 * flag is cleared on failure or once verification settles, raising PurchaseSuccess or PurchaseFail
 * with the product ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using RSG;
using DalleNia.Server;
using DalleNia.Shared;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Purchasing;

namespace DalleNia {
	public class IAPStoreManager : SingletonBehaviour<IAPStoreManager>, IStoreListener {
		private IStoreController storeController;
		private IExtensionProvider storeExtensionProvider;
		
		public event Action<string> PurchaseSuccess;
		public event Action<string> PurchaseFail;

		/// <summary>
		/// Purchase sets this flag, and only OnPurchaseFailed or the verification callbacks clear
		/// it. While it is set, further Purchase calls are ignored.
		/// </summary>
		private bool isPurchaseInProgress = false;

		void Start() {
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// A repeat call after success does nothing. After a failed initialization storeController
		/// is still null, so a later call tries again.
		/// </summary>
		public void Init() {
			if (storeController == null) {
				InitializePurchasing();
			}
		}

		/// <summary>
		/// Valid only after OnInitialized has stored the controller.
		/// </summary>
		public ProductCollection GetAllProducts() {
			return storeController.products;
		}

		public Product GetProduct(string productId) {
			return storeController.products.WithID(productId);
		}

		private void InitializePurchasing() {
			if (storeController != null && storeExtensionProvider != null)
				return;

			var module = StandardPurchasingModule.Instance();
			// On any other store, Initialize is never called, so storeController stays null and
			// Purchase always returns early.
			if (module.appStore == AppStore.AppleAppStore ||
				module.appStore == AppStore.GooglePlay ||
				module.appStore == AppStore.AmazonAppStore) {

				var builder = ConfigurationBuilder.Instance(module);
				
				foreach (InAppPurchaseStatic iap in StaticData.Instance.allInAppPurchases.inAppPurchases) {
					// Entries without a product ID are skipped in all five lists.
					if (string.IsNullOrEmpty(iap.gameData.productId))
						continue;
					builder.AddProduct(iap.gameData.productId, ProductType.Consumable);
				}

				foreach (FeaturedPackStatic iap in StaticData.Instance.allInAppPurchases.featuredDeals) {
					if (string.IsNullOrEmpty(iap.gameData.productId))
						continue;
					builder.AddProduct(iap.gameData.productId, ProductType.Consumable);
				}
				
				foreach (FeaturedPackStatic iap in StaticData.Instance.allInAppPurchases.featuredHeroes) {
					if (string.IsNullOrEmpty(iap.gameData.productId))
						continue;
					builder.AddProduct(iap.gameData.productId, ProductType.Consumable);
				}
				
				foreach (FeaturedPackStatic iap in StaticData.Instance.allInAppPurchases.subscriptions) {
					if (string.IsNullOrEmpty(iap.gameData.productId))
						continue;
					builder.AddProduct(iap.gameData.productId, ProductType.Consumable);
				}
				
				foreach (FeaturedPackStatic iap in StaticData.Instance.allInAppPurchases.starterPacks) {
					if (string.IsNullOrEmpty(iap.gameData.productId))
						continue;
					builder.AddProduct(iap.gameData.productId, ProductType.Consumable);
				}
				


				// This call is asynchronous; the result arrives later through OnInitialized or
				// OnInitializeFailed.
				UnityPurchasing.Initialize(this, builder);
			}
		}

		/// <summary>
		/// Returns silently, raising neither event, if a purchase is already pending, the store is
		/// not initialized, or the ID is unknown.
		/// </summary>
		public void Purchase(string productId) {
			if (isPurchaseInProgress) {
				return;
			}
			if (storeController == null ) {
				return;
			}
			Product prod = storeController.products.WithID(productId);
			if (prod == null) {
				return;
			}
			isPurchaseInProgress = true;
			storeController.InitiatePurchase(storeController.products.WithID(productId));

		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
			storeController = controller;
			storeExtensionProvider = extensions;

			UnityEngine.Debug.LogFormat("Unity IAP initialized with {0} products", storeController.products.all.Length);
		}

		public void OnInitializeFailed(InitializationFailureReason error) {
		}

		/// <summary>
		/// The lock is released before listeners are notified, so a handler can start another
		/// purchase.
		/// </summary>
		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
			isPurchaseInProgress = false;

			PurchaseFail?.Invoke(product.definition.id);

			JObject json = new JObject();
			JTokenWriter writer = new JTokenWriter(json);
			writer.WritePropertyName("item_id");
			writer.WriteValue(product.definition.id);
			writer.WritePropertyName("transaction_id");
			writer.WriteValue(product.transactionID);
			writer.WritePropertyName("currency_code");
			writer.WriteValue(product.metadata.isoCurrencyCode);
			writer.WritePropertyName("localized_price");
			writer.WriteValue(product.metadata.localizedPrice);
			writer.WritePropertyName("localized_price_string");
			writer.WriteValue(product.metadata.localizedPriceString);
			writer.WritePropertyName("purchase_failure_reason");
			writer.WriteValue(reason.ToString());
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
			string id = e.purchasedProduct.definition.id;
			string the_storeSpecificId = e.purchasedProduct.definition.storeSpecificId;
			string the_transactionId = e.purchasedProduct.transactionID;
			string the_receipt = e.purchasedProduct.receipt;
			InAppPurchaseStatic iap = StaticData.Instance.allInAppPurchases.FindByProductId(id);
			FeaturedPackStatic featured = null;
			// Regular in-app purchases are checked first. Otherwise, featured packs tied to active
			// sale schedules are searched before a plain product-ID match, so when several packs
			// share a product ID, the one on sale wins.
			if (iap == null) {
				// Check if this is a sale purchase first
				List<SaleScheduleInstance> saleSchedules = Schedules.Instance.getActiveSaleSchedules();
				for (int i = 0; i < saleSchedules.Count; i++) {
					FeaturedPackStatic featuredStatic = StaticData.Instance.allInAppPurchases.GetFeaturedPack(saleSchedules[i].store_item_id);
					if (featuredStatic != null && featuredStatic.gameData.productId == id) {
						featured = featuredStatic;
						break;
					}
				}
				if (featured == null) {
					featured = StaticData.Instance.allInAppPurchases.FindFeatureByProductId(id);
				}
			}

			VerifyPurchaseCommand cmd = new VerifyPurchaseCommand(iap != null ? iap.gameData.ID : featured.gameData.ID, id, the_storeSpecificId, the_transactionId, the_receipt);
			IPromise<VerifyPurchaseResponse> promise = null;
			var immidiateResult = AccountManager.CommandQueue.Execute<VerifyPurchaseResponse>(cmd);

			// A non-success code only shows a notification; the promise below is still awaited.
			if (immidiateResult.ValidationCode != ValidationCodes.SUCCESS) {
				DalleNia.UI.PopupManager.ShowNotificationPopup("PURCHASE_VERIFICATION_FAILED", null, "MENU_OK");
			}
			promise = immidiateResult.Promise;

			// The purchase is confirmed with the store only when verification succeeds. On failure
			// it stays pending with Unity IAP, which may deliver it to ProcessPurchase again
			// later.
			promise.Done(response => {
				storeController.ConfirmPendingPurchase(e.purchasedProduct);

				isPurchaseInProgress = false;
				PurchaseSuccess?.Invoke(e.purchasedProduct.definition.id);
			}, exception => {
				isPurchaseInProgress = false;
				PurchaseFail?.Invoke(e.purchasedProduct.definition.id);
			});

			// Pending tells Unity IAP not to finish the transaction yet, because confirmation
			// happens asynchronously in the callback above.
			return PurchaseProcessingResult.Pending;
		}
	}
}
