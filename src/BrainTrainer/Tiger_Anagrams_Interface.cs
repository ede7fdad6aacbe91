/*
 * Runs the anagram puzzle screen. The player drags letter tiles into a grid, one word at a time,
 * and may then have to solve a bonus word built from letters taken out of the solved words.
 * NextRound builds the layout, the tiles and the per-word slot tables. HandleMouse sends drags to
 * the tiles. Each drop reaches OnNotifyCapture, which fills a slot and asks TestGrid whether the
 * word is complete. HandleTimer then steps the state machine held in m_eState through fades, tile
 * animations and the end overlays that Render draws. SaveToStream and LoadFromStream write and
 * read the same fields and elements in one fixed order.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace BrainTrainer
{
    /// <summary>
    /// 
    /// </summary>
    class Tiger_Anagrams_Interface : Tiger_Interface
    {
        /// <summary>
        /// The anagram game supplies the scrambled words, the answers, the bonus answers and the
        /// bonus letter indices. It is set from the game passed to Initialise or LoadFromStream.
        /// </summary>
        protected Tiger_Game_Anagrams m_hGame;
        /// <summary>
        /// Holds one capture grid per word of the stage, stacked in rows. Grid a sits in row a,
        /// counted from the top of the word area.
        /// </summary>
        protected Interface_Element_Capture_Grid[] m_haxGrids;
        /// <summary>
        /// Holds the live, draggable tiles for the current word. There is one per letter of the
        /// longest word in the stage; tiles beyond the current word's length are blank and
        /// disabled.
        /// </summary>
        protected Interface_Element_Button[] m_haxButtons;
        /// <summary>
        /// Holds fixed copies of the tiles from words already solved, filled from index 0 upwards
        /// as each word is left behind. Its capacity is the longest word length times the word
        /// count.
        /// </summary>
        protected Interface_Element_Button[] m_haxStaticButtons;
        protected Interface_Element_Box m_hButtonBox;
        /// <summary>
        /// The give-up button uses button ID 1000. OnNotifyCapture ignores that ID and
        /// OnButtonToggle treats it as giving up.
        /// </summary>
        protected Interface_Element_Button m_hGiveUp;
        protected Interface_Element_Capture_Grid m_hBonusGrid;
        /// <summary>
        /// Holds the end points of tile animations. These are the bonus row targets during the
        /// bonus transition, or grid slot targets after giving up.
        /// </summary>
        protected Point[] m_haxBonusButtonPos;
        /// <summary>
        /// Holds the start points of the same animations. HandleTimer interpolates from these
        /// toward m_haxBonusButtonPos, so both arrays must be filled before a transition or
        /// wrong-answer state begins.
        /// </summary>
        protected Point[] m_haxBonusButtonStart;
        protected Interface_Element_Button[] m_haxBonusButtons;
        /// <summary>
        /// Keeps one array per word, with one entry per grid slot. Each entry holds the ID of the
        /// tile in that slot, or -1 when the slot is empty.
        /// </summary>
        protected int[][] m_haaiGridSquares;
        /// <summary>
        /// Works like m_haaiGridSquares but for the bonus grid. It is only allocated when the stage
        /// has a bonus answer.
        /// </summary>
        protected int[] m_haiBonusGridSquares;
        protected int m_iWordsRef;
        /// <summary>
        /// Counts milliseconds within the current transition or wrong-answer animation. The
        /// animations run for 2500 ms.
        /// </summary>
        protected int m_iTransitionTimer;
        /// <summary>
        /// Holds the zero-based index of the word being solved within this stage. Render draws
        /// grids 0 up to this index.
        /// </summary>
        protected int m_iWord;
        protected ANAGRAM_STATE m_eState;
        /// <summary>
        /// Counts how many entries of m_haxStaticButtons are in use. Render draws exactly this
        /// many.
        /// </summary>
        protected int m_iNumStaticButtons;
        protected int m_iNumWords;
        /// <summary>
        /// Holds the index of this stage's first word in the game's overall word list.
        /// </summary>
        protected int m_iWordStart;
        /// <summary>
        /// Holds the side length in pixels of one grid cell and one tile.
        /// </summary>
        protected int m_iGridSpace;
        protected int m_iMarginX;
        /// <summary>
        /// Holds the left x of the tile row. NextRound first uses it for the word area and then
        /// replaces it with the left x of the bonus tile row.
        /// </summary>
        protected int m_iBonusStartX;
        /// <summary>
        /// Holds the top y of the word area at first. NextRound then replaces it with the y of the
        /// bonus tile row.
        /// </summary>
        protected int m_iBonusStartY;
        protected ANAGRAM_STATE m_eShowMe;

        /// <summary>
        /// 
        /// </summary>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            // The base class is initialised first, because NextRound below uses fields it sets up,
            // such as the score object.
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);
            this.m_hGame = (Tiger_Game_Anagrams)hCurrentGame;
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            // The total stage count comes from the anagram options and is recorded on the score
            // before the first round is laid out.
            this.m_hScore.TotalStages = xGameOptions.Anagrams.NumStages;

            // The first round is built straight away, so the screen is complete once Initialise
            // returns.
            this.NextRound(hDisplay, hGraphics);
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public override void NextRound(DisplayData hDisplay, Graphics hGraphics)
        {
            // Rebuilds every layout element and all puzzle state for the stage given by the game
            // options. Nothing from the previous round's tiles or grids is kept.
            base.NextRound(hDisplay, hGraphics);
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options xLayout = Game_Data_System.GetLayoutOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            if (xLayout == null)
                throw new Tiger_Generic_Exception("Could not get layout options");

            // Works out a time limit for the stage. For example, with MaxTime 300,
            // TimeDiffPerStage 30 and Stage 3, the limit is 300 - 30*2 = 240 seconds. Here it is
            // only used to format the first text of the time display.
            int iMemTime = xGameOptions.Anagrams.MaxTime - xGameOptions.Anagrams.TimeDiffPerStage * (xGameOptions.Stage - 1);
            // The elapsed timer restarts at zero. m_bValidated is cleared so the finish checks
            // wait for a fresh click.
            this.m_iTimer = 0;
            this.m_bValidated = false;

            int iSpaceX = xLayout.MinMargin;
            int iSpaceY = xLayout.MinMargin;

            Rectangle xClientRect = hDisplay.ClientRect;
            int iBoardWidth = xClientRect.Width - iSpaceX * 2;
            int iBoardHeight = xClientRect.Height - iSpaceY * 2;
            // The puzzle area is the largest square that fits in the board. For example, an
            // 800x600 client area with MinMargin 20 gives a 760x560 board and a 560x560 puzzle
            // square.
            int iPuzzleSize = iBoardWidth < iBoardHeight ? iBoardWidth : iBoardHeight;

            this.m_xBoardRect = new Rectangle(xClientRect.Left + iSpaceX, xClientRect.Top + iSpaceY, iBoardWidth, iBoardHeight);
            this.m_xPuzzleRect = new Rectangle(this.m_xBoardRect.X, this.m_xBoardRect.Y, iPuzzleSize, iPuzzleSize);
            this.m_hPlayArea = new Interface_Element_Box(this.m_xPuzzleRect.Left, this.m_xPuzzleRect.Top, this.m_xPuzzleRect.Width, this.m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.SURROUND_STYLE_RECESSED, xLayout.BoardColour);

            // The side column takes the board width left to the right of the puzzle, minus one
            // margin. In the example above that is 760 - (560 + 20) = 180 pixels wide.
            Rectangle xSideRect = new Rectangle(this.m_xPuzzleRect.Right + iSpaceX, this.m_xPuzzleRect.Top, this.m_xBoardRect.Width - (this.m_xPuzzleRect.Width + iSpaceX), this.m_xBoardRect.Height);
            this.m_hInfoList = new Interface_Element_Dynamic_Text(xSideRect.X, xSideRect.Y, xSideRect.Width, xSideRect.Height, xLayout.MinMargin / 3, TIGER_SURROUND_STYLE.SURROUND_STYLE_RECESSED, xLayout.BoardColour, 1);

            // The font size scales with board width at 50 per thousand. A 760-pixel board gives
            // size 38.
            int iInfoFontSize = this.m_xBoardRect.Width * 50 / 1000;
            this.m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TIME_TAKEN), xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 60, 18, 0);
            // Shows seconds as hh:mm:ss. For example, 3725 seconds becomes 01:02:05, and the hours
            // field wraps at 99.
            this.m_iTimeRef = this.m_hInfoList.AddText(String.Format("{0:D2}:{1:D2}:{2:D2}",
                                    (iMemTime / 3600) % 99, (iMemTime / 60) % 60, iMemTime % 60), xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 60, 18, 1);
            this.m_hInfoList.AddSectionBoundary(xLayout.BorderThickness, xLayout.BorderColour);
            this.m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_PERCENT_COMPLETED), xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 80, 18, 0);
            this.m_iPercentRef = this.m_hInfoList.AddText("0%", xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 80, 18, 1);
            // The list must be sized here, because its Bounds height is read just below to place
            // the help list under it.
            this.m_hInfoList.SizeElements(hGraphics);

            Rectangle xInfoBounds = this.m_hInfoList.Bounds;
            Rectangle xInfoRect = new Rectangle(xSideRect.Left, xSideRect.Top, xSideRect.Width, xInfoBounds.Height);
            // The help list fills the rest of the side column below the info list, with one margin
            // between them.
            Rectangle xHelpRect = new Rectangle(xSideRect.Left, xInfoRect.Bottom + iSpaceY, xSideRect.Width, this.m_xBoardRect.Height - (xInfoRect.Height + iSpaceY));

            this.m_hHelpList = new Interface_Element_Dynamic_Text(xHelpRect.X, xHelpRect.Y, xHelpRect.Width, xHelpRect.Height, xLayout.MinMargin / 3, TIGER_SURROUND_STYLE.SURROUND_STYLE_RECESSED, xLayout.BoardColour, 1);
            this.m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_INSTRUCTIONS), xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 80, 18, 0);
            this.m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_HELP_1), xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 80, 10, 1);
            this.m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_HELP_2), xLayout.InterfaceFontName, xLayout.BoardFontColour, iInfoFontSize, 80, 10, 1);
            // The help list is sized before CreateGiveUpButton, which places the button box under
            // the help list's Bounds.
            this.m_hHelpList.SizeElements(hGraphics);

            this.CreateGiveUpButton(hGraphics);

            this.m_iNumWords = xGameOptions.Anagrams.NumWordsPerStage;
            // Finds the first word of this stage in the game's flat word list. For example, 5
            // words per stage at stage 3 start at word 10.
            this.m_iWordStart = this.m_iNumWords * (xGameOptions.Stage - 1);

            int iLongestAnswer = 0;
            // The bonus word is capped at 9 letters. The grid cell size below is limited so that 9
            // cells fit in 90% of the play width.
            int iMaxBonus = 9;
            int iBonusLen = 0;

            // A stage with no bonus word returns null here. It then keeps iBonusLen at 0, and no
            // bonus slot table is created.
            if (m_hGame.GetBonusAnswer(xGameOptions.Stage - 1) != null)
                iBonusLen = m_hGame.GetBonusAnswer(xGameOptions.Stage - 1).Length;

            if (iBonusLen > iMaxBonus)
                throw new Tiger_Generic_Exception("Unexpectedly long bonus length");

            // Finds the longest scrambled word of the stage. That many tiles are created, so one
            // tile row can hold any word of the stage.
            for (int a = this.m_iWordStart; a < this.m_iWordStart + this.m_iNumWords; a++)
            {
                if (m_hGame.GetAnagram(a).Length > iLongestAnswer)
                    iLongestAnswer = m_hGame.GetAnagram(a).Length;
            }
            
            int iAreaSpacePerc = 90;
            int iAreaHeight = (this.m_xPuzzleRect.Height - this.m_hPlayArea.GetMargin() * 2) * iAreaSpacePerc / 100;
            int width = this.m_xPuzzleRect.Width - this.m_hPlayArea.GetMargin() * 2;

            // Splits 90% of the inner height into NumWords+1 rows: one per word plus one for the
            // tiles, with a margin between rows. For example, an inner height of 540, 4 words and
            // a 20-pixel margin give (486 - 80) / 5 = 81.
            this.m_iGridSpace = (iAreaHeight - this.m_iNumWords * iSpaceY) / (this.m_iNumWords + 1);
            // Shrinks the cell size when 9 cells would overflow 90% of the inner width. With a 540
            // inner width, 81*900 > 540*90, so the cell size becomes 48600 / 900 = 54.
            if (this.m_iGridSpace * iMaxBonus*100 > width * 90)
            {
                this.m_iGridSpace = width*90 / (iMaxBonus * 100);
            }

            // Each solved word leaves at most iLongestAnswer fixed tiles, so this capacity covers
            // every word of the stage.
            int iNumStaticButtons = iLongestAnswer * this.m_iNumWords;
            this.m_haxStaticButtons = new Interface_Element_Button[iNumStaticButtons];

            for (int a = 0; a < iNumStaticButtons; a++)
                this.m_haxStaticButtons[a] = null;

            // The static tile array stays all null until a word is solved and its tiles are copied
            // in HandleTimer.
            this.m_iNumStaticButtons = 0;          //Start off with no static nominoes

            this.m_haxButtons = new Interface_Element_Button[iLongestAnswer];
            char[] acAnagram = this.m_hGame.GetAnagram(this.m_iWordStart).ToCharArray();
            int layoutMarginX = xLayout.MinMargin;
            this.m_iMarginX = layoutMarginX / 3;
            // Centres a row of iLongestAnswer cells, with m_iMarginX gaps between them,
            // horizontally in the puzzle square.
            this.m_iBonusStartX = m_xPuzzleRect.Left + m_xPuzzleRect.Width / 2 - (m_iGridSpace * iLongestAnswer + this.m_iMarginX * (iLongestAnswer - 1)) / 2;
            // Centres the stack of NumWords+1 rows, with their margins, vertically in the puzzle
            // square.
            this.m_iBonusStartY = m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2 - (m_iGridSpace * (this.m_iNumWords+1) + this.m_iNumWords * iSpaceY) / 2;
            // These options are one template. Text, ID and position are changed on it for each
            // tile in the loop below.
            Tiger_Button_Options xButton = new Tiger_Button_Options(null,
                null,
                xLayout.BoardFontName, xLayout.BoardFontColour,
                8, this.m_xBoardRect.Width * 50 / 1000,
                90,false,0,0,
                this.m_iGridSpace,
                this.m_iGridSpace, 0, 9,
                0,
                TIGER_BUTTON_STYLE.BUTTON_STYLE_FLAT,
                TIGER_BUTTON_STYLE.BUTTON_STYLE_FLAT,
                TIGER_BUTTON_STYLE.BUTTON_STYLE_THREE_DEE,
                true, false, true, false,
                xLayout.AnagramsMoveableCol,
                xLayout.MemoryWordsLoweredCol);

            // The tile row starts one row below the first grid, so the tiles sit just beneath the
            // word being solved.
            int iButtonY = this.m_iBonusStartY + this.m_iGridSpace + iSpaceY;

            for (int a = 0; a < iLongestAnswer; a++)
            {
                // The tiles are spaced by cell size plus m_iMarginX, wider than the grid cells, so
                // they read as separate tiles.
                int iButtonX = this.m_iBonusStartX + (this.m_iGridSpace + this.m_iMarginX) * a;

                // Tiles are shown in upper case. Tiles past the first word's length get empty text
                // and are disabled below, so they are neither drawn nor hit-tested.
                if (a < acAnagram.Length)
                    xButton.m_hText = new String(acAnagram, a, 1).ToUpper();
                else
                    xButton.m_hText = "";

                // The button ID equals the letter's index in the scrambled word. TestGrid relies
                // on this to look up a tile's letter in the anagram.
                xButton.m_iButtonID = a;
                xButton.m_iPosX = iButtonX;
                xButton.m_iPosY = iButtonY;

                this.m_haxButtons[a] = new Interface_Element_Button(xButton,this);

                if (a >= acAnagram.Length)
                    this.m_haxButtons[a].Enabled = false;
            }

            this.m_haxGrids = new Interface_Element_Capture_Grid[this.m_iNumWords];

            for (int a = 0; a < this.m_iNumWords; a++)
            {
                int iLength = this.m_hGame.GetAnagram(this.m_iWordStart + a).Length;
                int iGridY = this.m_iBonusStartY + (this.m_iGridSpace + iSpaceY) * a;
                // Each grid has exactly one cell per letter of its word, so words of different
                // lengths get grids of different widths, all left-aligned.
                int iGridW = this.m_iGridSpace * iLength +1;
                int iGridH = this.m_iGridSpace + 1;
                this.m_haxGrids[a] = new Interface_Element_Capture_Grid(this.m_iBonusStartX,
                    iGridY,
                    iGridW,
                    iGridH,
                    iLength, 1,
                    xLayout.NominoesLineCol1,
                    xLayout.NominoesLineCol2,
                    xLayout.NominoesBackCol);
            }

            this.m_iWord = 0;
            // Slot tables start with every entry at -1. TestGrid treats the word as complete only
            // when no -1 is left.
            this.m_haaiGridSquares = new int[this.m_iNumWords][];

            if (iBonusLen != 0)
            {
                this.m_haiBonusGridSquares = new int[iBonusLen];
                for (int a = 0; a < iBonusLen; a++)
                    this.m_haiBonusGridSquares[a] = -1;
            }

            for (int a = 0; a < this.m_iNumWords; a++)
            {
                int iLength = this.m_hGame.GetAnagram(this.m_iWordStart + a).Length;
                this.m_haaiGridSquares[a] = new int[iLength];

                for (int b = 0; b < iLength; b++)
                    this.m_haaiGridSquares[a][b] = -1;
            }

            // Play starts in REVEAL, the normal drag-and-drop state for the word rows.
            this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_REVEAL;
            this.m_iFailedTimer = 0;

            // Centres the bonus grid horizontally and places it one row plus one margin above the
            // puzzle's vertical centre.
            int iBonusGridX = this.m_xPuzzleRect.Left + this.m_xPuzzleRect.Width / 2 - this.m_iGridSpace * iBonusLen / 2;
            int iBonusGridY = this.m_xPuzzleRect.Top + this.m_xPuzzleRect.Height / 2 - (this.m_iGridSpace + iSpaceY);
            int iBonusGridW = this.m_iGridSpace * iBonusLen + 1;
            int iBonusGridH = this.m_iGridSpace + 1;

            this.m_hBonusGrid = new Interface_Element_Capture_Grid(iBonusGridX,iBonusGridY,iBonusGridW,iBonusGridH,iBonusLen,1,xLayout.NominoesLineCol1,xLayout.NominoesLineCol2,xLayout.NominoesBackCol);
            this.m_haxBonusButtonPos = new Point[iBonusLen];
            // From here on, m_iBonusStartX/Y describe the bonus tile row under the bonus grid, not
            // the word area. OnNotifyCapture reads these values when it works out bonus tile
            // targets.
            this.m_iBonusStartX = m_xPuzzleRect.Left + m_xPuzzleRect.Width / 2 - (m_iGridSpace * iBonusLen + this.m_iMarginX * (iBonusLen - 1)) / 2;
            this.m_iBonusStartY = (m_xPuzzleRect.Top + m_xPuzzleRect.Height) / 2 + iSpaceY;

            for (int b=0;b<iBonusLen;b++)
            {
                int iButX = this.m_iBonusStartX + (this.m_iGridSpace + this.m_iMarginX) * b;
                int iButY = this.m_iBonusStartY;
                // These default targets are replaced when the bonus begins, because
                // OnNotifyCapture allocates fresh arrays at that point.
                this.m_haxBonusButtonPos[b] = new Point(iButX,iButY);
            }

            int iFontSize, iAreaSpacing;

            // The second status line uses this spacing value as its font size, so it is drawn much
            // smaller than the headline at 100 per thousand of board width.
            iAreaSpacing = m_xBoardRect.Width * 20 / 1000;
            iFontSize = m_xBoardRect.Width * 100 / 1000;
            // The status panel covers the lower half of the puzzle and the middle three fifths of
            // its width. Render shows it only after an end overlay has faded in.
            this.m_hStatusDisplay = new Interface_Element_Dynamic_Text(this.m_xPuzzleRect.Left + this.m_xPuzzleRect.Width / 5, this.m_xPuzzleRect.Top + this.m_xPuzzleRect.Height / 2, this.m_xPuzzleRect.Width*3/5, this.m_xPuzzleRect.Height / 2, xLayout.MinMargin / 2, TIGER_SURROUND_STYLE.SURROUND_STYLE_RECESSED, xLayout.BoardColour, 2);
            this.m_iStatusRef = this.m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_SOLVED), xLayout.InterfaceFontName, xLayout.BoardFontColour, iFontSize, 90, 18, 0);
            this.m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_SOLVE_INSTRUCTIONS), xLayout.InterfaceFontName, xLayout.BoardFontColour, iAreaSpacing, 90, 18, 1);

            return;
        }
        

        /// <summary>
        /// 
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            // Drawing order matters. The play area background goes first, then the puzzle content
            // clipped to the inner area, then any overlay, and the side panels last.
            base.Render(hArgs,hDisplay);
            Tiger_Layout_Options xLayout = Game_Data_System.GetLayoutOptions();

            if (xLayout == null)
                throw new Tiger_Generic_Exception("Could not get layout options");

            this.m_hPlayArea.Render(hArgs);

            //If it is the reveal bonus transition screen, only show this otherwise continue as normal
            
            Rectangle xRect;
            Rectangle xFlagRect = this.m_hPlayArea.Bounds;
            int margin = this.m_hPlayArea.GetMargin();

            // Takes the inner rectangle of the play area, inset by its margin. All puzzle drawing
            // and overlays are clipped to it.
            xRect = new Rectangle(xFlagRect.Left+margin,xFlagRect.Top+margin,xFlagRect.Width-margin*2,xFlagRect.Height-margin*2);

            // The previous clip is saved so it can be restored before the side panels are drawn
            // outside the puzzle square.
            Region hPreviousClip =  hArgs.Graphics.Clip;
            hArgs.Graphics.SetClip(xRect);

            // Once the bonus transition has reached full white at 1000 ms, the bonus grid replaces
            // the word grids. That way the fade-out reveals the bonus view rather than the word
            // rows.
            if ((this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_TRANSITION && this.m_iTransitionTimer >= 1000)
                || this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL
                || this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS
                || this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_WRONG_BONUS)
            {
                this.m_hBonusGrid.Render(hArgs);

                // During the bonus transition the bonus tiles are drawn later, above the white
                // overlay. Drawing them here as well would only draw them underneath.
                if (this.m_eState != ANAGRAM_STATE.ANAGRAM_STATE_BONUS_TRANSITION)
                {
                    for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                    {
                        this.m_haxBonusButtons[a].Render(hArgs);
                    }
                }
            }
            else
            {

                //Render all the static items
                for (int a = 0; a <= this.m_iWord; a++)
                {
                    this.m_haxGrids[a].Render(hArgs);
                }

                for (int a = 0; a < this.m_iNumStaticButtons; a++)
                {
                    this.m_haxStaticButtons[a].Render(hArgs);
                }

                // Disabled tiles are the blank extras beyond the current word's length, so they
                // are skipped.
                for (int a = 0; a < this.m_haxButtons.Length; a++)
                {
                    if (this.m_haxButtons[a].Enabled == true)
                    {
                        this.m_haxButtons[a].Render(hArgs);
                    }
                }
            }

            // Word and bonus transitions draw a white overlay. It fades in over 1000 ms, holds
            // until 1500 ms, then fades out by 2500 ms.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_TRANSITION ||
                this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_TRANSITION)
            {
                int iScrAlpha;
                if (this.m_iTransitionTimer < 1000)
                { //Fade in
                    // Fade-in uses a squared curve. At 500 ms the fade value is 128, which gives
                    // alpha 128*128/256 = 64.
                    int iFadeVal = this.m_iTransitionTimer * 256 / 1000;

                    if (iFadeVal > 256)
                        iFadeVal = 256;

                    iScrAlpha = iFadeVal * iFadeVal / 256;
                }
                else if (this.m_iTransitionTimer < 1500)
                {//White screen for the length of the transition between words
                    iScrAlpha = 256;
                }
                else
                { //Fade out
                    // Fade-out maps the remaining time onto 0..256. For example, 2000 ms gives
                    // (2500 - 2000) * 256 / 1000 = 128.
                    int iInvFadeVal = (2500 - this.m_iTransitionTimer) * 256 / 1000;

                    if (iInvFadeVal > 256)
                        iInvFadeVal = 256;

                    // Each line applies the smoothstep curve x*x*(768 - 2x)/65536 once, and it is
                    // applied twice. The end points stay fixed (256 stays 256, 0 stays 0) and 128
                    // stays 128. Values in between bend toward the ends, so the fade eases in and
                    // out.
                    iInvFadeVal = iInvFadeVal * iInvFadeVal * (768 - iInvFadeVal * 2) >> 16;
                    iInvFadeVal = iInvFadeVal * iInvFadeVal * (768 - iInvFadeVal * 2) >> 16;

                    iScrAlpha = iInvFadeVal;
                }

                int cFrom = 0;
                int cTo = 255;
                // Blends linearly from alpha 0 to 255 by iScrAlpha/256. For example, iScrAlpha 64
                // gives 255*64/256 = 63.
                int value = (cFrom * (256 - iScrAlpha) + cTo * iScrAlpha) / 256;
                // Makes a white colour with the blended alpha in the top byte.
                Color xScreenCol = Color.FromArgb(value << 24 | 0xffffff);

                hArgs.Graphics.FillRectangle(new SolidBrush(xScreenCol), xRect);

                // Bonus tiles are drawn over the white overlay, so they stay visible while
                // HandleTimer slides them from their word positions into the bonus row.
                if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_TRANSITION)
                {
                    //Show Buttons
                    for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                    {
                        this.m_haxBonusButtons[a].Render(hArgs);
                    }
                }
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_FAIL
                || this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_SUCCESS
                || this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS)
            {
                // End-state overlays fade toward the alpha of the configured fade colour over 2000
                // ms, using the same double smoothstep curve.
                Color xCol = xLayout.JigsawFadeColour;
                byte cTo = xCol.A;
                int cFrom = 0;
                // At 1000 ms this gives 1000*256/2000 = 128. The curve keeps it at 128, so the
                // overlay reaches half of the target alpha.
                int iScrAlpha = this.m_iFailedTimer * 256 / 2000;

                if (iScrAlpha > 256)
                    iScrAlpha = 256;

                iScrAlpha = iScrAlpha * iScrAlpha * (768 - iScrAlpha * 2) >> 16;
                iScrAlpha = iScrAlpha * iScrAlpha * (768 - iScrAlpha * 2) >> 16;

                int value = (cFrom * (256 - iScrAlpha) + cTo * iScrAlpha) / 256;
                Color xScreenCol;

                if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_FAIL)
                    xScreenCol = Color.FromArgb((int)xLayout.FailureBlend + (value << 24));
                else
                    xScreenCol= Color.FromArgb((int)xLayout.SuccessBlend + (value << 24));

                int margin2 = this.m_hPlayArea.GetMargin();
                Rectangle xRect2;
                Rectangle xFlagRect2 = this.m_hPlayArea.Bounds;

                xRect2 = new Rectangle(xFlagRect2.Left+margin2,xFlagRect2.Top+margin2,xFlagRect2.Width-margin2*2,xFlagRect2.Height-margin2*2);
                hArgs.Graphics.FillRectangle(new SolidBrush(xScreenCol), xRect2);

                // The status message appears only once the overlay has fully faded in, after 2000
                // ms.
                if (this.m_iFailedTimer > 2000)
                    this.m_hStatusDisplay.Render(hArgs);
            }

            // Restores the clip, so the info list, help list and give-up controls can draw outside
            // the puzzle square.
            hArgs.Graphics.Clip = hPreviousClip;
            
            this.m_hInfoList.Render(hArgs);
            this.m_hHelpList.Render(hArgs);

            this.m_hButtonBox.Render(hArgs);
            this.m_hGiveUp.Render(hArgs);
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            // Mouse input reaches the tiles only in the two reveal states. Transitions and
            // wrong-answer animations ignore clicks.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL)
            {
                // A tile that already holds the mouse capture gets the event first. A drag keeps
                // following the cursor even when the cursor moves off the tile.
                for (int a = 0; a < this.m_haxButtons.Length; a++)
                {
                    if (this.m_haxButtons[a].Enabled == true && this.m_haxButtons[a].Captured==true)
                    {
                        this.m_haxButtons[a].HandleMouse(eType,hArgs);
                        return true;
                    }
                }

                // Without a captured tile, each enabled tile in turn is offered the event. The
                // first one that handles it stops the search.
                for (int a = 0; a < this.m_haxButtons.Length; a++)
                {
                    if (this.m_haxButtons[a].Enabled == true && this.m_haxButtons[a].HandleMouse(eType,hArgs)==true)
                    {
                        return true;
                        
                    }
                }

                return this.m_hGiveUp.HandleMouse(eType,hArgs);
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL)
            {
                // The bonus tiles follow the same capture-first, then hit-test order as the word
                // tiles.
                for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                {
                    if (this.m_haxBonusButtons[a].Enabled == true && this.m_haxBonusButtons[a].Captured==true)
                    {
                        this.m_haxBonusButtons[a].HandleMouse(eType, hArgs);
                        return true;
                    }
                }

                for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                {
                    if (this.m_haxBonusButtons[a].Enabled == true && this.m_haxBonusButtons[a].HandleMouse(eType, hArgs) == true)
                        return true;
                }

                return this.m_hGiveUp.HandleMouse(eType, hArgs); //No buttons were below the cursor so test the give-up button
            }
            else if (((this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_SUCCESS)||
                         (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS)||
                         (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_FAIL))
                         &&(eType==MOUSE_EVENT_TYPE.MOUSE_DOWN && this.m_xPuzzleRect.Contains(hArgs.X,hArgs.Y) && hArgs.Button==MouseButtons.Left))
            {
                this.m_bValidated = true;
            }
                        
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        public override void HandleTimer(int iInterval)
        {
            // The stage number from the game options selects the bonus answer during the bonus
            // transition.
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            // The elapsed clock runs only while the player can act. Reveal time goes to
            // TimeElapsed and bonus time goes to TimeBonus.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL ||
                this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL)
            {
                // Comparing whole seconds before and after the tick means the display is rewritten
                // and invalidated at most once per second.
                int iPrevTimer = this.m_iTimer / 1000;
                this.m_iTimer += iInterval;
                int iNewTimer = this.m_iTimer / 1000;

                if (iPrevTimer != iNewTimer)
                {
                    this.m_hInfoList.SetTextForElement(String.Format("{0:D2}:{1:D2}:{2:D2}",
                                            (iNewTimer/3600)%99, (iNewTimer/60)%60, iNewTimer%60), this.m_iTimeRef);
                    if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL)
                        this.m_hScore.TimeElapsed = iNewTimer;
                    else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL)
                        this.m_hScore.TimeBonus = iNewTimer;

                    Rectangle xRect = this.m_hInfoList.Bounds;
                    this.OnInvalidateArea(xRect);
                }

                this.m_hGiveUp.HandleTimer(iInterval); //Only Anagram states have the give up button
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_FAIL ||
                this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_SUCCESS ||
                this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS)
            {
                // m_iFailedTimer drives the end overlay fade in Render and the 2000 ms wait in the
                // finish checks.
                this.m_iFailedTimer += iInterval;

                Rectangle xRect = this.m_hPlayArea.Bounds;
                this.OnInvalidateArea(xRect);
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_TRANSITION)
            {
                // The word change must happen exactly once, on the tick that crosses 1000 ms. It
                // needs the timer to be under 1000 before the tick and at least 1000 after, which
                // is when the screen is fully white.
                bool bChangeWord = false;

                if (this.m_iTransitionTimer < 1000) //Still fading in before this tick
                    bChangeWord = true;

                this.m_iTransitionTimer += iInterval;

                bool bFadedIn = false;

                if (this.m_iTransitionTimer >= 1000) //The screen has now fully faded in
                    bFadedIn = true;

                Tiger_Layout_Options xLayoutOptions = Game_Data_System.GetLayoutOptions();

                if (xLayoutOptions == null)
                    throw new Tiger_Generic_Exception("Could not get layout options");

                // The check against the last word keeps m_iWord within the grid array. The final
                // word never enters TRANSITION, because OnNotifyCapture sends it to success or
                // bonus instead.
                if (bChangeWord == true && bFadedIn == true && this.m_iWord < this.m_iNumWords - 1)
                {
                    this.m_iWord++;
                    char[] acAnagram = this.m_hGame.GetAnagram(this.m_iWordStart + this.m_iWord).ToCharArray();

                    for (int a = 0; a < this.m_haxButtons.Length; a++)
                    {
                        // Each enabled tile of the solved word is copied into the static array
                        // with the fixed colour and made immovable, so it stays drawn in the row
                        // just completed.
                        if (this.m_haxButtons[a].Enabled == true)
                        {
                            Point xPos = this.m_haxButtons[a].GetPosition();
                            this.m_haxStaticButtons[this.m_iNumStaticButtons] = new Interface_Element_Button(this.m_haxButtons[a].Options, this);
                            Color xColor = xLayoutOptions.AnagramsFixedCol;
                            this.m_haxStaticButtons[this.m_iNumStaticButtons].Options.m_xColourRaised = xColor;
                            this.m_haxStaticButtons[this.m_iNumStaticButtons].SetPosition(xPos.X, xPos.Y);
                            this.m_haxStaticButtons[this.m_iNumStaticButtons].Moveable = false;
                            this.m_iNumStaticButtons++;
                        }

                        // The live tile is reset to its options, given the next word's letter and
                        // moved down one row (margin plus cell size). This keeps the tile row
                        // directly under the new current grid.
                        this.m_haxButtons[a].ResetFromOptions();
                        Tiger_Layout_Options xLayout = Game_Data_System.GetLayoutOptions();

                        if (xLayout == null)
                            throw new Tiger_Generic_Exception("Could not get layout options");

                        if (a < acAnagram.Length)
                            this.m_haxButtons[a].Options.m_hText = new String(acAnagram, a, 1).ToUpper();

                        this.m_haxButtons[a].Options.m_iPosY += (xLayout.MinMargin + this.m_iGridSpace);
                        // The tile is rebuilt from its changed options so the new text and
                        // position take effect. Tiles past the new word's length are disabled.
                        this.m_haxButtons[a] = new Interface_Element_Button(this.m_haxButtons[a].Options, this);

                        if (a < acAnagram.Length)
                            this.m_haxButtons[a].Enabled = true;
                        else
                            this.m_haxButtons[a].Enabled = false;

                    }

                    // Progress counts only words finished before the current one. For example,
                    // moving to word 2 of 5 shows 2*100/5 = 40%.
                    this.m_hInfoList.SetTextForElement(String.Format("{0}%", this.m_iWord * 100 / this.m_iNumWords), this.m_iPercentRef);
                    this.m_hScore.PercentOfStageCompleted = this.m_iWord * 100 / this.m_iNumWords;

                    Rectangle xRect = this.m_hInfoList.Bounds;
                    this.OnInvalidateArea(xRect);
                }

                // After the 2500 ms fade-out the player can drag again. The timer is not clamped
                // here because it is reset to 0 before the next transition.
                if (this.m_iTransitionTimer >= 2500)
                    this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_REVEAL;

                Rectangle xRect2 = this.m_hPlayArea.Bounds;
                this.OnInvalidateArea(xRect2);
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_TRANSITION)
            {
                // The bonus transition is clamped at 2500 ms, so tile positions never move past
                // their targets.
                this.m_iTransitionTimer += iInterval;
                bool bFinished = false;

                if (this.m_iTransitionTimer >= 2500)
                {
                    this.m_iTransitionTimer = 2500;
                    bFinished = true;
                }

                int iLength = m_hGame.GetBonusAnswer(xGameOptions.Stage - 1).Length;

                for (int a = 0; a < iLength; a++)
                {
                    int iPosX, iPosY;

                    // For the first 1000 ms, while the screen whitens, the tiles stay at their
                    // word positions. Over the next 1500 ms they move in a straight line to the
                    // bonus row. At 1750 ms they are half way, since 750/1500 = 0.5.
                    if (this.m_iTransitionTimer > 1000)
                    {
                        iPosX = (this.m_haxBonusButtonPos[a].X - this.m_haxBonusButtonStart[a].X) * (this.m_iTransitionTimer - 1000) / 1500 + this.m_haxBonusButtonStart[a].X;
                        iPosY = (this.m_haxBonusButtonPos[a].Y - this.m_haxBonusButtonStart[a].Y) * (this.m_iTransitionTimer - 1000) / 1500 + this.m_haxBonusButtonStart[a].Y;
                    }
                    else
                    {
                        iPosX = this.m_haxBonusButtonStart[a].X;
                        iPosY = this.m_haxBonusButtonStart[a].Y;
                    }

                    this.m_haxBonusButtons[a].SetPosition(iPosX, iPosY);
                }

                // At the end of the bonus transition the bonus tiles can be dragged into the bonus
                // grid.
                if (bFinished)
                    this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL;

                Rectangle xRect = this.m_hPlayArea.Bounds;
                this.OnInvalidateArea(xRect);
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_WRONG_BONUS ||
                     this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_WRONG_ANSWER)
            {
                // After a give-up, the enabled tiles slide over 2500 ms from where they stood to
                // their correct slots. At 1250 ms each tile is half way there.
                bool bFinished = false;

                this.m_iTransitionTimer += iInterval;

                if (this.m_iTransitionTimer >= 2500)
                {
                    this.m_iTransitionTimer = 2500;
                    bFinished = true;                    
                }

                Interface_Element_Button[] axButtons;

                // A word give-up moves the word tiles and a bonus give-up moves the bonus tiles.
                // Both use the start and target arrays filled in OnButtonToggle.
                if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_WRONG_ANSWER)
                    axButtons = this.m_haxButtons;
                else
                    axButtons = this.m_haxBonusButtons;

                for (int a = 0; a < axButtons.Length; a++)
                {
                    if (axButtons[a].Enabled == true)
                    {
                        int posX = (this.m_haxBonusButtonPos[a].X - this.m_haxBonusButtonStart[a].X) * this.m_iTransitionTimer / 2500 + this.m_haxBonusButtonStart[a].X;
                        int posY = (this.m_haxBonusButtonPos[a].Y - this.m_haxBonusButtonStart[a].Y) * this.m_iTransitionTimer / 2500 + this.m_haxBonusButtonStart[a].Y;
                        axButtons[a].SetPosition(posX, posY);
                    }
                }

                // When the slide ends, m_iFailedTimer restarts so the end overlay fades in from
                // zero. A word give-up leads to FAIL, and a bonus give-up leads to BONUS_SUCCESS
                // because the main words were already solved.
                if (bFinished)
                {
                    this.m_iFailedTimer = 0;

                    if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_WRONG_ANSWER)
                        this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_FAIL;
                    else
                        this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS;
                }

                Rectangle xRect = this.m_hPlayArea.Bounds;

                this.OnInvalidateArea(xRect);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            //Write a saving version number
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);
            // The version number written here must match the one LoadFromStream checks. Loading
            // only accepts version 0.
            int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 hSavedData = new SaveData_V0();

            // Array lengths and existence flags are saved first, so the loader knows how many
            // element records follow and which ones to expect.
            hSavedData.m_iNumGrids = this.m_haxGrids == null ? 0 : this.m_haxGrids.Length;
            hSavedData.m_iNumButtons = this.m_haxButtons == null ? 0 : this.m_haxButtons.Length;
            hSavedData.m_iNumStaticButtonsREF = this.m_haxStaticButtons == null ? 0 : this.m_haxStaticButtons.Length;
            hSavedData.m_bButtonBoxExists = this.m_hButtonBox != null;
            hSavedData.m_bGiveUpExists = this.m_hGiveUp != null;
            hSavedData.m_bBonusGridExists = this.m_hBonusGrid != null;
            hSavedData.m_haxBonusButtonPos = this.m_haxBonusButtonPos;
            hSavedData.m_haxBonusButtonStart = this.m_haxBonusButtonStart;
            hSavedData.m_iNumBonusButtons = this.m_haxBonusButtons == null ? 0 : this.m_haxBonusButtons.Length;
            hSavedData.m_haaiGridSquares = this.m_haaiGridSquares;
            hSavedData.m_haiBonusGridSquares = this.m_haiBonusGridSquares;
            hSavedData.m_iWordsRef = this.m_iWordsRef;
            hSavedData.m_iTransitionTimer = this.m_iTransitionTimer;
            hSavedData.m_iWord = this.m_iWord;
            hSavedData.m_eState = this.m_eState;
            hSavedData.m_iNumStaticButtons = this.m_iNumStaticButtons;
            hSavedData.m_iNumWords = this.m_iNumWords;
            hSavedData.m_iWordStart = this.m_iWordStart;
            hSavedData.m_iGridSpace = this.m_iGridSpace;
            hSavedData.m_iMarginX = this.m_iMarginX;
            hSavedData.m_iBonusStartX = this.m_iBonusStartX;
            hSavedData.m_iBonusStartY = this.m_iBonusStartY;
            hSavedData.m_eShowMe = this.m_eShowMe;

            // The plain fields are written as one serialized object, after the base class data and
            // the version number.
            hFormatter.Serialize(hStream,hSavedData);
            int iValue;

            // Element records follow in a fixed order: bonus grid, button box, give-up button,
            // bonus tiles, word tiles, grids, static tiles. LoadFromStream reads them back in the
            // same order.
            if (this.m_hBonusGrid != null)
            {
                if (!this.m_hBonusGrid.SaveToStream(hStream, hWriter, hFormatter))
                    bSuccess = false;
            }

            if (this.m_hButtonBox != null)
            {
                if (!this.m_hButtonBox.SaveToStream(hStream, hWriter, hFormatter))
                    bSuccess = false;
            }

            if (this.m_hGiveUp != null)
            {
                if (!this.m_hGiveUp.SaveToStream(hStream, hWriter, hFormatter))
                    bSuccess = false;
            }

            // Each array slot is preceded by a bool that says whether the slot holds an element,
            // so null slots are kept on reload.
            for (int a = 0; a < hSavedData.m_iNumBonusButtons; a++)
            {
                bool bExists = this.m_haxBonusButtons[a] != null;
                hWriter.Write(bExists);

                if (bExists)
                {
                    if (!this.m_haxBonusButtons[a].SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
            }

            for (int a = 0; a < hSavedData.m_iNumButtons; a++)
            {
                bool bExists = this.m_haxButtons[a] != null;
                hWriter.Write(bExists);

                if (bExists)
                {
                    if (!this.m_haxButtons[a].SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
            }

            for (int a = 0; a < hSavedData.m_iNumGrids; a++)
            {
                bool bExists = this.m_haxGrids[a] != null;
                hWriter.Write(bExists);

                if (bExists)
                {
                    if (!this.m_haxGrids[a].SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
            }

            // The whole static array is written up to its capacity, with null slots included.
            // m_iNumStaticButtons, saved above, says how many slots are in use.
            for (int a = 0; a < hSavedData.m_iNumStaticButtonsREF; a++)
            {
                bool bExists = this.m_haxStaticButtons[a] != null;
                hWriter.Write(bExists);

                if (bExists)
                {
                    if (!this.m_haxStaticButtons[a].SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
            }


            // A fixed marker closes the block, so the loader can check it read exactly as much as
            // was written.
            iValue = 0x3F69F37B; //End-of-block marker
            hWriter.Write(iValue);

            return bSuccess;

        }

        /// <summary>
        /// 
        /// </summary>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            //Read the save version
            bool bSuccess = base.LoadFromStream(hCurrentGame,hForm,hStream,hReader,hFormatter);

            // Reads the version written by SaveToStream. Any other version skips the data and
            // reports failure, though the end marker is still read.
            int iValue = hReader.ReadInt32();

            if (iValue == 0)
            {

                // The plain fields come back from the single serialized object, in the same stream
                // position where SaveToStream wrote them.
                SaveData_V0 hSavedData = (SaveData_V0)hFormatter.Deserialize(hStream);
                
                this.m_eShowMe=hSavedData.m_eShowMe;
                this.m_eState=hSavedData.m_eState;
                this.m_haaiGridSquares=hSavedData.m_haaiGridSquares;
                this.m_haiBonusGridSquares=hSavedData.m_haiBonusGridSquares;
                this.m_haxBonusButtonPos=hSavedData.m_haxBonusButtonPos;
                this.m_haxBonusButtonStart=hSavedData.m_haxBonusButtonStart;
                this.m_iBonusStartX=hSavedData.m_iBonusStartX;
                this.m_iBonusStartY=hSavedData.m_iBonusStartY;
                this.m_iGridSpace=hSavedData.m_iGridSpace;
                this.m_iMarginX=hSavedData.m_iMarginX;
                this.m_iNumStaticButtons=hSavedData.m_iNumStaticButtons;
                this.m_iNumWords=hSavedData.m_iNumWords;
                this.m_iTransitionTimer=hSavedData.m_iTransitionTimer;
                this.m_iWord=hSavedData.m_iWord;
                this.m_iWordsRef=hSavedData.m_iWordsRef;
                this.m_iWordStart=hSavedData.m_iWordStart;

                // All element references are cleared first, so an element that was not saved stays
                // null instead of keeping an object from before the load.
                this.m_hBonusGrid = null;
                this.m_hButtonBox = null;
                this.m_hGiveUp = null;
                this.m_haxBonusButtons = null;
                this.m_haxButtons = null;
                this.m_haxGrids = null;
                this.m_haxStaticButtons = null;
                
                // Each element is created empty and then fills itself from the stream. The order
                // below has to mirror the write order in SaveToStream exactly, or later reads go
                // out of step.
                if (hSavedData.m_bBonusGridExists)
                {
                    this.m_hBonusGrid = new Interface_Element_Capture_Grid();
                    if (!this.m_hBonusGrid.LoadFromStream(this, hStream, hReader, hFormatter))
                        bSuccess = false;
                }

                if (hSavedData.m_bButtonBoxExists)
                {
                    this.m_hButtonBox = new Interface_Element_Box();
                    if (!this.m_hButtonBox.LoadFromStream(this, hStream, hReader, hFormatter))
                        bSuccess = false;
                }

                if (hSavedData.m_bGiveUpExists)
                {
                    this.m_hGiveUp = new Interface_Element_Button();
                    if (!this.m_hGiveUp.LoadFromStream(this, hStream, hReader, hFormatter))
                        bSuccess = false;
                }

                // A count of zero leaves the array null, since SaveToStream writes zero both for a
                // null array and for an empty one.
                if (hSavedData.m_iNumBonusButtons > 0)
                {
                    this.m_haxBonusButtons = new Interface_Element_Button[hSavedData.m_iNumBonusButtons];

                    for (int a = 0; a < hSavedData.m_iNumBonusButtons; a++)
                    {
                        bool bExists = hReader.ReadBoolean();

                        if (bExists)
                        {
                            this.m_haxBonusButtons[a] = new Interface_Element_Button();
                            if (!this.m_haxBonusButtons[a].LoadFromStream(this, hStream, hReader, hFormatter))
                                bSuccess = false;
                        }
                        else
                            this.m_haxBonusButtons[a] = null;
                    }
                }

                if (hSavedData.m_iNumButtons > 0)
                {
                    this.m_haxButtons = new Interface_Element_Button[hSavedData.m_iNumButtons];

                    for (int a = 0; a < hSavedData.m_iNumButtons; a++)
                    {
                        bool bExists = hReader.ReadBoolean();

                        if (bExists)
                        {
                            this.m_haxButtons[a] = new Interface_Element_Button();
                            if (!this.m_haxButtons[a].LoadFromStream(this, hStream, hReader, hFormatter))
                                bSuccess = false;
                        }
                        else
                            this.m_haxButtons[a] = null;
                    }
                }

                if (hSavedData.m_iNumGrids > 0)
                {
                    this.m_haxGrids = new Interface_Element_Capture_Grid[hSavedData.m_iNumGrids];

                    for (int a = 0; a < hSavedData.m_iNumGrids; a++)
                    {
                        bool bExists = hReader.ReadBoolean();

                        if (bExists)
                        {
                            this.m_haxGrids[a] = new Interface_Element_Capture_Grid();
                            if (!this.m_haxGrids[a].LoadFromStream(this, hStream, hReader, hFormatter))
                                bSuccess = false;
                        }
                        else
                            this.m_haxGrids[a] = null;
                    }
                }

                if (hSavedData.m_iNumStaticButtonsREF > 0)
                {
                    this.m_haxStaticButtons = new Interface_Element_Button[hSavedData.m_iNumStaticButtonsREF];

                    for (int a = 0; a < hSavedData.m_iNumStaticButtonsREF; a++)
                    {
                        bool bExists = hReader.ReadBoolean();

                        if (bExists)
                        {
                            this.m_haxStaticButtons[a] = new Interface_Element_Button();
                            if (!this.m_haxStaticButtons[a].LoadFromStream(this, hStream, hReader, hFormatter))
                                bSuccess = false;
                        }
                        else
                            this.m_haxStaticButtons[a] = null;
                    }
                }
            }
            else
                bSuccess = false;


            // The game reference comes from the caller, not from the stream.
            this.m_hGame = (Tiger_Game_Anagrams)hCurrentGame;

            iValue = hReader.ReadInt32();

            // A missing or different end marker marks the load as failed. The method still returns
            // normally, so the caller decides what to do with the result.
            if (iValue != 0x3F69F37B) //End-of-block marker
                bSuccess = false;


            return bSuccess;
        }


        /// <summary>
        /// 
        /// </summary>
        public override void OnInvalidateArea(Rectangle xArea)
        {
            // Forwards every redraw request to the form, so only the given rectangle is repainted.
            this.m_hForm.Invalidate(xArea);
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public override void OnNotifyCapture(int iButtonID, bool bCapture)
        {
			int i;
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            // Capture changes on the give-up button (ID 1000) have nothing to do with grid slots.
            if (iButtonID == 1000) //The give up button
                return;

            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL)
            {
                // A release means a tile was dropped. The tile's top-left corner picks the grid
                // cell, and the drop only counts if that cell is empty.
                if (bCapture == false && iButtonID >= 0)
                {
					int iGridIndex;
					Rectangle xRect = this.m_haxButtons[iButtonID].Bounds;
                    iGridIndex = this.m_haxGrids[this.m_iWord].GetIndexForPosition(xRect.Left,xRect.Top);
						
                    // When the drop is off the grid or on a filled cell, the slot table is left
                    // alone and the tile is not snapped.
                    if (iGridIndex >= 0 && this.m_haaiGridSquares[this.m_iWord][iGridIndex] == -1)
                    {
                        // The slot records the tile ID and the tile snaps to the cell's position.
                        // The changed area is then invalidated before the grid is tested.
                        this.m_haaiGridSquares[this.m_iWord][iGridIndex] = iButtonID;
                        Point xGridPos = this.m_haxGrids[this.m_iWord].GetPositionForIndex(iGridIndex);
                        this.m_haxButtons[iButtonID].SetPosition(xGridPos.X, xGridPos.Y);

                        Rectangle xButRect = this.m_haxButtons[iButtonID].Bounds;
                        this.OnInvalidateArea(xButRect);

                        // TestGrid returns true only when every slot is filled and every letter
                        // matches the answer, so a full but wrong grid simply waits for more
                        // moves.
                        if (TestGrid())
                        {
                            Rectangle xInfoRect = this.m_hInfoList.Bounds;
                            this.m_hForm.Invalidate(xInfoRect);

                            // With more words to go, a word transition starts. HandleTimer
                            // advances m_iWord at the midpoint of that transition.
                            if (this.m_iWord < this.m_iNumWords - 1)
                            {
                                this.m_iTransitionTimer = 0;
                                this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_TRANSITION;
                            }
                            else
                            {
                                Tiger_Game_Options xNewGameOptions = Game_Data_System.GetGameOptions();

                                if (xNewGameOptions == null)
                                    throw new Tiger_Generic_Exception("Could not get game options");

                                // Solving the last word completes the stage for scoring. The
                                // percentage display shows all words done, for example 5*100/5 =
                                // 100%.
                                this.m_hScore.StagesCompleted = xNewGameOptions.Stage;
                                this.m_hScore.PercentOfStageCompleted = 0;
                                this.m_hInfoList.SetTextForElement(String.Format("{0}%", (this.m_iWord + 1) * 100 / this.m_iNumWords), this.m_iPercentRef);

                                // Without a bonus word the round ends in SUCCESS straight away.
                                // The timer reset starts the end overlay fade.
                                if (m_hGame.GetBonusAnswer(xNewGameOptions.Stage - 1) == null)
                                {
                                    this.m_iFailedTimer = 0;
                                    this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_SUCCESS;
                                    this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_SOLVED), this.m_iStatusRef);
                                }
                                else
                                {
                                    Tiger_Layout_Options xLayout = Game_Data_System.GetLayoutOptions();

                                    if (xLayout == null)
                                        throw new Tiger_Generic_Exception("Could not get layout options");

                                    this.m_iTransitionTimer = 0;

                                    int iBonusLen = m_hGame.GetBonusAnswer(xNewGameOptions.Stage - 1).Length;
                                    this.m_haxBonusButtonStart = new Point[iBonusLen];
                                    this.m_haxBonusButtonPos = new Point[iBonusLen];
                                    this.m_haxBonusButtons = new Interface_Element_Button[iBonusLen];

                                    // Bonus indices count letters across all words of the stage in
                                    // sequence. Each index picks one tile to reuse as a bonus
                                    // letter.
                                    int[] iIndices = m_hGame.GetBonusIndices(xNewGameOptions.Stage-1);

                                    //Set button positions
                                    for (i = 0; i < iBonusLen; i++)
                                    {
                                        int iLetter=0;
                                        // Walks the words, adding up their lengths, to find which
                                        // word holds the index. For lengths 4, 5 and 3 and index
                                        // 6, the walk passes word 0 (0 + 4 is not over 6) and
                                        // stops at word 1 with offset 6 - 4 = 2.
                                        for (int a = 0; a < this.m_iNumWords; a++)
                                        {
                                            int iLength = this.m_hGame.GetAnagram(this.m_iWordStart + a).Length;

                                            if (iLetter + iLength > iIndices[i])
                                            {
                                                int iIndex = iIndices[i] - iLetter;

                                                // Letters from earlier words are in the static
                                                // array, which was filled in the same sequence, so
                                                // the flat index reads it directly. A letter from
                                                // the last word is still a live tile, so its offset
                                                // within the word is used instead.
                                                if (this.m_iNumStaticButtons > iIndices[i])
                                                {
                                                    Point xOrigPos = this.m_haxStaticButtons[iIndices[i]].GetPosition();
                                                    this.m_haxBonusButtonStart[i] = xOrigPos;
                                                    Tiger_Button_Options xHoldOptions = new Tiger_Button_Options();
                                                    // Copies the source tile's options, then gives the
                                                    // copy the moveable colour, makes it draggable and
                                                    // numbers it by bonus position. The source tile is
                                                    // left unchanged.
                                                    xHoldOptions.op_Assign(this.m_haxStaticButtons[iIndices[i]].Options);
                                                    Color xCol = xLayout.AnagramsMoveableCol;
                                                    xHoldOptions.m_xColourRaised = xCol;
                                                    xHoldOptions.m_xColourLowered = xHoldOptions.m_xColourRaised;
                                                    xHoldOptions.m_bMoveable = true; //It really is moveable now
                                                    xHoldOptions.m_iButtonID = i;
                                                    this.m_haxBonusButtons[i] = new Interface_Element_Button(xHoldOptions, this);

                                                    this.m_haxBonusButtons[i].SetPosition(this.m_haxBonusButtonStart[i].X, this.m_haxBonusButtonStart[i].Y);
                                                }
                                                else
                                                {
                                                    Point xOrigPos = this.m_haxButtons[iIndex].GetPosition();
                                                    this.m_haxBonusButtonStart[i] = xOrigPos;
                                                    Tiger_Button_Options xHoldOptions = new Tiger_Button_Options();
                                                    xHoldOptions.op_Assign(this.m_haxButtons[iIndex].Options);
                                                    Color xCol = xLayout.AnagramsMoveableCol;
                                                    xHoldOptions.m_xColourRaised = xCol;
                                                    xHoldOptions.m_xColourLowered = xHoldOptions.m_xColourRaised;
                                                    xHoldOptions.m_bMoveable = true; //It really is moveable now
                                                    xHoldOptions.m_iButtonID = i;
                                                    this.m_haxBonusButtons[i] = new Interface_Element_Button(xHoldOptions, this);

                                                    this.m_haxBonusButtons[i].SetPosition(this.m_haxBonusButtonStart[i].X, this.m_haxBonusButtonStart[i].Y);
                                                }
                                                
                                                // The bonus tile's target is its slot in the bonus
                                                // row, using the bonus row origin set at the end of
                                                // NextRound.
                                                int iPositionX = this.m_iBonusStartX + (this.m_iGridSpace + this.m_iMarginX) * i;
                                                Point xPos = new Point(iPositionX, this.m_iBonusStartY);
                                                this.m_haxBonusButtonPos[i] = xPos;

                                                break;

                                            }

                                            iLetter += iLength;                                        
                                        }
                                    }

                                    // BONUS_TRANSITION starts with the timer at zero. HandleTimer
                                    // moves the tiles from their start points to the bonus row.
                                    this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_BONUS_TRANSITION;
                                }
                            }
                        }
                    }
                }
                else if (bCapture == true && iButtonID >= 0)
                {
                    // Picking a tile up clears whatever slot held its ID, so it can be dropped
                    // somewhere else.
                    for (int a = 0; a < this.m_haaiGridSquares[m_iWord].Length; a++)
                    {
                        if (this.m_haaiGridSquares[m_iWord][a] == iButtonID)
                            this.m_haaiGridSquares[m_iWord][a] = -1;
                    }
                }
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL)
            {
                if (bCapture == false && iButtonID >= 0)
                {
					int iGridIndex;
                    Rectangle xRect = this.m_haxBonusButtons[iButtonID].Bounds;
                    iGridIndex = this.m_hBonusGrid.GetIndexForPosition(xRect.Left,xRect.Top);
						
                    // Bonus drops use the same rule as word drops: the tile only snaps when the
                    // cell under its top-left corner is empty.
                    if (iGridIndex >= 0 && this.m_haiBonusGridSquares[iGridIndex] == -1)
                    {
                        this.m_haiBonusGridSquares[iGridIndex] = iButtonID;
                        Point xGridPos = this.m_hBonusGrid.GetPositionForIndex(iGridIndex);
                        this.m_haxBonusButtons[iButtonID].SetPosition(xGridPos.X, xGridPos.Y);

                        Rectangle xButRect = this.m_haxBonusButtons[iButtonID].Bounds;
                        this.OnInvalidateArea(xButRect);

                        // A correct bonus word sets BONUS_SUCCESS, restarts the overlay timer and
                        // adds one to the score's bonus count.
                        if (TestGrid())
                        {
                            this.m_iFailedTimer = 0;
                            this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS;

                            int iNumBonusCompleted = this.m_hScore.BonusesCompleted;
                            iNumBonusCompleted++;
                            this.m_hScore.BonusesCompleted = iNumBonusCompleted;

                            // On the final stage the status text differs, since no next stage
                            // follows.
                            if (xGameOptions.Stage == xGameOptions.Anagrams.NumStages)
                                this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_BONUS_SOLVED_COMPLETED), this.m_iStatusRef);
                            else
                                this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_BONUS_SOLVED), this.m_iStatusRef);

                            Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_OH_ONE_FOR_SURE);
                        }
                    }
                }
                else if (bCapture == true && iButtonID >= 0)
                {
                    // Picking up a bonus tile frees its bonus slot, the same way word tiles free
                    // their slots.
                    for (int a = 0; a < this.m_haiBonusGridSquares.Length; a++)
                    {
                        if (this.m_haiBonusGridSquares[a] == iButtonID)
                            this.m_haiBonusGridSquares[a] = -1;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            // Only the give-up button (ID 1000) does anything here. It works out where every tile
            // should go and starts the slide to the answer.
            if (iButtonID == 1000)
            {
                if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL)
                {
                    // The start and target arrays are indexed by tile, so they are sized to the
                    // word tile array. Each enabled tile's current position is the start of its
                    // slide.
                    this.m_haxBonusButtonStart = new Point[this.m_haxButtons.Length];
                    this.m_haxBonusButtonPos = new Point[this.m_haxButtons.Length];

                    for (int a = 0; a < this.m_haxButtons.Length; a++)
                    {
                        if (this.m_haxButtons[a].Enabled == true)
                        {
                            Point xHold = this.m_haxButtons[a].GetPosition();
                            this.m_haxBonusButtonStart[a] = xHold;
                               
                        }
                    }

                    // For each answer letter in turn, the first enabled tile with that letter that
                    // has not been assigned yet is chosen. This way repeated letters map to
                    // different tiles.
                    char[] acAnswer = m_hGame.GetAnswer(this.m_iWordStart + m_iWord).ToCharArray();
                    int[] aiInPlaceLetters = new int[m_haxButtons.Length];

                    for (int a = 0; a < this.m_haxButtons.Length; a++)
                    {
                        aiInPlaceLetters[a] = -1;
                    }

                    for (int a = 0; a < acAnswer.Length; a++)
                    {
                        int iFoundIndex = -1;
                        for (int b = 0; b < this.m_haxButtons.Length; b++)
                        {
                            if (aiInPlaceLetters[b]!=-1)
                                continue;

                            // Tile text is already upper case, so only the answer letter is
                            // upper-cased for the comparison.
                            if (this.m_haxButtons[b].Enabled == true && this.m_haxButtons[b].Options.m_hText.ToCharArray()[0] == Char.ToUpper(acAnswer[a]))
                            {
                                aiInPlaceLetters[b] = 0;
                                iFoundIndex = b;
                                break;
                            }
                        }

                        // The chosen tile's target is the grid cell for this answer position.
                        Point xPoint = this.m_haxGrids[this.m_iWord].GetPositionForIndex(a);
                        Point xHold = new Point(xPoint.X, xPoint.Y);
                        this.m_haxBonusButtonPos[iFoundIndex] = xHold;
                    }

                    this.m_iFailedTimer = 0;
                    this.m_iTransitionTimer = 0;
                    // WRONG_ANSWER plays the slide. HandleTimer then moves to FAIL, which in turn
                    // drives the failure overlay and IsFailed.
                    this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_WRONG_ANSWER;

                    if (xGameOptions.Stage == xGameOptions.Anagrams.NumStages)
                        this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_SOLVE_UNSUCCESSFUL_COMPLETED), this.m_iStatusRef);
                    else
                        this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_SOLVE_UNSUCCESSFUL), this.m_iStatusRef);

                    Rectangle xInfoRect = this.m_hPlayArea.Bounds;
                    this.OnInvalidateArea(xInfoRect);

                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_BUZZER);
                }
                else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL)
                {
                    // The bonus give-up does the same tile-to-slot matching against the bonus
                    // answer, using the bonus grid's cells as targets.
                    this.m_haxBonusButtonStart = new Point[this.m_haxBonusButtons.Length];
                    this.m_haxBonusButtonPos = new Point[this.m_haxBonusButtons.Length];

                    for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                    {
                        if (this.m_haxBonusButtons[a].Enabled == true)
                        {
                            Point xHold = this.m_haxBonusButtons[a].GetPosition();
                            this.m_haxBonusButtonStart[a] = xHold;
                        }
                    }

                    char[] acAnswer = m_hGame.GetBonusAnswer(xGameOptions.Stage - 1).ToCharArray();
                    int[] aiInPlaceLetters = new int[m_haxBonusButtons.Length];

                    for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                    {
                        aiInPlaceLetters[a] = -1;
                    }

                    for (int a = 0; a < acAnswer.Length; a++)
                    {
                        int iFoundIndex = -1;
                        for (int b = 0; b < this.m_haxBonusButtons.Length; b++)
                        {
                            if (aiInPlaceLetters[b]!=-1)
                                continue;

                            // Both sides are upper-cased, so case differences between tile text
                            // and answer do not stop a match.
                            if (this.m_haxBonusButtons[b].Enabled == true && Char.ToUpper(this.m_haxBonusButtons[b].Options.m_hText.ToCharArray()[0]) ==
                                Char.ToUpper(acAnswer[a]))
                            {
                                aiInPlaceLetters[b] = 0;
                                iFoundIndex = b;
                                break;
                            }
                        }

                        Point xPoint = this.m_hBonusGrid.GetPositionForIndex(a);
                        Point xHold = new Point(xPoint.X, xPoint.Y);
                        this.m_haxBonusButtonPos[iFoundIndex] = xHold;
                    }

                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_BUZZER);
                    this.m_iFailedTimer = 0;
                    this.m_iTransitionTimer = 0;
                    // WRONG_BONUS slides the bonus tiles into place and then ends in
                    // BONUS_SUCCESS. Giving up the bonus still ends the stage as passed.
                    this.m_eState = ANAGRAM_STATE.ANAGRAM_STATE_WRONG_BONUS;

                    if (xGameOptions.Stage == xGameOptions.Anagrams.NumStages)
                        this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_BONUS_UNSOLVED_COMPLETED), this.m_iStatusRef);
                    else
                        this.m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ANAGRAMS_BONUS_UNSOLVED), this.m_iStatusRef);

                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_OH_ONE_FOR_SURE);
                    Rectangle xInfoRect = this.m_hPlayArea.Bounds;
                    this.OnInvalidateArea(xInfoRect);
                }
                else
                    throw new Tiger_Generic_Exception("Shouldn't happen - state machine broken");
            }
            return;
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool IsStageFinished()
        {
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            // On the final stage this always returns false. IsFinished handles the end of the last
            // stage instead.
            if (xGameOptions.Stage == xGameOptions.Anagrams.NumStages)
                return false;

            // A stage counts as finished once the success overlay has run for at least 2000 ms and
            // the player has clicked inside the puzzle.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_SUCCESS ||
                this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS)
            if (this.m_iFailedTimer >= 2000 && this.m_bValidated == true)
                return true;

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool IsFinished()
        {
            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

            if (xGameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");

            // This is the last-stage counterpart of IsStageFinished, with the same success, 2000
            // ms and click conditions.
            if (xGameOptions.Stage != xGameOptions.Anagrams.NumStages)
                return false;

            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_SUCCESS ||
                this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_SUCCESS)
                if (this.m_iFailedTimer >= 2000 && this.m_bValidated == true)
                    return true;

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool IsFailed()
        {
            // Failure is only reported after more than 2000 ms of the FAIL overlay and a
            // confirming click.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_FAIL &&
                this.m_iFailedTimer > 2000 && this.m_bValidated == true)
                return true;

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        public override void GiveUp()
        {
            // Giving up by other means acts like pressing the give-up button, but only in the word
            // reveal state.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL)
            {
                this.OnButtonToggle(1000, true);
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        protected bool TestGrid()
        {
            // TestGrid runs after each drop and reads the slot table for the current state.
            if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_REVEAL)
            {
                for (int a = 0; a < this.m_haaiGridSquares[this.m_iWord].Length; a++)
                {
                    if (this.m_haaiGridSquares[this.m_iWord][a] == -1)
                        return false;
                }

                char[] acAnagram = m_hGame.GetAnagram(this.m_iWordStart + this.m_iWord).ToCharArray();
                char[] acAnswer = m_hGame.GetAnswer(this.m_iWordStart + this.m_iWord).ToCharArray();

                // Each slot's tile ID is also that tile's index in the scrambled word, so the
                // anagram letter at that index must equal the answer letter at the slot. This
                // comparison is case-sensitive.
                for (int a = 0; a < this.m_haaiGridSquares[this.m_iWord].Length; a++)
                {
                    int iIndex = this.m_haaiGridSquares[this.m_iWord][a];

                    if (acAnagram[iIndex] != acAnswer[a])
                        return false;
                }

                return true;
            }
            else if (this.m_eState == ANAGRAM_STATE.ANAGRAM_STATE_BONUS_REVEAL)
            {
                // Any empty bonus slot means the bonus is not complete yet.
                for (int a = 0; a < this.m_haiBonusGridSquares.Length; a++)
                {
                    if (this.m_haiBonusGridSquares[a] == -1)
                        return false;
                }

                Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();

                if (xGameOptions == null)
                    throw new Tiger_Generic_Exception("Could not get game options");

                char[] acEnteredLetters = new char[m_hGame.GetBonusAnswer(xGameOptions.Stage-1).Length];

                // Builds the entered word from the text of the tile in each bonus slot, taken in
                // slot order.
                for (int a = 0; a < this.m_haxBonusButtons.Length; a++)
                {
                    int iButtonID = this.m_haiBonusGridSquares[a];
                    acEnteredLetters[a] = (this.m_haxBonusButtons[iButtonID].Options.m_hText.ToCharArray())[0];
                }

                string arTemp = new String(acEnteredLetters);
                String arAnswer = m_hGame.GetBonusAnswer(xGameOptions.Stage-1).ToUpper();
                // Compares the entered word with the upper-cased bonus answer. Only an exact match
                // counts as solved.
                return (String.Compare(arTemp,arAnswer) == 0);
            }
            else
                throw new Tiger_Generic_Exception("Unrecognised state for TestGrid");
        }

        /// <summary>
        /// 
        /// </summary>
        protected void CreateGiveUpButton(System.Drawing.Graphics hGraphics)
        {
            // Must run after the help list has been sized, because the button box is placed right
            // under its Bounds.
            Tiger_Layout_Options xLayout = Game_Data_System.GetLayoutOptions();

            if (xLayout == null)
                throw new Tiger_Generic_Exception("Could not get layout options");

            int space = xLayout.MinMargin;

            Rectangle xHelpRect = this.m_hHelpList.Bounds;

            // The box is three quarters of the help list's height and sits one margin below it.
            int height = xHelpRect.Height * 3 / 4;

            Rectangle xRect = new Rectangle(xHelpRect.Left,xHelpRect.Bottom+space,xHelpRect.Width,height);
                
            this.m_hButtonBox = new Interface_Element_Box(xRect.Left,xRect.Top,xRect.Width,xRect.Height,TIGER_SURROUND_STYLE.SURROUND_STYLE_RECESSED, xLayout.BoardColour);

            int fontSize = this.m_xBoardRect.Width * 50 / 1000;

            // The button is 80% of the box width. It gets the box centre as its position and ID
            // 1000, which the other handlers check for.
            int buttonWidth = xRect.Width * 8/10;
            int posX = xRect.Left + xRect.Width / 2;
            int posY = xRect.Top + xRect.Height / 2;

            Tiger_Button_Options xButton = new Tiger_Button_Options(null, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GIVE_UP),
                xLayout.ButtonFontName, xLayout.BoardFontColour, 8, fontSize, 80,
                false, posX,posY,
                    buttonWidth, fontSize, 0, 18,
                    1000, TIGER_BUTTON_STYLE.BUTTON_STYLE_RECESSED, TIGER_BUTTON_STYLE.BUTTON_STYLE_RECESSED,
                    TIGER_BUTTON_STYLE.BUTTON_STYLE_RECESSED, true, true, false, true, xLayout.ButtonDefaultColour, xLayout.ButtonSelectedColour);

            this.m_hGiveUp = new Interface_Element_Button(xButton, this);
        }

        /// <summary>
        /// The Serializable attribute is needed so the IFormatter in SaveToStream and
        /// LoadFromStream can write and read this object.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            /// <summary>
            /// The element counts and existence flags tell LoadFromStream how many element records
            /// follow the serialized object and which of them are present.
            /// </summary>
            public int m_iNumGrids;
            public int m_iNumButtons;
            public int m_iNumStaticButtonsREF;
            public bool m_bButtonBoxExists;
            public bool m_bGiveUpExists;
            public bool m_bBonusGridExists;
            public Point[] m_haxBonusButtonPos;
            public Point[] m_haxBonusButtonStart;
            public int m_iNumBonusButtons;
            public int[][] m_haaiGridSquares;
            public int[] m_haiBonusGridSquares;
            public int m_iWordsRef;
            public int m_iTransitionTimer;
            public int m_iWord;
            public ANAGRAM_STATE m_eState;
            public int m_iNumStaticButtons;
            public int m_iNumWords;
            public int m_iWordStart;
            public int m_iGridSpace;
            public int m_iMarginX;
            public int m_iBonusStartX;
            public int m_iBonusStartY;
            public ANAGRAM_STATE m_eShowMe;
        }

    }
}
