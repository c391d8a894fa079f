/*
 * Localizes a UI Text. Static members load a JSON string table and per-language fonts once, then
 * pick the current language from a saved setting or else from the system language. They also
 * answer lookups by tag and language code. When enabled, each component writes its tag's string
 * into the Text on its object. It then picks font and size from its own per-language overrides,
 * the language defaults or a shared fallback font, and can shrink its X scale so the text fits its
 * rect. GetLocalText, GetLanguageText and SetLocalizationText load the table first if needed, but
 * GetFont does not, so it needs an earlier load.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System;

public class TextLocalization : MonoBehaviour
{

    /// <summary>
    /// Values index codeLanguage and defaultLocalizationNodes, and MAX is their length (3). The
    /// member names double as the JSON column keys.
    /// </summary>
    public enum LANGUAGE_CODE
    {
        EN = 0,
        KR = 1,
        JP = 2,
        MAX
    }

    /// <summary>
    /// Enum names as strings, filled in LoadLanguage; for example, index 1 holds "KR".
    /// </summary>
    static string[] codeLanguage = null;

    /// <summary>
    /// A null font, a fontSize of 0 or a fontSizeRevise of 0 each count as not set, and the next
    /// fallback is used.
    /// </summary>
    [Serializable]
    public struct LocalNode
    {
        public LANGUAGE_CODE codeLanguage;
        public Font font;
        public int fontSize;
        public float fontSizeRevise;
    }

    public static LocalNode[] defaultLocalizationNodes = null;

    /// <summary>
    /// The "LANGUAGE" object of Data/language. Each tag maps to an object keyed by language code.
    /// </summary>
    private static JsonData localizationTextJson = null;

    public static LANGUAGE_CODE curLanguage;

    static bool isLoaded = false;
    static Font defaultFont = null;

    [HideInInspector]
    public bool isResize = false;

    [HideInInspector]
    public float initScaleX = 0f;
    [HideInInspector]
    public float initScaleY = 0f;

    [HideInInspector]
    public string strKey = null;

    public static string GetLocalText(string tag)
    {
        if(isLoaded==false)
        {
            LoadLanguage();
        }

        // A null or empty tag returns an empty string before the table is read; an unknown tag
        // also returns empty.
        if (tag == null || tag.CompareTo(string.Empty) == 0)
            return string.Empty;

        if (localizationTextJson.Keys.Contains(tag))
        {
            // For example, with curLanguage JP, codeLanguage[2] is "JP", so this reads
            // localizationTextJson[tag]["JP"].
            return (string)localizationTextJson[tag][codeLanguage[(int)curLanguage]];
        }

        return string.Empty;
    }

    public static Font GetFont()
    {
        // defaultLocalizationNodes is only created by LoadLanguage, so this needs a prior load.
        if(defaultLocalizationNodes[(int)curLanguage].font!=null)
        {
            return defaultLocalizationNodes[(int)curLanguage].font;
        }

        return defaultFont;
    }

    public static LANGUAGE_CODE GetCurLanguage()
    {
        return curLanguage;
    }

    public static void SetCurLanguage(LANGUAGE_CODE language)
    {
        curLanguage = language;

        string path = "setting.dat?tag=curLanguage";
        // The choice is saved right away as an int under the same path that LoadLanguage reads.
        ES2.Save((int)curLanguage, path);
    }

    public static string GetLanguageText(LANGUAGE_CODE language)
    {
        if(isLoaded==false)
        {
            LoadLanguage();
        }

        if (localizationTextJson.Keys.Contains("LANGUAGE_NAME"))
        {
            // Reads the display name from the column of the requested language, not the current
            // one.
            return (string)localizationTextJson["LANGUAGE_NAME"][codeLanguage[(int)language]];
        }

        return string.Empty;
    }

    public static void ReLoadLanguageData()
    {
        // Loads only when no table is present; an already loaded table is left as it is.
        if(localizationTextJson==null)
        {
            LoadLanguage();
            return;
        }
    }

    public static void LoadLanguage()
    {
        // Because the arrays below are rebuilt, each reload resets every node's fontSize and
        // fontSizeRevise to 0. isLoaded is set only at the end.
        localizationTextJson = JsonIO.getFileToJsonData("Data/language")["LANGUAGE"];

        codeLanguage = new string[(int)LANGUAGE_CODE.MAX];
        defaultLocalizationNodes = new LocalNode[(int)LANGUAGE_CODE.MAX];
        for (int i = 0; i < (int)LANGUAGE_CODE.MAX; ++i)
        {
            codeLanguage[i] = ((LANGUAGE_CODE)(i)).ToString();
            defaultLocalizationNodes[i].codeLanguage = (LANGUAGE_CODE)(i);
        }

        // EN and KR share the same font that also serves as the fallback, and JP gets its own.
        defaultFont = Resources.Load<Font>("Fonts/jua");
        defaultLocalizationNodes[(int)LANGUAGE_CODE.EN].font = Resources.Load<Font>("Fonts/jua");
        defaultLocalizationNodes[(int)LANGUAGE_CODE.KR].font = Resources.Load<Font>("Fonts/jua");
        defaultLocalizationNodes[(int)LANGUAGE_CODE.JP].font = Resources.Load<Font>("Fonts/Meiryo");

        string path = "setting.dat?tag=curLanguage";
        // On first run the system language is mapped: Korean to KR, Japanese to JP, and anything
        // else to EN. SetCurLanguage already saves, so the save below writes the same value again.
        if (!ES2.Exists(path))
        {
            switch(Application.systemLanguage)
            {
                case SystemLanguage.Korean:
                    {
                        SetCurLanguage(LANGUAGE_CODE.KR);
                    }
                    break;

                case SystemLanguage.Japanese:
                    {
                        SetCurLanguage(LANGUAGE_CODE.JP);
                    }
                    break;

                default:
                    {
                        SetCurLanguage(LANGUAGE_CODE.EN);
                    }
                    break;
            }
            
            ES2.Save((int)curLanguage, path);
        }
        else
        {
            // Later runs take the stored int as the language code.
            curLanguage = (LANGUAGE_CODE)ES2.Load<int>(path);
        }

        isLoaded = true;
    }
	public void OnEnable ()
	{
        // The text is set before resizing so that preferredWidth measures the localized string.
        SetLocalizationText();
        ReSizeFromRect();
    }

    private void ReSizeFromRect()
    {
        // Needs isResize set and a RectTransform, and expects a Text component on the same object.
        // Only the X scale is changed.
        if (!isResize)
            return;

        Text fText = gameObject.GetComponent<Text>();
        RectTransform rTrans = gameObject.GetComponent<RectTransform>();
        if (rTrans == null)
            return;

        // Letting text overflow vertically keeps height from limiting the layout; the fit check
        // compares widths only.
        fText.verticalOverflow = VerticalWrapMode.Overflow;
        float width = fText.preferredWidth;
        float rWidth = rTrans.rect.size.x;

        if (initScaleX == 0)
            initScaleX = rTrans.localScale.x;

        if (initScaleY == 0)
            initScaleY = rTrans.localScale.y;

        if (rWidth < width)
        {
            // Example: a rect 200 wide with text preferring 250 gives ratio 0.8, so X scale
            // becomes initScaleX times 0.8. Text that fits gets initScaleX back.
            float ratio = (rWidth / width);
            rTrans.localScale = new Vector3(initScaleX * ratio, rTrans.localScale.y, rTrans.localScale.z);
        }
        else
        {
            rTrans.localScale = new Vector3(initScaleX, rTrans.localScale.y, rTrans.localScale.z);
        }
    }

    [HideInInspector]
    public LocalNode[] specialConfig;
    
    /// <summary>
    /// Font priority is the matching override's font, then the language default, then defaultFont.
    /// A fixed fontSize override replaces the size, and then one multiplier is applied: the
    /// override's own if set, otherwise the language default's.
    /// </summary>
    public void SetLocalizationText()
    {
        if(isLoaded==false)
        {
            LoadLanguage();
        }

        Text text = gameObject.GetComponent<Text>();
        if (strKey == null || text == null)
            return;

        if (strKey.CompareTo(string.Empty) != 0)
        {
            text.text = GetLocalText(strKey);
        }

        if (text != null)
        {
            int localIndex = (int)GetCurLanguage();

            int i = 0;
            if(specialConfig!=null)
            {
                for (; i < specialConfig.Length; ++i)
                {
                    if ((int)specialConfig[i].codeLanguage == localIndex)
                    {
                        if (specialConfig[i].font != null)
                        {
                            text.font = specialConfig[i].font;
                        }
                        else if (defaultLocalizationNodes[localIndex].font != null)
                        {
                            text.font = defaultLocalizationNodes[localIndex].font;
                        }
                        else
                        {
                            text.font = defaultFont;
                        }

                        if (specialConfig[i].fontSize > 0)
                        {
                            text.fontSize = specialConfig[i].fontSize;
                        }

                        if (specialConfig[i].fontSizeRevise > 0.0f)
                        {
                            // The cast truncates: a size of 30 with a multiplier of 0.85 gives
                            // 25.5, which becomes 25. The multiplier scales whatever size the Text
                            // has now. Without a fixed fontSize override, each later call scales
                            // the size again.
                            text.fontSize = (int)(text.fontSize* specialConfig[i].fontSizeRevise);
                        }
                        else if(defaultLocalizationNodes[localIndex].fontSizeRevise>0.0f)
                        {
                            text.fontSize = (int)(text.fontSize * defaultLocalizationNodes[localIndex].fontSizeRevise);
                        }

                        break;
                    }
                }

                // The loop ran to the end without a break, so no override matches, and the same
                // defaults as the branch without specialConfig apply.
                if (i == specialConfig.Length)
                {
                    if (defaultLocalizationNodes[localIndex].font != null)
                    {
                        text.font = defaultLocalizationNodes[localIndex].font;
                    }
                    else
                    {
                        text.font = defaultFont;
                    }

                    if (defaultLocalizationNodes[localIndex].fontSizeRevise > 0.0f)
                    {
                        text.fontSize = (int)(text.fontSize * defaultLocalizationNodes[localIndex].fontSizeRevise);
                    }
                }
            }
            else
            {
                if (defaultLocalizationNodes[localIndex].font != null)
                {
                    text.font = defaultLocalizationNodes[localIndex].font;
                }
                else
                {
                    text.font = defaultFont;
                }

                if (defaultLocalizationNodes[localIndex].fontSizeRevise > 0.0f)
                {
                    text.fontSize = (int)(text.fontSize * defaultLocalizationNodes[localIndex].fontSizeRevise);
                }
            }
        }
    }
}
