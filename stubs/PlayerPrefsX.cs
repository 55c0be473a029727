// Stand-in for the PlayerPrefsX helper (ArrayPrefs2): bools and bool arrays stored through PlayerPrefs
// (a bool as the int 1/0, an array as a string of '1'/'0' characters).
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool SetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, value ? 1 : 0);
        return true;
    }

    public static bool GetBool(string name)
    {
        return PlayerPrefs.GetInt(name, 0) == 1;
    }

    public static bool SetBoolArray(string key, bool[] boolArray)
    {
        PlayerPrefs.SetString(key, new string(boolArray.Select(b => b ? '1' : '0').ToArray()));
        return true;
    }

    public static bool[] GetBoolArray(string key)
    {
        return PlayerPrefs.GetString(key, string.Empty).Select(c => c == '1').ToArray();
    }
}
