// The memory games through their own classes: Memory Cards (game and card table), Memory Words (stages), Animals
// (the sequence). Needs a display (xvfb-run): the screens live in the main window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    /// <summary>
    /// The constructor gives every test a new main form and a display sized to it, and resets the
    /// shared options so stage counts start over.
    /// </summary>
    public class Memory_Games_Tests
    {
        readonly MainForm m_hForm;
        readonly DisplayData m_hDisplay;

        public Memory_Games_Tests()
        {
            // The game system is initialised once per process; later test instances skip it.
            if (!Tiger_Game_System.Initialised)
            {
                Tiger_Game_System.Initialise();
            }
            Game_Data_System.GetGameOptions().ResetData(TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE);
            m_hForm = Start_Tests.NewForm();
            m_hDisplay = new DisplayData();
            m_hDisplay.ClientRect = m_hForm.ClientRectangle;
        }

        static MouseEventArgs Left(Point xAt)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, xAt.X, xAt.Y, 0);
        }

        static Point Centre(Rectangle xRect)
        {
            return new Point(xRect.Left + xRect.Width / 2, xRect.Top + xRect.Height / 2);
        }

        // ---- Memory Cards

        // A card table as the interface builds one, with its cards in reach.
        class Test_Table : Interface_Element_Card_Table
        {
            /// <summary>
            /// The table is built the way the interface builds it, in a 640-by-640 area at (10,
            /// 10), with the card pattern, the unknown back and one picture per pair. It is tied to
            /// the same game and interface, so its clicks reach both.
            /// </summary>
            public Test_Table(Tiger_Game_Memory_Cards hGame, Tiger_Memory_Card_Interface hInterface)
                : base(10, 10, 640, 640, Game_Data_System.GetGameOptions().MemoryCards.SizeX,
                       Game_Data_System.GetGameOptions().MemoryCards.SizeY, Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.CARD_PATTERN),
                       Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.CARD_UNKNOWN_BACK), Pictures(hGame.GetIndices().Count / 2),
                       hGame.GetIndices(), false, hInterface, Color.Green)
            {
            }

            /// <summary>
            /// The pictures are taken in order from card set 0, one per pair.
            /// </summary>
            static List<Image> Pictures(int iCount)
            {
                List<Image> hlxImages = new List<Image>();
                for (int i = 0; i < iCount; ++i)
                {
                    hlxImages.Add(Tiger_Graphics.GetCardFromSet(0, i));
                }
                return hlxImages;
            }

            /// <summary>
            /// A click lands on the centre of the card, found from its position and size.
            /// </summary>
            public void Click(int iCard)
            {
                Point xPos = m_hlxCards[iCard].GetPosition();
                Size xSize = m_hlxCards[iCard].GetSize();
                HandleMouse(MOUSE_EVENT_TYPE.MOUSE_DOWN, Left(new Point(xPos.X + xSize.Width / 2, xPos.Y + xSize.Height / 2)));
            }
        }

        static Tiger_Game_Memory_Cards NewCardGame()
        {
            Tiger_Game_Memory_Cards hGame = new Tiger_Game_Memory_Cards();
            hGame.Initialise();
            return hGame;
        }

        // The two cards of each pair, in the order the pairs are numbered.
        static List<int[]> Pairs(Tiger_Game_Memory_Cards hGame)
        {
            // GetIndices gives the pair number at each card position, and each number appears
            // twice, so the second search starts just after the first match. For example, [1, 0,
            // 0, 1] gives pair 0 at {1, 2} and pair 1 at {0, 3}.
            List<int> hliIndices = hGame.GetIndices();
            List<int[]> hlxPairs = new List<int[]>();
            for (int iValue = 0; iValue < hliIndices.Count / 2; ++iValue)
            {
                int iFirst = hliIndices.IndexOf(iValue);
                hlxPairs.Add(new int[] { iFirst, hliIndices.IndexOf(iValue, iFirst + 1) });
            }
            return hlxPairs;
        }

        [Fact]
        public void MemoryCards_Choose_PairMismatchDuplicate_LastPairFinishes()
        {
            Tiger_Game_Memory_Cards hGame = NewCardGame();
            List<int[]> hlxPairs = Pairs(hGame);

            // a mismatch leaves both cards in play
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INCORRECT, hGame.Choose(hlxPairs[0][0], hlxPairs[1][0]));
            // After a mismatch, neither card counts as chosen.
            Assert.False(hGame.IsChosen(hlxPairs[0][0]));
            Assert.False(hGame.IsChosen(hlxPairs[1][0]));

            for (int i = 0; i < hlxPairs.Count; ++i)
            {
                Assert.False(hGame.Finished);
                Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_CORRECT, hGame.Choose(hlxPairs[i][0], hlxPairs[i][1]));
                Assert.True(hGame.IsChosen(hlxPairs[i][0]) && hGame.IsChosen(hlxPairs[i][1]));
                // LastIndex must name the pair just made, which is i here.
                Assert.Equal(i, hGame.LastIndex);
            }
            Assert.True(hGame.Finished);
            Assert.Equal(100, hGame.PercentCompleted);

            // a pair already made is a duplicate and turns no cards
            int iTurned = hGame.CardsTurned;
            // Choosing a made pair in reverse order is still a duplicate.
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_DUPLICATE, hGame.Choose(hlxPairs[0][1], hlxPairs[0][0]));
            Assert.Equal(iTurned, hGame.CardsTurned);
            // Every choice before the duplicate turned two cards, the mismatch included; with 8
            // pairs that is 2 * (8 + 1) = 18.
            Assert.Equal(2 * (hlxPairs.Count + 1), iTurned);
        }

        [Fact]
        public void MemoryCards_Table_TurnsAMismatchBack_AndLeavesAPairUp()
        {
            Tiger_Game_Memory_Cards hGame = NewCardGame();
            Tiger_Memory_Card_Interface hInterface = new Tiger_Memory_Card_Interface();
            using (Graphics hGraphics = m_hForm.CreateGraphics())
            {
                hInterface.Initialise(hGame, m_hForm, m_hDisplay, hGraphics);
            }
            // The test table is built against the interface created above, so its moves are
            // counted in hInterface.Score.
            Test_Table hTable = new Test_Table(hGame, hInterface);
            List<int[]> hlxPairs = Pairs(hGame);

            // a wrong pair shows, then turns back after the table's 30 ticks
            hTable.Click(hlxPairs[0][0]);
            hTable.Click(hlxPairs[1][0]);
            Assert.True(hTable.IsCardFaceUp(hlxPairs[0][0]) && hTable.IsCardFaceUp(hlxPairs[1][0]));
            // Twenty-nine ticks leave the wrong pair face up, and the thirtieth turns both cards
            // back.
            for (int i = 0; i < 29; ++i)
            {
                hTable.NotifyTimer();
            }
            Assert.True(hTable.IsCardFaceUp(hlxPairs[0][0]) && hTable.IsCardFaceUp(hlxPairs[1][0]));
            hTable.NotifyTimer();
            Assert.False(hTable.IsCardFaceUp(hlxPairs[0][0]) || hTable.IsCardFaceUp(hlxPairs[1][0]));

            // a right pair stays up and counts
            hTable.Click(hlxPairs[0][0]);
            hTable.Click(hlxPairs[0][1]);
            // The same 30 ticks that turn a wrong pair back leave a right pair face up.
            for (int i = 0; i < 30; ++i)
            {
                hTable.NotifyTimer();
            }
            Assert.True(hTable.IsCardFaceUp(hlxPairs[0][0]) && hTable.IsCardFaceUp(hlxPairs[0][1]));
            Assert.True(hGame.IsChosen(hlxPairs[0][0]));
            // Two moves are counted: one for the wrong pair and one for the right one.
            Assert.Equal(2, hInterface.Score.Moves);
        }

        // ---- Memory Words

        class Test_Words_Interface : Tiger_Memory_Words_Interface
        {
            public TIGER_MEMORY_WORDS_STATE State => m_eState;

            // Waits out the words on show, then drops the first iCount words on their slots.
            public void PlaceWords(int iCount)
            {
                // Ticks of 1000 are sent until the game reaches PLAY, at most 100 of them; the
                // assert then fails the test if play never began.
                for (int i = 0; i < 100 && m_eState != TIGER_MEMORY_WORDS_STATE.PLAY; ++i)
                {
                    HandleTimer(1000);
                }
                Assert.Equal(TIGER_MEMORY_WORDS_STATE.PLAY, m_eState);

                // The first half of the buttons hold the words in shuffled order, with
                // m_haiButtonOrder giving the word on each button. The second half are the slots
                // in word order. A word is placed by clicking its button and then its slot.
                int iHalf = m_haxButtons.Length / 2;
                for (int iWord = 0; iWord < iCount; ++iWord)
                {
                    int iButton = Array.IndexOf(m_haiButtonOrder, iWord);
                    HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, Left(Centre(m_haxButtons[iButton].Bounds)));
                    HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, Left(Centre(m_haxButtons[iHalf + iWord].Bounds)));
                }
            }
        }

        [Fact]
        public void MemoryWords_EachStageDone_AdvancesThroughNextRound_UntilTheTenth()
        {
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            Tiger_Game_Memory_Words hGame = new Tiger_Game_Memory_Words();
            hGame.Initialise();
            Test_Words_Interface hInterface = new Test_Words_Interface();
            using (Graphics hGraphics = m_hForm.CreateGraphics())
            {
                hInterface.Initialise(hGame, m_hForm, m_hDisplay, hGraphics);

                // Each pass plays one full stage, checking that the options' stage counter
                // matches.
                for (int iStage = 1; iStage <= hOptions.MemoryWords.NumStages; ++iStage)
                {
                    Assert.Equal(iStage, hOptions.Stage);
                    // A stage uses MinWords plus WordsToAdd for each earlier stage; for example,
                    // with 3 and 2, stage 3 uses 3 + 2 * 2 = 7 words.
                    hInterface.PlaceWords(( iStage - 1 ) * hOptions.MemoryWords.WordsToAdd + hOptions.MemoryWords.MinWords);
                    // After this tick the stage must still be open; only the click that follows
                    // ends it.
                    hInterface.HandleTimer(2000);
                    Assert.False(hInterface.IsStageFinished());
                    hInterface.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, Left(new Point(300, 300)));

                    Assert.True(hInterface.IsStageFinished());
                    Assert.False(hInterface.IsFailed());
                    if (iStage < hOptions.MemoryWords.NumStages)
                    {
                        // what Tiger_Game_System does for a multi-stage game between stages
                        Assert.False(hInterface.AllStagesFinished());
                        Assert.Equal(TIGER_GAME_TYPE.TGT_MEMORYWORDS, hGame.Type);
                        // The options' stage is moved on first, then the game deals its next
                        // round, and then the screen starts it again at INTRO.
                        hOptions.NewStage(hGame.Type);
                        hGame.NextRound();
                        hInterface.NextRound(m_hDisplay, hGraphics);
                        Assert.Equal(TIGER_MEMORY_WORDS_STATE.INTRO, hInterface.State);
                        Assert.False(hInterface.IsStageFinished());
                    }
                }
            }

            Assert.True(hInterface.IsFinished());
            // At the end, the moves are expected to equal MaxWords.
            Assert.Equal(hOptions.MemoryWords.MaxWords, hInterface.Score.Moves);
        }

        // ---- Animals

        class Test_Animals_Interface : Tiger_Animals_Interface
        {
            public ANIMALS_STATE State => m_eState;
            public List<int> Sequence => m_hliSequence;
            public int NumAnimals => m_iNumAnimals;

            /// <summary>
            /// Ticks of 50 are sent, at most 1000 of them, until the wanted state is reached; the
            /// assert fails the test otherwise.
            /// </summary>
            public void WaitFor(ANIMALS_STATE eState)
            {
                for (int i = 0; i < 1000 && m_eState != eState; ++i)
                {
                    HandleTimer(50);
                }
                Assert.Equal(eState, m_eState);
            }

            // Waits out the input lock of the last click, then clicks.
            public void Click(Point xAt)
            {
                // The 250 tick is sent before the click so the previous click's input lock has run
                // out.
                HandleTimer(250);
                HandleMouse(MOUSE_EVENT_TYPE.MOUSE_EVENT_DOWN, Left(xAt));
            }

            public Point Animal(int i) => Centre(m_haxAnimals[i].GetBounds());

            // Inside animal i's highlight outline, left of the animal itself.
            public Point OutlineMargin(int i)
            {
                // The second half of m_haxAnimals holds the outlines, so animal i's outline is at
                // i + m_iNumAnimals. Two pixels in from its left edge lies inside the outline but
                // outside the animal.
                Rectangle xOutline = m_haxAnimals[i + m_iNumAnimals].GetBounds();
                return new Point(xOutline.Left + 2, xOutline.Top + xOutline.Height / 2);
            }
        }

        [Fact]
        public void Animals_RepeatedSequenceScores_WrongAnimalEndsTheGame()
        {
            Tiger_Game_Animals hGame = new Tiger_Game_Animals();
            hGame.Initialise();
            Test_Animals_Interface hInterface = new Test_Animals_Interface();
            using (Graphics hGraphics = m_hForm.CreateGraphics())
            {
                hInterface.Initialise(hGame, m_hForm, m_hDisplay, hGraphics);
            }

            // round one: the animal played back, clicked back
            hInterface.WaitFor(ANIMALS_STATE.ANIMALSSTATE_ANSWER);
            // Round one plays a sequence of one animal.
            Assert.Single(hInterface.Sequence);
            hInterface.Click(hInterface.Animal(hInterface.Sequence[0]));
            // Score counts the sequences repeated correctly so far.
            Assert.Equal(1, hInterface.Score.Score);
            // A fully repeated sequence sends the game back to SHOW for a longer one.
            Assert.Equal(ANIMALS_STATE.ANIMALSSTATE_SHOW, hInterface.State);

            // round two: a click beside an animal, inside its outline, is no answer
            hInterface.WaitFor(ANIMALS_STATE.ANIMALSSTATE_ANSWER);
            Assert.Equal(2, hInterface.Sequence.Count);
            hInterface.Click(hInterface.OutlineMargin(0));
            // The margin click leaves the game in ANSWER, waiting for a real answer.
            Assert.Equal(ANIMALS_STATE.ANIMALSSTATE_ANSWER, hInterface.State);

            // the first right, the second wrong
            hInterface.Click(hInterface.Animal(hInterface.Sequence[0]));
            Assert.Equal(ANIMALS_STATE.ANIMALSSTATE_ANSWER, hInterface.State);
            // (Sequence[1] + 1) % NumAnimals picks the next animal after the right one, wrapping
            // from the last back to 0.
            hInterface.Click(hInterface.Animal(( hInterface.Sequence[1] + 1 ) % hInterface.NumAnimals));
            Assert.Equal(ANIMALS_STATE.ANIMALSSTATE_FAILED, hInterface.State);
            // The failed round adds nothing, so the score stays at 1.
            Assert.Equal(1, hInterface.Score.Score);

            // the end shows for two seconds, then a click closes the game
            hInterface.HandleTimer(2001);
            hInterface.HandleMouse(MOUSE_EVENT_TYPE.MOUSE_EVENT_DOWN, Left(new Point(300, 300)));
            // The final click after the two-second wait closes the game.
            Assert.True(hInterface.IsFinished());
        }
    }
}
