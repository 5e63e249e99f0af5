/*
 * Drives the PlayerDetails page, the Logger and the built SyveRio program against replays that
 * ReplayWriter writes into each test's temporary folder. ShowPage copies what Program.Main does:
 * it sets log before the page is added, then sets replay_filename and hides and shows the page so
 * that it loads that replay. It then returns the lvPlayers tree. The last test starts SyveRio.exe
 * under mono twice through Start, once without arguments and once with a replay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyveRio;
using Xunit;

namespace Tests
{
	public class PlayerDetailsTests : TempFolder
	{
		/// <summary>
		/// One form per test instance, disposed before the base class deletes the folder.
		/// </summary>
		private Form form = new Form();

		public override void Dispose()
		{
			form.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Shows the page in a form and gives it the replay the way the program's start does
		/// </summary>
		private TreeView ShowPage(PlayerDetails page, ReplayWriter writer)
		{
			string replay = Path.Combine(folder, "replay.rec");
			writer.Write(replay);
			page.log = new Logger(Path.Combine(folder, "test.log"));
			form.Controls.Add(page);
			form.Show();
			// replay_filename is set only after the form is shown; the Hide and Show pair then
			// makes the page load it, as in Program's Shown handler.
			page.replay_filename = replay;
			page.Hide();
			page.Show();
			// Looks up the child control by its Name; the cast throws if that control is not a
			// TreeView.
			return ((TreeView)page.Controls["lvPlayers"]);
		}

		private static string[] Texts(TreeNodeCollection nodes)
		{
			return (nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
		}

		[Fact]
		public void Page_ListsTeamsAndShowsTheSelectedPlayer()
		{
			PlayerDetails page = new PlayerDetails();
			TreeView tree = ShowPage(page, ReplayWriter.FourPlayers());

			// Players are grouped by the one-based team the writer was given, in writing order:
			// Alice and Carol on team 1, Bob and Dave on team 2.
			Assert.Equal(new string[] { "Team 1", "Team 2" }, Texts(tree.Nodes));
			Assert.Equal(new string[] { "Alice", "Carol" }, Texts(tree.Nodes[0].Nodes));
			Assert.Equal(new string[] { "Bob", "Dave" }, Texts(tree.Nodes[1].Nodes));

			tree.SelectedNode = tree.Nodes[1].Nodes[0];
			Assert.Equal("Bob", page.Controls["lblPlayerNick"].Text);
			// Bob's race was written as SPACE_MARINE_RACE and shows as SPACE MARINES.
			Assert.Equal("SPACE MARINES", page.Controls["lblPlayerRace"].Text);

			// Selecting a team node rather than a player leaves the labels on the last selected
			// player, Bob.
			tree.SelectedNode = tree.Nodes[0];
			Assert.Equal("Bob", page.Controls["lblPlayerNick"].Text);
			Assert.Equal("SPACE MARINES", page.Controls["lblPlayerRace"].Text);
		}

		[Fact]
		public void Page_ListsEveryPlayerWhenTwoShareAName()
		{
			ReplayWriter writer = new ReplayWriter();
			writer.Players.Add(ReplayWriter.NewPlayer("Computer", 1, "ork_race"));
			writer.Players.Add(ReplayWriter.NewPlayer("Computer", 1, "eldar_race"));
			writer.Players.Add(ReplayWriter.NewPlayer("Alice", 2, "chaos_marine_race"));
			TreeView tree = ShowPage(new PlayerDetails(), writer);

			Assert.Equal(new string[] { "Team 1", "Team 2" }, Texts(tree.Nodes));
			// Both players named Computer get a node, so players are not merged by name.
			Assert.Equal(new string[] { "Computer", "Computer" }, Texts(tree.Nodes[0].Nodes));
			Assert.Equal(new string[] { "Alice" }, Texts(tree.Nodes[1].Nodes));
		}

		[Fact]
		public void Logger_AppendsALinePerMessage()
		{
			string log = Path.Combine(folder, "test.log");
			Logger logger = new Logger(log);
			logger.Write(LogLevel.ERROR, "first");
			logger.Write(LogLevel.ERROR, "second");

			string[] lines = File.ReadAllLines(log);
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(" ERROR second", lines[1]);
			// The first 19 characters hold the yyyy-MM-dd HH:mm:ss stamp Logger writes, which must
			// lie within a minute of now.
			Assert.True(DateTime.Now - DateTime.Parse(lines[0].Substring(0, 19)) < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public void Program_ShowsAReplayWithItsBackground()
		{
			string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyveRio.exe");
			string log = Path.Combine(Path.GetDirectoryName(program), "SyveRio.log");
			string replay = Path.Combine(folder, "replay.rec");
			ReplayWriter.FourPlayers().Write(replay);
			// Deleting the log first means the check at the end only sees a log written by this
			// run.
			File.Delete(log);

			Process usage = Start(program, "");
			// With no argument the program prints its usage and returns, so both reading the
			// output to the end and waiting for exit finish.
			Assert.Contains("Usage", usage.StandardOutput.ReadToEnd());
			Assert.True(usage.WaitForExit(30000));

			Process shown = Start(program, "\"" + replay + "\"");
			/// still showing its window after a while, and the background was found beside it
			bool exited = shown.WaitForExit(5000);
			// A program still running after five seconds is killed before the asserts, so it is
			// not left open whether they pass or fail.
			if (!exited)
				shown.Kill();
			Assert.False(exited);
			// No log file means nothing went through Logger, whose only level is ERROR, while the
			// replay loaded.
			Assert.False(File.Exists(log));
		}

		private static Process Start(string program, string arguments)
		{
			// The program path is quoted for mono; shell execute is off because redirecting
			// standard output requires it.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			return (Process.Start(start));
		}
	}
}
