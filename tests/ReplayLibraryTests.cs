/*
 * Writes replays with ReplayWriter under fresh Guid names in the test's folder and checks what
 * ReplayLibrary reads back: header fields, players with their badge and banner pictures, map name
 * conversion, a cut-off file, renaming the replay in place and listing .rec files. Open sets
 * auto_convert, calls OpenReplay, then CloseReplay, and the tests read the properties only after
 * that.
 */
using System;
using System.IO;
using System.Linq;
using W40K_Replay_Library;
using Xunit;

namespace Tests
{
	public class ReplayLibraryTests : TempFolder
	{
		private string Write(ReplayWriter writer)
		{
			// A new Guid name for each call keeps every file a test writes.
			string path = Path.Combine(folder, Guid.NewGuid() + ".rec");
			writer.Write(path);
			return (path);
		}

		private static ReplayLibrary Open(string path, bool auto_convert = true)
		{
			ReplayLibrary replay = new ReplayLibrary();
			replay.auto_convert = auto_convert;
			Assert.True(replay.OpenReplay(path));
			Assert.True(replay.CloseReplay());
			return (replay);
		}

		[Fact]
		public void OpenReplay_ReadsTheHeader()
		{
			ReplayWriter writer = ReplayWriter.FourPlayers();
			// Each tag gets its index plus one, so FDIA reads back as 1 through TRSR as 8 in the
			// order asserted below; XXXX, given 9, has no property checked.
			string[] tags = { "FDIA", "TSSR", "MTKL", "AEHC", "COLS", "DPSG", "HSSR", "TRSR", "XXXX" };
			for (int i = 0; i < tags.Length; i++)
				writer.Settings[tags[i]] = i + 1;
			writer.WinConditions.AddRange(new int[] { -157708158, 735076042, -779857721, 1959084950, 12345 });

			ReplayLibrary replay = Open(Write(writer));

			Assert.Equal("FALLEN CITY", replay.MapName);
			Assert.Equal("Grudge match", replay.ReplayName);
			// Ticks is 8 * 754 = 6032, and 754 seconds is 12 minutes 34 seconds, so the duration
			// is expected at eight ticks a second.
			Assert.Equal("12:34", replay.Duration);
			Assert.Equal(4, replay.NumPlayers);
			Assert.Equal(4321, replay.MapBlockSize);
			Assert.Equal(new int[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new int[] { replay.AIDifficulty, replay.StartingResources,
				replay.LockTeams, replay.CheatsEnabled, replay.StartingLocation, replay.GameSpeed, replay.ResourceSharing, replay.ResourceRate });
			Assert.Equal(new bool[] { true, false, true, false, true, true, false }, new bool[] { replay.Annihilate, replay.Assassinate,
				replay.ControlArea, replay.DestroyHQ, replay.EconomicVictory, replay.TakeAndHold, replay.SuddenDeath });

			string[] races = { "CHAOS MARINES", "SPACE MARINES", "ELDAR", "ORK" };
			Assert.Equal(4, replay.PlayerDetails.Length);
			for (int x = 0; x < 4; x++)
			{
				Player written = writer.Players[x];
				Player read = replay.PlayerDetails[x];
				Assert.Equal(written.Name, read.Name);
				Assert.Equal(written.Team, read.Team);
				// Races come back in upper-case display form whatever their written case:
				// chaos_marine_race as CHAOS MARINES, SPACE_MARINE_RACE as SPACE MARINES.
				Assert.Equal(races[x], read.Race);
				Assert.Equal(written.Army, read.Army);
				Assert.Equal(written.UserColors.Select(c => c.ToArgb()), read.UserColors.Select(c => c.ToArgb()));
				Assert.Equal(written.BadgeName, read.BadgeName);
				Assert.Equal(written.BannerName, read.BannerName);
				/// the writer stores each pixel's row in the file as its blue
				Assert.Equal(0, read.Badge.GetPixel(5, 63).B);
				// The file's first row, blue 0, lands at y 63 and its last at y 0, so the picture
				// is expected upside down relative to the file, with alpha 255 kept.
				Assert.Equal(63, read.Badge.GetPixel(5, 0).B);
				Assert.Equal(255, read.Badge.GetPixel(5, 0).A);
				Assert.Equal(0, read.Banner.GetPixel(5, 95).B);
				// Banners are 96 rows high, so the file's first row ends up at y 95.
				Assert.Equal(95, read.Banner.GetPixel(5, 0).B);
			}
		}

		[Fact]
		public void OpenReplay_ConvertsTheMapNameOnlyWhenAsked()
		{
			ReplayWriter writer = ReplayWriter.FourPlayers();
			Assert.Equal(@"DATA:Scenarios\MP\2P_FALLEN_CITY", Open(Write(writer), false).MapName);

			writer.MapName = "2P_FALLEN_CITY";
			Assert.Equal("FALLEN CITY", Open(Write(writer)).MapName);
		}

		[Fact]
		public void OpenReplay_FailsOnAFileThatEndsInsideTheHeader()
		{
			ReplayWriter writer = ReplayWriter.FourPlayers();
			string path = Write(writer);
			using (FileStream file = File.OpenWrite(path))
				file.SetLength(file.Length - writer.GameData.Length - 100);

			ReplayLibrary replay = new ReplayLibrary();
			Assert.False(replay.OpenReplay(path));
			// CloseReplay is still called after the failed open; its result is not checked.
			replay.CloseReplay();
		}

		[Fact]
		public void RenameInternalReplay_ChangesTheNameAndKeepsTheRest()
		{
			string path = Write(ReplayWriter.FourPlayers());
			// Renames to a longer and then a shorter name, each pass reopening the file the
			// previous pass wrote.
			foreach (string new_name in new string[] { "A much longer grudge match", "Short" })
			{
				ReplayLibrary before = Open(path);
				byte[] old_bytes = File.ReadAllBytes(path);

				Assert.True(ReplayLibrary.RenameInternalReplay(path, before.FoldinfoPosition, before.DatabasePosition,
					before.ReplayName.Length, before.ReplayNamePosition, before.ReplayNameEndPosition, new_name));

				ReplayLibrary after = Open(path);
				byte[] new_bytes = File.ReadAllBytes(path);
				// Names take two bytes a character: "Grudge match" (12) to "A much longer grudge
				// match" (26) gives 28, and back to "Short" (5) gives -42.
				int change = 2 * (new_name.Length - before.ReplayName.Length);
				Assert.Equal(new_name, after.ReplayName);
				Assert.Equal(before.PlayerDetails.Select(p => p.Name), after.PlayerDetails.Select(p => p.Name));
				// The size ints at FoldinfoPosition and DatabasePosition must move by exactly that
				// change.
				Assert.Equal(BitConverter.ToInt32(old_bytes, (int)before.FoldinfoPosition) + change, BitConverter.ToInt32(new_bytes, (int)after.FoldinfoPosition));
				Assert.Equal(BitConverter.ToInt32(old_bytes, (int)before.DatabasePosition) + change, BitConverter.ToInt32(new_bytes, (int)after.DatabasePosition));
				// Everything after the name must match byte for byte, each file compared from its
				// own name end position.
				Assert.Equal(old_bytes.Skip((int)before.ReplayNameEndPosition), new_bytes.Skip((int)after.ReplayNameEndPosition));
			}
		}

		[Fact]
		public void GetReplayFileNames_ListsOnlyTheRecFiles()
		{
			// An empty folder and a missing one both give null, not an empty string.
			Assert.Null(ReplayLibrary.GetReplayFileNames(folder));
			Assert.Null(ReplayLibrary.GetReplayFileNames(Path.Combine(folder, "missing")));
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
			File.WriteAllText(Path.Combine(folder, "one.rec"), "");
			// With a single match the result is the bare file name, and notes.txt is left out.
			Assert.Equal("one.rec", ReplayLibrary.GetReplayFileNames(folder));

			File.WriteAllText(Path.Combine(folder, "two.rec"), "");
			File.WriteAllText(Path.Combine(folder, "three.rec"), "");
			// Several names come back joined by '|'; they are sorted because the listing order is
			// not asserted.
			string[] names = ReplayLibrary.GetReplayFileNames(folder).Split('|');
			Array.Sort(names);
			Assert.Equal(new string[] { "one.rec", "three.rec", "two.rec" }, names);
		}
	}
}
