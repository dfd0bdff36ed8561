/*
 * Parses a friends score reply into FriendsScoreData entries, one per item of the friends array,
 * logging the array length and the final list size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendsScoreQueryResponse : ResponseBase
{
    public List<FriendsScoreData> friendsScore = new List<FriendsScoreData>();

    public FriendsScoreQueryResponse() : base()
    {
    }

    protected override void CustomParse()
    {
        try
        {
            if (this.json.ContainsKey("friends"))
            {
                List<object> obj = this.json["friends"] as List<object>;
                Debug.Log("FB friends " + obj.Count);

                foreach (object item in obj)
                {
                    FriendsScoreData sd = new FriendsScoreData();
                    sd.Parse(item as Dictionary<string, object>);
                    friendsScore.Add(sd);
                }

                Debug.Log("Array FB friends size " + friendsScore.Count);
            }
        }
        catch (Exception e)
        {
            Debug.Log("ERROR : " + e.Message);
        }
    }
}
