using System;
using System.Collections.Generic;

/// <summary>
/// Handles conversions of currencies.
/// </summary>
public static class CurrencyExchange
{
    /// <summary>
    /// These tags will be used to track exchange logs so we could know more information about player behavior.
    /// </summary>
    public static Dictionary<string, string> GenerateTags(ExchangeLocation location, GamePlayMode gamePlayMode = GamePlayMode.None, Difficulty difficulty = Difficulty.None)
    {
        return new Dictionary<string, string>()
        {
            { typeof(ExchangeLocation).Name, location.ToString() },
            { typeof(GamePlayMode).Name, gamePlayMode + " Mode" },
            { typeof(Difficulty).Name, GameModeKeys.GetDifficultyName(difficulty) },
        };
    }

    public enum ExchangeLocation
    {
        None,
        Shop,
        PreGame,
        InGame,
    }

    private static DatabaseHubTransaction currentTransaction;

    /// <summary>
    /// Returns whether or not currency exchanging is in transaction
    /// </summary>
    public static bool IsTransactioning
    {
        get { return (currentTransaction != null); }
    }

    private static void ErrorCallback(Action<CurrencyExchangeResponse> callback, string errorMessage)
    {
        if (callback != null)
        {
            var exchangeResponse = new CurrencyExchangeResponse();
            exchangeResponse.error = true;
            exchangeResponse.isclienterror = true;
            exchangeResponse.errorMessage = errorMessage;
            callback(exchangeResponse);
        }
    }

    private static void Handle(CurrencyExchangeResponse response)
    {
        if (response.timeRemain != null)
        {
            VIPManagerInstance.Instance.UpdateExpireTime((long)response.timeRemain);
        }
    }

    /// <summary>
    /// Exchanges a specific conversion.
    /// Either Exchange(Conversion...) Or Exchange(CurrencyExchangeParameters...) can be used. An invalid conversion parameter may set serverResponse.isclienterror == true. OR return NULL
    /// </summary>
    public static DatabaseHubTransaction Exchange(Conversion conversion, int repeat, Action<CurrencyExchangeResponse> callback, Dictionary<string, string> tags = null)
    {
        return Exchange(conversion.FullInputString, conversion.FullOutputString, conversion.Index, repeat, callback, tags);
    }

    /// <summary>
    /// Exchanges a specific conversion.
    /// Either Exchange(Conversion...) Or Exchange(CurrencyExchangeParameters...) can be used. An invalid conversion parameter may set serverResponse.isclienterror == true. OR return NULL
    /// </summary>
    public static DatabaseHubTransaction Exchange(string input, string output, int packageId, int repeat, Action<CurrencyExchangeResponse> callback, Dictionary<string, string> tags = null)
    {
        var exchange = new CurrencyExchangeMeta()
        {
            input = input,
            output = output,
            packageId = packageId,
            repeat = repeat
        };

        return Exchange(callback, tags, exchange);
    }

    /// <summary>
    /// Exchanges multiple currencies simultaneously. 
    /// Server returns all the balances for all the conversion currencies used in exchange.
    /// Either Exchange(Conversion...) Or Exchange(CurrencyExchangeParameters...) can be used. An invalid conversion parameter may set serverResponse.isclienterror == true. OR return NULL
    /// </summary>
    public static DatabaseHubTransaction Exchange(Action<CurrencyExchangeResponse> callback, Dictionary<string, string> tags = null, params Conversion[] conversions)
    {
        if (conversions == null || conversions.Length == 0)
        {
            ErrorCallback(callback, "empty conversions");
            return null;
        }

        var exchanges = new CurrencyExchangeMeta[conversions.Length];
        for (int i = 0; i < conversions.Length; ++i)
        {
            exchanges[i] = new CurrencyExchangeMeta(){
				input = conversions[i].FullInputString, 
				output = conversions[i].FullOutputString,
				packageId = conversions[i].Index, 
				repeat = 1
			};
        }

        return Exchange(callback, tags, exchanges);
    }

