// Game options pages for the fifteen game types, workout levels, and the weighted score of a game record.
using BrainTrainer;
using Xunit;

namespace BrainTrainer.Tests
{
    /// <summary>
    /// Each test builds its own Tiger_Game_Options with new, so none of them reads or changes the
    /// shared options object that Game_Data_System hands out.
    /// </summary>
    public class Game_Options_Tests
    {
        [Fact]
        public void Options_HaveOnePageOfItsOwnTypeForEveryGame()
        {
            Tiger_Game_Options hOptions = new Tiger_Game_Options();

            // The loop runs over every game type from 0 up to, but not including, TGT_MAX, so a
            // type added before TGT_MAX is checked without editing the test; the page looked up
            // for each type must report that same type.
            for (int i = 0; i < (int)TIGER_GAME_TYPE.TGT_MAX; i++)
            {
                Assert.Equal((TIGER_GAME_TYPE)i, hOptions.GetOptionsForType((TIGER_GAME_TYPE)i).Type);
            }
            // The typed accessors cast the page found under each TGT_ name.
            Assert.NotNull(hOptions.Wordsearch);
            Assert.NotNull(hOptions.MemoryCards);
            Assert.NotNull(hOptions.NPuzzle);
            Assert.NotNull(hOptions.Jigsaw);
            Assert.NotNull(hOptions.Balls);
            Assert.NotNull(hOptions.MemoryWords);
            Assert.NotNull(hOptions.Nominoes);
            Assert.NotNull(hOptions.Tiles);
            Assert.NotNull(hOptions.Anagrams);
            Assert.NotNull(hOptions.Magic);
            Assert.NotNull(hOptions.Cows);
            Assert.NotNull(hOptions.TiltMaze);
            Assert.NotNull(hOptions.Calculation);
            Assert.NotNull(hOptions.Animals);
            Assert.NotNull(hOptions.Codewords);
        }

        /// <summary>
        /// Tiger_Workout_NONE is expected to give the same maze size (18) and codeword clue count
        /// (2) as HARD.
        /// </summary>
        [Theory]
        [InlineData(TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE, 18, 2)]
        [InlineData(TIGER_WORKOUT_LEVEL.EASY, 8, 4)]
        [InlineData(TIGER_WORKOUT_LEVEL.MEDIUM, 12, 3)]
        [InlineData(TIGER_WORKOUT_LEVEL.HARD, 18, 2)]
        public void ResetData_SetsEveryPageForTheLevel(TIGER_WORKOUT_LEVEL eLevel, int iMazeSize, int iCodewordClues)
        {
            Tiger_Game_Options hOptions = new Tiger_Game_Options();
            // The stage is moved on before the reset to show that ResetData puts the stage counter
            // back to 1 as well as refilling the per-game pages.
            hOptions.NewStage(TIGER_GAME_TYPE.TGT_ANAGRAMS);

            hOptions.ResetData(eLevel);

            Assert.Equal(1, hOptions.Stage);
            // GetStageSize(0) reads the first stage's maze size. Going from EASY to HARD, the maze
            // grows 8, 12, 18 while the codeword clues drop 4, 3, 2.
            Assert.Equal(iMazeSize, hOptions.TiltMaze.GetStageSize(0));
            Assert.Equal(iCodewordClues, hOptions.Codewords.Clues);
            Assert.True(hOptions.Codewords.Size > 0);
        }

        [Fact]
        public void NewStage_CountsStagesFromOne()
        {
            Tiger_Game_Options hOptions = new Tiger_Game_Options();

            // The test expects a new options object to be at stage 1, so two NewStage calls bring
            // it to 3.
            hOptions.NewStage(TIGER_GAME_TYPE.TGT_CALCULATION);
            hOptions.NewStage(TIGER_GAME_TYPE.TGT_CALCULATION);

            Assert.Equal(3, hOptions.Stage);
        }

        // A finished game and a game given up (or failed) part-way, filled the way each game's screen fills them.
        static void Fill(Tiger_Score_Record hRecord, bool bFinished)
        {
            // Anagrams, Cows and Calculation records are filled with stage counts and a part-done
            // percentage. Memory Words gets a word count as pieces and moves. Every other type
            // gets a piece count, and its unfinished run carries c_iGaveUp in Errors.
            switch (hRecord.GameType)
            {
                case TIGER_GAME_TYPE.TGT_ANAGRAMS:
                case TIGER_GAME_TYPE.TGT_COWSANDBULLS:
                case TIGER_GAME_TYPE.TGT_CALCULATION:
                    hRecord.TotalStages = 3;
                    // The unfinished run has 2 of 3 stages done plus 90 percent of the third, so
                    // it is close to finished, yet it must still total less than the finished run.
                    hRecord.StagesCompleted = bFinished ? 3 : 2;
                    hRecord.PercentOfStageCompleted = bFinished ? 0 : 90;
                    hRecord.Moves = 30;
                    // Of the three staged types, only Calculation's unfinished run records an
                    // error.
                    if (!bFinished && hRecord.GameType == TIGER_GAME_TYPE.TGT_CALCULATION)
                        hRecord.Errors = 1;
                    break;
                case TIGER_GAME_TYPE.TGT_MEMORYWORDS:
                    hRecord.Pieces = 10;
                    // The unfinished Memory Words run places 9 of its 10 words and sets no error
                    // or give-up marker.
                    hRecord.Moves = bFinished ? 10 : 9;
                    break;
                default:
                    hRecord.Pieces = 16;
                    hRecord.Moves = 40;
                    if (!bFinished)
                        hRecord.Errors = Tiger_Score_Record.c_iGaveUp;
                    break;
            }
            // The finished game was very slow, the other one quick.
            hRecord.TimeElapsed = bFinished ? 100000 : 1;
        }

