/*
 * Runs the on-screen codewords puzzle: a numbered letter grid, a two-row key of code numbers with
 * the letter guessed for each, and a two-column index of letters that are crossed out once
 * decoded, next to an info panel showing elapsed time and error count. Initialise computes the
 * layout rectangles and draws the static cell backgrounds into three bitmaps. Render paints those
 * bitmaps and then overlays the changing numbers, letters, cursor, penalty text and end-of-game
 * tint. HandleMouse chooses a code to edit from a grid or key click, HandleKey writes or clears
 * that code's letter through the game's play grid, and HandleTimer advances the clock, blinks the
 * cursor, fades the penalty and clears wrong letters when the penalty ends. SaveToStream and
 * LoadFromStream write and read this state in one fixed order and accept two save-data layouts.
 */
namespace BrainTrainer
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Xml.Xsl;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.IO;


    /// <summary>
    /// Fills in inherited interface state (timers, board rectangles, info and help lists, score)
    /// for a codewords game. Initialise must run before Render or any input handler, because they
    /// all read the rectangles, bitmaps and m_hGame it sets.
    /// </summary>
    class Tiger_Codewords_Interface : Tiger_Interface
    {
        /// <summary>
        /// Save-data layout for records tagged 0. It is only read, in LoadFromStream; SaveToStream
        /// always writes SaveData_V1. It has no index rectangle, no index border flag and no error
        /// code.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// Each Exists flag records whether that element object was non-null at save time, and
            /// therefore whether its own record follows in the stream. A flag that disagrees with
            /// the stream contents misaligns every later read.
            /// </summary>
            public Boolean m_bGridBorderExists;
            public Boolean m_bKeyBorderExists;
            public Boolean m_bPenaltyListExists;

            /// <summary>
            /// Length of the button array at save time; that many button records follow the element
            /// records.
            /// </summary>
            public int m_iNumButtons;

            // bounding rectangle for the grid elements
            public Rectangle m_xGridRect;

            // bounding rectangle for the key elements
            public Rectangle m_xKeyRect;

            // bounding rectangle for the index
            public Rectangle m_xIndexRect;

            // bounding rectangle for flashing cursor
            public Rectangle m_xCursorRect;

            // id for the number of errors text control
            public int m_iErrorRef;

            // id for the penalty text control
            public int m_iPenaltyRef;

            // time remaining for penalty color
            public int m_iPenaltyTimer;

            // size of the grid
            public int m_iSizeX;
            /// <summary>
            /// Grid height in cells; Initialise always makes it equal to m_iSizeX.
            /// </summary>
            public int m_iSizeY;

            // number of codes in the grid
            public int m_iNumCodes;

            // size of each cell
            public int m_iCellSize;

            // size of the font for each cell
            public int m_iGridFontSize;

            // size of the font for the character name list
            public int m_iKeyFontSize;

            // number of cells along the key 
            public int m_iKeyCellsX;

            // number of errors made
            public int m_iErrors;

            // are we taking input?
            public Boolean m_bInput;

            // grid cell that was selected to input
            public int m_iSelectedGridCell;

            // key cell that was selected to input
            public int m_iSelectedKeyCell;

            // code that we are updating
            public int m_iCodeToHide;

            // time that the cursor last flashed
            public int m_iCursorBlinkTime;

            // cursor is showing
            public Boolean m_bCursorBlink;

        }

        /// <summary>
        /// Current save-data layout, tagged 1. Compared with SaveData_V0 it adds the index border
        /// flag, the index rectangle and m_iErrorCode. Fields are copied one by one in SaveToStream
        /// and in both load cases, so a new field needs all three places updated.
        /// </summary>
        [Serializable]
        private class SaveData_V1
        {
            // these track whether the border handles are actually valid
            public Boolean m_bGridBorderExists;
            /// <summary>
            /// When true, an Interface_Element_Box record for the index follows the key border
            /// record in the stream.
            /// </summary>
            public Boolean m_bKeyBorderExists;
            public Boolean m_bIndexBorderExists;
            public Boolean m_bPenaltyListExists;

            /// <summary>
            /// Written so the loader can allocate the button array before reading each button
            /// record in order.
            /// </summary>
            public int m_iNumButtons;

            // bounding rectangle for the grid elements
            public Rectangle m_xGridRect;

            // bounding rectangle for the key elements
            public Rectangle m_xKeyRect;

            // bounding rectangle for the index
            public Rectangle m_xIndexRect;

            // bounding rectangle for flashing cursor
            public Rectangle m_xCursorRect;

            // id for the number of errors text control
            public int m_iErrorRef;

            // last error made so that we can correct after penalties
            public int m_iErrorCode;

            // id for the penalty text control
            public int m_iPenaltyRef;

            // time remaining for penalty color
            public int m_iPenaltyTimer;

            // size of the grid
            public int m_iSizeX;
            /// <summary>
            /// Copied straight into m_iSizeY, which bounds the row loops in rendering, hit testing
            /// and the penalty sweep.
            /// </summary>
            public int m_iSizeY;

            // number of codes in the grid
            public int m_iNumCodes;

            // size of each cell
            public int m_iCellSize;

            // size of the font for each cell
            public int m_iGridFontSize;

            // size of the font for the character name list
            public int m_iKeyFontSize;

            // number of cells along the key 
            public int m_iKeyCellsX;

            // number of errors made
            public int m_iErrors;

            // are we taking input?
            public Boolean m_bInput;

            // grid cell that was selected to input
            public int m_iSelectedGridCell;

            // key cell that was selected to input
            public int m_iSelectedKeyCell;

            // code that we are updating
            public int m_iCodeToHide;

            // time that the cursor last flashed
            public int m_iCursorBlinkTime;

            // cursor is showing
            public Boolean m_bCursorBlink;

        }

        /// <summary>
        /// Pointer to the game since it will already have created it
        /// </summary>
        protected Tiger_Game_Codewords m_hGame;
        
        /// <summary>
        /// Background for the grid area
        /// </summary>
        protected Interface_Element_Box m_hGridBorder;

        /// <summary>
        /// Background for the key
        /// </summary>
        protected Interface_Element_Box m_hKeyBorder;

        /// <summary>
        /// Background for the index
        /// </summary>
        protected Interface_Element_Box m_hIndexBorder;

        /// <summary>
        /// Penalty box for bad answer
        /// </summary>
        protected Interface_Element_Dynamic_Text m_hPenaltyList;

        /// <summary>
        /// All buttons handled by the interface
        /// </summary>
        protected Interface_Element_Button[] m_haxButtons;

        /// <summary>
        /// bounding rectangle for the grid elements
        /// </summary>
        protected Rectangle m_xGridRect;

        /// <summary>
        /// bounding rectangle for the key elements
        /// </summary>
        protected Rectangle m_xKeyRect;

        /// <summary>
        /// bounding rectangle for the index
        /// </summary>
        protected Rectangle m_xIndexRect;

        /// <summary>
        /// bounding rectangle for flashing cursor
        /// </summary>
        protected Rectangle m_xCursorRect;

        /// <summary>
        /// bitmap of the grid that is the grid
        /// </summary>
        protected Bitmap m_hGrid;

        /// <summary>
        /// bitmap of the key containing the codes that they can select
        /// </summary>
        protected Bitmap m_hKey;

        // bitmap of the index that will store what codes have been decoded
        protected Bitmap m_hIndex;

        /// <summary>
        /// id for the number of errors
        /// </summary>
        protected int m_iErrorRef;

        /// <summary>
        /// id for the penalty list container
        /// </summary>
        protected int m_iPenaltyRef;

        /// <summary>
        /// Code number of the latest wrong letter, or -1 when there is none. HandleKey sets it on a
        /// wrong letter and resets it on a correct one, and it is carried through saves.
        /// </summary>
        protected int m_iErrorCode;

        /// <summary>
        /// length of time to display the penalty
        /// </summary>
        protected int m_iPenaltyTimer;

        /// <summary>
        /// size of the grid
        /// </summary>
        protected int m_iSizeX;
        /// <summary>
        /// Grid cell numbers such as m_iSelectedGridCell are row-major: ix + iy * m_iSizeX.
        /// </summary>
        protected int m_iSizeY;

        /// <summary>
        /// number of codes in the grid
        /// </summary>
        protected int m_iNumCodes;

        /// <summary>
        /// size of each cell
        /// </summary>
        protected int m_iCellSize;

        /// <summary>
        /// font size for the grid
        /// </summary>
        protected int m_iGridFontSize;

        /// <summary>
        /// font size for the key
        /// </summary>
        protected int m_iKeyFontSize;

        /// <summary>
        /// number of cells along
        /// </summary>
        protected int m_iKeyCellsX;

        /// <summary>
        /// number of errors
        /// </summary>
        protected int m_iErrors;

        /// <summary>
        /// Take input from the grid or key?
        /// </summary>
        protected Boolean m_bInput;

        /// <summary>
        /// Selected grid cell for input
        /// </summary>
        protected int m_iSelectedGridCell;

        /// <summary>
        /// selected key cell for input
        /// </summary>
        protected int m_iSelectedKeyCell;

        /// <summary>
        /// the code that is being selected to change
        /// </summary>
        protected int m_iCodeToHide;

        /// <summary>
        /// last blink 
        /// </summary>
        protected int m_iCursorBlinkTime;

        /// <summary>
        /// cursor is showing
        /// </summary>
        protected Boolean m_bCursorBlink;

        /// <summary>
        /// Constructor
        /// </summary>
        public Tiger_Codewords_Interface()
        {
        }

        /// <summary>
        /// Initialises objects for this interface
        /// Using game options, create the board
        /// </summary>
        /// <param name="currentGame">Game being played right now</param>
        /// <param name="form">Form that is being used for output</param>
        /// <param name="display">Area of the form we are using for the interface</param>
        /// <param name="graphics">Graphics object for output</param>
        public override void Initialise(Tiger_Game currentGame, MainForm form, DisplayData display, Graphics graphics)
        {
            // Base initialisation runs before anything here reads or resets the inherited state.
            base.Initialise(currentGame, form, display, graphics);

            // The cast throws InvalidCastException if the game is not a Tiger_Game_Codewords, so
            // this interface only works with that game type.
            m_hGame = (Tiger_Game_Codewords)currentGame;


            // Both option sets are required; a missing one stops set-up with an exception instead
            // of laying out with defaults.
            Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
            if (hGameOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }


            // The grid is square: this single option gives both m_iSizeX and m_iSizeY.
            int size = hGameOptions.Codewords.Size;

            int numberClues = hGameOptions.Codewords.Clues;
            // Clue cells are revealed on the game's play grid before layout, so the first paint
            // already shows them.
            m_hGame.GetPlayGrid().RevealNCells(numberClues);

            // Clears the penalty countdown, the end-of-game fade timer, the play clock and the
            // finished flag, so the clock display and fade start from zero.
            m_iPenaltyTimer = 0;
            m_iFailedTimer = 0;
            m_iTimer = 0;
            m_bFinished = false;
            // Number of distinct codes. It sets the key and index sizes and the range of code
            // numbers, 1 to m_iNumCodes, that the key shows.
            m_iNumCodes = m_hGame.GetPlayGrid().NumCodes;

            // size of the playarea depends on the size of the grid
            m_iSizeX = size;
            m_iSizeY = size;

            // -1 means nothing is selected. These stay -1 until a click in HandleMouse picks a
            // grid cell or a key cell.
            m_iSelectedKeyCell = -1;
            m_iSelectedGridCell = -1;
            m_iCodeToHide = -1;

            m_bCursorBlink = false;

            // m_bValidated is the click-to-continue flag that IsFinished and IsFailed require, so
            // it starts false for every new puzzle.
            m_iErrors = 0;
            m_iErrorCode = -1;
            m_bValidated = false;

            m_hIndex = null;

            // The board is the client area inset by MinMargin on every side. For example, an
            // 800x600 client area with a 10-pixel margin gives a 780x580 board at (10,10).
            int globalposx = hOptions.MinMargin;
            int globalposy = hOptions.MinMargin;

            int globalsizex = display.ClientRect.Width - globalposx * 2;
            int globalsizey = display.ClientRect.Height - globalposy * 2;

            // The puzzle area is a square whose side is the board's shorter dimension (580 in that
            // example). It is anchored at the board's top-left, so the leftover width on the right
            // holds the info and help panels.
            int playSize = globalsizex < globalsizey ? globalsizex : globalsizey;

            Rectangle boardRect = new Rectangle(display.ClientRect.Left + globalposx,
                                     display.ClientRect.Top + globalposy,
                                     globalsizex,
                                     globalsizey);

            m_xBoardRect = boardRect;

            Rectangle playRect = new Rectangle(m_xBoardRect.X, m_xBoardRect.Y,
                                   playSize, playSize);

            m_xPuzzleRect = playRect;

            // surrounding box to play area
            Color playColour = hOptions.BoardColour;
            // The rounded play-area box supplies the inner margin (posx, posy) used to inset the
            // interior rectangle below.
            m_hPlayArea = new Interface_Element_Box(m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_ROUNDED, playColour);

            int posx = m_hPlayArea.GetMargin();
            int posy = m_hPlayArea.GetMargin();


            // work out area for interior grids

            Rectangle intRect = new Rectangle(m_xPuzzleRect.Left + posx,
                                     m_xPuzzleRect.Top + posy,
                                     m_xPuzzleRect.Width - posx * 2,
                                     m_xPuzzleRect.Height - posy * 2);

            // m_xIntRect is where the grid, key and index are fitted. It is also the area tinted
            // at game end, the click target for continuing, and the area repainted after each
            // input change.
            m_xIntRect = intRect;

            // The key holds codes in two rows, so each row needs half the codes rounded up. For
            // example, 26 codes and 25 codes both give 13 columns; with 25 codes one slot stays
            // empty.
            m_iKeyCellsX = (m_iNumCodes + 1) / 2;
            // Horizontal room is reserved for at least the grid width, so the cell size suits
            // whichever of grid and key is wider. Four extra cells leave space for the index and
            // spacing.
            int KeyCellsX = m_iKeyCellsX < size ? size : m_iKeyCellsX;

            // The vertical budget is the grid rows plus four cells, covering the key's two rows
            // with their number bands and gaps.
            int totalCellsX = KeyCellsX + 4; // includes border/space
            int cocellsY = size + 4;

            // Pixels taken by the lines between cells plus the rectangle margin on both sides. For
            // example, size 13 with 2-pixel lines and a margin of 3 gives 24 + 6 = 30.
            int spaceSize = hOptions.CodewordsGridThickness * (size - 1) + Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE) * 2;

            // Each axis gets its own per-cell share of the interior. For example, a 560-pixel-high
            // interior with posy 10 and spaceSize 30 gives (560 - 50) / 17 = 30 for a 13-cell
            // grid.
            int cellSizeY = (m_xIntRect.Height - (posy * 2 + spaceSize)) / cocellsY;
            int cellSizeX = (m_xIntRect.Width - (posx * 2 + spaceSize)) / totalCellsX;

            // index census is much bigger than other cells
            int indexSize = cellSizeX * 4 / 3;

            // The smaller share wins so everything fits in both directions; cellSizeY 30 and
            // cellSizeX 32 give 30-pixel cells.
            int cellSize = cellSizeY > cellSizeX ? cellSizeX : cellSizeY;
            m_iCellSize = cellSize;

            // The grid bitmap is cells plus lines plus margins, and it is square because both axes
            // use the same size.
            int sizex = m_iCellSize * size + spaceSize;
            int sizey = m_iCellSize * size + spaceSize;

            // The grid is shifted right from the interior's left edge by indexSize, one third more
            // than the horizontal cell share; cellSizeX 30 gives 40 pixels.
            int offsetx = m_xIntRect.Left + indexSize;
            int offsety = m_xIntRect.Top + posy;

            // Order matters here. MakeGridBitmap sets m_xGridRect, which MakeKeyBitmap and
            // MakeIndexBitmap use to place themselves, and CalculateGridFontSize needs m_iCellSize
            // from above.
            MakeGridBitmap(offsetx, offsety, sizex, sizey);
            CalculateGridFontSize(graphics);

            MakeKeyBitmap();

            MakeIndexBitmap();

            // borders
            Color border;

            // Each border box is built over the rectangle its bitmap occupies and uses the
            // transparent option colour. The grid's box is one pixel shorter than the grid bitmap.
            border = hOptions.Transparent;
            m_hGridBorder = new Interface_Element_Box(offsetx, offsety, sizex, sizey - 1, TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE, border);
            border = hOptions.Transparent;
            m_hKeyBorder = new Interface_Element_Box(m_xKeyRect.Left, m_xKeyRect.Top, m_xKeyRect.Width, m_xKeyRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE, border);
            border = hOptions.Transparent;
            m_hIndexBorder = new Interface_Element_Box(m_xIndexRect.Left, m_xIndexRect.Top, m_xIndexRect.Width, m_xIndexRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE, border);

            // calculate font size        
            int listFontSize = (m_xBoardRect.Width * 50) / 1000;


            // listFontSize above is 5% of the board width, giving 40 for an 800-pixel board. The
            // info panel takes the board width beyond the square puzzle and one margin; for
            // example, 780 - (580 + 10) = 190.
            Size boardSize = m_xBoardRect.Size;
            Size playSizeRect = m_xPuzzleRect.Size;
            Size rightArea = new Size(boardSize.Width - (playSizeRect.Width + globalposx), boardSize.Height);

            Rectangle xInfo = new Rectangle(m_xPuzzleRect.Right + globalposx,
                                     m_xPuzzleRect.Top,
                                     rightArea.Width,
                                     boardSize.Height);

            // list area
            Color listBackCol = hOptions.BoardColour;
            // AddText returns an element id. Ids are kept only for values that change (m_iTimeRef,
            // m_iErrorRef), so HandleTimer and HandleKey can replace that text later.
            m_hInfoList = new Interface_Element_Dynamic_Text(xInfo.X, xInfo.Y, xInfo.Size.Width, xInfo.Size.Height,
                                                    hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_ROUNDED, listBackCol, 1);

            Color fontCol;
            // insert content

            fontCol = hOptions.BoardFontColour;
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TIME),
                                hOptions.InterfaceFontName, fontCol,
                                listFontSize, 60, 18, 0);

            fontCol = hOptions.BoardFontColour;
            m_iTimeRef = m_hInfoList.AddText("00:00:00",
                                             hOptions.InterfaceFontName, fontCol,
                                             listFontSize, 60, 18, 1);

            Color lineColour = hOptions.BorderColour;
            m_hInfoList.AddSectionBoundary(hOptions.BorderThickness, lineColour);

            fontCol = hOptions.BoardFontColour;
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_ERRORS),
                                hOptions.InterfaceFontName, fontCol,
                                listFontSize, 60, 18, 0);

            fontCol = hOptions.BoardFontColour;
            // The error count starts at zero; HandleKey rewrites this element through m_iErrorRef.
            m_iErrorRef = m_hInfoList.AddText(string.Format("0",new object[] { }),
                                              hOptions.InterfaceFontName, fontCol,
                                              listFontSize, 60, 18, 1);

            // resize elements based on fontsize
            m_hInfoList.SizeElements(graphics);

            // get final size
            Rectangle listBounds = m_hInfoList.Bounds;


            // recalculate areas based on list size
            Rectangle instructionsRect = new Rectangle(xInfo.Left,
                                     xInfo.Top,
                                     xInfo.Width,
                                     listBounds.Height);

            // The help panel starts below the info list's measured height plus the play margin and
            // takes the rest of the board height. For that reason SizeElements must run on the
            // info list first.
            Rectangle giveUpRect = new Rectangle(xInfo.Left,
                                    instructionsRect.Bottom + posy,
                                    xInfo.Width,
                                    m_xBoardRect.Height - (instructionsRect.Height + posy));


            // list area
            Color textBackCol = hOptions.BoardColour;
            // The help lines never change, so their element ids are not kept.
            m_hHelpList = new Interface_Element_Dynamic_Text(giveUpRect.X, giveUpRect.Y, giveUpRect.Width, giveUpRect.Height,
                                                    hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_ROUNDED, textBackCol, 1);

            // insert content
            fontCol = hOptions.BoardFontColour;
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_HELP),
                                hOptions.InterfaceFontName, fontCol,
                                listFontSize, 80, 18, 0);

            fontCol = hOptions.BoardFontColour;
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_HELP_LINE_I),
                                hOptions.InterfaceFontName, fontCol,
                                listFontSize, 80, 10, 1);

            fontCol = hOptions.BoardFontColour;
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_HELP_LINE_II),
                                                            hOptions.InterfaceFontName, fontCol,
                                                            listFontSize, 80, 10, 1);

            // resize elements based on fontsize
            m_hHelpList.SizeElements(graphics);

            // get final size
            Rectangle giveUpBounds = m_hHelpList.Bounds;

            // give up button
            CreateGiveUpButton(graphics, 100, giveUpBounds, listFontSize);


            int successFont = (m_xBoardRect.Width * 100) / 1000;
            int smallFont = (m_xBoardRect.Width * 20) / 1000;

            // success list
            string successText = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SUCCESS);

            Color bgColour = hOptions.BoardColour;
            // The success and failure panels share one rectangle, the middle three fifths of the
            // puzzle's lower half; Render shows at most one of them.
            m_hSuccess = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + (m_xPuzzleRect.Width / 5), m_xPuzzleRect.Top + (m_xPuzzleRect.Height / 2), (m_xPuzzleRect.Width * 3) / 5, (m_xPuzzleRect.Height / 2),
                                                            hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_ROUNDED, bgColour, 2);

            Color fontColour = hOptions.BoardFontColour;
            m_hSuccess.AddText(successText,
                                hOptions.InterfaceFontName, fontColour,
                                successFont, 90, 16, 0);

            fontColour = hOptions.BoardFontColour;
            m_hSuccess.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SUCCESS_II),
                                hOptions.InterfaceFontName, fontColour,
                                smallFont, 90, 18, 1);


            // failure list
            bgColour = hOptions.BoardColour;
            m_hFailure = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + (m_xPuzzleRect.Width / 5), m_xPuzzleRect.Top + (m_xPuzzleRect.Height / 2),
                                                            (m_xPuzzleRect.Width * 3) / 5, (m_xPuzzleRect.Height / 2),
                                                            hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_ROUNDED, bgColour, 2);

            fontColour = hOptions.BoardFontColour;
            m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_FAILURE),
                    hOptions.InterfaceFontName, fontColour,
                    successFont, 90, 16, 0);

            fontColour = hOptions.BoardFontColour;
            // The failure panel reuses the success panel's second text line.
            m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SUCCESS_II),
                             hOptions.InterfaceFontName, fontColour,
                             smallFont, 90, 18, 1);

            // penalty list
            bgColour = hOptions.Transparent;
            // The penalty text spans the board's lower half with no surround. Render recolours it
            // each frame to fade it out.
            m_hPenaltyList = new Interface_Element_Dynamic_Text(m_xBoardRect.Left + posx, m_xBoardRect.Top + m_xBoardRect.Height / 2, m_xBoardRect.Width - posx * 2, m_xBoardRect.Height / 2,
                                                            hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_NONE, bgColour, 2);

            fontColour = hOptions.GridPenaltyCol;
            // The penalty text is formatted with 30, matching the 30000 ms that HandleKey adds to
            // the clock for a wrong letter. m_iPenaltyRef lets Render recolour this element.
            m_iPenaltyRef = m_hPenaltyList.AddText(string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_PENALTY), 30),
                   hOptions.BoardFontName, fontColour,
                   successFont, 90, 16, 0);
        }

        /// <summary>
        /// set global status
        /// </summary>
        public override void Shutdown()
        {
            // The form cursor is reset because HandleMouse may have left the I-beam set.
            base.Shutdown();

            m_hForm.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Render to the supplied graphics object
        /// </summary>
        /// <param name="args">Paint event specifying rendering surface</param>
        /// <param name="display">Area of the form which is available</param>
        public override void Render(PaintEventArgs args, DisplayData display)
        {
            base.Render(args, display);

            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // common constituents
            m_hInfoList.Render(args);
            m_hHelpList.Render(args);

            // The panels and play-area box are painted first, so the grid, key and index paint
            // over the box.
            m_hPlayArea.Render(args);

            // RenderGrid and RenderKey store m_xCursorRect whenever they draw the cursor;
            // HandleTimer later invalidates that rectangle to blink it.
            RenderGrid(args);
            RenderKey(args);
            RenderIndex(args);

            // The penalty text is drawn only while its countdown runs. It keeps full colour for
            // the first 750 ms of the 1500 ms penalty, then its alpha falls linearly; for example,
            // 375 ms left gives 375 * 255 / 750 = 127.
            if (m_iPenaltyTimer > 0)
            {
                Color col;
                if (m_iPenaltyTimer > 750)
                {
                    col = hOptions.GridPenaltyCol;
                    m_hPenaltyList.SetColourForElement(col, m_iPenaltyRef);
                }
                else
                {
                    int timer = (m_iPenaltyTimer * 255 / 750);
                    col = Color.FromArgb(timer, hOptions.GridPenaltyCol.R, hOptions.GridPenaltyCol.G, hOptions.GridPenaltyCol.B);
                    m_hPenaltyList.SetColourForElement(col, m_iPenaltyRef);
                }

                m_hPenaltyList.Render(args);
            }

            // End-of-game overlay: the interior is tinted with the failure or success blend
            // colour, fading in over 2000 ms of m_iFailedTimer.
            if (m_bFinished || m_bFailed)
            {
                Tiger_Layout_Options hOptions2 = Game_Data_System.GetLayoutOptions();
                if (hOptions2 == null)
                {
                    throw new Tiger_Generic_Exception("Could not get layout options");
                }

                // Tint alpha is capped at 160 out of 255.
                int maxAlpha = 160;

                float blend;
                // Progress is elapsed / 2000, clamped at 1, so 1000 ms gives 0.5.
                if (m_iFailedTimer > 2000)
                {
                    blend = 1;
                }
                else
                {
                    blend = m_iFailedTimer / 2000.0f;
                }

                // Smoothstep b*b*(3-2b) followed by a square root eases the fade; 0.5 stays 0.5
                // after smoothstep and becomes about 0.707.
                blend = (float)Math.Sqrt(blend * blend * (3 - blend * 2));

                if (blend < 0) blend = 0;
                if (blend > 1) blend = 1;

                // Rounded to 0..255, then scaled to the cap. For example, 0.707 gives 180, and 180
                // * 160 / 255 = 112.
                int alpha = (int)(blend * 255 + 0.5);
                alpha = (alpha * maxAlpha) / 255;

                uint blendColour;
                if (m_bFailed)
                {
                    blendColour = hOptions2.FailureBlend;
                }
                else
                {
                    blendColour = hOptions2.SuccessBlend;
                }

                // Alpha is shifted into the top byte and added to the option's colour value, which
                // supplies the low bytes.
                Color col = Color.FromArgb((alpha << 24) + (int)blendColour);
                args.Graphics.FillRectangle(new SolidBrush(col), m_xIntRect);

                // The result panel appears only once the fade completes at 2000 ms; the failure
                // panel is also skipped when it is null.
                if (m_bFinished)
                {
                    if (m_iFailedTimer >= 2000)
                    {
                        m_hSuccess.Render(args);
                    }
                }
                else
                {
                    if (m_bFailed)
                    {
                        if (m_iFailedTimer >= 2000)
                        {
                            if (m_hFailure != null)
                            {
                                m_hFailure.Render(args);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle the mouse
        /// </summary>
        /// <param name="eventType">Type of mouse event like up or down</param>
        /// <param name="args">Arguments describing event details</param>
        /// <returns>True if consumed outside of object</returns>
        public override Boolean HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs args)
        {
            int posx = args.X;
            int posy = args.Y;

            int ix, iy;


            // Once the game has ended, only a left click inside the interior matters. It sets
            // m_bValidated, which IsFinished and IsFailed need, and returns true; every other
            // event returns false. The click may come before the fade ends, and the end is then
            // reported once the timer reaches 2000 ms.
            if (m_bFinished || m_bFailed)
            {
                m_hForm.Cursor = Cursors.Default;

                // click to go on
                if (eType == MOUSE_EVENT_TYPE.MOUSE_DOWN)
                {
                    if (m_xIntRect.Contains(args.X, args.Y))
                    {
                        if (args.Button == MouseButtons.Left)
                        {
                            m_bValidated = true;
                            return (true);
                        }
                    }
                }

                return (false);
            }


            // test give up first
            if (m_hGiveUpInt != null)
            {
                // The give-up control sees the event before the grid does, so a click it consumes
                // never selects a cell.
                if (m_hGiveUpInt.HandleMouse(eType, args) == true)
                {
                    return (true);
                }
            }

            // modify cursor if we are over a cell            
            if ((m_xGridRect.Contains(posx, posy)) ||
                (m_xKeyRect.Contains(args.X, args.Y)))
            {
                // The I-beam over the grid or key shows that a letter can be entered; everywhere
                // else the default arrow is used.
                m_hForm.Cursor = Cursors.IBeam;
            }
            else
            {
                m_hForm.Cursor = Cursors.Default;
            }

            // Selection before this event, compared afterwards to decide whether anything changed.
            Boolean oldInput = m_bInput;
            int oldHide = m_iCodeToHide;
            int oldGrid = m_iSelectedGridCell;

            // mouse down on a grid cell means take input
            if (eType == MOUSE_EVENT_TYPE.MOUSE_DOWN)
            {
                if (args.Button == MouseButtons.Left)
                {
                    // is the click in the grid?
                    if (m_xGridRect.Contains(args.X, args.Y))
                    {
                        // convert to a list of cell centres
                        int num = 0;
                        // Every cell, blocks included, gets its centre in row-major order, so the
                        // nearest index converts straight back to a cell. With 13 columns, nearest
                        // 27 gives row 2, column 1.
                        Point[] cells = new Point[m_iSizeX * m_iSizeY];

                        for (iy = 0; iy < m_iSizeY; iy++)
                        {
                            for (ix = 0; ix < m_iSizeX; ix++)
                            {
                                Point pos = GetPosForCell(ix, iy);
                                Point mid = new Point(pos.X + m_iCellSize / 2, pos.Y + m_iCellSize / 2);
                                cells[num++] = mid;
                            }
                        }

                        int nearest = GetNearest(cells, posx, posy, num);
                        iy = nearest / m_iSizeX;
                        ix = nearest % m_iSizeX;

                        // The selected code is the number encoded in the clicked cell; RenderGrid
                        // outlines every cell that shares it.
                        m_iCodeToHide = m_hGame.GetPlayGrid().GetEncodedCell(ix, iy);
                        m_iSelectedGridCell = nearest;
                        m_iSelectedKeyCell = -1;
                        m_bInput = true;


                        // Restarting the blink time makes the cursor appear at once and blink from
                        // this moment.
                        m_iCursorBlinkTime = m_iTimer;
                        m_bCursorBlink = true;
                    }
                    else
                    {
                        if (m_xKeyRect.Contains(args.X, args.Y))
                        {
                            // convert to a list of cell centres
                            int num = 0;
                            // Key hit points are the centres of the lower letter area of each
                            // slot, across two rows of m_iKeyCellsX. Slot k stands for code k + 1.
                            Point[] cells = new Point[m_iKeyCellsX * 2];

                            for (iy = 0; iy < 2; iy++)
                            {
                                for (ix = 0; ix < m_iKeyCellsX; ix++)
                                {
                                    Point pos = GetPosForKeyCell(ix + iy * m_iKeyCellsX);
                                    Point mid = new Point(pos.X + m_iCellSize / 2, pos.Y + m_iCellSize);
                                    cells[num++] = mid;
                                }
                            }

                            int nearest = GetNearest(cells, posx, posy, num);

                            // Slots beyond the last code exist in the key but have no code; with
                            // 25 codes the 26th slot is one. Clicking such a slot ends input.
                            if (nearest < m_iNumCodes)
                            {
                                m_iCodeToHide = nearest + 1;
                                m_iSelectedKeyCell = nearest;
                                m_iSelectedGridCell = -1;

                                m_bInput = true;

                                m_iCursorBlinkTime = m_iTimer;
                                m_bCursorBlink = true;
                            }
                            else
                            {
                                m_bInput = false;
                            }
                        }
                        else
                        {
                            // A left click anywhere else ends input; other mouse buttons leave the
                            // selection alone.
                            m_bInput = false;
                        }
                    }
                }

                // The click sound and interior repaint happen only when input was switched on or
                // off, or when the code or grid cell changed while input was on. Clicking the same
                // cell again is silent and falls through to return false.
                if (m_bInput != oldInput || (m_bInput && (m_iCodeToHide != oldHide || m_iSelectedGridCell != oldGrid)))
                {
                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CLICK);

                    OnInvalidateArea(m_xIntRect);

                    return (true);
                }
            }


            // Mouse moves and button releases also end here; they only adjust the cursor shape.
            return (false);
        }

        /// <summary>
        /// Update for time
        /// </summary>
        /// <param name="interval">Elapsed time since last update</param>
        public override void HandleTimer(int interval)
        {
            // While the penalty runs, the penalty text area is invalidated every tick so Render
            // can redraw the fade.
            if (m_iPenaltyTimer > 0)
            {
                m_iPenaltyTimer -= interval;

                // When the penalty expires, each letter cell (GetCell non-zero, the cells
                // MakeGridBitmap does not paint as blocks) that is decoded but wrong has its
                // code's letter cleared with SetDecode(code, '\0'). The board is repainted only if
                // something was cleared.
                if (m_iPenaltyTimer <= 0)
                {
                    m_iPenaltyTimer = 0;

                    // clear any penalty cells
                    Boolean clear = false;
                    int cx, cy;
                    for (cy = 0; cy < m_iSizeY; cy++)
                    {
                        for (cx = 0; cx < m_iSizeX; cx++)
                        {
                            if (m_hGame.GetPlayGrid().GetCell(cx, cy) != 0 &&
                               m_hGame.GetPlayGrid().IsCellEncoded(cx, cy) != true &&
                               m_hGame.GetPlayGrid().IsCellCorrect(cx, cy) != true)
                            {
                                int hide = m_hGame.GetPlayGrid().GetEncodedCell(cx, cy);
                                m_hGame.GetPlayGrid().SetDecode(hide, '\0');
                                clear = true;
                            }
                        }
                    }

                    if (clear)
                    {
                        OnInvalidateArea(m_xBoardRect);
                    }
                }

                Rectangle bounds = m_hPenaltyList.Bounds;
                OnInvalidateArea(bounds);
            }

            // After the game ends the play clock stops, and m_iFailedTimer drives the 2000 ms
            // overlay fade instead, with the interior repainted every tick.
            if (m_bFinished || m_bFailed)
            {
                m_iFailedTimer += interval;
                OnInvalidateArea(m_xIntRect);
            }
            else
            {
                int oldtime = m_iTimer;
                // The blink phase is 0 for the first 400 ms of each 800 ms cycle measured from
                // m_iCursorBlinkTime, and 1 for the next 400 ms. For example, 1234 ms elapsed
                // gives 1234 % 800 = 434, phase 1, so the cursor is hidden.
                int oldcursor = ((m_iTimer - m_iCursorBlinkTime) % 800) / 400;

                m_iTimer += interval;

                int newcursor = ((m_iTimer - m_iCursorBlinkTime) % 800) / 400;

                // The display and score time update only when the whole-second count changes;
                // going from 1950 to 2010 ms shows 00:00:02. Hours wrap at 99.
                if (oldtime / 1000 != m_iTimer / 1000)
                {
                    int newtotal = m_iTimer / 1000;

                    m_hScore.TimeElapsed = newtotal;
                    m_hInfoList.SetTextForElement(
                        string.Format("{0:D2}:{1:D2}:{2:D2}", newtotal / 3600 % 99, (newtotal / 60) % 60, newtotal % 60),
                        m_iTimeRef);

                    Rectangle bounds = m_hInfoList.Bounds;
                    OnInvalidateArea(bounds);
                }

                // Only the cursor's last drawn rectangle is repainted, and only on a phase change
                // while input is active.
                if (m_bInput)
                {
                    if (newcursor != oldcursor)
                    {
                        if (newcursor == 0)
                        {
                            m_bCursorBlink = true;
                        }
                        else
                        {
                            m_bCursorBlink = false;
                        }

                        OnInvalidateArea(m_xCursorRect);
                    }
                }
            }
        }
        /// <summary>
        /// Handle keyboard input
        /// </summary>
        /// <param name="eventType">Type of event like key down</param>
        /// <param name="args">Arguments describing event details</param>
        /// <returns>True if consumed outside of object</returns>
        public override Boolean HandleKey(KEY_EVENT_TYPE eType, KeyEventArgs args)
        {
            Boolean consumed = false;

            // Keys are ignored unless a code is selected for input, and only key-down events
            // count.
            if (m_bInput && eType == KEY_EVENT_TYPE.KEY_EVENT_DOWN)
            {
                if (args.KeyCode >= Keys.A && args.KeyCode <= Keys.Z)
                {
                    // Keys.A to Keys.Z have the same values as the upper-case letters, so the key
                    // code itself gives a letter from A to Z.
                    char pressed = (char)((int)args.KeyCode - 'A' + 'A');
                    // The letter is assigned to the selected code; the returned flag controls the
                    // correct/wrong handling below.
                    Boolean valid = m_hGame.GetPlayGrid().SetDecode(m_iCodeToHide, pressed);

                    // The finished check comes first, so the letter that completes the puzzle
                    // never counts as an error. m_iFailedTimer is reset to start the success fade.
                    if (m_hGame.GetPlayGrid().IsFinished() == true)
                    {
                        m_bFinished = true;
                        m_iFailedTimer = 0;
                        Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_SUCCESS);

                        Rectangle bounds = m_hInfoList.Bounds;
                        OnInvalidateArea(bounds);
                    }
                    else
                    {
                        if (valid == true)
                        {
                            if (m_hGame.GetPlayGrid().IsCodeCorrect(m_iCodeToHide) == true)
                            {
                                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CORRECT);
                                m_iErrorCode = -1;
                            }
                            else
                            {
                                // Wrong letter: the penalty text shows for 1500 ms, and the error
                                // count is raised and displayed. Unless cleared sooner,
                                // HandleTimer removes the letter when the penalty runs out.
                                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_WRONG);

                                m_iPenaltyTimer = 1500;
                                // m_iTimer is in milliseconds, so this adds 30 seconds. The
                                // on-screen clock picks it up at the next second boundary in
                                // HandleTimer.
                                m_iTimer += 30000;
                                m_hScore.TimeElapsed = m_iTimer / 1000;

                                m_iErrors++;
                                m_iErrorCode = m_iCodeToHide;
                                m_hScore.Errors = m_iErrors;

                                m_hInfoList.SetTextForElement(string.Format("{0}", m_iErrors), m_iErrorRef);

                                Rectangle bounds = m_hInfoList.Bounds;
                                OnInvalidateArea(bounds);

                                bounds = m_hPenaltyList.Bounds;
                                OnInvalidateArea(bounds);
                            }


                            Rectangle newbounds = m_hInfoList.Bounds;
                            OnInvalidateArea(newbounds);
                        }
                    }

                    // Any letter ends input, accepted or not, so the player must click again to
                    // edit another code.
                    m_bInput = false;

                    OnInvalidateArea(m_xIntRect);

                    consumed = true;
                }
                else if (args.KeyCode == Keys.Back || args.KeyCode == Keys.Delete)
                {
                    // Backspace or Delete clears the selected code's letter but keeps input active
                    // for retyping.
                    Boolean valid = m_hGame.GetPlayGrid().SetDecode(m_iCodeToHide, '\0');

                    if (valid == true)
                    {
                        Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CORRECT);

                        // invalidate info
                        Rectangle bounds = m_hInfoList.Bounds;
                        OnInvalidateArea(bounds);
                    }

                    OnInvalidateArea(m_xIntRect);

                    consumed = true;
                }
                else if (args.KeyCode == Keys.Escape)
                {
                    // Escape only drops the selection; entered letters stay.
                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CLICK);

                    m_bInput = false;
                    OnInvalidateArea(m_xIntRect);

                    consumed = true;
                }
            }

            // True tells the caller the key was handled here.
            return (consumed);
        }

        /// <summary>
        /// Save the object to a stream
        /// </summary>
        /// <param name="stream">Stream object to save to</param>
        /// <param name="writer">Binary writer belonging to the stream</param>
        /// <param name="format">Formatter object to use to save the object</param>                
        /// <returns>True if saved successfully</returns>
        public override Boolean SaveToStream(Stream stream, BinaryWriter writer, IFormatter format)
        {
            // Base state is written first. LoadFromStream reads in the same order, so the sequence
            // must not change: base, version, save data, three bitmaps, border and penalty
            // elements, buttons, footer.
            Boolean success = base.SaveToStream(stream, writer, format);

            // Tag 1 means a SaveData_V1 follows; LoadFromStream also accepts 0.
            int version = 1;

            writer.Write(version);

            SaveData_V1 saveData = new SaveData_V1();

            // fill in save data
            saveData.m_bCursorBlink = m_bCursorBlink;
            // The Exists flags match the null checks further down, so the loader knows which
            // element records are present.
            saveData.m_bGridBorderExists = m_hGridBorder != null;
            saveData.m_bInput = m_bInput;
            saveData.m_bKeyBorderExists = m_hKeyBorder != null;
            saveData.m_bIndexBorderExists = m_hIndexBorder != null;
            saveData.m_bPenaltyListExists = m_hPenaltyList != null;
            saveData.m_iCellSize = m_iCellSize;
            saveData.m_iCodeToHide = m_iCodeToHide;
            saveData.m_iCursorBlinkTime = m_iCursorBlinkTime;
            saveData.m_iErrorRef = m_iErrorRef;
            saveData.m_iErrorCode = m_iErrorCode;
            saveData.m_iErrors = m_iErrors;
            saveData.m_iGridFontSize = m_iGridFontSize;
            saveData.m_iKeyCellsX = m_iKeyCellsX;
            saveData.m_iKeyFontSize = m_iKeyFontSize;

            // A null button array is saved as zero buttons.
            int numButtons = 0;
            if (m_haxButtons != null)
            {
                numButtons = m_haxButtons.Length;
            }
            saveData.m_iNumButtons = numButtons;

            saveData.m_iNumCodes = m_iNumCodes;
            saveData.m_iPenaltyRef = m_iPenaltyRef;
            saveData.m_iPenaltyTimer = m_iPenaltyTimer;
            saveData.m_iSelectedGridCell = m_iSelectedGridCell;
            saveData.m_iSelectedKeyCell = m_iSelectedKeyCell;
            saveData.m_iSizeX = m_iSizeX;
            saveData.m_iSizeY = m_iSizeY;
            saveData.m_xCursorRect = m_xCursorRect;
            saveData.m_xGridRect = m_xGridRect;
            saveData.m_xKeyRect = m_xKeyRect;
            saveData.m_xIndexRect = m_xIndexRect;

            format.Serialize(stream, saveData);

            // serialize bitmaps
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hGrid, stream, writer, format);
            // Bitmaps are written in grid, key, index order through Tiger_Handle_Saver; a tag-1
            // load reads all three back in that order.
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hKey, stream, writer, format);
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hIndex, stream, writer, format);

            // serialize boxes
            if (m_hGridBorder != null)
            {
                // A failed element save clears success, but writing continues, so the footer is
                // still written.
                if (m_hGridBorder.SaveToStream(stream, writer, format) == false)
                {
                    success = false;
                }
            }

            if (m_hKeyBorder != null)
            {
                if (m_hKeyBorder.SaveToStream(stream, writer, format) == false)
                {
                    success = false;
                }
            }

            if (m_hIndexBorder != null)
            {
                if (m_hIndexBorder.SaveToStream(stream, writer, format) == false)
                {
                    success = false;
                }
            }

            if (m_hPenaltyList != null)
            {
                if (m_hPenaltyList.SaveToStream(stream, writer, format) == false)
                {
                    success = false;
                }
            }

            // write buttons
            int iy;
            // Loops to the saved count, which is the array length, or zero when the array is null.
            for (iy = 0; iy < saveData.m_iNumButtons; iy++)
            {
                if (m_haxButtons[iy].SaveToStream(stream, writer, format) == false)
                {
                    success = false;
                }
            }

            // Write footer
            int footer = 1892964246;
            // A fixed footer value is written last and compared on load to detect a record that
            // was not read in step.
            writer.Write(footer);

            return (success);
        }


        /// <summary>
        /// Load the object from a stream
        /// </summary>
        /// <param name="stream">Stream object to load from</param>
        /// <param name="reader">Binary reader belonging to the stream</param>
        /// <param name="format">Formatter object to use to load the object</param>               
        /// <returns>True if loaded successfully</returns>
        public override Boolean LoadFromStream(Tiger_Game currentGame, MainForm form, Stream stream, BinaryReader reader, IFormatter format)
        {
            // Mirrors SaveToStream: base state first, then the version tag that selects the
            // save-data class.
            Boolean success = base.LoadFromStream(currentGame, form, stream, reader, format);

            int version = reader.ReadInt32();

            switch (version)
            {
                case 0:
                    {
                        SaveData_V0 saveData;

                        // A record tagged 0 must hold a SaveData_V0; otherwise the cast throws.
                        saveData = (SaveData_V0)format.Deserialize(stream);

                        m_bCursorBlink = saveData.m_bCursorBlink;
                        m_bInput = saveData.m_bInput;
                        m_iCellSize = saveData.m_iCellSize;
                        m_iCodeToHide = saveData.m_iCodeToHide;
                        m_iCursorBlinkTime = saveData.m_iCursorBlinkTime;
                        m_iErrorCode = -1; // missing in original game version
                        m_iErrorRef = saveData.m_iErrorRef;
                        m_iErrors = saveData.m_iErrors;
                        m_iGridFontSize = saveData.m_iGridFontSize;
                        m_iKeyCellsX = saveData.m_iKeyCellsX;
                        m_iKeyFontSize = saveData.m_iKeyFontSize;
                        m_iNumCodes = saveData.m_iNumCodes;
                        m_iPenaltyRef = saveData.m_iPenaltyRef;
                        m_iPenaltyTimer = saveData.m_iPenaltyTimer;
                        m_iSelectedGridCell = saveData.m_iSelectedGridCell;
                        m_iSelectedKeyCell = saveData.m_iSelectedKeyCell;
                        m_iSizeX = saveData.m_iSizeX;
                        m_iSizeY = saveData.m_iSizeY;
                        m_xCursorRect = saveData.m_xCursorRect;
                        m_xGridRect = saveData.m_xGridRect;
                        // This layout has no index rectangle, so m_xIndexRect keeps whatever value
                        // it already had.
                        m_xKeyRect = saveData.m_xKeyRect;

                        // deserialize bitmaps
                        m_hGrid = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(stream, reader, format);
                        // Only two bitmaps exist in this layout. m_hIndex and m_hIndexBorder stay
                        // null, so RenderIndex returns without drawing.
                        m_hKey = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(stream, reader, format);

                        // originally there was no index bitmap
                        m_hIndex = null;

                        // Elements are nulled first, so any element not flagged as present stays
                        // null instead of keeping an older object.
                        m_hGridBorder = null;
                        m_hKeyBorder = null;
                        m_hIndexBorder = null;
                        m_hPenaltyList = null;
                        m_haxButtons = null;

                        // Each element is created empty and then reads its own record. The reads
                        // follow the save order: grid border, key border, penalty list, buttons.
                        if (saveData.m_bGridBorderExists == true)
                        {
                            m_hGridBorder = new Interface_Element_Box();
                            if (m_hGridBorder.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        if (saveData.m_bKeyBorderExists == true)
                        {
                            m_hKeyBorder = new Interface_Element_Box();
                            if (m_hKeyBorder.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        // originally there was no index bitmap
                        m_hIndexBorder = null;

                        if (saveData.m_bPenaltyListExists == true)
                        {
                            m_hPenaltyList = new Interface_Element_Dynamic_Text();
                            if (m_hPenaltyList.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        // Buttons are rebuilt only for a positive count; zero leaves the array
                        // null.
                        if (saveData.m_iNumButtons > 0)
                        {
                            m_haxButtons = new Interface_Element_Button[saveData.m_iNumButtons];

                            // now buttons
                            int ix;
                            for (ix = 0; ix < saveData.m_iNumButtons; ix++)
                            {
                                m_haxButtons[ix] = new Interface_Element_Button();
                                if (m_haxButtons[ix].LoadFromStream(this, stream, reader, format) == false)
                                {
                                    success = false;
                                }
                            }
                        }

                        break;
                    }

                // Tag 1 restores everything tag 0 does, plus the error code, index rectangle,
                // index bitmap and index border.
                case 1:
                    {
                        SaveData_V1 saveData;

                        saveData = (SaveData_V1)format.Deserialize(stream);

                        m_bCursorBlink = saveData.m_bCursorBlink;
                        m_bInput = saveData.m_bInput;
                        m_iCellSize = saveData.m_iCellSize;
                        m_iCodeToHide = saveData.m_iCodeToHide;
                        m_iCursorBlinkTime = saveData.m_iCursorBlinkTime;
                        m_iErrorCode = saveData.m_iErrorCode;
                        m_iErrorRef = saveData.m_iErrorRef;
                        m_iErrors = saveData.m_iErrors;
                        m_iGridFontSize = saveData.m_iGridFontSize;
                        m_iKeyCellsX = saveData.m_iKeyCellsX;
                        m_iKeyFontSize = saveData.m_iKeyFontSize;
                        m_iNumCodes = saveData.m_iNumCodes;
                        m_iPenaltyRef = saveData.m_iPenaltyRef;
                        m_iPenaltyTimer = saveData.m_iPenaltyTimer;
                        m_iSelectedGridCell = saveData.m_iSelectedGridCell;
                        m_iSelectedKeyCell = saveData.m_iSelectedKeyCell;
                        m_iSizeX = saveData.m_iSizeX;
                        m_iSizeY = saveData.m_iSizeY;
                        m_xCursorRect = saveData.m_xCursorRect;
                        m_xGridRect = saveData.m_xGridRect;
                        m_xKeyRect = saveData.m_xKeyRect;
                        m_xIndexRect = saveData.m_xIndexRect;

                        // deserialize bitmaps
                        m_hGrid = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(stream, reader, format);
                        m_hKey = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(stream, reader, format);
                        // The third bitmap is read from the same position SaveToStream wrote it.
                        m_hIndex = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(stream, reader, format);

                        m_hGridBorder = null;
                        m_hKeyBorder = null;
                        m_hIndexBorder = null;
                        m_hPenaltyList = null;
                        m_haxButtons = null;

                        if (saveData.m_bGridBorderExists == true)
                        {
                            m_hGridBorder = new Interface_Element_Box();
                            if (m_hGridBorder.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        if (saveData.m_bKeyBorderExists == true)
                        {
                            m_hKeyBorder = new Interface_Element_Box();
                            if (m_hKeyBorder.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        // The index border record sits between the key border and the penalty
                        // list, matching SaveToStream.
                        if (saveData.m_bIndexBorderExists == true)
                        {
                            m_hIndexBorder = new Interface_Element_Box();
                            if (m_hIndexBorder.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        if (saveData.m_bPenaltyListExists == true)
                        {
                            m_hPenaltyList = new Interface_Element_Dynamic_Text();
                            if (m_hPenaltyList.LoadFromStream(this, stream, reader, format) == false)
                            {
                                success = false;
                            }
                        }

                        if (saveData.m_iNumButtons > 0)
                        {
                            m_haxButtons = new Interface_Element_Button[saveData.m_iNumButtons];

                            // now buttons
                            int ix;
                            for (ix = 0; ix < saveData.m_iNumButtons; ix++)
                            {
                                m_haxButtons[ix] = new Interface_Element_Button();
                                if (m_haxButtons[ix].LoadFromStream(this, stream, reader, format) == false)
                                {
                                    success = false;
                                }
                            }
                        }

                        break;
                    }

                // Unknown tag: nothing more is read inside the switch and the result is false.
                default:
                    {
                        success = false;
                        break;
                    }
            }

            // The game reference is set whatever the tag, because rendering and input all go
            // through m_hGame.
            m_hGame = (Tiger_Game_Codewords)currentGame;

            // Read footer
            int footer = 1892964246;

            // Any footer mismatch, such as one caused by a record read out of step, marks the load
            // as failed.
            int test = reader.ReadInt32();
            if (test != footer)
            {
                success = false;
            }

            // True only if the base, every element and the footer all succeeded.
            return (success);
        }

        /// <summary>
        /// Handle invalidation for a specified area
        /// </summary>       
        /// <param name="area">Area that needs to update</param>
        public override void OnInvalidateArea(Rectangle area)
        {
            // All repaint requests pass through the form's Invalidate, which schedules a paint of
            // that rectangle and so a later call to Render.
            m_hForm.Invalidate(area);
        }

        /// <summary>
        /// Handle notifications that a button has been pressed or raised
        /// </summary>       
        /// <param name="buttonID">ID of button that sent the message</param>
        /// <param name="raised">Button was raised?</param>
        public override void OnButtonToggle(int buttonID, Boolean raised)
        {
            // Id 100 is the give-up button created in Initialise. The press is ignored once the
            // game has ended, and the raised state is not used.
            if (buttonID == 100)
            {
                if (m_bFinished == false && m_bFailed == false)
                {
                    GiveUp();
                }
            }
        }

        /// <summary>
        /// Detects if a game has successfully been completed
        /// </summary>
        /// <returns>True if completed</returns>
        public override Boolean IsFinished()
        {
            // Success is reported only when all three hold: the puzzle is complete, the 2000 ms
            // fade has played, and the player has clicked inside the interior.
            return (m_bFinished == true && m_iFailedTimer >= 2000 & m_bValidated == true);
        }

        /// <summary>
        /// Detects if a game has been failed
        /// </summary>
        /// <returns>True if failed</returns>
        public override Boolean IsFailed()
        {
            // Failure needs the same three conditions as success, with m_bFailed in place of
            // m_bFinished.
            return (m_bFailed == true && m_iFailedTimer >= 2000 && m_bValidated == true);
        }

        /// <summary>
        /// Give up button pressed, end game
        /// </summary>
        public override void GiveUp()
        {
            // Only the first call in a running game acts. It sets the score's error count to
            // Tiger_Score_Record.c_iGaveUp and resets m_iFailedTimer, so HandleTimer counts the
            // overlay fade from zero.
            if ((m_bFailed == false) && (m_bFinished == false))
            {
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_FAILURE);

                m_iFailedTimer = 0;
                m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
                m_bFailed = true;
            }
        }

        /// <summary>
        /// Make the grid bitmap that shows usable blocks
        /// </summary>
        /// <param name="posx">Output position</param>
        /// <param name="posy">Output position</param>
        /// <param name="sizex">Output dimension</param>
        /// <param name="sizey">Output dimension</param>
        protected void MakeGridBitmap(int posx, int posy, int sizex, int sizey)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            int margin = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE);

            // get grid position and area
            int border = hOptions.CodewordsGridThickness;

            Rectangle grid = new Rectangle(posx, posy, sizex, sizey);
            // m_xGridRect is the grid's screen rectangle; mouse hit tests, cell positions and the
            // key and index layouts all depend on it.
            m_xGridRect = grid;

            m_hGrid = new Bitmap(sizex, sizey, PixelFormat.Format32bppArgb);
            Graphics gridGraphics = Graphics.FromImage(m_hGrid);

            // draw background of bitmap
            Color backCol = hOptions.GridSpaceCol;

            // The whole interior starts in the space colour, and block cells are painted over it.
            gridGraphics.FillRectangle(new SolidBrush(backCol), margin, margin, sizex - margin * 2, sizey - margin * 2);

            // draw space cells
            SolidBrush hideBrush = new SolidBrush(hOptions.GridBlockCol);
            int iy, ix;
            for (iy = 0; iy < m_iSizeY; iy++)
            {
                for (ix = 0; ix < m_iSizeX; ix++)
                {
                    // A cell value of 0 marks a block, which is filled in the block colour.
                    if (m_hGame.GetPlayGrid().GetCell(ix, iy) == 0)
                    {
                        gridGraphics.FillRectangle(hideBrush, margin + ix * (m_iCellSize + border), margin + iy * (m_iCellSize + border), m_iCellSize, m_iCellSize);
                    }
                }
            }

            // draw lines
            int pos;
            // Each line sits one pixel before a cell boundary after the first, at full line
            // thickness, in the block colour. With the numbers above, the first vertical line is
            // at x = 3 + 32 - 1 = 34.
            for (ix = 1; ix < m_iSizeX; ix++)
            {
                pos = margin + ix * (m_iCellSize + border) - 1;

                Color gridColour = hOptions.GridBlockCol;
                gridGraphics.DrawLine(new Pen(gridColour, hOptions.CodewordsGridThickness), pos, margin, pos, sizey + 1 - margin * 2);
            }

            for (iy = 1; iy < m_iSizeY; iy++)
            {
                pos = margin + iy * (m_iCellSize + border) - 1;
                Color gridColour = hOptions.GridBlockCol;
                gridGraphics.DrawLine(new Pen(gridColour, hOptions.CodewordsGridThickness), margin, pos, sizex + 1 - margin * 2, pos);
            }
        }

        /// <summary>
        /// Make the bitmap for the names of the codes
        /// </summary>
        protected void MakeKeyBitmap()
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            int margin = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE);
            int border = hOptions.CodewordsGridThickness;

            int halfsize = m_iCellSize / 2;
            int sizex = m_iKeyCellsX * m_iCellSize + (m_iKeyCellsX - 1) * border + margin * 2;
            int sizey = m_iCellSize * 2 + halfsize * 2 + border * 3 + margin * 2;

            // The key is centred under the grid horizontally and placed halfway down the gap
            // between the grid's bottom and the interior's bottom.
            int offsetx = (m_xGridRect.Left + m_xGridRect.Right - sizex) / 2;
            int offsety = (m_xIntRect.Bottom - m_xGridRect.Bottom - sizey) / 2 + m_xGridRect.Bottom;

            Rectangle key = new Rectangle(offsetx, offsety, sizex, sizey);

            // GetPosForKeyCell and the mouse hit test both measure from m_xKeyRect.
            m_xKeyRect = key;

            // create bitmap
            m_hKey = new Bitmap(sizex, sizey, PixelFormat.Format32bppArgb);

            SolidBrush spaceBrush = new SolidBrush(hOptions.GridSpaceCol);
            SolidBrush keyBrush = new SolidBrush(hOptions.GridKeyCol);

            // draw space
            Graphics keyGraphics = Graphics.FromImage(m_hKey);
            keyGraphics.FillRectangle(spaceBrush, margin, margin, sizex - margin * 2, sizey - margin * 2);

            // draw cells
            int iy, ix;
            for (iy = 0; iy < 2; iy++)
            {
                int cy = margin + (m_iCellSize + halfsize + border * 2) * iy;
                int cy2 = cy + halfsize + border;
                for (ix = 0; ix < m_iKeyCellsX; ix++)
                {
                    int cx = margin + (m_iCellSize + border) * ix;
                    keyGraphics.FillRectangle(keyBrush, cx, cy, m_iCellSize, halfsize);
                    keyGraphics.FillRectangle(spaceBrush, cx, cy2, m_iCellSize, m_iCellSize);
                }
            }

            // draw lines
            Pen gridPen = new Pen(hOptions.GridBlockCol, border);
            // A horizontal line runs under each number band, and for the second row also along its
            // top to separate the rows; vertical lines separate the columns.
            for (iy = 0; iy < 2; iy++)
            {
                int posy = margin + (m_iCellSize + halfsize + border * 2) * iy;
                int posy2 = posy + halfsize;

                if (iy > 0)
                {
                    keyGraphics.DrawLine(gridPen, margin, posy, sizex - margin, posy);
                }

                keyGraphics.DrawLine(gridPen, margin, posy2, sizex - margin, posy2);
            }

            for (ix = 1; ix < m_iKeyCellsX; ix++)
            {
                int posx = margin + m_iCellSize * ix + (border) * (ix - 1);
                keyGraphics.DrawLine(gridPen, posx, margin, posx, sizey - margin);
            }
        }

        /// <summary>
        /// Make the bitmap for indexes and alpabetic codewords
        /// </summary>
        protected void MakeIndexBitmap()
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            int margin = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_RECTANGLE);
            int border = hOptions.CodewordsGridThickness;

            // Two columns wide and m_iKeyCellsX rows tall, which is enough for one letter per
            // code; 13 rows hold 26 letters.
            int sizex = m_iCellSize * 2 + border + margin * 2;
            int sizey = m_iKeyCellsX * m_iCellSize + (m_iKeyCellsX - 1) * border + margin * 2;

            // Centred horizontally in the space between the grid's right edge and the interior's
            // right edge, and vertically on the grid.
            int offsetx = (m_xIntRect.Right + m_xGridRect.Right - sizex) / 2;
            int offsety = (m_xGridRect.Height - sizey) / 2 + m_xGridRect.Top;

            Rectangle key = new Rectangle(offsetx, offsety, sizex, sizey);

            m_xIndexRect = key;

            // create bitmap
            m_hIndex = new Bitmap(sizex, sizey, PixelFormat.Format32bppArgb);

            SolidBrush indexBrush = new SolidBrush(hOptions.GridIndexCol);

            Graphics indexGraphics = Graphics.FromImage(m_hIndex);

            // draw cells
            int iy, ix;
            for (iy = 0; iy < 2; iy++)
            {
                int cx = margin + (m_iCellSize + border) * iy;
                for (ix = 0; ix < m_iKeyCellsX; ix++)
                {
                    int cy = margin + (m_iCellSize + border) * ix;
                    indexGraphics.FillRectangle(indexBrush, cx, cy, m_iCellSize, m_iCellSize + 1);
                }
            }

            // draw lines
            Pen gridPen = new Pen(hOptions.GridBlockCol, border);
            // Horizontal lines go between rows, with one vertical line after the first column.
            for (ix = 1; ix < m_iKeyCellsX; ix++)
            {
                int posy = margin + (m_iCellSize + border) * ix;
                indexGraphics.DrawLine(gridPen, margin, posy, sizex - margin, posy);
            }

            int posx = margin + m_iCellSize;
            indexGraphics.DrawLine(gridPen, posx, margin, posx, sizey - margin);
        }

        /// <summary>
        /// Calculate the optimal font size to fit the data to the space available
        /// </summary>
        /// <param name="graphics">Graphics object for output</param>
        protected void CalculateGridFontSize(Graphics graphics)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Each call is limited to the best size found so far, so the result is the smallest
            // size that fits every code number from "1" to NumCodes, starting from a limit of 200.
            int optimal = 200;
            int i;
            for (i = 0; i < m_hGame.GetPlayGrid().NumCodes; i++)
            {
                // Grid numbers must fit a square of 70% of a cell, which is 21x21 pixels for a
                // 30-pixel cell.
                int size = Interface_Element_Text.GetFontSizeToFitBounds(string.Format("{0}", i + 1),
                                                    hOptions.BoardFontName,
                                                    m_iCellSize * 70 / 100, m_iCellSize * 70 / 100,
                                                    optimal, 8,
                                                    true, graphics);

                if (size < optimal)
                {
                    optimal = size;
                }
            }

            m_iGridFontSize = optimal;

            // Key numbers must fit 90% of the cell width by 90% of the half-cell band, which is
            // 27x13 for a 30-pixel cell.
            optimal = 200;
            for (i = 0; i < m_hGame.GetPlayGrid().NumCodes; i++)
            {
                int size = Interface_Element_Text.GetFontSizeToFitBounds(string.Format("{0}", i + 1),
                                                    hOptions.BoardFontName,
                                                    m_iCellSize * 90 / 100, ((m_iCellSize / 2) * 90) / 100,
                                                    optimal, 8,
                                                    true, graphics);

                if (size < optimal)
                {
                    optimal = size;
                }
            }

            // m_iGridFontSize also sizes the letters in the key and the index, so it governs all
            // three areas.
            m_iKeyFontSize = optimal;
        }

        /// <summary>
        /// Render the grid and contents
        /// </summary>
        /// <param name="args">Information about how to paint and where</param>
        protected void RenderGrid(PaintEventArgs args)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // The border box is drawn first, then the cached grid bitmap, then the per-cell text
            // on top.
            m_hGridBorder.Render(args);

            args.Graphics.DrawImage(m_hGrid, m_xGridRect);

            int ix, iy;

            Font cellNumberFont;
            Font cellFont;
            SolidBrush cellBrush;
            SolidBrush cellBrush1 = new SolidBrush(hOptions.GridCodeCol);
            SolidBrush cellBrush2 = new SolidBrush(hOptions.GridFontCorrectCol);
            SolidBrush cellBrush3 = new SolidBrush(hOptions.GridFontIncorrectCol);

            SolidBrush shadeBrush = new SolidBrush(hOptions.GridShadeCol);

            String text;

            TextRenderingHint hTextRendering;
            // ClearType hinting is used below 80 pixels and antialiasing at 80 or above; RenderKey
            // and RenderIndex repeat the same rule.
            if (m_iGridFontSize < 80)
            {
                hTextRendering = TextRenderingHint.ClearTypeGridFit;
            }
            else
            {
                hTextRendering = TextRenderingHint.AntiAliasGridFit;
            }
            args.Graphics.TextRenderingHint = hTextRendering;

            Boolean draw;
            Boolean encoded;
            PointF middle;

            cellFont = new Font(hOptions.BoardFontName, m_iGridFontSize, FontStyle.Regular, GraphicsUnit.Pixel);

            for (iy = 0; iy < m_iSizeY; iy++)
            {
                for (ix = 0; ix < m_iSizeX; ix++)
                {
                    text = m_hGame.GetPlayGrid().GetCellText(ix, iy);

                    if (text == null)
                    {
                        continue;
                    }

                    // Cells still showing their code number use the code colour; decoded cells use
                    // the correct or incorrect colour from IsCellCorrect.
                    cellBrush = cellBrush1;
                    encoded = true;

                    // have we encoded this cell
                    if (m_hGame.GetPlayGrid().IsCellEncoded(ix, iy) != true)
                    {
                        encoded = false;

                        // is it correct?
                        if (m_hGame.GetPlayGrid().IsCellCorrect(ix, iy) == true)
                        {
                            cellBrush = cellBrush2;
                        }
                        else
                        {
                            cellBrush = cellBrush3;
                        }
                    }

                    // remember cursor can impact this decision
                    draw = true;

                    SizeF measure = new SizeF();
                    Point pos = GetPosForCell(ix, iy);
                    PointF posf = new PointF(pos.X + m_iCellSize / 2, pos.Y + m_iCellSize / 2);
                    middle = posf;
                    // Text is centred on the cell's middle using its measured size.
                    measure = args.Graphics.MeasureString(text, cellFont, 10000, StringFormat.GenericDefault);

                    // draw background on focused cell
                    if (m_bInput)
                        if (m_iCodeToHide == m_hGame.GetPlayGrid().GetEncodedCell(ix, iy))
                        {
                            // While input is active, every cell holding the selected code gets an
                            // outline inset 2 pixels, showing all the places the letter will go.
                            Point mod = GetPosForCell(ix, iy);
                            Color col = hOptions.GridBlockCol;
                            args.Graphics.DrawRectangle(new Pen(col), mod.X + 2, mod.Y + 2, m_iCellSize - 5, m_iCellSize - 5);
                        }

                    // Text is skipped only for an encoded cell of the selected code, which leaves
                    // draw true so the cursor is centred in the blank. In every other case the
                    // text is drawn, over a shade fill if still encoded, and the cursor goes just
                    // after it.
                    if (m_bInput != true || m_iCodeToHide != m_hGame.GetPlayGrid().GetEncodedCell(ix, iy) || m_hGame.GetPlayGrid().IsCellEncoded(ix, iy) == false)
                    {
                        if (encoded)
                        {
                            args.Graphics.FillRectangle(shadeBrush, pos.X, pos.Y, m_iCellSize, m_iCellSize);
                        }

                        args.Graphics.DrawString(text, cellFont, cellBrush, (float)(middle.X - 0.5 * measure.Width), (float)(middle.Y - 0.5 * measure.Height));
                        draw = false;
                    }

                    // The cursor appears only in the clicked grid cell, during the visible blink
                    // phase, and is 60% of a cell tall. The stored rectangle is 3 pixels wide with
                    // 1 pixel of slack around the line, so HandleTimer can erase it.
                    if (m_bInput && m_iSelectedGridCell == ix + iy * m_iSizeX)
                    {
                        if (m_bCursorBlink)
                        {
                            int size = (m_iCellSize * 60) / 100;

                            int posycuru = (int)(middle.Y - size / 2);

                            if (draw)
                            {
                                Color col = hOptions.GridBlockCol;
                                args.Graphics.DrawLine(new Pen(col), middle.X, posycuru, middle.X, posycuru + size);
                                Rectangle cursorrect = new Rectangle((int)(middle.X - 1), posycuru - 1, 3, size + 2);
                                m_xCursorRect = cursorrect;
                            }
                            else
                            {
                                int posxcur = (int)(middle.X + measure.Width / 2.0);
                                Color col = hOptions.GridBlockCol;
                                args.Graphics.DrawLine(new Pen(col), posxcur, posycuru, posxcur, posycuru + size);
                                Rectangle cursorrect = new Rectangle(posxcur - 1, posycuru - 1, 3, size + 2);
                                m_xCursorRect = cursorrect;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Render the key for the code letters
        /// </summary>
        /// <param name="args">Information about how to paint and where</param>
        protected void RenderKey(PaintEventArgs args)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            m_hKeyBorder.Render(args);

            args.Graphics.DrawImage(m_hKey, m_xKeyRect);

            // i runs over slots 1 to 2*m_iKeyCellsX in row order; only slots up to m_iNumCodes are
            // drawn.
            int i = 1;

            Font keyFont;
            Font cellFont;
            SolidBrush brush;

            int ix, iy;

            // Render information that changes
            String text;


            TextRenderingHint hTextRendering;
            if (m_iGridFontSize < 80)
            {
                hTextRendering = TextRenderingHint.ClearTypeGridFit;
            }
            else
            {
                hTextRendering = TextRenderingHint.AntiAliasGridFit;
            }
            args.Graphics.TextRenderingHint = hTextRendering;

            PointF middle;

            keyFont = new Font(hOptions.BoardFontName, m_iKeyFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            cellFont = new Font(hOptions.BoardFontName, m_iGridFontSize, FontStyle.Regular, GraphicsUnit.Pixel);


            SolidBrush brush1 = new SolidBrush(hOptions.BoardFontColour);
            SolidBrush brush2 = new SolidBrush(hOptions.GridFontCorrectCol);
            SolidBrush brush3 = new SolidBrush(hOptions.GridFontIncorrectCol);

            for (iy = 0; iy < 2; iy++)
            {
                for (ix = 0; ix < m_iKeyCellsX; ix++)
                {
                    if (i <= m_iNumCodes)
                    {
                        text = string.Format("{0}", i);

                        SizeF measure = new SizeF();
                        Point pos = GetPosForKeyCell(i - 1);
                        // The number is centred in the top band, a quarter cell below the slot's
                        // top. The letter is centred a full cell below the slot's top, inside the
                        // letter area.
                        PointF posf = new PointF(pos.X + m_iCellSize / 2, pos.Y + m_iCellSize / 4);

                        middle = posf;
                        measure = args.Graphics.MeasureString(text, keyFont, 10000, StringFormat.GenericDefault);
                        args.Graphics.DrawString(text, keyFont, brush1, (float)(middle.X - 0.5 * measure.Width), (float)(middle.Y - 0.5 * measure.Height));

                        text = m_hGame.GetPlayGrid().GetDecodeText(i);

                        PointF posf2 = new PointF(pos.X + m_iCellSize / 2, pos.Y + m_iCellSize);

                        PointF pos2 = posf2;

                        measure = args.Graphics.MeasureString(text, cellFont, 10000, StringFormat.GenericDefault);

                        brush = brush3;
                        // Letter colour comes from IsCodeCorrect for the code as a whole.
                        if (m_hGame.GetPlayGrid().IsCodeCorrect(i) == true)
                        {
                            brush = brush2;
                        }

                        args.Graphics.DrawString(text, cellFont, brush, (float)(pos2.X - 0.5 * measure.Width), (float)(pos2.Y - 0.5 * measure.Height));

                        // Draw cursor where needed
                        if (m_bInput && m_iSelectedKeyCell == i - 1)
                        {
                            if (m_bCursorBlink)
                            {
                                int size = (m_iCellSize * 60) / 100;

                                int posycur = (int)(pos2.Y - size / 2);

                                if (text.Length == 0)
                                {
                                    Color col = hOptions.GridBlockCol;
                                    args.Graphics.DrawLine(new Pen(col), middle.X, posycur, middle.X, posycur + size);
                                    Rectangle cursorrect = new Rectangle((int)(middle.X - 1), posycur - 1, 3, size + 2);
                                    m_xCursorRect = cursorrect;
                                }
                                else
                                {
                                    int posxcur = (int)(pos2.X + measure.Width / 2); ;
                                    Color col = hOptions.GridBlockCol;
                                    args.Graphics.DrawLine(new Pen(col), posxcur, posycur, posxcur, posycur + size);
                                    Rectangle cursorrect = new Rectangle(posxcur - 1, posycur - 1, 3, size + 2);
                                    m_xCursorRect = cursorrect;
                                }
                            }
                        }
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Render the index for the code letters
        /// </summary>
        /// <param name="args">Information about how to paint and where</param>
        protected void RenderIndex(PaintEventArgs args)
        {
            // Returns without drawing when there is no index, as after loading tag-0 data.
            if (m_hIndex == null || m_hIndexBorder == null)
            {
                return;
            }

            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            m_hIndexBorder.Render(args);

            args.Graphics.DrawImage(m_hIndex, m_xIndexRect);

            int ix;
            int i = 0;

            Font keyFont;
            SolidBrush brush;

            int iy;

            // Render information that changes
            String text;
            Boolean decoded;
            char letter;

            TextRenderingHint hTextRendering;
            if (m_iGridFontSize < 80)
            {
                hTextRendering = TextRenderingHint.ClearTypeGridFit;
            }
            else
            {
                hTextRendering = TextRenderingHint.AntiAliasGridFit;
            }
            args.Graphics.TextRenderingHint = hTextRendering;


            PointF middle;

            keyFont = new Font(hOptions.BoardFontName, m_iGridFontSize, FontStyle.Regular, GraphicsUnit.Pixel);



            SolidBrush brush1 = new SolidBrush(hOptions.BoardFontColour);
            SolidBrush brush2 = new SolidBrush(hOptions.ListCrossedOutColour);

            Pen pen1 = new Pen(hOptions.BoardFontColour, 2);

            // Letters fill two per row: letter i is 'A' + i, at column i % 2 and row i / 2, so 'C'
            // is row 1, column 0.
            for (iy = 0; iy < m_iKeyCellsX; iy++)
            {
                for (ix = 0; ix < 2; ix++)
                {
                    if (i < m_iNumCodes)
                    {
                        letter = (char)('A' + i);
                        // A decoded letter is drawn in the crossed-out colour with a diagonal
                        // 2-pixel line through it.
                        decoded = m_hGame.GetPlayGrid().IsCharDecoded(letter);
                        text = string.Format("{0}", letter);

                        SizeF measure = new SizeF();

                        Point pos = GetPosForIndexCell(i);
                        PointF posf = new PointF(pos.X + m_iCellSize / 2, pos.Y + m_iCellSize / 2);

                        middle = posf;
                        measure = args.Graphics.MeasureString(text, keyFont, 10000, StringFormat.GenericDefault);

                        if (decoded == false)
                        {
                            brush = brush1;
                        }
                        else
                        {
                            brush = brush2;
                        }

                        args.Graphics.DrawString(text, keyFont, brush, (float)(middle.X - 0.5 * measure.Width), (float)(middle.Y - 0.5 * measure.Height));

                        // Now cross-out index cells that have been decoded
                        if (decoded != false)
                        {
                            // The strike runs corner to corner across a square as wide as the
                            // letter, centred on the cell's middle.
                            args.Graphics.DrawLine(pen1,
                                                                        (float)(middle.X - 0.5 * measure.Width),
                                                                        (float)(middle.Y - 0.5 * measure.Width),
                                                                        (float)(middle.X + 0.5 * measure.Width),
                                                                        (float)(middle.Y + 0.5 * measure.Width));
                        }
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Get the screen position of a grid cell
        /// </summary>
        /// <param name="x">X position in grid</param>
        /// <param name="y">Y position in grid</param>        
        /// <returns>Point in device co-ordinates</returns>
        protected Point GetPosForCell(int x, int y)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            int gridBorder = hOptions.BorderThickness;
            int border = hOptions.CodewordsGridThickness;

            Point point = new Point(m_xGridRect.Left + gridBorder + x * (m_iCellSize + border),
                             m_xGridRect.Top + gridBorder + y * (m_iCellSize + border));

            return (point);
        }

        /// <summary>
        /// Get the screen position of a key cell
        /// </summary>
        /// <param name="key">Index of key code to get position of</param>
        /// <returns>Point in device co-ordinates</returns>
        protected Point GetPosForKeyCell(int key)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            int gridBorder = hOptions.BorderThickness;
            int border = hOptions.CodewordsGridThickness;

            // Slot key sits at column key % m_iKeyCellsX and row key / m_iKeyCellsX. With 13
            // columns, slot 13 is column 0 of row 1, one pitch of cell*3/2 + 2 lines lower.
            int sizey = m_iCellSize * 3 / 2 + border * 2;

            int y = key / m_iKeyCellsX;
            int x = key % m_iKeyCellsX;

            Point point = new Point(m_xKeyRect.Left + gridBorder + x * (m_iCellSize + border),
                             m_xKeyRect.Top + gridBorder + y * (sizey));

            return (point);
        }

        /// <summary>
        /// Get the screen position of an index cell
        /// </summary>
        /// <param name="index">Index of index code to get position of</param>
        /// <returns>Point in device co-ordinates</returns>
        protected Point GetPosForIndexCell(int index)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            int gridBorder = hOptions.BorderThickness;
            int border = hOptions.CodewordsGridThickness;

            // Index slots go two per row, matching the loop order in RenderIndex.
            int x = index % 2;
            int y = index / 2;

            Point point = new Point(m_xIndexRect.Left + gridBorder + x * (m_iCellSize + border),
                             m_xIndexRect.Top + gridBorder + y * (m_iCellSize + border));

            return (point);
        }

        /// <summary>
        /// Return the closest point to the one input
        /// </summary>
        /// <param name="points">Array of points</param>
        /// <param name="x">Test X coodinate</param>
        /// <param name="y">Test Y coordinate</param>
        /// <returns>Index of element closest to input coordinate</returns>
        protected static int GetNearest(Point[] points, int x, int y, int count)
        {
            int num, val;
            // Compares squared distances, so no square root is needed. The strict < keeps the
            // lowest index on ties, and -1 is returned when count is 0 or every squared distance
            // is at least the starting 100000000, i.e. every point is 10000 pixels or more away.
            int min = 100000000;
            int index = -1;

            for (num = 0; num < count; num++)
            {
                val = (points[num].X - x) * (points[num].X - x) + (points[num].Y - y) * (points[num].Y - y);
                if (val < min)
                {
                    index = num;
                    min = val;
                }
            }

            return (index);
        }
    }
}
