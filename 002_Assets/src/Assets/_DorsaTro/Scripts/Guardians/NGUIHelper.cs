using UnityEngine;

/// <summary>
/// Helpers over NGUI widgets.
/// </summary>
public static class NGUIHelper
{
    /// <summary>
    /// Sets the colour of every widget under the object.
    /// </summary>
    public static void SetColorAllChildrenWidgets(GameObject root, Color color)
    {
        foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>(true))
        {
            widget.color = color;
        }
    }
}
