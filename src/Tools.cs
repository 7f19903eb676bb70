/*
 * Static helpers for screen size, boolean preferences stored as ints, 0–255 colours, UI rect
 * bounds, card label formatting and rank comparison against Const.RANKS. The class derives from
 * MonoBehaviour, but every member here is static and keeps no state.
 */
using UnityEngine;
using System;

public class Tools : MonoBehaviour { 
    

    /// <summary>
    /// Divides the pixel diagonal by dpi. For example, 1080×1920 gives sqrt(4852800) ≈ 2203 px,
    /// which at 440 dpi is about 5.0 inches. A dpi of 0 gives infinity in float division.
    /// </summary>
    static public float screenInch() {
        var ws = Screen.width*Screen.width;
        var hs = Screen.height*Screen.height;
        return Mathf.Sqrt(ws + hs) / Screen.dpi;
    }

    static public void SetBoolPlayerPref(string key, bool state) {
      
        if (state) PlayerPrefs.SetInt(key, 1);
        else PlayerPrefs.SetInt(key, 0);
    }

    /// <summary>
    /// Only a stored 1 reads as true. A missing key returns PlayerPrefs' default of 0 and so reads
    /// as false.
    /// </summary>
    static public bool GetBoolPlayerPref(string key) {

        if (PlayerPrefs.GetInt(key) == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Divides each channel by 255, so 255 maps to 1 and 128 to about 0.502. Values outside 0–255
    /// are not clamped.
    /// </summary>
    static public Color ConvertColor(int r, int g, int b, int a)
    {
        return new Color((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f, (float)a / 255.0f);
    }

    /// <summary>
    /// Scales the local rect size by lossyScale and treats the world position as the rect's centre.
    /// </summary>
    static public Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        return new Rect((Vector2)transform.position - (size * 0.5f), size);
    }

    /// <summary>
    /// WX is replaced before R, B and X so that its letters survive as a pair. Replacements are
    /// case-sensitive and the inserted tags are lowercase, so later passes leave them alone. For
    /// example, "TH" becomes "10♥".
    /// </summary>
    static public string CardIndexToText(string index)
    {
        index = index.Replace("WX", "★<color=red>★</color>");
        index = index.Replace("R", "<color=red>★</color>");
        index = index.Replace("B", "★");
        index = index.Replace("X", "");
        index = index.Replace("T", "10");
        index = index.Replace("S", "♠");
        index = index.Replace("C", "♣");
        index = index.Replace("D", "♦");
        index = index.Replace("H", "♥");

        return index;
    }

    /// <summary>
    /// A lower index in Const.RANKS counts as higher. A rank missing from the array gets index -1,
    /// so a missing comparedRank beats any listed baseRank.
    /// </summary>
    static public bool IsRankHigher(string baseRank, string comparedRank){

        if (Array.IndexOf(Const.RANKS, comparedRank) < Array.IndexOf(Const.RANKS, baseRank))
            return true;
        return false;
    }
}
