/*
 * Checks the Config helpers against a config.ini in each test's own temporary folder: creating the
 * file, setting and reading keys, values holding '=', a key written twice, and reading the game's
 * install folder from a Mono registry kept under that folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using W40K_Replay_Library;
using Xunit;

namespace Tests
{
	public class ConfigTests : TempFolder
	{
		[Fact]
		public void Config_IsCreatedThenSetAndRead()
		{
			Assert.False(Config.ConfigExists(folder));
			// SetConfig is expected to return false while no config file has been created yet.
			Assert.False(Config.SetConfig("Player", "Alice", folder));
			Assert.True(Config.CreateConfig(folder));
			Assert.True(Config.ConfigExists(folder));

			Assert.True(Config.SetConfig("ReplayFolder", @"C:\replays", folder));
			Assert.True(Config.SetConfig("Player", "Alice", folder));
			// Setting the same key a second time must leave Bob as the value read back.
			Assert.True(Config.SetConfig("Player", "Bob", folder));
			Assert.Equal(@"C:\replays", Config.GetConfig("ReplayFolder", folder));
			Assert.Equal("Bob", Config.GetConfig("Player", folder));
			// An unknown key reads back as null, not as an empty string.
			Assert.Null(Config.GetConfig("Missing", folder));
		}

		[Fact]
		public void Config_KeepsAValueThatHoldsEquals()
		{
			Config.CreateConfig(folder);
			Assert.True(Config.SetConfig("Query", "a=b", folder));
			// A later SetConfig of another key must not cut the earlier value at its '='.
			Assert.True(Config.SetConfig("Player", "Bob", folder));
			Assert.Equal("a=b", Config.GetConfig("Query", folder));
		}

		[Fact]
		public void Config_TakesTheLaterLineOfAKeyWrittenTwice()
		{
			// The file is written by hand, without CreateConfig, with Player twice; reading must
			// give the later line, Bob.
			File.WriteAllLines(Path.Combine(folder, "config.ini"), new string[] { "Player=Alice", "Map=Fallen City", "Player=Bob" });
			Assert.Equal("Bob", Config.GetConfig("Player", folder));
			// After a new key is added, the untouched Map line and the new Speed value must both
			// still read back.
			Assert.True(Config.SetConfig("Speed", "2", folder));
			Assert.Equal("Fallen City", Config.GetConfig("Map", folder));
			Assert.Equal("2", Config.GetConfig("Speed", folder));
		}

		[Fact]
		public void RegGetDoWInstallDir_ReadsTheInstallLocation()
		{
			/// Mono's registry in this test's own folder, never the machine's
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
			// With nothing in this test's registry yet, the install folder reads as null.
			Assert.Null(Config.RegGetDoWInstallDir());
			Assert.True(Directory.Exists(Path.Combine(folder, "registry")));

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\THQ\Dawn of War"))
				key.SetValue("InstallLocation", @"C:\Games\Dawn of War");
			Assert.Equal(@"C:\Games\Dawn of War", Config.RegGetDoWInstallDir());
			// DeleteSubKeyTree removes THQ and every key under it, including the Dawn of War key
			// made above.
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\THQ");
		}
	}
}
