// Unity engine stand-in: Debug — prints to standard output and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object gate = new object();
		public static ILogger logger { get; } = new Logger();

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context object is dropped. Unity uses it to point out that object in the editor when
		/// the message is selected.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		/// <summary>
		/// Does nothing here; in Unity, Debug.Break pauses the editor.
		/// </summary>
		public static void Break() {}

		internal static void Write(LogType type, object message)
		{
			if (!logger.logEnabled) return;
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			lock (gate) Console.Out.WriteLine(prefix + text);
			Application.RaiseLog(text, type == LogType.Exception ? message.ToString() : string.Empty, type);
		}

		sealed class Logger : ILogger
		{
			public bool logEnabled { get; set; } = true;
		}
	}

	public interface ILogger
	{
		bool logEnabled { get; set; }
	}
}