    /// <summary>
    /// Exchanges multiple currencies simultaneously. 
    /// Server returns all the balances for all the conversion currencies used in exchange.
    /// Either Exchange(Conversion...) Or Exchange(CurrencyExchangeParameters...) can be used. An invalid conversion parameter may set serverResponse.isclienterror == true. OR return NULL
    /// </summary>
    public static DatabaseHubTransaction Exchange(Action<CurrencyExchangeResponse> callback, Dictionary<string, string> tags = null, params CurrencyExchangeMeta[] exchanges)
    {
        if (exchanges == null || exchanges.Length == 0)
        {
            ErrorCallback(callback, "empty exchange params");
            return null;
        }

        var changes = new List<Dictionary<string, object>>();

        for (var i = 0; i < exchanges.Length; i++)
        {
            var exchange = new Dictionary<string, object>();

            exchange.Add("input", exchanges[i].input);
            exchange.Add("output", exchanges[i].output);

            exchange.Add("inputCurrent", CurrencyHelper.GetCurrentAmount(exchanges[i].input));
            exchange.Add("outputCurrent", CurrencyHelper.GetCurrentAmount(exchanges[i].output));

            exchange.Add("packageId", exchanges[i].packageId);
            exchange.Add("repeat", exchanges[i].repeat);

            if (exchanges[i].output != ConversionKey.None.ToString())
            {
                var lastUpdateString = exchanges[i].LastUpdateString;

                if (String.IsNullOrEmpty(lastUpdateString))
                {
                    ErrorCallback(callback, "conversion " + exchanges[i].ConversionId + " does not have LastUpdate");
                    return null;
                }

                exchange.Add("conversionLastUpdate", lastUpdateString);
            }

            exchange.Add("tags", tags);

            changes.Add(exchange);
        }

        var serializedChanges = MiniJSON.Serialize(changes);

        var requestToken = Guid.NewGuid().ToString();
        var script = ServerScripts.Core_CurrencyExchange;

        var url = ServerSettings.ResolvedServerEndPoint[1] + "/" + script;

        url += "?aid=" + AccountPortal.CurrentAccountID 
            + "&params=" + serializedChanges
            + "&token=" + requestToken;

        DatabaseHubTransaction exchangeTransaction = new DatabaseHubTransaction(url, true);
        
        var response = new CurrencyExchangeResponse();

        response.transaction = exchangeTransaction;
        response.requestToken = requestToken;
        response.script = script;

        exchangeTransaction.callback = delegate (DatabaseHubTransaction t)
        {
            exchangeTransaction = null;
            currentTransaction = null;

            if (response.ParseTransaction(t))
                Handle(response);

            if (callback != null)
            {
                callback(response);
            }

            t.Dispose();
        };

        currentTransaction = exchangeTransaction;

        DatabaseHubWorker.Enqueue(exchangeTransaction);

        return exchangeTransaction;
    }
}


public struct CurrencyExchangeMeta
{
    public string input;
    public string output;
    public int packageId;
    public int repeat;
    
    public string ConversionId
    {
        get
        {
            return input + "_" + output + "_" + packageId;
        }
    }

    public string LastUpdateString
    {
        get
        {
            var item = ConversionsTable.Instance.ddbTable.GetItem(ConversionId);
            if (item == null)
            {
                return null;
            }

            return item.GetAttribute("LastUpdate");
        }
    }
}

public class CurrencyExchangeResponse : ResponseBase
{
    public CurrencyExchangeResponse() : base()
    {
    }

    public long? timeRemain = null;

    protected override void CustomParse()
    {
        if (json != null && json.ContainsKey("balances"))
        {
            var balancesDictionary = (json["balances"] as Dictionary<string, object>);
            if (balancesDictionary != null)
            {
                foreach (var kvp in balancesDictionary)
                {
                    if (kvp.Value is long)
                    {
                        var value = (int)(long)kvp.Value;
                        CurrencyHelper.SetCurrentAmount(kvp.Key, value);
                    }
                }
            }
        }

        if (json != null && json.ContainsKey("timeRemain"))
        {
            timeRemain = ParseLongResult("timeRemain", 0);
        }
    }
}
