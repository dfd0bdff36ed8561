using UnityEngine.UI;

// A row of songs that scrolls sideways inside the vertical list of rows (OtherScrollRect), which keeps the vertical scroll.
public class SecondScrollRect : ScrollRect
{
    public ScrollRect OtherScrollRect;

    public void Apply()
    {
        horizontal = true;
        vertical = false;
        OtherScrollRect.horizontal = false;
        OtherScrollRect.vertical = true;
    }
}
