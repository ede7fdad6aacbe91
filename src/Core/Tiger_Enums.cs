// The shared enums. The files spell one value several ways; every spelling is kept here as an alias.
// (TIGER_TEXT_TYPE, TIGER_SOUND_TYPE and Tiger_Interface.TEXT_ALIGN live with their owners.)
namespace BrainTrainer
{
    // Game types: 0..14 in the order of Tiger_Game_System.CreateGame, Tiger_Game_Data.Create and Tiger_Game_Options.
    public enum TIGER_GAME_TYPE
    {
        /// <summary>
        /// Being -1, the three "none" spellings sit outside the 0..14 range of real games, so a
        /// loop from 0 up to TGT_MAX never meets them.
        /// </summary>
        TGT_NONE = -1,
        Tiger_Game_NONE = TGT_NONE,
        TYPE_NONE = TGT_NONE,

        /// <summary>
        /// Every spelling of one game is the same value, so a switch may name only one of them; two
        /// case labels that are aliases of each other are a duplicate-label compile error.
        /// </summary>
        TGT_WORDSEARCH = 0,
        TIGER_GAME_WORDSEARCH = TGT_WORDSEARCH,
        Tiger_WordGrid = TGT_WORDSEARCH,
        WORDGRID = TGT_WORDSEARCH,

        TGT_MEMORYCARDS = 1,
        TIGER_GAME_MEMORY_CARDS = TGT_MEMORYCARDS,
        MEMORY = TGT_MEMORYCARDS,
        Tiger_MemoryCards = TGT_MEMORYCARDS,

        TGT_NPUZZLE = 2,
        TIGER_GAME_NPUZZLE = TGT_NPUZZLE,
        TIGER_GAME_TYPE__NPUZZLE = TGT_NPUZZLE,

        TGT_JIGSAW = 3,
        TIGER_GAME_JIGSAW = TGT_JIGSAW,
        TIGER_GAME_TYPE__JIGSAW = TGT_JIGSAW,

        TGT_BALLS = 4,
        TIGER_GAME_BALLS = TGT_BALLS,
        TIGER_GAME_TYPE__BALLS = TGT_BALLS,

        TGT_MEMORYWORDS = 5,
        TIGER_GAME_MEMORY_WORDS = TGT_MEMORYWORDS,
        TIGER_GAME_TYPE__MEMORY_WORDS = TGT_MEMORYWORDS,

        TGT_NOMINOES = 6,
        TIGER_GAME_NOMINOES = TGT_NOMINOES,
        NOMINOES = TGT_NOMINOES,

        TGT_TILES = 7,
        TIGER_GAME_TILES = TGT_TILES,
        GAME_TILES = TGT_TILES,

        TGT_ANAGRAMS = 8,
        TIGER_GAME_ANAGRAMS = TGT_ANAGRAMS,
        GAME_ANAGRAMS = TGT_ANAGRAMS,

        TGT_MAGIC = 9,
        TIGER_GAME_MAGIC = TGT_MAGIC,
        Magic = TGT_MAGIC,

        TGT_COWSANDBULLS = 10,
        TIGER_GAME_COWS = TGT_COWSANDBULLS,

        TGT_TILTMAZE = 11,
        TIGER_GAME_TILT = TGT_TILTMAZE,
        TG_TILT_MAZE = TGT_TILTMAZE,

        TGT_CALCULATION = 12,
        TIGER_GAME_CALCULATION = TGT_CALCULATION,
        CALCULATION = TGT_CALCULATION,

        TGT_ANIMALS = 13,
        TIGER_GAME_ANIMALS = TGT_ANIMALS,
        TIGER_GAME_TYPE__ANIMALS = TGT_ANIMALS,

        TGT_CODEWORDS = 14,
        TIGER_GAME_CODEWORDS = TGT_CODEWORDS,
        GAME_CODEWORDS = TGT_CODEWORDS,

