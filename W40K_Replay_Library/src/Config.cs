using System;
using System.IO;
using System.Collections;

namespace W40K_Replay_Library
{
	/// <summary>
	/// Class to handle loading and saving of replay library configurations
	/// You will need to use the classes created in this namespace in your program...
	/// ...there isn't an application just to do this!
	/// </summary>
	public class Config
	{
		public Config()
		{

		}

		/// <summary>
		/// This retrieves the install directory from the registry
		/// </summary>
		/// <returns>Install Directory</returns>
		public static string RegGetDoWInstallDir ()
		{
			/// open the reg keys...
			Microsoft.Win32.RegistryKey softkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
			// Each missing key level returns null rather than throwing, so callers must treat null
			// as "no install folder found".
			if (softkey == null)
				return (null);
			Microsoft.Win32.RegistryKey dowkey = softkey.OpenSubKey("THQ");
			softkey.Close();
			if (dowkey == null)
				return (null);
			Microsoft.Win32.RegistryKey sub_dowkey = dowkey.OpenSubKey("Dawn of War");
			dowkey.Close();
			if (sub_dowkey == null)
				return (null);
			try
			{
				/// ok, and this is the value that is needed!
				string val = sub_dowkey.GetValue("InstallLocation").ToString();
				sub_dowkey.Close();
				return (val);
			}
			catch (Exception)
			{
				sub_dowkey.Close();
				return (null);
			}
		}

		/// <summary>
		/// This tests if the config program already exists
		/// </summary>
		/// <param name="path">The path to the folder where the file SHOULD be</param>
		/// <returns></returns>
		public static bool ConfigExists (string path)
		{
			/// configs are located in the folder derived from the registry,
			/// usually "c:\program files\THQ\Dawn of War\"
			if (File.Exists(path + @"\config.ini"))
				return (true);
			else
				return (false);
		}

		/// <summary>
		/// Creates a new configuration file for the library
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool CreateConfig (string path)
		{
			try
			{
				// File.Create truncates an existing config.ini, so calling this on a folder that
				// already has a config wipes every saved setting.
				Stream strmFile = File.Create (path + @"\config.ini");
				// The stream is closed at once so later OpenRead and Create calls on the same file
				// are not blocked by an open handle.
				strmFile.Close();
			}
			catch (Exception)
			{
				return (false);
			}
			return (true);
		}

		/// <summary>
		/// This routine is for setting a config file
		/// It it currently a one-at-a-time routine...only called once per each value
		/// </summary>
		/// <param name="key">The name of the configuration</param>
		/// <param name="val">The new value</param>
		/// <param name="path">Folder where the config file is</param>
		/// <returns></returns>
		public static bool SetConfig (string key, string val, string path)
		{
			/// To start, the file must exist...
			Stream strmFile = null;
			// Any failure, including a missing config.ini, returns false; the file is never
			// created here, so CreateConfig must run first.
			try
			{
				/// Get a file stream and an associated StreamReader
				strmFile = File.OpenRead (path + @"\config.ini");
				// A line splits at its first "=" only, so values may contain "="; a line with no
				// "=" is dropped.
				StreamReader strmReader = new StreamReader (strmFile);
				/// setup a temporary hashtable to store all the config data in
				Hashtable temp_config = new Hashtable();
				/// whilst there's data to read process it...and read it obviously!
				while (strmReader.Peek() > -1)
				{
					/// this is a variable I use sometimes!
					string lineBuffer = strmReader.ReadLine();
					/// It's in the form "Key=Value"; so to split it up...I'll use the "=" char!
					string[] splitline = lineBuffer.Split(new char[] {'='}, 2);
					/// It'll be two items afterwards...if so, goody!
					if (splitline.Length == 2)
					/// add them to the hashtable...
						temp_config[splitline[0]] = splitline[1];
				}
				/// Once finished reading the file...
				strmReader.Close();
				// Reading finishes and the file is closed before File.Create below reopens it for
				// writing, because both use the same path.
				strmFile.Close();
				/// if the key needs modifying, then remove the key/value pair so it can be readded...romoving a redundant operation
				if (temp_config.ContainsKey(key))
					temp_config.Remove(key);
				/// Adding the new key/value pair to the hashtable
				temp_config.Add(key,val);
				/// Create a NEW file...this is more efficient that reading bytes over the old file and resaving it...
				strmFile = File.Create (path + @"\config.ini");
				/// Create new streamfile and associated writer to write this data
				StreamWriter strmWriter = new StreamWriter (strmFile);
				/// walk through each of the hashtable entries
				IDictionaryEnumerator enumerator = temp_config.GetEnumerator();
				// Hashtable order is not insertion order, so the rewritten file may list keys in a
				// different order each time it is saved.
				while (enumerator.MoveNext())
				{
					DictionaryEntry entry = (DictionaryEntry) enumerator.Current;
					/// and write the data back to the file...cool!
					strmWriter.WriteLine (entry.Key + "=" + entry.Value);
				}
				/// FIN!
				strmWriter.Close();
				strmFile.Close();
			}
			catch (Exception)
			{
				// If writing fails after File.Create, the file may be left truncated and earlier
				// settings lost.
				if (strmFile != null)
					strmFile.Close();
				return (false);
			}
			return (true);
		}

		/// <summary>
		/// This routine grabs the specified key value from the config and returns it
		/// still not efficiently!
		/// </summary>
		/// <param name="key"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetConfig (string key, string path)
		{
			/// To start, the file must exist...
			Stream strmFile = null;
			// A key written twice in the file takes the value of its later line.
			try
			{
				/// Get a file stream and StreamReader to read it
				strmFile = File.OpenRead (path + @"\config.ini");
				StreamReader strmReader = new StreamReader (strmFile);
				/// create a temporary hashtable to store config data in
				Hashtable temp_config = new Hashtable();
				/// whilst there's data to read process it...and read it obviously!
				while (strmReader.Peek() > -1)
				{
					/// this is a variable I use sometimes!
					string lineBuffer = strmReader.ReadLine();
					/// It's in the form "Key=Value"; so to split it up...I'll use the "=" char!
					string[] splitline = lineBuffer.Split(new char[] {'='}, 2);
					/// It'll be two items afterwards...if so, goody!
					if (splitline.Length == 2)
						/// add them to the hashtable...
						temp_config[splitline[0]] = splitline[1];
				}
				/// Once finished reading the file...
				strmReader.Close();
				strmFile.Close();
				/// if the key exists, carry on!
				if (temp_config.ContainsKey(key))
				{
					// Lookup is case-sensitive and compares the whole key, so "Key" and "key" are
					// different settings.
					IDictionaryEnumerator enumerator = temp_config.GetEnumerator();
					while (enumerator.MoveNext())
					{
						DictionaryEntry entry = (DictionaryEntry) enumerator.Current;
						if (entry.Key.ToString().Equals(key))
						{
							/// return the key...fin!
							return (entry.Value.ToString());
						}
					}
				}
			}
			catch (Exception)
			{
				if (strmFile != null)
					strmFile.Close();
				return (null);
			}
			// A key absent from the file also gives null, the same result as a read failure.
			return (null);
		}
	}
}
