/*
 * Keeps eight ranked highscore tables, one per game mode and limit, in the single static instance
 * s_T_tables, along with a title-safe-area display flag. Initialize fills every table with ten
 * preset entries. LoadScores may then replace the whole instance with one deserialized from
 * "savegame.sav" in the "Vellavex" storage container, and SaveScores writes it back.
 * CheckForHighScores picks a table and a comparison rule for the current WinningCondition, and
 * CheckBy both tests the result and inserts it into that table in memory. ToggleTitleSafeArea and
 * CheckForHighScores dereference s_T_tables, so Initialize or a successful LoadScores has to run
 * before either of them.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Heartblood.Source.Menu;

namespace Vellavex.Source
{
	/// <summary>
	/// XmlSerializer writes and reads only the public instance fields. The static s_T_tables is not
	/// part of the saved data, so a save holds the eight arrays and the title-safe flag.
	/// </summary>
	public class HighscoreTables
	{
		#region delegate
		/// <summary>
		/// Comparison used by CheckBy. The first argument is the new result and the second an entry
		/// already in the table. It returns true when the new result ranks at or above that entry,
		/// which for the score rules includes a tie.
		/// </summary>
		private delegate bool CheckFunction( HighScoreData p_data, HighScoreData p_dataFromTable );
		#endregion

		/// <summary>
		/// The one shared instance that every static member works on. It stays null until
		/// Initialize runs or LoadScores reads a save file.
		/// </summary>
		public static HighscoreTables s_T_tables;
        /// <summary>
        /// Each table is kept best-first: index 0 is the top rank, and the last index holds the
        /// entry that CheckBy drops when a new result gets in. Story, Survival and Endless rank by
        /// score, higher first.
        /// </summary>
        public HighScoreData[] m_D_tableStory;
		public HighScoreData[] m_D_tableSurvival;
        public HighScoreData[] m_D_tableEndless;
        /// <summary>
        /// CheckForHighScores chooses Time5 when the Time condition's value is 300 and Time10 when
        /// it is 600. Both rank by score, and Initialize sets only name, score and combo in them.
        /// </summary>
        public HighScoreData[] m_D_tableTime5;
        public HighScoreData[] m_D_tableTime10;
        /// <summary>
        /// The three point-limit tables serve the limits 250000, 500000 and 1000000, in that order.
        /// They are ranked through the Time comparison with the lowest time first, and Initialize
        /// sets only name, time and combo in them.
        /// </summary>
        public HighScoreData[] m_D_tablePoints1;
        public HighScoreData[] m_D_tablePoints2;
        public HighScoreData[] m_D_tablePoints3;
        /// <summary>
        /// Despite its s_ prefix this is an instance field, so it is serialized with the tables and
        /// survives a save and load. Initialize sets it to true.
        /// </summary>
        public bool s_b_useTitleSafeArea;

        /// <summary>
        /// Flips the flag on the shared instance. Because it dereferences s_T_tables, it throws
        /// NullReferenceException if nothing has been initialized or loaded yet. The new value is
        /// kept across runs only once SaveScores writes it.
        /// </summary>
        public static void ToggleTitleSafeArea()
        {
            s_T_tables.s_b_useTitleSafeArea = !s_T_tables.s_b_useTitleSafeArea;
        }

		/// <summary>
		/// Replaces s_T_tables with the saved copy only when the device is present and connected,
		/// the game is not in trial mode and saving is enabled. If any of these fails, or no save
		/// file exists, the current tables, such as the defaults from Initialize, stay as they are.
		/// </summary>
		public static void LoadScores( StorageDevice p_storageDevice ) 
        {
			// get container
            if (p_storageDevice != null && 
                (false == Guide.IsTrialMode) &&
                p_storageDevice.IsConnected &&
				ScreenManager.s_SM_screenManager.SavingEnabled )
            {
                // open container
                IAsyncResult async = p_storageDevice.BeginOpenContainer( "Vellavex", null, null );
                // Blocks until the container has opened, which turns the asynchronous open into a
                // synchronous one. EndOpenContainer then hands back the container, and the wait
                // handle is released after that.
                async.AsyncWaitHandle.WaitOne();
                StorageContainer container = p_storageDevice.EndOpenContainer( async );
                async.AsyncWaitHandle.Close();

                //check if there is a highscore file
                string s_name = "savegame.sav";
                if ( true == container.FileExists( s_name ) ) 
                {
                    //open file and deserialize it
                    Stream stream = container.OpenFile( s_name, FileMode.Open );

                    // Deserializes a whole HighscoreTables object and swaps the shared reference.
                    // All eight tables and the title-safe flag therefore come from the file at
                    // once; nothing is merged with the entries already in memory.
                    XmlSerializer serializer = new XmlSerializer( typeof( HighscoreTables ) );
                    s_T_tables = (HighscoreTables)serializer.Deserialize( stream );
                    
                    //close the file
                    stream.Close();
                    // The container is disposed on both branches, so it is not left open after the
                    // file check.
                    container.Dispose();
                }
                else
                {
                    container.Dispose();
                }
            }
		}


		// receive HighscoreData and save it to HighscoreTables
        public static void SaveScores( StorageDevice p_storageDevice )
		{
            // Uses the same gate as LoadScores, plus a signed-in gamer at the first entry of
            // PlayerIndices. If any check fails, nothing is written and the in-memory tables are
            // left untouched.
            if (p_storageDevice != null && 
                (false == Guide.IsTrialMode) &&
                p_storageDevice.IsConnected &&
                Gamer.SignedInGamers[ScreenManager.s_SM_screenManager.PlayerIndices[0]] != null &&
				ScreenManager.s_SM_screenManager.SavingEnabled )
			{
                // Open a storage container.
                IAsyncResult async =  p_storageDevice.BeginOpenContainer( "Vellavex", null, null );
                async.AsyncWaitHandle.WaitOne();
                StorageContainer container = p_storageDevice.EndOpenContainer( async );
                async.AsyncWaitHandle.Close();

                // delete file
                string s_name = "savegame.sav";
                // Any earlier save is removed first, so the file created next holds only this
                // serialization.
                if ( true == container.FileExists( s_name ) )
                    container.DeleteFile( s_name );

                // Create a new file.
                Stream stream = container.CreateFile( s_name );
                
                // serialize HighscoreData
                XmlSerializer serializer = new XmlSerializer( typeof( HighscoreTables ) );
                // Writes s_T_tables as XML, which covers the eight arrays and the title-safe flag.
                serializer.Serialize( stream, s_T_tables );
                stream.Close();

                // The stream is closed first so its data is flushed before the container is
                // disposed and its changes are committed.
                container.Dispose();
            }
		}

        /// <summary>
        /// Creates a fresh shared instance with ten entries per table and fills them with preset
        /// results, each table ordered best-first as CheckBy expects. Calling it again discards all
        /// current entries, including any that were loaded from a save.
        /// </summary>
        public static void Initialize()
        {
            s_T_tables = new HighscoreTables();
            s_T_tables.m_D_tableStory = new HighScoreData[ 10 ];
			s_T_tables.m_D_tableSurvival = new HighScoreData[ 10 ];
            s_T_tables.m_D_tableEndless = new HighScoreData[ 10 ];
            s_T_tables.m_D_tableTime5 = new HighScoreData[ 10 ];
            s_T_tables.m_D_tableTime10 = new HighScoreData[ 10 ];
            s_T_tables.m_D_tablePoints1 = new HighScoreData[ 10 ];
            s_T_tables.m_D_tablePoints2 = new HighScoreData[ 10 ];
            s_T_tables.m_D_tablePoints3 = new HighScoreData[ 10 ];
            // The title-safe flag defaults to on.
            s_T_tables.s_b_useTitleSafeArea = true;


			// Story mode
			s_T_tables.m_D_tableStory[ 0 ].name = "Vellavex";
            // Story entries set score, combo and time. Scores fall from 1000000 at index 0 to 3000
            // at index 9, the descending order that the score comparison relies on.
            s_T_tables.m_D_tableStory[ 0 ].score = 1000000;
            s_T_tables.m_D_tableStory[ 0 ].combo = 50;
            s_T_tables.m_D_tableStory[ 0 ].time = 240;

            s_T_tables.m_D_tableStory[ 1 ].name = "Masu";
            s_T_tables.m_D_tableStory[ 1 ].score = 500000;
            s_T_tables.m_D_tableStory[ 1 ].combo = 25;
            s_T_tables.m_D_tableStory[ 1 ].time = 230;

            s_T_tables.m_D_tableStory[ 2 ].name = "Masu";
            s_T_tables.m_D_tableStory[ 2 ].score = 200000;
            s_T_tables.m_D_tableStory[ 2 ].combo = 16;
			s_T_tables.m_D_tableStory[ 2 ].time = 210;

            s_T_tables.m_D_tableStory[ 3 ].name = "Masu";
            s_T_tables.m_D_tableStory[ 3 ].score = 100000;
            s_T_tables.m_D_tableStory[ 3 ].combo = 12;
			s_T_tables.m_D_tableStory[ 3 ].time = 200;

            s_T_tables.m_D_tableStory[ 4 ].name = "Happy Cloud";
            s_T_tables.m_D_tableStory[ 4 ].score = 80000;
            s_T_tables.m_D_tableStory[ 4 ].combo = 10;
			s_T_tables.m_D_tableStory[ 4 ].time = 180;

            s_T_tables.m_D_tableStory[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tableStory[ 5 ].score = 50000;
            s_T_tables.m_D_tableStory[ 5 ].combo = 8;
			s_T_tables.m_D_tableStory[ 5 ].time = 150;

            s_T_tables.m_D_tableStory[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tableStory[ 6 ].score = 40000;
            s_T_tables.m_D_tableStory[ 6 ].combo = 8;
			s_T_tables.m_D_tableStory[ 6 ].time = 120;

            s_T_tables.m_D_tableStory[ 7 ].name = "Evil Boss";
            s_T_tables.m_D_tableStory[ 7 ].score = 20000;
            s_T_tables.m_D_tableStory[ 7 ].combo = 6;
			s_T_tables.m_D_tableStory[ 7 ].time = 90;

            s_T_tables.m_D_tableStory[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tableStory[ 8 ].score = 10000;
            s_T_tables.m_D_tableStory[ 8 ].combo = 5;
			s_T_tables.m_D_tableStory[ 8 ].time = 60;

            s_T_tables.m_D_tableStory[ 9 ].name = "Evil Boss";
            s_T_tables.m_D_tableStory[ 9 ].score = 3000;
            s_T_tables.m_D_tableStory[ 9 ].combo = 3;
			s_T_tables.m_D_tableStory[ 9 ].time = 30;


			// Survival mode
			s_T_tables.m_D_tableSurvival[ 0 ].name = "Vellavex";
            // Survival is ranked by score as well, from 3000000 down to 20000.
            s_T_tables.m_D_tableSurvival[ 0 ].score = 3000000;
            s_T_tables.m_D_tableSurvival[ 0 ].combo = 100;
            s_T_tables.m_D_tableSurvival[ 0 ].time = 180;

            s_T_tables.m_D_tableSurvival[ 1 ].name = "Masu";
            s_T_tables.m_D_tableSurvival[ 1 ].score = 2000000;
            s_T_tables.m_D_tableSurvival[ 1 ].combo = 80;
            s_T_tables.m_D_tableSurvival[ 1 ].time = 120;

            s_T_tables.m_D_tableSurvival[ 2 ].name = "Masu";
            s_T_tables.m_D_tableSurvival[ 2 ].score = 1000000;
            s_T_tables.m_D_tableSurvival[ 2 ].combo = 50;
			s_T_tables.m_D_tableSurvival[ 2 ].time = 60;

            s_T_tables.m_D_tableSurvival[ 3 ].name = "Masu";
            s_T_tables.m_D_tableSurvival[ 3 ].score = 500000;
            s_T_tables.m_D_tableSurvival[ 3 ].combo = 30;
			s_T_tables.m_D_tableSurvival[ 3 ].time = 50;

            s_T_tables.m_D_tableSurvival[ 4 ].name = "Masu";
            s_T_tables.m_D_tableSurvival[ 4 ].score = 400000;
            s_T_tables.m_D_tableSurvival[ 4 ].combo = 25;
			s_T_tables.m_D_tableSurvival[ 4 ].time = 40;

            s_T_tables.m_D_tableSurvival[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tableSurvival[ 5 ].score = 200000;
            s_T_tables.m_D_tableSurvival[ 5 ].combo = 20;
			s_T_tables.m_D_tableSurvival[ 5 ].time = 20;

            s_T_tables.m_D_tableSurvival[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tableSurvival[ 6 ].score = 100000;
            s_T_tables.m_D_tableSurvival[ 6 ].combo = 15;
			s_T_tables.m_D_tableSurvival[ 6 ].time = 18;

            s_T_tables.m_D_tableSurvival[ 7 ].name = "Happy Cloud";
            s_T_tables.m_D_tableSurvival[ 7 ].score = 50000;
            s_T_tables.m_D_tableSurvival[ 7 ].combo = 13;
			s_T_tables.m_D_tableSurvival[ 7 ].time = 18;

            s_T_tables.m_D_tableSurvival[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tableSurvival[ 8 ].score = 40000;
            s_T_tables.m_D_tableSurvival[ 8 ].combo = 10;
			s_T_tables.m_D_tableSurvival[ 8 ].time = 15;

            s_T_tables.m_D_tableSurvival[ 9 ].name = "Evil Boss";
            s_T_tables.m_D_tableSurvival[ 9 ].score = 20000;
            s_T_tables.m_D_tableSurvival[ 9 ].combo = 9;
			s_T_tables.m_D_tableSurvival[ 9 ].time = 14;


			// Endless mode
			s_T_tables.m_D_tableEndless[ 0 ].name = "Vellavex";
            // Endless scores run from 15000000 down to 20000, again best-first.
            s_T_tables.m_D_tableEndless[ 0 ].score = 15000000;
            s_T_tables.m_D_tableEndless[ 0 ].combo = 200;
            s_T_tables.m_D_tableEndless[ 0 ].time = 600;

            s_T_tables.m_D_tableEndless[ 1 ].name = "Masu";
            s_T_tables.m_D_tableEndless[ 1 ].score = 7000000;
            s_T_tables.m_D_tableEndless[ 1 ].combo = 150;
            s_T_tables.m_D_tableEndless[ 1 ].time = 550;

            s_T_tables.m_D_tableEndless[ 2 ].name = "Masu";
            s_T_tables.m_D_tableEndless[ 2 ].score = 3000000;
            s_T_tables.m_D_tableEndless[ 2 ].combo = 120;
			s_T_tables.m_D_tableEndless[ 2 ].time = 500;

            s_T_tables.m_D_tableEndless[ 3 ].name = "Masu";
            s_T_tables.m_D_tableEndless[ 3 ].score = 1500000;
            s_T_tables.m_D_tableEndless[ 3 ].combo = 100;
			s_T_tables.m_D_tableEndless[ 3 ].time = 450;

            s_T_tables.m_D_tableEndless[ 4 ].name = "Masu";
            s_T_tables.m_D_tableEndless[ 4 ].score = 600000;
            s_T_tables.m_D_tableEndless[ 4 ].combo = 50;
			s_T_tables.m_D_tableEndless[ 4 ].time = 420;

            s_T_tables.m_D_tableEndless[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tableEndless[ 5 ].score = 300000;
            s_T_tables.m_D_tableEndless[ 5 ].combo = 40;
			s_T_tables.m_D_tableEndless[ 5 ].time = 400;

            s_T_tables.m_D_tableEndless[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tableEndless[ 6 ].score = 150000;
            s_T_tables.m_D_tableEndless[ 6 ].combo = 30;
			s_T_tables.m_D_tableEndless[ 6 ].time = 380;

            s_T_tables.m_D_tableEndless[ 7 ].name = "Happy Cloud";
            s_T_tables.m_D_tableEndless[ 7 ].score = 50000;
            s_T_tables.m_D_tableEndless[ 7 ].combo = 20;
			s_T_tables.m_D_tableEndless[ 7 ].time = 180;

            s_T_tables.m_D_tableEndless[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tableEndless[ 8 ].score = 40000;
            s_T_tables.m_D_tableEndless[ 8 ].combo = 15;
			s_T_tables.m_D_tableEndless[ 8 ].time = 150;

            s_T_tables.m_D_tableEndless[ 9 ].name = "Evil Boss";
            s_T_tables.m_D_tableEndless[ 9 ].score = 20000;
            s_T_tables.m_D_tableEndless[ 9 ].combo = 10;
			s_T_tables.m_D_tableEndless[ 9 ].time = 120;


			// Time 5 mode
			s_T_tables.m_D_tableTime5[ 0 ].name = "Vellavex";
            // Time 5 entries set no time. Only score and combo are filled, and the table is ranked
            // by score, from 7000000 down to 100000.
            s_T_tables.m_D_tableTime5[ 0 ].score = 7000000;
            s_T_tables.m_D_tableTime5[ 0 ].combo = 150;

            s_T_tables.m_D_tableTime5[ 1 ].name = "Masu";
            s_T_tables.m_D_tableTime5[ 1 ].score = 4000000;
            s_T_tables.m_D_tableTime5[ 1 ].combo = 100;

            s_T_tables.m_D_tableTime5[ 2 ].name = "Masu";
            s_T_tables.m_D_tableTime5[ 2 ].score = 2000000;
            s_T_tables.m_D_tableTime5[ 2 ].combo = 80;

            s_T_tables.m_D_tableTime5[ 3 ].name = "Masu";
            s_T_tables.m_D_tableTime5[ 3 ].score = 1000000;
            s_T_tables.m_D_tableTime5[ 3 ].combo = 50;

            s_T_tables.m_D_tableTime5[ 4 ].name = "Happy Cloud";
            s_T_tables.m_D_tableTime5[ 4 ].score = 500000;
            s_T_tables.m_D_tableTime5[ 4 ].combo = 40;

            s_T_tables.m_D_tableTime5[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tableTime5[ 5 ].score = 400000;
            s_T_tables.m_D_tableTime5[ 5 ].combo = 35;

            s_T_tables.m_D_tableTime5[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tableTime5[ 6 ].score = 300000;
            s_T_tables.m_D_tableTime5[ 6 ].combo = 20;

            s_T_tables.m_D_tableTime5[ 7 ].name = "Evil Boss";
            s_T_tables.m_D_tableTime5[ 7 ].score = 250000;
            s_T_tables.m_D_tableTime5[ 7 ].combo = 20;

            s_T_tables.m_D_tableTime5[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tableTime5[ 8 ].score = 200000;
            s_T_tables.m_D_tableTime5[ 8 ].combo = 18;

            s_T_tables.m_D_tableTime5[ 9 ].name = "Evil Boss";
            s_T_tables.m_D_tableTime5[ 9 ].score = 100000;
            s_T_tables.m_D_tableTime5[ 9 ].combo = 10;


			// Time 10 mode
			s_T_tables.m_D_tableTime10[ 0 ].name = "Vellavex";
            // Time 10 entries follow the same pattern, with scores from 16000000 down to 200000.
            s_T_tables.m_D_tableTime10[ 0 ].score = 16000000;
            s_T_tables.m_D_tableTime10[ 0 ].combo = 250;

            s_T_tables.m_D_tableTime10[ 1 ].name = "Masu";
            s_T_tables.m_D_tableTime10[ 1 ].score = 7000000;
            s_T_tables.m_D_tableTime10[ 1 ].combo = 150;

            s_T_tables.m_D_tableTime10[ 2 ].name = "Masu";
            s_T_tables.m_D_tableTime10[ 2 ].score = 5000000;
            s_T_tables.m_D_tableTime10[ 2 ].combo = 130;

            s_T_tables.m_D_tableTime10[ 3 ].name = "Masu";
            s_T_tables.m_D_tableTime10[ 3 ].score = 3000000;
            s_T_tables.m_D_tableTime10[ 3 ].combo = 90;

            s_T_tables.m_D_tableTime10[ 4 ].name = "Happy Cloud";
            s_T_tables.m_D_tableTime10[ 4 ].score = 1000000;
            s_T_tables.m_D_tableTime10[ 4 ].combo = 50;

            s_T_tables.m_D_tableTime10[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tableTime10[ 5 ].score = 900000;
            s_T_tables.m_D_tableTime10[ 5 ].combo = 45;

            s_T_tables.m_D_tableTime10[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tableTime10[ 6 ].score = 800000;
            s_T_tables.m_D_tableTime10[ 6 ].combo = 35;

            s_T_tables.m_D_tableTime10[ 7 ].name = "Evil Boss";
            s_T_tables.m_D_tableTime10[ 7 ].score = 500000;
            s_T_tables.m_D_tableTime10[ 7 ].combo = 25;

            s_T_tables.m_D_tableTime10[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tableTime10[ 8 ].score = 400000;
            s_T_tables.m_D_tableTime10[ 8 ].combo = 20;

            s_T_tables.m_D_tableTime10[ 9 ].name = "Evil Boss";
            s_T_tables.m_D_tableTime10[ 9 ].score = 200000;
            s_T_tables.m_D_tableTime10[ 9 ].combo = 15;


			// Points 1 mode
			s_T_tables.m_D_tablePoints1[ 0 ].name = "Vellavex";
			// The point tables are ranked by time with the lowest first, here from 15 up to 312.
			// No score is set, because reaching the limit is checked before the table is
			// consulted.
			s_T_tables.m_D_tablePoints1[ 0 ].time = 15;
            s_T_tables.m_D_tablePoints1[ 0 ].combo = 30;

            s_T_tables.m_D_tablePoints1[ 1 ].name = "Masu";
            s_T_tables.m_D_tablePoints1[ 1 ].time = 41;
            s_T_tables.m_D_tablePoints1[ 1 ].combo = 21;

            s_T_tables.m_D_tablePoints1[ 2 ].name = "Masu";
			s_T_tables.m_D_tablePoints1[ 2 ].time = 53;
            s_T_tables.m_D_tablePoints1[ 2 ].combo = 20;

            s_T_tables.m_D_tablePoints1[ 3 ].name = "Masu";
			s_T_tables.m_D_tablePoints1[ 3 ].time = 59;
            s_T_tables.m_D_tablePoints1[ 3 ].combo = 24;

            s_T_tables.m_D_tablePoints1[ 4 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints1[ 4 ].time = 127;
            s_T_tables.m_D_tablePoints1[ 4 ].combo = 14;

            s_T_tables.m_D_tablePoints1[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints1[ 5 ].time = 141;
            s_T_tables.m_D_tablePoints1[ 5 ].combo = 16;

			s_T_tables.m_D_tablePoints1[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints1[ 6 ].time = 185;
            s_T_tables.m_D_tablePoints1[ 6 ].combo = 15;

            s_T_tables.m_D_tablePoints1[ 7 ].name = "Evil Boss";
            s_T_tables.m_D_tablePoints1[ 7 ].time = 243;
            s_T_tables.m_D_tablePoints1[ 7 ].combo = 13;

            s_T_tables.m_D_tablePoints1[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tablePoints1[ 8 ].time = 270;
            s_T_tables.m_D_tablePoints1[ 8 ].combo = 12;

            s_T_tables.m_D_tablePoints1[ 9 ].name = "Evil Boss";
			s_T_tables.m_D_tablePoints1[ 9 ].time = 312;
            s_T_tables.m_D_tablePoints1[ 9 ].combo = 10;


			// Points 2 mode
			s_T_tables.m_D_tablePoints2[ 0 ].name = "Vellavex";
			// Times run from 30 up to 608. The fractional 484.55 sits between 361 and 543, so the
			// ascending order still holds.
			s_T_tables.m_D_tablePoints2[ 0 ].time = 30;
            s_T_tables.m_D_tablePoints2[ 0 ].combo = 40;

            s_T_tables.m_D_tablePoints2[ 1 ].name = "Masu";
            s_T_tables.m_D_tablePoints2[ 1 ].time = 81;
            s_T_tables.m_D_tablePoints2[ 1 ].combo = 35;

            s_T_tables.m_D_tablePoints2[ 2 ].name = "Masu";
			s_T_tables.m_D_tablePoints2[ 2 ].time = 105;
            s_T_tables.m_D_tablePoints2[ 2 ].combo = 30;

            s_T_tables.m_D_tablePoints2[ 3 ].name = "Masu";
			s_T_tables.m_D_tablePoints2[ 3 ].time = 117;
            s_T_tables.m_D_tablePoints2[ 3 ].combo = 31;

            s_T_tables.m_D_tablePoints2[ 4 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints2[ 4 ].time = 240;
            s_T_tables.m_D_tablePoints2[ 4 ].combo = 24;

            s_T_tables.m_D_tablePoints2[ 5 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints2[ 5 ].time = 285;
            s_T_tables.m_D_tablePoints2[ 5 ].combo = 23;

			s_T_tables.m_D_tablePoints2[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints2[ 6 ].time = 361;
            s_T_tables.m_D_tablePoints2[ 6 ].combo = 25;

            s_T_tables.m_D_tablePoints2[ 7 ].name = "Evil Boss";
            s_T_tables.m_D_tablePoints2[ 7 ].time = 484.55;
            s_T_tables.m_D_tablePoints2[ 7 ].combo = 18;

            s_T_tables.m_D_tablePoints2[ 8 ].name = "Evil Boss";
            s_T_tables.m_D_tablePoints2[ 8 ].time = 543;
            s_T_tables.m_D_tablePoints2[ 8 ].combo = 17;

            s_T_tables.m_D_tablePoints2[ 9 ].name = "Evil Boss";
			s_T_tables.m_D_tablePoints2[ 9 ].time = 608;
            s_T_tables.m_D_tablePoints2[ 9 ].combo = 15;


			// Points 3 mode
			s_T_tables.m_D_tablePoints3[ 0 ].name = "Vellavex";
			// Times run from 45 up to 630 in ascending order, as the Time comparison needs; the
			// two top entries share a name.
			s_T_tables.m_D_tablePoints3[ 0 ].time = 45;
            s_T_tables.m_D_tablePoints3[ 0 ].combo = 55;

			s_T_tables.m_D_tablePoints3[ 1 ].name = "Vellavex";
			s_T_tables.m_D_tablePoints3[ 1 ].time = 60;
            s_T_tables.m_D_tablePoints3[ 1 ].combo = 50;

            s_T_tables.m_D_tablePoints3[ 2 ].name = "Masu";
            s_T_tables.m_D_tablePoints3[ 2 ].time = 125;
            s_T_tables.m_D_tablePoints3[ 2 ].combo = 45;

            s_T_tables.m_D_tablePoints3[ 3 ].name = "Masu";
			s_T_tables.m_D_tablePoints3[ 3 ].time = 207;
            s_T_tables.m_D_tablePoints3[ 3 ].combo = 44;

            s_T_tables.m_D_tablePoints3[ 4 ].name = "Masu";
			s_T_tables.m_D_tablePoints3[ 4 ].time = 290;
            s_T_tables.m_D_tablePoints3[ 4 ].combo = 39;

            s_T_tables.m_D_tablePoints3[ 5 ].name = "Masu";
			s_T_tables.m_D_tablePoints3[ 5 ].time = 325;
            s_T_tables.m_D_tablePoints3[ 5 ].combo = 34;

            s_T_tables.m_D_tablePoints3[ 6 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints3[ 6 ].time = 401;
            s_T_tables.m_D_tablePoints3[ 6 ].combo = 28;

            s_T_tables.m_D_tablePoints3[ 7 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints3[ 7 ].time = 534;
            s_T_tables.m_D_tablePoints3[ 7 ].combo = 27;

			s_T_tables.m_D_tablePoints3[ 8 ].name = "Happy Cloud";
            s_T_tables.m_D_tablePoints3[ 8 ].time = 593;
            s_T_tables.m_D_tablePoints3[ 8 ].combo = 23;

            s_T_tables.m_D_tablePoints3[ 9 ].name = "Happy Cloud";
			s_T_tables.m_D_tablePoints3[ 9 ].time = 630;
            s_T_tables.m_D_tablePoints3[ 9 ].combo = 24;
        }

        // check if the top ten score is capable for highscore-table
        public static bool CheckForHighScores( HighScoreData p_data )
        {
            // Despite the check-style name, a true result means CheckBy has already written the
            // entry into the matching table. The update lives only in memory until SaveScores
            // runs. Each case picks one table and one comparison, and values that match no case
            // end at break or default and return false without touching any table.
            switch( WinningCondition.GetWinningCondition() )
            {
                case WinningCondition.Condition.Story:
                    // Story, Survival and Endless compare through anonymous delegates that do the
                    // same test as Score, so a new score equal to an entry's score ranks above it.
                    return CheckBy( delegate( HighScoreData p_dataFromGame, HighScoreData p_dataFromTable )
                    {
                        return ( p_dataFromGame.score >= p_dataFromTable.score );
                    }, p_data, s_T_tables.m_D_tableStory );

                case WinningCondition.Condition.Survival:
                    return CheckBy( delegate( HighScoreData p_dataFromGame, HighScoreData p_dataFromTable )
                    {
                        return (p_dataFromGame.score >= p_dataFromTable.score);
					}, p_data, s_T_tables.m_D_tableSurvival );

                case WinningCondition.Condition.Endless:
                    return CheckBy( delegate( HighScoreData p_dataFromGame, HighScoreData p_dataFromTable )
                    {
                        return (p_dataFromGame.score >= p_dataFromTable.score);
                    }, p_data, s_T_tables.m_D_tableEndless );

                case WinningCondition.Condition.PointLimit:
                    // GetValue must be exactly 250000, 500000 or 1000000 to select a table. Any
                    // other limit leaves the inner switch and returns false after the break.
                    switch( WinningCondition.GetValue() )
                    {
                        case 250000:
                            // A run that did not reach the limit never enters the table. Example:
                            // with limit 250000, a result with score 260000 and time 100 passes
                            // this test. Compared by Time it beats times 312 down to 127, stops at
                            // 59 and lands at index 4, and the old 312 entry is dropped.
                            if ( p_data.score >= 250000 )
							{
								return CheckBy( Time, p_data, s_T_tables.m_D_tablePoints1 );
							}
							else
								return false;

                        case 500000:
                            if ( p_data.score >= 500000 )
							{
								return CheckBy( Time, p_data, s_T_tables.m_D_tablePoints2 );
							}
							else
								return false;

                        case 1000000:
                            if ( p_data.score >= 1000000 )
							{
								return CheckBy( Time, p_data, s_T_tables.m_D_tablePoints3 );
							}
							else
								return false;
                    }
                    break;

                case WinningCondition.Condition.Time:
                    // 300 selects the Time5 table and 600 the Time10 table, and both rank by
                    // score.
                    switch( WinningCondition.GetValue() )
                    {
                        case 300:
                            return CheckBy( delegate( HighScoreData p_dataFromGame, HighScoreData p_dataFromTable )
                            {
                                return (p_dataFromGame.score >= p_dataFromTable.score);
                            }, p_data, s_T_tables.m_D_tableTime5 );

                        case 600:
                            return CheckBy( delegate( HighScoreData p_dataFromGame, HighScoreData p_dataFromTable )
                            {
                                return (p_dataFromGame.score >= p_dataFromTable.score);
                            }, p_data, s_T_tables.m_D_tableTime10 );
                    }
                    break;

                // This condition has no table, so its results are never recorded.
                case WinningCondition.Condition.LastFishSwimming:
                    return false;

                default:
                    return false;
            }

            // Reached only through the break statements of the PointLimit and Time cases, when
            // their value matches no table.
            return false;
        }


		// check if this score is high enough for the highscore-table
        private static bool CheckBy( CheckFunction p_function, HighScoreData p_data, HighScoreData[] p_scores )
        {
            // A null table gives false and nothing is written.
            if ( null == p_scores )
                return false;

            bool b_newData = false;
            // Walks from the worst rank upward. While the new result beats or ties the entry at i,
            // that entry's upper neighbour is copied down into slot i. This drops the old last
            // entry and moves a gap upward, and the new result goes into the gap just below the
            // first entry it does not beat. The table must already be sorted best-first for the
            // result to be placed correctly.
            for ( int i = p_scores.Length - 1;  i >= 0;  i-- )
            {
				// function to check specific value
                if ( true == p_function( p_data, p_scores[ i ] ) )
                {
                    // move the entry one place down
                    b_newData = true;
                    // At i = 0 there is no upper neighbour, so the new result itself goes into the
                    // top slot.
                    if ( i - 1 >= 0 )
                        p_scores[ i ] = p_scores[ i - 1 ];
                    else
                        p_scores[ i ] = p_data;
                }
                else
                {
                    // If nothing was beaten, because the new result loses to the last entry, the
                    // method returns false with the table unchanged. Example with scores 100, 80,
                    // 60, 40, 20 and a new 50: i=4 and i=3 pass and give 100, 80, 60, 60, 40. Then
                    // i=2 fails on 60, so slot 3 gets 50, which leaves 100, 80, 60, 50, 40 and
                    // returns true.
                    if ( true == b_newData )
                    {
                        if( i + 1 > 0 )
                            p_scores[ i + 1 ] = p_data;
                    }
                    return b_newData;
                }
            }
            // insert at top place
            if ( true == b_newData )
                p_scores[ 0 ] = p_data;
            // Reaching this line with b_newData true means every entry was beaten and the result
            // now sits at index 0. With a zero-length table the loop never runs and false is
            // returned.
            return b_newData;
        }

        /// <summary>
        /// Ranks by score, with higher or equal first. It has the CheckFunction shape, so it can be
        /// passed straight to CheckBy.
        /// </summary>
        private static bool Score( HighScoreData p_data, HighScoreData p_dataFromTable )
        {
            return (p_data.score >= p_dataFromTable.score);
        }

        /// <summary>
        /// Ranks by combo count, with higher or equal first.
        /// </summary>
        private static bool Combo( HighScoreData p_data, HighScoreData p_dataFromTable )
        {
            return (p_data.combo >= p_dataFromTable.combo);
        }

        /// <summary>
        /// Ranks by height, with higher or equal first. Initialize sets no height on any preset
        /// entry.
        /// </summary>
        private static bool Height( HighScoreData p_data, HighScoreData p_dataFromTable )
        {
            return (p_data.height >= p_dataFromTable.height);
        }

        /// <summary>
        /// Ranks by time, where lower or equal is better, as the point-limit tables need. A table
        /// entry whose time is 0 counts as beaten by any result. Example: a new time of 300 against
        /// an entry with 312 gives true, and against one with 270 gives false.
        /// </summary>
        private static bool Time( HighScoreData p_data, HighScoreData p_dataFromTable )
        {
            return ((p_data.time <= p_dataFromTable.time && p_dataFromTable.time != 0) || (p_dataFromTable.name == "" || p_dataFromTable.time == 0.0f));
        }
	}
}
