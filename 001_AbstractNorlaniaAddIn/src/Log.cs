/*
 * Writes leveled log messages from anywhere in the add-in through static members that forward to
 * one private instance. Each level method checks the threshold in Level and then calls
 * LogUnprotected. LogUnprotected formats the line and either prints it to the console in design
 * mode or appends it to a dated file chosen by CheckLogFolder. The first file write in a process
 * removes old matching logs and fixes the file name, which stays until ActiveLogFile is reset.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace AbstractNorlaniaAddIn {
	/// <summary>
	/// Static facade over one instance; level defaults to WARNING and a higher enum value means more
	/// severe, so errors and warnings are logged by default.
	/// </summary>
	public sealed class Log {
		/// <summary>
		/// Created on first use of the class; every static member reads or writes this instance's
		/// fields.
		/// </summary>
		private static Log Singleton = new Log();
		private bool designMode;
		private LogLevel level;
		private readonly object logger;
		private string activeLogFile;

		public static bool DesignMode {
			get {
				return Singleton.designMode;
			}
			set {
				Singleton.designMode = value;
			}
		}

		public static LogLevel Level { 
			get {
				return Singleton.level;
			}
			set {
				Singleton.level = value;
			}
		}

		/// <summary>
		/// Set while a coverage run drives the add-in, so that task panes are not validated.
		/// </summary>
		public static bool CodeCoverageRun { get; set; }

		public static string Folder {
			get {
				return FileUtil.NorlaniaAddInFolder + Path.DirectorySeparatorChar + "Logs";
			}
		}

		public static string FilePrefix {
			get {
				// Read from appSettings on every access; a missing or blank value falls back to
				// "Log".
				string prefix = ConfigurationManager.AppSettings["cLogFilePrefix"];
				if (string.IsNullOrWhiteSpace(prefix)) {
					prefix = "Log";
				}
				return prefix;
			}
		}

		public static string ActiveLogFile {
			get {
				return Singleton.activeLogFile;
			}
			set {
				Singleton.activeLogFile = value;
			}
		}

		public static bool IsError {
			get {
				// True when the threshold is at or below ERROR, so with the default WARNING errors
				// pass while IsInfo, IsDebug and IsTrace are false.
				return Singleton.level <= LogLevel.ERROR;
			}
		}

		public static bool IsWarning {
			get {
				return Singleton.level <= LogLevel.WARNING;
			}
		}

		public static bool IsInfo {
			get {
				return Singleton.level <= LogLevel.INFO;
			}
		}

		public static bool IsDebug {
			get {
				return Singleton.level <= LogLevel.DEBUG;
			}
		}

		public static bool IsTrace {
			get {
				return Singleton.level <= LogLevel.TRACE;
			}
		}

		public static void Error(string s, Exception ex = null) {
			if (!IsError) {
				return;
			}

			Singleton.LogUnprotected(LogLevel.ERROR, s, ex);
		}

		public static void Warn(string s, Exception ex = null) {
			if (!IsWarning) {
				return;
			}

			Singleton.LogUnprotected(LogLevel.WARNING, s, ex);
		}

		public static void Info(string s, Exception ex = null) {
			if (!IsInfo) {
				return;
			}

			Singleton.LogUnprotected(LogLevel.INFO, s, ex);
		}

		public static void Debug(string s, Exception ex = null) {
			if (!IsDebug) {
				return;
			}

			Singleton.LogUnprotected(LogLevel.DEBUG, s, ex);
		}

		public static void Trace(string s, Exception ex = null) {
			if (!IsTrace) {
				return;
			}

			Singleton.LogUnprotected(LogLevel.TRACE, s, ex);
		}

		private Log() {
			this.logger = new object();
			this.level = LogLevel.WARNING;
			// Design time is detected once, when the singleton is built; the DesignMode setter can
			// override it later.
			this.designMode = System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;
		}

		private void LogUnprotected(LogLevel ll, string s, Exception ex) {
			if (AppState.AbortLog) {
				return;
			}

			try {
				string text = string.Format("{0}#{1}#{2}", DateTime.Now, ll.ToString(), s);
				if (ex != null) {
					Exception e = ex;
					// Follows InnerException for at most ten exceptions, so a longer chain is cut
					// off after the tenth.
					for (int i = 0; i < 10 && e != null; ++i, e = e.InnerException) {
						text = text + Environment.NewLine + e.Message + Environment.NewLine + e.Source + Environment.NewLine + e.StackTrace;
					}
				}
                if (DesignMode)
                {
                    System.Console.WriteLine(text);
                    return;
                }

                string logFile = CheckLogFolder();
				// Uses the same lock as CheckLogFolder so appends from several threads do not
				// interleave in the file.
				lock (logger) {
					using (StreamWriter sw = File.AppendText(logFile)) {
						sw.WriteLine(text);
					}
				}
			}
			catch(Exception e) {
				// Any failure while formatting, choosing or writing the file ends here, so logging
				// never throws into the caller.
				System.Console.WriteLine("LogFilePrefix is under different control: " + e);
			}
		}

		private string CheckLogFolder() {
			lock (logger) {
				// Only the first call, or one after ActiveLogFile is set to null, cleans up and
				// picks a name; a process running past midnight keeps its first day's file.
				if (activeLogFile == null) {
					try {
						// Deletes matching files last written more than seven days ago; if Folder
						// does not exist yet, GetFiles throws and cleanup is skipped.
						string[] files = Directory.GetFiles(Folder, FilePrefix + "*.log", System.IO.SearchOption.TopDirectoryOnly);
						if (files != null) {
							DateTime now = DateTime.Now;
							DateTime then = now.AddDays(-7);
							foreach (string path in files) {
								DateTime last = File.GetLastWriteTime(path);
								if (last.CompareTo(then) < 0) {
									File.Delete(path);
								}
							}
						}
					}
					catch (Exception) {
						System.Console.WriteLine("Could not delete Log files");
					}
					// The name uses a two-digit day, the abbreviated month name in the current
					// culture and a four-digit year.
					string timestamp = '_' + string.Format("{0:dd_MMM_yyyy}", DateTime.Now);
					this.activeLogFile = Folder + Path.DirectorySeparatorChar + FilePrefix + timestamp + ".log";
				}
				// Creates any missing folders first, because File.AppendText creates the file but
				// not its directory.
				if (!File.Exists(activeLogFile)) {
					new FileInfo(activeLogFile).Directory.Create();
				}
				return activeLogFile;
			}
		}
	}
}