        /// <summary>
        /// TGT_MAX is the number of real games, one past TGT_CODEWORDS (14); the text blocks of
        /// fifteen slots each (from TIGER_TEXT_GAME_NAME_0 on) use the same count written as a
        /// literal, so a sixteenth game means moving TGT_MAX and its aliases to 16 and widening
        /// those blocks too.
        /// </summary>
        TGT_MAX = 15,
        NUM_TYPES = TGT_MAX,
        COUNT = TGT_MAX,
    }

    // Categories 0..3 (Tiger_Workout shuffles 0..3); texts for them are consecutive in TIGER_TEXT_TYPE.
    public enum TIGER_GAME_CATEGORY
    {
        /// <summary>
        /// CAT_NONE is -1, outside the four categories 0..3; a field left at its default 0 reads as
        /// Tiger_Category_Memory, not as none.
        /// </summary>
        CAT_NONE = -1,
        Tiger_Category_Memory = 0,
        Tiger_Category_Memory_Maths = 1,
        Tiger_Category_Co_ordination = 2,
        Tiger_Category_Wordsearch = 3,
    }

    // Easy/medium/hard are list-box indices 0..2; "none" is what non-workout play passes.
    public enum TIGER_WORKOUT_LEVEL
    {
        /// <summary>
        /// As with the categories, an unset field defaults to 0, which here is EASY, not INVALID.
        /// </summary>
        INVALID = -1,
        TWLV_NONE = INVALID,
        Tiger_Workout_NONE = INVALID,

        EASY = 0,
        TWLV_BEGINNER = EASY,
        TIGER_WORKOUT_EASY = EASY,
        WORKOUT_EASY = EASY,

        MEDIUM = 1,
        TWLV_MEDIUM = MEDIUM,
        TIGER_WORKOUT_MEDIUM = MEDIUM,

        HARD = 2,
        TWLV_EXPERT = HARD,
    }

    /// <summary>
    /// Its only member is -1, so the default 0 of a TIGER_GAME_MODE field has no name and prints as
    /// "0".
    /// </summary>
    public enum TIGER_GAME_MODE
    {
        Tiger_Mode_NONE = -1,
    }

    /// <summary>
    /// Tiger_Game_NONE is 0, the default; the rest are numbered 1..10 in the order written, so
    /// inserting a state renumbers every state after it.
    /// </summary>
    public enum TIGER_GAME_STATE
    {
        Tiger_Game_NONE = 0,
        Tiger_Game_MENU,
        Tiger_Game_NEXT_ROUND,
        Tiger_Game_TRANSITION,
        Tiger_Game_STAGE_INTRO,
        Tiger_Game,
        Tiger_Game_SCORE,
        Tiger_Game_WORKOUT,
        Tiger_Game_WORKOUT_END,
        Tiger_Game_SCORE_MENU,
        Tiger_Game_LAUNCH,
    }

    // The launch screen's requests pass through Tiger_Game_System unchanged, so "none" is one value.
    public enum TIGER_INTERFACE_REQUEST
    {
        TIR_UNKNOWN = 0,
        Tiger_NONE = TIR_UNKNOWN,
        TIR_PLAY = 1,
        TIR_TIME = 2,
        TIR_STATS = 3,
        TIR_OPTIONS_TOP = 4,
        Tiger_PLAY_NEXT_ROUND = 5,
        Tiger_QUIT_WORKOUT = 6,
    }

    public enum TIGER_SCORE_GAME_STATUS
    {
        Tiger_Score_COMPLETE = 0,
        Tiger_Score_GAVE_UP = 1,
    }

    public enum TIGER_SCORE_HISTORY_STYLE
    {
        ALL = 0,
        LAST_N_GAMES = 1,
        LAST_N_DAYS = 2,
    }

