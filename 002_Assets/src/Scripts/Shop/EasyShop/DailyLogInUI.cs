/*
 * Draws one date tile of the login calendar, with a day number, weekday and month names, a check
 * mark and a today pointer.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Globalization;

public class DailyLogInUI_Date : MonoBehaviour
{
	public UILabel day;
	public UILabel month;
	public GameObject check;
	public NumberDrawer date;
	public GameObject pointer;

	public void SetDate(string dateString)
	{
		DateTime d;
		if (DateTimeLib.TryParseDateString(dateString, out d))
		{
			date.SetNumber(d.Day, 1);
			UpdateDigitPivot();

			// Invariant culture keeps the weekday and month names in English whatever the device
			// locale.
			day.text = d.ToString("dddd", CultureInfo.InvariantCulture);
			month.text = d.ToString("MMMM", CultureInfo.InvariantCulture);
		}

		if (dateString != DateTimeLib.ThapsterDateString)
		{
			pointer.SetActive(false);
		}
    }

	private void UpdateDigitPivot()
	{
		// Centres the digit row: for 2 digits each 20 units wide, x is -20 and y is half a digit's
		// height.
		Vector3 pivot = new Vector3(-(date.currentDigits * date.digitScale.x)*.5f, date.digitScale.y*.5f, 0);
		date.transform.localPosition = pivot;
	}

	public void SetCheckOn()
	{
		check.SetActive(true);
	}
	
	void Awake()
	{
		check.SetActive(false);
	}
	
	void Start()
	{
		UpdateDigitPivot();
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
}
