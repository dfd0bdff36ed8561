using System;

// Google Play's receipt inside JsonReceipt.Payload: the purchase data and its signature.
[Serializable]
public class AndroidReceipt
{
    public string json;
    public string signature;
}
