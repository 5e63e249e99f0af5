using System;
using System.IO;

namespace SyveRio
{
	/// <summary>
	/// How serious a logged message is
	/// </summary>
	public enum LogLevel
	{
		ERROR
	}

	/// <summary>
	/// Writes the program's messages to a log file, one line per message
	/// </summary>
	public class Logger
	{
		private string log_filename;

		/// <summary>
		/// The log file is only opened when a line is written
		/// </summary>
		/// <param name="filename">Path of the log file</param>
		public Logger(string filename)
		{
			log_filename = filename;
		}

		/// <summary>
		/// Appends a line with the date and time, the level and the message
		/// </summary>
		public void Write(LogLevel level, string message)
		{
			File.AppendAllText(log_filename, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
		}
	}
}
