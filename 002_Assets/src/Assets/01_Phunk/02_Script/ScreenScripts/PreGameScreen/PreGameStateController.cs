/*
 * Switches the pre-game panel among the guardian, item and option views. In Start, a serialized
 * State of Guardian, Item or Option opens the guardian view; ComingSoon hides the leaderboard and
 * the default view in favour of the coming-soon view; None only hides the guardian view. Each
 * SetDefault...State method deactivates the other views, highlights its own tab and records a
 * tab-click analytics event.
 */
using UnityEngine;

public class PreGameStateController : MonoBehaviour {

    public enum PreGameState
    {
        None,
        Guardian,
        Item,
        Option,
        ComingSoon
    }

    /// <summary>
    /// Each view has a content object, a tab background and a fade overlay, and SetActiveSprite
    /// shows the overlay only on inactive tabs.
    /// </summary>
    public GameObject DefaultState;
    public GameObject ComingSoonState;
    public GameObject GuardianState;
    public GameObject ItemState;
    public GameObject OptionState;

    public GameObject LeaderBoard;
    public GameObject ItemMenu;

    public UISprite GuardianBG;
    public UISprite ItemBG;
    public UISprite SettingBG;
    public UISprite GuardianBGFade;
    public UISprite ItemBGFade;
    public UISprite SettingBGFade;

    public GameObject ButtonGuardian;
    public GameObject ButtonItem;
    public GameObject ButtonOptions;

    public PreGameState State;

    /// <summary>
    /// Shared by the three setters: whichever runs first clears this flag instead of logging, so
    /// the opening view is not recorded as a click but every later switch is.
    /// </summary>
    private bool isFirstTime = true;
    
    void Start () {
        GuardianState.SetActive(false);
        if (State == PreGameState.Guardian || State == PreGameState.Item || State == PreGameState.Option)
        {
            ComingSoonState.SetActive(false);
            SetDefaultGuardianState();
        }
        else if (State == PreGameState.ComingSoon)
        {
            LeaderBoard.SetActive(false);
            DefaultState.SetActive(false);
            ComingSoonState.SetActive(true);
        }
    }

    public void SetDefaultGuardianState()
    {
        if (!isFirstTime)
            MeldaniaAnalyticsTagManager.TrackEventPreGame("click guardian panel");
        else
            isFirstTime = false;

        State = PreGameState.Guardian;

        // The activeSelf checks only skip calls that would change nothing; deactivating an object
        // that is already inactive gives the same result.
        if(ItemState.activeSelf)
            ItemState.SetActive(false);
        if(OptionState.activeSelf)
            OptionState.SetActive(false);


        // ItemMenu stays visible for the guardian and item views; only the option view hides it.
        ItemMenu.SetActive(true);
        GuardianState.SetActive(true);

        SetActiveSprite(ItemBG, ItemBGFade, false);
        SetActiveSprite(SettingBG, SettingBGFade, false);
        SetActiveSprite(GuardianBG, GuardianBGFade, true);

        ToggleOnButtonUI(ButtonGuardian);
        ToggleOffButtonUI(ButtonItem);
        ToggleOffButtonUI(ButtonOptions);

    }

    public void SetDefaultItemState()
    {
        if (!isFirstTime)
            MeldaniaAnalyticsTagManager.TrackEventPreGame("click item panel");
        else
            isFirstTime = false;

        State = PreGameState.Item;

        if (GuardianState.activeSelf)
            GuardianState.SetActive(false);
        if (OptionState.activeSelf)
            OptionState.SetActive(false);

        ItemMenu.SetActive(true);
        ItemState.SetActive(true);
        SetActiveSprite(ItemBG, ItemBGFade, true);
        SetActiveSprite(SettingBG, SettingBGFade, false);
        SetActiveSprite(GuardianBG, GuardianBGFade, false);

        ToggleOffButtonUI(ButtonGuardian);
        ToggleOnButtonUI(ButtonItem);
        ToggleOffButtonUI(ButtonOptions);

    }

    public void SetDefaultOptionState()
    {
        if (!isFirstTime)
            MeldaniaAnalyticsTagManager.TrackEventPreGame("click option panel");
        else
            isFirstTime = false;

        State = PreGameState.Option;

        if (ItemState.activeSelf)
            ItemState.SetActive(false);
        if (GuardianState.activeSelf)
            GuardianState.SetActive(false);
        if (ItemMenu.activeSelf)
            ItemMenu.SetActive(false);

        OptionState.SetActive(true);
        SetActiveSprite(ItemBG, ItemBGFade, false);
        SetActiveSprite(SettingBG, SettingBGFade, true);
        SetActiveSprite(GuardianBG, GuardianBGFade, false);

        ToggleOffButtonUI(ButtonGuardian);
        ToggleOffButtonUI(ButtonItem);
        ToggleOnButtonUI(ButtonOptions);
    }

    private void ToggleOnButtonUI(GameObject button)
    {
        button.transform.localScale = new Vector3(1, 1, 1);
    }

    private void ToggleOffButtonUI(GameObject button)
    {
        button.transform.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// The active tab gets the blue_bt sprite in white with its fade overlay hidden; an inactive
    /// tab gets the white sprite tinted dark blue (0.21, 0.25, 0.49) with the overlay shown.
    /// </summary>
    private void SetActiveSprite(UISprite sprite, UISprite fade, bool isActive) {

        if (isActive)
        {
            sprite.spriteName = "blue_bt";
            sprite.color = Color.white;
            fade.gameObject.SetActive(false);

        }
        else
        {
            sprite.spriteName = "white";
            sprite.color = new Color(0.21f, 0.25f, 0.49f, 1.0f);
            fade.gameObject.SetActive(true);
        }
    }

}
