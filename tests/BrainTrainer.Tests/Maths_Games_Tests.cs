// The maths games through their own classes: Magic squares (the square, its puzzle and the shipped Magic.tms),
// Calculation (the sums and their true/false flags) and Cows (the falling values of each stage).
// The interface tests need a display (xvfb-run): the screens live in the main window.
using System;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Maths_Games_Tests
    {
        /// <summary>
        /// Each test gets this constructor run anew, so the steps here put the shared state back
        /// before every test.
        /// </summary>
        public Maths_Games_Tests()
        {
            // The game system is initialised once per process; later test instances see
            // Initialised as true and skip this step.
            if (!Tiger_Game_System.Initialised)
            {
                Tiger_Game_System.Initialise();
            }
            // The options from GetGameOptions are shared, and the Calculation test moves them on
            // with NewStage. Resetting here starts every test at stage 1 with the no-level
            // settings.
            Game_Data_System.GetGameOptions().ResetData(TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE);
        }

        // "(3 x 13) + 4" and the like, as the games print them
        static int Evaluate(string sExpression)
        {
            // DataTable.Compute evaluates the arithmetic text once each x has been turned into *.
            // For example, "(3 x 13) + 4" becomes "(3 * 13) + 4" and gives 43.
            return Convert.ToInt32(new DataTable().Compute(sExpression.Replace('x', '*'), ""));
        }

        /// <summary>
        /// One pass adds up row i and column i together, then the two diagonals are checked, each
        /// against RowSum. For order 4, cell (i, j) is index i*4+j, so the anti-diagonal cell of
        /// row 1 is 1*4+2 = 6.
        /// </summary>
        static bool IsMagic(Tiger_Magic_Square hSquare)
        {
            int iOrder = hSquare.Order;
            int iDiagonal = 0, iAntiDiagonal = 0;
            for (int i = 0; i < iOrder; i++)
            {
                int iRow = 0, iColumn = 0;
                for (int j = 0; j < iOrder; j++)
                {
                    iRow += hSquare.GetSolutionSquare(i * iOrder + j);
                    iColumn += hSquare.GetSolutionSquare(j * iOrder + i);
                }
                if (iRow != hSquare.RowSum || iColumn != hSquare.RowSum)
                {
                    return false;
                }
                iDiagonal += hSquare.GetSolutionSquare(i * iOrder + i);
                iAntiDiagonal += hSquare.GetSolutionSquare(i * iOrder + iOrder - 1 - i);
            }
            return iDiagonal == hSquare.RowSum && iAntiDiagonal == hSquare.RowSum;
        }

        /// <summary>
        /// The Graphics is kept in a static field rather than disposed at the end of Start, so it
        /// is still alive for the interface after Start returns.
        /// </summary>
        static Graphics s_hGraphics;

        /// <summary>
        /// Start opens a fresh main form, sizes the display to its client area and initialises the
        /// interface with the game. It returns the same object, so callers keep their derived type.
        /// </summary>
        static T Start<T>(T hInterface, Tiger_Game hGame) where T : Tiger_Interface
        {
            MainForm hForm = Start_Tests.NewForm();
            DisplayData hDisplay = new DisplayData();
            hDisplay.ClientRect = hForm.ClientRectangle;
            s_hGraphics = hForm.CreateGraphics();
            hInterface.Initialise(hGame, hForm, hDisplay, s_hGraphics);
            return hInterface;
        }

        /// <summary>
        /// This is a single left-button press at the given point.
        /// </summary>
        static MouseEventArgs At(int iX, int iY)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, iX, iY, 0);
        }

        [Fact]
        public void Magic_GeneratedSquare_StaysMagic_AndIsFinishedOnlyWithEveryBlankRight()
        {
            Tiger_Magic_Square hSquare = new Tiger_Magic_Square();
            // Order 4 uses the numbers 1 to 16, whose total of 136 split over 4 rows gives the
            // magic sum of 34.
            hSquare.Generate(4);
            Assert.Equal(34, hSquare.RowSum);
            Assert.True(IsMagic(hSquare));

            // The random rotate, flip and offset must keep every line sum.
            hSquare.RotateFlipOffsetRandom();
            Assert.True(IsMagic(hSquare));

            // In the puzzle, 0 marks a blank, and every cell that is not blank must show its
            // solution value.
            hSquare.GeneratePuzzle();
            int iBlank = -1;
            for (int i = 0; i < hSquare.Size; i++)
            {
                if (hSquare.GetPuzzleSquare(i) == 0)
                {
                    iBlank = i;
                }
                else
                {
                    Assert.Equal(hSquare.GetSolutionSquare(i), hSquare.GetPuzzleSquare(i));
                }
            }
            Assert.True(iBlank >= 0);
            Assert.False(hSquare.IsFinished());

            // every blank filled, one of them wrongly
            for (int i = 0; i < hSquare.Size; i++)
            {
                hSquare.SetPuzzleSquare(i, hSquare.GetSolutionSquare(i));
            }
            // Every cell was first set to its solution, so only the last blank found is wrong, and
            // IsFinished turns on that one cell.
            hSquare.SetPuzzleSquare(iBlank, hSquare.GetSolutionSquare(iBlank) + 1);
            Assert.False(hSquare.IsFinished());

            hSquare.SetPuzzleSquare(iBlank, hSquare.GetSolutionSquare(iBlank));
            Assert.True(hSquare.IsFinished());
        }

        [Fact]
        public void Magic_ShippedDatabase_HasAMagicSquareOfEveryOrderTheGamePlays()
        {
            Tiger_Magic_Square_DB hDB = new Tiger_Magic_Square_DB();
            // The data file is loaded by name from the data path, read the way the game reads it.
            hDB.LoadFromFile(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("Magic.tms")));

            // For each size the Magic options allow, the database must give a square of that
            // order; a negative index fails the test.
            foreach (Tiger_Game_Size xSize in Game_Data_System.GetGameOptions().Magic.GetValidSizes())
            {
                int iIndex = hDB.GetRandomSquareIndex(xSize.m_iX);
                Assert.True(iIndex >= 0);
                Assert.Equal(xSize.m_iX, hDB.GetSquare(iIndex).Order);
                Assert.True(IsMagic(hDB.GetSquare(iIndex)));
            }
        }

        [Fact]
        public void Calculation_EverySumIsTrueExactlyWhenItsFlagSaysSo()
        {
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            Tiger_Game_Calculation hGame = new Tiger_Game_Calculation();
            hGame.Initialise();

            // Stage 1 is dealt by Initialise. Each later stage needs both NewStage on the options
            // and NextRound on the game.
            for (int iStage = 1; iStage <= hOptions.Calculation.NumStages; iStage++)
            {
                if (iStage > 1)
                {
                    hOptions.NewStage(TIGER_GAME_TYPE.TGT_CALCULATION);
                    hGame.NextRound();
                }

                int iTrue = 0;
                for (int i = 0; i < hGame.NumCalculations; i++)
                {
                    Tiger_Calculation hSum = hGame.GetCalculation(i);
                    // Description reads as "left = right"; each side is evaluated and its numbers
                    // are counted.
                    string[] asSides = hSum.Description.Split('=');
                    int iLHS = Evaluate(asSides[0]), iRHS = Evaluate(asSides[1]);

                    Assert.Equal(hSum.SumLHS, iLHS);
                    Assert.Equal(hSum.SumRHS, iRHS);
                    Assert.Equal(iLHS == iRHS, hSum.Correct);
                    // Each run of digits counts as one term, so the term counts must match the
                    // stage's settings. GetNumLHSTerms and GetNumRHSTerms take a zero-based stage,
                    // hence iStage - 1.
                    Assert.Equal(hOptions.Calculation.GetNumLHSTerms(iStage - 1), Regex.Matches(asSides[0], "[0-9]+").Count);
                    Assert.Equal(hOptions.Calculation.GetNumRHSTerms(iStage - 1), Regex.Matches(asSides[1], "[0-9]+").Count);
                    iTrue += hSum.Correct ? 1 : 0;
                }
                // The number of true sums must equal NumCalculations * PercentPositive / 100 under
                // integer division; for example, 10 sums at 50 percent need exactly 5 true.
                Assert.Equal(hGame.NumCalculations * hOptions.Calculation.PercentPositive / 100, iTrue);
            }
        }

        [Fact]
        public void Calculation_RightAnswers_AreTheStagePercent_AndAWrongOneEndsTheGame()
        {
            Tiger_Game_Calculation hGame = new Tiger_Game_Calculation();
            hGame.Initialise();
            Tiger_Calculation_Interface hInterface = Start(new Tiger_Calculation_Interface(), hGame);

            // the tick (button 0) says true, the cross (button 1) false
            for (int i = 0; i < 3; i++)
            {
                // The first three sums are answered right.
                hInterface.OnButtonToggle(hGame.GetCalculation(i).Correct ? 0 : 1, true);
            }
            Assert.Equal(3, hInterface.Score.Moves);
            // Progress is integer percent of the stage's sums answered; with 10 sums it would be 3
            // * 100 / 10 = 30.
            Assert.Equal(3 * 100 / hGame.NumCalculations, hInterface.Score.PercentOfStageCompleted);

            // The fourth answer presses the opposite button on purpose.
            hInterface.OnButtonToggle(hGame.GetCalculation(3).Correct ? 1 : 0, true);
            // A tick of 2001 passes the two-second result display, so the click that follows
            // closes the game as failed.
            hInterface.HandleTimer(2001);
            hInterface.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, At(300, 300));
            Assert.True(hInterface.IsFailed());
            Assert.False(hInterface.IsStageFinished());
        }

        [Fact]
        public void Cows_NextRound_DealsTheTargetsMultiplesForEachStage()
        {
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            // These are the allowed target ranges per stage: 2 to 9, 11 to 19, and 4 to 19, with
            // 10 never used.
            int[] aiLowest = { 2, 11, 4 };
            int[] aiHighest = { 9, 19, 19 };
            Tiger_Game_Cows hGame = new Tiger_Game_Cows();
            hGame.Initialise();

            for (int iStage = 0; iStage < 3; iStage++)
            {
                if (iStage > 0)
                {
                    hGame.NextRound();
                }
                Assert.Equal(iStage, hGame.Stage);
                int iTarget = hGame.MultiplesTarget;
                Assert.InRange(iTarget, aiLowest[iStage], aiHighest[iStage]);
                Assert.NotEqual(10, iTarget);
                // The number of values is chosen so that the multiples make up PercentPositive of
                // them; for example, 5 answers at 25 percent gives 5 * 100 / 25 = 20 values.
                Assert.Equal(hOptions.Cows.NumAnswersPerRound * 100 / hOptions.Cows.PercentPositive, hGame.NumValues);

                int iMultiples = 0;
                for (int i = 0; i < hGame.NumValues; i++)
                {
                    Tiger_Cows_Record hRecord = hGame.GetValue(i);
                    // Each value's text is evaluated, and its Answer flag must be set exactly when
                    // the result divides by the target.
                    Assert.Equal(Evaluate(hRecord.Name) % iTarget == 0, hRecord.Answer);
                    iMultiples += hRecord.Answer ? 1 : 0;
                }
                Assert.Equal(hOptions.Cows.NumAnswersPerRound, iMultiples);
                Assert.Equal(iMultiples, hGame.NumAnswers);
            }
            // A round after the third is expected to throw, so the game has three stages.
            Assert.Throws<Tiger_Generic_Exception>(() => hGame.NextRound());
        }

        // Cows with a multiple as the last value to fall
        class Cows_Last_Multiple : Tiger_Game_Cows
        {
            /// <summary>
            /// After the base class deals the round, the first multiple swaps places with the last
            /// value, so the last value to fall is always a multiple. FindIndex needs at least one
            /// multiple to have been dealt.
            /// </summary>
            public override void NextRound()
            {
                base.NextRound();
                int iLast = m_iNumValues - 1;
                int iMultiple = Array.FindIndex(m_haxCowRecords, h => h.Answer);
                Tiger_Cows_Record hSwap = m_haxCowRecords[iLast];
                m_haxCowRecords[iLast] = m_haxCowRecords[iMultiple];
                m_haxCowRecords[iMultiple] = hSwap;
            }
        }

        class Cows_Screen : Tiger_Cows_Interface
        {
            /// <summary>
            /// Disabled bubbles give an empty rectangle, which the loop below skips.
            /// </summary>
            public Rectangle Bubble(int i)
            {
                return m_haxButtons[i].Enabled ? m_haxButtons[i].GetBounds() : Rectangle.Empty;
            }
        }

        [Fact]
        public void Cows_LastMultipleReachingTheGround_FailsTheStage()
        {
            Cows_Last_Multiple hGame = new Cows_Last_Multiple();
            hGame.Initialise();
            Cows_Screen hInterface = Start(new Cows_Screen(), hGame);
            hInterface.HandleMouse(MOUSE_EVENT_TYPE.MET_UP, At(300, 300));    // the instructions' click

            // every other multiple is clicked as soon as it appears, above the field where nothing else is
            for (int iTick = 0; iTick < 1500 && !hInterface.IsStageFinished(); iTick++)
            {
                // Ticks of 40 run at most 1500 times, which is 60000 of game time.
                hInterface.HandleTimer(40);
                // The last value is left out of the clicks, so that multiple is never caught and
                // reaches the ground.
                for (int i = 0; i < hGame.NumValues - 1; i++)
                {
                    Rectangle xBubble = hInterface.Bubble(i);
                    if (hGame.GetValue(i).Answer && !xBubble.IsEmpty)
                    {
                        hInterface.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, At(xBubble.X + xBubble.Width / 2, xBubble.Y + xBubble.Height / 2));
                    }
                }
            }

            // The missed last multiple keeps the stage from finishing.
            Assert.False(hInterface.IsStageFinished());
            hInterface.HandleTimer(2001);
            hInterface.HandleMouse(MOUSE_EVENT_TYPE.MET_UP, At(300, 300));
            Assert.True(hInterface.IsFailed());
            Assert.Equal(0, hInterface.Score.StagesCompleted);
            // No stage counts as completed, but the progress is expected to stand at 95 percent
            // rather than zero.
            Assert.Equal(95, hInterface.Score.PercentOfStageCompleted);
        }
    }
}
