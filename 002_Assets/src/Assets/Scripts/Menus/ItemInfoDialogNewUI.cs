/*
 * Lists the outputs of the conversions handed to SetupItems, one row per distinct display name.
 * Each row is made by filling the shared topic, description and icon fields and then cloning the
 * item template under itemRoot. SetupItems must be called before Start runs; if there is no list,
 * the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ItemInfoDialogNewUI : InfoDialogNewUI
{
    List<string> addedItems = new List<string>();
    public RectTransform item;
    public RectTransform itemRoot;
    public Image itemSprite;
    public Text itemTopic;
    public Text itemDescription;

    /// <summary>
    /// Static, so the list can be set before the dialog exists, and it stays until it is replaced.
    /// </summary>
    public static List<Conversion> conversionList;

    void Start()
    {
        if (conversionList != null)
        {
            foreach (var conversion in conversionList)
            {
                itemTopic.text = CurrencyHelper.GetDisplayName(conversion.Output, false);

                // Ignore duplications.
                if (addedItems.Contains(itemTopic.text)) {
                    continue;
                }
                addedItems.Add(itemTopic.text);

                itemDescription.text = CurrencyHelper.GetDescription(conversion.Output);

                itemSprite.sprite = GlobalManager.instance.GetSprite(CurrencyHelper.GetSpriteName(conversion.Output, conversion.Index));

                RectTransform obj = Instantiate(item);
                obj.transform.SetParent(itemRoot.transform);
                obj.transform.localScale = Vector3.one;
                obj.gameObject.SetActive(true);
            }            
        }
        else
        {
            Destroy(this);
        }
    }

    void AnimateOpenDone()
    {
        // The height covers all rows plus 15-unit gaps between them: rows 100 high and 3 items
        // give 115 × 3 − 15 = 330.
        itemRoot.sizeDelta = new Vector2(itemRoot.sizeDelta.x, (item.sizeDelta.y + 15) * addedItems.Count - 15);
    }

    public static void SetupItems(List<Conversion> list)
    {
        conversionList = list;
    }
}
