using System.Drawing;

namespace W40K_Replay_Library
{
	/// <summary>
	/// Replay Player class...
	/// Stores information about each player in the replay:
	/// Name
	/// Team
	/// Race
	/// Army: ie. "6th Company"
	/// Badge: the small emblem above the race symbol on the main menu, perfectly square
	/// BadgeName: stored in the replay as the filename fo the badge
	/// Banner: the larger emblem on the main menu, taller than wide
	/// BannerName: as well
	/// UserColors[]: the player colours customisable on the main menu
	/// </summary>
	public class Player
	{
		/// <summary>
		/// Contains the player details. This is defined to make it easier
		/// to handle the changing to naming to identify each player object
		/// and to allow for easily comparison of all available players...
		/// Comments pretty much explain it all!
		/// </summary>
		public string Name = null;
		/// <summary>
		/// Team is stored one-based; the header holds it zero-based and ProcessReplayHeader adds
		/// one.
		/// </summary>
		public int Team = 0;
		public string Race = null;
		public string Army = null;
		public Bitmap Badge = null;
		public string BadgeName = null;
		public Bitmap Banner = null;
		public string BannerName = null;
		/// <summary>
		/// Always five slots, filled from 20 bytes of the header, four bytes per colour.
		/// </summary>
		public Color[] UserColors = new Color[5];
	}
}
