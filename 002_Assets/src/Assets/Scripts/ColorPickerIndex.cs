// A column or row of the colour plate (GlobalManager.colorPlate), in plate order.
public enum ColorPickerIndex
{
    A,
    A0,
    B,
    C,
    D,
    G,
    H,
    DefaultFont,
    X5_Font,
    SpeedX5
}
