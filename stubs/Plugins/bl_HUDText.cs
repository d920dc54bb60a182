// Stand-in for the bl_HUDText plug-in's bl_HUDText and bl_Guidance: shows floating texts at transforms,
// drifting in a direction. The stand-in records each text (with its position, colour, size and
// direction) and logs it.
using System.Collections.Generic;
using UnityEngine;

public class bl_HUDText : MonoBehaviour
{
    // One text shown by NewText.
    public class Entry
    {
        public string text;
        public Vector3 position;
        public Color color;
        public int size;
        public bl_Guidance guidance;
    }

    // Every text shown by this component, oldest first (readable by tests).
    public List<Entry> texts = new List<Entry>();

    // Shows text at the transform's current position.
    public void NewText(string text, Transform trans, Color color, int size, bl_Guidance guidance)
    {
        Entry entry = new Entry();
        entry.text = text;
        entry.position = trans.position;
        entry.color = color;
        entry.size = size;
        entry.guidance = guidance;
        texts.Add(entry);
        Debug.Log("HUD text \"" + text + "\" at " + entry.position + " (size " + size + ", " + guidance + ")");
    }
}

// Direction a floating text drifts in.
public enum bl_Guidance
{
    Up
}
