/*
 * Wraps the billing plugin for one full-game unlock: Start requests the store product list, and
 * BuyItem and RestoreCompletedTransactions start store operations whose results arrive on plugin
 * events. Each handler drives a PlayMaker feedback panel by event name and picks its message
 * through a localization term. A successful full-game purchase or restore writes the "FullGame"
 * preference and, through UnlockFullGameEffects, unlocks level groups on the shared LevelManager.
 * BuyItem refuses to buy until the product request has succeeded.
 */
using UnityEngine;

using VoxelBusters.NativePlugins;

public class Purchasing : MonoBehaviour
{
	public GameObject processingFeedbackObj;
	/// <summary>
	/// The term set here chooses which message the feedback panel shows after a
	/// "ProcessingShowInfo" event.
	/// </summary>
	public I2.Loc.Localize processingInfoLoc;

	/// <summary>
	/// Must be assigned; UnlockFullGameEffects and the restore handler read and change it.
	/// </summary>
	public LevelManager levelManager;

	//	Store fetched store products
	BillingProduct[] m_products;

	//	Processing flags
	public bool m_productsRequestedSuccessfully;

	//	Unlockables
	public string fullGameProductID = "iap_tot_all_puzzles";
	/// <summary>
	/// Stays empty until a product request succeeds with a usable price.
	/// </summary>
	public string fullGameLocalisedPrice = string.Empty;


	void Start()
	{
		// Kept across scene loads so the product list, flags and event handlers survive level
		// changes.
		DontDestroyOnLoad (this);

		// OnEnable runs before Start, so the products handler is already subscribed when this
		// request is made.
		RequestBillingProducts ();
	}

	void Update()
	{
	}

	public bool IsFullGameUnlocked()
	{
		// Asks the billing plugin directly and does not read the saved "FullGame" preference.
		return NPBinding.Billing.IsProductPurchased (fullGameProductID);
	}	

	void OnEnable() 
	{
		Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishProductsRequest;
	}

	void OnDisable()
	{
		// The purchase and restore handlers are subscribed only when BuyItem or
		// RestoreCompletedTransactions runs, and all are removed here.
		Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishProductsRequest;
		Billing.DidFinishProductPurchaseEvent -= OnDidFinishTransaction;
		Billing.DidFinishRestoringPurchasesEvent -= OnDidFinishRestoringPurchases;
	}

	public void RequestBillingProducts()
	{
		NPBinding.Billing.RequestForBillingProducts (NPSettings.Billing.Products);
	}

	//	Store products Loaded
	private void OnDidFinishProductsRequest (BillingProduct[] _regProductsList, string _error)
	{
		//	Something has gone wrong
		if (_error != null) 
		{
			Debug.Log ("PURCHASING: ERROR requesting products: " + _error);
		} 
		//	Huzzah
		else 
		{
			Debug.Log ("PURCHASING: Requesting products complete!");
			// This flag gates BuyItem and TryRequestProducts.
			m_productsRequestedSuccessfully = true;

			BillingProduct fullGameProduct = NPBinding.Billing.GetStoreProduct (fullGameProductID);

			// The price is copied only if the product exists and its price is neither null nor
			// "$0.00"; otherwise the previous value, initially empty, is kept.
			if (fullGameProduct != null && fullGameProduct.LocalizedPrice != null && fullGameProduct.LocalizedPrice != "$0.00") 
			{
				fullGameLocalisedPrice = fullGameProduct.LocalizedPrice;
			}	
		}
	}

	public void RestoreCompletedTransactions()
	{
		//	Request restore
		NPBinding.Billing.RestorePurchases ();

		//	Listen
		Billing.DidFinishRestoringPurchasesEvent += OnDidFinishRestoringPurchases;

		//	Update interface
		processingFeedbackObj.SetActive (true);
		// Shows a waiting state; OnDidFinishRestoringPurchases later closes the panel or shows a
		// message.
		processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingWaitAndClose");
	}

	public void TryRequestProducts()
	{
		// Skips a repeat request once products have loaded.
		if (!m_productsRequestedSuccessfully) 
		{
			RequestBillingProducts ();
		} 
		else 
		{
			Debug.Log ("PURCHASING: Products already loaded!");
		}
	}

