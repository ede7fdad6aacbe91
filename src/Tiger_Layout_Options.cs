/*
 * Holds one fixed set of drawing settings: integer thicknesses, margins and sizes, packed ARGB
 * colours, colour arrays and font family names. The constructor calls SetDefaults, which writes
 * every protected field, and each public property returns one of those fields unchanged. Nothing
 * outside SetDefaults writes the fields, so each instance holds exactly the values set there.
 * Readers get plain values, except for the colour arrays, which are shared mutable references. A
 * later SetDefaults call puts every value back and replaces each array with a new one.
 */
using System.Drawing;

namespace BrainTrainer
{
    /// <summary>
    /// A simple class that stores interface options
    /// </summary>
    class Tiger_Layout_Options
    {
        /// <summary>
        /// Calls SetDefaults so every field is set before any getter can run. Without this call the
        /// Color fields would stay default(Color), which is Color.Empty, and the arrays and font
        /// names would be null, so any caller indexing BallColours or building a font from
        /// BoardFontName would fail.
        /// </summary>
        public Tiger_Layout_Options()
        {
            SetDefaults();
        }

        /// <summary>
        /// Public and repeatable: calling it again restores every value listed here. Each array is
        /// replaced by a newly allocated one, so any array reference a caller took earlier keeps
        /// pointing at the old, detached array. The method has no other state to reset, so the
        /// order of assignments does not matter.
        /// </summary>
        public void SetDefaults()
        {
            // The integer metrics are stored as given, with no scaling or unit conversion. Any
            // scaling to screen size happens where they are read.
            m_iLineThickness = 1;
            m_iBorderThickness = 2;  // less because small so needs to be higher for perceived effect
            m_iSurroundThickness = 9;
            m_iMinMargin = 10;
            m_iBoardWordThickness = 2;
            // BoardWordOutlineSizePc and FontSizePc share the value 80 but are separate fields, so
            // changing one leaves the other unchanged.
            m_iBoardWordOutlineSizePc = 80;
            m_iFontSizePc = 80;
            // MinFontSize is an absolute value, unlike the two Pc fields above it.
            m_iMinFontSize = 8;
            m_iColumnSeparation = 2;
            // Row separation is zero while column separation is 2, so by default the list rows sit
            // with no extra gap added between them.
            m_iRowSeparation = 0;
            m_iListHeaderSeparation = 4;
            // The card margins and the NPuzzle values below are independent fields. Editing one
            // changes only the property that returns it.
            m_iCardSpaceMargin = 11;
            m_iCardImageMargin = 5;
            m_iNPuzzleMargin = 10;
            m_iNPuzzleBorderThickness = 2;  // less because small so needs to be higher for perceived effect
            m_iNPuzzleNumberSize = 20;
            m_iNPuzzleNumberMargin = 5;
            // The three button line thicknesses start equal at 1, but each has its own field and
            // property.
            m_iButtonBlacklineThickness = 1;
            m_iButton3DThickness = 1;   // less because small so needs to be higher for perceived effect
            m_iButtonHighlightThickness = 1;
            m_iButtonMargin = 2;
            m_iTiltMazePaddleThickness = 2;
            m_iCodewordsGridThickness = 1;
            m_iGraphAxisThickness = 1;
            m_iGraphGridThickness = 1;
            m_iGraphLineThickness = 1;

            // now set colours
            m_xCardShadowColour = Color.FromArgb(-1879048192);
            // Color.FromArgb(int) reads one 32-bit value with alpha in the top byte, then red,
            // green and blue. Any value whose alpha byte is 128 or more is a negative int, which
            // is why most literals here are negative. To change a colour, repack all four bytes
            // into one int, or switch that line to the four-argument FromArgb overload.
            m_xTableColour = Color.FromArgb(-14647264);
            m_xBoardColour = Color.FromArgb(-1056964609);
            m_xLineColour = Color.FromArgb(-13684864);
            m_xBorderColour = Color.FromArgb(-13684864);
            m_xNPuzzleBorderColour = Color.FromArgb(-13684864);
            m_xNPuzzleBackgroundColour = Color.FromArgb(-16777216);
            m_xColour3DLight = Color.FromArgb(-4144960);
            m_xColour3DDark = Color.FromArgb(-16777216);
            m_xJigsawFadeColour = Color.FromArgb(-2136956768);
            m_xSurroundColour1 = Color.FromArgb(1073758368);
            m_xSurroundColour2 = Color.FromArgb(-16744256);
            m_xSurroundColour3 = Color.FromArgb(-2147458896);
            m_xBoardFontColour = Color.FromArgb(-16777216);
            m_xBoardSelColour1 = Color.FromArgb(-4210689);
            m_xBoardSelColour2 = Color.FromArgb(-1061158977);
            m_xBoardSelColour3 = Color.FromArgb(-1056981057);
            m_xBoardWordColour = Color.FromArgb(-2147463168);
            m_xListFontColour = Color.FromArgb(-16777216);
            // int.MinValue and int.MaxValue are just packed ARGB values given through the int
            // constants. The same value is used for ListCrossedOutColour and CalcDoneColour.
            m_xListCrossedOutColour = Color.FromArgb(int.MinValue);
            m_xButtonBlacklineColour = Color.FromArgb(-16777216);
            m_xButtonHighlightColourLight = Color.FromArgb(-1);
            m_xButtonHighlightColourDark = Color.FromArgb(-16760672);
            m_xNominoesLineCol1 = Color.FromArgb(-1);
            m_xNominoesLineCol2 = Color.FromArgb(-8355712);
            m_xNominoesBackCol = Color.FromArgb(1082163328);
            m_xNominoesEdgeCol = Color.FromArgb(-16777216);
            m_xMemoryWordsRaisedCol = Color.FromArgb(1078001568);
            m_xMemoryWordsLoweredCol = Color.FromArgb(-1);
            m_xMemoryWordsSlotCol = Color.FromArgb(-4140832);
            // Magic and Anagrams get identical fixed and moveable values, and TileFixedCol and
            // TiltMazeBackCol reuse the fixed value. Because each has its own field, recolouring
            // one of them leaves the others as they are.
            m_xMagicFixedCol = Color.FromArgb(-1602240352);
            m_xMagicMoveableCol = Color.FromArgb(1077977343);
            m_xAnagramsFixedCol = Color.FromArgb(-1602240352);
            m_xAnagramsMoveableCol = Color.FromArgb(1077977343);
            m_xTileBackCol = Color.FromArgb(-1600081737);
            m_xTileFixedCol = Color.FromArgb(-1602240352);
            m_xTileEdgeCol = Color.FromArgb(-16777216);
            m_xTiltMazeBackCol = Color.FromArgb(-1602240352);
            m_xTiltMazePaddleCol = Color.FromArgb(-16768928);
            m_xButtonDefaultColour = Color.FromArgb(-3158065);
            m_xButtonSelectedColour = Color.FromArgb(-5263441);
            m_xCalcBackColour = Color.FromArgb(-1);
            m_xCalcDoneColour = Color.FromArgb(int.MinValue);
            // GridSpaceCol below is set to the same packed value as this field but is a separate
            // field. The Transparent property returns only this one.
            m_xTransparent = Color.FromArgb(0);
            m_xGradientCol1 = Color.FromArgb(-2134851392);
            m_xGradientCol2 = Color.FromArgb(-2146418528);
            m_xGridBlockCol = Color.FromArgb(-16777216);
            m_xGridCodeCol = Color.FromArgb(-16777216);
            m_xGridSpaceCol = Color.FromArgb(0);
            // GridKeyCol reuses the packed value of the Magic and Anagrams moveable colours, and
            // GridShadeCol and GridIndexCol share one value. These are independent copies, not
            // links.
            m_xGridKeyCol = Color.FromArgb(1077977343);
            m_xGridShadeCol = Color.FromArgb(541106431);
            m_xGridIndexCol = Color.FromArgb(541106431);
            m_xGridFontCorrectCol = Color.FromArgb(-16748800);
            m_xGridFontIncorrectCol = Color.FromArgb(-7405568);
            m_xGridPenaltyCol = Color.FromArgb(-65536);
            m_xGraphAxisCol = Color.FromArgb(-16777216);
            m_xGraphGridCol = Color.FromArgb(2130706432);
            m_xDataTransCol = Color.FromArgb(-1073741825);
            m_xGraphTransCol = Color.FromArgb(int.MaxValue);
            m_xWorkoutGoodText = Color.FromArgb(-16756992);
            m_xWorkoutBadText = Color.FromArgb(-7405568);
            m_xWorkoutAverageText = Color.FromArgb(-16777216);
            m_xListSelectionCol = Color.FromArgb(-8355585);
            m_xLaunchBackCol = Color.FromArgb(-1346318112);
            m_xLaunchButtonCol = Color.FromArgb(-543117120);
            // SolidWhite, ButtonColourHighlight, ButtonHighlightColourLight, CalcBackColour,
            // NominoesLineCol1 and MemoryWordsLoweredCol all get the packed value -1 here, each in
            // its own field.
            m_xSolidWhite = Color.FromArgb(-1);
            m_xButtonColourHighlight = Color.FromArgb(-1);
            m_xButtonColourStandard = Color.FromArgb(-7297088);
            m_xButtonColourDark = Color.FromArgb(-12566464);
            m_xButtonBoxCol = Color.FromArgb(-5195584);
            m_xToolTipBackCol = Color.FromArgb(-17);
            m_xToolTipBorderCol = Color.FromArgb(-16777216);
            m_xToolTipTextCol = Color.FromArgb(-16777216);
            // These two are kept as raw uint numbers instead of Color, and no property converts
            // them. Whatever reads SuccessBlend and FailureBlend decides how the bits are
            // interpreted.
            m_uSuccessBlend = 12640511;
            m_uFailureBlend = 4194304;

            // Six entries, indices 0 to 5. A caller using a ball index of 6 or more gets an
            // IndexOutOfRangeException. To add a colour, grow the array size and add an
            // assignment.
            m_haBallColours = new Color[6];
            m_haBallColours[0] = Color.FromArgb(-65536);  // red
            m_haBallColours[1] = Color.FromArgb(-16777120);  // blue
            m_haBallColours[2] = Color.FromArgb(-10420384);  // green
            m_haBallColours[3] = Color.FromArgb(-12549889);  // light blue
            m_haBallColours[4] = Color.FromArgb(-16384);  // yellow
            m_haBallColours[5] = Color.FromArgb(-16711681);  // cyan

            // Also six entries. It has the same length as BallColours, but the two arrays are
            // separate and can be resized independently.
            m_haNominoColours = new Color[6];
            m_haNominoColours[0] = Color.FromArgb(-533021571);
            m_haNominoColours[1] = Color.FromArgb(-532031530);
            m_haNominoColours[2] = Color.FromArgb(-527912750);
            m_haNominoColours[3] = Color.FromArgb(-528223804);
            m_haNominoColours[4] = Color.FromArgb(-533294368);
            m_haNominoColours[5] = Color.FromArgb(-533292646);

            // Seven entries, indices 0 to 6, one more than the ball and nomino arrays. Callers
            // that take an index modulo a length should use TileColours.Length instead of assuming
            // six.
            m_haTileColours = new Color[7];
            m_haTileColours[0] = Color.FromArgb(-532528558);
            m_haTileColours[1] = Color.FromArgb(-535111719);
            m_haTileColours[2] = Color.FromArgb(-535210543);
            m_haTileColours[3] = Color.FromArgb(-529608809);
            m_haTileColours[4] = Color.FromArgb(-523309185);
            m_haTileColours[5] = Color.FromArgb(-527797281);
            m_haTileColours[6] = Color.FromArgb(-523986876);

            // Built with collection initialisers, so each array's length is the number of listed
            // values: three each for data and trend. Adding a colour to one array does not change
            // the length of the other.
            m_haGraphDataColours = new Color[] { Color.FromArgb(-4259840), Color.FromArgb(-16777057), Color.FromArgb(-16750592) };
            m_haGraphTrendColours = new Color[] { Color.FromArgb(-11534336), Color.FromArgb(-16777121), Color.FromArgb(-16761088) };

            // Only family names are stored here; no Font object is created in this class. A family
            // that is not installed therefore shows up only where a caller builds the font.
            m_hBoardFontName = "Times New Roman";
            m_hButtonFontName = "Cambria";
            m_hInterfaceFontName = "Times New Roman";
            m_hCardFontName = "Times New Roman";
            m_hLabelFontName = "Times New Roman";
            m_hSansSerifFontName = "Calibri";
            m_hToolTipFontName = "Microsoft Sans Serif";
        }

