/*
 * Sends error, info and debug messages through a single lazily created log4net logger named
 * "Client". Each static method adds the exception's text, when one is given, to the end of the
 * format string and passes the arguments to the logger's matching format call. Braces in that
 * exception text are doubled so they print as written instead of being read as placeholders.
 */
using System;

using log4net;

namespace DocExchange.ComClient.Core {
	public class LogAdapter {
		public readonly ILog log;

		#region singleton

		private static LogAdapter _instance;

		/// <summary>
		/// Private, so the only instance is the one handed out by Instance.
		/// </summary>
		private LogAdapter() {
			log = LogManager.GetLogger("Client");
		}

		#endregion

		public static void LogError(Exception ex) {
			LogError(ex, string.Empty);
		}

		public static void LogError(string format, params object[] args) {
			LogError(null, format, args);
		}

		public static void LogError(Exception ex, string format, params object[] args) {
			// Without doubling, exception text such as "{0}" would be taken as a placeholder and
			// could make ErrorFormat throw a FormatException.
			Instance.log.ErrorFormat(format + (ex != null ? Environment.NewLine + ex.ToString().Replace("{", "{{").Replace("}", "}}") : string.Empty), args);
		}

		public static void LogInfo(string format, params string[] args) {
			LogInfo(null, format, args);
		}

		public static void LogInfo(Exception ex, string format, params object[] args) {
			Instance.log.InfoFormat(format + (ex != null ? Environment.NewLine + ex.ToString().Replace("{", "{{").Replace("}", "}}") : string.Empty), args);
		}

		public static void LogDebug(string format, params object[] args) {
			LogDebug(null, format, args);
		}

		public static void LogDebug(Exception ex, string format, params object[] args) {
			Instance.log.DebugFormat(format + (ex != null ? Environment.NewLine + ex.ToString().Replace("{", "{{").Replace("}", "}}") : string.Empty), args);
		}

		/// <summary>
		/// Singleton instance of the Client "logging" module.
		/// <para>Use the static functions provided in this class to actually log things.</para>
		/// </summary>
		public static LogAdapter Instance {
			get {
				// The logger is created on first use, not at type load.
				if(_instance == null) {
					_instance = new LogAdapter();
				}
				return _instance;
			}
		}
	}
}
