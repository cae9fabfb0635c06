using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Alritec.FTaxBase
{
	public static class Logger
	{
		internal static object LockObject;

		internal static bool Enabled;

		internal static string LogPath;

		static Logger()
		{
			LockObject = new object();
			Enabled = true;
			LogPath = null;
			try
			{
				LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "66.log");
				Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
				if (!File.Exists(LogPath))
				{
					File.Create(LogPath).Dispose();
				}
			}
			catch
			{
			}
		}

		public static void Log(string message)
		{
			Console.WriteLine(message);
			// Enabled gates only the file, and the console line is always written.
			if (!Enabled)
			{
				return;
			}
			try
			{
				if (!string.IsNullOrEmpty(message))
				{
					Logger.WriteToFile(message);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Ignores Enabled. A null or empty message reaches only the console.
		/// </summary>
		public static void LogAlways(string message)
		{
			Console.WriteLine(message);
			try
			{
				if (!string.IsNullOrEmpty(message))
				{
					Logger.WriteToFile(message);
				}
			}
			catch (Exception)
			{
			}
		}

		internal static void WriteToFile(string message)
		{
			DateTime now = DateTime.Now;
			string value = now.ToString() + "-----" + message + "\r\n";
			bool lockTaken = false;
			try
			{
				// The lockTaken flag makes the finally block release only a lock actually
				// acquired.
				Monitor.Enter(Logger.LockObject, ref lockTaken);
				// The size check runs before every write, under the same lock.
				LogRotator rotator = new LogRotator();
				rotator.RotateLog();
				using (FileStream fileStream = new FileStream(Logger.LogPath, FileMode.Append))
				{
					StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Default);
					streamWriter.Write(value);
					streamWriter.Flush();
					streamWriter.Close();
					streamWriter.Dispose();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(Logger.LockObject);
				}
			}
		}
	}
}
