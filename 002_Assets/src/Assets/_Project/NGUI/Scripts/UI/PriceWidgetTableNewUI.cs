/*
 * Unity UI variant of the price table. It parses the same JSON price list, spawns a
 * PriceWidgetNewUI for each valid entry directly under its own transform, and runs the same
 * two-frame Update schedule. UpdateUI has an empty body, so no positioning happens here, and Clear
 * only destroys the spawned widgets.
 */
using UnityEngine;

using System.Collections.Generic;

public class PriceWidgetTableNewUI : MonoBehaviour
{
	public PriceWidgetNewUI priceWidgetPrefab;
	private Vector3 originalPos;

	public enum PriceWidgetTableAnchor
	{
		Left,
		Right,
		Center
	}

	void Awake()
	{
	}

	bool needUpdateUI;
	int updateUIRepeat;
	List<PriceWidgetNewUI> widgets = new List<PriceWidgetNewUI>();

	public void Clear()
	{
		foreach (var w in widgets)
		{
			DestroyImmediate(w.gameObject);
		}
		widgets.Clear();
	}

	public void Add(string pricesJsonString)
	{
		var list = MiniJSON.Deserialize(pricesJsonString) as List<object>;
		if (list == null)
			return;

		foreach (var entry in list)
		{
			var dic = entry as Dictionary<string, object>;
			string type = null;
			int? value = null;
			// Only a string "type" and an integer "value" are read, and other keys are ignored.
			// Entries missing either one are skipped before ParseTypeString.
			foreach (var kv in dic)
			{
				if (kv.Key == "type" && kv.Value is string)
				{
					type = kv.Value as string;
				}
				else if (kv.Key == "value" && kv.Value is long)
				{
					value = (int)(long)kv.Value;
				}
			}

			if (string.IsNullOrEmpty(type) || value == null)
				continue;

			ConversionKey conversionKey;
			int? triggers;
			CurrencyHelper.ParseTypeString(type, out conversionKey, out triggers);

			Add(conversionKey, triggers, value.Value);
		}

		needUpdateUI = true;
	}

	void Add(ConversionKey conversionKey, int? triggers, int value)
	{
		AddWidget(conversionKey, triggers, value);
	}

	void Update()
	{
		if (needUpdateUI || updateUIRepeat > 0)
		{
			UpdateUI();

			if (needUpdateUI)
			{
				updateUIRepeat = 2;
			}
			needUpdateUI = false;
			updateUIRepeat--;
		}
	}

	public void UpdateUI()
	{
	}

	void AddWidget(ConversionKey conversionKey, int? triggers, int value)
	{
		var widget = Instantiate(priceWidgetPrefab);
		UIHelper.ChangeLayer(widget.gameObject, gameObject.layer);

		// SetParent keeps the world position by default, so the next lines reset the local
		// position and scale.
		widget.gameObject.transform.SetParent(gameObject.transform);
		widget.gameObject.transform.localPosition = Vector3.zero;
		widget.gameObject.transform.localScale = Vector3.one;

		widget.Setup(conversionKey, triggers, value);

		widgets.Add(widget);
	}
}