    // Every "button down" spelling is one value, every "button up" spelling another.
    public enum MOUSE_EVENT_TYPE
    {
        /// <summary>
        /// Any down spelling compares equal to every other, MOUSE_EVENT_TYPE_CLICK and PRESS
        /// included; there is no separate click value.
        /// </summary>
        MET_DOWN = 0,
        MOUSE_DOWN = MET_DOWN,
        EVENT_DOWN = MET_DOWN,
        MOUSE_CLICK_DOWN = MET_DOWN,
        MOUSE_EVENT_DOWN = MET_DOWN,
        MOUSE_EVENT_TYPE_BUTTON_DOWN = MET_DOWN,
        MOUSE_DOWN_SINGLE = MET_DOWN,
        MET_MOUSE_DOWN = MET_DOWN,
        TIGER_MOUSE_DOWN = MET_DOWN,
        PRESS = MET_DOWN,
        MOUSE_EVENT_TYPE_CLICK = MET_DOWN,

        MET_UP = 1,
        TIGER_MOUSE_BUTTON_UP = MET_UP,
        BUTTON_UP = MET_UP,

        EVENT_MOVE = 2,
        EVENT_RIGHTDOWN = 3,
    }

    public enum KEY_EVENT_TYPE
    {
        KEY_EVENT_DOWN = 0,
    }

    // Result of a choice: the game's name, the interface's name and the element's name for one result are one value.
    public enum TIGER_CHOICE_FEEDBACK
    {
        /// <summary>
        /// An unassigned result is 0 and so equals both FEEDBACK_NULL and
        /// TIGER_CHOICE_FEEDBACK_NORMAL.
        /// </summary>
        FEEDBACK_NULL = 0,
        TIGER_CHOICE_FEEDBACK_NORMAL = FEEDBACK_NULL,

        TIGER_CHOICE_CORRECT = 1,
        NEW = TIGER_CHOICE_CORRECT,
        FEEDBACK_RIGHT = TIGER_CHOICE_CORRECT,
        MADE_PAIR = TIGER_CHOICE_CORRECT,
        TIGER_CHOICE_FEEDBACK_GOOD = TIGER_CHOICE_CORRECT,
        TIGER_CHOICE_FEEDBACK_CORRECT = TIGER_CHOICE_CORRECT,

        /// <summary>
        /// TIGER_CHOICE_FEEDBACK_WAIT shares 2 with the incorrect spellings, so code cannot tell a
        /// wait result from a wrong one by value.
        /// </summary>
        TIGER_CHOICE_INCORRECT = 2,
        FEEDBACK_WRONG = TIGER_CHOICE_INCORRECT,
        TIGER_CHOICE_FEEDBACK_WAIT = TIGER_CHOICE_INCORRECT,
        TIGER_CHOICE_FEEDBACK_BAD = TIGER_CHOICE_INCORRECT,

        /// <summary>
        /// TCF_GOOD is 3, a finished value, whereas TIGER_CHOICE_FEEDBACK_GOOD is 1, a correct
        /// value.
        /// </summary>
        TIGER_CHOICE_GAME_FINISHED = 3,
        SUCCESS = TIGER_CHOICE_GAME_FINISHED,
        FEEDBACK_COMPLETE = TIGER_CHOICE_GAME_FINISHED,
        TIGER_CHOICE_FEEDBACK_COMPLETE = TIGER_CHOICE_GAME_FINISHED,
        TIGER_CHOICE_FEEDBACK_GAME_OVER = TIGER_CHOICE_GAME_FINISHED,
        TCF_GOOD = TIGER_CHOICE_GAME_FINISHED,

        TIGER_CHOICE_DUPLICATE = 4,
        TIGER_CHOICE_INVALID_DIR = 5,
        TIGER_CHOICE_FEEDBACK_INVALID = 6,
    }

