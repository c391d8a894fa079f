/*
 * Static logging helpers over Unity's console. Every level except errors goes through LogPrint to
 * Debug.Log, and tagged overloads prefix the message as "tag:message". Errors go to Debug.LogError
 * with an "[ERROR] " prefix.
 */
using UnityEngine;

public class EFDebug {

  public const bool LOG = true;
  private const bool LOG_WARNING = true;
  private const bool LOG_INFO = true;
  private const bool LOG_VERBOSE = true;
  private const bool LOG_ERROR = true;
  private const bool LOG_HTTP = true;


  private static void LogPrint( string message )
  {
    UnityEngine.Debug.Log ( message );
  }

  public static void Log( string message )
  {
    LogPrint ( message );
  }

	/// <summary>
	/// Calls ToString on message, so a null object throws NullReferenceException.
	/// </summary>
	public static void Log( object message )
	{
		Log( message.ToString() );
	}

  public static void Log( string tag, string message )
  {
    Log ( tag + ":" + message );
  }

	public static void Log( string tag, object message )
	{
		Log( tag + ":" + message.ToString() );
	}

	public static void LogInfo( string message )
  {
    LogPrint(message);
  }

  public static void LogInfo( string tag, string message )
  {
    LogInfo( tag + ":" + message );
  }

  public static void LogVerbose( string message )
  {
    LogPrint(message);
  }

  public static void LogVerbose( string tag, string message )
  {
      LogVerbose( tag + ":" + message );
  }

  public static void LogWarning( string message )
  {
    LogPrint(message);
  }

  public static void LogWarning( string tag, string message )
  {
      LogWarning( tag + ":" + message );
  }

  public static void LogError( string message )
  {
    // Example: LogError("Net", "timeout") logs "[ERROR] Net:timeout".
    UnityEngine.Debug.LogError( "[ERROR] " + message );
  }

  public static void LogError( string tag, string message )
  {
    LogError( tag + ":" + message );
  }

  public static void LogHttp( string message )
  {
    LogPrint( message );
  }

}
