/*
 * Shows a quote for six seconds or until a key press, then fades into HomeScreen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartQuoteScreen : MonoBehaviour
{

    public UILabel label;

    bool goHome;
    bool skip;
    // Use this for initialization
    void Start()
    {
        string value = GameVarsTable.Instance.GetValue("StartQuote");
        // A missing or empty StartQuote value leaves the label's existing text.
        if (!string.IsNullOrEmpty(value))
        {
            label.text = value;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown) {
            skip = true;        
        }

        if (!goHome)
        {
            if (Time.timeSinceLevelLoad > 6f || skip)
            {
                // goHome makes the fade start only once.
                goHome = true;
                GoHome();
            }
        }
    }

    void GoHome()
    {
		ScreenFader.FadeIn(3f
			, delegate()
			{
				HomeScreenCross.doInitialize = true;
				SceneManager.LoadScene(typeof(HomeScreen).Name);
			}
		);
    }

}
