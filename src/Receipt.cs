/*
 * Serializable struct with three strings: store, transaction ID and payload.
 */
using System;

[Serializable]
public struct Receipt {
	public string Store;
	public string TransactionID;
	public string Payload;
}
