// Stand-in for the bl_HUDText plug-in's bl_TestMouseEvent: shows a HUD text over its own object
// through the scene's bl_HUDText (on the GameObject named "HUDText").
using UnityEngine;

public class bl_TestMouseEvent : MonoBehaviour
{
    // Size of the texts it shows.
    private const int TextSize = 30;

    // Shows text over this object, drifting up.
    public void ShowHUDText(string text, Color color)
    {
        GameObject.Find("HUDText").GetComponent<bl_HUDText>().NewText(text, transform, color, TextSize, bl_Guidance.Up);
    }
}
