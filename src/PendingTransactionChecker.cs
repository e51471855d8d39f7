/*
 * Links the purchase manager's callbacks to server verification of in-app purchases. The
 * constructor registers OnPurchase and a message handler, and disposal removes them. Each purchase
 * goes through ProcessRequest, which either shows a failure message or finds the shop offer using
 * a slot saved in PlayerPrefs and sends the receipt to the server, confirming the purchase with
 * the store only on a successful reply. CheckPendingTransactions runs once until ResetCheckFlag
 * clears the static flag: it initializes the store with the offers' product ids and, when the
 * player needs a sync, replays the server's returned rewards through ProcessRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Data;
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Network;
using SH.GUI.Dialog;
using UnityEngine;

public sealed partial class PendingTransactionChecker : DisposableObject
{
	/// <summary>
	/// Static, so one check covers every instance until ResetCheckFlag.
	/// </summary>
	private static bool checkedPending;

	/// <summary>
	/// Created lazily on the first purchase and reused for every later one.
	/// </summary>
	private static Action closeDialogAction;

	private static ServerRequest<CodeRedeemRequest, LoginResponse>.ResponseCallback syncCallback;

	public PendingTransactionChecker()
	{
		PurchaseManager.GetInstance().AddPurchaseHandler(new PurchaseManager.PurchaseInfoHandler(OnPurchase));
		PurchaseManager.GetInstance().SetMessageHandler(new PurchaseManager.PurchaseMessageHandler(OnPurchaseMessage));
	}

	protected override void _DisposeInternal()
	{
		// Delegates compare equal by target and method, so a new delegate over the same method
		// removes the one registered in the constructor.
		PurchaseManager.GetInstance().RemovePurchaseHandler(new PurchaseManager.PurchaseInfoHandler(OnPurchase));
		// Clears the message handler only while it is still this instance's, leaving any handler
		// set since then in place.
		if (PurchaseManager.GetInstance().GetMessageHandler() == new PurchaseManager.PurchaseMessageHandler(OnPurchaseMessage))
		{
			PurchaseManager.GetInstance().SetMessageHandler(null);
		}
	}

	private void OnPurchase(PurchaseManager.PurchaseInfo purchase)
	{
		TouchGestureListener.ResetIdleDetection();
		ManagedSocket.SetIdleDetectionEnabled(false);
		PurchaseManager.PurchaseInfo info = purchase;
		if (closeDialogAction == null)
		{
			closeDialogAction = new Action(CloseItemPackageDialog);
		}
		// Each purchase arriving here closes the item package dialog once processing ends,
		// whatever the outcome.
		ProcessRequest(info, closeDialogAction);
	}

	private void OnPurchaseMessage(string message, object response)
	{
		try
		{
			string token = null;
			if (response != null)
			{
				// A string response is sent as is, any other object is serialized to JSON, and a
				// null response leaves the token null.
				token = ((response is string) ? (response as string) : JsonHelper.SerializeGeneric<object>(response));
			}
			new GuildMemberRequest().WithRequest(new CodeRedeemRequest
			{
				Code = message,
				Token = token
			});
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public static void ResetCheckFlag()
	{
		checkedPending = false;
	}

	public static void CheckPendingTransactions()
	{
		// If no player exists yet, the flag stays false and a later call tries again; the flag is
		// set only after every step below has run.
		if (!checkedPending && Player.Current != null && !Player.Current.DisablePendingIAPTransactionCheck)
		{
			List<string> list = new List<string>();
			foreach (ShopOffer offer in ShopOffers.Current.offers)
			{
				// Skips empty ids, duplicates and one excluded id, so the store is initialized
				// with each remaining product id once.
				if (!string.IsNullOrEmpty(offer.ProductId) && !list.Contains(offer.ProductId) && offer.ProductId != StringTable.igx(-474625797))
				{
					list.Add(offer.ProductId);
				}
			}
			PurchaseManager.GetInstance().Initialize(list.ToArray());
			if (Player.Current.ShouldUpdatePayPal)
			{
				ServerRequest<CodeRedeemRequest, LoginResponse> request = new Record307Table().WithRequest(new CodeRedeemRequest());
				if (syncCallback == null)
				{
					syncCallback = new ServerRequest<CodeRedeemRequest, LoginResponse>.ResponseCallback(OnSyncResponse);
				}
				request.SetDeferredHandler(syncCallback);
			}
			checkedPending = true;
		}
	}

	public static void ProcessRequest(PurchaseManager.PurchaseInfo purchase, Action onComplete)
	{
		RequestContext context = new RequestContext();
		context.request = purchase;
		context.onComplete = onComplete;
		PurchaseManager.GetInstance().SendMessage(StringTable.igx(-474625844), context.request);
		// A failure flag replaces any message already present with the localized failure text.
		if (context.request.IsFailure)
		{
			context.request.FailureMessage = Localization.Get(StringTable.igx(-474625833));
		}
		if (string.IsNullOrEmpty(context.request.FailureMessage))
		{
			if (ShopOffers.Current != null)
			{
				PendingTransactionState state = new PendingTransactionState();
				state.requestContext = context;
				// -1 when no slot has been saved.
				state.savedSlot = PlayerPrefs.GetInt(StringTable.igx(-474621969), -1);
				state.pendingTransaction = ShopOffers.Current.FindOffer(context.request.ProductId, state.savedSlot);
				PurchaseManager.GetInstance().SendMessage(StringTable.igx(-474625868), state.pendingTransaction);
				PurchaseManager.GetInstance().SendMessage(StringTable.igx(-474625895), TransactionRecord.erh(context.request.ProductId, state.savedSlot));
				// Without a matching offer nothing is sent to the server and the purchase is not
				// confirmed; only onComplete runs.
				if (state.pendingTransaction != null)
				{
					// The store id, receipt and saved slot go to the server, and state.erb handles
					// the reply.
					new TroopMoveRequest().WithRequest(new CodeRedeemRequest
					{
						Index = context.request.StoreId,
						Code = context.request.Receipt,
						Kind = state.savedSlot
					}).SetDeferredHandler(new ServerRequest<CodeRedeemRequest, LoginResponse>.ResponseCallback(state.erb));
				}
				else if (context.onComplete != null)
				{
					context.onComplete();
				}
			}
			else if (context.onComplete != null)
			{
				context.onComplete();
			}
		}
		else
		{
			// Failures show the message and still run onComplete.
			MessageDialog2.ShowMessage(context.request.FailureMessage);
			if (context.onComplete != null)
			{
				context.onComplete();
			}
		}
	}

	private static void CloseItemPackageDialog()
	{
		UIDialog.CloseDialogOfType(typeof(ItemPackageDialog));
	}

	private static void OnSyncResponse(LoginResponse response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response) && response.Rewards != null)
		{
			for (int i = 0; i < response.Rewards.Length; i++)
			{
				PurchaseManager.PurchaseInfo info = response.Rewards[i].ToMessage();
				// The slot is written before ProcessRequest because ProcessRequest reads it from
				// PlayerPrefs to find the offer; rewards replayed here pass no completion action.
				PlayerPrefs.SetInt(StringTable.igx(-474621969), response.Rewards[i].FirstNumber);
				ProcessRequest(info, null);
			}
		}
	}

	private sealed partial class PendingTransactionState
	{
		internal ShopOffer pendingTransaction;

		internal int savedSlot;

		internal RequestContext requestContext;

		/// <summary>
		/// Only a purchase the server has verified is finished at the store.
		/// </summary>
		internal void erb(LoginResponse response, ManagedSocket socket)
		{
			if (BaseResponse.SUCCESS(response))
			{
				PurchaseManager.GetInstance().ConfirmPurchase(requestContext.request);
			}
			// onComplete runs after both successful and failed replies.
			if (requestContext.onComplete != null)
			{
				requestContext.onComplete();
			}
		}
	}

	private sealed class RequestContext
	{
		internal PurchaseManager.PurchaseInfo request;

		internal Action onComplete;
	}

	private sealed partial class TransactionRecord
	{
		[StringKey("A")]
		public string TransactionId;

		[StringKey("B")]
		public int Slot;

		[StringKey("C")]
		public string[] ProductIds;

		public static TransactionRecord erh(string productId, int slot)
		{
			// TransactionId is left unset.
			return new TransactionRecord { Slot = slot, ProductIds = new string[] { productId } };
		}
	}
}