    // Several independent direction schemes share this enum; values overlap only between schemes.
    public enum TIGER_GRID_DIRECTION
    {
        // Tiger_Word_Net: exactly 0..7 (loops over (TIGER_GRID_DIRECTION)d), clockwise from up.
        TIGER_UP = 0,
        TIGER_UP_RIGHT = 1,
        TIGER_RIGHT = 2,
        TIGER_DOWN_RIGHT = 3,
        TIGER_DOWN = 4,
        TIGER_DOWN_LEFT = 5,
        TIGER_LEFT = 6,
        /// <summary>
        /// The eight values run clockwise in 45-degree steps, so (d + 1) % 8 turns one step right
        /// and (d + 4) % 8 is the opposite: TIGER_RIGHT 2 + 4 = 6, TIGER_LEFT.
        /// </summary>
        TIGER_UP_LEFT = 7,

        // Tiger_Game.GetDiffX/YForDirection, and the crossword's east/south.
        TIGER_GRID_DIRECTION_UP = TIGER_UP,
        TIGER_GRID_DIRECTION_UPRIGHT = TIGER_UP_RIGHT,
        TIGER_GRID_DIRECTION_RIGHT = TIGER_RIGHT,
        TIGER_GRID_DIRECTION_DOWNRIGHT = TIGER_DOWN_RIGHT,
        TIGER_GRID_DIRECTION_DOWN = TIGER_DOWN,
        TIGER_GRID_DIRECTION_DOWNLEFT = TIGER_DOWN_LEFT,
        TIGER_GRID_DIRECTION_LEFT = TIGER_LEFT,
        TIGER_GRID_DIRECTION_UPLEFT = TIGER_UP_LEFT,
        TIGER_DIR_EAST = TIGER_GRID_DIRECTION_RIGHT,
        TIGER_DIR_SOUTH = TIGER_GRID_DIRECTION_DOWN,

        // Tiger_Tilt_Maze: bool[4] indexed by direction, loops 0..3; INVALID outside.
        ETGD_INVALID = -1,
        /// <summary>
        /// Values from different schemes coincide (TIGER_UP, ETGD_LEFT, LEFT and GRID_NORTH are all
        /// 0), so the compiler cannot catch a value of one scheme passed to code of another, and
        /// ToString on such a value may return any of the equal names.
        /// </summary>
        ETGD_LEFT = 0,
        /// <summary>
        /// Opposites differ only in the lowest bit, LEFT 0 and RIGHT 1, UP 2 and DOWN 3, so d ^ 1
        /// is the reverse direction.
        /// </summary>
        ETGD_RIGHT = 1,
        ETGD_UP = 2,
        ETGD_DOWN = 3,
        TGD_LEFT = ETGD_LEFT,
        TGD_RIGHT = ETGD_RIGHT,
        TGD_UP = ETGD_UP,
        TGD_DOWN = ETGD_DOWN,

        // Tiger_Game_Nominoes: index into a four-entry array.
        LEFT = 0,
        /// <summary>
        /// Here the order is left, up, right, down, clockwise, so (d + 2) % 4 is the opposite: LEFT
        /// 0 + 2 = RIGHT 2.
        /// </summary>
        UP = 1,
        RIGHT = 2,
        DOWN = 3,

        // Tiger_Game_Tiles: edges at (dir + rotation) % 4, so N, E, S, W in cyclic order; north is +y (screen down).
        GRID_NORTH = 0,
        /// <summary>
        /// With edges at (dir + rotation) % 4, GRID_EAST 1 under rotation 3 lands at 0, the north
        /// slot; each rotation step moves an edge one place through N, E, S, W.
        /// </summary>
        GRID_EAST = 1,
        GRID_SOUTH = 2,
        GRID_WEST = 3,
        EDGE_RIGHT = GRID_EAST,
        EDGE_DOWN = GRID_NORTH,
    }

    // Surround only knows 2OUT_1IN and RECTANGLE; Box draws IN, OUT or IN_AND_OUT and nothing for the rest.
    public enum TIGER_SURROUND_STYLE
    {
        NONE = 0,
        TIGER_SURROUND_NONE = NONE,
        SURROUND_NONE = NONE,
        TIGER_SURROUND_STYLE_NONE = NONE,

