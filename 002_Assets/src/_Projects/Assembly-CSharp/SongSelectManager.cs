/*
 * Controls the song selection screen: it binds its canvas to the UI camera, switches between a
 * grid and a list of songs, and handles the buttons that leave the screen. Navigation buttons play
 * a sound, start a three-second ScreenFader fade, and load the target scene asynchronously in the
 * fade's callback. The shop and daily login buttons open dialogs over this screen instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;



public class SongSelectManager : MonoBehaviour
{
    public SongSelectGridView gridView;
    public SongSelectListView listView;
    public Toggle viewToggle;
	public GameObject dailyRewardButton;
	public GameObject dailyRewardButtonForTutorial;
	public GameObject dailyRewardDescriptionForTutorial;
	public GameObject tutorialPanel;

    private SongSelectView currentView;


    void Awake()
    {
        // Only the first object tagged uGUICamera is used; with none, the canvas keeps its own
        // camera setting. This path needs a Canvas on the same GameObject.
        GameObject[] uiCameraObjectArray = GameObject.FindGameObjectsWithTag("uGUICamera");
        Canvas canvas = GetComponent<Canvas>();
        if (uiCameraObjectArray.Length > 0)
        {
            Camera uiCamera = uiCameraObjectArray[0].GetComponent<Camera>();
            canvas.worldCamera = uiCamera;
            canvas.sortingLayerName = "UI";
        }
		// Without a connection, both daily reward buttons and the tutorial description are hidden.
		if (!FacebookConnect2.IsConnected) {
			dailyRewardButton.SetActive (false);
			dailyRewardButtonForTutorial.SetActive (false);
			dailyRewardDescriptionForTutorial.SetActive (false);
		}
    }
    // Use this for initialization
    void Start()
    {
		// The screen always opens in list view, whatever view was used before.
		currentView = SongSelectView.List;

        viewToggle.isOn = (currentView == SongSelectView.List);
        Refresh();
    }




    /// <summary>
    /// Exactly one view is visible after each call; the list view is shown with a null argument.
    /// </summary>
    void Refresh()
    {
        switch (currentView)
        {
            case SongSelectView.Grid:
                gridView.Show();
                listView.Hide();
                break;
            case SongSelectView.List:
                gridView.Hide();
                listView.Show(null);
                break;
        }
    }

	/// <summary>
	/// Receives the view toggle's state: on means list, off means grid.
	/// </summary>
	public void ChangeViewType(bool isOn)
    {
		GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        if (isOn)
        {
            currentView = SongSelectView.List;
        }
        else
        {
            currentView = SongSelectView.Grid;
        }

        Refresh();
    }
    #region back
    public void ClickBack()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
        // The scene is loaded only after the fade completes, and the name must match a scene in
        // the build settings.
        ScreenFader.FadeIn(3f
        , delegate()
        {
			SceneManager.LoadSceneAsync("HomeScreen");
        }
        );
    }
    #endregion

    #region profile
    public void OnClickProfile()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ScreenFader.FadeIn(3f
        , delegate()
        {
			SceneManager.LoadSceneAsync("ProfileScreen");
        }
        );
    }
    #endregion profile

    #region shop
    public void OnClickShop()
    {

        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonShop);

        ShopDialogNewUI.Show(EasyShopType.VIP, null);
    }
    #endregion shop

    #region setting
    public void OnClickSetting()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ScreenFader.FadeIn(3f
        , delegate()
        {
			SceneManager.LoadSceneAsync("OptionsScreen");
        }
        );
    }
    #endregion setting

    #region search
    public void OnClickSearch()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        ScreenFader.FadeIn(3f
        , delegate()
        {
			SceneManager.LoadSceneAsync("SearchSong");
        }
        );
    }
    #endregion search

    public void DailyLoginClick()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
        DailyLoginDialogNewUI.Show(null);

    }
}
