using System;

// Unity IAP's unified receipt: the store's name, the transaction and the store's own receipt (Payload).
[Serializable]
public class JsonReceipt
{
    public string Store;
    public string TransactionID;
    public string Payload;
}
