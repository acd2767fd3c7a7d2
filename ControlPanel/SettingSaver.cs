/*
 * Base class for controls that keep one value in PlayerPrefs under the _settingString key.
 * Subclasses read and write it as a bool, int or string, and every save calls PlayerPrefs.Save at
 * once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingSaver : MonoBehaviour
{
    [SerializeField]
    private string _settingString = "";

    protected bool HasKey()
    {
        return PlayerPrefs.HasKey(_settingString);
    }

    protected bool GetSettingBool()
    {
        // Bools are stored as ints, so any nonzero value reads true and a missing key reads 0,
        // which is false.
        return Convert.ToBoolean(PlayerPrefs.GetInt(_settingString));
    }

    protected int GetSettingInt()
    {
        return PlayerPrefs.GetInt(_settingString);
    }

    protected string GetSettingString()
    {
        return PlayerPrefs.GetString(_settingString);
    }

    protected void SaveSettingBool(bool value)
    {
        PlayerPrefs.SetInt(_settingString, Convert.ToInt32(value));
        PlayerPrefs.Save();
    }

    protected void SaveSettingInt(int value)
    {
        PlayerPrefs.SetInt(_settingString, value);
        PlayerPrefs.Save();
    }

    protected void SaveSettingString(string value)
    {
        PlayerPrefs.SetString(_settingString, value);
        PlayerPrefs.Save();
    }
}