        /// <summary>
        /// Every property in this class is get-only and returns its field directly, with no
        /// computing or caching. Changing a default therefore means editing SetDefaults, not the
        /// getter.
        /// </summary>
        public int LineThickness
        {
            get { return m_iLineThickness; }
        }

        public int SurroundThickness
        {
            get { return m_iSurroundThickness; }
        }

        public int BorderThickness
        {
            get { return m_iBorderThickness; }
        }

        public int MinMargin
        {
            get { return m_iMinMargin; }
        }

        public int BoardWordThickness
        {
            get { return m_iBoardWordThickness; }
        }

        public int BoardWordOutlineSizePc
        {
            get { return m_iBoardWordOutlineSizePc; }
        }

        public int FontSizePc
        {
            get { return m_iFontSizePc; }
        }

        public int MinFontSize
        {
            get { return m_iMinFontSize; }
        }

        /// <summary>
        /// The List prefix appears only on the property names. The fields behind
        /// ListColumnSeparation and ListRowSeparation are m_iColumnSeparation and m_iRowSeparation.
        /// </summary>
        public int ListColumnSeparation
        {
            get { return m_iColumnSeparation; }
        }

        public int ListRowSeparation
        {
            get { return m_iRowSeparation; }
        }

        public int ListHeaderSeparation
        {
            get { return m_iListHeaderSeparation; }
        }

