using System;
using System.IO;
using System.Windows.Forms;

namespace SyveRio
{
	/// <summary>
	/// Starts the program on one replay, showing its players page
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("Usage: SyveRio.exe REPLAY.rec");
				return;
			}

			PlayerDetails page = new PlayerDetails();
			/// log must be set before the page loads
			page.log = new Logger(Path.Combine(Application.StartupPath, "SyveRio.log"));
			Form window = new Form();
			window.Text = "SyveRio - " + Path.GetFileName(args[0]);
			window.ClientSize = page.Size;
			window.Controls.Add(page);
			/// The page reloads from replay_filename each time it is shown again
			window.Shown += delegate
			{
				page.replay_filename = args[0];
				page.Hide();
				page.Show();
			};
			Application.Run(window);
		}
	}
}
