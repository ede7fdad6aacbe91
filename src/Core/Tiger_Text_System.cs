// Tiger_Text_System: every user-visible text, read from Data_US/Tiger_Text.txt.
// The file is UTF-16LE, one "KEY<TAB>text" a line; KEY is a TIGER_TEXT_TYPE member, or MEMBER+N for the slots of a
// block that the callers reach by arithmetic. Empty lines and lines starting with "//" are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrainTrainer
{
    /// <summary>
    /// The file names each key by member, so renumbering inside the named groups does not break it;
    /// the explicit block starts below are what keep the arithmetic slots in place.
    /// </summary>
    public enum TIGER_TEXT_TYPE
    {
        // Exactly ten values before the category names: Tiger_Workout_Interface adds 10 to a category and 14 to a game type.
        OK = 0,
        /// <summary>
        /// These are ten separate keys, 0..9, not aliases, so each needs its own line in the file
        /// or GetText returns its placeholder, such as "&lt;CANCEL&gt;".
        /// </summary>
        CANCEL,
        TEXT_OK,
        TEXT_CANCEL,
        TTT_OK,
        TTT_CANCEL,
        TIGER_TEXT_OK,
        TEXT_TIME,
        WS_TIME,
        TIGER_TEXT_TIME,

        // Blocks read by arithmetic: category names in TIGER_GAME_CATEGORY order, game texts in TIGER_GAME_TYPE order.
        TIGER_TEXT_GAME_TYPE_0 = 10,                          // 4 category names
        /// <summary>
        /// 14 = 10 + 4, the end of the category block.
        /// </summary>
        TIGER_TEXT_GAME_NAME_0 = 14,                          // 15 game names
        /// <summary>
        /// Worked starts: descriptions 14 + 15 = 29, intro titles 44, instructions 59, headings 74,
        /// levels 78, so GEN_STARTGAME is 81; the instruction text of TGT_CALCULATION (12) is slot
        /// 59 + 12 = 71.
        /// </summary>
        TTT_WORDSEARCH_DESC = TIGER_TEXT_GAME_NAME_0 + 15,    // 15 game descriptions (DialogNewPuzzle)
        WS_INFO = TTT_WORDSEARCH_DESC + 15,                   // 15 intro titles
        WS_INST = WS_INFO + 15,                               // 15 intro instructions
        TTT_GTSPACER1 = WS_INST + 15,                         // 4 DialogNewPuzzle list headings
        TEXT_WORKOUT_LEVEL_EASY = TTT_GTSPACER1 + 4,          // easy, medium, hard

        // Intro and Wordsearch
        GEN_STARTGAME = TEXT_WORKOUT_LEVEL_EASY + 3,
        WS_STAGE,
        WS_SOLVE,
        GEN_EXIT,
        WS_COMPLETE,
        GEN_ASK_HELPER,
        WS_TIMEOUT,

        // Tiles
        TEXT_PLACED,
        TEXT_INSTRUCT25,
        TEXT_INSTRUCT26,
        TEXT_INSTRUCT27,
        TEXT_INSTRUCT28,
        TEXT_TITLE_FINISHED,
        TEXT_CLICKTO,
        TEXT_TITLE_FAILED,

        // Nominoes
        TEXT_GIVEUP,
        TEXT_PIECES,
        TEXT_TIP_NOMINOES,
        TEXT_CLICK_PIECE,
        TEXT_CLICK_NEW,
        TEXT_YOU_WIN,
        TEXT_CONGRATULATIONS,
        TEXT_LOSE_NOMINOS,

        // Anagrams
        TIGER_TEXT_TIME_TAKEN,
        TIGER_TEXT_PERCENT_COMPLETED,
        TIGER_TEXT_INSTRUCTIONS,
        TIGER_TEXT_ANAGRAMS_HELP_1,
        TIGER_TEXT_ANAGRAMS_HELP_2,
        TIGER_TEXT_ANAGRAMS_SOLVED,
        TIGER_TEXT_ANAGRAMS_SOLVE_INSTRUCTIONS,
        TIGER_TEXT_ANAGRAMS_BONUS_SOLVED,
        TIGER_TEXT_ANAGRAMS_BONUS_SOLVED_COMPLETED,
        TIGER_TEXT_ANAGRAMS_SOLVE_UNSUCCESSFUL,
        TIGER_TEXT_ANAGRAMS_SOLVE_UNSUCCESSFUL_COMPLETED,
        TIGER_TEXT_ANAGRAMS_BONUS_UNSOLVED,
        TIGER_TEXT_ANAGRAMS_BONUS_UNSOLVED_COMPLETED,
        TIGER_TEXT_GIVE_UP,

        // Calculation and Codewords
        TIGER_TEXT_INFO,
        TIGER_TEXT_MOVES,
        TIGER_TEXT_HELP,
        TIGER_TEXT_SMILEY,
        TIGER_TEXT_FINISHED,
        TIGER_TEXT_SUCCESS,
        TIGER_TEXT_CLICK_TO_CONTINUE,
        TIGER_TEXT_INCORRECT,
        TIGER_TEXT_ERRORS,
        TIGER_TEXT_HELP_LINE_I,
        TIGER_TEXT_HELP_LINE_II,
        TIGER_TEXT_SUCCESS_II,
        TIGER_TEXT_FAILURE,
        TIGER_TEXT_PENALTY,

        // Memory Words and Memory Cards
        STAGE,
        PERCENT_COMPLETE,
        HELP_MEMORY_WORDS,
        SOUND_ON,
        MUSIC_ON,
        GET_READY,
        SOLVE_PUZZLE,
        HELP_MEMORY_WORDS2,
        FINISHED,
        FAILED,
        TIME_UP,
        YOU_COMPLETED_MESSAGE,
        PERCENT,
        YOU_FAILED_MESSAGE,

        // DialogNewWorkout
        TEXT_TITLE_NEW_WORKOUT,
        TEXT_NEW_WORKOUT_LEVEL,
        TEXT_NEW_WORKOUT_INFO,

        // DialogNewPuzzle
        TTT_NEWDLGCHOOSETYPE,
        TTT_NEWDLGPREVIEW,
        TTT_NEWDLGCAPTION,
        TTT_RANDOMPUZZLE,

        // Launch screen
        TT_LAUNCH_1,
        TT_LAUNCH_2,
        TT_LAUNCH_3,
        TT_LAUNCH_4,
        TT_LAUNCH_1TTIP,
        TT_LAUNCH_2TTIP,
        TT_LAUNCH_3TTIP,
        TT_LAUNCH_4TTIP,

        // Animals
        TEXT_GREYSCALE_INSTRUCTIONS,
        TEXT_GREYSCALE_STATUS_NEW_STAGE,
        TEXT_SCREEN_RESIZE,
        TEXT_ANIMALS_LISTEN,
        TEXT_ANIMALS_INCORRECT_FIRST_LINE,
        TEXT_ANIMALS_INCORRECT_SECOND_LINE,
        TEXT_ANIMALS_WELL_DONE,
        TEXT_ANIMALS_WATCH,

        // Magic squares
        GTEXT_TIMER,
        GTEXT_TARGET,
        GTEXT_HELP1,
        GTEXT_HELP2,
        GTEXT_INCOMPLETE,
        GTEXT_PERCENT,
        GTEXT_FAILURE,

        // N-Puzzle
        TIGER_TEXT_BUTTON_WIN,
        TIGER_TEXT_JUST_AN_ERROR,
        TIGER_TEXT_BUTTON_RESTART,
        TIGER_TEXT_REVIEW_ORDER,
        TIGER_TEXT_WIP_TIME,
        TIGER_TEXT_NPUZZLE_SCORE,
        TIGER_TEXT_NPUZZLE_HELP1,
        TIGER_TEXT_NPUZZLE_HELP2,
        TIGER_TEXT_WIP_IT_SEEMS,
        TIGER_TEXT_JUST_TRY_AGAIN,

        // Cows
        COWS_INFO1,
        COWS_INFO2,
        TIGER_TEXT_GENERIC_HEADER_01,
        TIGER_TEXT_GENERIC_HEADER_02,
        TIGER_TEXT_GENERIC_HEADER_03b,
        TIGER_COWS_TEXT_0,
        TIGER_COWS_TEXT_1,
        TIGER_TEXT_GENERIC_SUCCESS,
        TIGER_TEXT_GENERIC_CLICK_MOUSE,
        TIGER_TEXT_GENERIC_HEADER_08,
        TIGER_COWS_INSTRUCTIONS,
        TIGER_COWS_TEXT_2,
        TIGER_COWS_TEXT_3,

        // Tilt maze
        TIGER_TEXT_TYPE_TIME,
        TIGER_TEXT_TYPE_RESTARTS,
        TIGER_TEXT_TYPE_USE_ARROW_KEYS_TO_TILT_THE_MAZE_TROUGH,
        TIGER_TEXT_TYPE_BETWEEN_SAME_COLOURED_NODES_TO_COMPLETE_THE_PUZZLE,
        TIGER_TEXT_TYPE_TIME_TAKEN,
        TIGER_TEXT_TYPE_SECONDS,
        TIGER_TEXT_TYPE_TIME_RAN_OUT,
        TIGER_TEXT_TYPE_30_SECONDS_HAVE_BEEN_ADDED_TO_THE_TIMER,
        TIGER_TEXT_TYPE_RESTART,
        TIGER_TEXT_TYPE_GIVE_UP,

        // Workout and workout summary
        WORKOUT_INTERFACE,
        WORKOUT_SUMMARY,
        TIGER_TEXT_WORKOUT_AVERAGE,
        TIGER_TEXT_WORKOUT_BAD,
        TIGER_TEXT_WORKOUT_GOOD,
        TIGER_TEXT_WORKOUT_TOTAL,
        TIGER_TEXT_WORKOUT_NAME,
        TIGER_TEXT_WORKOUT_SUMMARY_HEADING,
        TIGER_TEXT_WORKOUT_SUMMARY_BAD,
        TIGER_TEXT_WORKOUT_SUMMARY_AVERAGE,
        TIGER_TEXT_WORKOUT_SUMMARY_GOOD,
        TIGER_TEXT_WORKOUT_SUMMARY,

        // Main window and options dialog
        TEXT_TITLE_MAIN,
        TEXT_TITLE_OPTIONS,
        TEXT_OPTIONS_GAME,
        TEXT_OPTIONS_SIZE,
        TEXT_OPTIONS_DEFAULT,
        TEXT_OPTIONS_SIZE_FORMAT,

        // Score screen
        TIGER_TEXT_SCORE_HISTORY,
        TIGER_TEXT_SCORE_PLAY_AGAIN,
        TIGER_TEXT_SCORE_TOTAL,
        TIGER_TEXT_SCORE_GAVE_UP,
        TIGER_TEXT_SCORE_STAGES,
        TIGER_TEXT_SCORE_MOVES,
        TIGER_TEXT_SCORE_HISTORY_SUMMARY,
        TIGER_TEXT_SCORE_GRAPH_Y,
        TIGER_TEXT_SCORE_GRAPH_X,
        TIGER_TEXT_SCORE_ALL_GAMES,

        // New members go here, at the end.
    }

    public static class Tiger_Text_System
    {
        /// <summary>
        /// Empty until Initialise succeeds, so GetText before that returns the placeholder for
        /// every key.
        /// </summary>
        private static Dictionary<TIGER_TEXT_TYPE, string> s_hxTexts = new Dictionary<TIGER_TEXT_TYPE, string>();

        /// <summary>
        /// hPath is the full path of the text file; no default location is applied here.
        /// </summary>
        public static void Initialise(string hPath)
        {
            // Lines go into a fresh dictionary that replaces the live one only after the whole
            // file is read, so a line that throws leaves the earlier texts in use.
            Dictionary<TIGER_TEXT_TYPE, string> hxTexts = new Dictionary<TIGER_TEXT_TYPE, string>();

            // Encoding.Unicode is UTF-16LE; this StreamReader constructor also recognises a byte
            // order mark, so it does not end up in the first key.
            using (StreamReader hReader = new StreamReader(hPath, Encoding.Unicode))
            {
                string szLine;
                while ((szLine = hReader.ReadLine()) != null)
                {
                    // A line of only spaces is neither empty nor a comment and, having no tab,
                    // throws.
                    if (szLine.Length == 0 || szLine.StartsWith("//"))
                        continue;

                    // Only the first tab splits; any further tabs stay in the text.
                    int iTab = szLine.IndexOf('\t');
                    if (iTab < 0)
                        throw new Tiger_Generic_Exception("Tiger_Text.txt: no tab in line \"" + szLine + "\"");

                    string szKey = szLine.Substring(0, iTab);
                    int iOffset = 0;
                    // For "WS_INST+12" the key becomes WS_INST (59) and the offset 12, giving slot
                    // 71; a malformed offset makes int.Parse throw a FormatException rather than
                    // the program's own exception.
                    int iPlus = szKey.IndexOf('+');
                    if (iPlus >= 0)
                    {
                        iOffset = int.Parse(szKey.Substring(iPlus + 1));
                        szKey = szKey.Substring(0, iPlus);
                    }

                    // Enum.Parse is case-sensitive and throws for an unknown name; it also accepts
                    // a plain number as the key.
                    TIGER_TEXT_TYPE eText = (TIGER_TEXT_TYPE)((int)Enum.Parse(typeof(TIGER_TEXT_TYPE), szKey) + iOffset);
                    // A key that appears twice keeps the text of its last line.
                    hxTexts[eText] = szLine.Substring(iTab + 1);
                }
            }

            // The swap is a single reference assignment; GetText reads whichever dictionary is
            // current.
            s_hxTexts = hxTexts;
        }

        // Never null: a text missing from the file comes back as "<member name or number>".
        public static string GetText(TIGER_TEXT_TYPE eText)
        {
            string szText;
            if (s_hxTexts.TryGetValue(eText, out szText))
                return szText;

            // TIGER_TEXT_GAME_NAME_0 + 3 is 17, which has no member, so a missing entry for it
            // shows as "<17>".
            return "<" + eText.ToString() + ">";
        }
    }
}