        public int CardSpaceMargin
        {
            get { return m_iCardSpaceMargin; }
        }

        public int CardImageMargin
        {
            get { return m_iCardImageMargin; }
        }
        public int NPuzzleMargin
        {
            get { return m_iNPuzzleMargin; }
        }

        public int NPuzzleBorderThickness
        {
            get { return m_iNPuzzleBorderThickness; }
        }

        public int NPuzzleNumberSize
        {
            get { return m_iNPuzzleNumberSize; }
        }

        public int NPuzzleNumberMargin
        {
            get { return m_iNPuzzleNumberMargin; }
        }

        public int ButtonBlacklineThickness
        {
            get { return m_iButtonBlacklineThickness; }
        }

        public int Button3DThickness
        {
            get { return m_iButton3DThickness; }
        }

        public int ButtonHighlightThickness
        {
            get { return m_iButtonHighlightThickness; }
        }

        public int ButtonMargin
        {
            get { return m_iButtonMargin; }
        }

        /// <summary>
        /// Returns m_iTiltMazePaddleThickness. The property name is spelled TiltMazePaddleTickness,
        /// and callers must use it exactly as written.
        /// </summary>
        public int TiltMazePaddleTickness
        {
            get { return m_iTiltMazePaddleThickness; }
        }

        public int CodewordsGridThickness
        {
            get { return m_iCodewordsGridThickness; }
        }

