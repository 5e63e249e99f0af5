/*
 * A user control that lists the teams and players of the replay named by replay_filename and shows
 * the selected player's race icon, badge, banner and colour strip. Each time the control becomes
 * visible, except for the first change after Load, it clears the detail widgets and reopens the
 * replay through the replay library. It then rebuilds the tree under "Team N" parent nodes and
 * refills player_hash by player name. Selecting a player node looks that name up in player_hash to
 * fill the details. log is written when an image file fails to load.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace SyveRio
{
	/// <summary>
	/// This class will list all players and their 
	/// related information. All of the information
	/// is parsed from the .rec file (i.e. pictures are
	/// stored in a certain format in the file and need
	/// to be decoded into actual .bmp format).
	/// </summary>
	public class PlayerDetails : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TreeView lvPlayers;
		private System.Windows.Forms.Label lblPlayers;
		private System.Windows.Forms.PictureBox pctPlayerBanner;
		private System.Windows.Forms.PictureBox pctPlayerRace;
		private System.Windows.Forms.PictureBox pctPlayerBadge;
		private System.Windows.Forms.PictureBox pctPlayerColors;
		private System.Windows.Forms.Label lblPlayerNick;
		public string replay_filename;
		/// <summary>
		/// Set true by Load and cleared by the next VisibleChanged, so the first visibility change
		/// after loading does not rebuild the list.
		/// </summary>
		private bool just_loaded = false;
		private System.Windows.Forms.Label lblPlayerRace;
		private System.Windows.Forms.Label lblPlayerBadge;
		private System.Windows.Forms.Label lblPlayerBanner;
		/// <summary>
		/// Maps player name to W40K_Replay_Library.Player; cleared and refilled together with the
		/// tree so both always describe the same replay.
		/// </summary>
		Hashtable player_hash = new Hashtable();
		public Logger log = null;

		private System.ComponentModel.Container components = null;

		public PlayerDetails()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lvPlayers = new System.Windows.Forms.TreeView();
			this.lblPlayers = new System.Windows.Forms.Label();
			this.pctPlayerBanner = new System.Windows.Forms.PictureBox();
			this.pctPlayerRace = new System.Windows.Forms.PictureBox();
			this.pctPlayerBadge = new System.Windows.Forms.PictureBox();
			this.pctPlayerColors = new System.Windows.Forms.PictureBox();
			this.lblPlayerNick = new System.Windows.Forms.Label();
			this.lblPlayerRace = new System.Windows.Forms.Label();
			this.lblPlayerBadge = new System.Windows.Forms.Label();
			this.lblPlayerBanner = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lvPlayers
			// 
			this.lvPlayers.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lvPlayers.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lvPlayers.ImageIndex = -1;
			this.lvPlayers.Location = new System.Drawing.Point(152, 24);
			this.lvPlayers.Name = "lvPlayers";
			this.lvPlayers.SelectedImageIndex = -1;
			this.lvPlayers.Size = new System.Drawing.Size(488, 248);
			this.lvPlayers.TabIndex = 0;
			this.lvPlayers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.lvPlayers_AfterSelect);
			// 
			// lblPlayers
			// 
			this.lblPlayers.BackColor = System.Drawing.Color.Transparent;
			this.lblPlayers.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPlayers.Location = new System.Drawing.Point(152, 0);
			this.lblPlayers.Name = "lblPlayers";
			this.lblPlayers.Size = new System.Drawing.Size(488, 24);
			this.lblPlayers.TabIndex = 2;
			this.lblPlayers.Text = "Teams && Players";
			this.lblPlayers.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pctPlayerBanner
			// 
			this.pctPlayerBanner.BackColor = System.Drawing.Color.Transparent;
			this.pctPlayerBanner.Location = new System.Drawing.Point(506, 304);
			this.pctPlayerBanner.Name = "pctPlayerBanner";
			this.pctPlayerBanner.Size = new System.Drawing.Size(64, 96);
			this.pctPlayerBanner.TabIndex = 4;
			this.pctPlayerBanner.TabStop = false;
			this.pctPlayerBanner.Visible = false;
			// 
			// pctPlayerRace
			// 
			this.pctPlayerRace.BackColor = System.Drawing.Color.Transparent;
			this.pctPlayerRace.Location = new System.Drawing.Point(322, 304);
			this.pctPlayerRace.Name = "pctPlayerRace";
			this.pctPlayerRace.Size = new System.Drawing.Size(128, 128);
			this.pctPlayerRace.TabIndex = 5;
			this.pctPlayerRace.TabStop = false;
			this.pctPlayerRace.Visible = false;
			// 
			// pctPlayerBadge
			// 
			this.pctPlayerBadge.BackColor = System.Drawing.Color.Transparent;
			this.pctPlayerBadge.Location = new System.Drawing.Point(218, 336);
			this.pctPlayerBadge.Name = "pctPlayerBadge";
			this.pctPlayerBadge.Size = new System.Drawing.Size(64, 64);
			this.pctPlayerBadge.TabIndex = 6;
			this.pctPlayerBadge.TabStop = false;
			this.pctPlayerBadge.Visible = false;
			// 
			// pctPlayerColors
			// 
			this.pctPlayerColors.BackColor = System.Drawing.Color.Transparent;
			this.pctPlayerColors.Location = new System.Drawing.Point(282, 456);
			this.pctPlayerColors.Name = "pctPlayerColors";
			this.pctPlayerColors.Size = new System.Drawing.Size(200, 15);
			this.pctPlayerColors.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pctPlayerColors.TabIndex = 7;
			this.pctPlayerColors.TabStop = false;
			this.pctPlayerColors.Visible = false;
			// 
			// lblPlayerNick
			// 
			this.lblPlayerNick.BackColor = System.Drawing.Color.Transparent;
			this.lblPlayerNick.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPlayerNick.ForeColor = System.Drawing.Color.Black;
			this.lblPlayerNick.Location = new System.Drawing.Point(274, 280);
			this.lblPlayerNick.Name = "lblPlayerNick";
			this.lblPlayerNick.Size = new System.Drawing.Size(216, 24);
			this.lblPlayerNick.TabIndex = 8;
			this.lblPlayerNick.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblPlayerNick.Visible = false;
			// 
			// lblPlayerRace
			// 
			this.lblPlayerRace.BackColor = System.Drawing.Color.Transparent;
			this.lblPlayerRace.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPlayerRace.ForeColor = System.Drawing.Color.Black;
			this.lblPlayerRace.Location = new System.Drawing.Point(314, 432);
			this.lblPlayerRace.Name = "lblPlayerRace";
			this.lblPlayerRace.Size = new System.Drawing.Size(144, 16);
			this.lblPlayerRace.TabIndex = 9;
			this.lblPlayerRace.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblPlayerBadge
			// 
			this.lblPlayerBadge.BackColor = System.Drawing.Color.Transparent;
			this.lblPlayerBadge.ForeColor = System.Drawing.Color.Black;
			this.lblPlayerBadge.Location = new System.Drawing.Point(178, 408);
			this.lblPlayerBadge.Name = "lblPlayerBadge";
			this.lblPlayerBadge.Size = new System.Drawing.Size(149, 16);
			this.lblPlayerBadge.TabIndex = 10;
			this.lblPlayerBadge.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblPlayerBadge.Visible = false;
			// 
			// lblPlayerBanner
			// 
			this.lblPlayerBanner.BackColor = System.Drawing.Color.Transparent;
			this.lblPlayerBanner.ForeColor = System.Drawing.Color.Black;
			this.lblPlayerBanner.Location = new System.Drawing.Point(466, 408);
			this.lblPlayerBanner.Name = "lblPlayerBanner";
			this.lblPlayerBanner.Size = new System.Drawing.Size(149, 16);
			this.lblPlayerBanner.TabIndex = 11;
			this.lblPlayerBanner.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblPlayerBanner.Visible = false;
			// 
			// PlayerDetails
			// 
			this.Controls.Add(this.lblPlayers);
			this.Controls.Add(this.lvPlayers);
			this.Controls.Add(this.lblPlayerRace);
			this.Controls.Add(this.lblPlayerNick);
			this.Controls.Add(this.pctPlayerColors);
			this.Controls.Add(this.pctPlayerBanner);
			this.Controls.Add(this.pctPlayerBadge);
			this.Controls.Add(this.pctPlayerRace);
			this.Controls.Add(this.lblPlayerBanner);
			this.Controls.Add(this.lblPlayerBadge);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "PlayerDetails";
			this.Size = new System.Drawing.Size(792, 520);
			this.VisibleChanged += new System.EventHandler(this.PlayerDetails_OnVisible);
			this.Load += new System.EventHandler(this.PlayerDetails_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A missing background image is logged and the control still shows; the detail widgets
		/// start hidden in the designer code and are revealed here.
		/// </summary>
		private void PlayerDetails_Load(object sender, System.EventArgs e)
		{
			try
			{
				BackgroundImage = new Bitmap( Application.StartupPath + "/ui_icons/background.bmp");
			}
			catch(Exception)
			{
				log.Write(LogLevel.ERROR, "Failed loading background image for players page!");
			}

			lblPlayerRace.Visible = true;
			lblPlayerNick.Visible = true;
			lblPlayerBadge.Visible = true;
			lblPlayerBanner.Visible = true;
			pctPlayerBadge.Visible = true;
			pctPlayerBanner.Visible = true;
			pctPlayerRace.Visible = true;
			pctPlayerColors.Visible = true;
			just_loaded = true;
		}


		/// <summary>
		/// Linear search of the top-level nodes for the exact text "Team " plus the number; with
		/// nodes "Team 1" and "Team 3", team 3 gives 1 and team 2 gives -1.
		/// </summary>
		private int GetIndexOfTeam(int team_num)
		{
			for(int a = 0; a < lvPlayers.Nodes.Count; a++)
			{
				if(lvPlayers.Nodes[a].Text.Equals("Team " + team_num))
					return a;
			}

			return -1;
		}

		/// <summary>
		/// Populate the treeview with the player 
		/// list. Also store in a hashtable
		/// </summary>
		private void ProcessPlayerList()
		{
			// Both collections are emptied first so players from a previously shown replay do not
			// linger.
			lvPlayers.Nodes.Clear();
			player_hash.Clear();
			W40K_Replay_Library.ReplayLibrary repLib = new W40K_Replay_Library.ReplayLibrary();
			repLib.OpenReplay(replay_filename);
			W40K_Replay_Library.Player[] all_player_details = repLib.PlayerDetails;

			foreach(W40K_Replay_Library.Player player in all_player_details)
			{
				int team_index = GetIndexOfTeam(player.Team);

				TreeNode parent_node = null;
		
				// Team nodes appear in the order their first player is met, not sorted by team
				// number.
				if(team_index != -1)
					parent_node = lvPlayers.Nodes[team_index];
				else
					parent_node = lvPlayers.Nodes.Add("Team " + player.Team);
		
				parent_node.Nodes.Add(player.Name);
				
				// Two players with the same name share one entry, the later player's.
				player_hash[player.Name] = player;  //Push player into hashtable
			}
		}

		/// <summary>
		/// Fires on both showing and hiding; only a show that does not come straight after Load
		/// resets the details and reloads the replay, while just_loaded is cleared in every case.
		/// </summary>
		private void PlayerDetails_OnVisible(object sender, System.EventArgs e)
		{
			if(!just_loaded && Visible)
			{
				pctPlayerRace.Image = null;
				pctPlayerBadge.Image = null;
				pctPlayerBadge.BackColor = Color.Transparent;	//background
				pctPlayerBanner.Image = null;
				pctPlayerBanner.BackColor = Color.Transparent; //background
				pctPlayerColors.Image = null;

				lblPlayerNick.Text = "";
				lblPlayerBadge.Text = "";
				lblPlayerBanner.Text = "";
				lblPlayerRace.Text = "";

				ProcessPlayerList();
				lvPlayers.ExpandAll();
			}

			just_loaded = false;	//Reset
		}


		/// <summary>
		/// Fetches the player object based on the name
		/// Was dynamically created and stored in the hash table
		/// </summary>
		/// <param name="player_name">Name of the player</param>
		/// <returns>The actual player object</returns>
		private W40K_Replay_Library.Player GetPlayerByName(string player_name)
		{
			// The scan finds the same entry that player_hash[player_name] would return; an unknown
			// name gives null.
			if(player_hash.ContainsKey(player_name))
			{
				IDictionaryEnumerator my_enum = player_hash.GetEnumerator();
				while(my_enum.MoveNext())
				{
					string end_key = (string)my_enum.Key;

					if(end_key.Equals(player_name))
						return (W40K_Replay_Library.Player) my_enum.Value;
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// When a new player is selected from the list, update
		/// all of the relevant details (i.e. badge, banner, user colors).
		/// </summary>
		private void lvPlayers_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Team nodes have no parent, so only player nodes update the details.
			if(lvPlayers.SelectedNode.Parent != null)
			{
				W40K_Replay_Library.Player cur_player = GetPlayerByName(lvPlayers.SelectedNode.Text);

				lblPlayerNick.Text = lvPlayers.SelectedNode.Text;
				lblPlayerBadge.Text = cur_player.BadgeName.ToUpper();
				lblPlayerBanner.Text = cur_player.BannerName.ToUpper();

				// The faction is compared in upper case. Any faction not listed here clears the
				// icon and label. The icon replaced below is disposed after the switch.
				Image old_race_icon = pctPlayerRace.Image;
				switch(cur_player.Race.ToUpper())
				{
					case "CHAOS MARINES":
					
						try
						{
							pctPlayerRace.Image = new Bitmap(Application.StartupPath + "/race_icons/chaos_icon.bmp");
						}
						catch(Exception)
						{
							log.Write(LogLevel.ERROR, "Failed to load race icon for Chaos!");
						}

						lblPlayerRace.Text = "CHAOS MARINES";

						break;

					case "SPACE MARINES":
						
						try
						{
							pctPlayerRace.Image = new Bitmap(Application.StartupPath + "/race_icons/space_icon.bmp");
						}
						catch(Exception)
						{
							log.Write(LogLevel.ERROR, "Failed to load race icon for Space Marines!");
						}

						lblPlayerRace.Text = "SPACE MARINES";

						break;

					case "ELDAR":
						try
						{
							pctPlayerRace.Image = new Bitmap(Application.StartupPath + "/race_icons/eldar_icon.bmp");
						}
						catch(Exception)
						{
							log.Write(LogLevel.ERROR, "Failed to load race icon for Eldar!");
						}

						lblPlayerRace.Text = "ELDAR";

						break;
						
					case "ORK":

						try
						{
							pctPlayerRace.Image = new Bitmap(Application.StartupPath + "/race_icons/ork_icon.bmp");
						}
						catch(Exception)
						{
							log.Write(LogLevel.ERROR, "Failed to load race icon for Ork!");
						}

						lblPlayerRace.Text = "ORK";

						break;

					default:
						
						pctPlayerRace.Image = null;
						lblPlayerRace.Text = "";

						break;
				}
				// The old icon is disposed only when it was replaced. If a bitmap fails to load,
				// the previous icon stays in place and is kept. In the default branch the image
				// becomes null, so the old icon is released.
				if(old_race_icon != null && old_race_icon != pctPlayerRace.Image)
					old_race_icon.Dispose();
				
				//Add in custom badge (if it exists)
				
				if(cur_player.Badge != null)
				{
					pctPlayerBadge.Image = cur_player.Badge;
					// The badge background uses the player's second user colour and the banner
					// background uses the first.
					pctPlayerBadge.BackColor = cur_player.UserColors[1];
				}
				else
				{
					pctPlayerBadge.Image = null;
					pctPlayerBadge.BackColor = Color.Transparent;
				}


				//Add in the banner (if it exists)
				if(cur_player.Banner != null)
				{
					pctPlayerBanner.Image = cur_player.Banner;
					pctPlayerBanner.BackColor = cur_player.UserColors[0];
				}
				else
				{
					pctPlayerBanner.Image = null;
					pctPlayerBanner.BackColor = Color.Transparent;
				}

				//Create the colors preview image
				Bitmap user_colors = new Bitmap(50, 5);

				// Builds a 50x5 bitmap of five 10-pixel bands, band a filled with UserColors[a].
				// For example, a = 2 covers x 20 to 29 on all five rows. UserColors therefore
				// needs at least five entries. The picture box stretches the strip to 200x15.
				for(int a = 0; a < 5; a++)	//No,of rows (columns in bitmap)
				{
					for(int b = 0; b < 5; b++)		//No. of columns (rows in bitmap)
					{
						for(int c = 0; c < 10; c++)	//No. of stripes
						{
							user_colors.SetPixel(c + a*10, b, cur_player.UserColors[a]);
						}
					}
				}

				// The previous strip was created here on an earlier selection, so it is disposed
				// before being replaced.
				if(pctPlayerColors.Image != null)
					pctPlayerColors.Image.Dispose();
				pctPlayerColors.Image = user_colors;
			}
		}
	}
}
