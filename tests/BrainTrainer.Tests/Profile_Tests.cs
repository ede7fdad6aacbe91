// Profiles: a recorded game is kept in Profile.tpf across a fresh load, and the N-Puzzle picture number turns over;
// Stats, from the launch screen, shows the recorded games, all or by category.
// Tiger_IO offers no other folder for Profile.tpf, so each test saves and restores the real file.
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace BrainTrainer.Tests
{
    /// <summary>
    /// Implements IDisposable, so xUnit runs the constructor before each fact and Dispose after it.
    /// Each fact therefore starts with no Profile.tpf, and afterwards the file that was there
    /// before comes back.
    /// </summary>
    public class Profile_Tests : IDisposable
    {
        readonly string m_szFile;
        /// <summary>
        /// Holds the bytes of the profile file found before the test, or null when there was none.
        /// Dispose uses the null to choose between writing the bytes back and deleting what the
        /// test left.
        /// </summary>
        readonly byte[] m_auSaved;

        public Profile_Tests()
        {
            m_szFile = Tiger_IO.GetProfileFileName();
            m_auSaved = File.Exists(m_szFile) ? File.ReadAllBytes(m_szFile) : null;
            // With the file gone, Initialise builds its empty starting state.
            // RecordedGameSurvivesSaveAndFreshLoad relies on that when it asserts zero records
            // before recording.
            File.Delete(m_szFile);
        }

        public void Dispose()
        {
            // Restores the player's own profile byte for byte, or removes the file the test wrote
            // when none existed before.
            if (m_auSaved != null)
                File.WriteAllBytes(m_szFile, m_auSaved);
            else
                File.Delete(m_szFile);
        }

        [Fact]
        public void RecordedGameSurvivesSaveAndFreshLoad()
        {
            Tiger_Profile_System.Initialise();
            Tiger_Profile hProfile = Tiger_Profile_System.GetCurrentProfile();
            Assert.NotNull(hProfile);
            Assert.Equal(0, hProfile.ScoreHistory.NumRecords);

            Tiger_Score_Record hRecord = new Tiger_Score_Record(TIGER_GAME_TYPE.TGT_NPUZZLE, TIGER_GAME_MODE.Tiger_Mode_NONE);
            hRecord.Pieces = 9;
            hRecord.Moves = 31;
            hRecord.Errors = 2;
            hRecord.TimeElapsed = 75;
            hProfile.Record(hRecord);
            // Writes the recorded game to Profile.tpf; the second Initialise then has only the
            // file to rebuild the profile from.
            Tiger_Profile_System.SaveProfiles();

            Tiger_Profile_System.Initialise();
            Tiger_Score_History hHistory = Tiger_Profile_System.GetCurrentProfile().ScoreHistory;
            Assert.Equal(1, hHistory.NumRecords);
            Tiger_Score_Record hLoaded = hHistory.GetRecord(0);
            Assert.Equal(TIGER_GAME_TYPE.TGT_NPUZZLE, hLoaded.GameType);
            Assert.Equal(31, hLoaded.Moves);
            Assert.Equal(2, hLoaded.Errors);
            Assert.Equal(75, hLoaded.TimeElapsed);
            // Compares the derived weighted score as a whole, besides the fields checked one by
            // one.
            Assert.Equal(hRecord.CalculateWeightedScore().m_iScore, hLoaded.CalculateWeightedScore().m_iScore);
        }

        [Fact]
        public void JigsawNumberAdvancesWrapsAndGoesOnAfterRestart()
        {
            Tiger_Profile_System.Initialise();
            // Twenty-five calls return 0 to 24 in turn, and the next two return 0 and 1, so the
            // number wraps after 24. After the save and a fresh Initialise the next call returns
            // 2, so the stored value is the next number to hand out.
            for (int i = 0; i < 25; ++i)
                Assert.Equal(i, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
            Assert.Equal(0, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
            Assert.Equal(1, Tiger_Profile_System.GetAndAdvanceJigsawNumber());

            Tiger_Profile_System.SaveProfiles();
            Tiger_Profile_System.Initialise();
            Assert.Equal(2, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
        }

        static Tiger_Score_Record Animals(int iScore)
        {
            Tiger_Score_Record hRecord = new Tiger_Score_Record(TIGER_GAME_TYPE.TGT_ANIMALS, TIGER_GAME_MODE.Tiger_Mode_NONE);
            hRecord.Score = iScore;     // weighted: ten times the longest sequence
            return hRecord;
        }

        [Fact]
        public void Stats_Shows_All_Games_Then_One_Category_And_Returns()
        {
            MainForm hForm = Start_Tests.Start();
            // Start may have loaded a profile already; initialising again after the constructor's
            // delete gives an empty profile holding only the three games below.
            Tiger_Profile_System.Initialise();
            Tiger_Profile hProfile = Tiger_Profile_System.GetCurrentProfile();
            Tiger_Score_Record hGivenUp = new Tiger_Score_Record(TIGER_GAME_TYPE.TGT_CALCULATION, TIGER_GAME_MODE.Tiger_Mode_NONE);
            hGivenUp.TotalStages = 1;
            // A Calculation game with one stage that was given up: the Memory filter must leave it
            // out, while the all-games summary counts it.
            hGivenUp.Errors = Tiger_Score_Record.c_iGaveUp;
            hProfile.Record(Animals(4));
            hProfile.Record(hGivenUp);
            hProfile.Record(Animals(8));
            Tiger_Profile_System.SaveProfiles();

            Start_Tests.Click(500, 387);    // Stats
            Start_Tests.PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_SCORE_MENU);
            // The score screen and its summary element are private, so reflection reads the
            // displayed text straight from them.
            object hScreen = typeof(Tiger_Game_System).GetField("s_hScoreInterface", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Interface_Element_Text hSummary = (Interface_Element_Text)typeof(Tiger_Score_Interface)
                .GetField("m_hSummary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hScreen);
            string szFormat = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_HISTORY_SUMMARY);
            // The expected values match a mean of weighted scores. The two Animals games weigh 40
            // and 80, and the given-up game counts 0, so 120 / 3 gives 40 over three games.
            Assert.Equal(string.Format(szFormat, 3, 40), hSummary.Text);

            Start_Tests.Click(313, 137);    // Memory: the two Animals games
            // With the Memory category chosen only the two Animals games remain: 120 / 2 gives 60.
            Assert.Equal(string.Format(szFormat, 2, 60), hSummary.Text);

            Start_Tests.Click(500, 641);    // OK
            Start_Tests.PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_LAUNCH);
            hForm.Close();
        }

        [Fact]
        public void UnreadableFileGivesOneEmptyCurrentProfile()
        {
            // Three bytes that cannot be read as a profile.
            File.WriteAllBytes(m_szFile, new byte[] { 1, 2, 3 });

            Tiger_Profile_System.Initialise();

            Assert.NotNull(Tiger_Profile_System.GetCurrentProfile());
            Assert.Equal(0, Tiger_Profile_System.GetCurrentProfile().ScoreHistory.NumRecords);
            // The picture counter starts again at 0 as well, like a profile built with no file.
            Assert.Equal(0, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
        }
    }
}