        public int GraphAxisThickness
        {
            get { return m_iGraphAxisThickness; }
        }
        public int GraphGridThickness
        {
            get { return m_iGraphGridThickness; }
        }
        public int GraphLineThickness
        {
            get { return m_iGraphLineThickness; }
        }

        public Color CardShadowColour
        {
            get { return m_xCardShadowColour; }
        }

        public Color TableColour
        {
            get { return m_xTableColour; }
        }

        public Color BoardColour
        {
            get { return m_xBoardColour; }
        }

        public Color LineColour
        {
            get { return m_xLineColour; }
        }

        public Color BorderColour
        {
            get { return m_xBorderColour; }
        }

        public Color NPuzzleBorderColour
        {
            get { return m_xNPuzzleBorderColour; }
        }

        public Color NPuzzleBackgroundColour
        {
            get { return m_xNPuzzleBackgroundColour; }
        }

        public Color Colour3DLight
        {
            get { return m_xColour3DLight; }
        }

        public Color Colour3DDark
        {
            get { return m_xColour3DDark; }
        }

        public Color JigsawFadeColour
        {
            get { return m_xJigsawFadeColour; }
        }

        public Color SurroundColour1
        {
            get { return m_xSurroundColour1; }
        }

        public Color SurroundColour2
        {
            get { return m_xSurroundColour2; }
        }

