/*
 * Debug screen for picking a localization CSV from App/Localization and loading it over the
 * in-memory LocaleStrings assets. Start lists each file as a button, initializes settings, tables
 * and LocaleSetting, and maps language codes to asset indexes. Clicking a button only moves the
 * highlight; OnSelect parses the chosen file, writes each row into the matching asset's fields and
 * loads the options scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using ReadWriteCsv;

public class CSVSelectorController : MonoBehaviour {
	public GameObject	CsvListTemp;
	public GameObject	CSVSelectorObject;
	public GameObject	ExPrefab;

	List<GameObject>	csvGOList;
	FileInfo[] 			info;
	int 				selectedCSVIndex;
	/// <summary>
	/// Maps a code to the number of distinct codes seen before it in supportedLocalString_prefabs,
	/// which equals its array index when codes are unique.
	/// </summary>
	Dictionary<string, int> localeDictTemp;
	GlobalManager 		globalManager;
	
	string 				languageCode;
	LocaleStrings		localeStringsRef;
	LocaleStrings		localeStringsTemp;
	GameObject			uiRootTemp;

	void Start () {
		csvGOList = new List<GameObject>();
		selectedCSVIndex = 0;
			
		// Relative path, resolved against the process's working directory.
		string 				path = "App/Localization";
        DirectoryInfo		dir = new DirectoryInfo(path);
        info = dir.GetFiles("*.csv");
        int 				index = 0;
        
        foreach(var fileInfo in info)
        {
        	AddCSVToList(fileInfo, index++);
        }
        
        UpdateSelectedList ();
        localeDictTemp = new Dictionary<string, int>();
        int indexlc = 0;
        GameObject GlobalManager_gb = GameObject.Find("GlobalManager");
        globalManager = GlobalManager_gb.GetComponent<GlobalManager>();
        ClientSettings.Initialize();
        ServerSettings.Initialize();
        TableBase.LoadAll();
        LocaleSetting.Init(string.Empty, null);
        if (!AppRegionMeta.HasSavedSelectedAppRegionId) AppRegionMeta.Active = new AppRegionMeta(string.Empty);
        foreach(LocaleStrings local in globalManager.supportedLocalString_prefabs)
        {
        	if (!localeDictTemp.ContainsKey(local.languageCode))
        	{
        		localeDictTemp.Add(local.languageCode, indexlc++);
        	}
        }
	}
	
	void UpdateSelectedList()
	{
		int	indexSelected = 0;
		
		foreach(GameObject csvGO in csvGOList)
		{
			Color color;
			
			// Button order matches info, since AddCSVToList runs in file order.
			if(indexSelected++ == selectedCSVIndex)
			{
				color = new Color32( 9, 255, 0, 100);
			}
			else
			{
				color = new Color32(255, 255, 255, 100);
			}
			
			csvGO.GetComponent<Image> ().color = color;
		}
	}

	/// <summary>
	/// The key must name a public instance field of LocaleStrings that accepts a string.
	/// </summary>
	private void LoatToEXPrefab(LocaleStrings localePrefabRef, string csvRowKey, string csvRowValue)
	{								
		var field = localePrefabRef.GetType().GetField(csvRowKey, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public );
		
		field.SetValue(localePrefabRef, csvRowValue);
	}
	
	public void CallCSVPreview()
	{
		uiRootTemp = GameObject.Find("UI Root");
		uiRootTemp.SetActive(false);
	}
	
	void AddCSVToList(FileInfo fileInfo, int csvIndex)
	{
		GameObject csvListTempRef = Instantiate(CsvListTemp);
        csvListTempRef.SetActive(true);
		
		Text	textRef = csvListTempRef.GetComponentInChildren<Text>();
		textRef.text = fileInfo.Name;
		
		Button	buttonRef = csvListTempRef.GetComponent<Button>();
		
		// csvIndex is a parameter, so each listener keeps its own file index.
		buttonRef.onClick.AddListener(() => OnCSVClick(csvIndex));
		
		csvListTempRef.transform.SetParent(CsvListTemp.transform.parent, false);
		csvGOList.Add(csvListTempRef);
	}

	void OnCSVClick(int csvIndex)
	{
		selectedCSVIndex = csvIndex;
		UpdateSelectedList ();
	}
	
	public void OnSelect()
	{
		string fullPath = info[selectedCSVIndex].FullName;
		
		var reader = new CsvFileReader(fullPath);
        var row = new CsvRow();
        languageCode = string.Empty;
        string			dataTemp = string.Empty;

        while (reader.ReadRow(row))
        {
        	if(row.Count >=2) {
	        	// A languageCode row picks the asset later rows write into, so it must come before
	        	// data rows, and its code must be in localeDictTemp.
	        	if(row[0] == "languageCode")
	        	{
	        		languageCode = row[1];
	        		localeStringsRef = globalManager.supportedLocalString_prefabs[localeDictTemp[languageCode]];
	        	}
	        	else
	        	{
	        		dataTemp = row[1];
	        		// Turns an escaped backslash-n into a real newline and a doubled quote into
	        		// one quote.
	        		dataTemp = dataTemp.Replace("\\n", "\n");
	        		dataTemp = dataTemp.Replace("\"\"", "\"");
				 	LoatToEXPrefab(localeStringsRef, row[0], dataTemp);
	        	}
        	}
        	else
        	{
        		// Rows with one cell set the named field to an empty string.
        		LoatToEXPrefab(localeStringsRef, row[0], string.Empty);
        	}
        }
        
        reader.Close();
        CSVSelectorObject.SetActive(false);
        localeStringsRef = localeStringsRef;
        SceneManager.LoadSceneAsync(typeof(OptionsScreen).Name);
	}
	
	public void OnCancel()
	{
		CSVSelectorObject.SetActive(false);
		// uiRootTemp is set only by CallCSVPreview, which must run first.
		uiRootTemp.SetActive(true);
	}
}
