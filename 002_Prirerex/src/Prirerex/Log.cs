using System;
using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// The framework's log. Writes through UnityEngine.Debug and never throws: a format that does not
	/// fit its arguments is written as the raw text. Safe to call from worker threads.
	/// </summary>
	public static class Log
	{
		private enum Level { Info, Warning, Error }

		private static readonly object lockObject = new object();

		public static void Assert(bool condition)
		{
			if (!condition) {
				Write(Level.Error, "Assert " + Caller());
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition) {
				Write(Level.Error, "Assert " + Format(format, args));
			}
		}

		public static void Error()
		{
			Write(Level.Error, "Error " + Caller());
		}

		public static void Error(string format, params object[] args)
		{
			Write(Level.Error, Format(format, args));
		}

		public static void Warning(string format, params object[] args)
		{
			Write(Level.Warning, Format(format, args));
		}

		public static void Info(string format, params object[] args)
		{
			Write(Level.Info, Format(format, args));
		}

		private static string Format(string format, object[] args)
		{
			if (format == null) {
				return string.Empty;
			}
			if (args == null || args.Length == 0) {
				return format;
			}
			try {
				return string.Format(format, args);
			} catch (Exception) {
				return format;
			}
		}

		// The method that called Assert()/Error(), so a message-less report still says where it came from.
		private static string Caller()
		{
			try {
				var method = new System.Diagnostics.StackFrame(2).GetMethod();
				return method == null ? string.Empty : method.DeclaringType + "." + method.Name;
			} catch (Exception) {
				return string.Empty;
			}
		}

		private static void Write(Level type, string message)
		{
			try {
				lock (lockObject) {
					switch (type) {
					case Level.Info:
						Debug.Log(message);
						break;
					case Level.Warning:
						Debug.LogWarning(message);
						break;
					default:
						Debug.LogError(message);
						break;
					}
				}
			} catch (Exception) {
			}
		}
	}
}