        public Color SurroundColour3
        {
            get { return m_xSurroundColour3; }
        }

        public Color BoardFontColour
        {
            get { return m_xBoardFontColour; }
        }

        public Color BoardSelColour1
        {
            get { return m_xBoardSelColour1; }
        }

        public Color BoardSelColour2
        {
            get { return m_xBoardSelColour2; }
        }

        public Color BoardSelColour3
        {
            get { return m_xBoardSelColour3; }
        }

        public Color BoardWordColour
        {
            get { return m_xBoardWordColour; }
        }

        public Color ListFontColour
        {
            get { return m_xListFontColour; }
        }

        public Color ListCrossedOutColour
        {
            get { return m_xListCrossedOutColour; }
        }

        public Color ButtonBlacklineColour
        {
            get { return m_xButtonBlacklineColour; }
        }

        public Color ButtonHighlightColourLight
        {
            get { return m_xButtonHighlightColourLight; }
        }

        public Color ButtonHighlightColourDark
        {
            get { return m_xButtonHighlightColourDark; }
        }

        public Color NominoesLineCol1
        {
            get { return m_xNominoesLineCol1; }
        }

        public Color NominoesLineCol2
        {
            get { return m_xNominoesLineCol2; }
        }

        public Color NominoesBackCol
        {
            get { return m_xNominoesBackCol; }
        }

        public Color NominoesEdgeCol
        {
            get { return m_xNominoesEdgeCol; }
        }

        public Color MemoryWordsRaisedCol
        {
            get { return m_xMemoryWordsRaisedCol; }
        }

        public Color MemoryWordsLoweredCol
        {
            get { return m_xMemoryWordsLoweredCol; }
        }

        public Color MemoryWordsSlotCol
        {
            get { return m_xMemoryWordsSlotCol; }
        }

        public Color MagicFixedCol
        {
            get { return m_xMagicFixedCol; }
        }

        public Color MagicMoveableCol
        {
            get { return m_xMagicMoveableCol; }
        }

        public Color AnagramsFixedCol
        {
            get { return m_xAnagramsFixedCol; }
        }

        public Color AnagramsMoveableCol
        {
            get { return m_xAnagramsMoveableCol; }
        }

        public Color TileBackCol
        {
            get { return m_xTileBackCol; }
        }

        public Color TileFixedCol
        {
            get { return m_xTileFixedCol; }
        }

        public Color TileEdgeCol
        {
            get { return m_xTileEdgeCol; }
        }

        public Color TiltMazeBackCol
        {
            get { return m_xTiltMazeBackCol; }
        }

        public Color TiltMazePaddleCol
        {
            get { return m_xTiltMazePaddleCol; }
        }

        public Color ButtonDefaultColour
        {
            get { return m_xButtonDefaultColour; }
        }

