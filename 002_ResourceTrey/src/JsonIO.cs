/*
 * JSON helpers built on LitJson. The parsing methods turn text or a TextAsset into JsonData,
 * returning null for null text or a missing asset. The get*Value methods read one key from a
 * parsed object and fall back to a default when the key is absent, null or of the wrong kind. The
 * writer methods build pretty-printed text with JsonWriter, and SaveJsonString stores it as a
 * .json file under persistentDataPath through FileIO.
 */
using UnityEngine;

using System.IO;

using LitJson;
using System;
using ResourceTrey;

public class JsonIO
{
  /// <summary>
  /// Only null text is handled here; empty or malformed text goes straight to JsonMapper.
  /// </summary>
  static public JsonData StringToJson ( string text )
  {
    if ( text == null )
    {
      return null;
    }
    return JsonMapper.ToObject ( text );
  }

  static public bool SaveJsonString( string _path, string _filename, string _jsonString )
  {
    return FileIO.SaveTextFile ( _path, _filename, _jsonString, ".json" );
  }


  /// <summary>
  /// Writes {propertyName: {key: value, ...}}. Each key must be a boxed string and each value a
  /// boxed int, or the casts throw, and keys needs at least as many entries as values. Example:
  /// keys ["a","b"] with values [1,2] give "a": 1 and "b": 2 under propertyName.
  /// </summary>
  public static string MakeIntArrayToJson ( object[] keys, object[] values, string propertyName )
  {
    JsonWriter jsonWriter = new JsonWriter ();
    jsonWriter.PrettyPrint = true;
    jsonWriter.WriteObjectStart ();
    jsonWriter.WritePropertyName ( propertyName );
    jsonWriter.WriteObjectStart ();
    
    for ( int i = 0; i < values.Length; i++ )
    {
      jsonWriter.WritePropertyName ( (string) keys[ i ]);
      jsonWriter.Write ( ( int ) values[ i ] );
    }

    jsonWriter.WriteObjectEnd ();
    jsonWriter.WriteObjectEnd ();

    return jsonWriter.TextWriter.ToString ();
  }

  /// <summary>
  /// The same wrapper around a plain array: values [3, 5] under "ids" give {"ids": [3, 5]}.
  /// </summary>
  public static string MakeIntArrayToJson ( object[] values, string propertyName )
  {
    JsonWriter jsonWriter = new JsonWriter ();
    jsonWriter.PrettyPrint = true;
    jsonWriter.WriteObjectStart ();
    jsonWriter.WritePropertyName ( propertyName );
    jsonWriter.WriteArrayStart ();

    for ( int i = 0; i < values.Length; i++ )
    {
      jsonWriter.Write ( ( int ) values[ i ] );
    }

    jsonWriter.WriteArrayEnd ();
    jsonWriter.WriteObjectEnd ();

    return jsonWriter.TextWriter.ToString ();
  }


  /// <summary>
  /// Reads the array form back into int[], and a missing property gives null. Each element is
  /// parsed from its text, so a non-integer element throws FormatException.
  /// </summary>
  public static int[] MakeJsonToIntArray(string jsonString, string propertyName)
  {
    JsonData jsonData = getTextToJsonData(jsonString);

    if ( jsonData == null )
    {
      return null;
    }

    JsonData jsonDataArray = JsonIO.getJsonData(jsonData, propertyName);

    if(jsonDataArray != null)
    {

      int[] data = new int[ jsonDataArray.Count ];

      for(int i=0;i<jsonDataArray.Count;i++)
      {
        data[i] = int.Parse( jsonDataArray[i].ToString());
      }

      return data;
    }

    return null;
  }


  public static JsonData getFileToJsonData(string path)
  {
    TextAsset jsonTextAsset = ResourceTrey.ResourceTrey.Load<TextAsset>(path);

    if(jsonTextAsset == null)
    {
      return null;
    }

    JsonReader reader = new JsonReader(jsonTextAsset.text);
    return JsonMapper.ToObject(reader);
  }

  public static JsonData getTextAssetToJsonData(TextAsset jsonTextAsset)
  {
    if (jsonTextAsset == null)
    {
      return null;
    }

    JsonReader reader = new JsonReader(jsonTextAsset.text);
    return JsonMapper.ToObject(reader);
  }


  public static JsonData getTextToJsonData(string text)
  {
    JsonReader reader = new JsonReader(text);
    return JsonMapper.ToObject(reader);
  }



  /// <summary>
  /// Only a present, non-null string value counts; a number under the key returns defaultValue
  /// rather than its text.
  /// </summary>
  public static string getStringValue(JsonData json, string key, string defaultValue = "")
  {
    if(json.Keys.Contains(key) && json[key] != null && json[key].IsString)
    {
      return json[key].ToString();
    }

    return defaultValue;
  }

  /// <summary>
  /// Requires IsInt, so a value stored as long or double returns defaultValue.
  /// </summary>
  public static int getIntValue(JsonData json, string key, int defaultValue = 0)
  {
    if(json.Keys.Contains(key) && json[key] != null && json[key].IsInt)
    {
      return int.Parse(json[key].ToString());
    }


    return defaultValue;
  }

  /// <summary>
  /// There is no type check: the value's text is parsed, so a string of digits also works and
  /// anything non-numeric throws.
  /// </summary>
  public static long getLongValue(JsonData json, string key, long defaultValue = 0)
  {
    if(json.Keys.Contains(key) && json[key] != null)
    {
      return long.Parse(json[key].ToString());
    }


    return defaultValue;
  }

  public static bool getBoolValue(JsonData json, string key, bool defaultValue = false)
  {
    if(json.Keys.Contains(key) && json[key] != null && json[key].IsBoolean)
    {
      return bool.Parse(json[key].ToString());
    }

    return defaultValue;
  }

  /// <summary>
  /// Example: 3 is stored as an int and goes through int.Parse to 3f, while 0.3 is a double and is
  /// parsed to 0.3f.
  /// </summary>
  public static float getFloatValue(JsonData json, string key, float defaultValue = 0.0f)
  {
    if(json.Keys.Contains(key) && json[key] != null)
    {
      if ( json[ key ].IsDouble ) // 값이 0.3f 이런 float인 경우 float로 처리하지 않고 double 로 체크함. double의 경우 float로 강제처리
      {
        return float.Parse ( json[ key ].ToString () );
      }else
      {
        return int.Parse ( json[ key ].ToString () );
      }
    }

    return defaultValue;
  }

	/// <summary>
	/// Callers get null both for an absent key and for a null stored under it.
	/// </summary>
	public static JsonData getJsonData( JsonData json, string key )
	{
		if( json.Keys.Contains( key ) && json[ key ] != null ) 
		{
			return json[key];
		}
		return null;
	}

    /// <summary>
    /// Writes a property name and then its value, so it must be called between WriteObjectStart and
    /// WriteObjectEnd.
    /// </summary>
    public static void WriteKeyValue(JsonWriter writer, string key, string value)
    {
        writer.WritePropertyName(key);
        writer.Write(value);
    }

    public static void WriteKeyValue(JsonWriter writer, string key, bool value)
    {
        writer.WritePropertyName(key);
        writer.Write(value);
    }

    public static void WriteKeyValue(JsonWriter writer, string key, int value)
    {
        writer.WritePropertyName(key);
        writer.Write(value);
    }
}