        /// <summary>
        /// TIG_SURROUND_2OUT_1IN equals IN and TIG_SURROUND_RECTANGLE equals OUT, so the surround's
        /// two styles are the same numbers as Box's in and out.
        /// </summary>
        IN = 1,
        TIG_SURROUND_2OUT_1IN = IN,
        STYLE_SHADOW = IN,
        SURROUND_RAISED_SINGLE = IN,
        TSS_SPACED_OUT = IN,

        OUT = 2,
        TIG_SURROUND_RECTANGLE = OUT,
        STYLE_SQUARE_DASH = OUT,
        TIGER_SURROUND_RECTANGLE = OUT,
        SURROUND_SUNKEN_SINGLE = OUT,
        TIGER_SURROUND_STYLE_LOWERED = OUT,
        TIGER_SURROUND_CONCAVE = OUT,

        /// <summary>
        /// Sixteen further spellings are all 3; whichever is passed, the drawing code receives
        /// IN_AND_OUT.
        /// </summary>
        IN_AND_OUT = 3,
        BORDER = IN_AND_OUT,
        EDGE_BOX = IN_AND_OUT,
        SURROUND_STYLE_RECESSED = IN_AND_OUT,
        TSTYLE_RAISED_2 = IN_AND_OUT,
        TSS_RECESSED = IN_AND_OUT,
        TIGER_SURROUND_RAISED = IN_AND_OUT,
        BOARD = IN_AND_OUT,
        FULL = IN_AND_OUT,
        CONSTANT = IN_AND_OUT,
        SURROUND_BOXED = IN_AND_OUT,
        TIGER_SURROUND_3D = IN_AND_OUT,
        TIGER_SURROUND_LIGHTBOX = IN_AND_OUT,
        TIGER_SURROUND_ROUNDED = IN_AND_OUT,
        TIGER_SURROUND_STYLE_RAISED = IN_AND_OUT,
        TIGER_SURROUND_STYLE_BEVEL_HIGH = IN_AND_OUT,
        TIGER_SURROUND_STYLE_INNERBEVEL = IN_AND_OUT,
    }

    // Interface_Element_Button renders only the six TBS_ styles; every other spelling is one of them.
    public enum TIGER_BUTTON_STYLE
    {
        TBS_NONE = 0,
        NONE = TBS_NONE,

        TBS_BLACKLINE = 1,
        BUTTON_STYLE_FLAT = TBS_BLACKLINE,
        NORMAL = TBS_BLACKLINE,

        /// <summary>
        /// Eight further spellings are 2, so each reaches the renderer as TBS_3DBUTTON.
        /// </summary>
        TBS_3DBUTTON = 2,
        P_RAISED = TBS_3DBUTTON,
        BUTTON_STYLE_THREE_DEE = TBS_3DBUTTON,
        OUTSET = TBS_3DBUTTON,
        TIGER_BS_BLUR_TOP = TBS_3DBUTTON,
        TIGER_BUTTON_STYLE_PUSH_SQUARE = TBS_3DBUTTON,
        TIGER_BUTTON_STYLE_POPUP = TBS_3DBUTTON,
        TIGER_BUTTON_STYLE_OUTERBEVEL = TBS_3DBUTTON,
        BUTTON_FROM_COLOUR = TBS_3DBUTTON,

        TBS_3DINVERT = 3,
        P_LOWERED = TBS_3DINVERT,
        BUTTON_STYLE_RECESSED = TBS_3DINVERT,
        TIGER_BS_SQUARE_BLUR_BOTTOM = TBS_3DINVERT,

        TBS_HIGHLIGHTBUTTON = 4,
        TBUTTON_SECOND_HIGHLIGHT = TBS_HIGHLIGHTBUTTON,
        TBS_SPACED = TBS_HIGHLIGHTBUTTON,

        TBS_HIGHLIGHTINVERT = 5,
        TBS_3DBUTTONDISABLED = 6,
    }

