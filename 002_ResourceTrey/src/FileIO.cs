/*
 * File helpers for binary and text persistence. The binary methods serialize any object with
 * BinaryFormatter and return default(T) when the file is missing, and the lowercase
 * saveBinary/loadBinary pair works directly under Application.persistentDataPath. The text methods
 * write and read UTF-8 through SaveFileStream and loadFileStream, which report failure as false or
 * null. LoadTextFile and SaveTextFile both resolve paths under persistentDataPath, so each reads
 * what the other writes.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

public class FileIO
{
  // 경로들을 결합,
  public static string PathCombine(string path1, string path2)
  {
    // Adds a slash to path1 and strips one leading slash from path2. ("data", "/save.bin") and
    // ("data/", "save.bin") both give "data/save.bin", and a null part gives an empty string.
    if( path1 == null || path2 == null ) return string.Empty;

    if( path1.Length > 0 )
    {
      if( path1[path1.Length-1] != '/' )
        path1 += "/" ;
    }

    if( path2.Length > 0 )
    {
      if(path2[0] == '/')
        path2 = path2.Substring(1);
    }    

    return path1 + path2;
  }

  // 디렉토리 제작
  private static void CheckDirectory(string path)
  {
    // Creates the whole directory chain when it is absent and logs once; an existing directory is
    // left alone.
    DirectoryInfo dirInfo = new DirectoryInfo(path);
    
    if( !dirInfo.Exists )
    {
      dirInfo.Create();
      EFDebug.Log( "Directory created!" );
    }  
  }

  // 지정 경로에서 디렉토리 경로만을 추출 
  private static string GetDirectoryPath(string fullpath)
  {
    // Drops the last slash-separated segment and its slash, so "saves/slot1/data.bin" gives
    // "saves/slot1".
    string[] paths = fullpath.Split('/');
    string dirpath = string.Empty;
    
    if( paths.Length > 0 )
    {
      dirpath = fullpath.Substring(0,fullpath.Length - (paths[paths.Length-1].Length + 1));    
    }
    
    return dirpath;
    
  }

  /// <summary>
  /// Creates the containing folder first, then File.Create overwrites any existing file with the
  /// serialized object.
  /// </summary>
  public static void SaveBinary<T>(T objData, string fullpath) 
  {
    CheckDirectory( GetDirectoryPath(fullpath) );
    
    BinaryFormatter bformatter = new BinaryFormatter();
    
    using FileStream fileStream = File.Create(fullpath);
    
    bformatter.Serialize(fileStream,objData);
    fileStream.Close();      
    
  }

  /// <summary>
  /// Here path is the folder itself, so it is created as given and the file name is joined with
  /// PathCombine.
  /// </summary>
  public static void SaveBinary<T>(T objData, string path, string filename) 
  {
    CheckDirectory( path );
    
    BinaryFormatter bformatter = new BinaryFormatter();
    
    // Save file
    using FileStream fileStream = File.Create(PathCombine(path,filename));
    
    bformatter.Serialize(fileStream,objData);
    fileStream.Close();      
    
  }

  /// <summary>
  /// A missing file yields default(T), which is null for reference types; deserialization
  /// exceptions reach the caller.
  /// </summary>
  public static T LoadBinary<T>(string path)
  {
    if( File.Exists(path) )
    {
      BinaryFormatter bformatter = new BinaryFormatter();
      using FileStream fileStream = File.Open(path, FileMode.Open);

      T objData = (T)bformatter.Deserialize(fileStream);

      fileStream.Close();         
      return objData;
    }  
    
    return default(T);
  }

  public static T LoadBinary<T>(string path, string filename)
  {
    string fullpath = PathCombine(path,filename);
    
    if( File.Exists(fullpath) )
    {
      BinaryFormatter bformatter = new BinaryFormatter();
      using FileStream fileStream = File.Open(fullpath, FileMode.Open);
      
      T objData = (T)bformatter.Deserialize(fileStream);
      
      fileStream.Close();         
      return objData;
    }  
    
    return default(T);
  }

  /// <summary>
  /// Writes to persistentDataPath/fileName without creating folders, so any folder in fileName must
  /// already exist.
  /// </summary>
  public static void saveBinary<T>( T objData, string fileName )
  {
    string path = Application.persistentDataPath;

    BinaryFormatter bformatter = new BinaryFormatter();

    using FileStream fileStream = new FileStream(path +"/" + fileName, FileMode.Create);

    bformatter.Serialize(fileStream,objData);
    fileStream.Close();    
  }

  public static T loadBinary<T>( string fileName )
  {
    string path = Application.persistentDataPath;

    BinaryFormatter bformatter = new BinaryFormatter();

    FileStream fileStream;

    if ( File.Exists ( path +"/" + fileName ) )
    {
      fileStream = new FileStream(path +"/" + fileName, FileMode.Open);
    }
    else
    {
      return default(T);
    }

    using ( fileStream )
    {
      T objData = (T)bformatter.Deserialize(fileStream);
      fileStream.Close();         

      return objData;
    }
  }

  /// <summary>
  /// filePath and fileName are joined with no separator, so filePath must end with '/'.
  /// </summary>
  public static bool SaveFileStream( string data, string filePath, string fileName )
  {
    return SaveFileStream( data, filePath + fileName );
  }

  /// <summary>
  /// FileMode.Create truncates an existing file, and WriteLine adds a line break after data. Any
  /// exception gives false.
  /// </summary>
  public static bool SaveFileStream( string data, string fullPath )
  {
    try
    {
      using FileStream fs = new FileStream( fullPath, FileMode.Create, FileAccess.ReadWrite );
      if( fs != null )
      {
        StreamWriter sw = new StreamWriter( fs, Encoding.UTF8 );
        sw.WriteLine( data );
        sw.Close();

        return true;
      }
      else
      {
        EFDebug.Log( "FileIO Exception : FileStream is null" );
        return false;
      }
    }
    catch
    {
      return false;
    }
  }

  /// <summary>
  /// Reads the whole file as UTF-8; a missing file or any other exception gives null.
  /// </summary>
  public static string loadFileStream( string fullPath )
  {
    try
    {
      using FileStream fs = new FileStream( fullPath, FileMode.Open, FileAccess.Read );
      if( fs != null )
      {
        StreamReader sr = new StreamReader( fs, Encoding.UTF8 );
        string text = sr.ReadToEnd();
        sr.Close();
        return text;
      }
    }
    catch
    {
    }

    return null;
  }

  /// <summary>
  /// Example: ("stages", "stage1") reads persistentDataPath + "/stages/stage1.json". A name that
  /// already contains the extension anywhere is left unchanged.
  /// </summary>
  public static string LoadTextFile ( string _path, string _fileName, string _fileformat = ".json" )
  {
    string fullPath = null;
    if ( _path != null && _path.Length > 0 )
    {
      fullPath = _path + "/" + _fileName;
    }
    else
    {
      fullPath = _fileName;
    }

    if ( fullPath.IndexOf ( _fileformat ) < 0 )
    {
      fullPath += _fileformat;
    }

    fullPath = Application.persistentDataPath + "/" + fullPath;
    return loadFileStream ( fullPath );
  }

  /// <summary>
  /// The extension is added only when _format is given and absent from the name, so with the
  /// default null the name is saved unchanged.
  /// </summary>
  public static bool SaveTextFile ( string _path, string _filename, string _text, string _format = null )
  {
    if ( _format != null && _filename.IndexOf ( _format ) < 0 )
    {
      _filename += _format;
    }

    string fullPath = null;
    if ( _path != null && _path.Length > 0 )
    {
      fullPath = _path + "/" + _filename;
    }
    else
    {
      fullPath = _filename;
    }

    // Under persistentDataPath, in the given folder, as LoadTextFile reads it.
    fullPath = Application.persistentDataPath + "/" + fullPath;

    return SaveFileStream ( _text, fullPath );
  }
}
