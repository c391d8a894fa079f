/*
 * Keeps the player's settings and saves each field under its own tag in one encrypted setting.dat
 * file through the ES2 save library. Load reads every tag when saved settings exist. Otherwise it
 * calls Init, which writes the defaults at once.
 */
using UnityEngine;
using System;


public class SettingData  {

    public bool isBGM;
    public bool isSoundFX;
    public bool isBGFX;
    public bool isTuto;
    public DateTime timeAdsOpen;
    public bool isPolicy;
    public bool isReview;

    public string facebookID = string.Empty; 

    public void Save()
    {        
        ES2Save<bool>("isBGM", isBGM);
        ES2Save<bool>("isSoundFX", isSoundFX);
        ES2Save<bool>("isBGFX", isBGFX);
        // Stored as text in the sortable "s" format, which DateTime.Parse in Load reads back.
        ES2Save<string>("timeAdsOpen", timeAdsOpen.ToString("s"));
        ES2Save<bool>("isTuto", isTuto);
        ES2Save<string>("facebookID", facebookID);
        ES2Save<bool>("isPolicy", isPolicy);
        ES2Save<bool>("isReview", isReview);
    }

    public void Load()
    {
        // The settings' own file holds the language tag from the first start on, so a setting's
        // tag tells whether the settings were ever saved.
        if (ES2.Exists("setting.dat?tag=isBGM"))
        {
            isBGM = ES2Load<bool>("isBGM");
            isSoundFX = ES2Load<bool>("isSoundFX");
            isBGFX = ES2Load<bool>("isBGFX");
            isTuto = ES2Load<bool>("isTuto");
            timeAdsOpen = DateTime.Parse(ES2Load<string>("timeAdsOpen"));
            facebookID = ES2Load<string>("facebookID");
            isPolicy = ES2Load<bool>("isPolicy", false);
            isReview = ES2Load<bool>("isReview", false);
        }
        else
        {
            Init();
        }
    }

    /// <summary>
    /// timeAdsOpen is not set here, so it stays at DateTime.MinValue and is saved like any other
    /// value.
    /// </summary>
    public void Init()
    {
        isBGM = true;
        isSoundFX = true;
        isPolicy = false;
        isBGFX = true;
        isTuto = false;
        facebookID = string.Empty;
        isReview = false;

        Save();
    }

    /// <summary>
    /// Builds the same encrypted file URL with a tag query for each value. A missing tag yields
    /// default(T), which is false for bools and null for strings.
    /// </summary>
    static T ES2Load<T>(string tag)
    {
        string url = "setting.dat" + "?encrypt=true" + "&password=" + "YOUR_SAVE_PASSWORD";
        if(tag != null)
        {
            url += "&tag=" + tag;
        }

        if(ES2.Exists(url))
        {
            return ES2.Load<T>(url);
        }

        return default(T);
    }

    static T ES2Load<T>(string tag, T defaultValue)
    {
        string url = "setting.dat" + "?encrypt=true" + "&password=" + "YOUR_SAVE_PASSWORD";
        if (tag != null)
        {
            url += "&tag=" + tag;
        }

        if (ES2.Exists(url))
        {
            return ES2.Load<T>(url);
        }

        return defaultValue;
    }

    /// <summary>
    /// Each call writes a single tag, so Save performs one write per field.
    /// </summary>
    static void ES2Save<T>(string tag, T value)
    {
        string url = "setting.dat" + "?encrypt=true" + "&password=" + "YOUR_SAVE_PASSWORD";
        if (tag != null)
        {
            url += "&tag=" + tag;
        }

        ES2.Save<T>(value, url);
    }

}
