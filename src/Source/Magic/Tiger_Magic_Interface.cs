/*
 * Runs the play screen for a number-placement puzzle. NextRound lays out the board, the info, help
 * and status panels and the give-up button, then calls NextGrid, which builds a capture grid:
 * cells already holding their solution value become fixed buttons, and every other cell becomes a
 * draggable button scattered around the grid. Drags reach OnNotifyCapture, which writes values
 * into the game's grid. When TestForFinish succeeds, m_eState moves either to a timed transition
 * to the next puzzle or to success; GiveUp moves it to failure. HandleTimer advances the
 * millisecond timers that Render uses for its fades, and an end screen only counts once its 2000
 * ms fade has run and the player left-clicks inside the board.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using Tiger_Color = System.Drawing.Color;

namespace BrainTrainer
{
    class Tiger_Magic_Interface : Tiger_Interface
    {
        /************************************************************************/
        /* Protected Types                                                      */
        /************************************************************************/

        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// Snapshot that SaveToStream writes through the formatter. The two REF counts are the
            /// real array lengths and tell LoadFromStream how many button records follow the
            /// snapshot, and m_bGridExists tells it whether a grid record comes first.
            /// </summary>
            public bool m_bGridExists;
            public int m_iNumButtonsREF;
            public int m_iNumStaticButtonsREF;
            public int[] m_haiButtonValues;
            public int[] m_haiRenderOrder;
            public int m_iTargetRef;
            public int m_iTransitionTimer;
            public int m_iGridNumber;
            public int m_iNumButtons;
            public int m_iNumStaticButtons;
            public MAGIC_STATE m_eState;
        };

        /************************************************************************/
        /* Protected Member Variables                                           */
        /************************************************************************/

        protected Tiger_Game_Magic m_hGame;
        /// <summary>
        /// Capture grid rebuilt by every NextGrid call; it converts between cell indexes and pixel
        /// positions when buttons are placed, picked up and dropped.
        /// </summary>
        protected Interface_Element_Capture_Grid m_hGrid;
        /// <summary>
        /// Draggable buttons, one per cell whose current value differs from its solution. The array
        /// index equals the button ID that OnNotifyCapture receives.
        /// </summary>
        protected Interface_Element_Button[] m_haxButtons;
        /// <summary>
        /// Buttons for cells that already hold their solution value. They are built with ID -1, so
        /// capture notifications from them return early.
        /// </summary>
        protected Interface_Element_Button[] m_haxStaticButtons;
        /// <summary>
        /// Solution value carried by each draggable button, indexed like m_haxButtons. It is
        /// written into whichever empty cell the button is dropped on.
        /// </summary>
        protected int[] m_haiButtonValues;
        /// <summary>
        /// Permutation of draggable-button indexes. Render draws from first to last, so the last
        /// entry appears on top, and HandleMouse hit-tests from last to first.
        /// </summary>
        protected int[] m_haiRenderOrder;
        /// <summary>
        /// Handle of the target text element, used to replace the shown sum when the grid changes.
        /// </summary>
        protected int m_iTargetRef;
        /// <summary>
        /// Milliseconds spent in STATE_Translate: 0 to 1000 fades the cover in, the grid is swapped
        /// at 1000, 1000 to 1500 stays fully covered, and 1500 to 2500 fades the cover out.
        /// </summary>
        protected int m_iTransitionTimer;
        /// <summary>
        /// Zero-based index of the current puzzle. It is passed to MakePuzzle and compared with the
        /// puzzle count to choose between a transition and success.
        /// </summary>
        protected int m_iGridNumber;
        protected int m_iNumButtons;
        protected int m_iNumStaticButtons;
        protected MAGIC_STATE m_eState;

        /************************************************************************/
        /* Method Implementations                                               */
        /************************************************************************/

        public Tiger_Magic_Interface()
        {
        }

        /// <summary>
        /// Binds the game, starts at puzzle 0 and builds the whole layout. The state is set after
        /// NextRound, so a fresh session begins in STATE_Puzzle whatever state was left before.
        /// </summary>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            // The cast throws InvalidCastException if the game passed in is not a
            // Tiger_Game_Magic; m_hGame must be set before NextRound reads Sum and Order from it.
            m_hGame = (Tiger_Game_Magic)hCurrentGame;
            m_iGridNumber = 0;

            NextRound(hDisplay, hGraphics);

            // We always start off in the puzzle state.
            m_eState = MAGIC_STATE.STATE_Puzzle;
        }

        /// <summary>
        /// Lays out every panel from the client rectangle and then builds the current puzzle
        /// through NextGrid. It throws if either options object is unavailable.
        /// </summary>
        public override void NextRound(DisplayData hDisplay, Graphics hGraphics)
        {
            base.NextRound(hDisplay, hGraphics);

            Tiger_Game_Options hGameOpt = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options hLayoutOpt = Game_Data_System.GetLayoutOptions();

            if (hGameOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            if (hLayoutOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Cleared so that an acknowledgement click from an earlier round cannot satisfy
            // IsFinished or IsFailed in this one.
            m_bValidated = false;

            int iBaseTextSize = 18;

            // Work out where we're putting things first.
            int iMarginX = hLayoutOpt.MinMargin;
            int iMarginY = hLayoutOpt.MinMargin;
            // Example: a 1000 by 600 client with margin 20 gives a 960 by 560 board. The puzzle
            // square then takes the smaller side, 560, at the board's top-left corner.
            int iSizeX = hDisplay.ClientRect.Width - (iMarginX * 2);
            int iSizeY = hDisplay.ClientRect.Height - (iMarginY * 2);
            int iXSize = 0;

            if (iSizeX < iSizeY) iXSize = iSizeX; else iXSize = iSizeY;

            m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iMarginX, hDisplay.ClientRect.Top + iMarginY, iSizeX, iSizeY);
            m_xPuzzleRect = new Rectangle(m_xBoardRect.X, m_xBoardRect.Y, iXSize, iXSize);

            // Setup the playing area box.

            Tiger_Color xBG = hLayoutOpt.BoardColour;

            m_hPlayArea = new Interface_Element_Box(m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height,
                                                    TIGER_SURROUND_STYLE.CONSTANT, xBG);

            // Setup an info box. 

            Size xSize = m_xBoardRect.Size;

            // The info panel sits to the right of the puzzle square. With the numbers above it
            // starts at x 600 and is 960 - (560 + 20) = 380 pixels wide.
            Rectangle xInfoRect = new Rectangle(m_xPuzzleRect.Right + iMarginX, m_xPuzzleRect.Top, m_xBoardRect.Size.Width - (m_xPuzzleRect.Size.Width + iMarginX), xSize.Height);
            Tiger_Color xOutsideCol = hLayoutOpt.BoardColour;

            m_hInfoList = new Interface_Element_Dynamic_Text(xInfoRect.X, xInfoRect.Y, xInfoRect.Width, xInfoRect.Height, hLayoutOpt.MinMargin / 3,
                                           TIGER_SURROUND_STYLE.CONSTANT, xOutsideCol, 1);

            int iMarginWidth = 80;
            int iInfoWidth;
            
            // Text width is 50 per 1000 of the board width, so 48 pixels for a 960-pixel board.
            iInfoWidth = ((m_xBoardRect.Width * 50) / 1000);
            Tiger_Color xInfoCol = hLayoutOpt.BoardFontColour;
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_TIMER), hLayoutOpt.InterfaceFontName, xInfoCol, iInfoWidth, 60, 18, 0);
            Tiger_Color xTimingCol = hLayoutOpt.BoardFontColour;
            // Elapsed time is shown as hours, minutes and seconds, with hours wrapping at 99 so
            // the field stays two digits. The returned handle lets HandleTimer rewrite only this
            // element.
            m_iTimeRef = m_hInfoList.AddText(string.Format("{0:D2}:{1:D2}:{2:D2}", ((m_iTimer / 3600) % 99), ((m_iTimer / 60) % 60), (m_iTimer % 60)), hLayoutOpt.InterfaceFontName,
                                             xTimingCol, iInfoWidth, 60, iBaseTextSize, 1);

            Tiger_Color xLetterCol = hLayoutOpt.BorderColour;
            m_hInfoList.AddSectionBoundary(hLayoutOpt.BorderThickness, xLetterCol);

            Tiger_Color xTargetCol = hLayoutOpt.BoardFontColour;
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_TARGET), hLayoutOpt.InterfaceFontName, xTargetCol, iInfoWidth, iMarginWidth, 18, 0);

            Tiger_Color xWordCol = hLayoutOpt.BoardFontColour;
            // Shows the game's target sum; the handle is kept so the transition can replace it
            // with the next puzzle's sum.
            m_iTargetRef = m_hInfoList.AddText(string.Format("{0}", m_hGame.Sum), hLayoutOpt.InterfaceFontName, xWordCol, iInfoWidth, iMarginWidth, 18, 1);

            // Sizing must happen before Bounds is read below, because the panel height depends on
            // the measured text.
            m_hInfoList.SizeElements(hGraphics);

            Rectangle xInfoElemSize = m_hInfoList.Bounds;

            Rectangle xSelectedRect = new Rectangle(xInfoRect.Left, xInfoRect.Top, xInfoRect.Width, xInfoElemSize.Height);
            // The help panel takes the rest of the board height below the info panel, one vertical
            // margin lower.
            Rectangle xRemainingRect = new Rectangle(xInfoRect.Left, xSelectedRect.Bottom + iMarginY, xInfoRect.Width,
                                                    m_xBoardRect.Height - (xSelectedRect.Height + iMarginY));

            // Help/Solution List.

            Tiger_Color xSelectedCol = hLayoutOpt.BoardColour;

            m_hHelpList = new Interface_Element_Dynamic_Text(xRemainingRect.X, xRemainingRect.Y, xRemainingRect.Width, xRemainingRect.Height,
                                                               hLayoutOpt.MinMargin / 3, TIGER_SURROUND_STYLE.CONSTANT, xSelectedCol, 1);

            Tiger_Color xSelectedFontCol = hLayoutOpt.BoardFontColour;
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_HELP1), hLayoutOpt.InterfaceFontName, xSelectedFontCol, iInfoWidth, iMarginWidth, 18, 0);

            Tiger_Color xSelectedTextCol = hLayoutOpt.BoardFontColour;
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_HELP2), hLayoutOpt.InterfaceFontName, xSelectedTextCol, iInfoWidth, iMarginWidth, iBaseTextSize-8, 1);

            m_hHelpList.SizeElements(hGraphics);

            Rectangle xHelpListRect = m_hHelpList.Bounds;

            // The give-up button is created with ID 100, the value OnButtonToggle checks before
            // calling GiveUp. It is placed relative to the help panel bounds.
            CreateGiveUpButton(hGraphics, 100, xHelpListRect, (((m_xBoardRect.Width * 50) / 1000)));

            // Create a status line

            int iAreaWidth = 90;
            int iStatusWidth = ((m_xBoardRect.Width * 100) / 1000);
            int iPercentWidth = ((m_xBoardRect.Width * 20) / 1000);
            Tiger_Color xStatusCol = hLayoutOpt.BoardColour;

            // The status box covers the middle three fifths of the puzzle square horizontally and
            // its lower half. Render shows it only after an end-screen fade has run for 2000 ms.
            m_hStatusDisplay = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + (m_xPuzzleRect.Width / 5), m_xPuzzleRect.Top + (m_xPuzzleRect.Height / 2), (m_xPuzzleRect.Width*3) / 5,
                                    m_xPuzzleRect.Height / 2, hLayoutOpt.MinMargin / 2, TIGER_SURROUND_STYLE.CONSTANT, xStatusCol, 2);

            Tiger_Color xStatusTextCol = hLayoutOpt.BoardFontColour;
            // Handle kept so GiveUp can swap the incomplete text for the failure text.
            m_iStatusRef = m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_INCOMPLETE), hLayoutOpt.InterfaceFontName,
                                                xStatusTextCol, iStatusWidth, iAreaWidth, 18, 0);

            Tiger_Color xInfoMarkingCol = hLayoutOpt.BoardFontColour;
            m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_PERCENT), hLayoutOpt.InterfaceFontName,
                                                xInfoMarkingCol, iPercentWidth, iAreaWidth, 18, 1);

            // Create the grid itself.

            NextGrid();
        }

        /// <summary>
        /// Builds the grid and buttons for the game's current puzzle and resets both timers. It is
        /// called from NextRound and, during a transition, from HandleTimer right after MakePuzzle.
        /// </summary>
        public void NextGrid()
        {
            Tiger_Game_Options hGameOpt = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options hLayoutOpt = Game_Data_System.GetLayoutOptions();

            if (hGameOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            if (hLayoutOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Reset timer and fail timers.

            m_iTimer = 0;
            m_iFailedTimer = 0;

            // Setup the grid.

            int iBorder = m_hPlayArea.GetMargin();
            // Inner area of the play box inside its margin. It sets the grid size and the range of
            // random positions for loose buttons.
            Rectangle xPositionRect = new Rectangle(m_xPuzzleRect.Left + iBorder, m_xPuzzleRect.Top + iBorder, m_xPuzzleRect.Width - (iBorder * 2), m_xPuzzleRect.Height - (iBorder * 2));

            int iSize = m_hGame.Order;

            // Work out how many numbers we want to display.

            int iSlop = 3;
            // The cell size makes the grid take about the share of the area that Order cells would
            // take on a side of Order+3 cells, which leaves room around it for loose buttons.
            // Example: a 600 by 600 inner area with Order 3 gives a quad of 100 and a percentage
            // of 100*100*3*100*3/360000 = 25, so an area of 90000. With Size 9 each cell gets
            // 10000, a side of 100 and a 301-pixel grid. Every step truncates.
            int iQuadWidth = xPositionRect.Width / (iSize + iSlop);
            int iQuadHeight = xPositionRect.Height / (iSize + iSlop);
            int iPercentage = (iQuadWidth * 100 * iSize * iQuadHeight * iSize) / (xPositionRect.Width * xPositionRect.Height);
            int iWholeArea = xPositionRect.Width * xPositionRect.Height;
            int iArea = iWholeArea * iPercentage / 100;
            int iEachArea = iArea / m_hGame.Size;
            int iEachSize = (int)Math.Sqrt(iEachArea);
            int iGridSize = iEachSize * iSize + 1;
            // Centres the grid within the puzzle square.
            int iPosX = m_xPuzzleRect.Left + m_xPuzzleRect.Width / 2 - iGridSize / 2;
            int iPosY = m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2 - iGridSize / 2;

            // Create a gameboard.

            Tiger_Color xFillCol = hLayoutOpt.NominoesBackCol;
            Tiger_Color xLine1Col = hLayoutOpt.NominoesLineCol2;
            Tiger_Color xLine2Col = hLayoutOpt.NominoesLineCol1;

            m_hGrid = new Interface_Element_Capture_Grid(iPosX, iPosY, iGridSize, iGridSize, iSize, iSize,
                                     xLine2Col, xLine1Col, xFillCol);

            // Parse the grid.

            m_iNumButtons = 0;
            m_iNumStaticButtons = 0;

            // The first pass only counts both kinds of cell so the arrays below can be sized
            // exactly. A cell whose value already equals its solution becomes fixed.
            for (int i = 0; i < m_hGame.Size; i++)
            {
                int iSolution = m_hGame.GetSolutionSquare(i);
                int iCode = m_hGame.GetGridSquare(i);

                // Is it static?

                if (iCode == iSolution)
                {
                    m_iNumStaticButtons++;
                }
                else
                {
                    m_iNumButtons++;
                }
            }

            // Add to the score statistics.

            m_hScore.Pieces += (iSize * iSize);
            m_hScore.Moves += m_iNumButtons;

            m_haxButtons = new Interface_Element_Button[m_iNumButtons];
            m_haxStaticButtons = new Interface_Element_Button[m_iNumStaticButtons];

            // Create the buttons.

            m_haiButtonValues = new int[m_iNumButtons];
            m_haiRenderOrder = new int[m_iNumButtons];

            // Work out where the useful part of the screen is.

            int iButtonSize = iEachSize;
            int iWidth = m_xBoardRect.Width * 50 / 1000;
            int iLetterPointSize = 90;
            int iMargin = 8;

            Tiger_Color xStaticText = hLayoutOpt.MemoryWordsLoweredCol;
            Tiger_Color xRaisedCol = hLayoutOpt.MagicMoveableCol;
            Tiger_Color xRaisedText = hLayoutOpt.BoardFontColour;

            // Template for loose buttons. The same options object is reused for every cell, with
            // its ID, text and position overwritten before each button is constructed.
            Tiger_Button_Options hRaised = new Tiger_Button_Options(null, null, hLayoutOpt.BoardFontName, xRaisedText,
                                                                     iMargin, iWidth, iLetterPointSize, false,
                                                                     0, 0, iButtonSize, iButtonSize, 0,
                                                                     9u,
                                                                     0, TIGER_BUTTON_STYLE.NORMAL,
                                                                     TIGER_BUTTON_STYLE.NORMAL, TIGER_BUTTON_STYLE.OUTSET,
                                                                     true, false, true, false,
                                                                     xRaisedCol, xStaticText);

            Tiger_Color xStaticCol = hLayoutOpt.MagicFixedCol;
            Tiger_Color xStaticText2 = hLayoutOpt.BoardFontColour;

            // Template for fixed buttons. It differs from the loose template in its ID of -1, its
            // colours and one flag.
            Tiger_Button_Options hLowered = new Tiger_Button_Options(null, null, hLayoutOpt.BoardFontName, xStaticText2,
                                                                     iMargin, iWidth, iLetterPointSize, false,
                                                                     0, 0, iButtonSize, iButtonSize, 0,
                                                                     9u,
                                                                     -1, TIGER_BUTTON_STYLE.NORMAL,
                                                                     TIGER_BUTTON_STYLE.NORMAL, TIGER_BUTTON_STYLE.OUTSET,
                                                                     true, false, false, false,
                                                                     xStaticCol, xStaticText);

            // Go through the grid adding both static and non-static numbers.

            int iCurButton = 0;
            int iCurStatic = 0;

            // The second pass creates buttons in cell order, so loose-button IDs run from 0 to
            // m_iNumButtons-1 in the order their cells appear.
            for (int i=0; i<m_hGame.Size; i++)
            {
                int iSolution = m_hGame.GetSolutionSquare(i);
                int iCode = m_hGame.GetGridSquare(i);

                // For static squares we do a simple placing in the right position.
                
                if (iCode == iSolution)
                {
                    // Fixed buttons are placed exactly on their own cell.
                    Point xPos = m_hGrid.GetPositionForIndex(i);

                    hLowered.m_iButtonID = -1;
                    hLowered.m_hText = string.Format("{0}", iSolution);
                    hLowered.m_iPosX = xPos.X;
                    hLowered.m_iPosY = xPos.Y;

                    m_haxStaticButtons[iCurStatic] = new Interface_Element_Button(hLowered, this);

                    iCurStatic++;

                    continue;
                }

                // For raised squares we need to do some random placing.

                int iX = 0, iY = 0;

                // Up to ten random positions inside the inner area are tried, and the first one
                // whose square misses the grid bounds is kept. If all ten hit the grid, the last
                // candidate is used anyway.
                for (int j = 0; j < 10; j++) // Number of attempts made to place.
                {
                    // Subtracting the cell size from the upper bounds keeps the whole button
                    // inside the inner area.
                    iX = m_hRNG.Next(xPositionRect.Left, xPositionRect.Right - iEachSize);
                    iY = m_hRNG.Next(xPositionRect.Top, xPositionRect.Bottom - iEachSize);

                    // Make sure the button doesn't intersect with the grid in any way.
                    
                    Rectangle xButtonRect = new Rectangle(iX, iY, iButtonSize, iButtonSize);
                    Rectangle xBounds = m_hGrid.Bounds;
                    
                    if (!xBounds.IntersectsWith(xButtonRect))
                    {
                        break;
                    }
                }

                // Add that button.

                m_haiButtonValues[iCurButton] = iSolution;
                // The initial render order is the identity, so buttons created later are drawn on
                // top.
                m_haiRenderOrder[iCurButton] = iCurButton;

                hRaised.m_iButtonID = iCurButton;
                hRaised.m_hText = string.Format("{0}", iSolution);
                hRaised.m_iPosX = iX;
                hRaised.m_iPosY = iY;

                m_haxButtons[iCurButton] = new Interface_Element_Button(hRaised, this);

                iCurButton++;
            }
        }

        /// <summary>
        /// Draws the panels, grid and buttons, then the state overlay, all inside a clip region
        /// that is removed again before returning.
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            base.Render(hArgs, hDisplay);

            // Work out where we're putting things first.

            Tiger_Layout_Options hLayoutOpt = Game_Data_System.GetLayoutOptions();

            if (hLayoutOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Draw the fixed elements in standard positions.

            m_hInfoList.Render(hArgs);
            m_hHelpList.Render(hArgs);
            m_hPlayArea.Render(hArgs);
            m_hGrid.Render(hArgs);

            // Clip drawing to the inside of the play area.

            Rectangle xRect = m_hPlayArea.Bounds;
            int iMargin = m_hPlayArea.GetMargin();
            Rectangle xClipRect = new Rectangle(xRect.X + iMargin, xRect.Y + iMargin, xRect.Width - (iMargin * 2), xRect.Height - (iMargin * 2));

            // The caller's clip is saved so it can be restored at the end; everything in between
            // is clipped to the inside of the play box.
            Region xOldRegion = hArgs.Graphics.Clip;
            hArgs.Graphics.SetClip(xClipRect, System.Drawing.Drawing2D.CombineMode.Replace);

            // Buttons are hidden only while the transition cover is opaque, from 1000 to 1499 ms,
            // which is when the grid and buttons are swapped.
            if (m_eState != MAGIC_STATE.STATE_Translate || m_iTransitionTimer < 1000 || m_iTransitionTimer >= 1500)
            {
                // Draw the static buttons.

                for (int i = 0; i < m_iNumStaticButtons; i++)
                {
                    m_haxStaticButtons[i].Render(hArgs);
                }

                // Draw the raised buttons.

                for (int i = 0; i < m_iNumButtons; i++)
                {
                    // Drawn through the render order so the most recently clicked button stays on
                    // top.
                    m_haxButtons[m_haiRenderOrder[i]].Render(hArgs);
                }
            }

            // What state are we in?

            if (m_eState == MAGIC_STATE.STATE_Translate)
            {
                int iFadeFactor;

                // Draw a fade initially.

                if (m_iTransitionTimer < 1000)
                {
                    // The first second fades in quadratically. Example: 500 ms gives 128, which is
                    // squared and scaled to 64, so the blend is 255*64/256 = 63 alpha.
                    iFadeFactor = ((m_iTransitionTimer * 256) / 1000);

                    if (iFadeFactor > 256) iFadeFactor = 256;

                    iFadeFactor = (iFadeFactor * iFadeFactor);
                    iFadeFactor = iFadeFactor / 256;
                }
                else if (m_iTransitionTimer < 1500)
                {
                    // Hide the grid completely.

                    iFadeFactor = 256;
                }
                else
                {
                    // Over the last second the factor falls from 256 at 1500 ms to 0 at 2500 ms.
                    // It is passed twice through f*f*(768-2f)>>16, which is 256*(3x²-2x³) for x =
                    // f/256. Example: 1750 ms gives 192, then 216, then 239, so the cover lingers
                    // before clearing.
                    iFadeFactor = (((2500-m_iTransitionTimer) * 256) / 1000);

                    if (iFadeFactor > 256) iFadeFactor = 256;

                    iFadeFactor = (iFadeFactor * iFadeFactor) * (768 - (iFadeFactor * 2));
                    iFadeFactor = iFadeFactor >> 16;
                    iFadeFactor = (iFadeFactor * iFadeFactor) * (768 - (iFadeFactor * 2));
                    iFadeFactor = iFadeFactor >> 16;
                }

                int iFirstColour = 255;
                int iSecondColour = 0;

                // The blend goes from 0 to 255 as the factor goes from 0 to 256.
                int iBlend = ((iSecondColour * (256 - iFadeFactor)) + (iFirstColour * iFadeFactor));
                iBlend /= 256;

                // The blend becomes the alpha byte over white, so the overlay is a translucent
                // white wash over the play area.
                Color xColour = Color.FromArgb((iBlend << 24) + 0x00ffffff);
                
                hArgs.Graphics.FillRectangle(new SolidBrush(xColour), xClipRect);
            }
            else if (m_eState == MAGIC_STATE.STATE_Failure || m_eState == MAGIC_STATE.STATE_Success)
            {
                // We need to fade up from transparent to the fade colour.

                Tiger_Color xFadeCol = hLayoutOpt.JigsawFadeColour;
                uint uiMixer;

                int iFirstColour = (int)xFadeCol.A;
                int iSecondColour = 0;

                // This fade runs over 2000 ms, capped at 256, and uses the same double smoothstep.
                // At 1000 ms the factor stays 128 after both passes.
                int iFadeFactor = ((m_iFailedTimer * 256) / 2000);

                if (iFadeFactor > 256) iFadeFactor = 256;

                iFadeFactor = (iFadeFactor * iFadeFactor) * (768 - (iFadeFactor * 2));
                iFadeFactor = iFadeFactor >> 16;
                iFadeFactor = (iFadeFactor * iFadeFactor) * (768 - (iFadeFactor * 2));
                iFadeFactor = iFadeFactor >> 16;

                // Alpha rises from 0 up to the fade colour's own alpha; only the alpha of
                // JigsawFadeColour is used here.
                int iBlend = ((iSecondColour * (256 - iFadeFactor)) + (iFirstColour * iFadeFactor));
                iBlend /= 256;

                if (m_eState == MAGIC_STATE.STATE_Failure)
                {
                    uiMixer = hLayoutOpt.FailureBlend;
                }
                else
                {
                    uiMixer = hLayoutOpt.SuccessBlend;
                }

                // The chosen blend value supplies the remaining bits, and the computed alpha is
                // added into the top byte.
                Color xColour = Color.FromArgb((int)(uiMixer + (iBlend << 24)));

                iMargin = m_hPlayArea.GetMargin();
                Rectangle xArea = m_hPlayArea.Bounds;
                Rectangle xClip = new Rectangle(xArea.Left + iMargin, xArea.Top + iMargin, xArea.Width - (iMargin * 2), xArea.Height - (iMargin * 2));
                
                hArgs.Graphics.FillRectangle(new SolidBrush(xColour), xClip);

                // Render the status.

                if (m_iFailedTimer > 2000)
                {
                    // The status text appears only once the fade has completed.
                    m_hStatusDisplay.Render(hArgs);
                }
            }

            // Restoring the saved clip keeps later drawing by the caller unclipped.
            hArgs.Graphics.Clip = xOldRegion;
        }

        /// <summary>
        /// Returns true when an event was consumed. In the end states it only records the
        /// acknowledgement click and always returns false.
        /// </summary>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            // Look for give up button in correct states.

            if ((m_eState == MAGIC_STATE.STATE_Puzzle) || (m_eState == MAGIC_STATE.STATE_Translate))
            {
                // The give-up button sees events first in the puzzle and transition states.
                if ((null != m_hGiveUpInt) && (m_hGiveUpInt.HandleMouse(eType, hArgs)))
                {
                    return true;
                }
            }

            // Lose any capture outside the board or outside the puzzle state.

            if ((m_eState != MAGIC_STATE.STATE_Puzzle) || !m_hPlayArea.Bounds.Contains(hArgs.X, hArgs.Y))
            {
                // Any drag is released outside the puzzle state or when the pointer leaves the
                // play area, so a button cannot be carried off the board or held through a
                // transition or end screen.
                for (int i = 0; i < m_iNumButtons; i++)
                {
                    // If capture cancelled then lose capture.

                    if (m_haxButtons[i].Captured)
                    {
                        m_haxButtons[i].UnCapture();
                    }
                }
            }

            // On the end screens only a left-button release inside the board counts. It sets
            // m_bValidated, so IsFinished or IsFailed becomes true once the fade timer passes 2000
            // ms.
            if ((m_eState == MAGIC_STATE.STATE_Failure) || (m_eState == MAGIC_STATE.STATE_Success))
            {
                // Only the final button up event is of interest. Anything else is rejected.

                if ((eType == MOUSE_EVENT_TYPE.BUTTON_UP) && (hArgs.Button == MouseButtons.Left))
                {
                    Rectangle xBoardArea = m_hPlayArea.Bounds;

                    if (xBoardArea.Contains(hArgs.X, hArgs.Y))
                    {
                        m_bValidated = true;
                    }
                }

                // Don't go either requeuing or handling events otherwise.

                return false;
            }
            
            // Pass events to a captured button first.

            for (int i = 0; i < m_iNumButtons; i++)
            {
                // A captured button receives every event first, so a drag continues even over
                // other buttons.
                if (m_haxButtons[i].Captured)
                {
                    m_haxButtons[i].HandleMouse(eType, hArgs);
                    return true;
                }
            }

            for (int i = 0; i < m_iNumButtons; i++)
            {
                // Hit-testing walks the render order from last to first, so the topmost button
                // under the pointer wins.
                int iReq = m_haiRenderOrder[m_iNumButtons - (i + 1)];

                if (!m_haxButtons[iReq].Captured)
                {
                    if (m_haxButtons[iReq].HandleMouse(eType, hArgs))
                    {
                        // Requeue the button that we clicked on, to the top of the render order.

                        bool bFound = false;

                        // Moves the clicked button to the end of the render order by shifting
                        // later entries down by one. Example: with order 0,1,2,3, clicking button
                        // 1 gives 0,2,3,1. If the button is already last, nothing shifts.
                        for (int j = 0; j < m_iNumButtons - 1; j++)
                        {
                            if (m_haiRenderOrder[j] == iReq) bFound = true;
                            if (bFound) m_haiRenderOrder[j] = m_haiRenderOrder[j + 1];
                        }

                        m_haiRenderOrder[m_iNumButtons - 1] = iReq;

                        // Event processed.

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// iInterval is in milliseconds. Each state uses it to advance its own timer and to
        /// invalidate what needs redrawing.
        /// </summary>
        public override void HandleTimer(int iInterval)
        {
            // Get some references to game and layout option.

            Tiger_Game_Options hGameOpt = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options hLayoutOpt = Game_Data_System.GetLayoutOptions();

            if (hGameOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            if (hLayoutOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            if (m_eState == MAGIC_STATE.STATE_Puzzle)
            {
                // Update timing.

                int iOldTime = m_iTimer / 1000;
                m_iTimer += iInterval;
                int iNewTime = m_iTimer / 1000;

                if (iOldTime != iNewTime)
                {
                    // Update the elapsed time.

                    m_hScore.TimeElapsed += (iNewTime - iOldTime);

                    // Update the timer.

                    m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", ((iNewTime / 3600) % 99), ((iNewTime / 60) % 60), (iNewTime % 60)), m_iTimeRef);

                    // Make sure the area is invalidated.

                    Rectangle xBounds = m_hInfoList.Bounds;
                    OnInvalidateArea(xBounds);
                }
            }
            else if (m_eState == MAGIC_STATE.STATE_Translate)
            {
                // Update timing.

                int iOldTime = m_iTransitionTimer;
                m_iTransitionTimer += iInterval;

                // Comparing the old and new times makes the grid switch exactly once, even if one
                // interval jumps past 1500.
                if ((iOldTime < 1000) && (m_iTransitionTimer >= 1000))
                {
                    // Switch grid!

                    m_iGridNumber++;

                    // MakePuzzle must run before NextGrid so the new buttons are built from the
                    // new puzzle's cells.
                    m_hGame.MakePuzzle(m_iGridNumber);

                    // Setup the new grid.

                    NextGrid();

                    // Reset timers.

                    m_iTimer = 0;

                    String ElapsedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0);
                    m_hInfoList.SetTextForElement(ElapsedTime, m_iTimeRef);
                    // The target label is refreshed with the new puzzle's sum.
                    m_hInfoList.SetTextForElement(string.Format("{0}", m_hGame.Sum), m_iTargetRef);

                    // Make sure the area is invalidated.

                    Rectangle xBounds = m_hInfoList.Bounds;
                    OnInvalidateArea(xBounds);

                }

                // Leaves the transition. m_iTransitionTimer is not reset here; it is set to 0 when
                // the next transition begins.
                if (m_iTransitionTimer >= 2500)
                {
                    m_eState = MAGIC_STATE.STATE_Puzzle;
                }

                Rectangle xArea = m_hPlayArea.Bounds;
                // The play area is invalidated on every tick so the fade animates.
                OnInvalidateArea(xArea);

            }
            else if ((m_eState == MAGIC_STATE.STATE_Success) || (m_eState == MAGIC_STATE.STATE_Failure))
            {
                // Update the fail timer.

                m_iFailedTimer += iInterval;

                // Make sure the area is invalidated.

                Rectangle xArea = m_hPlayArea.Bounds;
                // Redrawn on every tick so the end-screen fade advances; the timer keeps counting
                // past 2000 ms.
                OnInvalidateArea(xArea);
            }
        }

        /// <summary>
        /// Writes base data, an int 0 marker, the serialized snapshot, the grid record if a grid
        /// exists, the loose buttons, the fixed buttons and an end marker. LoadFromStream reads in
        /// exactly this order. Failures are collected into the result, and writing continues.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Perform base-class saving.

            bool bResult = base.SaveToStream(hStream, hWriter, hFormatter);

            // Next save an indicator of the data that's coming up.

            int iIndicator = 0;

            hWriter.Write(iIndicator);

            // Develop the data structure to serialize.

            SaveData_V0 xWrite = new SaveData_V0();

            xWrite.m_bGridExists = (m_hGrid != null) ? true : false;
            xWrite.m_eState = m_eState;
            // The arrays are placed in the snapshot as they are and serialized with it.
            xWrite.m_haiButtonValues = m_haiButtonValues;
            xWrite.m_haiRenderOrder = m_haiRenderOrder;
            xWrite.m_iGridNumber = m_iGridNumber;
            xWrite.m_iNumButtons = m_iNumButtons;
            // Counts are taken from the array lengths, so before any grid is built they are 0 and
            // no button records are written.
            xWrite.m_iNumButtonsREF = (m_haxButtons != null) ? m_haxButtons.Length : 0;
            xWrite.m_iNumStaticButtons = m_iNumStaticButtons;
            xWrite.m_iNumStaticButtonsREF = (m_haxStaticButtons != null) ? m_haxStaticButtons.Length : 0;
            xWrite.m_iTargetRef = m_iTargetRef;
            xWrite.m_iTransitionTimer = m_iTransitionTimer;

            // Serialize.

            hFormatter.Serialize(hStream, xWrite);

            // Serialize buttons.

            if (m_hGrid != null)
            {
                if (!m_hGrid.SaveToStream(hStream, hWriter, hFormatter)) bResult = false;            
            }

            for (int i = 0; i < xWrite.m_iNumButtonsREF; i++)
            {
                if (!m_haxButtons[i].SaveToStream(hStream, hWriter, hFormatter)) bResult = false;
            }

            for (int i = 0; i < xWrite.m_iNumStaticButtonsREF; i++)
            {
                if (!m_haxStaticButtons[i].SaveToStream(hStream, hWriter, hFormatter)) bResult = false;
            }

            // End Indicator.

            iIndicator = 1621545614;

            // LoadFromStream checks this end marker after reading everything else.
            hWriter.Write(iIndicator);

            // Return results.

            return bResult;
        }

        /// <summary>
        /// Mirrors SaveToStream. If the leading marker is not 0, the snapshot and element records
        /// are not read, the result is false, and the next int is still read as the end marker.
        /// </summary>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // Perform base-class loading.

            bool bResult = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            // Next look for an indicator of the data that's coming up.

            int iDataIndicator = 0;

            int iIndicator = hReader.ReadInt32();

            if (iIndicator != iDataIndicator)
            {
                bResult = false;
            }
            else
            {
                // Deserialize.

                SaveData_V0 xRead = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Copy members.

                m_eState = xRead.m_eState;
                m_haiButtonValues = xRead.m_haiButtonValues;
                m_haiRenderOrder = xRead.m_haiRenderOrder;
                m_iGridNumber = xRead.m_iGridNumber;
                m_iNumButtons = xRead.m_iNumButtons;
                m_iNumStaticButtons = xRead.m_iNumStaticButtons;
                m_iTargetRef = xRead.m_iTargetRef;
                m_iTransitionTimer = xRead.m_iTransitionTimer;

                // Reload buttons.

                m_hGrid = null;
                m_haxButtons = null;
                m_haxStaticButtons = null;

                if (xRead.m_bGridExists)
                {
                    m_hGrid = new Interface_Element_Capture_Grid();
                    if (!m_hGrid.LoadFromStream(this, hStream, hReader, hFormatter)) bResult = false;
                }

                if (xRead.m_iNumButtonsREF > 0)
                {
                    m_haxButtons = new Interface_Element_Button[xRead.m_iNumButtons];

                    // Button records are read in saved order, so each index again matches its
                    // entry in m_haiButtonValues and m_haiRenderOrder.
                    for (int i = 0; i < xRead.m_iNumButtonsREF; i++)
                    {
                        m_haxButtons[i] = new Interface_Element_Button();

                        if (!m_haxButtons[i].LoadFromStream(this, hStream, hReader, hFormatter)) bResult = false;
                    }
                }

                if (xRead.m_iNumStaticButtonsREF > 0)
                {
                    m_haxStaticButtons = new Interface_Element_Button[xRead.m_iNumStaticButtonsREF];

                    for (int i = 0; i < xRead.m_iNumStaticButtonsREF; i++)
                    {
                        m_haxStaticButtons[i] = new Interface_Element_Button();

                        if (!m_haxStaticButtons[i].LoadFromStream(this, hStream, hReader, hFormatter)) bResult = false;
                    }
                }
            }

            // The game reference is not part of the stream, so it is bound from the argument
            // whether or not the data matched.
            m_hGame = (Tiger_Game_Magic)hCurrentGame;

            // End Indicator.

            iDataIndicator = 1621545614;

            iIndicator = hReader.ReadInt32();

            // A wrong end marker is reported through the result rather than by throwing.
            if (iIndicator != iDataIndicator)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Repaints only the given rectangle of the form.
        /// </summary>
        public override void OnInvalidateArea(Rectangle xArea)
        {
            // Simply pass the buck back up to the form.

            m_hForm.Invalidate(xArea);
        }

        /// <summary>
        /// Called by a loose button when a drag starts (bCapture true) or ends. It keeps the game's
        /// grid values in step with where the buttons sit.
        /// </summary>
        public override void OnNotifyCapture(int iButtonID, bool bCapture)
        {
            // Take no action if no button has been specified. Just means an edit control
            // was changed.

            if (iButtonID < 0)
            {
                // Fixed buttons were built with ID -1, so notifications from them stop here too.
                return;
            }

            // Get some references to game and layout option.

            Tiger_Game_Options hGameOpt = Game_Data_System.GetGameOptions();

            if (hGameOpt == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            // When a button is grabbed, we need to remove it from the grid!

            if (bCapture)
            {
                // Get the grid square we just grabbed.

                Rectangle xGridPos = m_haxButtons[iButtonID].Bounds;
                // The cell is found from the button's top-left corner, which lands exactly on a
                // cell origin when the button was snapped there.
                int iIndex = m_hGrid.GetIndexForPosition(xGridPos.Left, xGridPos.Top);

                // Remove that puzzle piece from the board (provided there was actually one there!).

                if (iIndex >= 0 && m_hGame.GetGridSquare(iIndex) == m_haiButtonValues[iButtonID])
                {
                    // The cell is cleared only when it holds this button's value, so picking up a
                    // button that was never placed leaves other cells alone. 0 marks an empty
                    // cell.
                    m_hGame.SetGridSquare(iIndex, 0);

                    // Redraw.

                    OnInvalidateArea(xGridPos);

                    Rectangle xButtonPos = m_haxButtons[iButtonID].Bounds;
                    OnInvalidateArea(xButtonPos);
                }
            }
            else
            {
                // Work out the real rectangle we are accessing.

                Rectangle xButtonPos = m_haxButtons[iButtonID].Bounds;
                // If the drop point is off the grid or over a filled cell, nothing below runs: the
                // button stays where it was released and the grid is unchanged.
                Rectangle xGridPos;

                // Get the grid square we just dropped onto.

                int iIndex = m_hGrid.GetIndexForPosition(xButtonPos.Left, xButtonPos.Top);

                // Put the puzzle piece onto the board (provided it's empty).

                if (iIndex >= 0 && m_hGame.GetGridSquare(iIndex) == 0)
                {
                    // Move button into the correct position.

                    Point hGridPos = m_hGrid.GetPositionForIndex(iIndex);

                    // Snapping to the cell origin means a later pickup finds this same cell
                    // through GetIndexForPosition.
                    m_haxButtons[iButtonID].SetPosition(hGridPos.X, hGridPos.Y);
                    m_hGame.SetGridSquare(iIndex, m_haiButtonValues[iButtonID]);

                    // Test for success.

                    if (m_hGame.TestForFinish())
                    {
                        // Sound that we solved the puzzle.

                        Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_REQUIRED_FILL);

                        // With three puzzles configured, finishing grid 0 or 1 starts a transition
                        // and finishing grid 2 reaches success.
                        if ((m_iGridNumber + 1) < (hGameOpt.Magic.GetNumPuzzles()))
                        {
                            // Switch to the transition state, if there are puzzles left.

                            m_eState = MAGIC_STATE.STATE_Translate;
                            // The transition starts from 0; HandleTimer swaps in the next grid at
                            // 1000 ms.
                            m_iTransitionTimer = 0;
                        }
                        else
                        {
                            // All puzzles solved.

                            // Exit the game.

                            m_eState = MAGIC_STATE.STATE_Success;
                            // m_iFailedTimer also times the success fade and the 2000 ms delay
                            // before the acknowledgement counts.
                            m_iFailedTimer = 0;
                        }
                    }

                    // Redraw the old button area.

                    OnInvalidateArea(xButtonPos);

                    // Redraw the button in its new position.

                    xGridPos = m_haxButtons[iButtonID].Bounds;
                    // Both the old and the new button rectangles are invalidated so no trace is
                    // left at the drop point.
                    OnInvalidateArea(xGridPos);
                }
            }
        }

        /// <summary>
        /// Only the give-up button, ID 100, reacts to toggles; every other ID is ignored.
        /// </summary>
        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            if (iButtonID == 100)
            {
                GiveUp();
                return;
            }
        }

        /// <summary>
        /// All three conditions are needed: the success state, the full 2000 ms fade, and an
        /// acknowledging click inside the board.
        /// </summary>
        public override bool IsFinished()
        {
            // The game is only finished once the success display has been acknowledged.

            return (m_eState == MAGIC_STATE.STATE_Success) && (m_iFailedTimer > 2000) && (m_bValidated);
        }

        /// <summary>
        /// Same rule as IsFinished, but for the failure state entered through GiveUp.
        /// </summary>
        public override bool IsFailed()
        {
            // The game is only failed once the failure display has been acknowledged.

            return (m_eState == MAGIC_STATE.STATE_Failure) && (m_iFailedTimer > 2000) && (m_bValidated);
        }

        /// <summary>
        /// Ignored outside the puzzle state, so a give-up click during a transition or on an end
        /// screen has no effect.
        /// </summary>
        public override void GiveUp()
        {
            // Allow to happen only in the puzzle state.

            if (m_eState == MAGIC_STATE.STATE_Puzzle)
            {
                // Sound that we failed the puzzle.

                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_REQUIRED_CLEAR);

                // Change to the failure state and reset the timer.

                m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GTEXT_FAILURE), m_iStatusRef);

                m_iFailedTimer = 0;
                // Errors is set to the gave-up value rather than added to, and the failure fade
                // starts from 0.
                m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
                m_eState = MAGIC_STATE.STATE_Failure;
                return;
            }
        }


    }
}
