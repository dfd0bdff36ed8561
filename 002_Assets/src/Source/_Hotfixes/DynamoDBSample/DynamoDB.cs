/*
 * Keeps in-memory copies of database query results for display and local storage. DdbTable turns
 * parsed JSON responses into DdbItem objects through AppendResult. It indexes each item in a
 * dictionary under a combined hash/range key string, kept beside the Items list, and can sort,
 * edit, remove, serialize and draw the items as an IMGUI grid. SdbTable parses a select result
 * that arrives as a JSON string inside a "j" field and stores SdbItem objects by item name.
 * SdbItem holds ordered name/value pairs in which one name may repeat. Both tables write and read
 * a versioned binary form through BinaryWriter and BinaryReader, and record append failures in
 * IsError and ErrorMessage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Text;
using LitJson;

public class DdbTable
{
    /// <summary>
    /// Returns the numeric key that Sort(DdbItemSortingProvider) orders items by, smallest first.
    /// </summary>
    public delegate long DdbItemSortingProvider(DdbItem ddbItem);

    #region #fields, #properties, #constants

    /// <summary>
    /// Names of the key attributes; RangeKeyName may be null or empty for a table keyed by hash
    /// alone, and DrawGUI and SerializeTo both treat null and empty as absent.
    /// </summary>
    public string TableName, HashKeyName, RangeKeyName;
    /// <summary>
    /// Binary format version written first by SerializeTo; DeserializeFrom throws on any stored
    /// value lower than this, while equal or higher values pass.
    /// </summary>
    private const int version=1;
    public List<DdbItem> Items = new List<DdbItem>();
    /// <summary>
    /// Index from MakeLookupKey(hash, range) to item, used by GetItem. It must hold exactly the
    /// items in Items, which PRIVATE_Add, PRIVATE_Remove and Clear keep in step. Items is public,
    /// so adding to or removing from it directly leaves this index stale, while Sort only reorders
    /// Items and needs no update here.
    /// </summary>
    private Dictionary<string, DdbItem> lookups = new Dictionary<string, DdbItem>();

    /// <summary>
    /// GUI state kept between DrawGUI calls: whether the grid is hidden, its scroll offset, and the
    /// cell size used for every label.
    /// </summary>
    private bool collapsed=false;
    private Vector2 scroll = new Vector2();
    private float columnWidth = 150f;
    private float rowHeight = 50f;

    /// <summary>
    /// Set only by the body-shape check in AppendResult(json, rootName, ...) and cleared by Reset;
    /// the -1 returns for a missing root or unusable items leave it unchanged.
    /// </summary>
    public bool IsError { get; private set; }
    public string ErrorMessage { get; private set; }
    #endregion

    #region #constructor

    public DdbTable(string tableName, string hashKeyName, string rangeKeyName)
    {
        TableName = tableName;
        HashKeyName = hashKeyName;
        RangeKeyName = rangeKeyName;
    }

    #endregion

    #region #methods

    /// <summary>
    /// Builds a header line, then for each item a "0" line followed by the item's own ToString
    /// output.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append(TableName + " Count = " + Items.Count + " | " + HashKeyName + " | " + RangeKeyName);

        foreach (DdbItem item in Items)
        {
            sb.AppendLine ("0");
            sb.AppendLine (item.ToString ());
        }
        return sb.ToString();
    }

    /// <summary>
    /// sorts Items using specified attributeName
    /// </summary>
    /// <param name="attribute"></param>
    public void Sort(string attribute)
    {
        // Items with no value for the attribute go after those with one; present values compare as
        // strings, so "10" sorts before "9".
        Items.Sort(delegate(DdbItem a, DdbItem b)
        {
            string aValue = a.GetAttribute(attribute);
            string bValue = b.GetAttribute(attribute);
            if (aValue == null) return 1;
            if (bValue == null) return -1;
            return aValue.CompareTo(bValue);
        });
    }

    /// <summary>
    /// Orders Items ascending by the long each item maps to; List.Sort is not stable, so items with
    /// equal values may change their relative order.
    /// </summary>
    public void Sort(DdbItemSortingProvider valueProvider)
    {
        Items.Sort(delegate(DdbItem a, DdbItem b)
        {
            long aValue =  valueProvider(a);
            long bValue = valueProvider(b);
            return aValue.CompareTo(bValue);
        });
    }

    /// <summary>
    /// Writes the version, then TableName, HashKeyName and RangeKeyName each passed through
    /// EncodeHelper.SimpleEncrypt, then the item count and each item's own serialization. A null or
    /// empty RangeKeyName is encoded from the empty string, and DeserializeFrom maps an empty
    /// decoded name back to null.
    /// </summary>
    public void SerializeTo(System.IO.BinaryWriter writer)
    {
        writer.Write(version);
        writer.Write(EncodeHelper.SimpleEncrypt(TableName));

        writer.Write(EncodeHelper.SimpleEncrypt(HashKeyName));

        if (string.IsNullOrEmpty(RangeKeyName)) writer.Write(EncodeHelper.SimpleEncrypt(string.Empty));
        else writer.Write(EncodeHelper.SimpleEncrypt(RangeKeyName));

        writer.Write(Items.Count);
        foreach (DdbItem item in Items)
        {
            item.SerializeTo(writer);
        }
    }

    /// <summary>
    /// Reads the layout SerializeTo writes, in the same order, so the reader must be positioned at
    /// data written by it. Clear runs first so the rebuilt items cannot collide with old lookup
    /// keys, and each item is read through DdbItem.DeserializeFrom before PRIVATE_Add indexes it.
    /// </summary>
    public void DeserializeFrom(System.IO.BinaryReader reader)
    {
        Clear();

        int version = reader.ReadInt32();
        // Older data throws before anything else is read; by then the table has already been
        // emptied.
        if (version < DdbTable.version)
        {
            throw new Exception();
        }
        string tableName = EncodeHelper.SimpleDecrypt(reader.ReadString());
        string hashKeyName = EncodeHelper.SimpleDecrypt(reader.ReadString());
        string rangeKeyName = EncodeHelper.SimpleDecrypt(reader.ReadString());
        if (string.IsNullOrEmpty(rangeKeyName)) rangeKeyName = null;

        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            DdbItem item = new DdbItem(this);
            item.DeserializeFrom(reader);
            PRIVATE_Add(item);
        }
    }

    /// <summary>
    /// Parses the text with MiniJSON; a top-level value that is not an object becomes null, and the
    /// overload then returns -1.
    /// </summary>
    public int AppendResult(string jsonString)
    {
        Dictionary<string, object> jsonObj = MiniJSON.Deserialize(jsonString) as Dictionary<string, object>;
        return AppendResult(jsonObj);
    }

    /// <summary>
    /// accepts Dynamo DB response object. automatically figures out deep root
    /// Dictionary ["body"]["Items"] or Dictionary ["body"]["Item"]
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public int AppendResult(Dictionary<string, object> json)
    {
        // Uses "body" as the root key and the "Items"/"Item" lookup below it.
        return AppendResult(json, "body");
    }

    /// <summary>
    /// Finds the item data under json[rootName], wraps a single item into a list, converts each
    /// entry into a DdbItem and adds it, replacing any stored item with the same hash and range
    /// key. Returns the number of items added, or -1 when json or rootName is missing, the root key
    /// is absent, or the shape is not recognised. With isAbsoluteRoot the root dictionary itself is
    /// read as one item instead of holding "Items" or "Item".
    /// </summary>
    public int AppendResult(Dictionary<string, object> json, string rootName, bool isAbsoluteRoot = false)
    {
        if (json == null || string.IsNullOrEmpty(rootName))
        {
            return -1;
        }

        if (!json.ContainsKey(rootName))
        {
            return -1;
        }
            
        Dictionary<string, object> body = json[rootName] as Dictionary<string, object>;
        // Only this failure sets IsError; it covers a root value that is not a dictionary and,
        // unless isAbsoluteRoot is set, one with neither "Items" nor "Item".
        if (body == null || (!isAbsoluteRoot && !body.ContainsKey("Items") && !body.ContainsKey("Item")))
        {
            IsError = true;
            ErrorMessage = this.TableName + " : table append scan error, should have [\"" + rootName + "\"][\"Item\"] or [\"" + rootName + "\"][\"Items\"]";
            return -1;
        }

        object rawItems = null;

        // When both keys exist, "Items" wins.
        if (isAbsoluteRoot)
            rawItems = body;
        else if (body.ContainsKey("Items"))
            rawItems = body["Items"];
        else if (body.ContainsKey("Item"))
            rawItems = body["Item"];

        if (rawItems == null) return -1;

        // A list is used as it is; a lone dictionary becomes a one-element list; any other type
        // returns -1 without adding anything.
        List<object> itemList = null;
        if (rawItems is List<object>)
            itemList = rawItems as List<object>;
        else if (rawItems is Dictionary<string, object>)
        {
            itemList = new List<object>();
            itemList.Add(rawItems as Dictionary<string, object>);
        }

        if (itemList == null) return -1;


        int appendedItems = 0;
        foreach (object x in itemList)
        {
            DdbItem item = new DdbItem(this);
            if (x is Dictionary<string, object>)
            {
                Dictionary<string, object> itemDict = x as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> kvPair in itemDict)
                {
                    // Each attribute maps a name to an inner dictionary whose keys are not used;
                    // only its values matter, so each inner value must itself be a dictionary. A
                    // string value is passed to SetAttribute with overwrite set, and each list
                    // element with overwrite cleared. Example: {"tags": {"x": ["a", "b"]}, "id":
                    // {"y": "7"}} calls SetAttribute("tags","a",false),
                    // SetAttribute("tags","b",false) and SetAttribute("id","7",true).
                    Dictionary<string, object> rawAttrbDict = kvPair.Value as Dictionary<string, object> ;
                    //match with setItemAttribute
                    foreach (KeyValuePair<string, object> attrbPair in rawAttrbDict)
                    {
                        if (attrbPair.Value is string)
                            item.SetAttribute(kvPair.Key, (string)attrbPair.Value, true); //set should overwrite
                        else if (attrbPair.Value is List<object>)
                        {
                            List<object> rawAttrbValues = attrbPair.Value as List<object>;
                            foreach (object attrVal in rawAttrbValues)
                                item.SetAttribute(kvPair.Key, attrVal.ToString(), false);
                        }
                    }
                }
            }
                
            // The old item is removed before the new one is added because lookups.Add rejects a
            // duplicate key. If the new item ends up with no attributes, the old one is still
            // removed, nothing replaces it, and the item is not counted.
            DdbItem existingItem = GetItem(item.GetHashKey(), item.GetRangeKey());
            if (existingItem != null) PRIVATE_Remove(existingItem);

            if (item.Attributes.Count > 0)
            {
                PRIVATE_Add(item);
                appendedItems++;
            }
        }

        return appendedItems;
    }

    /// <summary>
    /// Adds to both Items and lookups; Dictionary.Add throws when the key is already present, so
    /// callers remove any existing item with the same keys first.
    /// </summary>
    private void PRIVATE_Add(DdbItem item)
    {
        Items.Add(item);
        string key = MakeLookupKey(item.GetHashKey(), item.GetRangeKey());
        lookups.Add(key, item);
    }
    /// <summary>
    /// Removes the item from both collections; the key is recomputed from the item, so it must
    /// match the key the item had when it was added.
    /// </summary>
    private void PRIVATE_Remove(DdbItem item)
    {
        Items.Remove(item);
        string key = MakeLookupKey(item.GetHashKey(), item.GetRangeKey());
        lookups.Remove(key);
    }
    /// <summary>
    /// Prefixes the hash key with its length so that different splits cannot collide: ("ab", "c1")
    /// gives "2:abc1" while ("abc", "1") gives "3:abc1". A null hash key counts as empty, and a
    /// null range key adds nothing, so null and empty range keys produce the same key.
    /// </summary>
    private static string MakeLookupKey(string hashKey, string rangeKey)
    {
        string h = hashKey ?? string.Empty;
        return h.Length + ":" + h + rangeKey;
    }

    /// <summary>
    /// Ignores items whose table field points to another table; otherwise swaps any stored item
    /// with the same keys for this one.
    /// </summary>
    public void Replace(DdbItem item)
    {
        if (item.table != this)
        {
            return;
        }

        DdbItem existingItem = GetItem(item.GetHashKey(), item.GetRangeKey());
        if (existingItem != null) PRIVATE_Remove(existingItem);

        PRIVATE_Add(item);
    }

    /// <summary>
    /// The item must exist, because GetItem returns null for unknown keys and the Sort call on it
    /// would then fail.
    /// </summary>
    public void SortAttribute(string hashKey, string rangeKey)
    {
        DdbItem item = GetItem(hashKey, rangeKey);
        item.Sort();
    }

    /// <summary>
    /// Deletes all values of an attribute from a specific item
    /// </summary>
    /// <param name="attributeName"></param>
    public void DeleteAttribute(string hashKey, string rangeKey, string attributeName)
    {
        // Removes every pair with this name from the item; unknown keys leave the table unchanged.
        DdbItem item = GetItem(hashKey, rangeKey);
        if (item == null) return;

        item.Attributes.RemoveAll(delegate(KeyValuePair<string, string> obj) { return obj.Key==attributeName; });
    }

    /// <summary>
    /// Creates and indexes a new item with the given keys when none exists, then passes the value
    /// and overwrite flag on to that item's SetAttribute.
    /// </summary>
    public void SetItemAttribute(string hashKey, string rangeKey, string attributeName, string attributeValue, bool overwriteAllExistingAttributes)
    {
        DdbItem item = GetItem(hashKey, rangeKey);
        if (item == null)
        {
            item = new DdbItem(this, hashKey, rangeKey);
            PRIVATE_Add(item);
        }

        item.SetAttribute(attributeName, attributeValue, overwriteAllExistingAttributes);
    }

    /// <summary>
    /// Constant-time lookup through the index; with rangeKey omitted, it matches an item whose
    /// range key was null or empty when it was added.
    /// </summary>
    public DdbItem GetItem(string hashKey, string rangeKey = null)
    {
        DdbItem result;
        if (lookups.TryGetValue(MakeLookupKey(hashKey, rangeKey), out result))
        {
            return result;
        }
        else return null;
    }

    /// <summary>
    /// Linear scan of Items that returns every item with this hash key, whatever its range key, in
    /// list order; the list is empty when none match.
    /// </summary>
    public List<DdbItem> GetItems(string hashKey)
    {
        List<DdbItem> result = new List<DdbItem>();

        foreach (DdbItem item in Items)
        {
            if (item.GetHashKey() == hashKey)
            {
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Collects distinct attribute names in first-seen order across all items; this order becomes
    /// the column order in DrawGUI.
    /// </summary>
    public string[] GetAllAttributeNames()
    {
        List<string> result = new List<string>();
        foreach (DdbItem item in Items)
        {
            foreach (KeyValuePair<string, string> attr in item.Attributes)
            {
                if (!result.Contains(attr.Key)) result.Add(attr.Key);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Empties both collections together but leaves IsError and ErrorMessage as they are.
    /// </summary>
    public void Clear()
    {
        Items.Clear();
        lookups.Clear();
    }

    /// <summary>
    /// Reset = Clear + reset ending result
    /// </summary>
    public void Reset()
    {
        // Also clears the error state, which Clear alone keeps.
        Clear();
        this.IsError = false;
        this.ErrorMessage = null;
    }

    /// <summary>
    /// Matching uses string equality on both keys, so unlike GetItem a null rangeKey does not match
    /// an item whose range key is empty. Matches are queued first because removing from Items while
    /// enumerating it would throw.
    /// </summary>
    public void Remove(string hashKey, string rangeKey)
    {
        Queue<DdbItem> q = new Queue<DdbItem>();
        foreach (DdbItem item in Items)
        {
            if (item.GetHashKey() == hashKey && item.GetRangeKey() == rangeKey) q.Enqueue(item);
        }

        while (q.Count > 0)
        {
            PRIVATE_Remove(q.Dequeue());
        }
    }

    /// <summary>
    /// Removes every item with this hash key, whatever its range key, collecting them first for the
    /// same enumeration reason as Remove.
    /// </summary>
    public void RemoveRange(string hashKey)
    {
        Queue<DdbItem> q = new Queue<DdbItem>();
        foreach (DdbItem item in Items)
        {
            if (item.GetHashKey() == hashKey) q.Enqueue(item);
        }

        while (q.Count > 0)
        {
            PRIVATE_Remove(q.Dequeue());
        }
    }

    public void DrawGUI(float width, float height)
    {
        // Draws without extra per-row control columns.
        DrawGUI(width, height, null, null);
    }

    /// <summary>
    /// Draws a header with a collapse toggle and item count, then, when expanded, a scrollable grid
    /// with one column per attribute name and one row per item. When given, injectFrontGUI and
    /// injectBackGUI each add a column of per-item controls on the left or right. Every Begin call
    /// is paired with its End within the same pass, as IMGUI layout requires.
    /// </summary>
    public void DrawGUI(float width, float height, Action<DdbItem> injectFrontGUI, Action<DdbItem> injectBackGUI)
    {
        string desc = "Table = " + TableName + ", HashKey = " + HashKeyName + (String.IsNullOrEmpty(RangeKeyName) ? String.Empty : ", RangeKey = " + RangeKeyName);
        GUILayout.Label(desc);
        GUILayout.BeginHorizontal();
        String collapseIcon = (collapsed)?("+"):("-");
        if(GUILayout.Button(collapseIcon, GUILayout.Width(30), GUILayout.Height(30))) collapsed=!collapsed;
        String icountLabel=Items.Count.ToString()+((Items.Count>1)?(" items"):(" item"));
        GUILayout.Label(icountLabel);
        GUILayout.EndHorizontal();

        if(!collapsed)
        {
            // Names are recomputed on every draw, so the columns follow the current item contents.
            string[] attributeNames = GetAllAttributeNames();

            scroll = GUILayout.BeginScrollView(scroll, GUILayout.Width(width), GUILayout.Height(height));
            GUILayout.BeginHorizontal();
            
            if (injectFrontGUI != null)
            {
                GUILayout.BeginVertical();
                // A blank cell of header height keeps the injected rows level with the item rows
                // below the attribute header.
                GUILayout.Label(String.Empty, GUILayout.Height(rowHeight));
                foreach (DdbItem item in Items)
                {
                    GUILayout.BeginHorizontal(GUILayout.Height(rowHeight));
                    injectFrontGUI(item);
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();
            foreach(string attr in attributeNames)
                GUILayout.Label(attr, GUILayout.Width(columnWidth), GUILayout.Height(rowHeight));
            GUILayout.EndHorizontal();
            foreach (DdbItem item in Items)
            {
                GUILayout.BeginHorizontal();
                foreach (string attr in attributeNames)
                {
                    // A single or missing value fills one cell; several values of one name stack
                    // vertically in that cell, making the row taller than rowHeight.
                    if (item.CountAttribute(attr) <= 1) GUILayout.Label(item.GetAttribute(attr), GUILayout.Width(columnWidth), GUILayout.Height(rowHeight));
                    else
                    {
                        GUILayout.BeginVertical();
                        string[] attrs = item.GetAttributes(attr);
                        foreach (string att in attrs)
                        {
                            GUILayout.Label(att, GUILayout.Width(columnWidth), GUILayout.Height(rowHeight));
                        }
                        GUILayout.EndVertical();
                    }
                }
                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
            
            if (injectBackGUI != null)
            {
                GUILayout.BeginVertical();
                GUILayout.Label(String.Empty, GUILayout.Height(rowHeight));
                foreach (DdbItem item in Items)
                {
                    GUILayout.BeginHorizontal(GUILayout.Height(rowHeight));
                    injectBackGUI(item);
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }            

            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
        }
    }

    #endregion
}

/// <summary>
/// This class is only meant to parse the Select call from SimpleDB
/// </summary>
public class SdbTable
{
    #region #fields, #properties, #constants

    /// <summary>
    /// GUI state: whether the grid is expanded, its scroll offset, and the size of each cell.
    /// </summary>
    private bool visible = false;
    private Vector2 scroll = new Vector2();
    private float columnWidth = 120f;
    private float columnHeight = 40f;

    /// <summary>
    /// Format version written at the start of SerializeTo's output.
    /// </summary>
    private const int version = 0;

    /// <summary>
    /// Items keyed by their ItemName; a later item with the same name replaces the earlier one.
    /// </summary>
    public Dictionary<string, SdbItem> Items = new Dictionary<string, SdbItem>();

    public bool IsError { get; private set; }
    public string ErrorMessage { get; private set; }

    #endregion

    #region #constructor

    public SdbTable()
    {
    }

    /// <summary>
    /// Parses at construction time; failures do not throw, so check IsError afterwards.
    /// </summary>
    public SdbTable(string sdb_selectresult_json)
    {
        AppendResult(sdb_selectresult_json);
    }

    #endregion

    /// <summary>
    /// Expects an outer JSON object whose "j" field is a string holding the real response JSON, and
    /// reads items from ["body"]["SelectResult"]["Item"]. Any exception from either parse is caught
    /// and recorded in IsError and ErrorMessage. Items already held are kept unless a new item has
    /// the same name.
    /// </summary>
    public void AppendResult(string sdb_selectresult_json)
    {
        bool ok = false;
        JsonData json;
        try
        {
            JsonData rootJson = JsonMapper.ToObject(sdb_selectresult_json);
            json = LitJson.JsonMapper.ToObject((string)rootJson["j"]);
        }
        catch (Exception ex)
        {
            IsError = true;
            ErrorMessage = ex.GetType().Name + " " + ex.Message;
            json = null;
        }

        if (json==null)
        {
            return;
        }

        // Each step checks Dict first, so a non-object value is never indexed by key.
        if (json.Dict != null && json.ContainsKey("body") && json["body"].Dict != null && json["body"].ContainsKey("SelectResult") && json["body"]["SelectResult"].Dict != null && json["body"]["SelectResult"].ContainsKey("Item"))
        {
            ok = true;
        }

        if (!ok)
        {
            IsError = true;
            ErrorMessage = "root not ok, should have [\"body\"][\"SelectResult\"][\"Item\"]";
            return;
        }

        JsonData j_item = json["body"]["SelectResult"]["Item"];
        // Handles the single-or-list shape: an object counts as one item and an array as Count
        // items. Example: "Item": {"Name": "a", ...} loops once, using j_item itself.
        int length = (j_item.Dict != null) ? (1) : (j_item.Count);
        for (int i = 0; i < length; i++)
        {
            SdbItem item = new SdbItem();

            JsonData j_tempItem = (j_item.Dict != null) ? (j_item) : (j_item[i]);
            // Entries missing Name or Attribute are skipped without an error.
            if (j_tempItem.Dict==null || !j_tempItem.ContainsKey("Name") || !j_tempItem.ContainsKey("Attribute"))
            {
                continue;
            }

            item.ItemName = j_tempItem["Name"].ToString();

            JsonData j_attribute = j_tempItem["Attribute"];
            int length2 = (j_attribute.Dict != null) ? (1) : (j_attribute.Count);
            for (int j = 0; j < length2; j++)
            {
                JsonData j_tempAttribute = (j_attribute.Dict != null) ? (j_attribute) : (j_attribute[j]);
                if (j_tempAttribute.Dict == null || !j_tempAttribute.ContainsKey("Name") || !j_tempAttribute.ContainsKey("Value"))
                {
                    continue;
                }

                string attributeName = (string)j_tempAttribute["Name"];
                // Non-string values are stored as null, and SetAttribute also turns an empty
                // string into null.
                string attributeValue = (j_tempAttribute["Value"].GetJsonType()==JsonType.String) ? ((string)j_tempAttribute["Value"]) : (null);
                item.SetAttribute(attributeName, attributeValue, false);
            }

            // Replaces an item of the same name from this call or an earlier one.
            if (Items.ContainsKey(item.ItemName))
            {
                Items.Remove(item.ItemName);
            }
            Items.Add(item.ItemName, item);
        }
    }

    #region #methods

    /// <summary>
    /// Linear scan over the dictionary; returns null when no key equals itemName.
    /// </summary>
    public SdbItem GetItem(string itemName)
    {
        foreach (KeyValuePair<string, SdbItem> kvPair in Items)
        {
            if (kvPair.Key == itemName)
            {
                return kvPair.Value;
            }
        }
        return null;
    }

    public string[] GetAllAttributeNames()
    {
        List<string> result = new List<string>();
        foreach (KeyValuePair<string, SdbItem> kvPair in Items)
        {
            foreach (KeyValuePair<string, string> attr in kvPair.Value.Attributes)
            {
                if (!result.Contains(attr.Key)) result.Add(attr.Key);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Unlike DdbTable.Clear, this also resets the error state.
    /// </summary>
    public void Clear()
    {
        Items.Clear();
        this.IsError = false;
        this.ErrorMessage = null;
    }

    #endregion


    public void DrawGUI()
    {
        // Default size is half the screen width and 150 pixels tall.
        DrawGUI(Screen.width / 2, 150);
    }
    /// <summary>
    /// The toggle button shows "+" when hidden and "-" when shown. The grid's first column is the
    /// item name, followed by one column per attribute name in first-seen order. A single or
    /// missing value uses GetAttributeSingle, which gives null when the attribute is missing;
    /// repeated values stack in the cell.
    /// </summary>
    public void DrawGUI(float width, float height)
    {
        string expandBoxKey = (visible) ? ("-") : ("+");
        if (GUILayout.Button(expandBoxKey, GUILayout.Width(30), GUILayout.Height(30)))
        {
            visible = !visible;
        }
        if (visible)
        {
            string[] columnNames = GetAllAttributeNames();

            scroll = GUILayout.BeginScrollView(scroll, GUILayout.Width(width), GUILayout.Height(height));
            GUILayout.BeginHorizontal();
            GUILayout.Label("itemName()", GUILayout.Width(columnWidth), GUILayout.Height(columnHeight));
            foreach (string columnName in columnNames)
                GUILayout.Label(columnName, GUILayout.Width(columnWidth), GUILayout.Height(columnHeight));
            GUILayout.EndHorizontal();
            foreach (KeyValuePair<string, SdbItem> kpv in Items)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(kpv.Key, GUILayout.Width(columnWidth), GUILayout.Height(columnHeight));
                foreach (string columnName in columnNames)
                {
                    if (kpv.Value.CountAttribute(columnName)<=1) GUILayout.Label(kpv.Value.GetAttributeSingle(columnName), GUILayout.Width(columnWidth), GUILayout.Height(columnHeight));
                    else
                    {
                        GUILayout.BeginVertical();
                        string[] attrVals = kpv.Value.GetAttributes(columnName);
                        foreach (string attrVal in attrVals)
                        {
                            GUILayout.Label(attrVal, GUILayout.Width(columnWidth), GUILayout.Height(columnHeight));
                        }
                        GUILayout.EndVertical();
                    }
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();
        }
    }


    /// <summary>
    /// Layout: version, item count, then for each item its name key and the SdbItem record, then
    /// the IsError flag and ErrorMessage only when the flag is true. DeserializeFrom reads the same
    /// order, so the two methods must change together.
    /// </summary>
    public void SerializeTo(BinaryWriter writer)
    {
        writer.Write(version);
        writer.Write(Items.Count);
        foreach (KeyValuePair<string, SdbItem> kvPair in Items)
        {
            writer.Write(kvPair.Key);
            kvPair.Value.SerializeTo(writer);
        }
        writer.Write(IsError);
        if (IsError)
        {
            writer.Write(ErrorMessage);
        }
    }

    /// <summary>
    /// Replaces Items with the stored ones; Items.Add throws if the stream holds two entries with
    /// the same name.
    /// </summary>
    public void DeserializeFrom(BinaryReader reader)
    {
        int version = reader.ReadInt32();
        int count = reader.ReadInt32();

        Items.Clear();

        for (int i = 0; i < count; i++)
        {
            string itemName = reader.ReadString();
            SdbItem item = new SdbItem();
            item.DeserializeFrom(reader);

            Items.Add(itemName, item);
        }
        IsError = reader.ReadBoolean();
        if (IsError)
        {
            ErrorMessage = reader.ReadString();
        }
    }
}

/// <summary>
/// Holds name/value pairs in insertion order; one name may appear several times, and a value may be
/// null.
/// </summary>
public class SdbItem
{
    #region #fields, #properties, #constants

    public string ItemName;
    private const int version = 0;

    public List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();

    #endregion

    #region #constructor

    public SdbItem()
    {
    }

    #endregion

    #region #methods

    /// <summary>
    /// Empty values are stored as null. With overwriteAllExisting, every pair of that name is
    /// removed first, so the call leaves exactly one; otherwise the pair is appended after any
    /// existing ones. Matches are queued before removal because the list cannot change while it is
    /// being enumerated.
    /// </summary>
    public void SetAttribute(string attributeName, string attributeValue, bool overwriteAllExisting)
    {
        if (string.IsNullOrEmpty(attributeValue))
        {
            attributeValue = null;
        }

        if (overwriteAllExisting)
        {
            Queue<KeyValuePair<string, string>> keyRemoveQueue = new Queue<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> kvPair in Attributes)
            {
                if (kvPair.Key == attributeName)
                {
                    keyRemoveQueue.Enqueue(kvPair);
                }
            }
            while(keyRemoveQueue.Count > 0)
            {
                Attributes.Remove(keyRemoveQueue.Dequeue());
            }
        }
        Attributes.Add(new KeyValuePair<string, string>(attributeName, attributeValue));
    }

    /// <summary>
    /// Returns the value only when the name occurs exactly once; zero or several occurrences both
    /// give null, as does a single null value.
    /// </summary>
    public string GetAttributeSingle(string attributeName)
    {
        bool found = false;
        string result = null;
        foreach (KeyValuePair<string, string> kvPair in Attributes)
        {
            if (kvPair.Key == attributeName)
            {
                if (!found)
                {
                    found = true;
                    result = kvPair.Value;
                }
                else
                {
                    return null; //found two same attribute
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns all values of the name in stored order, including null ones, or an empty array when
    /// the name is absent.
    /// </summary>
    public string[] GetAttributes(string attributeName)
    {
        List<string> result = new List<string>();
        foreach (KeyValuePair<string, string> kvPair in Attributes)
        {
            if (kvPair.Key == attributeName)
            {
                result.Add(kvPair.Value);
            }
        }
        return result.ToArray();
    }

    public int CountAttribute(string attributeName)
    {
        int result = 0;
        foreach (KeyValuePair<string, string> kvPair in Attributes)
        {
            if (kvPair.Key == attributeName)
            {
                result++;
            }
        }
        return result;
    }

    #endregion

    #region #serializable methods

    /// <summary>
    /// For each pair, writes its name, then a flag that is true when the value is null or empty,
    /// then the value only when the flag is false.
    /// </summary>
    public void SerializeTo(BinaryWriter writer)
    {
        writer.Write(version);
        writer.Write(ItemName);
        writer.Write(Attributes.Count);
        foreach (KeyValuePair<string, string> kvPair in Attributes)
        {
            writer.Write(kvPair.Key);
            bool isKeyValueNull = string.IsNullOrEmpty(kvPair.Value);
            writer.Write(isKeyValueNull);
            if (!isKeyValueNull)
            {
                writer.Write(kvPair.Value);
            }
        }
    }

    /// <summary>
    /// Reads the SerializeTo layout after clearing existing pairs; a flagged pair gets a null
    /// value, so empty and null both come back as null, which matches SetAttribute.
    /// </summary>
    public void DeserializeFrom(BinaryReader reader)
    {
        int version = reader.ReadInt32();
        ItemName = reader.ReadString();
        int count = reader.ReadInt32();
        Attributes.Clear();
        for (int i = 0; i < count; i++)
        {
            string key = reader.ReadString();
            string value = null;
            bool isValueNull = reader.ReadBoolean();
            if (!isValueNull)
            {
                value = reader.ReadString();
            }
            Attributes.Add(new KeyValuePair<string, string>(key, value));
        }
    }

    #endregion
}