	public void BuyItem (string _productID)
	{
		// Returns null when products are not loaded or the id is unknown; the second branch
		// handles that.
		BillingProduct tmpProd = NPBinding.Billing.GetStoreProduct (_productID);

		//	Have we already purchased if
		if (NPBinding.Billing.IsProductPurchased (_productID)) 
		{
			// The ownership check comes first, so an owned product reports TRANSACTION_FAILED even
			// when products are not loaded.
			Debug.Log ("PURCHASING: You already purchased this.");

			//	Update interface
			processingFeedbackObj.SetActive (true);
			processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingShowInfo");
			processingInfoLoc.SetTerm ("TRANSACTION_FAILED");
		} 
		//	Missing product and/or products not loaded successfully
		else if (tmpProd == null || !m_productsRequestedSuccessfully) 
		{
			//	Update interface
			processingFeedbackObj.SetActive (true);
			processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingShowInfo");
			// Starts a fresh product request so a later attempt can succeed.
			processingInfoLoc.SetTerm ("TRANSACTION_FAILED_CONNECTION");

			//	Try to request again
			TryRequestProducts();
		}
		//	OK to purchase
		else 
		{
			//	Buy
			NPBinding.Billing.BuyProduct (tmpProd);

			//	Listen for puchase complete
			Billing.DidFinishProductPurchaseEvent += OnDidFinishTransaction;

			// The result of this purchase arrives in OnDidFinishTransaction, subscribed just
			// above.
			Debug.Log ("PURCHASING: Try to buy from store.");

			//	Update interface
			processingFeedbackObj.SetActive (true);
			processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingWaitAndClose");
		}
	}

	private void OnDidFinishTransaction(BillingTransaction _transaction) 
	{
		// A null transaction falls to the else branch and is shown as a connection failure.
		if (_transaction != null) 
		{
			if (_transaction.VerificationState == eBillingTransactionVerificationState.SUCCESS) 
			{
				//	Unlocked
				if (_transaction.TransactionState == eBillingTransactionState.PURCHASED) 
				{
					Debug.Log ("PURCHASING: Purchased " + _transaction.ProductIdentifier);

					processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingClose");

					//	Unlock products
					if(_transaction.ProductIdentifier == fullGameProductID)
					{
						// This path both saves the flag and applies the in-game unlock effects.
						UnlockFullGame ();
						UnlockFullGameEffects ();
					}
				} 
				//	Failed
				else if (_transaction.TransactionState == eBillingTransactionState.FAILED) 
				{
					Debug.Log ("PURCHASING: FAILED to purchase " + _transaction.ProductIdentifier);

					// A failed purchase only closes the panel and sets no message.
					processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingClose");
				}
			} 
			else if (_transaction.VerificationState == eBillingTransactionVerificationState.FAILED) 
			{
				Debug.Log ("PURCHASING: VERIFY FAILED for " + _transaction.ProductIdentifier);

				//	Update interface
				processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingShowInfo");
				// Nothing is unlocked when verification fails.
				processingInfoLoc.SetTerm ("TRANSACTION_FAILED_VERIFY");
			} 
			else if (_transaction.VerificationState == eBillingTransactionVerificationState.NOT_CHECKED) 
			{
				_transaction.OnCustomVerificationFinished (eBillingTransactionVerificationState.SUCCESS);

				Debug.Log ("PURCHASING: NOT CHECKED... changing to SUCCESS for " + _transaction.ProductIdentifier);

				processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingClose");

				//	Unlock products
				if(_transaction.ProductIdentifier == fullGameProductID)
				{
					UnlockFullGame ();
				}
			} 
			else 
			{
				_transaction.OnCustomVerificationFinished (eBillingTransactionVerificationState.SUCCESS);

				Debug.Log ("PURCHASING: DONE but NO VERIFY for " + _transaction.ProductIdentifier);

				processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingClose");

				//	Unlock products
				if(_transaction.ProductIdentifier == fullGameProductID)
				{
					UnlockFullGame ();
				}
			}
		}
		else
		{
			//	Update interface
			processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingShowInfo");
			processingInfoLoc.SetTerm ("TRANSACTION_FAILED_CONNECTION");
		}
	}

	public void UnlockFullGameEffects()
	{
		// Broadcasts to every PlayMaker FSM so scene logic can react to the purchase.
		PlayMakerFSM.BroadcastEvent ("PurchasedFullGame");

		if (levelManager.FullGameUpsell.activeSelf)
			levelManager.FullGameUpsell.SetActive (false);

		// Needs levelGroupsUnlocked to have at least three entries; groups 1 and 2 are set and
		// saved before group 3 is forced open.
		levelManager.levelGroupsUnlocked [1] = true;
		levelManager.levelGroupsUnlocked [2] = true;
		PlayerPrefsX.SetBoolArray ("LevelGroupsUnlocked", levelManager.levelGroupsUnlocked);

		levelManager.ForceUnlockNewLevelGroup (3);

		// Also saves the flag, so calling this method alone still persists the unlock.
		PlayerPrefsX.SetBool ("FullGame", true);
	}

