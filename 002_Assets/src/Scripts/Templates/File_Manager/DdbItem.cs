/*
 * Holds one table row as an ordered list of name/value pairs in which a name may repeat, so single
 * values and sets share the same storage. The key getters, typed getters and JSON writers read
 * through GetAttribute or GetAttributes, while SetAttribute either replaces every value of a name
 * or appends one more. The GUI methods draw IMGUI fields, so they must be called from OnGUI, and
 * they write edits straight back into the pairs. SerializeTo and DeserializeFrom store the pairs
 * in a versioned binary layout, passing each string through EncodeHelper.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DdbItem
{
	public List<KeyValuePair<string,string>> Attributes=new List<KeyValuePair<string, string>>();
	internal DdbTable table;
	public DdbItem(DdbTable table){
		this.table=table;
	}
	/// <summary>
	/// Stores the hash key, and stores the range key only when the table has one and a value is
	/// given; both replace any existing value.
	/// </summary>
	public DdbItem(DdbTable table,string hashKey,string rangeKey){
		this.table=table;
		SetAttribute(table.HashKeyName,hashKey,true);
		if(!string.IsNullOrEmpty(table.RangeKeyName) && !string.IsNullOrEmpty(rangeKey)){
			SetAttribute(table.RangeKeyName,rangeKey,true);
		}
	}
	/// <summary>
	/// Copies the pairs into a new list, so later edits to either item leave the other alone; the
	/// cached keys are not copied and are read again on demand.
	/// </summary>
	public DdbItem Clone(){
		var item=new DdbItem(this.table);
		item.Attributes.AddRange(this.Attributes);
		return item;
	}
	/// <summary>
	/// Orders pairs by name, then by value, so the values of a repeated name end up next to each
	/// other in value order.
	/// </summary>
	public void Sort(){
		Attributes.Sort((KeyValuePair<string, string> a, KeyValuePair<string, string> b) => {
			var was=a.Key.ToString().CompareTo(b.Key.ToString());
			if(was!=0){
				return was;
			}
			return a.Value.ToString().CompareTo(b.Value.ToString());
		});
	}
	public DdbItem Clone(DdbTable newTable){
		var item=new DdbItem(newTable);
		item.Attributes.AddRange(this.Attributes);
		return item;
	}
	public override string ToString(){
		var sb=new System.Text.StringBuilder();
		foreach(var kp in Attributes){
			sb.AppendLine(kp.Key+" = "+kp.Value);
		}
		return sb.ToString();
	}

	const int version=1;
	
	/// <summary>
	/// Layout: a version int, the pair count, then each key and value as length-prefixed strings
	/// after SimpleEncrypt; DeserializeFrom reads in the same order.
	/// </summary>
	public void SerializeTo(System.IO.BinaryWriter writer){
		writer.Write(version);
		writer.Write(Attributes.Count);
		foreach(var kp in Attributes){
			writer.Write(EncodeHelper.SimpleEncrypt(kp.Key));
			writer.Write(EncodeHelper.SimpleEncrypt(kp.Value));
		}
	}
	public void DeserializeFrom(System.IO.BinaryReader reader){
		// The cached keys are cleared because the loaded pairs replace every attribute.
		cachedHashKey=null;
		cachedRangeKey=null;
		Attributes.Clear();
		var loadedVersion=reader.ReadInt32();
		// Only versions below 1 are rejected; any higher version is read with this same layout.
		if(loadedVersion<1){
			throw new Exception();
		}
		var count=reader.ReadInt32();
		for(int i=0;i<count;i++){
			var key=EncodeHelper.SimpleDecrypt(reader.ReadString());
			var val=EncodeHelper.SimpleDecrypt(reader.ReadString());
			Attributes.Add(new KeyValuePair<string,string>(key,val));
		}
	}
	
	string cachedHashKey;
	/// <summary>
	/// A non-empty result is cached and returned from then on, even if SetAttribute later changes
	/// the attribute; only DeserializeFrom clears the cache. Null or empty results are looked up
	/// again on each call.
	/// </summary>
	public string GetHashKey(){
		if(!string.IsNullOrEmpty(cachedHashKey)){
			return cachedHashKey;
		}
		cachedHashKey=GetAttribute(table.HashKeyName);
		return cachedHashKey;
	}
	
	string cachedRangeKey;
	/// <summary>
	/// Returns null for a table without a range key, before the cache is consulted.
	/// </summary>
	public string GetRangeKey(){
		if(string.IsNullOrEmpty(table.RangeKeyName)){
			return null;
		}
		if(!string.IsNullOrEmpty(cachedRangeKey)){
			return cachedRangeKey;
		}
		cachedRangeKey=GetAttribute(table.RangeKeyName);
		return cachedRangeKey;
	}
	
	/// <summary>
	/// With overwriteAllExisting, every pair of that name is removed first, so the new pair lands
	/// at the end; without it the value is added beside the existing ones, e.g. tag=a then tag=b
	/// gives a two-value set.
	/// </summary>
	public void SetAttribute(string attributeName,string attributeValue,bool overwriteAllExisting){
		if(overwriteAllExisting){
			Queue<KeyValuePair<string,string>> toRemove=new Queue<KeyValuePair<string,string>>();
			foreach(var kp in Attributes){
				if(kp.Key==attributeName){
					toRemove.Enqueue(kp);
				}
			}
			while(toRemove.Count>0){
				Attributes.Remove(toRemove.Dequeue());
			}
		}
		Attributes.Add(new KeyValuePair<string,string>(attributeName,attributeValue));	
	}
	/// <summary>
	/// Replaces only the first pair whose name and value both match, and changes nothing if there
	/// is none; GUIList uses it to write back one edited row.
	/// </summary>
	public void SetAttribute(string attributeName, string oldValue, string newValue){
		for(int a=0;a < Attributes.Count;a++){
			if(Attributes[a].Key == attributeName){
				if(Attributes[a].Value == oldValue){
					Attributes[a]=new KeyValuePair<string,string>(Attributes[a].Key,newValue);
					break;
				}
			}
		}
	}
	/// <summary>
	/// Returns null both when the name is absent and when it occurs more than once; e.g. with tag=a
	/// and tag=b this gives null, while GetAttributes returns both values.
	/// </summary>
	public string GetAttribute(string attributeName){
		bool firstFound=false;
		string firstFoundValue=null;
		foreach(var kp in Attributes){
			if(kp.Key==attributeName){
				if(!firstFound){
					firstFound=true;
					firstFoundValue=kp.Value;
				}else{
					return null;
				}
			}
		}
		return firstFoundValue;
	}
	
	/// <summary>
	/// Each name is returned once, in order of first appearance.
	/// </summary>
	public string[] GetAttributeNamesWithPrefix(string prefix){
		var list=new List<string>();
		foreach(var kp in Attributes){
			if(kp.Key.StartsWith(prefix) && !list.Contains(kp.Key)){
				list.Add(kp.Key);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Null only for an absent, repeated or empty value; text that fails to parse gives 0 rather
	/// than null, e.g. "abc" gives 0. The long and float variants behave the same way.
	/// </summary>
	public int? GetAttributeIntNullable(string attributeName){
		var str=GetAttribute(attributeName);
		if(string.IsNullOrEmpty(str)){
			return null;
		}else{
			return GetAttributeInt(attributeName);
		}
	}
	
	public int GetAttributeInt(string attributeName, int defaultValue=0){
		var str=GetAttribute(attributeName);
		if(!string.IsNullOrEmpty(str)){
			int d=0;
			if(int.TryParse(str, out d)){
				return d;
			}
		}
		return defaultValue;
	}

	public long? GetAttributeLongNullable(string attributeName){
		var str=GetAttribute(attributeName);
		if(string.IsNullOrEmpty(str)){
			return null;
		}else{
			return GetAttributeLong(attributeName);
		}
	}

	public long GetAttributeLong(string attributeName, long defaultValue=0){
		var str=GetAttribute(attributeName);
		if(!string.IsNullOrEmpty(str)){
			long d=0;
			if(long.TryParse(str, out d)){
				return d;
			}
		}
		return defaultValue;
	}
	
	public float? GetAttributeFloatNullable(string attributeName){
		var str=GetAttribute(attributeName);
		if(string.IsNullOrEmpty(str)){
			return null;
		}else{
			return GetAttributeFloat(attributeName);
		}
	}
	
	/// <summary>
	/// Parses with the invariant culture, so "1.5" reads as 1.5 in any locale; the int default
	/// converts to float.
	/// </summary>
	public float GetAttributeFloat(string attributeName, int defaultValue=0){
		var str=GetAttribute(attributeName);
		if(!string.IsNullOrEmpty(str)){
			float d=0;
			if(float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)){
				return d;
			}
		}
		return defaultValue;
	}
	
	public string[] GetAttributes(string attributeName){
		var list=new List<string>();
		foreach(var kp in Attributes){
			if(kp.Key==attributeName){
				list.Add(kp.Value);
			}
		}
		return list.ToArray();
	}
	
	public int CountAttribute(string attributeName){
		int count=0;
		foreach(var kp in Attributes){
			if(kp.Key==attributeName){
				count++;
			}
		}
		return count;
	}
	
	//GUI Interface
	
	public void GUICurrentDateTime(string attr){
		// Overwrites the attribute with the current time on every call, so it keeps refreshing
		// while drawn.
		SetAttribute(attr,DateTimeLib.ThapsterDateTimeString,true);
		GUI(attr);
	}

	public bool GUIYesNo(string attr,string overrideDisplayText=null){
		if(string.IsNullOrEmpty(overrideDisplayText)){
			overrideDisplayText=attr;
		}
		string org=GetAttribute(attr);
		// Only the exact text "Yes" counts as checked, and the attribute is written only when the
		// toggle changes.
		bool currentYes=("Yes" == org);
		bool shouldYes=GUILayout.Toggle(currentYes,overrideDisplayText);
		if(currentYes!=shouldYes){
			string yesno=shouldYes?("Yes"):("No");
			SetAttribute(attr,yesno,true);
		}
		return shouldYes;
	}
	
	public void GUIInt(string attr,string overrideDisplayText=null){
		GUI(attr,true,false,overrideDisplayText);	
	}
	
	public void GUIFloat(string attr,string overrideDisplayText=null){
		GUI(attr,false,true,overrideDisplayText);	
	}
	
	public void GUI(string attr,string overrideDisplayText=null){
		GUI(attr,false,false,overrideDisplayText);
	}

	public void GUIReadOnly(string attr){
		string old=GetAttribute(attr);
		if(string.IsNullOrEmpty(old)){
			old=string.Empty;
		}
		GUILayout.BeginHorizontal();
		GUILayout.Label(attr,GUILayout.Width(250f));
		// The edited text the field returns is ignored, so the value cannot be changed here.
		GUILayout.TextField(old,GUILayout.MinWidth(200),GUILayout.MaxWidth(300));
		GUILayout.EndHorizontal();
	}
	
	public void GUIList(string attr){
		var formerList=GetAttributes(attr);
		int index=0;
		GUILayout.BeginVertical();
		foreach(var val in formerList){
			string old=val;
			if(string.IsNullOrEmpty(old)){
				old=string.Empty;
			}
			GUILayout.BeginHorizontal();
			if(index==0){
				GUILayout.Label(attr,GUILayout.Width(250f));
			}else{
				GUILayout.Label(string.Empty,GUILayout.Width(250f));
			}
			// Each row's edit replaces the pair that holds the value shown; when several rows
			// share a value, the first matching pair takes the edit.
			string n=GUILayout.TextField(old,GUILayout.MinWidth(200),GUILayout.MaxWidth(300));
			
			SetAttribute(attr,old,n);
			
			GUILayout.EndHorizontal();
			index++;
		}
		GUILayout.BeginHorizontal();
		if(index==0){
			GUILayout.Label(attr,GUILayout.Width(250f));
		}else{
			GUILayout.Label(string.Empty,GUILayout.Width(250f));
		}
		if(GUILayout.Button("+",GUILayout.Width(35f),GUILayout.Height(35f))){
			// Appends an empty value, which appears as a new row on the next draw.
			SetAttribute(attr,string.Empty,false);
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}
	
	public void GUI(string attr, bool checkInt,bool checkFloat,string overrideDisplayText=null){
		if(string.IsNullOrEmpty(overrideDisplayText)){
			overrideDisplayText=attr;
		}
		string old=GetAttribute(attr);
		if(old==null){
			old=string.Empty;	
		}
		GUILayout.BeginHorizontal();
		GUILayout.Label(overrideDisplayText,GUILayout.Width(250f));
		string n=GUILayout.TextField(old,GUILayout.MinWidth(200),GUILayout.MaxWidth(300));
		GUILayout.EndHorizontal();
		// An edit is stored only when the text changed and, for checkInt or checkFloat, parses or
		// is empty; rejected text is dropped and the field shows the stored value again next
		// frame. The float check uses the current culture, unlike GetAttributeFloat.
		if(old!=n){
			int b;
			if(checkInt && !string.IsNullOrEmpty(n) && !int.TryParse(n,out b)){
				return;
			}else{
				float f;
				if(checkFloat && !string.IsNullOrEmpty(n) && !float.TryParse(n,out f)){
					return;
				}else{
					SetAttribute(attr,n,true);
				}
			}
		}		
	}
	
	/// <summary>
	/// Each WriteJson method appends a one-key dictionary to root; here an absent or repeated name
	/// yields a null value.
	/// </summary>
	public void WriteJsonString(List<object> root,string attributeName){
		string value=GetAttribute(attributeName);
		var dict=new Dictionary<string,object>();
		dict[attributeName]=value;	
		root.Add(dict);
	}

	public void WriteJsonInt(List<object> root,string attributeName){
		string value=GetAttribute(attributeName);
		var dict=new Dictionary<string,object>();
		int v=0;
		// A value that is missing or not a whole number becomes null, e.g. "2.5" gives null.
		if(int.TryParse(value,out v)){
			dict[attributeName]=v;
		}else{
			dict[attributeName]=null;
		}
		root.Add(dict);
	}
	
	public void WriteJsonFloat(List<object> root,string attributeName){
		string value=GetAttribute(attributeName);
		var dict=new Dictionary<string,object>();
		float v=0;
		// Parsed with the current culture, unlike GetAttributeFloat.
		if(float.TryParse(value,out v)){
			dict[attributeName]=v;
		}else{
			dict[attributeName]=null;
		}
		root.Add(dict);	
	}
	
	//this is stringset
	public void WriteJsonStringSet(List<object> root,string attributeName){
		var values=GetAttributes(attributeName);
		var dict=new Dictionary<string,object>();
		if(values.Length>0){
			List<object> list =new List<object>();
			list.AddRange(values);
			// Empty values, such as rows added with GUIList's + button, are dropped, and a set
			// left empty is written as null.
			list.RemoveAll(obj=>(obj==null || obj.ToString()==string.Empty));
			if(list.Count==0){
				list=null;
			}
			dict[attributeName]=list;
		}else{
			dict[attributeName]=null;
		}
		root.Add(dict);	
	}

	//this is intset
	public void WriteJsonIntSet(List<object> root,string attributeName){
		var values=GetAttributes(attributeName);
		var dict=new Dictionary<string,object>();
		if(values.Length>0){
			List<object> list =new List<object>();
			foreach(var val in values){
				int intVal=0;
				// Values that do not parse as int are skipped, so a set with no valid numbers is
				// written as null.
				if(int.TryParse(val,out intVal)){
					list.Add(intVal);
				}
			}
			list.RemoveAll(obj=>(obj.ToString()==string.Empty || obj==null));
			if(list.Count==0){
				list=null;
			}
			dict[attributeName]=list;
		}else{
			dict[attributeName]=null;
		}
		root.Add(dict);	
	}

}