    // Alignment bits (Interface_Element_Text / Interface_Element_Tool_Tip):
    // 1 top, 2 vertical centre, 4 bottom, 8 left, 16 horizontal centre, 32 right.
    public enum TIGER_TEXT_ALIGN : uint
    {
        /// <summary>
        /// The values are single bits, so alignments combine with |: LEFT | TTA_CENTRE_VERTICAL is
        /// 8 | 2 = 10; without [Flags] such a combination prints as its number.
        /// </summary>
        TTA_CENTRE_VERTICAL = 2,
        LEFT = 8,
        TTA_CENTRE = 16,
        CENTRE_H = TTA_CENTRE,
        RIGHT = 32,
    }

    /// <summary>
    /// Same bit layout as the text alignment: TBA_DOWN 4 is the bottom bit, TBA_RIGHT 32 the right
    /// bit.
    /// </summary>
    public enum TIGER_BUTTON_ALIGN : uint
    {
        TBA_CENTRE_VERTICAL = 2,
        TBA_DOWN = 4,
        TBA_CENTRE = 16,
        TBA_RIGHT = 32,
    }

    public enum TIGER_ALIGN : uint
    {
        /// <summary>
        /// Again the same bits: MIN_Y 1 is the top bit and MIN_X 8 the left bit, CENTER_Y 2 and
        /// CENTER_X 16 the centres.
        /// </summary>
        MIN_Y = 1,
        CENTER_Y = 2,
        MIN_X = 8,
        CENTER_X = 16,
    }

    // Index into Tiger_Graphics.s_haxImagePaths (0..19).
    public enum TIGER_IMAGE_TYPE
    {
        IMAGE_ANIMAL_CAT = 0,
        IMAGE_ANIMAL_COW = 1,
        IMAGE_ANIMAL_CROW = 2,
        IMAGE_ANIMAL_SHEEP = 3,
        /// <summary>
        /// Each outline is its animal plus 4: IMAGE_ANIMAL_COW 1 + 4 = IMAGE_ANIMAL_COW_OUTLINE 5.
        /// </summary>
        IMAGE_ANIMAL_CAT_OUTLINE = 4,
        IMAGE_ANIMAL_COW_OUTLINE = 5,
        IMAGE_ANIMAL_CROW_OUTLINE = 6,
        IMAGE_ANIMAL_SHEEP_OUTLINE = 7,
        TICK_IMAGE = 8,
        TICK = TICK_IMAGE,
        CROSS_IMAGE = 9,
        CROSS = CROSS_IMAGE,
        TIGER_IMAGE_GENERIC_BACKGROUND_01 = 10,
        TIGER_IMAGE_GENERIC_BACKGROUND_02 = 11,
        /// <summary>
        /// TIGER_IMAGE_COW is the animal cow, 1, not a new index; TIGER_IMAGE_COW_02 is a separate
        /// image at 12.
        /// </summary>
        TIGER_IMAGE_COW = IMAGE_ANIMAL_COW,
        TIGER_IMAGE_COW_02 = 12,
        TIGER_IMAGE_TARGET = 13,
        CARD_UNKNOWN_BACK = 14,
        CARD_PATTERN = 15,
        TIGER_IMAGE_TYPE_TILT_MAZE_BALL = 16,
        TIGER_IMAGE_ARROW_DOWN = 17,
        TIGER_IMAGE_ARROW_NONE = 18,
        /// <summary>
        /// ARROW_UP is the last index, 19; a new image takes 20 and needs a path at that index of
        /// the table.
        /// </summary>
        TIGER_IMAGE_ARROW_UP = 19,
    }

    // Random operators are drawn from 0..2; -1 is "no operator".
    public enum TIGER_CALCULATION_OP
    {
        /// <summary>
        /// A random draw of 0, 1 or 2 maps in this order: 0 adds, 1 subtracts, 2 multiplies.
        /// </summary>
        ADD = 0,
        TIGER_CALCULATION_OP__ADD = ADD,
        SUB = 1,
        TIGER_CALCULATION_OP__SUB = SUB,
        MULT = 2,
        TIGER_CALCULATION_OP__MUL = MULT,
    }

