using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

namespace W40K_Replay_Library
{
	/// <summary>
	/// Replay File Class
	/// </summary>
    public class ReplayLibrary
    {
		// the main streamfile for the maps

		/// <summary>
		/// The main stream file for the replay times...useful to have it global, because
		/// I can access the same FileStream in each of the streamreaders...
		/// </summary>
		private Stream replay_file;

		// vars for storing info

		/// <summary>
		/// Variables containing each part of the header...They're mainly accessed
		/// by properties defined below them...
		/// </summary>
        private string _mapname;
        private string _replayname;
		private string _datemodified;
		private string _duration;
		private Player[] _playerdetails;
		private int _numplayers;
		private int _mapblocksize;
		private long _foldinfo_position = 0;
		private long _replay_name_position = 0;
		private long _replay_name_end_position = 0;
		private long _database_position = 0;

		// the following are all the win condition values

		/// <summary>
		/// The last values are for storing the chat values that were in
		/// the replay file
		/// </summary>
		private bool _annihilate = false;
		private bool _assassinate = false;
		private bool _controlarea = false;
		private bool _destroyhq = false;
		private bool _economicvictory = false;
		private bool _takeandhold = false;
		private bool _suddendeath = false;
		private Hashtable replay_hash = new Hashtable();

		// the following are the other game variables

		/// <summary>
		/// More variables for storing header content that are only
		/// accessed via properties, as you can see below!
		/// </summary>
		private int _aidifficulty;
		private int _startingresources;
		private int _lockteams;
		private int _cheatsenabled;
		private int _startinglocation;
		private int _gamespeed;
		private int _resourcesharing;
		private int _resourcerate;

		/// <summary>
		/// This is just a variable that when set to true (its default) will
		/// mean that the map name will be automatically translated into a real
		/// name...
		/// </summary>
		public bool auto_convert = true;

		/// <summary>
		/// Is this needed...maybe not!
		/// </summary>
		public ReplayLibrary ()
		{
		}

		// various properties...none of which allow any writing or modification
		// so that they're always correct!

		/// <summary>
		/// This is the natural map name, usually translated from it's
		/// file name...If readonly I would recommend the auto convert value
		/// as above!
		/// </summary>
		public string MapName
		{
			get {return (_mapname);}
		}

		/// <summary>
		/// This is the name given by the player...not the same as the
		/// natural replay file name at all!
		/// </summary>
		public string ReplayName
		{
			get {return (_replayname);}
		}

		/// <summary>
		/// Basically, to do with time and date!
		/// </summary>
		public string DateModified
		{
			get {return (_datemodified);}
		}

		/// <summary>
		/// How long (in minutes) was the replay...needs a little
		/// work in calculating the processor speed to work it out...
		/// </summary>
		public string Duration
		{
			get {return (_duration);}
		}

		/// <summary>
		/// How many players were there in the replay
		/// </summary>
		public int NumPlayers
		{
			get {return (_numplayers);}
		}

		/// <summary>
		/// Size of the map block...not shown in game, but possibly more
		/// pertinent?
		/// </summary>
		public int MapBlockSize
		{
			get {return (_mapblocksize);}
		}

		/// <summary>
		/// AI difficulty (obv. caused by having AIs in the game)
		/// </summary>
		public int AIDifficulty
		{
			get {return (_aidifficulty);}
		}

		/// <summary>
		/// Start resources, as in # in the ore & req screen
		/// </summary>
		public int StartingResources
		{
			get {return (_startingresources);}
		}

		/// <summary>
		/// Whether teams were locked...
		/// </summary>
		public int LockTeams
		{
			get {return (_lockteams);}
		}

		/// <summary>
		/// Were cheats on...
		/// </summary>
		public int CheatsEnabled
		{
			get {return (_cheatsenabled);}
		}

		/// <summary>
		/// Start location in the start location tickbox in the host game game menu
		/// </summary>
		public int StartingLocation
		{
			get {return (_startinglocation);}
		}

		/// <summary>
		/// Game speed...
		/// </summary>
		public int GameSpeed
		{
			get {return (_gamespeed);}
		}

