/*
 * Value type bundling a purchase result code with its transaction id and transaction number.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public struct PurchaseInfo {

	public int result;
	public string transactionId;
	public int transactionNumber;

	public PurchaseInfo(int _result, string _transactionId, int _transactionNumber) {
		result = _result;
		transactionId = _transactionId;
		transactionNumber = _transactionNumber;
	}
}
