using System;
using UnityEngine;

// Picks the UI colours from the colour plate (GlobalManager.colorPlate): a grid of cells, one column and one row
// for each ColorPickerIndex.
public static class ColorPicker
{
    static readonly int cells = Enum.GetValues(typeof(ColorPickerIndex)).Length;

    // The colour of the cell (column, row), opaque unless useAlpha keeps the plate's alpha.
    public static Color GetColor(ColorPickerIndex column, ColorPickerIndex row, bool useAlpha = false)
    {
        Texture2D plate = GlobalManager.instance.colorPlate;
        int x = (int)((((int)column) + 0.5f) * plate.width / cells);
        int y = plate.height - 1 - (int)((((int)row) + 0.5f) * plate.height / cells);
        Color color = plate.GetPixel(x, y);
        if (!useAlpha)
        {
            color.a = 1f;
        }
        return color;
    }
}