		/// <summary>
		/// Teksharing...
		/// </summary>
		public int ResourceSharing
		{
			get {return (_resourcesharing);}
		}

		/// <summary>
		/// Headcount flow rate in game...
		/// </summary>
		public int ResourceRate
		{
			get {return (_resourcerate);}
		}

		/// <summary>
		/// These the following windows creating the Win Conditions for the game
		/// They are pretty obvious, and I don't have the power to explain them!
		/// </summary>
		public bool Annihilate
		{
			get {return (_annihilate);}
		}
		public bool Assassinate
		{
			get {return (_assassinate);}
		}
		public bool ControlArea
		{
			get {return (_controlarea);}
		}
		public bool DestroyHQ
		{
			get {return (_destroyhq);}
		}
		public bool EconomicVictory
		{
			get {return (_economicvictory);}
		}
		public bool TakeAndHold
		{
			get {return (_takeandhold);}
		}
		public bool SuddenDeath
		{
			get {return (_suddendeath);}
		}

		/// <summary>
		/// An array containing all the known useful details about each player
		/// This is the Player object which contain Name, Team, Race, etc.
		/// </summary>
		public Player[] PlayerDetails
		{
			get {return (_playerdetails);}
		}

		/// <summary>
		/// Position in the replay of the replay name...for renaming, 
		/// will need the position of where it was to start, and then finish
		/// (or simply start + length)
		/// 
		/// Left in as byte positions, as opposed to anything else since the stream
		/// is as bytes, even if we work it out...how would be want it?
		/// </summary>
		public long ReplayNamePosition
		{
			get {return (_replay_name_position);}
		}
		public long ReplayNameEndPosition
		{
			get {return (_replay_name_end_position);}
		}

		/// <summary>
		/// For the renaming as well...'anchor points'
		/// </summary>
		public long DatabasePosition
		{
			get {return (_database_position);}
		}
		public long FoldinfoPosition
		{
			get {return (_foldinfo_position);}
		}

		/// <summary>
		/// Works out the byte count of a length field read from the replay, making sure
		/// it is not negative and fits in what is left of the stream
		/// </summary>
		private static int CheckedSize(BinaryReader br, int count, int unitSize)
		{
			long size = (long)count * unitSize;
			// Rejects negative counts, products too big for an int, and lengths past the end of
			// the stream, e.g. count 10 with unitSize 2 needs 20 bytes left.
			if (count < 0 || size > int.MaxValue || size > br.BaseStream.Length - br.BaseStream.Position)
				throw new EndOfStreamException();
			return ((int)size);
		}

