/*
 * Runs the program's single global state machine. It owns the current game object and its matching
 * interface, plus the intro, score, workout, workout summary and launch screens. Paint, mouse, key
 * and timer events are routed to whichever screen the current state selects. Initialise must run
 * first, since it builds the shared lock object and the type-to-category table. A game moves from
 * CreateGame's MENU state into play, through NEXT_ROUND and STAGE_INTRO for multi-stage types, and
 * on to TRANSITION and SCORE when scores are recorded. Save and load write every live piece in one
 * fixed order.
 */
using System ;
using System.IO ;
using System.Drawing ;
using System.Threading ;
using System.Windows.Forms ;
using System.Runtime.Serialization ;
using System.Runtime.InteropServices ;

namespace BrainTrainer
{
    /// <summary>
    /// Every member shown is static, so there is one state machine per process and callers use the
    /// class directly rather than through an instance.
    /// </summary>
    class Tiger_Game_System
    {
        /// <summary>
        /// The game object for the running session. It is created in CreateGame or LoadFromStream
        /// and cleared by ExitAllInterfaces. Its Type drives OnStageFinished and the game type
        /// written by SaveToStream.
        /// </summary>
        static protected Tiger_Game         s_hCurrentGame      = null ;
        /// <summary>
        /// The interface paired with s_hCurrentGame. It receives events in the play state and in
        /// any state without a dedicated screen. HandleTimer and RecordScores read its finished,
        /// failed and score values.
        /// </summary>
        static protected Tiger_Interface    s_hCurrentInterface = null ;
        /// <summary>
        /// Intro screen shown in MENU and STAGE_INTRO. When its HandleMouse or HandleKey returns
        /// true, the state moves into play.
        /// </summary>
        static protected Tiger_Intro_Interface s_hIntroInterface = null ;
        /// <summary>
        /// Score screen. CreateGame and ShowGenericScoreMenu each replace it with a new instance,
        /// and RecordScores hands it the finished game's score.
        /// </summary>
        static protected Tiger_Score_Interface s_hScoreInterface = null ;
        /// <summary>
        /// Workout screen, created by StartWorkout and active in the WORKOUT state;
        /// GetCurrentRequest reads its cancel flag.
        /// </summary>
        static protected Tiger_Workout_Interface s_hWorkoutInterface = null ;
        /// <summary>
        /// Workout summary screen, created by EndWorkout for the current profile and active in
        /// WORKOUT_END.
        /// </summary>
        static protected Tiger_Workout_Summary_Interface s_hWorkoutEndInterface = null ;
        /// <summary>
        /// Launch screen, created by StartLaunch; in LAUNCH its Request property is what
        /// GetCurrentRequest returns.
        /// </summary>
        static protected Tiger_Launch_Interface s_hLaunchInterface = null ;

        /// <summary>
        /// Form to invalidate after state changes. CreateGame and LoadFromStream set it, so
        /// NextRound, the intro paths of HandleMouse and HandleKey, and OnGameFinished rely on one
        /// of those having run first.
        /// </summary>
        static protected MainForm s_hForm = null ;
        /// <summary>
        /// Workout the current game belongs to, if any. When it is non-null, RecordScores also
        /// reports the score to it, and IsGameRunning counts the SCORE state as running.
        /// </summary>
        static protected Tiger_Workout s_hCurrentWorkout = null ;

        /// <summary>
        /// Set by Initialise and cleared by Shutdown. It makes a second Initialise, or a Shutdown
        /// with no Initialise, throw.
        /// </summary>
        static protected bool s_bInitialised        = false ;
        /// <summary>
        /// False until the first paint in SCORE state initialises the score screen. HandleMouse,
        /// HandleTimer and ScoreMenuFinished ignore the score screen in SCORE while it is false.
        /// </summary>
        static protected bool s_bScoreInitialised   = false ;

        /// <summary>
        /// Set only from a loaded snapshot and read only when saving, so it carries a value through
        /// save and load with no other effect here.
        /// </summary>
        static protected int     s_iWaitingInterval = 0 ;
        /// <summary>
        /// Selects which screen renders and receives input; every dispatcher below branches on it.
        /// </summary>
        static protected TIGER_GAME_STATE s_eState  = TIGER_GAME_STATE.Tiger_Game_NONE ;
        /// <summary>
        /// Current mode, exposed through Mode. ExitAllInterfaces resets it to NONE, and it is
        /// carried through save and load.
        /// </summary>
        static protected TIGER_GAME_MODE  s_eMode   = TIGER_GAME_MODE.Tiger_Mode_NONE ;
        /// <summary>
        /// Workout level passed to the options reset in CreateGame. It is set through the
        /// WorkoutLevel property.
        /// </summary>
        static protected TIGER_WORKOUT_LEVEL s_eWorkoutLevel = TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE ;

        // Protect multiple accesses at the same time
        protected static Object s_hMonitor ;

        /// <summary>
        /// Category for each game type, filled by Initialise and null until then.
        /// </summary>
        static protected TIGER_GAME_CATEGORY[] s_haxGameTypeCats = null ;

        /// <summary>
        /// Builds the category table, starts the supporting systems, creates the monitor and marks
        /// the system ready. The monitor object is created here, so any method that enters it
        /// before Initialise fails. Calling this a second time throws.
        /// </summary>
        public static void Initialise ()
        {
            if ( s_bInitialised )
                throw new Tiger_Generic_Exception("Game System already initialised") ;

            // Fifteen entries indexed by the integer value of TIGER_GAME_TYPE and read by
            // GetCatForType. A new game type needs an entry at the matching position, or that
            // lookup goes out of range.
            s_haxGameTypeCats = new TIGER_GAME_CATEGORY[15] {
                TIGER_GAME_CATEGORY.Tiger_Category_Wordsearch,
                TIGER_GAME_CATEGORY.Tiger_Category_Memory,
                TIGER_GAME_CATEGORY.Tiger_Category_Co_ordination,
                TIGER_GAME_CATEGORY.Tiger_Category_Co_ordination,
                TIGER_GAME_CATEGORY.Tiger_Category_Co_ordination,
                TIGER_GAME_CATEGORY.Tiger_Category_Memory,
                TIGER_GAME_CATEGORY.Tiger_Category_Co_ordination,
                TIGER_GAME_CATEGORY.Tiger_Category_Co_ordination,
                TIGER_GAME_CATEGORY.Tiger_Category_Wordsearch,
                TIGER_GAME_CATEGORY.Tiger_Category_Memory_Maths,
                TIGER_GAME_CATEGORY.Tiger_Category_Memory_Maths,
                TIGER_GAME_CATEGORY.Tiger_Category_Co_ordination,
                TIGER_GAME_CATEGORY.Tiger_Category_Memory_Maths,
                TIGER_GAME_CATEGORY.Tiger_Category_Memory,
                TIGER_GAME_CATEGORY.Tiger_Category_Wordsearch,
            } ;

            // Initialise other systems
            Tiger_IO.Initialise() ;
            // Called after Tiger_IO.Initialise; the text file path is built with Tiger_IO's
            // AppendDataPath and ToSafePathRead.
            Tiger_Text_System.Initialise(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("Tiger_Text.txt"))) ;
            Tiger_Profile_System.Initialise() ;
            Game_Data_System.Initialise() ;
            Tiger_Sound_System.Initialise() ;
            Tiger_Graphics.Initialise() ;

