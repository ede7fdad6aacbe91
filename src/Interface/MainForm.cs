/*
 * Main sets up the game system, runs the window and shuts the system down once the window closes.
 * The window either restores a game saved at the last close or opens the launch screen. It then
 * forwards paint, mouse and key events to Tiger_Game_System. A 40 ms timer passes the real elapsed
 * time to the game system and polls it for requests, which open dialogs, create games, step
 * through workouts or return to the launch screen. On close, a running game is saved to a file
 * that the next start reads once and then deletes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// The main window: passes paint, mouse, keys and timer ticks to Tiger_Game_System and acts on its requests.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// The drawable area handed to every screen; it is set once because the window cannot be
        /// resized.
        /// </summary>
        protected DisplayData   m_hDisplay ;
        protected Timer         m_hTimer ;
        /// <summary>
        /// Tick count at the previous timer tick, used to measure the real interval between ticks.
        /// </summary>
        protected int           m_iLastTick ;
        /// <summary>
        /// Tracks the cursor state, so repeated Hide or Show calls are not passed on twice.
        /// </summary>
        protected bool          m_bCursorHidden = false ;
        /// <summary>
        /// One chosen size per game type, indexed by TIGER_GAME_TYPE and set through the options
        /// dialog. It is used only for single games; workout games are given a size of 0 x 0.
        /// </summary>
        protected Tiger_Game_Size[] m_axSizes = new Tiger_Game_Size[(int)TIGER_GAME_TYPE.TGT_MAX] ;

        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main ()
        {
            Application.EnableVisualStyles() ;
            // Runs before the form is built, because the constructor already asks the game system
            // for text and screens.
            Tiger_Game_System.Initialise() ;
            Application.Run(new MainForm()) ;
            // Runs only after Application.Run returns, which is after the window has closed and
            // saved its state.
            Tiger_Game_System.Shutdown() ;
        }

        public MainForm ()
        {
            Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_TITLE_MAIN) ;
            // A fixed 1000 x 700 client area: the border style and the disabled maximise box keep
            // it from changing.
            ClientSize = new Size(1000, 700) ;
            FormBorderStyle = FormBorderStyle.FixedSingle ;
            MaximizeBox = false ;
            BackColor = Color.White ;
            // Drawing to a back buffer avoids flicker at the 40 ms repaint rate.
            DoubleBuffered = true ;
            // Lets the form see key presses before any child control does.
            KeyPreview = true ;

            m_hDisplay = new DisplayData() ;
            // Copied after ClientSize is set, so it holds the final client area.
            m_hDisplay.ClientRect = ClientRectangle ;

            // A temporary Graphics for measuring text while the first screen is laid out, disposed
            // at the end of the block.
            using ( Graphics hGraphics = CreateGraphics() )
            {
                if ( !LoadSavedState() )
                    Tiger_Game_System.StartLaunch(this, m_hDisplay, hGraphics) ;
            }

            // The timer starts only after the first screen exists, so no tick meets an empty game
            // system.
            m_iLastTick = Environment.TickCount ;
            m_hTimer = new Timer() ;
            m_hTimer.Interval = 40 ;
            m_hTimer.Tick += new EventHandler(OnTick) ;
            m_hTimer.Start() ;
        }

        public void ShowCursor ()
        {
            if ( m_bCursorHidden )
                Cursor.Show() ;
            m_bCursorHidden = false ;
        }

        public void HideCursor ()
        {
            if ( !m_bCursorHidden )
                Cursor.Hide() ;
            m_bCursorHidden = true ;
        }

        /// <summary>
        /// A single fixed save file in the user's save folder.
        /// </summary>
        protected static String GetSaveFileName ()
        {
            return Path.Combine(Tiger_IO.GetUserSaveDir(), "BrainTrainer.sav") ;
        }

        protected bool LoadSavedState ()
        {
            String szFile = GetSaveFileName() ;
            if ( !File.Exists(szFile) )
                return false ;

            bool bResult = false ;
            try
            {
                // Loading uses the same formatter factory as OnFormClosing, so what is written and
                // what is read agree.
                using ( FileStream hStream = File.OpenRead(szFile) )
                    bResult = Tiger_Game_System.LoadFromStream(this, hStream, new BinaryReader(hStream), Tiger_Random_Surrogate.CreateFormatter()) ;
            }
            catch ( Exception e )
            {
                Tiger_Error_Handler.HandleException(e) ;
            }
            // The file is deleted whatever the outcome, so a save that fails to load is not tried
            // again at the next start.
            File.Delete(szFile) ;

            if ( !bResult )
                Tiger_Game_System.ExitAllInterfaces() ;
            return bResult ;
        }

        protected override void OnFormClosing (FormClosingEventArgs e)
        {
            // Stopping the timer first means no tick changes the game while it is being written.
            m_hTimer.Stop() ;
            // Only a game in progress is saved; otherwise no file is left and the next start opens
            // the launch screen.
            if ( Tiger_Game_System.IsGameRunning() )
            {
                using ( FileStream hStream = File.Create(GetSaveFileName()) )
                    Tiger_Game_System.SaveToStream(hStream, new BinaryWriter(hStream), Tiger_Random_Surrogate.CreateFormatter()) ;
            }
            base.OnFormClosing(e) ;
        }

        protected override void OnPaint (PaintEventArgs e)
        {
            base.OnPaint(e) ;
            Tiger_Game_System.Render(e, m_hDisplay) ;
        }

        protected override void OnMouseDown (MouseEventArgs e)
        {
            base.OnMouseDown(e) ;
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, e) ;
            // A right click sends the plain down event and then the right-button event, so screens
            // receive both.
            if ( e.Button == MouseButtons.Right )
                Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.EVENT_RIGHTDOWN, e) ;
        }

        protected override void OnMouseUp (MouseEventArgs e)
        {
            base.OnMouseUp(e) ;
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.MET_UP, e) ;
        }

        protected override void OnMouseMove (MouseEventArgs e)
        {
            base.OnMouseMove(e) ;
            Tiger_Game_System.HandleMouse(MOUSE_EVENT_TYPE.EVENT_MOVE, e) ;
        }

        /// <summary>
        /// Arrow keys are otherwise treated as navigation keys and never reach OnKeyDown.
        /// </summary>
        protected override bool IsInputKey (Keys eKey)
        {
            switch ( eKey & Keys.KeyCode )
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true ;
            }
            return base.IsInputKey(eKey) ;
        }

        protected override void OnKeyDown (KeyEventArgs e)
        {
            base.OnKeyDown(e) ;
            // The screen has the key first; Escape that it does not use gives the game up
            if ( !Tiger_Game_System.HandleKey(KEY_EVENT_TYPE.KEY_EVENT_DOWN, e) && e.KeyCode == Keys.Escape && Tiger_Game_System.CanGiveUp() )
                Tiger_Game_System.GiveUp() ;
        }

        protected void OnTick (object hSender, EventArgs e)
        {
            int iNow = Environment.TickCount ;
            // The real time since the last tick, which can be more than 40 ms under load. Integer
            // subtraction still gives the right difference when TickCount wraps round.
            int iInterval = iNow - m_iLastTick ;
            m_iLastTick = iNow ;

            Tiger_Game_System.HandleTimer(iInterval) ;

            using ( Graphics hGraphics = CreateGraphics() )
            {
                // A requested next round is built before requests are looked at, using the same
                // Graphics.
                if ( Tiger_Game_System.NextRoundRequested )
                    Tiger_Game_System.NextRound(m_hDisplay, hGraphics) ;

                bool bChanged = true ;
                // Each handled request is cancelled before anything else. The timer keeps ticking
                // while a modal dialog is open, and cancelling stops those ticks from acting on
                // the same request again.
                switch ( Tiger_Game_System.GetCurrentRequest() )
                {
                    case TIGER_INTERFACE_REQUEST.TIR_PLAY:
                        Tiger_Game_System.CancelCurrentRequest() ;
                        using ( DialogNewPuzzle hDialog = new DialogNewPuzzle() )
                        {
                            if ( hDialog.ShowDialog(this) == DialogResult.OK )
                                Tiger_Game_System.CreateGame(hDialog.GameType, this, m_hDisplay, hGraphics, m_axSizes[(int)hDialog.GameType]) ;
                        }
                        break ;

                    case TIGER_INTERFACE_REQUEST.TIR_TIME:
                        Tiger_Game_System.CancelCurrentRequest() ;
                        using ( DialogNewWorkout hDialog = new DialogNewWorkout() )
                        {
                            if ( hDialog.ShowDialog(this) == DialogResult.OK )
                            {
                                Tiger_Game_System.WorkoutLevel = hDialog.WorkoutLevel ;
                                Tiger_Game_System.CurrentWorkout = new Tiger_Workout() ;
                                Tiger_Game_System.StartWorkout(this, m_hDisplay, hGraphics) ;
                            }
                        }
                        break ;

                    case TIGER_INTERFACE_REQUEST.TIR_STATS:
                        Tiger_Game_System.CancelCurrentRequest() ;
                        Tiger_Game_System.ShowGenericScoreMenu(this, m_hDisplay, hGraphics) ;
                        break ;

                    case TIGER_INTERFACE_REQUEST.TIR_OPTIONS_TOP:
                        Tiger_Game_System.CancelCurrentRequest() ;
                        using ( DialogOptions hDialog = new DialogOptions(m_axSizes) )
                        {
                            if ( hDialog.ShowDialog(this) == DialogResult.OK )
                                m_axSizes = hDialog.Sizes ;
                        }
                        break ;

                    case TIGER_INTERFACE_REQUEST.Tiger_QUIT_WORKOUT:
                        Tiger_Game_System.CancelCurrentRequest() ;
                        ReturnToLaunch(hGraphics) ;
                        break ;

                    case TIGER_INTERFACE_REQUEST.Tiger_PLAY_NEXT_ROUND:
                        Tiger_Game_System.CancelCurrentRequest() ;
                        // Replays the current game's type at its stored size.
                        TIGER_GAME_TYPE eType = Tiger_Game_System.CurrentGame.Type ;
                        Tiger_Game_System.CreateGame(eType, this, m_hDisplay, hGraphics, m_axSizes[(int)eType]) ;
                        break ;

                    default:
                        bChanged = false ;
                        break ;
                }

                // These checks run every tick, even when no request was handled, because menus
                // finish on their own.
                if ( Tiger_Game_System.WorkoutMenuFinished() )
                {
                    Tiger_Game_System.CreateGame(Tiger_Game_System.CurrentWorkout.CurrentGameType, this, m_hDisplay, hGraphics, new Tiger_Game_Size(0, 0)) ;
                }
                else if ( Tiger_Game_System.ScoreMenuFinished() )
                {
                    Tiger_Workout hWorkout = Tiger_Game_System.CurrentWorkout ;
                    // In a workout the score screen moves on to the next stage: EndWorkout once
                    // the last stage is done, otherwise the stage's game. Outside a workout it
                    // returns to the launch screen.
                    if ( Tiger_Game_System.State == TIGER_GAME_STATE.Tiger_Game_SCORE && hWorkout != null )
                    {
                        hWorkout.NextStage() ;
                        if ( hWorkout.Finished )
                            Tiger_Game_System.EndWorkout(this, m_hDisplay, hGraphics) ;
                        else
                            Tiger_Game_System.CreateGame(hWorkout.CurrentGameType, this, m_hDisplay, hGraphics, new Tiger_Game_Size(0, 0)) ;
                    }
                    else
                        ReturnToLaunch(hGraphics) ;
                }
                else if ( Tiger_Game_System.WorkoutEndMenuFinished() )
                {
                    ReturnToLaunch(hGraphics) ;
                }
                else if ( !bChanged )
                    return ;
            }
            // Takes keyboard focus back after a dialog, so keys reach the new screen.
            Focus() ;
            Invalidate() ;
        }

        protected void ReturnToLaunch (Graphics hGraphics)
        {
            // Every open screen is closed before the launch screen is built.
            Tiger_Game_System.ExitAllInterfaces() ;
            Tiger_Game_System.StartLaunch(this, m_hDisplay, hGraphics) ;
        }
    }
}
