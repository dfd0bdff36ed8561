/*
 * Holds one logged event entry: event names, creative and placement ids, a UTC timestamp, a
 * targeting object and a new GUID session id. The entry is written to JSON under short keys and
 * can be rebuilt from JSON. Serialization nests the targeting as a JSON object. Reading is
 * lenient: malformed or non-object JSON is treated as an empty object rather than raising an
 * error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Meldania;
using Meldania.Engine;

public class ZendaToEventsRecord {

    public ZendaToEventsRecord(ZendaToSession session, string placementId, params string[] eventNames) {
        // Runs before any field is set, so a failed assertion leaves nothing half built.
        session.option.ClientTargeting.AssertClient();

        this.EventNames = eventNames;
        this.CreativeId = session.AdCreative.CreativeId;
        this.PlacementId = placementId;
        this.TimeStamp = DateTime.UtcNow;
        // The record stores what Clone returns, not the option's own targeting object.
        this.RequestTargeting = session.option.ClientTargeting.Clone();
        // A new GUID is generated for each record; it is not taken from the session.
        this.SessionId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Leaves every field null, so IsValid is false until DeserializeFromJson fills it.
    /// </summary>
    public ZendaToEventsRecord() {
        
    }

    /// <summary>
    /// Calling this with no event names gives an empty array, so IsValid is false; with one or more
    /// names every checked field is set and the record passes.
    /// </summary>
    public ZendaToEventsRecord(params string[] eventNames) {
        this.EventNames = eventNames;
        this.CreativeId = "GGRRRR"; // dummy
        this.PlacementId = null; // dummy
        this.TimeStamp = DateTime.UtcNow;
        this.RequestTargeting = new ZendaToTargeting(); // dummy
        this.SessionId = Guid.NewGuid().ToString();
    }

    public string[] EventNames { get; private set; }
    public string CreativeId { get; private set; }
    public string PlacementId { get; private set; }
    public DateTime TimeStamp { get; private set; }
    public ZendaToTargeting RequestTargeting { get; private set; }
    public string SessionId { get; private set; }

    public class ZendaToEventRecordsKey {
        public const string EventNames = "events";
        public const string CreativeId = "cid";
        public const string PlacementId = "pid";
        public const string TimeStamp = "stamp";
        public const string RequestTargeting = "target";
        public const string SessionId = "ssid";
    }

    /// <summary>
    /// PlacementId, SessionId and TimeStamp are not checked, so a record with a null placement
    /// still counts as valid.
    /// </summary>
    public bool IsValid {
        get {
            return EventNames != null &&
                   EventNames.Length > 0 &&
                   string.IsNullOrEmpty(CreativeId) == false &&
                   RequestTargeting != null;
                   
        }
    }

    public string SerializeToJson() {
        var jsonObj = new Dictionary<string, object>();
        jsonObj.Add(ZendaToEventRecordsKey.EventNames, EventNames);
        jsonObj.Add(ZendaToEventRecordsKey.CreativeId, CreativeId);
        jsonObj.Add(ZendaToEventRecordsKey.PlacementId, PlacementId);
        jsonObj.Add(ZendaToEventRecordsKey.TimeStamp, TimeStamp.ToUnixTime());
        // The targeting JSON string is parsed back into an object so it nests inside this record
        // as a JSON object instead of being embedded as an escaped string.
        jsonObj.Add(ZendaToEventRecordsKey.RequestTargeting, MiniJSON.Deserialize(RequestTargeting.SerializeToJson()));
        jsonObj.Add(ZendaToEventRecordsKey.SessionId, SessionId);

        string text = MiniJSON.Serialize(jsonObj);
        return text;
    }

    public void DeserializeFromJson(string jsonString) {
        Dictionary<string, object> jsonObj;
        try {
            jsonObj = MiniJSON.Deserialize(jsonString) as Dictionary<string, object>;
        } catch (Exception) {
            jsonObj = new Dictionary<string, object>();
        }
        if (jsonObj == null) {
            jsonObj = new Dictionary<string, object>();
        }

        // When this lookup yields null, EventNames keeps whatever value it had before.
        var names = jsonObj.TryGetDictionary<List<object>>(ZendaToEventRecordsKey.EventNames);
        if (names != null) {
            EventNames = new string[names.Count];
            for (int i = 0; i < names.Count; i++) {
                // This explicit cast throws if an element is not a string, and it sits outside the
                // try block.
                EventNames[i] = (string)names[i];
            }
        }

        CreativeId = jsonObj.TryGetDictionary<string>(ZendaToEventRecordsKey.CreativeId);
        PlacementId = jsonObj.TryGetDictionary<string>(ZendaToEventRecordsKey.PlacementId);
        // The timestamp is read back as a long and converted with FromUnixTime, matching the
        // ToUnixTime call used when writing.
        TimeStamp = jsonObj.TryGetDictionary<long>(ZendaToEventRecordsKey.TimeStamp).FromUnixTime();
        SessionId = jsonObj.TryGetDictionary<string>(ZendaToEventRecordsKey.SessionId);

        // A new targeting object is always created here, replacing any earlier one, before it is
        // filled from the nested JSON.
        RequestTargeting = new ZendaToTargeting();
        RequestTargeting.DeserializeFromJson(MiniJSON.Serialize(jsonObj.TryGetDictionary<Dictionary<string, object>>(ZendaToEventRecordsKey.RequestTargeting)));
    }

    public override string ToString() {
        return SerializeToJson();
    }

}
