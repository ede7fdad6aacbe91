/*
 * Runs one sliding-tile puzzle round on the form. Initialise cuts a square picture into size×size
 * tiles and shades a two-pixel bevel around each one. It then builds the puzzle element, the win
 * panel with two buttons, the time/score and help panels, a give-up button and a failure panel.
 * During play, HandleTimer drives the clock, and Choose passes tile picks to the game and updates
 * the placed-piece count. Once the game reports Finished or GiveUp sets m_bFailed, m_iFailedTimer
 * runs a 2000 ms tinted fade. Only a later click or button sets m_bValidated, which IsFinished and
 * IsFailed need. SaveToStream and LoadFromStream must write and read the same versioned layout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;


namespace BrainTrainer
{
    /// <summary>
    /// Fields used here but not declared, such as m_bFailed, m_iTimer, m_iFailedTimer, m_bValidated
    /// and m_hScore, are inherited from Tiger_Interface and shared with its logic.
    /// </summary>
    class Tiger_NPuzzle_Interface : Tiger_Interface
    {
        /// <summary>
        /// Holds the tile order and the Finished flag, and takes every tile pick; it is set again
        /// by LoadFromStream because it is not written to the save stream.
        /// </summary>
        protected Tiger_Game_NPuzzle m_hGame;
        protected Interface_Element_NPuzzle m_hPuzzle;
        protected Interface_Element_Button m_hContinue;
        protected Interface_Element_Button m_hReview;
        /// <summary>
        /// Set by the review button after a win; while true, Render draws no overlay, so the solved
        /// picture is visible, and a click on the inner area confirms the end.
        /// </summary>
        protected bool m_bReviewActive;
        /// <summary>
        /// One fewer than the number of tiles, e.g. size 4 gives 16 tiles and a count of 15; it is
        /// the denominator of the score text.
        /// </summary>
        protected int m_iCount;
        /// <summary>
        /// Counts only moves that the game accepted; it is copied into the score record on each
        /// accepted move.
        /// </summary>
        protected int m_iMoves;

        /// <summary>
        /// Record read for version 0 saves; it only says whether a puzzle element follows, so both
        /// buttons stay null after loading one.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public bool m_bPuzzleExists;

            public int m_iCount;
            public int m_iMoves;
        }

        /// <summary>
        /// Written by SaveToStream; each Exists flag tells LoadFromStream whether that child
        /// element's data follows, in the order continue, puzzle, review.
        /// </summary>
        [Serializable]
        class SaveData_V1
        {
            public bool m_bContinueExists;
            public bool m_bPuzzleExists;
            public bool m_bReviewActive;
            public bool m_bReviewExists;

            public int m_iCount;
            public int m_iMoves;
        }


        public Tiger_NPuzzle_Interface()
        {
        }


        /// <summary>
        /// The base class is initialised first; missing game or layout options throw before any
        /// field is touched.
        /// </summary>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
            if (xGameOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            Tiger_Layout_Options xLayoutOptions = Game_Data_System.GetLayoutOptions();
            if (xLayoutOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // The cast throws if the current game is not an NPuzzle game.
            m_hGame = (Tiger_Game_NPuzzle)hCurrentGame;

            m_iTimer = 0;
            m_iFailedTimer = 0;
            m_bValidated = false;
            m_bReviewActive = false;

            // The modulo keeps the picture index in 0..24 for non-negative numbers, e.g. 27
            // becomes 2, while the profile counter keeps advancing.
            int iJigsawNumber = Tiger_Profile_System.GetAndAdvanceJigsawNumber() % 25;
            Image hImage = Tiger_Graphics.GetSquareImage(iJigsawNumber);

            int iSize = xGameOptions.NPuzzle.Size;
            int iPieces = iSize * iSize;
            // For example, size 3 gives 9 pieces and a count of 8.
            m_iCount = iPieces - 1;
            m_iMoves = 0;

            m_hScore.Pieces = iPieces;

            // Integer division drops leftover pixels on the right and bottom edges, e.g. a 500 px
            // picture with size 3 gives 166 px tiles and leaves 2 px unused.
            int iWidth = hImage.Size.Width / iSize;
            int i, j;
            Image[] ahImages = new Image[iPieces];
            Rectangle hPuzzleRect;
            int iSurround;
            {
                for (i = 0; i < iSize; ++i)
                {
                    for (j = 0; j < iSize; ++j)
                    {
                        // Row-major tile index: in a size 3 puzzle, row 1, column 2 is tile 5.
                        int i1 = i * iSize + j;
                        Bitmap hBitmap = new Bitmap(iWidth, iWidth, hImage.PixelFormat);
                        ahImages[i1] = hBitmap;

                        // Column j gives the x offset and row i gives the y offset in the source
                        // picture.
                        Rectangle hSource = new Rectangle(j * iWidth, i * iWidth, iWidth, iWidth);
                        Graphics hPieceGraphics = Graphics.FromImage( hBitmap );
                        Rectangle hDestination = new Rectangle(0, 0, iWidth, iWidth);
                        hPieceGraphics.DrawImage(hImage, hDestination, hSource, GraphicsUnit.Pixel);
                        hPieceGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                        int k, l;
                        int iAlpha, iTopLeftAlpha, iBottomRightAlpha, iRed, iGreen, iShade;
                        Color hCol;
                        // With a ramp scale of 0.5, distances 0 and 1 give ramps 0 and 0.5. Pixels
                        // two or more pixels from every edge are skipped below.
                        int iBevelWidth = 2;
                        const float fRampScale = 1.0f / 2.0f;

                        for (k = 0; k < iWidth; ++k)
                        {
                            // k is the pixel row (y) and l is the pixel column (x); each distance
                            // counts whole pixels from that edge.
                            int iDistBottom = iWidth - (k + 1);
                            for (l = 0; l < iWidth; ++l)
                            {
                                int iDistRight = iWidth - (l + 1);
                                int iDistTopLeft = l < k ? l : k;
                                int iDistBottomRight = iDistRight < iDistBottom ? iDistRight : iDistBottom;

                                // Only the outer band of each tile is repainted, which keeps the
                                // slow GetPixel/SetPixel work to the edges.
                                if (iDistTopLeft >= iBevelWidth && iDistBottomRight >= iBevelWidth)
                                    continue;

                                float fTopLeftRamp = iDistTopLeft * fRampScale;
                                float fBottomRightRamp = iDistBottomRight * fRampScale;

                                // Near the top or left edge only: a light shade. The smootherstep
                                // curve 6t^5-15t^4+10t^3 maps t=0 to alpha 256 (pure shade) and
                                // t=0.5 to 0.5, which gives alpha 128 (half blend).
                                if (fBottomRightRamp >= 1.0f)
                                {
                                    fTopLeftRamp = fTopLeftRamp * fTopLeftRamp * fTopLeftRamp * ( 10 + fTopLeftRamp * ( -15 + fTopLeftRamp * 6 ));

                                    iAlpha = (int)( (1.0f - fTopLeftRamp) * 256.0f );
                                    iShade = 255;
                                }
                                else if (fTopLeftRamp >= 1.0f)
                                {
                                    fBottomRightRamp = fBottomRightRamp * fBottomRightRamp * fBottomRightRamp * (10 + fBottomRightRamp * (-15 + fBottomRightRamp * 6));

                                    iAlpha = (int)( ( 1.0f - fBottomRightRamp ) * 256.0f );
                                    iShade = 0;
                                }
                                else
                                {
                                    fTopLeftRamp = fTopLeftRamp * fTopLeftRamp * fTopLeftRamp * (10 + fTopLeftRamp * (-15 + fTopLeftRamp * 6));
                                    fBottomRightRamp = fBottomRightRamp * fBottomRightRamp * fBottomRightRamp * (10 + fBottomRightRamp * (-15 + fBottomRightRamp * 6));

                                    iTopLeftAlpha = (int)( ( 1.0f - fTopLeftRamp ) * 256.0f );
                                    iBottomRightAlpha = (int)( ( 1.0f - fBottomRightRamp ) * 256.0f );
                                    iAlpha = ( iTopLeftAlpha < iBottomRightAlpha ? iBottomRightAlpha : iTopLeftAlpha );

                                    iShade = ( iTopLeftAlpha - iBottomRightAlpha + 256 ) / 2;
                                    if (iShade > 255)
                                        iShade = 255;
                                }

                                // Each channel is shade*alpha/256 + original*(256-alpha)/256, so
                                // alpha 256 replaces the pixel outright. iShade is reused as the
                                // blue result only after red and green have read it.
                                hCol = hBitmap.GetPixel(l, k);
                                iRed = ( iShade * iAlpha >> 8) + ( hCol.R * ( 256 - iAlpha ) >> 8 );
                                iGreen = ( iShade * iAlpha >> 8) + ( hCol.G * ( 256 - iAlpha ) >> 8 );
                                iShade = ( iShade * iAlpha >> 8) + ( hCol.B * ( 256 - iAlpha ) >> 8 );
                                hCol = Color.FromArgb( 255, iRed, iGreen, iShade );
                                hBitmap.SetPixel(l, k, hCol);
                            }
                        }
                    }
                }
                // The board is inset 10 px on every side, and the puzzle is a square sized to the
                // smaller board dimension, so it fits either orientation.
                int iHalfBorder = 10;
                int iBoardWidth = hDisplay.ClientRect.Width - iHalfBorder * 2;
                int iBoardHeight = hDisplay.ClientRect.Size.Height - iHalfBorder * 2;
                int iSizeRef = ( iBoardWidth < iBoardHeight ? iBoardWidth : iBoardHeight );
                m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iHalfBorder, hDisplay.ClientRect.Top + iHalfBorder, iBoardWidth, iBoardHeight);
                m_hPuzzle = new Interface_Element_NPuzzle(m_xBoardRect.Left, m_xBoardRect.Top, iSizeRef, iSizeRef, hImage, ahImages, m_hGame.CurrentOrder, this);
                hPuzzleRect = m_hPuzzle.GetBounds();
                iSurround = m_hPuzzle.GetMargin();
                // The inner rectangle excludes the puzzle's margin. It is the area tinted by the
                // end-of-round overlay and the click target that confirms the end.
                Rectangle hIntRect = new Rectangle(hPuzzleRect.Left + iSurround, hPuzzleRect.Top + iSurround, hPuzzleRect.Width - iSurround * 2, hPuzzleRect.Height - iSurround * 2);
                m_xIntRect = hIntRect;
                m_xPuzzleRect = hPuzzleRect;

                // setup the number in the border
                string hNumber = "00";
                float fMaxSize = xLayoutOptions.NPuzzleNumberSize * m_hPuzzle.PieceSize / 100;
                int iBest;
                for (iBest = 8; iBest < 40; ++iBest)
                {
                    SizeF hSize = hGraphics.MeasureString(hNumber, new Font(xLayoutOptions.LabelFontName, (float)(iBest + 1), GraphicsUnit.Pixel), 1000, StringFormat.GenericTypographic);
                    if (hSize.Width > fMaxSize || hSize.Height > fMaxSize)
                        break;
                }
                m_hPuzzle.SizeText(iBest);
            }
            {
                // status display
                int iButtonSize = m_xBoardRect.Width * 50 / 1000;
                int iSmallButtonWidth = iButtonSize * 6 / 2;
                int iMinStatusWidth = iSmallButtonWidth * 3 + iSurround * 2 + xLayoutOptions.MinMargin;
                int iStatusFontEm = 90;
                int iWinFontEm = m_xBoardRect.Width * 100 / 1000;
                int iErrFontEm = m_xBoardRect.Width * 20 / 1000;
                // The win panel is three fifths of the puzzle width, widened if needed to fit
                // three button widths plus surround and margin, centred horizontally and placed
                // over the lower half of the puzzle.
                int iStatusWidth = hPuzzleRect.Width * 3 / 5;
                if (iStatusWidth < iMinStatusWidth)
                {
                    iStatusWidth = iMinStatusWidth;
                }

                m_hStatusDisplay = new Interface_Element_Dynamic_Text(hPuzzleRect.Left + ( hPuzzleRect.Width - iStatusWidth ) / 2, hPuzzleRect.Top + hPuzzleRect.Height / 2, iStatusWidth, hPuzzleRect.Height / 2, xLayoutOptions.MinMargin / 2, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_BEVEL_HIGH, xLayoutOptions.BoardColour, 2);
                m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_BUTTON_WIN), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iWinFontEm, iStatusFontEm, 18, FontStyle.Regular);
                m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_JUST_AN_ERROR), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iErrFontEm, iStatusFontEm, 18, FontStyle.Bold);
                m_hStatusDisplay.AddSpacer(iButtonSize + xLayoutOptions.MinMargin);
                m_hStatusDisplay.SizeElements(hGraphics);

                // The gap is two thirds of a button width. With 150 px buttons and a 100 px gap,
                // the restart button spans centre-250 to centre-100, and the review button, moved
                // right by two gaps, spans centre-50 to centre+100. Both sit inside the bottom of
                // the win panel.
                int iButtonSpace = (iSmallButtonWidth * 2) / 3;
                Tiger_Button_Options xButtonOptions = new Tiger_Button_Options((Image)null, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_BUTTON_RESTART), xLayoutOptions.ButtonFontName, xLayoutOptions.BoardFontColour, 8, iButtonSize, iStatusFontEm, false, m_xBoardRect.Left + m_xBoardRect.Width / 2 - (iSmallButtonWidth + iButtonSpace), m_hStatusDisplay.Bounds.Bottom - (iSurround + xLayoutOptions.MinMargin / 2) - iButtonSize, iSmallButtonWidth, iButtonSize, 1, 16, 0, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_PUSH_SQUARE, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_PUSH_SQUARE, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_PUSH_SQUARE, true, true, false, true, xLayoutOptions.ButtonDefaultColour, xLayoutOptions.ButtonSelectedColour);

                m_hContinue = new Interface_Element_Button(xButtonOptions, this);

                xButtonOptions.m_hText = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_REVIEW_ORDER);
                xButtonOptions.m_iPosX += iButtonSpace * 2;
                // ID 1 is the value OnButtonToggle treats as the review request; the first button
                // keeps the ID from the options, which OnButtonToggle handles as confirming the
                // win.
                xButtonOptions.m_iButtonID = 1;
                m_hReview = new Interface_Element_Button(xButtonOptions, this);
            }
            {
                // info panel
                int iInfoWidth = m_xBoardRect.Width - ( hPuzzleRect.Width + 10 );
                int iFontEm = m_xBoardRect.Width * 50 / 1000;
                Rectangle hInfoArea = new Rectangle(hPuzzleRect.Right + 10, hPuzzleRect.Top, iInfoWidth, hPuzzleRect.Height);

                m_hInfoList = new Interface_Element_Dynamic_Text(hInfoArea.Left, hInfoArea.Top, hInfoArea.Width, hInfoArea.Height, xLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_BEVEL_HIGH, xLayoutOptions.BoardColour, 1);

                int iShortFontHeight = 60;
                m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WIP_TIME), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Regular);
                // The returned element references are kept so HandleTimer can rewrite the time
                // text and Choose can rewrite the score text in place.
                m_iTimeRef = m_hInfoList.AddText("00:00:00", xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Bold);
                m_hInfoList.AddSectionBoundary(xLayoutOptions.BorderThickness, xLayoutOptions.BorderColour);
                m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_NPUZZLE_SCORE), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Regular);
                m_iPiecesRef = m_hInfoList.AddText( string.Format("0/{0:D}", m_iCount), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Bold);
                m_hInfoList.SizeElements(hGraphics);
                Rectangle hInfoRect = m_hInfoList.Bounds;

                // The help panel starts 10 px below the measured info panel and takes the rest of
                // the board height.
                Rectangle hStatusArea = new Rectangle(hInfoArea.Left, hInfoArea.Top, hInfoArea.Width, hInfoRect.Height);
                Rectangle hHelpArea = new Rectangle(hInfoArea.Left, hStatusArea.Bottom + 10, hInfoArea.Width, m_xBoardRect.Height - ( hStatusArea.Height + 10 ) );

                m_hHelpList = new Interface_Element_Dynamic_Text(hHelpArea.X, hHelpArea.Y, hHelpArea.Width, hHelpArea.Height, xLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_BEVEL_HIGH, xLayoutOptions.BoardColour, 1);
                int iHelpFontHeight = 80; 
                m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_NPUZZLE_HELP1), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iHelpFontHeight, 18, FontStyle.Regular);
                m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_NPUZZLE_HELP2), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iHelpFontHeight, 10, FontStyle.Regular);
                m_hHelpList.SizeElements(hGraphics);
                Rectangle hHelpRect = m_hHelpList.Bounds;

                // The give-up button uses ID 100, the value OnButtonToggle checks for.
                CreateGiveUpButton(hGraphics, 100, hHelpRect, m_xBoardRect.Width * 50 / 1000);
            }
            {
                // failure display
                m_hFailure = new Interface_Element_Dynamic_Text(  m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, xLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_BEVEL_HIGH, xLayoutOptions.BoardColour, 2  );
                int iStatusFontEm = 90;
                int iMaxFontHeight = m_xBoardRect.Width * 100 / 1000;
                int iMinFontHeight = m_xBoardRect.Width * 20 / 1000;
                m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WIP_IT_SEEMS), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iMaxFontHeight, iStatusFontEm, 16, FontStyle.Regular);
                m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_JUST_TRY_AGAIN), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iMinFontHeight, iStatusFontEm, 18, FontStyle.Bold);
            }
        }

        public override void Shutdown()
        {
        }


        /// <summary>
        /// Drawing order matters: the puzzle and side panels first, then the tinted overlay and end
        /// panels on top once the round has ended, unless review mode is on.
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            base.Render(hArgs, hDisplay);

            m_hPuzzle.Render(hArgs);
            m_hInfoList.Render(hArgs);
            m_hHelpList.Render(hArgs);

            if ( m_hGame.Finished || m_bFailed )
            {
                if (m_bReviewActive == false)
                {
                    Tiger_Layout_Options xLayoutOptions = Game_Data_System.GetLayoutOptions();
                    if (xLayoutOptions == null)
                    {
                        throw new Tiger_Generic_Exception("Could not get layout options");
                    }

                    int iMaxAlpha = 160;

                    int iBlack = 0x00;

                    // Elapsed end time is scaled to 0..256 over 2000 ms and eased twice with the
                    // fixed-point smoothstep 3t²-2t³. For example, 1000 ms gives 128, which stays
                    // 128, for an alpha of 160*128/256 = 80. At 2000 ms the alpha reaches its
                    // maximum of 160.
                    int iPriAmount = (m_iFailedTimer * 256) / ( 2000 );
                    if (iPriAmount > 256)
                        iPriAmount = 256;
                    iPriAmount = (iPriAmount * iPriAmount * ( 768 - iPriAmount * 2 ) ) >> 16;
                    iPriAmount = (iPriAmount * iPriAmount * ( 768 - iPriAmount * 2 ) ) >> 16;
                    int iShade = (iBlack * ( 256 - iPriAmount ) + iMaxAlpha * iPriAmount ) / ( 256 );

                    uint inBlend;
                    if (m_bFailed)
                        inBlend = xLayoutOptions.FailureBlend;
                    else
                        inBlend = xLayoutOptions.SuccessBlend;

                    // The shade goes into the alpha byte and the blend value supplies the rest of
                    // the ARGB bits. The red failure or success tint is chosen by how the round
                    // ended.
                    Color hCol = Color.FromArgb( ( iShade << 24 ) + (int)inBlend );

                    hArgs.Graphics.FillRectangle(new SolidBrush(hCol), m_xIntRect);

                    // End panels appear only after the 2000 ms fade: the win panel and buttons
                    // after a solve, the failure text after giving up.
                    if (m_iFailedTimer > 2000)
                    {
                        if (m_hGame.Finished)
                        {
                            m_hStatusDisplay.Render(hArgs);
                            if (m_hContinue != null)
                            {
                                m_hContinue.Render(hArgs);
                            }
                            if (m_hReview != null)
                            {
                                m_hReview.Render(hArgs);
                            }
                        }
                        else
                        {
                            if (m_hFailure != null)
                            {
                                m_hFailure.Render(hArgs);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first matching state wins: failed, then review mode, then the win screen, then
        /// normal play; anything unhandled returns false.
        /// </summary>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            if ( m_bFailed || m_hGame.Finished )
            {
                if ( m_bFailed )
                {
                    // After giving up, a left click inside the inner area confirms; IsFailed then
                    // turns true once the fade time has passed.
                    if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_TYPE_BUTTON_DOWN && m_xIntRect.Contains( hArgs.X, hArgs.Y ) && hArgs.Button == MouseButtons.Left)
                    {
                        m_bValidated = true;
                        return true;
                    }
                }
                else if (m_bReviewActive)
                {
                    if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_TYPE_BUTTON_DOWN && m_xIntRect.Contains( hArgs.X, hArgs.Y ) && hArgs.Button == MouseButtons.Left)
                    {
                        m_bValidated = true;
                        return true;
                    }
                }
                else
                {
                    // The win buttons take input only after the fade and before the end is
                    // confirmed, so early or repeated clicks are ignored.
                    if ( m_hGame.Finished && m_iFailedTimer > 2000 && m_bValidated == false )
                    {
                        if ( m_hContinue != null )
                        {
                            if ( m_hContinue.HandleMouse( eType, hArgs) )
                            {
                                return true;
                            }
                        }
                        if ( m_hReview != null )
                        {
                            if ( m_hReview.HandleMouse( eType, hArgs) )
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // During play the give-up button sees the event first; the puzzle element gets it
                // only if the button did not handle it.
                if (m_hGiveUpInt != null)
                {
                    if ( m_hGiveUpInt.HandleMouse( eType, hArgs ) )
                    {
                        return true;
                    }
                }

                return ( m_hPuzzle.HandleMouse( eType, hArgs ) );
            }

            return false;
        }


        /// <summary>
        /// After the round ends, only the fade timer advances and the inner area is repainted every
        /// tick. During play the clock text changes once per whole second, e.g. 999 ms plus 50 ms
        /// crosses into second 1. 3725 s shows as 01:02:05, and hours wrap through 0..98.
        /// </summary>
        public override void HandleTimer(int iInterval)
        {
            if (m_hGame.Finished || m_bFailed)
            {
                m_iFailedTimer += iInterval;
                m_hForm.Invalidate(m_xIntRect);
            }
            else
            {
                int iOldTime = m_iTimer / 1000;

                m_iTimer += iInterval;

                int iNewTime = m_iTimer / 1000;
                if (iNewTime != iOldTime)
                {
                    m_hScore.TimeElapsed = iNewTime;
                    m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", (iNewTime / 3600) % 99, ( iNewTime / 60) % 60, iNewTime % 60), m_iTimeRef);
                    Rectangle hDirtyArea = m_hInfoList.Bounds;
                    m_hForm.Invalidate(hDirtyArea);
                }
            }
        }


        /// <summary>
        /// Layout: base data, version 1, the serialized flag record, then the continue, puzzle and
        /// review data, each only if present, then the end marker. A failing child clears the
        /// result but writing still continues, so the stream keeps its shape.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            int iCurrentVersion = 1;
            hWriter.Write(iCurrentVersion);

            SaveData_V1 xData = new SaveData_V1();
            xData.m_bContinueExists = (m_hContinue != null)?true:false;
            xData.m_bPuzzleExists = (m_hPuzzle != null)?true:false;
            xData.m_bReviewActive = m_bReviewActive;
            xData.m_bReviewExists = (m_hReview != null)?true:false;
            xData.m_iCount = m_iCount;
            xData.m_iMoves = m_iMoves;
            hFormatter.Serialize(hStream, xData);

            if (m_hContinue != null)
            {
                if (!m_hContinue.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            if (m_hPuzzle != null)
            {
                if (!m_hPuzzle.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            if (m_hReview != null)
            {
                if (!m_hReview.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            // The same constant is compared at the end of LoadFromStream to detect a stream read
            // out of step.
            int iMagicNumber = 353646285;
            hWriter.Write(iMagicNumber);

            return bSuccess;
        }

        /// <summary>
        /// The base data is read first, then the version selects the flag record type; an unknown
        /// version returns false.
        /// </summary>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();

            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 xData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        m_bReviewActive = false;
                        m_iCount = xData.m_iCount;
                        m_iMoves = xData.m_iMoves;

                        // All three elements are cleared first so any element absent from the save
                        // stays null, which Render and HandleMouse check for.
                        m_hContinue = null;
                        m_hPuzzle = null;
                        m_hReview = null;

                        if (xData.m_bPuzzleExists)
                        {
                            m_hPuzzle = new Interface_Element_NPuzzle();
                            if (!m_hPuzzle.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }
                    }
                    break;
                case 1:
                    {
                        SaveData_V1 xData = (SaveData_V1)hFormatter.Deserialize(hStream);
                        m_bReviewActive = xData.m_bReviewActive;
                        m_iCount = xData.m_iCount;
                        m_iMoves = xData.m_iMoves;

                        m_hContinue = null;
                        m_hPuzzle = null;
                        m_hReview = null;

                        // Children must be read in the order they were written: continue, puzzle,
                        // review.
                        if (xData.m_bContinueExists)
                        {
                            m_hContinue = new Interface_Element_Button();
                            if (!m_hContinue.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (xData.m_bPuzzleExists)
                        {
                            m_hPuzzle = new Interface_Element_NPuzzle();
                            if (!m_hPuzzle.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (xData.m_bReviewExists)
                        {
                            m_hReview = new Interface_Element_Button();
                            if (!m_hReview.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }
                    }
                    break;
                default:
                    bSuccess = false;
                    break;
            }

            // The game comes from the caller, not the stream.
            m_hGame = (Tiger_Game_NPuzzle)hCurrentGame;
            int iMagicNumber = hReader.ReadInt32();
            if (iMagicNumber != 353646285)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// A solved round counts as finished only once the fade is over and the player has
        /// confirmed.
        /// </summary>
        public override bool IsFinished()
        {
            return ( m_hGame.Finished && m_iFailedTimer > 2000 && m_bValidated );
        }

        public override bool IsFailed()
        {
            return ( m_bFailed && m_iFailedTimer > 2000 && m_bValidated );
        }

        /// <summary>
        /// This acts only during play, so it fires once. The score records the gave-up value and
        /// the fade timer restarts from zero.
        /// </summary>
        public override void GiveUp()
        {
            if ( !m_hGame.Finished && !m_bFailed )
            {
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_ERROR_READY);
                m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
                m_iFailedTimer = 0;

                m_bFailed = true;
            }
        }

        public override void SetPosition(Rectangle xNewPos)
        {
        }

        /// <summary>
        /// Repaints the whole form rather than a region.
        /// </summary>
        public void Invalidate()
        {
            m_hForm.Invalidate();
        }

        /// <summary>
        /// ID 100 gives up only during play. After a solve, ID 0 confirms the end and ID 1 enters
        /// review mode, and the puzzle area is repainted so the overlay disappears.
        /// </summary>
        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            if ( !m_hGame.Finished && !m_bFailed )
            {
                if (iButtonID == 100)
                {
                    GiveUp();
                }
            }

            if (m_hGame.Finished)
            {
                if (iButtonID == 0)
                {
                    m_bValidated = true;
                }
                else if (iButtonID == 1)
                {
                    m_bReviewActive = true;
                    m_hForm.Invalidate( m_xPuzzleRect );
                }
            }
        }


        /// <summary>
        /// Only CORRECT and GAME_OVER count as moves. Any other feedback returns unchanged, with no
        /// move counted, no redraw and no sound.
        /// </summary>
        public TIGER_CHOICE_FEEDBACK Choose(int iTileNumber)
        {
            TIGER_CHOICE_FEEDBACK eFeedback = m_hGame.Choose( iTileNumber );

            if (eFeedback == TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_CORRECT || eFeedback == TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_GAME_OVER)
            {
                ++m_iMoves;
                m_hScore.Moves = m_iMoves;

                // The puzzle element is given the game's new tile order before the score text is
                // redrawn.
                m_hPuzzle.SetOrder(m_hGame.CurrentOrder);

                if (eFeedback == TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_CORRECT)
                {
                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CORRECT);
                }
                else
                {
                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_STAGE3_COMPLETE);
                }

                // The score shows tiles in place over m_iCount, e.g. "7/15", and only the info
                // panel is repainted.
                m_hInfoList.SetTextForElement( string.Format("{0}/{1}", m_hGame.CalculateNumberInPlace(), m_iCount), m_iPiecesRef);

                Rectangle hDirty = m_hInfoList.Bounds;
                m_hForm.Invalidate(hDirty);
            }

            return eFeedback;
        }   
    }
}