            // Details
            s_hMonitor = new Object() ;

            // Initialise data
            s_bInitialised = true ;
        }

        /// <summary>
        /// Stops only the IO and sound systems and clears the ready flag. The monitor, the category
        /// table and any game or screen references are left as they are. A later Initialise runs
        /// the full start-up again.
        /// </summary>
        public static void Shutdown ()
        {
            if ( !s_bInitialised )
                throw new Tiger_Generic_Exception("Game System not initialised, cannot shutdown") ;

            Tiger_IO.Shutdown() ;

            Tiger_Sound_System.Shutdown() ;

            // Deinitialise
            s_bInitialised = false ;
        }

        /// <summary>
        /// Builds a new game and its interface for eType under the monitor and applies the workout
        /// level and an optional size to the game options. It then initialises the game, the
        /// interface and the intro in that order, and leaves the state at MENU. NONE or an unmapped
        /// type throws Tiger_Generic_Exception, as does a null options object.
        /// </summary>
        public static void CreateGame(TIGER_GAME_TYPE eType, MainForm hForm, DisplayData hDisplay, Graphics hGraphics, Tiger_Game_Size xSize)
        {
            // Don't want the Render function to get called when s_hCurrentGame is only half-created
            Monitor.Enter(s_hMonitor) ;

            // Reset to NONE so the state no longer names the previous game's screen while its
            // objects are replaced.
            s_eState = TIGER_GAME_STATE.Tiger_Game_NONE ;
            s_hForm = hForm ;

            // Create all the game data
            s_hIntroInterface = new Tiger_Intro_Interface() ;
            // Each case pairs a game class with its interface class. LoadFromStream repeats this
            // mapping in two switches of its own, so a new game type must be added in all three
            // places.
            switch (eType)
            {
                case TIGER_GAME_TYPE.Tiger_Game_NONE: {
                    throw new Tiger_Generic_Exception("Cannot create a game of null type") ;
                }
                case TIGER_GAME_TYPE.Tiger_WordGrid: {
                    s_hCurrentGame      = new Tiger_Game_Wordsearch() ;
                    s_hCurrentInterface = new WordGridInterface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.Tiger_MemoryCards: {
                    s_hCurrentGame      = new Tiger_Game_Memory_Cards() ;
                    s_hCurrentInterface = new Tiger_Memory_Card_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_NPUZZLE: {
                    s_hCurrentGame      = new Tiger_Game_NPuzzle() ;
                    s_hCurrentInterface = new Tiger_NPuzzle_Interface() ;
                   break ;
                }
                case TIGER_GAME_TYPE.TGT_JIGSAW: {
                    s_hCurrentGame      = new Tiger_Game_Jigsaw() ;
                    s_hCurrentInterface = new Tiger_Jigsaw_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_BALLS: {
                    s_hCurrentGame      = new Tiger_Game_Balls() ;
                    s_hCurrentInterface = new Tiger_Balls_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_MEMORYWORDS: {
                    s_hCurrentGame      = new Tiger_Game_Memory_Words() ;
                    s_hCurrentInterface = new Tiger_Memory_Words_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_NOMINOES: {
                    s_hCurrentGame      = new Tiger_Game_Nominoes() ;
                    s_hCurrentInterface = new Tiger_Nominoes_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_TILES: {
                    s_hCurrentGame      = new Tiger_Game_Tiles() ;
                    s_hCurrentInterface = new Tiger_Tiles_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_ANAGRAMS: {
                    s_hCurrentGame      = new Tiger_Game_Anagrams() ;
                    s_hCurrentInterface = new Tiger_Anagrams_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_MAGIC: {
                    s_hCurrentGame      = new Tiger_Game_Magic() ;
                    s_hCurrentInterface = new Tiger_Magic_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_COWSANDBULLS: {
                    s_hCurrentGame      = new Tiger_Game_Cows() ;
                    s_hCurrentInterface = new Tiger_Cows_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_TILTMAZE: {
                    s_hCurrentGame      = new Tiger_Game_Tilt_Maze() ;
                    s_hCurrentInterface = new Tiger_Tilt_Maze_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_CALCULATION: {
                    s_hCurrentGame      = new Tiger_Game_Calculation() ;
                    s_hCurrentInterface = new Tiger_Calculation_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_ANIMALS: {
                    s_hCurrentGame      = new Tiger_Game_Animals() ;
                    s_hCurrentInterface = new Tiger_Animals_Interface() ;
                    break ;
                }
                case TIGER_GAME_TYPE.TGT_CODEWORDS: {
                    s_hCurrentGame      = new Tiger_Game_Codewords() ;
                    s_hCurrentInterface = new Tiger_Codewords_Interface() ;
                    break ;
                }
                default: {
                    throw new Tiger_Generic_Exception("Unknown game type") ;
                }
            }

            // A fresh score screen for each game. It is initialised only on the first paint in
            // SCORE state; see Render.
            s_hScoreInterface = new Tiger_Score_Interface() ;

            Tiger_Game_Options xOptions = Game_Data_System.GetGameOptions() ;
            if ( xOptions == null )
                throw new Tiger_Generic_Exception("Could not get game options") ;
            // Options are reset for the current workout level, so WorkoutLevel should be set
            // before this call; after ExitAllInterfaces it is NONE.
            xOptions.ResetData(s_eWorkoutLevel) ;
            // A size of 0 by 0 keeps the size from the reset options. Any non-zero dimension
            // passes both values through; for example, (4, 0) calls SetSize(4, 0) on this type's
            // options.
            if ( xSize.m_iX != 0 || xSize.m_iY != 0 )
                xOptions.GetOptionsForType(eType).SetSize(xSize.m_iX, xSize.m_iY) ;

            // Initialise everything
            s_hCurrentGame.Initialise() ;
            s_hCurrentInterface.Initialise(s_hCurrentGame, hForm, hDisplay, hGraphics) ;
            // A second intro instance replaces the one made before the switch; this instance is
            // the one initialised here and rendered in MENU.
            s_hIntroInterface = new Tiger_Intro_Interface() ;
            s_hIntroInterface.Initialise(s_hCurrentGame, hForm, hDisplay, hGraphics) ;

            // Next state
            s_eState = TIGER_GAME_STATE.Tiger_Game_MENU ;
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Starts the next stage once OnStageFinished has left the state at NEXT_ROUND; in any
        /// other state it does nothing. The options move to a new stage first, then the game, then
        /// the interface.
        /// </summary>
        public static void NextRound (DisplayData hDisplay, Graphics hGraphics)
        {
            Monitor.Enter(s_hMonitor) ;

            if ( s_eState == TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND )
            {
                Game_Data_System.GetGameOptions().NewStage(s_hCurrentGame.Type) ;
                s_hCurrentGame.NextRound() ;
                s_hCurrentInterface.NextRound(hDisplay, hGraphics) ;

                // Start intro
                if ( s_hCurrentInterface.IsStageIntroNeeded() )
                {
                    // The intro is re-initialised for the new stage with the form saved by
                    // CreateGame. Render and input then go to it until it reports done.
                    s_hIntroInterface.Initialise(s_hCurrentGame, s_hForm, hDisplay, hGraphics) ;
                    s_eState = TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO ;
                }
                else
                {
                    // With no stage intro, play resumes directly and HandleTimer starts advancing
                    // the game again.
                    s_eState = TIGER_GAME_STATE.Tiger_Game ;

                    // Need to ensure any Graphics settings are correctly enabled
                    s_hForm.Invalidate() ;
                }
            }

            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Paints the screen selected by the state. STAGE_INTRO shows the intro only while the
        /// interface still wants one. Otherwise STAGE_INTRO, TRANSITION, play and any unlisted
        /// state fall to the last branch and paint the game interface if it exists.
        /// </summary>
        public static void Render (PaintEventArgs hArgs, DisplayData hDisplay)
        {
            Monitor.Enter(s_hMonitor) ;
            // Work out what to render
            if ( s_eState == TIGER_GAME_STATE.Tiger_Game_NONE )
            {
                // NOOP
            }
            else if (s_eState == TIGER_GAME_STATE.Tiger_Game_MENU ||
                ( s_eState == TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO && s_hCurrentInterface.IsStageIntroNeeded() ) )
            {
                s_hIntroInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND )
            {
                // In NEXT_ROUND the game interface is painted only when no stage intro will
                // follow. When an intro is needed, nothing is painted until NextRound runs.
                if ( !s_hCurrentInterface.IsStageIntroNeeded() )
                    s_hCurrentInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_SCORE )
            {
                // The score screen is initialised here rather than in RecordScores because it
                // takes the Graphics from the paint event. RecordScores clears the flag, so each
                // new score gets exactly one fresh initialisation, passing no game.
                if ( !s_bScoreInitialised ) {
                    s_hScoreInterface.Initialise(null, s_hForm, hDisplay, hArgs.Graphics) ;
                    s_bScoreInitialised = true ;
                }
                s_hScoreInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_WORKOUT )
            {
                s_hWorkoutInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_WORKOUT_END )
            {
                s_hWorkoutEndInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_SCORE_MENU )
            {
                s_hScoreInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_LAUNCH )
            {
                // The launch screen paints in LAUNCH. Like the workout screens, it exists only
                // after its Start method has run.
                s_hLaunchInterface.Render(hArgs, hDisplay) ;
            }
            else if ( s_hCurrentInterface != null )
            {
                s_hCurrentInterface.Render(hArgs, hDisplay) ;
            }
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Routes a mouse event to the screen for the current state. TRANSITION and NONE discard
        /// it. Play, NEXT_ROUND and any unlisted state send it to the game interface when one
        /// exists.
        /// </summary>
        public static void HandleMouse (MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            Monitor.Enter(s_hMonitor) ;
            switch ( s_eState )
            {
                case TIGER_GAME_STATE.Tiger_Game_NONE:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_MENU:
                case TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO:
                    // Finished?
                    if ( s_hIntroInterface.HandleMouse(eType, hArgs) )
                    {
                        // The welcome sound plays only when leaving MENU at the start of a game,
                        // not when a stage intro ends.
                        if ( s_eState == TIGER_GAME_STATE.Tiger_Game_MENU )
                            Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.Tiger_Sound_WELCOME) ;
                        s_eState = TIGER_GAME_STATE.Tiger_Game ;

                        // Ensure (in case intro is not needed) that everything is rendered properly
                        s_hForm.Invalidate() ;
                    }
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_TRANSITION:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_SCORE:
                    // In SCORE, clicks are ignored until the first paint has initialised the score
                    // screen.
                    if ( s_bScoreInitialised )
                        s_hScoreInterface.HandleMouse(eType, hArgs) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_WORKOUT:
                    s_hWorkoutInterface.HandleMouse(eType, hArgs) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_WORKOUT_END:
                    s_hWorkoutEndInterface.HandleMouse(eType, hArgs) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_SCORE_MENU:
                    s_hScoreInterface.HandleMouse(eType, hArgs) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_LAUNCH:
                    s_hLaunchInterface.HandleMouse(eType, hArgs) ;
                    break ;

                default:
                    if ( s_hCurrentInterface != null )
                        s_hCurrentInterface.HandleMouse(eType, hArgs) ;
                    break ;
            }
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Returns true only when the game interface consumed the key. Intro and score-menu
        /// handling leave the result false even when they act on the key. States with no branch
        /// here, such as SCORE, WORKOUT and LAUNCH, pass keys to the game interface if it exists.
        /// </summary>
        public static bool HandleKey (KEY_EVENT_TYPE eType, KeyEventArgs hArgs)
        {
            bool bUsed = false ;
            Monitor.Enter(s_hMonitor) ;
            if (s_eState == TIGER_GAME_STATE.Tiger_Game_MENU ||
                s_eState == TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO)
            {
                // Finished?
                if (s_hIntroInterface.HandleKey(eType, hArgs))
                {
                    // Unlike the mouse path, finishing the intro by key plays no welcome sound.
                    s_eState = TIGER_GAME_STATE.Tiger_Game;

                    // Ensure (in case intro is not needed) that everything is rendered properly
                    s_hForm.Invalidate() ;
                }
            }
            else if (s_eState == TIGER_GAME_STATE.Tiger_Game_TRANSITION)
            {
                // NOOP
            }
            else if ( s_eState == TIGER_GAME_STATE.Tiger_Game_SCORE_MENU )
            {
                s_hScoreInterface.HandleKey(eType, hArgs) ;
            }
            else if ( s_hCurrentInterface != null )
            {
                bUsed = s_hCurrentInterface.HandleKey(eType, hArgs) ;
            }
            Monitor.Exit(s_hMonitor) ;
            return bUsed ;
        }

        /// <summary>
        /// Advances time by iInterval for the active screen. Only the play state moves the game
        /// itself, and the intro, transition and stage-change states leave everything unchanged.
        /// </summary>
        public static void HandleTimer (int iInterval)
        {
            Monitor.Enter(s_hMonitor) ;
            switch ( s_eState )
            {
                case TIGER_GAME_STATE.Tiger_Game_NONE:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_MENU:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_TRANSITION:
                    // NOOP
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_WORKOUT:
                    s_hWorkoutInterface.HandleTimer(iInterval) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_WORKOUT_END:
                    s_hWorkoutEndInterface.HandleTimer(iInterval) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_SCORE:
                    if ( s_bScoreInitialised )
                        s_hScoreInterface.HandleTimer(iInterval) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_SCORE_MENU:
                    s_hScoreInterface.HandleTimer(iInterval) ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_LAUNCH:
                    s_hLaunchInterface.HandleTimer(iInterval) ;
                    break ;

                // The game's timer step runs before the interface's, and the end-of-game checks
                // run after both within the same tick.
                case TIGER_GAME_STATE.Tiger_Game:
                    // Advance the game state
                    if ( s_hCurrentGame != null )
                        s_hCurrentGame.HandleTimer(iInterval) ;

                    // Render interface
                    if ( s_hCurrentInterface != null )
                        s_hCurrentInterface.HandleTimer(iInterval) ;

                    // Finish?
                    if ( s_hCurrentInterface.IsFinished() )
                    {
                        OnGameFinished() ;
                    }
                    else if ( s_hCurrentInterface.IsStageFinished() &&
                              !s_hCurrentInterface.AllStagesFinished() )
                    {
                        OnStageFinished() ;
                    }
                    else if ( s_hCurrentInterface.IsFailed() )
                    {
                        OnFailed() ;
                    }
                    break ;
            }
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// True when the score screen reports Finished: in SCORE only once a paint has initialised
        /// it, and in SCORE_MENU straight away. The U1 attribute marshals the bool as a single byte
        /// for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ScoreMenuFinished ()
        {
            bool bResult = false ;
            Monitor.Enter(s_hMonitor) ;
            if ( s_eState == TIGER_GAME_STATE.Tiger_Game_SCORE && s_bScoreInitialised && s_hScoreInterface.Finished )
                bResult = true ;
            if ( s_eState == TIGER_GAME_STATE.Tiger_Game_SCORE_MENU && s_hScoreInterface.Finished )
                bResult = true ;
            Monitor.Exit(s_hMonitor) ;
            return bResult ;
        }

        /// <summary>
        /// True only in WORKOUT once the workout screen reports Finished. In any other state it
        /// returns false without touching the workout interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool WorkoutMenuFinished ()
        {
            if ( s_eState == TIGER_GAME_STATE.Tiger_Game_WORKOUT && s_hWorkoutInterface.Finished )
                return true ;
            return false ;
        }

        /// <summary>
        /// True only in WORKOUT_END once the summary screen reports Finished; any other state gives
        /// false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool WorkoutEndMenuFinished ()
        {
            if ( s_eState == TIGER_GAME_STATE.Tiger_Game_WORKOUT_END && s_hWorkoutEndInterface.Finished )
                return true ;
            return false ;
        }

        /// <summary>
        /// Creates a fresh workout screen with no game and switches to WORKOUT. Earlier game
        /// objects stay referenced, and HandleKey still passes keys to the game interface in this
        /// state.
        /// </summary>
        public static void StartWorkout (MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            s_hWorkoutInterface = new Tiger_Workout_Interface() ;
            s_hWorkoutInterface.Initialise(null, hForm, hDisplay, hGraphics) ;
            s_eState = TIGER_GAME_STATE.Tiger_Game_WORKOUT ;
        }

        public static void EndWorkout (MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            // The summary is built from the current profile. Clearing s_hCurrentWorkout afterwards
            // means RecordScores stops reporting to it and IsGameRunning treats SCORE as not
            // running.
            s_hWorkoutEndInterface = new Tiger_Workout_Summary_Interface(Tiger_Profile_System.GetCurrentProfile()) ;
            s_hWorkoutEndInterface.Initialise(null, hForm, hDisplay, hGraphics) ;
            s_hCurrentWorkout = null ;
            s_eState = TIGER_GAME_STATE.Tiger_Game_WORKOUT_END ;
        }

        /// <summary>
        /// Opens the score screen with a null score record, unlike RecordScores, which passes the
        /// finished game's score. SCORE_MENU is used, so the screen is initialised here and not
        /// lazily on paint as in SCORE.
        /// </summary>
        public static void ShowGenericScoreMenu (MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            s_hScoreInterface = new Tiger_Score_Interface() ;
            s_hScoreInterface.SetScoreRecord(null) ;
            s_hScoreInterface.Initialise(null, hForm, hDisplay, hGraphics) ;
            s_eState = TIGER_GAME_STATE.Tiger_Game_SCORE_MENU ;
        }

        /// <summary>
        /// Returns to NONE and resets mode and workout level. The game interface gets its OnExit
        /// call before it is dropped along with the game and workout. The intro, score, workout,
        /// summary and launch screens stay referenced but receive nothing until a Start or Create
        /// method sets a state that uses them.
        /// </summary>
        public static void ExitAllInterfaces ()
        {
            Monitor.Enter(s_hMonitor) ;
            s_eState = TIGER_GAME_STATE.Tiger_Game_NONE ;
            s_eMode = TIGER_GAME_MODE.Tiger_Mode_NONE ;
            s_eWorkoutLevel = TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE ;

            if ( s_hCurrentInterface != null )
            {
                s_hCurrentInterface.OnExit() ;
                s_hCurrentInterface = null ;
            }
            s_hCurrentWorkout = null ;
            s_hCurrentGame = null ;
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Creates the launch screen under the monitor and enters LAUNCH. Its Request is then read
        /// through GetCurrentRequest.
        /// </summary>
        public static void StartLaunch(MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            Monitor.Enter(s_hMonitor) ;
            s_hLaunchInterface = new Tiger_Launch_Interface() ;
            s_hLaunchInterface.Initialise(null, hForm, hDisplay, hGraphics) ;
            s_eState = TIGER_GAME_STATE.Tiger_Game_LAUNCH ;
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Giving up is allowed only in the play state, not during intros, stage changes or score
        /// screens.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CanGiveUp ()
        {
            return ( s_eState == TIGER_GAME_STATE.Tiger_Game ) ? true : false ;
        }

        /// <summary>
        /// The state is not changed here. Any move to the score screen has to come from
        /// HandleTimer's later checks of the interface's finished and failed flags.
        /// </summary>
        public static void GiveUp ()
        {
            if ( CanGiveUp() && s_hCurrentGame != null && s_hCurrentInterface != null )
            {
                s_hCurrentInterface.GiveUp() ;
            }
        }

        /// <summary>
        /// Reports what the active screen asks for: quitting a workout, playing the next round from
        /// the score screen, or the launch screen's own request; other states give Tiger_NONE.
        /// Reading clears nothing, so the same request comes back until CancelCurrentRequest resets
        /// it for that state.
        /// </summary>
        public static TIGER_INTERFACE_REQUEST GetCurrentRequest ()
        {
            Monitor.Enter(s_hMonitor) ;
            TIGER_INTERFACE_REQUEST eRequest = TIGER_INTERFACE_REQUEST.Tiger_NONE ;

            switch ( s_eState )
            {
                case TIGER_GAME_STATE.Tiger_Game_WORKOUT:
                    // Check for cancel
                    eRequest = ( s_hWorkoutInterface.CancelRequested == true ) ? TIGER_INTERFACE_REQUEST.Tiger_QUIT_WORKOUT : TIGER_INTERFACE_REQUEST.Tiger_NONE ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_SCORE:
                    // Check for new next round request
                    eRequest = ( s_hScoreInterface.PlayAgain == true ) ? TIGER_INTERFACE_REQUEST.Tiger_PLAY_NEXT_ROUND : TIGER_INTERFACE_REQUEST.Tiger_NONE ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_LAUNCH: {
                    eRequest = s_hLaunchInterface.Request ;
                    break ;
                }

                default:
                    eRequest = TIGER_INTERFACE_REQUEST.Tiger_NONE ;
                    break ;
            }
            Monitor.Exit(s_hMonitor) ;
            return eRequest ;
        }

        /// <summary>
        /// Resets the flag that GetCurrentRequest reads for the current state; in other states it
        /// does nothing. It has to run while the state is still the one whose flag should be
        /// cleared.
        /// </summary>
        public static void CancelCurrentRequest ()
        {
            Monitor.Enter(s_hMonitor) ;
            switch ( s_eState )
            {
                case TIGER_GAME_STATE.Tiger_Game_WORKOUT:
                    // Check for cancel
                    s_hWorkoutInterface.CancelRequested = false ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_SCORE:
                    // Check for new next round request
                    s_hScoreInterface.PlayAgain = false ;
                    break ;

                case TIGER_GAME_STATE.Tiger_Game_LAUNCH:
                    s_hLaunchInterface.Request = TIGER_INTERFACE_REQUEST.Tiger_NONE ;
                    break ;
            }
            Monitor.Exit(s_hMonitor) ;
        }

        /// <summary>
        /// Read by CreateGame when it resets the game options, so it should be set before creating
        /// each game. ExitAllInterfaces puts it back to NONE.
        /// </summary>
        public static TIGER_WORKOUT_LEVEL WorkoutLevel
        {
            get
            {
                return s_eWorkoutLevel ;
            }
            set
            {
                s_eWorkoutLevel = value ;
            }
        }

        /// <summary>
        /// Mirrors the flag set by Initialise and cleared by Shutdown, and also restored by
        /// LoadFromStream from the snapshot.
        /// </summary>
        public static bool Initialised
        {
            [return: MarshalAs(UnmanagedType.U1)]get
            {
                return s_bInitialised ;
            }
        }

        /// <summary>
        /// Null before CreateGame, after ExitAllInterfaces, and after a load whose saved game type
        /// was NONE or had no mapping.
        /// </summary>
        public static Tiger_Game CurrentGame
        {
            get
            {
                return s_hCurrentGame ;
            }
        }

        /// <summary>
        /// Read without taking the monitor, so it returns whatever state the last writer left.
        /// </summary>
        public static TIGER_GAME_STATE State
        {
            get
            {
                return s_eState ;
            }
        }

        /// <summary>
        /// Stored and saved here but not used by any branch in this class; ExitAllInterfaces resets
        /// it.
        /// </summary>
        public static TIGER_GAME_MODE Mode
        {
            get
            {
                return s_eMode ;
            }
            set
            {
                s_eMode = value ;
            }
        }

        /// <summary>
        /// True while a stage has ended and NextRound has not yet run; NextRound acts only in this
        /// same state.
        /// </summary>
        public static bool NextRoundRequested
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ( s_eState == TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND ) ? true : false ;
            }
        }

        /// <summary>
        /// Set by callers to tie the next game to a workout. RecordScores reports to it, EndWorkout
        /// and ExitAllInterfaces clear it, and loading restores it.
        /// </summary>
        public static Tiger_Workout CurrentWorkout
        {
            get
            {
                return s_hCurrentWorkout ;
            }
            set
            {
                s_hCurrentWorkout = value ;
            }
        }

        /// <summary>
        /// TRANSITION is set first, but RecordScores sets SCORE at its end and runs straight after,
        /// so the state is SCORE on return. The repaint then shows the score screen.
        /// </summary>
        protected static void OnGameFinished ()
        {
            s_eState = TIGER_GAME_STATE.Tiger_Game_TRANSITION ;
            RecordScores() ;

            // Need to ensure any Graphics settings are correctly enabled
            s_hForm.Invalidate() ;
        }

        /// <summary>
        /// Only the six types listed go on to another stage; for every other type a finished stage
        /// ends the game at once. For example, a jigsaw stage ending passes through NEXT_ROUND,
        /// TRANSITION and SCORE within this call, while a balls stage stays at NEXT_ROUND for
        /// NextRound.
        /// </summary>
        protected static void OnStageFinished ()
        {
            s_eState = TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND ;

            switch ( s_hCurrentGame.Type )
            {
                case TIGER_GAME_TYPE.TGT_BALLS:
                case TIGER_GAME_TYPE.TGT_MEMORYWORDS:
                case TIGER_GAME_TYPE.TGT_ANAGRAMS:
                case TIGER_GAME_TYPE.TGT_COWSANDBULLS:
                case TIGER_GAME_TYPE.TGT_TILTMAZE:
                case TIGER_GAME_TYPE.TGT_CALCULATION:
                    // Move to next stage
                    break ;

                default:
                    // Game over
                    OnGameFinished() ;
                    break ;
            }
        }

        /// <summary>
        /// Failure takes the same path as finishing, so the score is recorded and shown either way.
        /// </summary>
        protected static void OnFailed ()
        {
           OnGameFinished() ;
        }

        /// <summary>
        /// Stores the interface's score in the logged-in profile and saves the profiles, and also
        /// reports the score to a running workout. It then hands the score to the score screen and
        /// enters SCORE. With no profile, the score is still shown and still sent to the workout.
        /// </summary>
        protected static void RecordScores ()
        {
            // Persist the data - check that someone is logged in first
            Tiger_Profile hAccount = Tiger_Profile_System.GetCurrentProfile() ;
            if ( hAccount != null )
            {
                hAccount.Record(s_hCurrentInterface.Score) ;
                Tiger_Profile_System.SaveProfiles() ;
            }

            // If we are playing a workout then we need to record the result here too
            if ( s_hCurrentWorkout != null )
                s_hCurrentWorkout.RecordScore(s_hCurrentInterface.Score) ;

            // And show the score
            s_hScoreInterface.SetScoreRecord(s_hCurrentInterface.Score) ;
            // Cleared so that Render initialises the score screen again, with this record, on the
            // next paint.
            s_bScoreInitialised = false ;
            s_eState = TIGER_GAME_STATE.Tiger_Game_SCORE ;
        }

        #region serialisation
        /// <summary>
        /// Serialised snapshot of the scalar state plus one flag per optional object. The flags
        /// tell LoadFromStream which object blocks follow in the stream. The write order in
        /// SaveToStream must therefore match the read order in LoadFromStream, and changing these
        /// fields changes what the formatter writes and expects to read.
        /// </summary>
        [Serializable()]
        class SaveData_V0
        {
            // Game
            public TIGER_GAME_TYPE          m_eGameType ;
            public int                      m_iWaitingInterval ;

            // System
            public TIGER_GAME_STATE         m_eState ;
            public TIGER_GAME_MODE          m_eMode ;
            public TIGER_WORKOUT_LEVEL      m_eWorkoutLevel ;
            public bool                     m_bCurrentInterfaceExists ;
            public bool                     m_bIntroInterfaceExists ;
            public bool                     m_bScoreInterfaceExists ;
            public bool                     m_bWorkoutInterfaceExists ;
            public bool                     m_bWorkoutEndInterfaceExists ;
            public bool                     m_bLaunchInterfaceExists ;
            public bool                     m_bCurrentWorkoutExists ;

            public bool                     m_bInitialised ;
            public bool                     m_bScoreInitialised ;

            /// <summary>
            /// Every existence flag starts false, so any object not marked by SaveToStream is
            /// treated as absent on load.
            /// </summary>
            public SaveData_V0()
            {
                m_bCurrentInterfaceExists = false ;
                m_bIntroInterfaceExists = false ;
                m_bScoreInterfaceExists = false ;
                m_bWorkoutInterfaceExists = false ;
                m_bWorkoutEndInterfaceExists = false ;
                m_bLaunchInterfaceExists = false ;
                m_bCurrentWorkoutExists = false ;
            }
        }

        /// <summary>
        /// Writes, under the monitor, the game options, a zero int, the SaveData_V0 snapshot, each
        /// existing object in a fixed order, then a closing marker int. The object order is game,
        /// game interface, workout, intro, launch, score, workout summary, workout screen. A failed
        /// piece makes the result false but later pieces are still written, and any exception also
        /// gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveToStream (Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // No race conditions
            Monitor.Enter(s_hMonitor) ;
            bool bResult = false ;
            try
            {
                // Set up helper
                Tiger_Handle_Saver.Create() ;
                Tiger_Graphics.BeginSave() ;

                // Save the options available
                bResult = Game_Data_System.GetGameOptions().SaveToStream(hStream, hWriter, hFormatter) ;

                // Therese are the options that we use to aid re-construction
                int iPlaceholder = 0 ;
                // Zero is written at this position, and LoadFromStream abandons reconstruction if
                // it reads anything else here.
                hWriter.Write(iPlaceholder) ;

                // And now the internal bits that we can slot in once we have re-constructed
                SaveData_V0 hData = new SaveData_V0() ;
                hData.m_bCurrentInterfaceExists = ( s_hCurrentInterface != null ) ? true : false ;
                hData.m_bCurrentWorkoutExists = ( s_hCurrentWorkout != null ) ? true : false ;
                hData.m_bInitialised = s_bInitialised ;
                hData.m_bIntroInterfaceExists = ( s_hIntroInterface != null ) ? true : false ;
                hData.m_bLaunchInterfaceExists = ( s_hLaunchInterface != null ) ? true : false ;
                hData.m_bScoreInitialised = s_bScoreInitialised ;
                hData.m_bScoreInterfaceExists = ( s_hScoreInterface != null ) ? true : false ;
                hData.m_bWorkoutEndInterfaceExists = ( s_hWorkoutEndInterface != null ) ? true : false ;
                hData.m_bWorkoutInterfaceExists = ( s_hWorkoutInterface != null ) ? true : false ;
                // NONE is stored when there is no game. The loader uses this value both to skip
                // the game block and to choose the interface class.
                hData.m_eGameType = ( s_hCurrentGame != null ) ? s_hCurrentGame.Type : TIGER_GAME_TYPE.Tiger_Game_NONE ;
                hData.m_eMode = s_eMode ;
                hData.m_eState = s_eState ;
                hData.m_eWorkoutLevel = s_eWorkoutLevel ;
                hData.m_iWaitingInterval = s_iWaitingInterval ;
                // Written before the object blocks because the loader needs the flags to know
                // which blocks to read.
                hFormatter.Serialize(hStream, hData) ;

                // And now the pieces
                if (   hData.m_eGameType != TIGER_GAME_TYPE.Tiger_Game_NONE
                    && !s_hCurrentGame.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bCurrentInterfaceExists
                    && !s_hCurrentInterface.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bCurrentWorkoutExists
                    && !s_hCurrentWorkout.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bIntroInterfaceExists
                    && !s_hIntroInterface.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bLaunchInterfaceExists
                    && !s_hLaunchInterface.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bScoreInterfaceExists
                    && !s_hScoreInterface.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bWorkoutEndInterfaceExists
                    && !s_hWorkoutEndInterface.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;
                if (   hData.m_bWorkoutInterfaceExists
                    && !s_hWorkoutInterface.SaveToStream(hStream, hWriter, hFormatter) )
                    bResult = false ;

                // Write out some magic markers
                int iMagic = 0x50352444 ;
                // Closing marker. LoadFromStream compares the int read at the end against this
                // same constant, and a mismatch makes the load report failure.
                hWriter.Write(iMagic) ;

                // Release GC handles
                Tiger_Handle_Saver.Destroy() ;
            }
            catch (Exception)
            {
                bResult = false ;
            }
            Monitor.Exit(s_hMonitor) ;
            return bResult ;
        }

        /// <summary>
        /// Reverses SaveToStream in the same order under the monitor: options, the zero int, the
        /// snapshot, each flagged object, then the marker. Scalar state, including s_bInitialised,
        /// comes straight from the snapshot, and each object is created fresh and filled from the
        /// stream. A failed piece, a wrong zero int or marker, or an exception gives false, but
        /// state already restored is kept.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool LoadFromStream (MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // No race conditions
            Monitor.Enter(s_hMonitor) ;
            bool bResult = false ;
            try
            {
                // Set up helper
                Tiger_Handle_Saver.Create() ;
                Tiger_Graphics.BeginLoad() ;

                // Load the options available
                bResult = Game_Data_System.GetGameOptions().LoadFromStream(hStream, hReader, hFormatter) ;

                // Therese are the options that we use to aid re-construction
                int iPlaceholder = hReader.ReadInt32() ;
                // A non-zero value skips all reconstruction. The marker read below then takes the
                // next int from wherever the stream has reached.
                if ( iPlaceholder != 0 )
                {
                    bResult = false ;
                }
                else
                {
                    // If the formatter returns another type, the cast throws and the catch below
                    // turns the result false.
                    SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream) ;
                    s_eMode = hData.m_eMode ;
                    s_eState = hData.m_eState ;
                    s_eWorkoutLevel = hData.m_eWorkoutLevel ;
                    s_iWaitingInterval = hData.m_iWaitingInterval ;
                    s_bInitialised = hData.m_bInitialised ;
                    s_bScoreInitialised = hData.m_bScoreInitialised ;

                    // Just to make sure
                    s_hCurrentGame = null ;
                    s_hCurrentInterface = null ;
                    s_hCurrentWorkout = null ;
                    s_hIntroInterface = null ;
                    s_hLaunchInterface = null ;
                    s_hScoreInterface = null ;
                    s_hWorkoutEndInterface = null ;
                    s_hWorkoutInterface = null ;

                    if ( hData.m_eGameType !=  TIGER_GAME_TYPE.Tiger_Game_NONE )
                    {
                        s_hCurrentGame = null ;
                        // Mirrors CreateGame's mapping. A type with no case leaves the game null,
                        // and the load reports failure.
                        switch ( hData.m_eGameType )
                        {
                            case TIGER_GAME_TYPE.Tiger_WordGrid:                     s_hCurrentGame = new Tiger_Game_Wordsearch() ;      break ;
                            case TIGER_GAME_TYPE.Tiger_MemoryCards:                  s_hCurrentGame = new Tiger_Game_Memory_Cards() ;    break ;
                            case TIGER_GAME_TYPE.TGT_NPUZZLE:                     s_hCurrentGame = new Tiger_Game_NPuzzle() ;         break ;
                            case TIGER_GAME_TYPE.TGT_JIGSAW:                       s_hCurrentGame = new Tiger_Game_Jigsaw() ;          break ;
                            case TIGER_GAME_TYPE.TGT_BALLS:      s_hCurrentGame = new Tiger_Game_Balls() ;           break ;
                            case TIGER_GAME_TYPE.TGT_MEMORYWORDS:             s_hCurrentGame = new Tiger_Game_Memory_Words() ;    break ;
                            case TIGER_GAME_TYPE.TGT_NOMINOES:             s_hCurrentGame = new Tiger_Game_Nominoes() ;        break ;
                            case TIGER_GAME_TYPE.TGT_TILES:       s_hCurrentGame = new Tiger_Game_Tiles() ;           break ;
                            case TIGER_GAME_TYPE.TGT_ANAGRAMS:              s_hCurrentGame = new Tiger_Game_Anagrams() ;        break ;
                            case TIGER_GAME_TYPE.TGT_MAGIC:          s_hCurrentGame = new Tiger_Game_Magic() ;           break ;
                            case TIGER_GAME_TYPE.TGT_COWSANDBULLS:                     s_hCurrentGame = new Tiger_Game_Cows() ;            break ;
                            case TIGER_GAME_TYPE.TGT_TILTMAZE:   s_hCurrentGame = new Tiger_Game_Tilt_Maze() ;       break ;
                            case TIGER_GAME_TYPE.TGT_CALCULATION:   s_hCurrentGame = new Tiger_Game_Calculation() ;     break ;
                            case TIGER_GAME_TYPE.TGT_ANIMALS:    s_hCurrentGame = new Tiger_Game_Animals() ;         break ;
                            case TIGER_GAME_TYPE.TGT_CODEWORDS:          s_hCurrentGame = new Tiger_Game_Codewords() ;       break ;
                        }
                        if ( s_hCurrentGame != null )
                        {
                            if ( !s_hCurrentGame.LoadFromStream(hStream, hReader, hFormatter) )
                                bResult = false ;
                        }
                        else {
                                bResult = false ;
                        }
                    }

                    if ( hData.m_bCurrentInterfaceExists )
                    {
                        s_hCurrentInterface = null ;
                        // The interface class is chosen from the saved game type, so a flagged
                        // interface saved with game type NONE yields no interface and a false
                        // result.
                        switch ( hData.m_eGameType )
                        {
                            case TIGER_GAME_TYPE.Tiger_WordGrid:                     s_hCurrentInterface = new WordGridInterface() ;      break ;
                            case TIGER_GAME_TYPE.Tiger_MemoryCards:                  s_hCurrentInterface = new Tiger_Memory_Card_Interface() ;    break ;
                            case TIGER_GAME_TYPE.TGT_NPUZZLE:                     s_hCurrentInterface = new Tiger_NPuzzle_Interface() ;         break ;
                            case TIGER_GAME_TYPE.TGT_JIGSAW:                       s_hCurrentInterface = new Tiger_Jigsaw_Interface() ;          break ;
                            case TIGER_GAME_TYPE.TGT_BALLS:      s_hCurrentInterface = new Tiger_Balls_Interface() ;           break ;
                            case TIGER_GAME_TYPE.TGT_MEMORYWORDS:             s_hCurrentInterface = new Tiger_Memory_Words_Interface() ;    break ;
                            case TIGER_GAME_TYPE.TGT_NOMINOES:             s_hCurrentInterface = new Tiger_Nominoes_Interface() ;        break ;
                            case TIGER_GAME_TYPE.TGT_TILES:       s_hCurrentInterface = new Tiger_Tiles_Interface() ;           break ;
                            case TIGER_GAME_TYPE.TGT_ANAGRAMS:              s_hCurrentInterface = new Tiger_Anagrams_Interface() ;        break ;
                            case TIGER_GAME_TYPE.TGT_MAGIC:          s_hCurrentInterface = new Tiger_Magic_Interface() ;           break ;
                            case TIGER_GAME_TYPE.TGT_COWSANDBULLS:                     s_hCurrentInterface = new Tiger_Cows_Interface() ;            break ;
                            case TIGER_GAME_TYPE.TGT_TILTMAZE:   s_hCurrentInterface = new Tiger_Tilt_Maze_Interface() ;       break ;
                            case TIGER_GAME_TYPE.TGT_CALCULATION:   s_hCurrentInterface = new Tiger_Calculation_Interface() ;     break ;
                            case TIGER_GAME_TYPE.TGT_ANIMALS:  s_hCurrentInterface = new Tiger_Animals_Interface() ;         break ;
                            case TIGER_GAME_TYPE.TGT_CODEWORDS:          s_hCurrentInterface = new Tiger_Codewords_Interface() ;       break ;
                        }
                        if ( s_hCurrentInterface != null )
                        {
                            // Interfaces load after the game and receive it; it is null when no
                            // game was saved.
                            if ( !s_hCurrentInterface.LoadFromStream(s_hCurrentGame, hForm, hStream, hReader, hFormatter) )
                                bResult = false ;
                        }
                        else {
                                bResult = false ;
                        }
                    }

                    if ( hData.m_bCurrentWorkoutExists )
                    {
                        s_hCurrentWorkout = new Tiger_Workout() ;
                        if ( !s_hCurrentWorkout.LoadFromStream(hStream, hReader, hFormatter) )
                            bResult = false ;
                    }

                    if ( hData.m_bIntroInterfaceExists )
                    {
                        s_hIntroInterface = new Tiger_Intro_Interface() ;
                        if ( !s_hIntroInterface.LoadFromStream(s_hCurrentGame, hForm, hStream, hReader, hFormatter) )
                            bResult = false ;
                    }

                    if ( hData.m_bLaunchInterfaceExists )
                    {
                        s_hLaunchInterface = new Tiger_Launch_Interface() ;
                        if ( !s_hLaunchInterface.LoadFromStream(s_hCurrentGame, hForm, hStream, hReader, hFormatter) )
                            bResult = false ;
                    }

                    if ( hData.m_bScoreInterfaceExists )
                    {
                        s_hScoreInterface = new Tiger_Score_Interface() ;
                        if ( !s_hScoreInterface.LoadFromStream(s_hCurrentGame, hForm, hStream, hReader, hFormatter) )
                            bResult = false ;
                    }

                    if ( hData.m_bWorkoutEndInterfaceExists )
                    {
                        // Built with the parameterless constructor, unlike EndWorkout, which
                        // passes the current profile.
                        s_hWorkoutEndInterface = new Tiger_Workout_Summary_Interface() ;
                        if ( !s_hWorkoutEndInterface.LoadFromStream(s_hCurrentGame, hForm, hStream, hReader, hFormatter) )
                            bResult = false ;
                    }

                    if ( hData.m_bWorkoutInterfaceExists )
                    {
                        s_hWorkoutInterface = new Tiger_Workout_Interface() ;
                        if ( !s_hWorkoutInterface.LoadFromStream(s_hCurrentGame, hForm, hStream, hReader, hFormatter) )
                            bResult = false ;
                    }
                }

                // To be sure
                s_hForm = hForm ;

                // Check marker
                int iMagic = hReader.ReadInt32() ;
                // Read even when the zero-int check failed, and the result is already false in
                // that case.
                if ( iMagic != 0x50352444 )
                    bResult = false ;

                // Release handles
                Tiger_Handle_Saver.Destroy() ;
            }
            catch (Exception)
            {
                bResult = false ;
            }
            Monitor.Exit(s_hMonitor) ;
            return bResult ;
        }
        #endregion

        #region global_util_fns
        /// <summary>
        /// Looks up the category by the enum's integer value; for example, a value of 2 reads the
        /// third entry, Co_ordination. The table exists only after Initialise, and a value outside
        /// 0 to 14 throws IndexOutOfRangeException.
        /// </summary>
        public static TIGER_GAME_CATEGORY GetCatForType (TIGER_GAME_TYPE eType)
        {
            return s_haxGameTypeCats[(int)eType] ;
        }
        #endregion

        /// <summary>
        /// Counts menu, intro, stage change, transition, play and workout states as running. SCORE
        /// counts only inside a workout. NONE, workout summary, score menu, launch and any unlisted
        /// value do not count.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsGameRunning ()
        {
            Monitor.Enter(s_hMonitor) ;
            bool bResult = false ;
            switch ( s_eState )
            {
                case TIGER_GAME_STATE.Tiger_Game_NONE:      bResult = false ;   break ;
                case TIGER_GAME_STATE.Tiger_Game_MENU:      bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND:    bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_TRANSITION:    bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO:   bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game:               bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_SCORE:
                    // Return true if game is running within a workout
                    bResult = ( CurrentWorkout != null ) ? true : false ;
                    break ;
                case TIGER_GAME_STATE.Tiger_Game_WORKOUT:       bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_WORKOUT_END:   bResult = false ;   break ;
                case TIGER_GAME_STATE.Tiger_Game_SCORE_MENU:    bResult = false ;   break ;
                case TIGER_GAME_STATE.Tiger_Game_LAUNCH:        bResult = false ;   break ;
                default:                                        bResult = false ;   break ;
            }
            Monitor.Exit(s_hMonitor) ;

            return bResult ;
        }

        /// <summary>
        /// False only in NONE or in a state value with no case; every listed screen state counts as
        /// active.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsInterfaceActive ()
        {
            Monitor.Enter(s_hMonitor) ;
            bool bResult = false ;
            switch ( s_eState )
            {
                case TIGER_GAME_STATE.Tiger_Game_NONE:              bResult = false ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_MENU:              bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_NEXT_ROUND:        bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_TRANSITION:        bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_STAGE_INTRO:       bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game:                   bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_SCORE:             bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_WORKOUT:           bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_WORKOUT_END:       bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_SCORE_MENU:        bResult = true ;    break ;
                case TIGER_GAME_STATE.Tiger_Game_LAUNCH:            bResult = true ;    break ;
            }
            Monitor.Exit(s_hMonitor) ;
            return bResult ;
        }
    }
}
