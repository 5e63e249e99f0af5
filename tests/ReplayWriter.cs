using System.Collections.Generic;
using System.IO;
using System.Text;
using W40K_Replay_Library;

namespace Tests
{
	/// <summary>
	/// Writes a replay file field by field, in the layout that ReplayLibrary.ProcessReplayHeader
	/// reads, followed by some game data. Fields the library skips are written as zeros.
	/// </summary>
	public class ReplayWriter
	{
		public string MapName = @"DATA:Scenarios\MP\2P_FALLEN_CITY";
		public string ReplayName = "Grudge match";
		public int Ticks = 8 * 754;
		public int MapBlockSize = 4321;
		public int FoldinfoSize = 100000;
		public int DatabaseSize = 90000;
		public Dictionary<string, int> Settings = new Dictionary<string, int>();
		public List<int> WinConditions = new List<int>();
		/// <summary>Team is one-based here, Race is the raw name as the game stores it</summary>
		public List<Player> Players = new List<Player>();
		public byte[] GameData = new byte[1024];

		public ReplayWriter()
		{
			for (int i = 0; i < GameData.Length; i++)
				GameData[i] = (byte)(i * 7 + 3);
		}

		/// <summary>
		/// A replay of two teams, one player of each race
		/// </summary>
		public static ReplayWriter FourPlayers()
		{
			ReplayWriter writer = new ReplayWriter();
			writer.Players.Add(NewPlayer("Alice", 1, "chaos_marine_race"));
			writer.Players.Add(NewPlayer("Bob", 2, "SPACE_MARINE_RACE"));
			writer.Players.Add(NewPlayer("Carol", 1, "eldar_race"));
			writer.Players.Add(NewPlayer("Dave", 2, "ork_race"));
			return (writer);
		}

		public static Player NewPlayer(string name, int team, string race)
		{
			Player player = new Player();
			player.Name = name;
			player.Team = team;
			player.Race = race;
			player.Army = name + "'s army";
			player.BadgeName = name + "_badge";
			player.BannerName = name + "_banner";
			for (int i = 0; i < 5; i++)
				player.UserColors[i] = System.Drawing.Color.FromArgb(255 - i, 10 * i, 20 + i, 30 + i);
			return (player);
		}

		public void Write(string path)
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write(new byte[89]);
				w.Write(Ticks);
				w.Write(new byte[24 + 8 + 4]);
				w.Write(FoldinfoSize);
				w.Write(new byte[13 + 8 + 12 + 8 + 20]);
				w.Write(Players.Count);
				w.Write(MapBlockSize);
				w.Write(new byte[8]);
				Unicode(w, MapName);
				Ascii(w, MapName);
				w.Write(new byte[21 + 8 + 4]);
				w.Write(8);
				w.Write(0);
				w.Write(Encoding.ASCII.GetBytes("mapfiles"));
				w.Write(new byte[8 + 4]);
				w.Write(DatabaseSize);
				w.Write(new byte[16]);
				w.Write(Settings.Count);
				foreach (KeyValuePair<string, int> setting in Settings)
				{
					w.Write(setting.Value);
					w.Write(Encoding.ASCII.GetBytes(setting.Key));
				}
				w.Write((byte)0);
				Unicode(w, ReplayName);
				w.Write(0);
				w.Write(WinConditions.Count);
				foreach (int condition in WinConditions)
					w.Write(condition);
				for (int x = 0; x < Players.Count; x++)
				{
					byte[] block = PlayerBlock(Players[x], x);
					w.Write(new byte[8]);
					w.Write(x);
					/// the block size counts from after the next int
					w.Write(block.Length - 4);
					w.Write(block);
				}
				w.Write(GameData);
			}
		}

		private static byte[] PlayerBlock(Player p, int number)
		{
			MemoryStream block = new MemoryStream();
			BinaryWriter b = new BinaryWriter(block);
			b.Write(new byte[4 + 8 + 8]);
			b.Write(number);
			Unicode(b, p.Name);
			b.Write(0);
			b.Write(p.Team - 1);
			Ascii(b, p.Race);
			b.Write(new byte[4 + 8 + 12 + 8 + 4]);
			b.Write(p.Army.Length);
			b.Write(0);
			b.Write(Encoding.ASCII.GetBytes(p.Army));
			b.Write(new byte[8 + 12]);
			Unicode(b, p.Army);
			foreach (System.Drawing.Color c in p.UserColors)
				b.Write(new byte[] { c.B, c.G, c.R, c.A });
			b.Write(new byte[8 + 12 + 8 + 8]);
			Ascii(b, p.BadgeName);
			b.Write(new byte[8 + 28 + 8 + 12]);
			Picture(b, 64, 64);
			b.Write(new byte[8 + 12 + 8 + 8]);
			Ascii(b, p.BannerName);
			b.Write(new byte[8 + 28 + 8 + 12]);
			Picture(b, 64, 96);
			/// fields the library does not read, skipped by the block size
			b.Write(new byte[16]);
			return (block.ToArray());
		}

		/// <summary>
		/// Pixels stored blue, green, red, alpha; the blue of each pixel is its row in the file
		/// </summary>
		private static void Picture(BinaryWriter b, int width, int height)
		{
			for (int row = 0; row < height; row++)
				for (int col = 0; col < width; col++)
					b.Write(new byte[] { (byte)row, 0, 0, 255 });
		}

		private static void Ascii(BinaryWriter w, string text)
		{
			w.Write(text.Length);
			w.Write(Encoding.ASCII.GetBytes(text));
		}

		private static void Unicode(BinaryWriter w, string text)
		{
			w.Write(text.Length);
			w.Write(Encoding.Unicode.GetBytes(text));
		}
	}
}
