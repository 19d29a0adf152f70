/*
 * Sends debug, warning and error messages to the Unity console, with or without a context object.
 * Each format overload builds its text with String.Format and passes it to the object overload,
 * which calls one of three internal wrappers around UnityEngine.Debug. Private helpers also gather
 * sender details into a LogObject, encode objects as Base64 JSON, and append lines to a dated file
 * under LogPath.
 */
using System;
using System.IO;
using ZaldeLix.Identifiable;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The Log serves a way to quickly and effectively logging information to .log files.
/// It also provides an easy method for debugging purposes by calling the Unity logger instead.
/// </summary>
public static class Log
{
	public static string LogPath
	{
		get
		{
			return logPath;
		}
	}

	/// <summary>
	/// Generated once when the class is initialized, so every LogObject built afterwards carries
	/// the same session ID.
	/// </summary>
	private static string instanceUID = Guid.NewGuid ().ToString ();

	private static string logFolder = "Logs";
	/// <summary>
	/// Points to a Logs folder beside the folder that holds the data folder, joined with a
	/// hard-coded backslash.
	/// </summary>
	private static string logPath = String.Format ("{0}\\{1}", Directory.GetParent (Application.dataPath).FullName, logFolder);

    public static void Debug(MonoBehaviour sender, object message)
    {
        DebugInternal(message, sender);
    }

	public static void Debug (MonoBehaviour sender, string format, params object[] args)
	{
		// The cast to object selects the single-message overload, so this params overload does not
		// call itself.
		Debug (sender, (object) String.Format (format, args));
	}

	public static void Error (MonoBehaviour sender, string format, params object[] args)
	{
		Error ((Object) sender, (object) String.Format (format, args));
	}

	public static void Error (Object context, object message)
	{
		ErrorInternal (message, context);
	}

	public static void Warning (Object context, string format, params object[] args)
	{
		Warning (context, (object) String.Format (format, args));
	}

	public static void Warning (Object context, object message)
	{
		WarningInternal (message, context);
	}

	private static string ObjectToString (object obj)
	{
		// The JSON is UTF-8 encoded and then Base64 encoded, so the result has no quotes or line
		// breaks.
		string json = JsonUtility.ToJson (obj);
		return Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (json));
	}
	
	private static void AppendToLogFile(string line)
	{
		// Creates the folder if it is missing and does nothing if it already exists, so it can run
		// before every append.
		Directory.CreateDirectory(logPath);

		// Invariant culture keeps the name as plain year, month and day digits, giving one file
		// per day.
		string date = DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
		// The file is opened and closed for each line, and the using block releases the handle
		// even if the write throws.
		using (StreamWriter streamWriter = File.AppendText(logPath + "\\" + date + ".log"))
		{
			streamWriter.WriteLine(line);
			streamWriter.Flush();
		}
	}

	/// <summary>
	/// A null sender leaves the instance ID, name and type null, while the frame count, session ID
	/// and stack trace are always filled.
	/// </summary>
	private static LogObject GetLogObject (MonoBehaviour sender, object message)
	{
		// Values
		int?    objectInstanceID = sender == null ? (int?) null : sender.GetInstanceID ();
		// Only senders that implement IIdentifiable supply an identifier; for any other sender, or
		// a null one, uID stays null.
		string  uID = sender is IIdentifiable ? ((IIdentifiable) sender).Identifier.ToString () : null;
		string  transformName = sender == null ? null : sender.transform.name;
		Type    objectType = sender == null ? null : sender.GetType ();
		int     frames = Time.frameCount;
		string  sessionID = instanceUID;
		string  logMessage = message == null ? null : message.ToString ();
		string  stackTrace = Environment.StackTrace;

		// New Object
		return new LogObject (objectInstanceID,
							  uID,
							  transformName,
							  objectType,
							  frames,
							  sessionID,
							  logMessage,
							  stackTrace);
	}

	#region No Context

	public static void DebugNoContext (string format, params object[] args)
	{
		DebugNoContext ((object) String.Format (format, args));
	}

	public static void DebugNoContext (object message)
	{
		// A null context means the console entry is not linked to any object.
		DebugInternal (message, null);
	}

	public static void ErrorNoContext (string format, params object[] args)
	{
		ErrorNoContext ((object) String.Format (format, args));
	}

	public static void ErrorNoContext (object message)
	{
		ErrorInternal (message, null);
	}

	public static void WarningNoContext (string format, params object[] args)
	{
		WarningNoContext ((object) String.Format (format, args));
	}

	public static void WarningNoContext (object message)
	{
		WarningInternal (message, null);
	}

	#endregion

	#region Internal Callers

	private static void DebugInternal (object message, Object context)
	{
		UnityEngine.Debug.Log (message, context);
	}

	private static void ErrorInternal (object message, Object context)
	{
		UnityEngine.Debug.LogError (message, context);
	}

	private static void WarningInternal (object message, Object context)
	{
		UnityEngine.Debug.LogWarning (message, context);
	}

    #endregion
}

[Serializable]
public sealed class LogObject
{
	public int?     objectInstanceID;
	public string   uID;
	public string   transformName;
	public Type     objectType;
	public int      frames;
	public string   sessionID;
	public string   logMessage;
	public string   stackTrace;

	public LogObject (int? objectInstanceID, string UID, string transformName, Type objectType, int frames, string sessionID, string logMessage, string stackTrace)
	{
		this.objectInstanceID = objectInstanceID;
		this.uID              = UID;
		this.transformName    = transformName;
		this.objectType       = objectType;
		this.frames           = frames;
		this.sessionID        = sessionID;
		this.logMessage       = logMessage;
		this.stackTrace       = stackTrace;
	}
}
