/*
 * Builds the pre-game guardian panel for the last selected theme and shows exactly one of three
 * states: the guardian list, the egg alone, or the empty state. In the list state, each non-empty
 * cached id fills the next of up to three slots with its model, name, rarity and experience. The
 * visible slots are then laid out centred for one, two or three guardians. The egg widgets inside
 * the list are shown only while the theme is incubating. The touch handlers play a happy animation
 * and sound on one slot and record an analytics event with its displayed name.
 */
using UnityEngine;

public class GuardiansPreGameManager : MonoBehaviour
{
	public GameObject GuardianListState, EggState, EmptyState;
	
	//Guardian Objects
	public GameObject GuardianA, GuardianB, GuardianC;
	//Guardian Name Labels
	public UILabel GuardianNameA, GuardianNameB, GuardianNameC;
	private GuardianRenderer GuardianRendererA, GuardianRendererB, GuardianRendererC;
	private GuardianExpWidget GuardianExpWidgetA, GuardianExpWidgetB, GuardianExpWidgetC;
	private RarityStarWidget RarityStarWidgetA, RarityStarWidgetB, RarityStarWidgetC;
	
	//Guardians Position
	public Transform PositionLeft, PositionMiddleLeft, PositionMiddle, PositionMiddleRight, PositionRight;

	void Start()
	{
		// Deactivating here does not stop the rest of Start; the component lookups and SetupState
		// still run.
		gameObject.SetActive(false);
		
		GuardianRendererA = GuardianA.GetComponentInChildren<GuardianRenderer>(); 
		GuardianExpWidgetA = GuardianA.GetComponentInChildren<GuardianExpWidget>();
		RarityStarWidgetA = GuardianA.GetComponentInChildren<RarityStarWidget>();
		
		GuardianRendererB = GuardianB.GetComponentInChildren<GuardianRenderer>(); 
		GuardianExpWidgetB = GuardianB.GetComponentInChildren<GuardianExpWidget>();
		RarityStarWidgetB = GuardianB.GetComponentInChildren<RarityStarWidget>();
		
		GuardianRendererC = GuardianC.GetComponentInChildren<GuardianRenderer>(); 
		GuardianExpWidgetC = GuardianC.GetComponentInChildren<GuardianExpWidget>();
		RarityStarWidgetC = GuardianC.GetComponentInChildren<RarityStarWidget>();
		
		SetupState();
	}
	
