/*
 * Holds a record whose fields serialize under short string keys and turns it into a
 * PurchaseManager.PurchaseInfo, with the whole serialized record used as the receipt.
 */
using System;
using LitJson;
using Mineria.Utils;
using Mineria.Data;
using UnityEngine;

public sealed class ExportableRecord {
	[StringKey( "ID" )]
	public string Id;

	[StringKey( "A" )]
	public string FirstText;

	[StringKey( "B" )]
	public string SecondText;

	[StringKey( "C" )]
	public Int32 FirstNumber;

	[StringKey( "D" )]
	public Int32 SecondNumber;

	[StringKey( "E" )]
	public string Tag;

	public  ExportableRecord() {
	}

	public PurchaseManager.PurchaseInfo ToMessage() {
		PurchaseManager.PurchaseInfo info;
		info = new PurchaseManager.PurchaseInfo();
		// The store id is fixed at 8; Tag becomes the product id and Id becomes the transaction
		// id.
		info.StoreId = 8;
		info.ProductId = this.Tag;
		info.Receipt = MineriaExtensions.ToJson( this );
		info.TransactionId = this.Id;
		return info;
	}

}
