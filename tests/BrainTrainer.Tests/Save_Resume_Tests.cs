// Save and resume: a running game of each offered type is saved through Tiger_Game_System.SaveToStream, the system is
// emptied as at a new start, and LoadFromStream brings back the same game, screen, counters and stage.
// Needs a display (xvfb-run): the screens live in the main window.
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Save_Resume_Tests
    {
        // The system's current screen, which holds the score record (moves, errors, time).
        class Test_System : Tiger_Game_System
        {
            public static Tiger_Interface CurrentInterface => s_hCurrentInterface;
        }

        readonly MainForm m_hForm;
        readonly DisplayData m_hDisplay = new DisplayData();

        public Save_Resume_Tests()
        {
            if (!Tiger_Game_System.Initialised)
            {
                Tiger_Game_System.Initialise();
            }
            m_hForm = Start_Tests.NewForm();
            m_hDisplay.ClientRect = m_hForm.ClientRectangle;
        }

        static byte[] Save()
        {
            using (MemoryStream hStream = new MemoryStream())
            {
                // SaveToStream must report success. The whole stream is kept both to reload from
                // and to compare with a second save.
                Assert.True(Tiger_Game_System.SaveToStream(hStream, new BinaryWriter(hStream), Tiger_Random_Surrogate.CreateFormatter()));
                return hStream.ToArray();
            }
        }

        void Render()
        {
            // Drawing goes to an off-screen bitmap the size of the client area, so nothing reaches
            // the window.
            using (Bitmap hBitmap = new Bitmap(m_hDisplay.ClientRect.Width, m_hDisplay.ClientRect.Height))
            using (Graphics hGraphics = Graphics.FromImage(hBitmap))
            {
                Tiger_Game_System.Render(new PaintEventArgs(hGraphics, m_hDisplay.ClientRect), m_hDisplay);
            }
        }

        [Theory]
        [InlineData(TIGER_GAME_TYPE.TGT_ANIMALS)]
        [InlineData(TIGER_GAME_TYPE.TGT_MEMORYCARDS)]
        [InlineData(TIGER_GAME_TYPE.TGT_MEMORYWORDS)]
        [InlineData(TIGER_GAME_TYPE.TGT_MAGIC)]
        [InlineData(TIGER_GAME_TYPE.TGT_CALCULATION)]
        [InlineData(TIGER_GAME_TYPE.TGT_COWSANDBULLS)]
        [InlineData(TIGER_GAME_TYPE.TGT_JIGSAW)]
        [InlineData(TIGER_GAME_TYPE.TGT_NPUZZLE)]
        [InlineData(TIGER_GAME_TYPE.TGT_NOMINOES)]
        [InlineData(TIGER_GAME_TYPE.TGT_TILES)]
        [InlineData(TIGER_GAME_TYPE.TGT_TILTMAZE)]
        [InlineData(TIGER_GAME_TYPE.TGT_ANAGRAMS)]
        [InlineData(TIGER_GAME_TYPE.TGT_CODEWORDS)]
        [InlineData(TIGER_GAME_TYPE.TGT_WORDSEARCH)]
        public void RunningGame_SavedAndLoaded_ComesBackAsItWas(TIGER_GAME_TYPE eType)
        {
            // Start the game, leave its intro and play a little: clicks on the board, a key, two seconds
            using (Graphics hGraphics = m_hForm.CreateGraphics())
            {
                Tiger_Game_System.CreateGame(eType, m_hForm, m_hDisplay, hGraphics, new Tiger_Game_Size(0, 0));
            }
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, new MouseEventArgs(MouseButtons.Left, 1, 500, 400, 0));
            for (int i = 0; i < 6; ++i)
            {
                // The presses walk diagonally from (120, 150) to (570, 500) in steps of 90 and 70,
                // landing on different parts of each board.
                MouseEventArgs hClick = new MouseEventArgs(MouseButtons.Left, 1, 120 + 90 * i, 150 + 70 * i, 0);
                Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, hClick);
                Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_UP, hClick);
                Tiger_Game_System.HandleTimer(40);
            }
            Tiger_Game_System.HandleKey(KEY_EVENT_TYPE.KEY_EVENT_DOWN, new KeyEventArgs(Keys.Down));
            // The mouse leaves the board for the window's close box (Cows shows its cursor again, as a load does)
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.EVENT_MOVE, new MouseEventArgs(MouseButtons.None, 0, 995, 5, 0));
            // 50 ticks of 40 ms: two seconds of game time.
            for (int i = 0; i < 50; ++i)
            {
                Tiger_Game_System.HandleTimer(40);
            }
            Render();   // as on screen (Cows acts on its cursor requests when drawn)
            // The game must still be running, so the save holds a game in play and not a menu or
            // end screen.
            Assert.Equal(TIGER_GAME_STATE.Tiger_Game, Tiger_Game_System.State);

            Tiger_Score_Record hScore = Test_System.CurrentInterface.Score;
            int iStage = Tiger_Game_System.CurrentGame.Stage;
            // The counters are read before saving, because ExitAllInterfaces drops the screen that
            // holds them.
            int iMoves = hScore.Moves, iErrors = hScore.Errors, iTime = hScore.TimeElapsed;
            byte[] abSaved = Save();

            // A new start: nothing running, then the saved state loaded
            Tiger_Game_System.ExitAllInterfaces();
            using (MemoryStream hStream = new MemoryStream(abSaved))
            {
                Assert.True(Tiger_Game_System.LoadFromStream(m_hForm, hStream, new BinaryReader(hStream), Tiger_Random_Surrogate.CreateFormatter()));
            }

            Assert.Equal(TIGER_GAME_STATE.Tiger_Game, Tiger_Game_System.State);
            Assert.Equal(eType, Tiger_Game_System.CurrentGame.Type);
            Assert.Equal(iStage, Tiger_Game_System.CurrentGame.Stage);
            hScore = Test_System.CurrentInterface.Score;
            Assert.Equal((iMoves, iErrors, iTime), (hScore.Moves, hScore.Errors, hScore.TimeElapsed));
            // Everything the game and its screen keep (board, counters, stage) is as it was: saving again writes the same
            Assert.Equal(abSaved, Save());

            // The loaded game draws and plays on
            Render();
            Tiger_Game_System.HandleTimer(40);
            // Exits so the next case starts with no game running.
            Tiger_Game_System.ExitAllInterfaces();
        }
    }
}
