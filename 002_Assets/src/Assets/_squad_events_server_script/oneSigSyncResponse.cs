/*
 * Reads subscription, account and region fields from the server reply by key; isSub is converted
 * from text, and null text gives false.
 */
using UnityEngine;
using System;

public class oneSigSyncResponse : ResponseBase
{
	public string subscribe;
	public bool isSub;
	public string accountId;
	public string appRegionId;
	public string userRegionId;

	protected override void CustomParse()
	{
		subscribe = ParseStringResult("subscribe");
		isSub = Convert.ToBoolean(ParseStringResult("isSub"));
		accountId = ParseStringResult("accountId");
		appRegionId = ParseStringResult("appregionid");
		userRegionId = ParseStringResult("userregionid");
	}
}
