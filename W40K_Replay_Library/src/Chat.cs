namespace W40K_Replay_Library
{
	/// <summary>
	/// Class for chat record
	/// </summary>
	public class Chat
	{
		public Chat()
		{
		}

		/// <summary>
		/// storage for each chat string
		/// </summary>
		/// store number of ticks to give timing...
		public int ticks = 0;

		/// store the message...
		public string Message = null;
	}
}
