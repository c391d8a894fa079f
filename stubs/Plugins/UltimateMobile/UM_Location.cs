// Stand-in for Ultimate Mobile's UM_Location, not the real plug-in: GetLocale reports this machine's
// culture (country and language codes and names) through OnLocaleLoaded on the frame loop.
using System;
using System.Globalization;
using UnityEngine;

public class UM_Location
{
    public static event Action<UM_LocaleInfo> OnLocaleLoaded = delegate { };

    public static UM_Location Instance { get; } = new UM_Location();

    public void GetLocale()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        RegionInfo region;
        try { region = new RegionInfo(culture.Name); }
        catch (ArgumentException) { region = RegionInfo.CurrentRegion; } // the invariant culture names no country
        UM_LocaleInfo info = new UM_LocaleInfo
        {
            CountryCode = region.TwoLetterISORegionName,
            DisplayCountry = region.NativeName,
            LanguageCode = culture.TwoLetterISOLanguageName,
            DisplayLanguage = culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture ? culture.NativeName : culture.Parent.NativeName,
        };
        Engine.Post(() => OnLocaleLoaded(info));
    }
}

public class UM_LocaleInfo
{
    public string CountryCode;
    public string DisplayCountry;
    public string LanguageCode;
    public string DisplayLanguage;
}
