// Time (a workout) from the launch screen: level dialog, workout screen, four games with the score screen between,
// the summary and back; the summary's arrows against the profile's history, and the summary drawn without its game
// pictures where they are too small. Needs a display (xvfb-run).
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Workout_Tests
    {
        // The summary with the arrow it draws over each stage's picture.
        class Test_Summary : Tiger_Workout_Summary_Interface
        {
            public Test_Summary(Tiger_Profile hProfile) : base(hProfile)
            {
            }

            /// <summary>
            /// This is the image of the arrow drawn over the given stage's picture.
            /// </summary>
            public Image Arrow(int iStage) => m_haxArrows[iStage].Image;
        }

        // The loaded pictures, where a test puts smaller game pictures in.
        class Test_Graphics : Tiger_Graphics
        {
            /// <summary>
            /// The array is static and shared by all picture lookups, so any entry a test replaces
            /// must be restored afterwards.
            /// </summary>
            public static Bitmap[] Bitmaps => s_haxBitmaps;
        }

        static string LevelName(TIGER_WORKOUT_LEVEL eLevel)
        {
            // The level texts follow TEXT_WORKOUT_LEVEL_EASY in the same order as the level enum,
            // so the level's value is added to that first text.
            return Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)TIGER_TEXT_TYPE.TEXT_WORKOUT_LEVEL_EASY + (int)eLevel));
        }

        static void StartWorkout(TIGER_WORKOUT_LEVEL eLevel)
        {
            // The dialog answer is set up before the click that opens the level dialog. It is
            // removed only after the workout state is reached.
            using (Start_Tests.AnswerDialogs(LevelName(eLevel), null))
            {
                Start_Tests.Click(500, 312);     // Time
                Start_Tests.PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_WORKOUT);
            }
        }

        static bool InState(TIGER_GAME_STATE eState)
        {
            return Tiger_Game_System.State == eState;
        }

        [Fact]
        public void Four_Given_Up_Games_To_Summary_And_Launch()
        {
            MainForm hForm = Start_Tests.Start();
            StartWorkout(TIGER_WORKOUT_LEVEL.MEDIUM);
            Tiger_Workout hWorkout = Tiger_Game_System.CurrentWorkout;
            Assert.Equal(TIGER_WORKOUT_LEVEL.MEDIUM, Tiger_Game_System.WorkoutLevel);
            Tiger_Score_History hHistory = Tiger_Profile_System.GetCurrentProfile().ScoreHistory;
            // The count is taken first so the end check can expect exactly one new history record
            // for each stage.
            int iRecords = hHistory.NumRecords;

            Start_Tests.Click(326, 641);         // OK on the workout screen
            for (int iStage = 0; iStage < hWorkout.NumStages; iStage++)
            {
                Start_Tests.PumpUntil(() => InState(TIGER_GAME_STATE.Tiger_Game_MENU));
                Assert.Equal(hWorkout.GetGameType(iStage), Tiger_Game_System.CurrentGame.Type);

                Start_Tests.Click(500, 350);     // the intro
                // The intro click starts the game, and giving up then ends it without playing.
                // Further clicks pass the "click to continue" prompt until the score screen
                // appears.
                Tiger_Game_System.GiveUp();
                Start_Tests.PumpUntil(() =>      // "click to continue"
                {
                    if (InState(TIGER_GAME_STATE.Tiger_Game))
                        Start_Tests.Click(350, 350);
                    return InState(TIGER_GAME_STATE.Tiger_Game_SCORE);
                });
                Assert.Equal(hWorkout.GetGameType(iStage), hWorkout.GetScoreRecord(iStage).GameType);

                Start_Tests.PumpUntil(() =>      // OK on the score screen (no Play Again in a workout)
                {
                    if (InState(TIGER_GAME_STATE.Tiger_Game_SCORE))
                    {
                        // The score screen is redrawn before each click, and the click is repeated
                        // until the state moves on.
                        hForm.Refresh();
                        Start_Tests.Click(500, 641);
                    }
                    return !InState(TIGER_GAME_STATE.Tiger_Game_SCORE);
                });
            }
            Assert.Equal(TIGER_GAME_STATE.Tiger_Game_WORKOUT_END, Tiger_Game_System.State);
            Assert.Equal(iRecords + hWorkout.NumStages, hHistory.NumRecords);

            // The summary is redrawn and its OK clicked until the launch screen returns.
            Start_Tests.PumpUntil(() => { hForm.Refresh(); Start_Tests.Click(500, 639); return InState(TIGER_GAME_STATE.Tiger_Game_LAUNCH); });
            Assert.Equal(TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE, Tiger_Game_System.WorkoutLevel);   // a game played alone is at its own size
            hForm.Close();
        }

        [Fact]
        public void Cancel_On_The_Workout_Screen_Returns_To_Launch()
        {
            MainForm hForm = Start_Tests.Start();
            StartWorkout(TIGER_WORKOUT_LEVEL.HARD);

            // Cancel on the workout screen drops the workout, so no current workout is left.
            Start_Tests.Click(673, 641);         // Cancel
            Start_Tests.PumpUntil(() => InState(TIGER_GAME_STATE.Tiger_Game_LAUNCH));
            Assert.Null(Tiger_Game_System.CurrentWorkout);
            hForm.Close();
        }

        /// <summary>
        /// A finished result has a score, moves, pieces and its one stage completed. An unfinished
        /// one is marked only by c_iGaveUp in its errors.
        /// </summary>
        static Tiger_Score_Record Result(TIGER_GAME_TYPE eType, bool bFinished)
        {
            Tiger_Score_Record hRecord = new Tiger_Score_Record(eType, TIGER_GAME_MODE.Tiger_Mode_NONE);
            hRecord.TotalStages = 1;
            if (bFinished)
            {
                hRecord.Pieces = 2;
                hRecord.Moves = 2;
                hRecord.StagesCompleted = 1;
                hRecord.Score = 10;
            }
            else
                hRecord.Errors = Tiger_Score_Record.c_iGaveUp;
            return hRecord;
        }

        [Fact]
        public void Summary_Arrow_Points_Down_When_Worse_And_Up_When_Better()
        {
            MainForm hForm = Start_Tests.Start();
            Tiger_Profile hProfile = new Tiger_Profile();
            Tiger_Workout hWorkout = new Tiger_Workout();
            Tiger_Game_System.CurrentWorkout = hWorkout;

            // Stage 0 goes from finished to given up, so its arrow should point down. Stage 1 goes
            // the other way and should point up. Stages 2 and 3 end as they were, so they should
            // get no arrow.
            bool[] abBefore = { true, false, true, false };
            bool[] abNow = { false, true, true, false };
            for (int iStage = 0; iStage < hWorkout.NumStages; iStage++)
            {
                // The earlier result goes into the profile before the current one, so the summary
                // compares each stage's current result with a history entry that came before it.
                hProfile.Record(Result(hWorkout.GetGameType(iStage), abBefore[iStage]));
                Tiger_Score_Record hRecord = Result(hWorkout.GetGameType(iStage), abNow[iStage]);
                hProfile.Record(hRecord);
                hWorkout.RecordScore(hRecord);
                hWorkout.NextStage();
            }

            Test_Summary hSummary = new Test_Summary(hProfile);
            using (Graphics hGraphics = hForm.CreateGraphics())
                hSummary.Initialise(null, hForm, new DisplayData { ClientRect = hForm.ClientRectangle }, hGraphics);

            Assert.Same(Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_DOWN), hSummary.Arrow(0));
            Assert.Same(Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_UP), hSummary.Arrow(1));
            Assert.Same(Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_NONE), hSummary.Arrow(2));
            Assert.Same(Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_NONE), hSummary.Arrow(3));

            Tiger_Game_System.ExitAllInterfaces();
            hForm.Close();
        }

        [Fact]
        public void Summary_With_Game_Pictures_Of_40_Pixels_Draws_Without_Them()
        {
            MainForm hForm = Start_Tests.Start();
            Tiger_Workout hWorkout = new Tiger_Workout();
            Tiger_Game_System.CurrentWorkout = hWorkout;
            // The clone keeps references to the loaded pictures. It is used to find each stage's
            // picture by reference and to put every original back afterwards.
            Bitmap[] haxLoaded = (Bitmap[])Test_Graphics.Bitmaps.Clone();
            for (int iStage = 0; iStage < hWorkout.NumStages; iStage++)
            {
                // Each stage's game picture is replaced by a 40x40 bitmap, smaller than the
                // summary draws at.
                Test_Graphics.Bitmaps[System.Array.IndexOf(haxLoaded, Tiger_Graphics.GetGameTypeBitmap(hWorkout.GetGameType(iStage)))] = new Bitmap(40, 40);
                hWorkout.RecordScore(Result(hWorkout.GetGameType(iStage), true));
                hWorkout.NextStage();
            }

            try
            {
                Test_Summary hSummary = new Test_Summary(new Tiger_Profile());
                // The summary is drawn into an off-screen bitmap, so the test only requires that
                // initialising and rendering complete without throwing.
                using (Bitmap hBitmap = new Bitmap(hForm.ClientSize.Width, hForm.ClientSize.Height))
                using (Graphics hGraphics = Graphics.FromImage(hBitmap))
                {
                    hSummary.Initialise(null, hForm, new DisplayData { ClientRect = hForm.ClientRectangle }, hGraphics);
                    hSummary.Render(new PaintEventArgs(hGraphics, hForm.ClientRectangle), null);
                }
            }
            finally
            {
                // The original pictures are restored even if rendering fails, since the static
                // array is shared with the other tests.
                haxLoaded.CopyTo(Test_Graphics.Bitmaps, 0);
            }

            Tiger_Game_System.ExitAllInterfaces();
            hForm.Close();
        }
    }
}