        /// <summary>
        /// The total is base score plus bonus, the sum that both the comparisons and the 0 to 100
        /// range check use.
        /// </summary>
        static int Total(Tiger_Score xScore)
        {
            return xScore.m_iScore + xScore.m_iBonus;
        }

        /// <summary>
        /// TGT_ANIMALS is left out here because its record is filled through Score; it is checked
        /// in its own test at the end.
        /// </summary>
        [Theory]
        [InlineData(TIGER_GAME_TYPE.TGT_WORDSEARCH)]
        [InlineData(TIGER_GAME_TYPE.TGT_MEMORYCARDS)]
        [InlineData(TIGER_GAME_TYPE.TGT_NPUZZLE)]
        [InlineData(TIGER_GAME_TYPE.TGT_JIGSAW)]
        [InlineData(TIGER_GAME_TYPE.TGT_BALLS)]
        [InlineData(TIGER_GAME_TYPE.TGT_MEMORYWORDS)]
        [InlineData(TIGER_GAME_TYPE.TGT_NOMINOES)]
        [InlineData(TIGER_GAME_TYPE.TGT_TILES)]
        [InlineData(TIGER_GAME_TYPE.TGT_ANAGRAMS)]
        [InlineData(TIGER_GAME_TYPE.TGT_MAGIC)]
        [InlineData(TIGER_GAME_TYPE.TGT_COWSANDBULLS)]
        [InlineData(TIGER_GAME_TYPE.TGT_TILTMAZE)]
        [InlineData(TIGER_GAME_TYPE.TGT_CALCULATION)]
        [InlineData(TIGER_GAME_TYPE.TGT_CODEWORDS)]
        public void WeightedScore_FinishedGameBeatsGivenUpOne(TIGER_GAME_TYPE eType)
        {
            // Both records start from the same type and Tiger_Mode_NONE, so only the fields Fill
            // sets differ between them.
            Tiger_Score_Record hFinished = new Tiger_Score_Record(eType, TIGER_GAME_MODE.Tiger_Mode_NONE);
            Tiger_Score_Record hGivenUp = new Tiger_Score_Record(eType, TIGER_GAME_MODE.Tiger_Mode_NONE);
            Fill(hFinished, true);
            Fill(hGivenUp, false);

            Tiger_Score xFinished = hFinished.CalculateWeightedScore();
            Tiger_Score xGivenUp = hGivenUp.CalculateWeightedScore();

            Assert.True(Total(xFinished) > Total(xGivenUp));
            // The status is checked along with the totals: the record with all its stages, words
            // or pieces done must come out COMPLETE, and the other one GAVE_UP.
            Assert.Equal(TIGER_SCORE_GAME_STATUS.Tiger_Score_COMPLETE, xFinished.m_eStatus);
            Assert.Equal(TIGER_SCORE_GAME_STATUS.Tiger_Score_GAVE_UP, xGivenUp.m_eStatus);
            Assert.InRange(Total(xFinished), 0, 100);
        }

        [Fact]
        public void WeightedScore_QuickerFinishEarnsMoreBonus()
        {
            // A 9-piece puzzle finished at time 60 is expected to earn the full bonus of 20.
            Tiger_Score_Record hQuick = new Tiger_Score_Record(TIGER_GAME_TYPE.TGT_NPUZZLE, TIGER_GAME_MODE.Tiger_Mode_NONE);
            hQuick.Pieces = 9;
            hQuick.TimeElapsed = 60;
            // The copy constructor starts the slow record with the same fields, so only its time
            // of 250 differs, and its bonus must come out below 20.
            Tiger_Score_Record hSlow = new Tiger_Score_Record(hQuick);
            hSlow.TimeElapsed = 250;

            Assert.Equal(20, hQuick.CalculateWeightedScore().m_iBonus);
            Assert.True(hSlow.CalculateWeightedScore().m_iBonus < 20);
        }

        [Fact]
        public void WeightedScore_MistakesCostPointsButKeepAFinishAboveAGiveUp()
        {
            Tiger_Score_Record hClean = new Tiger_Score_Record(TIGER_GAME_TYPE.TGT_CODEWORDS, TIGER_GAME_MODE.Tiger_Mode_NONE);
            Tiger_Score_Record hSloppy = new Tiger_Score_Record(hClean);
            hSloppy.Errors = 50;
            hSloppy.TimeElapsed = 100000;

            // The clean record sets nothing beyond its type and is expected to score 80; the copy
            // with 50 errors and a time of 100000 is expected to drop to 50.
            Assert.Equal(80, hClean.CalculateWeightedScore().m_iScore);
            Assert.Equal(50, hSloppy.CalculateWeightedScore().m_iScore);
        }

        [Fact]
        public void WeightedScore_AnimalsGrowsWithTheSequenceRepeated()
        {
            // For Animals, Score holds how long a sequence was repeated, and a run of 7 must total
            // more than a run of 3.
            Tiger_Score_Record hShort = new Tiger_Score_Record(TIGER_GAME_TYPE.TGT_ANIMALS, TIGER_GAME_MODE.Tiger_Mode_NONE);
            hShort.Score = 3;
            Tiger_Score_Record hLong = new Tiger_Score_Record(hShort);
            hLong.Score = 7;

            Assert.True(Total(hLong.CalculateWeightedScore()) > Total(hShort.CalculateWeightedScore()));
        }
    }
}