	/// <summary>
	/// Public and can run again, so each branch sets all three state objects explicitly rather than
	/// relying on what an earlier call left active.
	/// </summary>
	public void SetupState()
	{
		string[] guardianInstanceIds = GuardianOrderCache.Get(UserTheme.LastSelectedTheme, true);
		if(guardianInstanceIds.Length > 0)
		{
			int loop = 0;
			for(int i = 0; i < guardianInstanceIds.Length; i++)
			{
				if(!string.IsNullOrEmpty(guardianInstanceIds[i]))
				{
					GuardianInstance guardianInstance = GuardianInstance.Get(guardianInstanceIds[i]);
					switch(loop)
					{
						case 0:
							GuardianRendererA.SetGuardianId(guardianInstance.GuardianId);
							GuardianNameA.text = guardianInstance.Name;
							RarityStarWidgetA.Set(guardianInstance.Rarity);
							GuardianExpWidgetA.Set(guardianInstance);
							GuardianA.gameObject.SetActive(true);
							break;
						case 1:
							GuardianRendererB.SetGuardianId(guardianInstance.GuardianId);
							GuardianNameB.text = guardianInstance.Name;
							RarityStarWidgetB.Set(guardianInstance.Rarity);
							GuardianExpWidgetB.Set(guardianInstance);
							GuardianB.gameObject.SetActive(true);
							break;
						case 2:
							GuardianRendererC.SetGuardianId(guardianInstance.GuardianId);
							GuardianNameC.text = guardianInstance.Name;
							RarityStarWidgetC.Set(guardianInstance.Rarity);
							GuardianExpWidgetC.Set(guardianInstance);
							GuardianC.gameObject.SetActive(true);
							break;
					}
					
					loop ++;
				}
			}
			
			// Ids existed but all were empty, so this falls back to the empty state even when the
			// theme is incubating.
			if(loop == 0) // no guardian to display
			{
				GuardianListState.SetActive(false);
				EggState.SetActive(false);
				EmptyState.SetActive(true);
			}
			
			else
			{
				GuardianListState.SetActive(true);
				EggState.SetActive(false);
				EmptyState.SetActive(false);
			}
			
			// reposition the guardian
			if(loop == 1)
			{
				// With one guardian, it sits in the middle and B and C are hidden in case an
				// earlier call showed them. With two, they are split around the middle. Otherwise
				// left, middle and right are used, and that branch also runs when loop is 0.
				GuardianA.transform.localPosition = PositionMiddle.localPosition;
				GuardianB.gameObject.SetActive(false);
				GuardianC.gameObject.SetActive(false);
			}
			
			else if(loop == 2)
			{
				GuardianA.transform.localPosition = PositionMiddleLeft.localPosition;
				GuardianB.transform.localPosition = PositionMiddleRight.localPosition;
				GuardianC.gameObject.SetActive(false);
			}
			
			else
			{
				GuardianA.transform.localPosition = PositionLeft.localPosition;
				GuardianB.transform.localPosition = PositionMiddle.localPosition;
				GuardianC.transform.localPosition = PositionRight.localPosition;
			}
			
			bool isIncubating = Theme.Get(UserTheme.LastSelectedTheme).IsIncubating;
			// includeInactive is true so the egg widgets are found even after a previous call hid
			// them below.
			GuardianEggWidget guardianEggWidget = GuardianListState.GetComponentInChildren<GuardianEggWidget>(true);
			GuardianEggExpWidget guardianEggExpWidget = GuardianListState.GetComponentInChildren<GuardianEggExpWidget>(true);
			if(isIncubating)
			{
				Theme theme = Theme.Get(UserTheme.LastSelectedTheme);
				guardianEggWidget.Set(theme.IncubatingEgg.Value);
				guardianEggExpWidget.Setup(theme);
			}
			
			// Runs whether or not the theme is incubating, so a widget shown for an earlier
			// incubation is hidden again.
			guardianEggWidget.gameObject.SetActive(isIncubating);
			guardianEggExpWidget.gameObject.SetActive(isIncubating);
		}
		
		else if(Theme.Get(UserTheme.LastSelectedTheme).IsIncubating) // egg state
		{
			GuardianListState.SetActive(false);
			EggState.SetActive(true);
			EmptyState.SetActive(false);
			
			Theme theme = Theme.Get(UserTheme.LastSelectedTheme);
			EggState.GetComponentInChildren<GuardianEggWidget>().Set(theme.IncubatingEgg.Value);
			EggState.GetComponentInChildren<GuardianEggExpWidget>().Setup(theme); 
		}
		
		else // empty state
		{
			GuardianListState.SetActive(false);
			EggState.SetActive(false);
			EmptyState.SetActive(true);
		}
	}

	//Grant Touch Animation for Each Guardian
	private void TouchGuardianA()
	{
		// Null until Start has looked it up. GuardianNameA.text holds the name that was shown, so
		// the analytics event records the displayed name rather than the id.
		if(GuardianRendererA != null)
		{
			MeldaniaAnalyticsTagManager.TrackEventGuardian("touch", GuardianNameA.text);
			GuardianRendererA.AnimateHappy();
			GuardianRendererA.PlaySound();
		}
	}
	
	private void TouchGuardianB()
	{
		if(GuardianRendererB != null)
		{
			MeldaniaAnalyticsTagManager.TrackEventGuardian("touch", GuardianNameB.text);
			GuardianRendererB.AnimateHappy();
			GuardianRendererB.PlaySound();
		}
	}
	
	private void TouchGuardianC()
	{
		if(GuardianRendererC != null)
		{
			MeldaniaAnalyticsTagManager.TrackEventGuardian("touch", GuardianNameC.text);
			GuardianRendererC.AnimateHappy();
			GuardianRendererC.PlaySound();
		}
	}
}