    // Index into Tiger_Data_File_Header's tag table (Class, SubClass1, SubClass2, Question, Answer, Difficulty, NumFields, StartList).
    public enum TIGER_FILE_TAG_TYPE
    {
        /// <summary>
        /// Indices 1..4 (SubClass1 to Answer) have no member and are reached by casting; TYPE_COUNT
        /// 8 is the number of tags.
        /// </summary>
        TIGER_FILETAG_HEADING = 0,
        TYPE_DIFFICULTY = 5,
        TYPE_NUMFIELDS = 6,
        TYPE_STARTLIST = 7,
        TYPE_COUNT = 8,
    }

    // Inner tile edges are 1..3 (0 is the border).
    public enum TIGER_EDGE_TYPES
    {
        /// <summary>
        /// No member is 0, so an edge field left at its default holds the border value, which has
        /// no name.
        /// </summary>
        RECTANGLE = 1,
        DIAMOND = 2,
        CROSS = 3,
    }

    public enum TIGER_BALL_MODE
    {
        TIGER_BALL_MODE__HORIZONTAL = 1,
        TIGER_BALL_MODE__LISSAJOUS = 2,
    }

    // Columns of the cows' position/size/direction table.
    public enum COWS_INDICES
    {
        COWS_INDEX_POS_Y = 0,
        COWS_INDEX_SIZE = 1,
        COWS_INDEX_DIR = 2,
    }

    public enum ANIMALS_STATE
    {
        ANIMALSSTATE_SHOW = 0,
        ANIMALSSTATE_PLAY,
        ANIMALSSTATE_ANSWER,
        ANIMALSSTATE_FAILED,
    }

    public enum ANAGRAM_STATE
    {
        ANAGRAM_STATE_TRANSITION = 0,
        ANAGRAM_STATE_REVEAL,
        ANAGRAM_STATE_SUCCESS,
        ANAGRAM_STATE_FAIL,
        ANAGRAM_STATE_WRONG_ANSWER,
        ANAGRAM_STATE_BONUS_TRANSITION,
        ANAGRAM_STATE_BONUS_REVEAL,
        ANAGRAM_STATE_BONUS_SUCCESS,
        ANAGRAM_STATE_WRONG_BONUS,
    }

    public enum COWS_STATE
    {
        /// <summary>
        /// NONE is -1, so the default 0 of an unset field is COWS_STATE_INSTRUCTIONS, not none; the
        /// rest follow at 1..5.
        /// </summary>
        COWS_STATE_NONE = -1,
        COWS_STATE_INSTRUCTIONS = 0,
        COWS_STATE_PULSING,
        COWS_STATE_BETWEEN,
        COWS_STATE_FINISH,
        COWS_STATE_FAIL,
        COWS_STATE_FAIL_FINISHED,
    }

    public enum MAGIC_STATE
    {
        STATE_Puzzle = 0,
        STATE_Translate,
        STATE_Success,
        STATE_Failure,
    }

    public enum TILT_MAZE_STATE
    {
        /// <summary>
        /// As with the cows, -1 is none and an unset field is TMS_WAITING (0); TMS_FAILED_SEMI (3)
        /// comes before TMS_FAILED (4).
        /// </summary>
        TMS_NONE = -1,
        TMS_WAITING = 0,
        TMS_ANIMATING,
        TMS_COMPLETE,
        TMS_FAILED_SEMI,
        TMS_FAILED,
    }

    public enum TIGER_MEMORY_WORDS_STATE
    {
        /// <summary>
        /// An unset field is INTRO (0), not NONE (-1); PLAY is 1.
        /// </summary>
        NONE = -1,
        INTRO = 0,
        PLAY,
    }
}