        public Color ButtonSelectedColour
        {
            get { return m_xButtonSelectedColour; }
        }

        public Color CalcBackColour
        {
            get { return m_xCalcBackColour; }
        }

        public Color CalcDoneColour
        {
            get { return m_xCalcDoneColour; }
        }

        /// <summary>
        /// Returns m_xTransparent as set in SetDefaults. This is the class's own field, not the
        /// Color.Transparent static, although both are Color values.
        /// </summary>
        public Color Transparent
        {
            get { return m_xTransparent; }
        }

        public Color GradientCol1
        {
            get { return m_xGradientCol1; }
        }

        public Color GradientCol2
        {
            get { return m_xGradientCol2; }
        }

        public Color GridBlockCol
        {
            get { return m_xGridBlockCol; }
        }

        public Color GridCodeCol
        {
            get { return m_xGridCodeCol; }
        }

        /// <summary>
        /// GridSpaceCol returns its own field, which holds the same packed value as m_xTransparent.
        /// </summary>
        public Color GridSpaceCol
        {
            get { return m_xGridSpaceCol; }
        }

        public Color GridKeyCol
        {
            get { return m_xGridKeyCol; }
        }

        public Color GridShadeCol
        {
            get { return m_xGridShadeCol; }
        }

        public Color GridIndexCol
        {
            get { return m_xGridIndexCol; }
        }

        public Color GridFontCorrectCol
        {
            get { return m_xGridFontCorrectCol; }
        }

        public Color GridFontIncorrectCol
        {
            get { return m_xGridFontIncorrectCol; }
        }

        public Color GridPenaltyCol
        {
            get { return m_xGridPenaltyCol; }
        }

        /// <summary>
        /// The GraphGridCol and GraphAxisCol getters appear in the reverse order from their
        /// assignments in SetDefaults. The order has no effect, because each getter reads its own
        /// field.
        /// </summary>
        public Color GraphGridCol
        {
            get { return m_xGraphGridCol; }
        }

        public Color GraphAxisCol
        {
            get { return m_xGraphAxisCol; }
        }

        public Color DataTransCol
        {
            get { return m_xDataTransCol; }
        }

        public Color GraphTransCol
        {
            get { return m_xGraphTransCol; }
        }

        public Color WorkoutGoodText
        {
            get { return m_xWorkoutGoodText; }
        }

        public Color WorkoutBadText
        {
            get { return m_xWorkoutBadText; }
        }

        public Color WorkoutAverageText
        {
            get { return m_xWorkoutAverageText; }
        }

        public Color ListSelectionCol
        {
            get { return m_xListSelectionCol; }
        }

        public Color LaunchBackCol
        {
            get { return m_xLaunchBackCol; }
        }

        public Color LaunchButtonCol
        {
            get { return m_xLaunchButtonCol; }
        }

        public Color SolidWhite
        {
            get { return m_xSolidWhite; }
        }

        public Color ButtonColourHighlight
        {
            get { return m_xButtonColourHighlight; }
        }

        public Color ButtonColourStandard
        {
            get { return m_xButtonColourStandard; }
        }

        public Color ButtonColourDark
        {
            get { return m_xButtonColourDark; }
        }

        /// <summary>
        /// The property is named ButtonBoxColour, while its field is m_xButtonBoxCol.
        /// </summary>
        public Color ButtonBoxColour
        {
            get { return m_xButtonBoxCol; }
        }

        public Color ToolTipBackCol
        {
            get { return m_xToolTipBackCol; }
        }

        public Color ToolTipBorderCol
        {
            get { return m_xToolTipBorderCol; }
        }

        public Color ToolTipTextCol
        {
            get { return m_xToolTipTextCol; }
        }

        /// <summary>
        /// Returns the raw uint from SetDefaults, without turning it into a Color.
        /// </summary>
        public uint SuccessBlend
        {
            get { return m_uSuccessBlend; }
        }

        public uint FailureBlend
        {
            get { return m_uFailureBlend; }
        }