		/// <summary>
		/// This be long...whereas it goes through all of the replay header, and processes all
		/// the information in the replay...if it's been done wrong, the game won't load the
		/// replay, and in game there won't be any useful details!
		/// </summary>
		private void ProcessReplayHeader ()
		{
			/// This is the key streamreader for reading the file (of course it is!)
			/// I have encoded it to ASCII since the game is in English and has no Unicode...
			/// Or other language codings I need to worry about!
			/// If the file is read incorrectly only some older version of dawn of war will
			/// play them...and even then, only a limited number :-)
			BinaryReader br = new BinaryReader (replay_file, Encoding.ASCII);
			/// a whole bunch of mainly redundant bytes in the header...
			br.ReadChars(89);
			/// Read the duration (and correct it)
			int duration = br.ReadInt32();
			/// more redundant bytes...as I don't see a use for them
			br.ReadChars(24);
			br.ReadChars(8);
			byte[] fi_game_length = br.ReadBytes(4);
			// Saved before reading the length field so RenameInternalReplay can later rewrite this
			// size in place.
			_foldinfo_position = br.BaseStream.Position;
			int fi_length = br.ReadInt32();
			br.ReadChars(13);
			br.ReadChars(8);
			byte[] game_ticks = br.ReadBytes(4);
			byte[] mincrp = br.ReadBytes(4);
			byte[] maxcrp = br.ReadBytes(4);
			br.ReadChars(8);
			br.ReadChars(20);
			/// This is the number of players in the game
			_numplayers = br.ReadInt32();
			/// This is the map block size
			_mapblocksize = br.ReadInt32();
			byte[] completionflag = br.ReadBytes(4);
			br.ReadChars(4);
			int mapname_size = br.ReadInt32();
			// The first map name copy is two bytes per character; the count is in characters,
			// hence unitSize 2.
			byte[] mapname_unicode_padding = br.ReadBytes(CheckedSize(br, mapname_size, 2));
			int mapname_size2 = br.ReadInt32();
			char[] mapname_byts = br.ReadChars(CheckedSize(br, mapname_size2, 1));
			_mapname = new string(mapname_byts);
			br.ReadChars(21);
			br.ReadChars(8);
			byte[] unknown_int16 = br.ReadBytes(4);
			int ffilename_length1 = br.ReadInt32();
			int ffilename_unknown = br.ReadInt32();
			br.ReadChars(CheckedSize(br, ffilename_length1, 1));
			br.ReadChars(8);
			byte[] datetime_int8 = br.ReadBytes(4);

			// Anchor for the block size that RenameInternalReplay adjusts when the replay name
			// changes length.
			_database_position = br.BaseStream.Position;

			br.ReadChars(20);
			int num_settings = br.ReadInt32(); //mod data
			for(int k=0;k<num_settings;k++)
			{
				//mod data
				int iData=br.ReadInt32();
				char[] c_setting = br.ReadChars(4);
				string setting = new string(c_setting);
				// Each setting is an int value followed by a four-character tag; unknown tags are
				// read and ignored.
				switch (setting)
				{
					/// These are the actual replay settings :-)
					case "FDIA":
						_aidifficulty=iData;
						break;
					case "TSSR":
						_startingresources=iData;
						break;
					case "MTKL":
						_lockteams=iData;
						break;
					case "AEHC":
						_cheatsenabled=iData;
						break;
					case "COLS":
						_startinglocation=iData;
						break;
					case "DPSG":
						_gamespeed=iData;
						break;
					case "HSSR":
						_resourcesharing=iData;
						break;
					case "TRSR":
						_resourcerate=iData;
						break;
					default:
						break;
				}
			}

			br.ReadByte();
			// Points at the name's length field, not the text, so the rename can rewrite both.
			_replay_name_position = br.BaseStream.Position;
			/// This is the actual replay name...
			int replayname_size = br.ReadInt32();
			// The name is UTF-16, two bytes per character, so the byte count is twice the stored
			// length.
			byte[] replayname_bytes = br.ReadBytes(CheckedSize(br, replayname_size, 2));
			UnicodeEncoding ue = new UnicodeEncoding();
			_replayname = ue.GetString(replayname_bytes);
			_replay_name_end_position = br.BaseStream.Position;

			int date_modified = br.ReadInt32();
			/// This is where win conditions are processed
			int num_win_cons = br.ReadInt32();
			// Conditions absent from the list are false, also when this instance read another
			// replay before; a listed value not matched below is ignored.
			_annihilate = _assassinate = _controlarea = _destroyhq = _economicvictory = _suddendeath = _takeandhold = false;
			for (int n=0;n<num_win_cons;n++)
			{
				int winbytes = br.ReadInt32();
				switch (winbytes)
				{
					/// all those nice bits stored in the win_con_bytes variable...
					/// not exactly elegent, but just quick!
					/// as you can see:
					case -157708158: // annihilate
						_annihilate = true;
						break;
					case -1158102879: // assassinate
						_assassinate = true;
						break;
					case 735076042: // control area
						_controlarea = true;
						break;
					case 863969525: // destroy HQ
						_destroyhq = true;
						break;
					case -779857721: // economic victory
						_economicvictory = true;
						break;
					case -1826760460: // sudden death
						_suddendeath = true;
						break;
					case 1959084950: // take and hold
						_takeandhold = true;
						break;
					default:
						break;
				}
			}

			/// This bit retrives the player details...
			/// I have to re-initialise the array of player details...I can't just
			/// add them 1 by 1...if I could, I wouldn't
			_playerdetails = new Player[CheckedSize(br, _numplayers, 1)];
			for (int x=0;x<_numplayers;x++)
			{
				/// Read the player block size value
				_playerdetails[x] = new Player();
				char[] padding2 = br.ReadChars(8);
				int planum = br.ReadInt32();
				/// Store the block size value
				int block_size = br.ReadInt32();
				// Start of the player block, used at the end to skip whatever fields are not
				// parsed.
				int block_start = Convert.ToInt32(br.BaseStream.Position);
				int padding6 = br.ReadInt32();
				// The block size counts from after the next int, so four is added to measure from
				// block_start.
				block_size += 4;
				padding2 = br.ReadChars(8);
				padding6 = br.ReadInt32();
				int padding5 = br.ReadInt32();
				planum = br.ReadInt32();
				int planamesize = br.ReadInt32();
				// the unicode teams name = name of the player!
				byte[] uniplayer_name = br.ReadBytes(CheckedSize(br, planamesize, 2));
				/// The player name...
				_playerdetails[x].Name = ue.GetString(uniplayer_name);
				padding6 = br.ReadInt32();
				int team = br.ReadInt32();
				/// Work out the team...need to add one though!
				_playerdetails[x].Team = team + 1;
				int race_len = br.ReadInt32();
				char[] uniplayer_race = br.ReadChars(CheckedSize(br, race_len, 1));
				string race_name = new string(uniplayer_race);
				/// Check the race name...
				switch (race_name.ToUpper())
				{
					case "CHAOS_MARINE_RACE":
						race_name="CHAOS MARINES";
						break;
					case "SPACE_MARINE_RACE":
						race_name="SPACE MARINES";
						break;
					case "ELDAR_RACE":
						race_name="ELDAR";
						break;
					case "ORK_RACE":
						race_name="ORK";
						break;
				}
				_playerdetails[x].Race = race_name;
				/// Player name?
				planum = br.ReadInt32();
				padding2 = br.ReadChars(8);
				planum = br.ReadInt32();
				padding6 = br.ReadInt32();
				padding6 = br.ReadInt32();
				padding2 = br.ReadChars(8);
				padding5 = br.ReadInt32();
				int army_len_size = br.ReadInt32();
				padding6 = br.ReadInt32();
				char[] army_name = br.ReadChars(CheckedSize(br, army_len_size, 1));
				/// This is the structural part for the player...the actual firefight name
				/// for the player, whereas the other one (the unicode), is the name that
				/// is used to call each player in the game A.K.A. the name above the player in
				/// the game. This however is the actual kind of character name that the player
				/// is technically called in the game, I know. I know.
				padding2 = br.ReadChars(8);
				planum = br.ReadInt32();
				padding6 = br.ReadInt32();
				padding6 = br.ReadInt32();
				int uniarmy_name_size = br.ReadInt32();
				byte[] uniarmy_name = br.ReadBytes(CheckedSize(br, uniarmy_name_size, 2));

				_playerdetails[x].Army = ue.GetString(uniarmy_name);

				byte[] player_user_colours = br.ReadBytes(20);
				int counter = 0;
				/// These are the individually saved colours from the ingame colour chooser
				/// it has 5 slots...I choose the first three as my preferred colours, what
				/// they equate to I don't know. Still not being able to see the user interface
				/// of the game is frustrating me :-)
				for (int i=0;i<5;i++)
				{
					// Bytes are stored blue, green, red, alpha, so they are passed reversed into
					// FromArgb.
					_playerdetails[x].UserColors[i] = Color.FromArgb (player_user_colours[counter+3], player_user_colours[counter+2], player_user_colours[counter+1], player_user_colours[counter]);
					counter +=4;
					
				}
				padding2 = br.ReadChars(8);
				planum = br.ReadInt32();
				padding6 = br.ReadInt32();
				padding6 = br.ReadInt32();
				padding2 = br.ReadChars(8);
				padding5 = br.ReadInt32();
				padding6 = br.ReadInt32();
				int badge_name_size = br.ReadInt32();
				_playerdetails[x].BadgeName = new string(br.ReadChars(CheckedSize(br, badge_name_size, 1)));
				padding2 = br.ReadChars(8);
				padding2 = br.ReadChars(28);
				padding2 = br.ReadChars(8);
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				
				/// This is the badge/icon/whatever-you-want-to-call-it...it's typically
				/// 64x64 pixels...how the alpha value gets stored is anyones guess, as it
				/// should be whole bytes...
				byte[] badge_bytes = br.ReadBytes (64*64*4);
				_playerdetails[x].Badge = new Bitmap(64,64);
				int counter2 = 0;
				for (int xx=0;xx<64;xx++)
				{
					for (int yy=0;yy<64;yy++)
					{
						/// This is the bit you can't really see...it pulls out the badge image...
						_playerdetails[x].Badge.SetPixel(yy,xx, Color.FromArgb (badge_bytes[counter2+3], badge_bytes[counter2+2], badge_bytes[counter2+1], badge_bytes[counter2]));
						counter2 +=4;
					}
				}
				/// Image is flipped...
				_playerdetails[x].Badge.RotateFlip (RotateFlipType.RotateNoneFlipY);
				padding2 = br.ReadChars(8);
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				padding2 = br.ReadChars(8);
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				int banner_name_size = br.ReadInt32();
				/// Get the name of the embleme file for saving!
				_playerdetails[x].BannerName = new string(br.ReadChars(CheckedSize(br, banner_name_size, 1)));
				padding2 = br.ReadChars(8);
				padding2 = br.ReadChars(28);
				padding2 = br.ReadChars(8);
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				padding5 = br.ReadInt32();
				/// Emblem is 64 x 96
				byte[] banner_bytes = br.ReadBytes (64*96*4);
				_playerdetails[x].Banner = new Bitmap(64,96);
				int counter3 = 0;
				for (int xx=0;xx<96;xx++)
				{
					for (int yy=0;yy<64;yy++)
					{
						/// Get the Banner pixel by pixel
						_playerdetails[x].Banner.SetPixel(yy,xx, Color.FromArgb (banner_bytes[counter3+3], banner_bytes[counter3+2], banner_bytes[counter3+1], banner_bytes[counter3]));
						counter3 +=4;					
					}
				}
				/// Flipped image
				_playerdetails[x].Banner.RotateFlip (RotateFlipType.RotateNoneFlipY);
				/// Skip to the end of this player's block for the next player if there is one...
				int block_skip = block_size- (Convert.ToInt32(br.BaseStream.Position) - block_start);
				// Capped at the bytes left so a short final block does not read past the end.
				br.ReadChars((int)Math.Min(block_skip, br.BaseStream.Length - br.BaseStream.Position));
			}

			/// No ticks to minutes conversion here
			/// Game times and durations obviously are different, as we'll have
			/// to work out based on machine load...(Longest game is not the longest in real
			/// time...obviously)

			/// This is how the duration is worked out...it works well with the single
			/// player game I used (and the shortest multiplayer game I had as well...
			/// but haven't checked against a longer multiplayer game...Postulate, the game will
			/// run slower on a machine with heavier load?
			duration /= 8;			
			int rem_seconds = duration % 60;
			int durationmins = ((duration - rem_seconds) / 60);

			/// Set the duration, formatted as it is inside the game
			_duration = durationmins.ToString("D2") + ":" + rem_seconds.ToString("D2");
			/// This is the auto conversion process to convert filenames into nice procesed
			/// names for map names

			/// Firstly it will get the filename from the pathname...giving a string starting
			/// with "\"
			if (auto_convert)
			{
				// A name with no path (LastIndexOf gives -1) is taken whole, as if it had one.
				int where = _mapname.LastIndexOf(@"\");
				_mapname = @"\" + _mapname.Substring(where + 1);
				/// Remove the 1st 3 characters of the filename
				_mapname = _mapname.Remove(0,3);
				/// If the first character is now an underscore, remove it...
				if (_mapname[0] == '_')
					_mapname = _mapname.Remove(0,1);
				/// Replace all others internal underscores with spaces, and convert to upper case
				_mapname = _mapname.Replace("_"," ");
				_mapname = _mapname.ToUpper();
				/// Obviously you don't have to do any of this
				/// OH, if you did want the raw filename - just set auto_convert to
				/// false :-D
			}
		}

		/// <summary>
		/// Opens a replay file for reading header info
		/// This also starts the processing of the replay header for
		/// retrieving data about the replay
		/// 
		/// There is no scan through the rest of the replay, just the header
		/// </summary>
		/// <param name="replay">The file to open</param>
		/// <returns></returns>
        public bool OpenReplay (string replay)
        {
			/// Setting up a FileInfo object to get the datemodified value so I don't
			/// have to do it manually...
			try
			{
				FileInfo fDetail = new FileInfo (replay);
				// Taken from the file system, not from the replay header.
				_datemodified = fDetail.LastWriteTime.ToString("dd/MM/yy HH:mm");
				/// Open the FileStream
				replay_file = File.OpenRead (replay);
				/// Start processing the header...
				ProcessReplayHeader ();
            }
            catch (Exception)
            {
                // A failure may leave replay_file open; CloseReplay is still needed to release it.
                return (false);
            }
			return (true);
        }

		/// <summary>
		/// Closes a Replay file that has been opened by OpenReplay
		/// At the moment, it's needless if no write capabilities are used
		/// However, if this is extended to allow replay writing to take place
		/// some more functionality will be added to this function
		/// </summary>
		/// <returns></returns>
        public bool CloseReplay ()
        {
			try
            {
				// Fails and returns false if no replay was opened.
				replay_file.Close();
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

		/// <summary>
		/// Renames the replay in it's internal structure, as it needs to be
		/// renamed in several places (or at least, that's the way I have 
		/// decided to do it...
		/// </summary>
		/// <param name="replay_filename">Replay file to modify</param>
		/// <param name="foldinfo_position">Was obtained beforehand, to save processing this again</param>
		/// <param name="database_position">Also saved beforehand</param>
		/// <param name="old_length">Old length of the replayname (for length change calcs)</param>
		/// <param name="replay_name_position">Beginning of the replay name text</param>
		/// <param name="replay_name_end_position">End of the text (much coz?)</param>
		/// <param name="new_replay_name">The replayname that will overwrite the old one</param>
		/// <returns></returns>
		public static bool RenameInternalReplay(string replay_filename, long foldinfo_position, long database_position,
			int old_length, long replay_name_position, long replay_name_end_position, string new_replay_name)
		{
			Stream replay = null;
			try
			{
				/// Encode the text as unicode
				UnicodeEncoding encoding = new UnicodeEncoding ();
				byte[] rName = encoding.GetBytes(new_replay_name);
				/// open the stream and create the readers and writers
				replay = File.Open(replay_filename, FileMode.Open, FileAccess.Read);
				BinaryReader replay_reader = new BinaryReader (replay);

				// Skips to the database anchor just to read the old block size, then rewinds.
				replay_reader.ReadBytes (Convert.ToInt32(database_position));
				
				/// Reading ahead to get the foldinfo block sizem as well as the database
				/// block size which need to increment appropriately to allow the game to run
				/// properly...
				int db_size = replay_reader.ReadInt32();
				// Each character of the new name changes the size by two bytes, e.g. a name three
				// characters longer adds 6.
				db_size += (new_replay_name.Length - old_length)*2;
				/// Seek to the beginning of the file before writing
				replay_reader.BaseStream.Position = 0;

				/// Create an array with the new file length, as computed
				byte[] replayheader = new Byte[(uint)(replay.Length + ((new_replay_name.Length - old_length)*2))];
				/// Create a memory stream (an array) and set it ot have the replayheader as it's base
				Stream replaydata = new MemoryStream (replayheader);
				/// Write out the replayheader so far (as the foldinfo blocksize is the first alteration
				/// in the header)
				byte[] writebytes = replay_reader.ReadBytes (Convert.ToInt32(foldinfo_position));

				// The foldinfo size is also grown by the same byte delta so both sizes stay
				// consistent.
				int fi_size = replay_reader.ReadInt32();
				fi_size += (new_replay_name.Length - old_length)*2;
				byte[] fi_size_bytes = System.BitConverter.GetBytes(fi_size);
				
				replaydata.Write (writebytes, 0, writebytes.Length);	
				replaydata.Write (fi_size_bytes, 0, fi_size_bytes.Length);

				writebytes = null;
				
				/// This next bit writes the header data until the database block size needs changing
				writebytes = replay_reader.ReadBytes (Convert.ToInt32(database_position - replay_reader.BaseStream.Position));
				replaydata.Write (writebytes, 0, writebytes.Length);
				
				/// This bit perhaps highlights redundancy in my ini files...
				int old_db_size = replay_reader.ReadInt32();
				/// Fiddle with the memory stream again....don't really know why I don't do this all in
				/// teh memory stream though...Happily at the moment it's working one, so I'll see...
				fi_size_bytes = null;
				fi_size_bytes = System.BitConverter.GetBytes(db_size);
				replaydata.Write (fi_size_bytes, 0, fi_size_bytes.Length);
				writebytes = null;
				/// This is part of the not-so-much redundancy I am so concerned about, not fully discovered
				/// the wheres, whyfores and becauses of each step..."by experimentation" :D
				writebytes = replay_reader.ReadBytes (Convert.ToInt32(replay_name_position - replay_reader.BaseStream.Position));
				replaydata.Write (writebytes, 0, writebytes.Length);

				int replayname_size = replay_reader.ReadInt32();
				// Skips the old name text; old_length must match this stored length or the buffer
				// size is wrong.
				replay_reader.ReadChars(CheckedSize(replay_reader, replayname_size, 2));
				/// OK, so this is the size of the name...need to write this to the streams again!
				int replayname_size2 = rName.Length/2;
				fi_size_bytes = null;
				fi_size_bytes = System.BitConverter.GetBytes(replayname_size2);
				replaydata.Write (fi_size_bytes, 0, fi_size_bytes.Length);
				replaydata.Write (rName, 0, rName.Length);
				writebytes = null;
				/// Wrap things up
				writebytes = replay_reader.ReadBytes (Convert.ToInt32(replay.Length - replay_reader.BaseStream.Position));
				replaydata.Write (writebytes, 0, writebytes.Length);

				replaydata.Close();
				replay.Close();
			
				// The whole file is held in memory and the original is overwritten only after it
				// was fully built and closed.
				BinaryWriter bw = new BinaryWriter (File.Create(replay_filename));

				/// Write out the array, containing all the modifications...
				bw.Write(replayheader);
				bw.Close();

				return (true);
			}
			catch (Exception)
			{
				if (replay != null)
					replay.Close();
				return (false);
			}
		}

		/// <summary>
		/// A very temporary function that should be moved somewhere else...
		/// Frankly, I couldn't be bothered to reference the .net library again
		/// :-|
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetReplayFileNames (string path)
		{
			try
			{
				DirectoryInfo dinfo = new DirectoryInfo (path);
				// Only files with the .rec extension in this folder are listed; subfolders are not
				// searched.
				FileInfo [] files = dinfo.GetFiles("*.rec");
				if (files.Length>0)
				{
					if (files.Length==1)
					return (files[0].Name);
					else
					{
						string filenames = "";
						foreach(FileInfo file in files)
							filenames +=	file.Name + "|";
						// Names are joined with "|" and the trailing separator removed, e.g.
						// "a.rec|b.rec".
						filenames = filenames.Remove(filenames.LastIndexOf("|"),1);
						return (filenames);
					}
				}
			}
			catch (Exception)
			{
				// An empty folder and an unreadable folder both give null.
				return (null);
			}
			/// Return null if it guesses we got here...
			return (null);
		}
	}
}
