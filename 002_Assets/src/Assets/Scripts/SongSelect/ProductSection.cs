/*
 * Header row that starts with an empty label and shows the text passed to SetData.
 */
using UnityEngine;

public class ProductSection : MonoBehaviour
{
    public UILabel label;
    public UIStretch backgroundStretch;

    void Awake()
    {
        label.text = string.Empty;
    }

    public void SetData(string label)
    {
        this.label.text = label;
    }
}