        /// <summary>
        /// Returns the array field itself, not a copy. Writing an element through this property
        /// changes the colour for every other reader of the same instance until SetDefaults
        /// replaces the array. Holding the array past a SetDefaults call leaves the caller with the
        /// old array.
        /// </summary>
        public Color[] BallColours
        {
            get { return m_haBallColours; }
        }

        public Color[] NominoColours
        {
            get { return m_haNominoColours; }
        }

        public Color[] TileColours
        {
            get { return m_haTileColours; }
        }

        /// <summary>
        /// GraphDataColours and GraphTrendColours both hold three entries, so any index past 2
        /// throws on either array. The two return separate arrays.
        /// </summary>
        public Color[] GraphDataColours
        {
            get { return m_haGraphDataColours; }
        }

        public Color[] GraphTrendColours
        {
            get { return m_haGraphTrendColours; }
        }

        /// <summary>
        /// Each font name is a plain string reference set once in SetDefaults. Board, interface,
        /// card and label names hold the same family but are kept as separate fields, so any one of
        /// them can be changed alone.
        /// </summary>
        public string BoardFontName
        {
            get { return m_hBoardFontName; }
        }

        public string ButtonFontName
        {
            get { return m_hButtonFontName; }
        }

        public string InterfaceFontName
        {
            get { return m_hInterfaceFontName; }
        }

        public string CardFontName
        {
            get { return m_hCardFontName; }
        }

        public string LabelFontName
        {
            get { return m_hLabelFontName; }
        }

        public string SansSerifFontName
        {
            get { return m_hSansSerifFontName; }
        }

        public string ToolTipFontName
        {
            get { return m_hToolTipFontName; }
        }

        /// <summary>
        /// All fields are protected, so a derived class can assign them. In this class only
        /// SetDefaults writes them, and the properties only read them. The integer fields are kept
        /// in the same order as their assignments in SetDefaults, which makes the two lists easy to
        /// compare.
        /// </summary>
        protected int m_iLineThickness;
        protected int m_iBorderThickness;
        protected int m_iSurroundThickness;
        protected int m_iMinMargin;
        protected int m_iBoardWordThickness;
        protected int m_iBoardWordOutlineSizePc;
        protected int m_iFontSizePc;
        protected int m_iMinFontSize;

        protected int m_iColumnSeparation;
        protected int m_iRowSeparation;
        protected int m_iListHeaderSeparation;
        protected int m_iCardSpaceMargin;

        protected int m_iCardImageMargin;
        protected int m_iNPuzzleMargin;
        protected int m_iNPuzzleBorderThickness;
        protected int m_iNPuzzleNumberSize;
        protected int m_iNPuzzleNumberMargin;
        protected int m_iButtonBlacklineThickness;
        protected int m_iButton3DThickness;
        protected int m_iButtonHighlightThickness;

        protected int m_iButtonMargin;
        protected int m_iTiltMazePaddleThickness;
        protected int m_iCodewordsGridThickness;
        protected int m_iGraphAxisThickness;
        protected int m_iGraphGridThickness;
        protected int m_iGraphLineThickness;

        /// <summary>
        /// Color is a struct, so each Color property returns a copy of the field. A caller cannot
        /// change a stored colour through a Color property, unlike the array properties further
        /// down.
        /// </summary>
        protected Color m_xCardShadowColour;
        protected Color m_xTableColour;
        protected Color m_xBoardColour;
        protected Color m_xLineColour;
        protected Color m_xBorderColour;

        protected Color m_xNPuzzleBorderColour;
        protected Color m_xNPuzzleBackgroundColour;
        protected Color m_xColour3DLight;
        protected Color m_xColour3DDark;
        protected Color m_xJigsawFadeColour;
        protected Color m_xSurroundColour1;
        protected Color m_xSurroundColour2;
        protected Color m_xSurroundColour3;
        protected Color m_xBoardFontColour;
        protected Color m_xBoardSelColour1;
        protected Color m_xBoardSelColour2;
        protected Color m_xBoardSelColour3;
        protected Color m_xBoardWordColour;
        protected Color m_xListFontColour;
        protected Color m_xListCrossedOutColour;
        protected Color m_xButtonBlacklineColour;
        protected Color m_xButtonHighlightColourLight;
        protected Color m_xButtonHighlightColourDark;
        
