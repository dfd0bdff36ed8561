/*
 * Steps the global speed multiplier by 0.5 on each toggle and shows it as x with one decimal.
 */
using UnityEngine;

public class SpeedToggle : MonoBehaviour
{
    public UILabel label;

    void Start()
    {
        UpdateLabel();
    }

    public void Toggle()
    {
        var speed = TheGame.Speed_Multiplier;
        speed += 0.5f;
        // 4.0 steps to 4.5, which wraps to 1.0.
        if (speed > 4f) speed = 1f;
        TheGame.Speed_Multiplier = speed;
        UpdateLabel();
    }
    
    public void UpdateLabel()
    {
        label.text = "x"+TheGame.Speed_Multiplier.ToString("0.0");
    }
}
