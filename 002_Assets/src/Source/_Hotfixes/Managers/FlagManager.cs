/*
 * Loads flag images for language and region codes onto UI objects. The first LoadFlag downloads a
 * PNG through UnityIO with a local cache path. On success it swaps any UISprite on the target for
 * a UITexture that shows the image. Codes whose download failed are kept in two static lists, so
 * later requests for them return at once. The second LoadFlag skips the network and passes a
 * sprite, named from the code and taken from GlobalManager, straight to the caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class FlagManager {
	
    private const string FLAG_URL = "https://flags.example/tv-flag/";

	/// <summary>
	/// Path example: type Regions with code "US" gives "regions/us.png", which is fetched from
	/// FLAG_URL plus that path and cached as "Flag/regions/us.png". With makePixelPerfect set, a
	/// 225 by 170 size is passed to MakePixelPerfect.
	/// </summary>
	public static void LoadFlag(GameObject obj,string code, FlagType type, bool makePixelPerfect = false){
		IOInstruction ins = new IOInstruction();
		string ext = type.ToString().ToLower() + "/"+ code.ToLower() + ".png";
		ins.absoluteUri = FLAG_URL+ext;
		ins.relativeCachePath = "Flag/"+ext;
        ins.callback = delegate(IOJob job)
        {
            if (job.IsDoneSuccess && obj != null)
            {
                if (obj.GetComponent<UISprite>() != null)
                {
                    GameObject.DestroyImmediate(obj.GetComponent<UISprite>());
                }

                if (obj.GetComponent<UITexture>() == null)
                {
                    obj.AddComponent<UITexture>();
                }

                UITexture sprite = obj.GetComponent<UITexture>();
                sprite.mainTexture = (job.Asset as WWW).textureNonReadable;

                if (makePixelPerfect)
                {
                    float w = 225f;
                    float h = 170f;
                    ThapsterTextureHelper.MakePixelPerfect(sprite.gameObject, ref w, ref h);
                }
            }
            else if (!job.IsDoneSuccess)
            {
                if (type == FlagType.Languages)
                	faliedFlagLanguageList.Add (code);
                else
                	faliedFlagRegionList.Add (code);
            }
        };

		if ((type == FlagType.Languages && faliedFlagLanguageList.Contains (code)) || (type == FlagType.Regions && faliedFlagRegionList.Contains (code))) {
			return;
		}

		UnityIO.Load(ins);
	}

	public static void LoadFlag(string code, FlagType type, int index, Action<string, int, Sprite> callBack){
		string ext;
        if (type == FlagType.Regions)
            ext = "texture_region_" + code.ToLower();
        else
            ext = "texture_language_" + code.ToLower();
        Debug.Log(ext);
        callBack.Invoke (code,index, GlobalManager.instance.GetSprite(ext));
	}

    private static List<string> faliedFlagRegionList = new List<string>();
    private static List<string> faliedFlagLanguageList = new List<string>();
}
