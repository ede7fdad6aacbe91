// Profiles: a recorded game is kept in Profile.tpf across a fresh load, and the N-Puzzle picture number turns over.
// Tiger_IO offers no other folder for Profile.tpf, so each test saves and restores the real file.
using System;
using System.IO;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Profile_Tests : IDisposable
    {
        readonly string m_szFile;
        readonly byte[] m_auSaved;

        public Profile_Tests()
        {
            m_szFile = Tiger_IO.GetProfileFileName();
            m_auSaved = File.Exists(m_szFile) ? File.ReadAllBytes(m_szFile) : null;
            File.Delete(m_szFile);
        }

        public void Dispose()
        {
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
            Tiger_Profile_System.SaveProfiles();

            Tiger_Profile_System.Initialise();
            Tiger_Score_History hHistory = Tiger_Profile_System.GetCurrentProfile().ScoreHistory;
            Assert.Equal(1, hHistory.NumRecords);
            Tiger_Score_Record hLoaded = hHistory.GetRecord(0);
            Assert.Equal(TIGER_GAME_TYPE.TGT_NPUZZLE, hLoaded.GameType);
            Assert.Equal(31, hLoaded.Moves);
            Assert.Equal(2, hLoaded.Errors);
            Assert.Equal(75, hLoaded.TimeElapsed);
            Assert.Equal(hRecord.CalculateWeightedScore().m_iScore, hLoaded.CalculateWeightedScore().m_iScore);
        }

        [Fact]
        public void JigsawNumberAdvancesWrapsAndGoesOnAfterRestart()
        {
            Tiger_Profile_System.Initialise();
            for (int i = 0; i < 25; ++i)
                Assert.Equal(i, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
            Assert.Equal(0, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
            Assert.Equal(1, Tiger_Profile_System.GetAndAdvanceJigsawNumber());

            Tiger_Profile_System.SaveProfiles();
            Tiger_Profile_System.Initialise();
            Assert.Equal(2, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
        }

        [Fact]
        public void UnreadableFileGivesOneEmptyCurrentProfile()
        {
            File.WriteAllBytes(m_szFile, new byte[] { 1, 2, 3 });

            Tiger_Profile_System.Initialise();

            Assert.NotNull(Tiger_Profile_System.GetCurrentProfile());
            Assert.Equal(0, Tiger_Profile_System.GetCurrentProfile().ScoreHistory.NumRecords);
            Assert.Equal(0, Tiger_Profile_System.GetAndAdvanceJigsawNumber());
        }
    }
}
