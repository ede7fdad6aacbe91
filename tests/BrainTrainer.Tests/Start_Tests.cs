/*
 * Drives the main window from its launch screen with mouse clicks at fixed window coordinates.
 * Click hands a button-down and button-up pair straight to Tiger_Game_System. PumpUntil runs the
 * message loop until a condition holds or twenty seconds pass. AnswerDialogs picks a matching list
 * row in any modal dialog and closes it with OK. Start exits every interface, closes each form
 * made through NewForm and waits for the launch state, so every fact begins on the same screen.
 * The facts give up an N-Puzzle and return to launch, carry an Options size into a game, and use
 * Escape to cancel a Codewords entry and then give up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrainTrainer;
using Xunit;

// Tiger_Game_System is static: no two tests may drive it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrainTrainer.Tests
{
    // The main window driving Tiger_Game_System from the start, as a player would (needs a display: xvfb-run).
    public class Start_Tests
    {
        /// <summary>
        /// The events skip the form, so nothing is painted and no messages are pumped. Changes that
        /// need the form to tick or draw are waited for with PumpUntil.
        /// </summary>
        internal static void Click(int iX, int iY)
        {
            MouseEventArgs hArgs = new MouseEventArgs(MouseButtons.Left, 1, iX, iY, 0);
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, hArgs);
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_UP, hArgs);
        }

        internal static void PumpUntil(Func<bool> hDone)
        {
            // A fixed twenty-second limit, so a state that never comes fails the test instead of
            // hanging the run.
            DateTime xEnd = DateTime.Now.AddSeconds(20);
            while (!hDone() && DateTime.Now < xEnd)
            {
                // DoEvents processes queued window messages, so the form's timer ticks, paints and
                // dialogs move on between checks. The 10 ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checks the condition once more after the loop, so running out of time fails here
            // with the condition still false.
            Assert.True(hDone());
        }

        // Answers whichever dialog the form opens: picks the row that names the game (and the size), then OK.
        internal static System.Windows.Forms.Timer AnswerDialogs(string sGame, string sSize)
        {
            // A Windows Forms timer ticks on the UI thread, including inside a dialog's own modal
            // loop. That lets the answer arrive while the form is blocked in ShowDialog.
            System.Windows.Forms.Timer hTimer = new System.Windows.Forms.Timer { Interval = 50 };
            hTimer.Tick += (hSender, e) =>
            {
                // ToList takes a copy because setting DialogResult closes the dialog, and
                // OpenForms must not change while it is being enumerated.
                foreach (Form hDialog in Application.OpenForms.Cast<Form>().Where(h => h.Modal).ToList())
                {
                    foreach (ListBox hList in hDialog.Controls.OfType<ListBox>().OrderBy(h => h.TabIndex))
                    {
                        // Each list tries, in order: the name with four leading spaces, the bare
                        // name, then the size text. The first match wins, and a list with no match
                        // keeps its selection.
                        int iIndex = hList.FindStringExact("    " + sGame);
                        if (iIndex < 0)
                            iIndex = hList.FindStringExact(sGame);
                        if (iIndex < 0 && sSize != null)
                            iIndex = hList.FindStringExact(sSize);
                        if (iIndex >= 0)
                            hList.SelectedIndex = iIndex;
                    }
                    // OK is set even when no list matched, so every modal dialog closes within one
                    // tick.
                    hDialog.DialogResult = DialogResult.OK;
                }
            };
            hTimer.Start();
            // The caller disposes the timer with using, which stops it once the dialogs have been
            // answered.
            return hTimer;
        }

        /// <summary>
        /// Every form made by NewForm, kept so that Start can close them all.
        /// </summary>
        static readonly List<MainForm> s_hlxForms = new List<MainForm>();

        // Every window the tests make, shown or not, ticks and answers requests: Start closes the earlier ones.
        internal static MainForm NewForm()
        {
            if (!Tiger_Game_System.Initialised)
                Tiger_Game_System.Initialise();
            MainForm hForm = new MainForm();
            s_hlxForms.Add(hForm);
            return hForm;
        }

        internal static MainForm Start()
        {
            // The interfaces are left before the old forms close, so no running screen is left
            // tied to a closed window.
            if (Tiger_Game_System.Initialised)
                Tiger_Game_System.ExitAllInterfaces();
            foreach (MainForm hOld in s_hlxForms)
                hOld.Close();
            s_hlxForms.Clear();
            MainForm hForm = NewForm();
            hForm.Show();
            // Returns only once the new window has brought the system to the launch screen.
            PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_LAUNCH);
            return hForm;
        }

        internal static string GameName(TIGER_GAME_TYPE eType)
        {
            // Game names are laid out in game-type order from TIGER_TEXT_GAME_NAME_0, so a game
            // type of value 3 reads GAME_NAME_0 + 3.
            return Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0 + (int)eType));
        }

        [Fact]
        public void Play_GiveUp_Score_Launch()
        {
            MainForm hForm = Start();
            // The dialog opened by Play is answered with the N-Puzzle row.
            using (AnswerDialogs(GameName(TIGER_GAME_TYPE.TGT_NPUZZLE), null))
            {
                Click(500, 237);    // Play
                PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_MENU);
            }
            Assert.Equal(TIGER_GAME_TYPE.TGT_NPUZZLE, Tiger_Game_System.CurrentGame.Type);

            Click(500, 350);        // the intro
            // The click on the intro switches to the game state at once, with no pumping needed.
            Assert.Equal(TIGER_GAME_STATE.Tiger_Game, Tiger_Game_System.State);
            Tiger_Game_System.GiveUp();
            Click(350, 350);        // "click to continue"
            PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_SCORE);
            Tiger_Score_History hHistory = Tiger_Profile_System.GetCurrentProfile().ScoreHistory;
            // The most recent record in the history holds the give-up marker in its Errors.
            Assert.Equal(Tiger_Score_Record.c_iGaveUp, hHistory.GetRecord(hHistory.NumRecords - 1).Errors);

            // Each pass paints the score screen with Refresh and clicks its button, repeating the
            // pair until the launch state appears.
            PumpUntil(() => { hForm.Refresh(); Click(326, 641); return Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_LAUNCH; });
            hForm.Close();
        }

        [Fact]
        public void Options_Size_Reaches_The_Game()
        {
            MainForm hForm = Start();
            string sGame = GameName(TIGER_GAME_TYPE.TGT_NPUZZLE);
            // The size row is found by formatting the options size text with 3 and 3, as the
            // dialog lists it.
            using (AnswerDialogs(sGame, String.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OPTIONS_SIZE_FORMAT), 3, 3)))
            {
                Click(500, 462);    // Options
                // Waits until the request is handled and only the main window is left open,
                // meaning the Options dialog has closed.
                PumpUntil(() => Tiger_Game_System.GetCurrentRequest() == TIGER_INTERFACE_REQUEST.Tiger_NONE && Application.OpenForms.Count == 1);
                Click(500, 237);    // Play
                PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_MENU);
            }
            // The size chosen in Options has reached the N-Puzzle's game data.
            Assert.Equal(3, Game_Data_System.GetGameOptions().NPuzzle.Size);

            Tiger_Game_System.ExitAllInterfaces();
            hForm.Close();
        }

        [Fact]
        public void Escape_Cancels_A_Codewords_Entry_Then_Gives_Up()
        {
            MainForm hForm = Start();
            using (AnswerDialogs(GameName(TIGER_GAME_TYPE.TGT_CODEWORDS), null))
            {
                Click(500, 237);    // Play
                PumpUntil(() => Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_MENU);
            }
            Click(500, 350);        // the intro
            Tiger_Interface hScreen = (Tiger_Interface)typeof(Tiger_Game_System)
                .GetField("s_hCurrentInterface", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Calls the form's protected OnKeyDown through reflection, so Escape takes the form's
            // own key path rather than Tiger_Game_System.HandleKey.
            MethodInfo hKeyDown = typeof(MainForm).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            object[] ahEscape = { new KeyEventArgs(Keys.Escape) };

            Click(300, 280);        // a square of the grid: it waits for a letter
            // The first Escape only cancels the waiting entry: the game keeps running and no
            // errors are counted.
            hKeyDown.Invoke(hForm, ahEscape);
            Assert.Equal(TIGER_GAME_STATE.Tiger_Game, Tiger_Game_System.State);
            Assert.Equal(0, hScreen.Score.Errors);
            hKeyDown.Invoke(hForm, ahEscape);
            // The second Escape, with no entry waiting, gives the game up and marks Errors with
            // c_iGaveUp.
            Assert.Equal(Tiger_Score_Record.c_iGaveUp, hScreen.Score.Errors);

            Tiger_Game_System.ExitAllInterfaces();
            hForm.Close();
        }
    }
}
