/*
 * Parses the account sync reply. It reads many account fields and table version strings from the
 * JSON, then applies per-account counters held under accountData. CustomParse runs after
 * ResponseBase has verified and decoded the reply, and it clears three local caches. Then, for
 * each accountData key that ConversionAttribute recognises, it stores the numeric value and saves
 * player preferences. AccountDataInt reads DynamoDB-style number attributes, where each value is
 * an object whose N entry holds the number as text.
 */
using System.Collections.Generic;

public class AccountSyncResponse : ResponseBase
{
    /// <summary>
    /// Nullable flags such as isLaunch, trusted, betaUnlocked and isMaintenance stay null when the
    /// key is absent or not a boolean, so callers can tell "not sent" from false.
    /// </summary>
    public bool? isLaunch;
    /// <summary>
    /// Plain int fields fall back to 0 when missing.
    /// </summary>
    public int unixtime;
    public List<string> passes;
    public int passDailyLimit;
    public int exp;
    public string accountDisplayName;
    public string inventoryVersion;
    public string scoresVersion;
    public string playsVersion;
    public string achievementsVersion;
    public string currentTopChart;
    public string previousTopChart;
    public string gameVarsTableVersion;
    public string productsTableVersion;
    public string musicLabelsTableVersion;
    public string artistsTableVersion;
    public string iapTableVersion;
    public string adNetworksTableVersion;
    public string conversionsTableVersion;
    public string achievementsTableVersion;
    public string appRegionMetaTableVersion;
    public string incentActivityVersion;
    public string incentActivityTableVersion;
    public string accountGuardiansVersion;
    public string guardiansTableVersion;
    // Sync Facebook
    public string registeredAccountId;
    public string registeredUsername;
    public string loggedInAccountId;
    public string loggedInUsername;
    public string loggedInFacebookId;
    public string connectedFacebookId;
    public string resolvedAccountId;
    public string fsd;
    public int fsdLimit;
    public bool? trusted;
    public bool? betaUnlocked;
    public long vipRemainTime;
    public bool? isMaintenance;
    public string maintenanceMessage;

    /// <summary>
    /// Example: accountData {"gems": {"N": "25"}} gives 25 for "gems". A missing json, a missing
    /// accountData or a missing name gives valueIfNull.
    /// </summary>
    public int AccountDataInt(string name, int valueIfNull)
    {
        if (json == null) return valueIfNull;

        Dictionary<string, object> accountData = json["accountData"] as Dictionary<string, object>;
        if (accountData == null) { return valueIfNull; }

        if (accountData.ContainsKey(name))
        {
            Dictionary<string, object> data = accountData[name] as Dictionary<string, object>;
            // A value with no N entry, or whose N text is not an int such as "abc", gives
            // valueIfNull.
            if (!data.ContainsKey("N")) return valueIfNull;

            int ret;
            if (int.TryParse(data["N"].ToString(), out ret))
            {
                return ret;
            }
        }

        return valueIfNull;
    }

    /// <summary>
    /// Called from ResponseBase.ParseTransaction once the basic flags are read; an exception here
    /// is caught there and makes the whole parse fail.
    /// </summary>
    protected override void CustomParse()
    {
        isLaunch = ParseBooleanResult("isLaunch");
        unixtime = ParseIntResult("unixtime", 0);
        passes = ParseStringSetResult("passes");
        passDailyLimit = ParseIntResult("passDailyLimit", 0);
        exp = ParseIntResult("exp", 0);
        accountDisplayName = ParseStringResult("accountDisplayName");
        inventoryVersion = ParseStringResult("inventoryVersion");
        scoresVersion = ParseStringResult("scoresVersion");
        playsVersion = ParseStringResult("playsVersion");
        achievementsVersion = ParseStringResult("achievementsVersion");
        gameVarsTableVersion = ParseStringResult("gameVarsTableVersion");
        productsTableVersion = ParseStringResult("productsTableVersion");
        musicLabelsTableVersion = ParseStringResult("musicLabelsTableVersion");
        artistsTableVersion = ParseStringResult("artistsTableVersion");
        iapTableVersion = ParseStringResult("iapTableVersion");
        adNetworksTableVersion = ParseStringResult("adNetworksTableVersion");
        conversionsTableVersion = ParseStringResult("conversionsTableVersion");
        achievementsTableVersion = ParseStringResult("achievementsTableVersion");
        appRegionMetaTableVersion = ParseStringResult("appRegionMetaTableVersion");
        incentActivityVersion = ParseStringResult("incentActivityVersion");
        incentActivityTableVersion = ParseStringResult("incentActivityTableVersion");
        guardiansTableVersion = ParseStringResult("guardiansTableVersion");
        accountGuardiansVersion = ParseStringResult("accountGuardiansVersion");

        inventoryVersion = ParseStringResult("inventoryVersion");
        currentTopChart = ParseStringResult("currentTopChart");
        previousTopChart = ParseStringResult("previousTopChart");
        // Sync Facebook
        registeredAccountId = ParseStringResult("registeredAccountId");
        registeredUsername = ParseStringResult("registeredUsername");
        loggedInAccountId = ParseStringResult("loggedInAccountId");
        loggedInUsername = ParseStringResult("loggedInUsername");
        loggedInFacebookId = ParseStringResult("loggedInFacebookId");
        connectedFacebookId = ParseStringResult("connectedFacebookId");
        resolvedAccountId = ParseStringResult("resolvedAccountId");
        fsd = ParseStringResult("fsd");
        // The JSON key is spelled fsdlimit, all in lower case.
        fsdLimit = ParseIntResult("fsdlimit", 0);
        trusted = ParseBooleanResult("trusted");
        betaUnlocked = ParseBooleanResult("betaUnlocked");
        // VIP time is read as a long from the timeRemain key.
        vipRemainTime = ParseLongResult("timeRemain", 0); 
        isMaintenance = ParseBooleanResult("isMaintenance");
        maintenanceMessage = ParseStringResult("maintenanceMessage");

        // These caches are cleared on every parsed sync, before any conversion amounts are
        // written.
        ThemeFragment.DeleteAllLocalCache();
        GuardianGacha.DeleteAllLocalCache();
        GuardianEgg.DeleteAllLocalCache();

        if (json != null && json.ContainsKey("accountData"))
        {
            Dictionary<string, object> accountData = json["accountData"] as Dictionary<string, object>;
            if (accountData != null)
            {
                // Every key of accountData is offered to ConversionAttribute; keys it does not
                // recognise are skipped.
                foreach (string key in accountData.Keys)
                {
                    ConversionAttribute conversion;
                    if (ConversionAttribute.TryParse(key, out conversion))
                    {
                        // A non-numeric or missing N value stores 0.
                        conversion.CurrentAmountUnsaved = AccountDataInt(key, 0);
                    }
                }

                // One save after the loop covers all amounts; it runs only when accountData is an
                // object.
                PlayerPrefSettings.Save();
            }
        }
    }
}
