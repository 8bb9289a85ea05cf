// Stand-in for VoxelBusters' billing, a store not rebuilt here: it answers unpaid. Answers come in the next frame;
// only a test's own MarkPaid call makes the player pay for a product, which a buy or a restore then delivers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eBillingTransactionState { PURCHASED, FAILED }

	public enum eBillingTransactionVerificationState { SUCCESS, FAILED, NOT_CHECKED }

	public class BillingProduct
	{
		public string ProductIdentifier { get; set; }

		public string LocalizedPrice { get; set; }
	}

	public class BillingTransaction
	{
		public string ProductIdentifier { get; set; }

		public eBillingTransactionState TransactionState { get; set; }

		public eBillingTransactionVerificationState VerificationState { get; set; }

		public void OnCustomVerificationFinished(eBillingTransactionVerificationState state) { VerificationState = state; }
	}

	public static class NPBinding
	{
		public static Billing Billing { get; private set; } = new Billing();

		internal static void Reset()
		{
			Billing = new Billing();
			Billing.ClearEvents();
		}
	}

	public static class NPSettings
	{
		public static BillingSettings Billing { get; } = new BillingSettings();
	}

	/// <summary>The product list, read from Resources/BillingSettings.txt: an id and its price a line.</summary>
	public class BillingSettings
	{
		public BillingProduct[] Products
		{
			get
			{
				return Host.ReadResource("BillingSettings.txt").Where(l => l.Trim().Length > 0).Select(l => l.Split(' '))
					.Select(p => new BillingProduct { ProductIdentifier = p[0], LocalizedPrice = p[1] }).ToArray();
			}
		}
	}

	public class Billing
	{
		public delegate void RequestForBillingProductsCompletion(BillingProduct[] _regProductsList, string _error);

		public delegate void ProductPurchaseCompletion(BillingTransaction _transaction);

		public delegate void RestorePurchasesCompletion(BillingTransaction[] _transactions, string _error);

		public static event RequestForBillingProductsCompletion DidFinishRequestForBillingProductsEvent;

		public static event ProductPurchaseCompletion DidFinishProductPurchaseEvent;

		public static event RestorePurchasesCompletion DidFinishRestoringPurchasesEvent;

		BillingProduct[] storeProducts = new BillingProduct[0];
		readonly HashSet<string> paid = new HashSet<string>();
		readonly HashSet<string> purchased = new HashSet<string>();

		internal static void ClearEvents()
		{
			DidFinishRequestForBillingProductsEvent = null;
			DidFinishProductPurchaseEvent = null;
			DidFinishRestoringPurchasesEvent = null;
		}

		/// <summary>Test call only: the player has paid for this product.</summary>
		public void MarkPaid(string productIdentifier) { paid.Add(productIdentifier); }

		public void RequestForBillingProducts(BillingProduct[] products)
		{
			Host.Defer(() =>
			{
				storeProducts = products;
				if (DidFinishRequestForBillingProductsEvent != null)
					DidFinishRequestForBillingProductsEvent(products, null);
			});
		}

		public BillingProduct GetStoreProduct(string productIdentifier) { return storeProducts.FirstOrDefault(p => p.ProductIdentifier == productIdentifier); }

		public bool IsProductPurchased(string productIdentifier) { return purchased.Contains(productIdentifier); }

		public void BuyProduct(BillingProduct product)
		{
			var transaction = Transaction(product.ProductIdentifier);
			transaction.TransactionState = paid.Contains(product.ProductIdentifier) ? eBillingTransactionState.PURCHASED : eBillingTransactionState.FAILED;
			Host.Defer(() =>
			{
				if (transaction.TransactionState == eBillingTransactionState.PURCHASED)
					purchased.Add(transaction.ProductIdentifier);
				if (DidFinishProductPurchaseEvent != null)
					DidFinishProductPurchaseEvent(transaction);
			});
		}

		public void RestorePurchases()
		{
			var restored = paid.Select(Transaction).ToArray();
			Host.Defer(() =>
			{
				purchased.UnionWith(restored.Select(t => t.ProductIdentifier));
				if (DidFinishRestoringPurchasesEvent != null)
					DidFinishRestoringPurchasesEvent(restored, null);
			});
		}

		static BillingTransaction Transaction(string productIdentifier)
		{
			return new BillingTransaction { ProductIdentifier = productIdentifier, TransactionState = eBillingTransactionState.PURCHASED, VerificationState = eBillingTransactionVerificationState.SUCCESS };
		}
	}
}