        protected Color m_xNominoesLineCol1;
        protected Color m_xNominoesLineCol2;
        protected Color m_xNominoesBackCol;
        protected Color m_xNominoesEdgeCol;
        protected Color m_xMemoryWordsRaisedCol;
        protected Color m_xMemoryWordsLoweredCol;
        protected Color m_xMemoryWordsSlotCol;
        /// <summary>
        /// MagicMoveableCol and AnagramsMoveableCol are declared before their fixed colours, the
        /// reverse of the assignment order. Declaration order does not affect any value.
        /// </summary>
        protected Color m_xMagicMoveableCol;
        protected Color m_xMagicFixedCol;
        protected Color m_xAnagramsMoveableCol;
        protected Color m_xAnagramsFixedCol;
        protected Color m_xTileBackCol;
        protected Color m_xTileFixedCol;
        protected Color m_xTileEdgeCol;
        protected Color m_xTiltMazeBackCol;
        protected Color m_xTiltMazePaddleCol;
        protected Color m_xButtonDefaultColour;
        protected Color m_xButtonSelectedColour;

        protected Color m_xCalcBackColour;
        protected Color m_xCalcDoneColour;
        protected Color m_xTransparent;

        protected Color m_xGradientCol1;
        protected Color m_xGradientCol2;
        protected Color m_xGridBlockCol;
        protected Color m_xGridCodeCol;
        protected Color m_xGridSpaceCol;
        protected Color m_xGridKeyCol;
        protected Color m_xGridShadeCol;
        protected Color m_xGridIndexCol;
        protected Color m_xGridFontCorrectCol;
        protected Color m_xGridFontIncorrectCol;
        protected Color m_xGridPenaltyCol;
        protected Color m_xGraphGridCol;
        protected Color m_xGraphAxisCol;
        protected Color m_xDataTransCol;
        protected Color m_xGraphTransCol;

        protected Color m_xWorkoutGoodText;
        protected Color m_xWorkoutBadText;
        protected Color m_xWorkoutAverageText;
        protected Color m_xListSelectionCol;
        protected Color m_xLaunchBackCol;
        protected Color m_xLaunchButtonCol;
        protected Color m_xSolidWhite;

        protected Color m_xButtonColourHighlight;
        protected Color m_xButtonColourStandard;
        protected Color m_xButtonColourDark;
        protected Color m_xButtonBoxCol;
        protected Color m_xToolTipBackCol;
        protected Color m_xToolTipBorderCol;
        protected Color m_xToolTipTextCol;

        /// <summary>
        /// Unsigned raw values, separate from the Color fields, matching the uint SuccessBlend and
        /// FailureBlend properties.
        /// </summary>
        protected uint m_uSuccessBlend;
        protected uint m_uFailureBlend;

        /// <summary>
        /// These array references are null until SetDefaults runs. SetDefaults sets them to new
        /// arrays of lengths 6, 6, 7, 3 and 3.
        /// </summary>
        protected Color[] m_haBallColours;
        protected Color[] m_haNominoColours;
        protected Color[] m_haTileColours;
        protected Color[] m_haGraphDataColours;
        protected Color[] m_haGraphTrendColours;

        /// <summary>
        /// Strings are immutable, so these font names cannot be changed through their properties.
        /// Only a new assignment in this class or a derived one can change them.
        /// </summary>
        protected string m_hBoardFontName;
        protected string m_hButtonFontName;
        protected string m_hInterfaceFontName;
        protected string m_hCardFontName;
        protected string m_hLabelFontName;
        protected string m_hSansSerifFontName;
        protected string m_hToolTipFontName;
    }
}
