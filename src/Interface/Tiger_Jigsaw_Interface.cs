// The Jigsaw game's screen: cuts the picture into the pieces that Interface_Element_Jigsaw scatters, passes each
// piece that lands in its cell to Tiger_Game_Jigsaw, and shows the panels that Tiger_NPuzzle_Interface shows.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// Keeps this screen's elements on top of the Tiger_Interface state. m_iFailedTimer counts
    /// milliseconds from the moment the game finishes or is given up, and drives both the end fade
    /// and when the end panels start to respond.
    /// </summary>
    class Tiger_Jigsaw_Interface : Tiger_Interface
    {
        protected Tiger_Game_Jigsaw m_hGame;
        protected Interface_Element_Jigsaw m_hJigsaw;
        protected Interface_Element_Button m_hContinue;
        protected Interface_Element_Button m_hReview;
        /// <summary>
        /// Set by the review button. It suppresses the end overlay so the completed board shows
        /// again, and a left click on the board then validates.
        /// </summary>
        protected bool m_bReviewActive;

        /// <summary>
        /// Records which child elements exist, so LoadFromStream knows which of them to rebuild and
        /// read back. It is serialized right after the version number.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public bool m_bContinueExists;
            public bool m_bJigsawExists;
            public bool m_bReviewActive;
            public bool m_bReviewExists;
        }


        public Tiger_Jigsaw_Interface()
        {
        }


        /// <summary>
        /// Throws Tiger_Generic_Exception when either options object is missing. Otherwise it
        /// resets the timers and flags, cuts the next picture into pieces, and lays out the board,
        /// the end status panel with its two buttons, the info and help panels and the failure
        /// panel.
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

            m_hGame = (Tiger_Game_Jigsaw)hCurrentGame;

            m_iTimer = 0;
            m_iFailedTimer = 0;
            m_bValidated = false;
            m_bReviewActive = false;

            m_hScore.Pieces = m_hGame.Pieces;

            // The profile counter cycles through 25 pictures, so a counter of 27 shows picture 2.
            int iJigsawNumber = Tiger_Profile_System.GetAndAdvanceJigsawNumber() % 25;
            Image hImage = Tiger_Graphics.GetSquareImage(iJigsawNumber);

            int iSizeX = xGameOptions.Jigsaw.SizeX;
            int iSizeY = xGameOptions.Jigsaw.SizeY;
            int iPieceWidth = hImage.Size.Width / iSizeX;
            int iPieceHeight = hImage.Size.Height / iSizeY;
            Point[] axCentres;
            // Piece sizes round down, so the picture is first trimmed to a whole number of pieces.
            // For example, a 500-pixel width cut 3 across gives 166-pixel pieces and a 498-pixel
            // trimmed image.
            Image hFullImage = CutPicture(hImage, 0, 0, iPieceWidth * iSizeX, iPieceHeight * iSizeY);
            Image[] ahPieces = CutPieces(hFullImage, iSizeX, iSizeY, out axCentres);

            Rectangle hPuzzleRect;
            int iSurround;
            {
                int iHalfBorder = 10;
                int iBoardWidth = hDisplay.ClientRect.Width - iHalfBorder * 2;
                int iBoardHeight = hDisplay.ClientRect.Size.Height - iHalfBorder * 2;
                // The jigsaw gets a square whose side is the shorter side of the board.
                int iSizeRef = ( iBoardWidth < iBoardHeight ? iBoardWidth : iBoardHeight );
                m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iHalfBorder, hDisplay.ClientRect.Top + iHalfBorder, iBoardWidth, iBoardHeight);
                m_hJigsaw = new Interface_Element_Jigsaw(m_xBoardRect.Left, m_xBoardRect.Top, iSizeRef, iSizeRef, iPieceWidth, iPieceHeight, hFullImage, ahPieces, axCentres, this);
                hPuzzleRect = m_hJigsaw.GetBounds();
                iSurround = m_hJigsaw.GetMargin();
                // The puzzle bounds shrunk by the jigsaw margin on every side. This inner area is
                // what the end fade covers and what a validating click must land in.
                m_xIntRect = new Rectangle(hPuzzleRect.Left + iSurround, hPuzzleRect.Top + iSurround, hPuzzleRect.Width - iSurround * 2, hPuzzleRect.Height - iSurround * 2);
                m_xPuzzleRect = hPuzzleRect;
            }
            {
                // status display
                int iButtonSize = m_xBoardRect.Width * 50 / 1000;
                // The button height is 5% of the board width, and a small button is 1.5 times that
                // height wide.
                int iSmallButtonWidth = iButtonSize * 6 / 2;
                int iMinStatusWidth = iSmallButtonWidth * 3 + iSurround * 2 + xLayoutOptions.MinMargin;
                int iStatusFontEm = 90;
                int iWinFontEm = m_xBoardRect.Width * 100 / 1000;
                int iErrFontEm = m_xBoardRect.Width * 20 / 1000;
                int iStatusWidth = hPuzzleRect.Width * 3 / 5;
                if (iStatusWidth < iMinStatusWidth)
                {
                    iStatusWidth = iMinStatusWidth;
                }

                // The status panel is centred horizontally over the puzzle and fills its lower
                // half.
                m_hStatusDisplay = new Interface_Element_Dynamic_Text(hPuzzleRect.Left + ( hPuzzleRect.Width - iStatusWidth ) / 2, hPuzzleRect.Top + hPuzzleRect.Height / 2, iStatusWidth, hPuzzleRect.Height / 2, xLayoutOptions.MinMargin / 2, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_BEVEL_HIGH, xLayoutOptions.BoardColour, 2);
                m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_BUTTON_WIN), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iWinFontEm, iStatusFontEm, 18, FontStyle.Regular);
                m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_JUST_AN_ERROR), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iErrFontEm, iStatusFontEm, 18, FontStyle.Bold);
                // The spacer keeps room at the bottom of the panel for the two end buttons drawn
                // over it.
                m_hStatusDisplay.AddSpacer(iButtonSize + xLayoutOptions.MinMargin);
                m_hStatusDisplay.SizeElements(hGraphics);

                // The first end button uses the restart text. It sits left of the puzzle centre by
                // two thirds of its width and is bottom-aligned inside the status panel's surround
                // and half margin.
                Tiger_Button_Options xButtonOptions = new Tiger_Button_Options((Image)null, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_BUTTON_RESTART), xLayoutOptions.ButtonFontName, xLayoutOptions.BoardFontColour, 8, iButtonSize, iStatusFontEm, false, hPuzzleRect.Left + hPuzzleRect.Width / 2 - iSmallButtonWidth * 2 / 3, m_hStatusDisplay.Bounds.Bottom - (iSurround + xLayoutOptions.MinMargin / 2) - iButtonSize, iSmallButtonWidth, iButtonSize, 1, 16, 0, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_PUSH_SQUARE, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_PUSH_SQUARE, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_PUSH_SQUARE, true, true, false, true, xLayoutOptions.ButtonDefaultColour, xLayoutOptions.ButtonSelectedColour);
                m_hContinue = new Interface_Element_Button(xButtonOptions, this);

                // The review button reuses the same options, moved right by four thirds of a
                // width, which leaves a gap of a third of a button between the two. It gets button
                // ID 1, which OnButtonToggle treats as review.
                xButtonOptions.m_hText = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_REVIEW_ORDER);
                xButtonOptions.m_iPosX += iSmallButtonWidth * 4 / 3;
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
                // The returned element index is kept so that HandleTimer can replace this text.
                // m_iPiecesRef does the same for Place.
                m_iTimeRef = m_hInfoList.AddText("00:00:00", xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Bold);
                m_hInfoList.AddSectionBoundary(xLayoutOptions.BorderThickness, xLayoutOptions.BorderColour);
                m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_PLACED), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Regular);
                m_iPiecesRef = m_hInfoList.AddText( string.Format("0/{0:D}", m_hGame.Pieces), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iShortFontHeight, 18, FontStyle.Bold);
                m_hInfoList.SizeElements(hGraphics);
                Rectangle hInfoRect = m_hInfoList.Bounds;

                // The help panel fills the board height left below the sized info panel, after
                // another 10-pixel gap.
                Rectangle hHelpArea = new Rectangle(hInfoArea.Left, hInfoRect.Bottom + 10, hInfoArea.Width, m_xBoardRect.Height - ( hInfoRect.Height + 10 ) );

                m_hHelpList = new Interface_Element_Dynamic_Text(hHelpArea.X, hHelpArea.Y, hHelpArea.Width, hHelpArea.Height, xLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_BEVEL_HIGH, xLayoutOptions.BoardColour, 1);
                int iHelpFontHeight = 80;
                // the game's own intro and instruction texts (blocks indexed by game type)
                m_hHelpList.AddText(Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)TIGER_TEXT_TYPE.WS_INFO + (int)m_hGame.Type)), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iHelpFontHeight, 18, FontStyle.Regular);
                m_hHelpList.AddText(Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)TIGER_TEXT_TYPE.WS_INST + (int)m_hGame.Type)), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iFontEm, iHelpFontHeight, 10, FontStyle.Regular);
                m_hHelpList.SizeElements(hGraphics);

                // The give-up button uses ID 100, which OnButtonToggle sends to GiveUp.
                CreateGiveUpButton(hGraphics, 100, m_hHelpList.Bounds, m_xBoardRect.Width * 50 / 1000);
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

        /// <summary>
        /// The pieces of a picture cut into iSizeX x iSizeY rectangles, row by row, as 32-bit bitmaps,
        /// with the centre of each piece (from its top left) in axCentres.
        /// </summary>
        public static Image[] CutPieces(Image hImage, int iSizeX, int iSizeY, out Point[] axCentres)
        {
            int iPieceWidth = hImage.Size.Width / iSizeX;
            int iPieceHeight = hImage.Size.Height / iSizeY;

            Image[] ahPieces = new Image[iSizeX * iSizeY];
            axCentres = new Point[iSizeX * iSizeY];
            for (int i = 0; i < ahPieces.Length; ++i)
            {
                // Piece i is at column i % iSizeX and row i / iSizeX. For example, with 3 across,
                // piece 4 is column 1, row 1.
                ahPieces[i] = CutPicture(hImage, ( i % iSizeX ) * iPieceWidth, ( i / iSizeX ) * iPieceHeight, iPieceWidth, iPieceHeight);
                // Every piece is a plain rectangle of the same size, so all centres are the same
                // midpoint.
                axCentres[i] = new Point(iPieceWidth / 2, iPieceHeight / 2);
            }
            return ahPieces;
        }

        // A 32-bit copy of part of a picture.
        protected static Bitmap CutPicture(Image hImage, int iLeft, int iTop, int iWidth, int iHeight)
        {
            Bitmap hBitmap = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
            using (Graphics hGraphics = Graphics.FromImage(hBitmap))
            {
                // Copies the source rectangle at pixel scale into the new bitmap, so the result is
                // exactly iWidth by iHeight pixels taken from (iLeft, iTop).
                hGraphics.DrawImage(hImage, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(iLeft, iTop, iWidth, iHeight), GraphicsUnit.Pixel);
            }
            return hBitmap;
        }


        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            base.Render(hArgs, hDisplay);

            m_hJigsaw.Render(hArgs);
            m_hInfoList.Render(hArgs);
            m_hHelpList.Render(hArgs);

            // The overlay is drawn only after the game has finished or been given up, and not
            // while the completed board is being reviewed.
            if ( ( m_hGame.Finished || m_bFailed ) && m_bReviewActive == false )
            {
                Tiger_Layout_Options xLayoutOptions = Game_Data_System.GetLayoutOptions();
                if (xLayoutOptions == null)
                {
                    throw new Tiger_Generic_Exception("Could not get layout options");
                }

                // fade the board towards the success or failure colour over two seconds
                int iMaxAlpha = 160;
                // Maps elapsed time to 0–256 over 2000 ms and clamps it at 256.
                int iPriAmount = (m_iFailedTimer * 256) / ( 2000 );
                if (iPriAmount > 256)
                    iPriAmount = 256;
                // Applies the smoothstep curve 3t²−2t³ in fixed point, with t = p/256. The second
                // pass sharpens the ease. For example, p=64 gives 40 and then 16, while p=128
                // stays 128.
                iPriAmount = (iPriAmount * iPriAmount * ( 768 - iPriAmount * 2 ) ) >> 16;
                iPriAmount = (iPriAmount * iPriAmount * ( 768 - iPriAmount * 2 ) ) >> 16;
                // At full progress the shade reaches an alpha of 160.
                int iShade = ( iMaxAlpha * iPriAmount ) / ( 256 );

                uint inBlend = m_bFailed ? xLayoutOptions.FailureBlend : xLayoutOptions.SuccessBlend;
                // The alpha is shifted into the top byte and added to the blend value, which
                // supplies the colour bytes.
                hArgs.Graphics.FillRectangle(new SolidBrush(Color.FromArgb( ( iShade << 24 ) + (int)inBlend )), m_xIntRect);

                // The end panels and buttons appear only after the two-second fade.
                if (m_iFailedTimer > 2000)
                {
                    if (m_bFailed)
                    {
                        m_hFailure.Render(hArgs);
                    }
                    else
                    {
                        m_hStatusDisplay.Render(hArgs);
                        m_hContinue.Render(hArgs);
                        m_hReview.Render(hArgs);
                    }
                }
            }
        }

        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            // After a failure or during review, only a left press inside the inner board counts.
            // It sets m_bValidated, which lets IsFinished or IsFailed become true.
            if ( m_bFailed || m_bReviewActive )
            {
                if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_TYPE_BUTTON_DOWN && m_xIntRect.Contains( hArgs.X, hArgs.Y ) && hArgs.Button == MouseButtons.Left)
                {
                    m_bValidated = true;
                    return true;
                }
                return false;
            }

            if ( m_hGame.Finished )
            {
                // After a finish, the end buttons take input only once the fade is over and until
                // something has validated. Because of the short circuit, the review button is
                // asked only when continue did not consume the event.
                return ( m_iFailedTimer > 2000 && m_bValidated == false && ( m_hContinue.HandleMouse( eType, hArgs ) || m_hReview.HandleMouse( eType, hArgs ) ) );
            }

            // During play the give-up button is checked before the jigsaw gets the event.
            if ( m_hGiveUpInt.HandleMouse( eType, hArgs ) )
            {
                return true;
            }

            return ( m_hJigsaw.HandleMouse( eType, hArgs ) );
        }


        /// <summary>
        /// After the end, each tick advances the fade and repaints the inner board. During play, it
        /// advances elapsed time and repaints the info panel only when the whole second changes.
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
                    // Shows hours, minutes and seconds, so 3725 s shows 01:02:05. The hours wrap
                    // modulo 99.
                    m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", (iNewTime / 3600) % 99, ( iNewTime / 60) % 60, iNewTime % 60), m_iTimeRef);
                    m_hForm.Invalidate(m_hInfoList.Bounds);
                }
            }
        }


        /// <summary>
        /// Writes the base data, version 0, the existence flags, each existing element in the order
        /// continue, jigsaw, review, and then a check number. LoadFromStream reads these in the
        /// same order.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            int iCurrentVersion = 0;
            hWriter.Write(iCurrentVersion);

            SaveData_V0 xData = new SaveData_V0();
            xData.m_bContinueExists = (m_hContinue != null);
            xData.m_bJigsawExists = (m_hJigsaw != null);
            xData.m_bReviewActive = m_bReviewActive;
            xData.m_bReviewExists = (m_hReview != null);
            hFormatter.Serialize(hStream, xData);

            // A failing element only clears bSuccess. The later elements are still written so the
            // stream keeps its layout.
            if (m_hContinue != null && !m_hContinue.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hJigsaw != null && !m_hJigsaw.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hReview != null && !m_hReview.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            // LoadFromStream compares this trailing value to catch a stream that has drifted out
            // of step.
            int iMagicNumber = 1244750163;
            hWriter.Write(iMagicNumber);

            return bSuccess;
        }

        /// <summary>
        /// Returns false when the version is unknown, when any element fails to load, or when the
        /// trailing check number differs. For an unknown version, no element data is read before
        /// the trailing number.
        /// </summary>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();

            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 xData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        m_bReviewActive = xData.m_bReviewActive;

                        // Elements that were not saved stay null.
                        m_hContinue = null;
                        m_hJigsaw = null;
                        m_hReview = null;

                        if (xData.m_bContinueExists)
                        {
                            m_hContinue = new Interface_Element_Button();
                            if (!m_hContinue.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (xData.m_bJigsawExists)
                        {
                            m_hJigsaw = new Interface_Element_Jigsaw();
                            if (!m_hJigsaw.LoadFromStream(this, hStream, hReader, hFormatter))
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

            // The game reference is not in the stream; it comes from the caller.
            m_hGame = (Tiger_Game_Jigsaw)hCurrentGame;
            int iMagicNumber = hReader.ReadInt32();
            if (iMagicNumber != 1244750163)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        public override bool IsFinished()
        {
            // Needs the fade to be over and a validating click or continue press. m_bFailed is
            // handled separately by IsFailed.
            return ( m_hGame.Finished && m_iFailedTimer > 2000 && m_bValidated );
        }

        public override bool IsFailed()
        {
            // Same gate as IsFinished, but for a game that was given up.
            return ( m_bFailed && m_iFailedTimer > 2000 && m_bValidated );
        }

        public override void GiveUp()
        {
            // Acts only during play. It releases any piece being dragged and stores the give-up
            // marker as the error score. It also restarts m_iFailedTimer so the failure fade
            // begins from zero.
            if ( !m_hGame.Finished && !m_bFailed )
            {
                m_hJigsaw.UnCapture();
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_ERROR_READY);
                m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
                m_iFailedTimer = 0;

                m_bFailed = true;
            }
        }

        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            // ID 100 is give up, 0 is continue and 1 is review. IDs 0 and 1 are ignored unless the
            // game is finished.
            if ( iButtonID == 100 )
            {
                GiveUp();
            }
            else if ( iButtonID == 0 && m_hGame.Finished )
            {
                m_bValidated = true;
            }
            else if ( iButtonID == 1 && m_hGame.Finished )
            {
                m_bReviewActive = true;
                // Repainting the puzzle area clears the overlay, because Render skips it while
                // reviewing.
                m_hForm.Invalidate( m_xPuzzleRect );
            }
        }

        // ------------------------------------------------------------
        // Called by Interface_Element_Jigsaw

        public void Invalidate()
        {
            m_hForm.Invalidate();
        }

        public void InvalidateArea(Rectangle xArea)
        {
            m_hForm.Invalidate(xArea);
        }

        // a piece picked up is one move
        public void NotifyCapture(int iButtonID, bool bCapture)
        {
            // Release notifications are not counted.
            if (bCapture)
            {
                m_hScore.Moves++;
            }
        }

        // a piece has been dropped unrotated in its own cell
        public TIGER_CHOICE_FEEDBACK Place(int iPiece)
        {
            // The game decides the feedback. COMPLETE plays the stage-complete sound and every
            // other result plays the correct sound.
            TIGER_CHOICE_FEEDBACK eFeedback = m_hGame.Place( iPiece );

            if (eFeedback == TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_COMPLETE)
            {
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_STAGE3_COMPLETE);
            }
            else
            {
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CORRECT);
            }

            // Updates the placed counter, such as 5/16, and repaints only the info panel.
            m_hInfoList.SetTextForElement( string.Format("{0}/{1}", m_hGame.PiecesPlaced, m_hGame.Pieces), m_iPiecesRef);
            m_hForm.Invalidate(m_hInfoList.Bounds);

            return eFeedback;
        }
    }
}
