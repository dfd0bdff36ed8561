/*
 * A test screen that sends the text of an input field to SongVotingSearch and fills a content
 * container with one cloned row per result.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestUI_Voting : MonoBehaviour {
    public InputField searchText;
    string keyword;

    public GameObject item;
    public Transform content;

    public void OnClickSearch()
    {
        keyword = searchText.text;

        // A rejected search (empty text or one already running) comes back with null items, which
        // here just clears the list.
        SongVotingSearch.Search(keyword, new System.Action<SongVotingSearchResult>(CallBack));
    }

    void CallBack(SongVotingSearchResult data)
    {
        // Earlier rows are destroyed, but the template object is skipped so it survives to be
        // cloned again.
        foreach (Transform child in content)
        {
            if (child != this.item.transform)
            {
                Destroy(child.gameObject);
            }
        }

        if (data.items == null)
        {
            return;
        }
        if (data.items.Length <= 0)
        {
            return;
        }

        foreach (var item in data.items)
        {
            // Missing title, channel or id fall back to placeholders. The clone is parented with
            // worldPositionStays false, keeping its local layout, and is activated only after its
            // fields are filled.
            var i = GameObject.Instantiate<GameObject>(this.item);
            TestUI_VotingItem l = i.GetComponent<TestUI_VotingItem>();

            l.name.text     = item.snippet.title        ?? "No title name";
            l.channal.text  = item.snippet.channelTitle ?? "No channal name";
            l.id            = item.id.videoId           ?? string.Empty;
            
            l.SetImage(item.snippet.thumbnails.medium.url);

            i.transform.SetParent(content, false);
            i.SetActive(true);
        }
    } 
}