	public void UnlockFullGame()
	{
		Debug.Log ("PURCHASING: FULL GAME unlocked!");

		// Only writes the preference and changes nothing on the LevelManager.
		PlayerPrefsX.SetBool ("FullGame", true);
	}

	private void OnDidFinishRestoringPurchases (BillingTransaction[] _transactions, string _error)
	{
		//	All good
		if (_error == null) 
		{
			//	No transactions to restore
			if (_transactions.Length == 0) 
			{
				// An empty list with no error means there is nothing to restore.
				Debug.Log ("PURCHASING: No purchases to restore...");

				processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingShowInfo");
				processingInfoLoc.SetTerm ("RESTORE_PURCHASES_NONE");
			} 
			//	We got a live one
			else 
			{
				// Becomes true if any full-game transaction has a verification state other than
				// FAILED; for example, one FAILED and one SUCCESS entry for the full game still
				// give true.
				bool purchasedFullGame = false;

				//	Loop through found trannies
				foreach (BillingTransaction trans in _transactions) 
				{
					Debug.Log ("Transaction state: " + trans.TransactionState);
					Debug.Log ("Verification state: " + trans.VerificationState);

					//	SUCCESS
					if (trans.VerificationState == eBillingTransactionVerificationState.SUCCESS) 
					{
						//	Restore to unlockable value
						Debug.Log ("PURCHASING: Restored Purchase " + trans.ProductIdentifier);

						//	OPTIONAL FOR FULL GAME
						if(trans.ProductIdentifier == fullGameProductID)
							purchasedFullGame = true;
					}
					//	FAILED VERIFY
					else if (trans.VerificationState == eBillingTransactionVerificationState.FAILED) 
					{
						// Transactions whose verification failed are logged and do not count
						// toward the unlock.
						Debug.Log ("PURCHASING: FAILED VERIFY restored purchase");
					}
					//	CHECK RECEIPT MANUALLY
					else if (trans.VerificationState == eBillingTransactionVerificationState.NOT_CHECKED) 
					{
						Debug.Log("Verification state before: " + trans.VerificationState);

						trans.OnCustomVerificationFinished (eBillingTransactionVerificationState.SUCCESS);

						Debug.Log ("PURCHASING: Done NOT_CHECKED to SUCCESS restored purchase");

						Debug.Log("Verification state after: " + trans.VerificationState);

						//	OPTIONAL FOR FULL GAME
						if(trans.ProductIdentifier == fullGameProductID)
							purchasedFullGame = true;
					} 
					else 
					{
						trans.OnCustomVerificationFinished (eBillingTransactionVerificationState.SUCCESS);

						Debug.Log ("PURCHASING: Done but NO VERIFY restored purchase");

						//	OPTIONAL FOR FULL GAME
						if(trans.ProductIdentifier == fullGameProductID)
							purchasedFullGame = true;
					}
				}

				//	Update interface
				//	Restored a full game purchase when previously locked
				if (!levelManager.fullGameUnlocked) 
				{
					//	Verified purchase, unlock full game!
					if (purchasedFullGame) 
					{
						// Unlocks only when the LevelManager reports the game locked and a
						// qualifying full-game transaction was found.
						UnlockFullGame ();
						UnlockFullGameEffects ();

						processingFeedbackObj.GetComponent<PlayMakerFSM> ().SendEvent ("ProcessingClose");
					}
					//	Nope, couldn't see one
					else 
					{
						processingFeedbackObj.GetComponent<PlayMakerFSM> ().SendEvent ("ProcessingShowInfo");
						processingInfoLoc.SetTerm ("RESTORE_PURCHASES_FAILED");
					}
				} 
				else 
				{
					// If the game is already unlocked, the complete message is shown whatever the
					// loop found.
					processingFeedbackObj.GetComponent<PlayMakerFSM> ().SendEvent ("ProcessingShowInfo");
					processingInfoLoc.SetTerm ("RESTORE_PURCHASES_COMPLETE");
				}
			}
		}
		//	Failed
		else 
		{
			// Any non-null error ends the restore with a failure message and no unlock.
			Debug.Log ("PURCHASING: FAILED restore purchases.");

			//	Update interface
			processingFeedbackObj.GetComponent<PlayMakerFSM>().SendEvent ("ProcessingShowInfo");
			processingInfoLoc.SetTerm ("RESTORE_PURCHASES_FAILED");
		}
	}
}
