/*
 * Base for server replies. ParseTransaction checks a finished DatabaseHubTransaction, verifies the
 * signed envelope and decodes the inner JSON. It then reads the common status flags and lets a
 * subclass read its own fields in CustomParse. The decrypted text must be a JSON object with
 * string entries j (the inner JSON), s (a hash) and t (a tick string). The hash is recomputed from
 * j, t and two EncodeHelper values and must match s. Each typed Parse*Result helper reads one key
 * from json and returns null or a caller default when json is null, the key is missing, or the
 * value has another type.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class ResponseBase
{
    /// <summary>
    /// json is null before parsing and is cleared on a server error, an exception or a transport
    /// failure.
    /// </summary>
    public DatabaseHubTransaction transaction;
    public Dictionary<string, object> json;
    public string jsonString;

    /// <summary>
    /// script and requestToken are set by the caller; script prefixes error messages. respondToken
    /// receives the reply's requestToken value, and the two are not compared here.
    /// </summary>
    public string script;

    // request
    public string requestToken;

    // respond
    public string respondToken;

    /// <summary>
    /// Status flags read by ParseBasic; each is false when its key is missing or not a boolean.
    /// </summary>
    public bool ok;
    public bool error;
    public int errorcode;
    public bool isclienterror;
    /// <summary>
    /// Set only when the transaction itself failed, not when the server reported an error.
    /// </summary>
    public bool clientError;
    public string errorMessage;
    public string downMessage;
    public bool warning;
    public bool resync;
    public bool down;
    public bool report;

    public ResponseBase()
    {
    }

    /// <summary>
    /// For callers with no callback to hand on when the server asks for a resync.
    /// </summary>
    public bool ParseTransaction(DatabaseHubTransaction transaction)
    {
        Action<AccountSyncResponse> f = null;
        return ParseTransaction(transaction, ref f);
    }

    /// <summary>
    /// Returns true only when the transport succeeded, the envelope and hash checked out, the reply
    /// set neither down nor error, and ok was true.
    /// </summary>
    public bool ParseTransaction(DatabaseHubTransaction transaction, ref Action<AccountSyncResponse> callbackToForwardWhenResync)
    {
        if (transaction.HasError == false)
        {
            try
            {
                // Empty decrypted text fails before any JSON parsing.
                if (string.IsNullOrEmpty(transaction.resultDecrypted))
                {
                    error = true;
                    errorMessage = "result is empty";
                    return false;
                }

                var tempJson = MiniJSON.Deserialize(transaction.resultDecrypted) as Dictionary<string, object>;

                // A null here means the text was not valid JSON or was not a JSON object.
                if (tempJson == null) // Serialize failed
                {
                    error = true;
                    errorMessage = "fail to parse json";
                    return false;
                }

                // All three envelope entries must be present and be strings.
                if
                (!tempJson.ContainsKey("j") || !tempJson.ContainsKey("s") || !tempJson.ContainsKey("t") ||
                  !(tempJson["j"] is string) || !(tempJson["s"] is string) || !(tempJson["t"] is string))
                {
                    error = true;
                    errorMessage = "incomplete return";
                    return false;
                }

                jsonString = tempJson["j"] as string;
                string requestHash = tempJson["s"] as string;
                string secureTicks = tempJson["t"] as string;

                // A t value that does not parse leaves ticks at 0, and the hash check then
                // decides.
                long ticks = 0;
                long.TryParse(secureTicks, out ticks);

                long lhs;
                long rhs;
                EncodeHelper.Get3(out lhs, out rhs);

                // ticks is added to req_n and subtracted from req_x, so raising ticks by 10 raises
                // req_n by 10 and lowers req_x by 10.
                long req_n = lhs + 413910L + 356L + 47647L - 34L + ticks;
                long req_x = rhs + 23456L + 4564565L - 6909068L - ticks;

                // calculate request hash
                string calculatedHash = EncodeHelper.SimpleHash(req_n + jsonString + EncodeHelper.SimpleHash(secureTicks) + req_x);

                if (calculatedHash != requestHash)
                {
                    error = true;
                    errorMessage = "invalid response";
                    return false;
                }

                // The verified j text is decoded again as the payload that every helper reads.
                json = MiniJSON.Deserialize(jsonString) as Dictionary<string, object>;

                // The flags must be read before the down, report, resync and error checks below.
                ParseBasic();

                // A down reply sends the app home to sync and stops before CustomParse; report
                // only shows errorMessage to the user, and parsing goes on.
                if (down)
                {
                    AppLaunch.GoHomeAndSync();
                    return false;
                }
                else if (report)
                {
                    MsgBox.OK(Locale.Strings.server, errorMessage);
                }

                // Runs even when the reply carries error; the result is still false below.
                CustomParse();

                // The forwarded callback is handed to AccountSync.Sync and the caller's reference
                // is set to null, so the caller can see it no longer owns it. This comes before
                // the error check, so a failed reply can still start a sync.
                if (resync)
                {
                    Action<AccountSyncResponse> a = callbackToForwardWhenResync;
                    callbackToForwardWhenResync = null;
                    AccountSync.Sync(a);                    
                }

                // Clearing json makes later Parse*Result calls return their defaults.
                if (error)
                {
                    json = null;
                    return false;
                }

                // With no error, the result is the reply's ok flag; a reply with neither ok nor
                // error gives false.
                return ok;
            }
            catch (Exception e)
            {
                json = null;
                error = true;
                errorMessage = script + " : error parsing json result, " + e.ToString() + "\n" +
                                transaction.url + "\n" +
                                transaction.resultDecrypted;
                return false;
            }
        }
        else
        {
            json = null;
            error = true;
            clientError = true;
            errorMessage = script + " : transaction error, " + transaction.errorMessage + "\n" +
                        transaction.url + "\n" +
                        transaction.resultDecrypted;
            return false;
        }
    }

    /// <summary>
    /// Subclasses read their own fields here; it is called only after the hash matched and down was
    /// not set.
    /// </summary>
    protected virtual void CustomParse()
    {
    }

    /// <summary>
    /// Keys missing from the reply give false, 0 or null.
    /// </summary>
    private void ParseBasic()
    {
        bool? b;

        b = ParseBooleanResult("ok");
        ok = (b != null && b.Value == true);

        b = ParseBooleanResult("error");
        error = (b != null && b.Value == true);

        int? i = ParseIntResult("errorcode");
        errorcode = (i != null) ? (int)i.Value : 0;

        b = ParseBooleanResult("warning");
        warning = (b != null && b.Value == true);

        b = ParseBooleanResult("resync");
        resync = (b != null && b.Value == true);

        b = ParseBooleanResult("down");
        down = (b != null && b.Value == true);

        b = ParseBooleanResult("report");
        report = (b != null && b.Value == true);

        errorMessage = ParseStringResult("errorMessage");
        downMessage = ParseStringResult("downMessage");

        // The reply's copy of the request token, kept apart from requestToken.
        respondToken = ParseStringResult("requestToken");
    }

    /// <summary>
    /// Reads a DynamoDB string set stored as an object whose only key is SS. {"SS":["a","b"]} gives
    /// [a, b] and {"SS":"a"} gives [a]. {"SS":["a",1]}, or an object with a second key, gives null.
    /// </summary>
    public List<string> ParseStringSetResult(string name)
    {
        if (json == null)
        {
            return null;
        }

        // Dynamo db String Set
        // "{\"SS\": [\"a\", \"b\", \"c\"]}"

        if (json.ContainsKey(name) && json[name] is Dictionary<string, object>)
        {
            Dictionary<string, object> dic = json[name] as Dictionary<string, object>;

            if (dic.Count != 1)
            {
                return null;
            }

            if (!dic.ContainsKey("SS"))
            {
                return null;
            }
          
            if (dic["SS"] is string)
            {
                return new List<string> { dic["SS"] as string };
            }
            
            if (!(dic["SS"] is List<object>))
            {
                return null;
            }

            List<object> list = dic["SS"] as List<object>;

            // All elements are checked before any are copied, so one non-string makes the whole
            // result null rather than partial.
            bool valid = true;
            foreach (object o in list)
            {
                if (!(o is string))
                {
                    valid = false;
                }
            }

            if (!valid)
            {
                return null;
            }

            List<string> result = new List<string>();

            foreach (object o in list)
            {
                result.Add((string)o);
            }

            return result;
        }

        return null;
    }

    /// <summary>
    /// Returns the nested object itself, or null when it is absent or not an object.
    /// </summary>
    public Dictionary<string, object> ParseJsonResult(string name)
    {
        if (json == null)
        {
            return null;
        }

        if (json.ContainsKey(name) && json[name] is Dictionary<string, object>)
        {
            return json[name] as Dictionary<string, object>;
        }

        return null;
    }

    /// <summary>
    /// An empty string is reported as null, the same as a missing key.
    /// </summary>
    public string ParseStringResult(string name)
    {
        if (json == null)
        {
            return null;
        }

        if (json.ContainsKey(name) && json[name] is string)
        {
            if (String.IsNullOrEmpty(json[name] as string))
            {
                return null;
            }

            return json[name] as string;
        }

        return null;
    }

    /// <summary>
    /// Only values of type long pass; a string such as "5" or a fractional number gives null. A
    /// long outside int range is truncated by the cast unless overflow checking is on.
    /// </summary>
    public int? ParseIntResult(string name)
    {
        if (json == null) { return null; }

        if (json.ContainsKey(name) && json[name] is long)
        {
            return (int)(long)json[name];
        }

        return null;
    }

    /// <summary>
    /// Same type rule, with valueIfNull in place of null.
    /// </summary>
    public int ParseIntResult(string name, int valueIfNull)
    {
        if (json == null) { return valueIfNull; }

        if (json.ContainsKey(name) && json[name] is long)
        {
            return (int)(long)json[name];
        }

        return valueIfNull;
    }

    /// <summary>
    /// Same type rule as the int readers, but with no narrowing.
    /// </summary>
    public long? ParseLongResult(string name)
    {
        if (json == null) { return null; }

        if (json.ContainsKey(name) && json[name] is long)
        {
            return (long)json[name];
        }

        return null;
    }

    public long ParseLongResult(string name, long valueIfNull)
    {
        if (json == null) { return valueIfNull; }

        if (json.ContainsKey(name) && json[name] is long)
        {
            return (long)json[name];
        }

        return valueIfNull;
    }

    /// <summary>
    /// Only JSON booleans count; the string "true" gives null.
    /// </summary>
    public bool? ParseBooleanResult(string name)
    {
        if (json == null) { return null; }

        if (json.ContainsKey(name) && json[name] is bool)
        {
            return ((bool)json[name]);
        }

        return null;
    }

    /// <summary>
    /// Same rule, with valueIfNull used whenever the key is missing or not a boolean.
    /// </summary>
    public bool ParseBooleanResult(string name, bool valueIfNull)
    {
        if (json == null) { return valueIfNull; }

        if (json.ContainsKey(name) && json[name] is bool)
        {
            return ((bool)json[name]);
        }

        return valueIfNull;
    }
}
