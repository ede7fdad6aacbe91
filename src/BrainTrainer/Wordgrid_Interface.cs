using System;
using System.Drawing;

namespace BrainTrainer
{
	/// <summary>
	/// The interface for the wordsearch game type.
    /// This is a subclass of the generic tiger interface and 
    /// provide setting and shutting down, drawing, mouse handling 
    /// and serialisation and initialisation from serialised data.
    /// </summary>
    class WordGridInterface : Tiger_Interface
    {
        /// <summary>
        /// The element showing the word list.
        /// </summary>
        protected Interface_Element_String_List m_hStringList;

        /// <summary>
        /// The game "logic" which is a Tiger_Game_Wordsearch
        /// </summary>
        protected Tiger_Game_Wordsearch m_hGame = null;

        /// <summary>
        /// The word search element
        /// </summary>
        protected Interface_Element_Word_Search m_hBoard = null;

        /// <summary>
        /// The display data effecting layout, if it changes we have to refresh the layout.
        /// </summary>
        protected DisplayData m_hDisplayData = null;

        /// <summary>
        /// The constructor. Does nothing in particular
        /// </summary>
        public WordGridInterface()
        {
        }

        /// <summary>
        /// Sets everything up. This is only for completely new games, for
        /// serialised loads we don't call this.
        /// </summary>
        /// <param name="hCurrentGame">The logic for the game. this will be a Tiger_Game_Wordseach</param>
        /// <param name="hForm">The form we are setting up in. Can be null just to delete stuff.</param>
        /// <param name="hDisplayData">Information on the size, screen resolution of the display.</param>
        /// <param name="hGraphics">Graphics handle so we can measure text and give a good size.</param>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, System.Drawing.Graphics hGraphics)
        {
            m_hGame = (Tiger_Game_Wordsearch)hCurrentGame;
            m_hDisplayData = hDisplay;

            // A new game starts with no elapsed time, no fade progress and no acknowledgement;
            // IsFinished and IsFailed depend on these values.
            m_iTimer = 0;
            m_iFailedTimer = 0;
            m_bValidated = false;

            if (hCurrentGame.Type != TIGER_GAME_TYPE.WORDGRID)
            {
                throw new Tiger_Generic_Exception("Wrong game type");
            }

            // The net must exist before its row count and letters are read below.
            if (m_hGame == null || m_hGame.Net == null)
            {
                throw new Tiger_Generic_Exception("Game or Game word net not initialised");
            }
            if (hDisplay == null)
            {
                throw new Tiger_Generic_Exception("Display data is null");
            }

            // Set up the base class.
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            // Get the options
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            if (hLayout == null)    // Options are corrupted!
            {
                throw new Tiger_Generic_Exception("Layout options invalid");
            }

            // Calculate margin
            int iDividerMargin = hLayout.MinMargin;
            int iSpacingMargin = hLayout.MinMargin;

            // Get the client area
            Rectangle ClientRect = hDisplay.ClientRect;

            // Calculate the board
            Rectangle BoardRectangle = this.CalculateBoardRect();
            m_xBoardRect = BoardRectangle;

            int MinimumFontSize = hLayout.MinFontSize;

            // String list
            // Periodic minimum size - with space for border and buffer the whole string list should 
            // be visible, some risk here but longest width is based on longest word.
            int MinStringSize = (m_xBoardRect.Size.Height - (hLayout.SurroundThickness + hLayout.BorderThickness) * 2);
            // Worked example: a 540 pixel list height over a 10 row grid gives 5400 / 270 = 20,
            // unless MinFontSize is larger.
            int iFontSize = MinStringSize * 10 / (m_hGame.Net.SizeY * 27);               // 37% of rect height/board rows = 10/(0.1 * 37)
            if (iFontSize < MinimumFontSize)       // Minimum size with 1px circle border
            {
                iFontSize = MinimumFontSize;
            }

            // Per line limit, the 180% is an estimate at the moment, so set this a bit lower
            int iPerLine = (MinStringSize * 100 / (iFontSize * 180)) - 2;
            // Work out the number of lines we are going to need, round up
            int iCols = m_hGame.WordList.Count / iPerLine + 1;

            // Now get the size required for it at this size, with the minimum being the 5th size
            // as the border is bigger than a single line. If the width is too big fix that too.
            Size hRequiredSize = Interface_Element_String_List.MeasureSizeForLayout(m_hGame.Heading,  
                                                                                    m_hGame.WordList,
                                                                                    hLayout.BoardFontName,
                                                                                    hGraphics,
                                                                                    iFontSize, iCols,
                                                                                    TIGER_SURROUND_STYLE.BORDER);
            // With those figures the per-line limit is 54000 / 3600 - 2 = 13. Twenty words then
            // give 20 / 13 + 1 = 2 columns, while 26 words give 3, because an exact multiple still
            // gets the extra column. If a large font relative to MinStringSize brings the limit to
            // zero, that division throws DivideByZeroException.
            if (m_xBoardRect.Width - (hRequiredSize.Width + iDividerMargin) > m_xBoardRect.Height)
            {
                hRequiredSize.Width = m_xBoardRect.Width - (m_xBoardRect.Height + iDividerMargin);
            }

            // Need to figure out pixels per character for width and clip if needed.
            m_hStringList = new Interface_Element_String_List(m_hGame.Heading,
                                                              m_hGame.WordList,
                                                              hLayout.BoardFontName,
                                                              iFontSize,
                                                              iCols,
                                                              m_xBoardRect.Right - hRequiredSize.Width,
                                                              m_xBoardRect.Top,
                                                              hRequiredSize.Width,
                                                              hRequiredSize.Height,
                                                              TIGER_SURROUND_STYLE.BORDER,
                                                              hLayout.BoardColour);

            // Bottom right area - for help and information. Spacing decided by StringList's height.
            Rectangle xInformationRect = new Rectangle(m_xBoardRect.Right - hRequiredSize.Width,
                                                       m_xBoardRect.Top + hRequiredSize.Height + iSpacingMargin,
                                                       hRequiredSize.Width,
                                                       m_xBoardRect.Height - (hRequiredSize.Height + iSpacingMargin));

            // Information element.
            m_hInfoList = new Interface_Element_Dynamic_Text(xInformationRect.Left, 
                                                         xInformationRect.Top, 
                                                         xInformationRect.Width, 
                                                         xInformationRect.Height,
                                                         hLayout.MinMargin / 3,
                                                         TIGER_SURROUND_STYLE.BORDER,
                                                         hLayout.BoardColour,
                                                         1);
            int iDefaultSize = 60;
            // This is five percent of the board width, so 50 pixels for a 1000 pixel board.
            int iInfoWidth = m_xBoardRect.Width * 50 / 1000;

            // Add the time marker
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WS_TIME),
                                hLayout.InterfaceFontName,
                                hLayout.BoardFontColour,
                                iInfoWidth,
                                iDefaultSize,
                                18,
                                0);
            // The index returned for the clock line is kept so HandleTimer can replace only that
            // text each second.
            m_iTimeRef =
            m_hInfoList.AddText("00:00:00",
                                hLayout.InterfaceFontName,
                                hLayout.BoardFontColour,
                                iInfoWidth,
                                iDefaultSize,
                                18,
                                1);
            // Sizing has to happen before Bounds is read below, because the help panel is placed
            // under the height the info panel actually takes.
            m_hInfoList.SizeElements(hGraphics);

            // Size element, then use that to get the actual area and add the border plus spacing
            Rectangle hSizeRect = m_hInfoList.Bounds;
            Rectangle hHelpFill = new Rectangle(xInformationRect.Left,
                                                xInformationRect.Top,
                                                xInformationRect.Width,
                                                hSizeRect.Height);

            // The help panel starts one margin below the info panel. Render draws it only when its
            // bottom edge stays within the puzzle area.
            Rectangle hFinalPos = new Rectangle(xInformationRect.Left,
                                                hHelpFill.Bottom + iSpacingMargin,
                                                xInformationRect.Width,
                                                m_xBoardRect.Height - (hHelpFill.Height + iSpacingMargin));

            // Help/demo element
            m_hHelpList = new Interface_Element_Dynamic_Text(hFinalPos.X,
                                                             hFinalPos.Y,
                                                             hFinalPos.Width,
                                                             hFinalPos.Height,
                                                             hLayout.MinMargin / 3,
                                                             TIGER_SURROUND_STYLE.BORDER,
                                                             hLayout.BoardColour,
                                                             1);
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WS_SOLVE),
                                hLayout.InterfaceFontName,
                                hLayout.BoardFontColour,
                                iInfoWidth,
                                50,        // Size doesn't really matter it gets resized
                                18,
                                0);

            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GEN_EXIT),
                                hLayout.InterfaceFontName,
                                hLayout.BoardFontColour,
                                iInfoWidth,
                                80,        // upsize so all the text looks similar
                                10,
                                1);
            m_hHelpList.SizeElements(hGraphics);

            // Set up the board

            // Size of the puzzle board - make room for that area
            Size hPuzzleSize = m_xBoardRect.Size;
            Size hClientSize = m_xBoardRect.Size;

            // The puzzle area is the board rect minus the list and divider on the right; in the
            // 1000x600 example it is 600x600.
            Rectangle SizeRect = new Rectangle(m_xBoardRect.Left, m_xBoardRect.Top,
                                         hClientSize.Width - (hRequiredSize.Width + iDividerMargin), hPuzzleSize.Height);

            Rectangle PuzzleRect = SizeRect;

            m_xPuzzleRect = PuzzleRect;

            // Create the array of characters
            int iSizeX = m_hGame.Net.SizeX;
            int iSizeY = m_hGame.Net.SizeY;
            int iLen = iSizeX * iSizeY;

            // Pieces counts grid cells, for example 120 for a 12x10 grid, not words.
            m_hScore.Pieces = iLen;

            char[] xChar = new char[iLen];
            for (int i = 0; i < iLen; ++i)
            {
                // Each cell is read by flat index from 0 to SizeX * SizeY - 1 and upper-cased for
                // display.
                xChar[i] = Char.ToUpper(m_hGame.Net.GetElement(i));
            }

            // Put both elements centrally in the designated area
            m_hBoard = new Interface_Element_Word_Search(PuzzleRect.Width, PuzzleRect.Height, 
                                                         PuzzleRect.Left, PuzzleRect.Top, 
                                                         iSizeX, iSizeY, xChar,
                                                         this);

            int iMargin = m_hBoard.GetMargin();
            Rectangle xBoardRect = m_hBoard.GetBounds();
            // This is the board bounds inset by the board's margin on every side. It is both the
            // area shaded when the game ends and the only area where the acknowledging click
            // counts.
            Rectangle VictoryRect = new Rectangle(xBoardRect.Left + iMargin, xBoardRect.Top + iMargin,
                                                  xBoardRect.Width - iMargin * 2, xBoardRect.Height - iMargin * 2);
            m_xIntRect = VictoryRect;

            // Information Strings
            int iInfoSize = m_xBoardRect.Width * 20 / 1000;
            // These are two and ten percent of the board width, so 20 and 100 pixels for a 1000
            // pixel board.
            int iFailureInfoSize = m_xBoardRect.Width * 100 / 1000;

            // Status rectangle and overlay text elements
            m_hStatusDisplay =  new Interface_Element_Dynamic_Text(
                                                        m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5,
                                                        m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, 
                                                        m_xPuzzleRect.Width * 3 / 5, 
                                                        m_xPuzzleRect.Height / 2, 
                                                        hLayout.MinMargin / 3,
                                                        TIGER_SURROUND_STYLE.BORDER,
                                                        hLayout.BoardColour,
                                                        2);

            m_hStatusDisplay.AddText(
                Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WS_COMPLETE),
                                                hLayout.BoardFontName,
                                                hLayout.BoardFontColour,
                                                iFailureInfoSize, 
                                                90, // 45 degrees to top right.
                                                16, 
                                                0);

            m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GEN_ASK_HELPER),
                                                hLayout.BoardFontName,
                                                hLayout.BoardFontColour,
                                                iInfoSize,
                                                90, // 45 degrees to top right.
                                                18,
                                                1);

            // The failure panel shares the status panel's rectangle: the middle three fifths of
            // the puzzle width and the lower half of its height. Render draws only one of the two.
            m_hFailure =    new Interface_Element_Dynamic_Text(
                                                        m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5,
                                                        m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2,
                                                        m_xPuzzleRect.Width * 3 / 5,
                                                        m_xPuzzleRect.Height / 2,
                                                        hLayout.MinMargin / 3,
                                                        TIGER_SURROUND_STYLE.BORDER,
                                                        hLayout.BoardColour,
                                                        2);
            m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WS_TIMEOUT),
                                                hLayout.InterfaceFontName,
                                                hLayout.BoardFontColour,
                                                iFailureInfoSize,
                                                90, // 45 degrees to top right.
                                                16,
                                                0);

            m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GEN_ASK_HELPER),
                                                hLayout.InterfaceFontName,
                                                hLayout.BoardFontColour,
                                                iInfoSize,
                                                90, // 45 degrees to top right.
                                                18,
                                                1);
        }


        /// <summary>
        /// Tells the interface to render itself with this graphics handle
        /// </summary>
        /// <param name="hArgs">Contains the graphics handle and temporary area where rendering is valid</param>
        /// <param name="hDisplay">Display Data, this may be used to re-size the interface.</param>
        public override void Render(System.Windows.Forms.PaintEventArgs hArgs, DisplayData hDisplay)
        {
            // Nothing is drawn while the interface reports itself as not initialised.
            if (!this.Initialised)
            {
                return;
            }
            base.Render(hArgs, hDisplay);

            // Set if we need to re-size
            SetDisplayData(hDisplay);

            base.Render(hArgs, hDisplay);
            m_hBoard.Render(hArgs);

            // And the strings board
            m_hStringList.Render(hArgs);

            // Information panel
            m_hInfoList.Render(hArgs);

            // Help if there's room
            Rectangle xHelpPos = m_hHelpList.Bounds;
            // The help panel is drawn only when its bottom edge does not pass the bottom of the
            // puzzle area.
            if (xHelpPos.Bottom <= m_xPuzzleRect.Bottom)
            {
                m_hHelpList.Render(hArgs);
            }

            if (m_hGame.Finished || m_bFailed)
            {
                Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
                if (hLayout == null)
                {
                    throw new Tiger_Generic_Exception("Could not get layout options");
                }

                // Size the area
                float fRatio;
                // This is a linear ramp from 0 when the game ends to 1 after 2000 ms.
                if (m_iFailedTimer <= 2000)     // Fade square in
                {
                    fRatio = (float)(((double)m_iFailedTimer / 2000.0));
                }
                else
                {
                    fRatio = 1.0f;
                }

                // Smoothstep r*r*(3 - 2r), then a square root. At 1000 ms r is 0.5, smoothstep
                // gives 0.5 and the root about 0.707. The clamps below hold the result within 0 to
                // 1.
                fRatio = (float)System.Math.Sqrt(fRatio * fRatio * (3.0f - fRatio * 2.0f));
                if (fRatio < 0.0f)
                {
                    fRatio = 0.0f;
                }
                if (fRatio > 1.0f)
                {
                    fRatio = 1.0f;
                }

                int iFill = (int)(fRatio * 255.0 + 0.5);
                // Alpha tops out at 160 of 255. Continuing the example, 0.707 gives 180, which
                // scales to 180 * 160 / 255 = 112.
                iFill = iFill * 160 / 255;
                uint uiColour;
                if (m_bFailed)
                {
                    uiColour = hLayout.FailureBlend;
                }
                else
                {
                    uiColour = hLayout.SuccessBlend;
                }
                // The alpha is added above the blend colour's low 24 bits, so FailureBlend and
                // SuccessBlend need a zero top byte for the alpha to come out as iFill.
                Color xColour = System.Drawing.Color.FromArgb((int)((iFill << 24) + uiColour));

                hArgs.Graphics.FillRectangle(new System.Drawing.SolidBrush(xColour), m_xIntRect);

                // After a lock time show the succes/failure message
                const int iWaitTime = 2000;
                // The result message appears only once the 2000 ms fade has run its course.
                if (m_iFailedTimer >= iWaitTime)
                {
                    if (m_hGame.Finished)
                    {
                        m_hStatusDisplay.Render(hArgs);
                    }
                    else if (m_hFailure != null)
                    {
                        m_hFailure.Render(hArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Tells the interface to handle this mouse event.
        /// </summary>
        /// <param name="eType">Mouse down, up or move.</param>
        /// <param name="hArgs">Mouse handle, containing button tyoe and position</param>
        /// <returns>Returns true if the event was handled, false if not</returns>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, System.Windows.Forms.MouseEventArgs hArgs)
        {
            // While the end overlay is shown, board clicks are ignored. A left press inside
            // m_xIntRect sets m_bValidated even during the fade, but IsFinished and IsFailed still
            // wait for 2000 ms.
            if (m_hGame.Finished || m_bFailed)
            {
                // Once finished or failed, a left click on the result area acknowledges it
                if (eType == MOUSE_EVENT_TYPE.MOUSE_DOWN
                    && m_xIntRect.Contains(hArgs.X, hArgs.Y)
                    && hArgs.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    m_bValidated = true;
                    return true;
                }
            }
            else if (m_hBoard != null)
            {
                if (m_hBoard.HandleMouse(eType, hArgs))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This advances the end-of-game fade or the game clock, never both on the same tick.
        /// </summary>
        public override void HandleTimer(int iInterval)
        {
            if (m_hGame.Finished || m_bFailed)       // Allows animation of winning graphic.
            {
                m_iFailedTimer += iInterval;
                const int iWaitTime = 2000;

                // Repainting continues until the first tick past 2000 ms so that the last fade
                // frame and the message get drawn. With 100 ms ticks, the tick reaching 2100 still
                // repaints because the previous value was 2000, and the one reaching 2200 does
                // not.
                if (m_iFailedTimer - iInterval <= iWaitTime)
                {
                    m_hForm.Invalidate(m_xPuzzleRect);
                }
                // The clock stops once the game is finished or failed.
                return;
            }

            // The time text is rebuilt only when the whole-second count changes; 950 ms plus 100
            // ms moves from second 0 to second 1.
            int iPrevSecond = m_iTimer / 1000;
            m_iTimer += iInterval;
            int iSecond = m_iTimer / 1000;

            // Change the time string
            if (iPrevSecond != iSecond)
            {
                // The display is hh:mm:ss, so 3725 seconds reads 01:02:05.
                m_hScore.TimeElapsed = iSecond;
                // Set the string on the element.
                m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", (iSecond / 3600) % 99, (iSecond / 60) % 60, iSecond % 60), m_iTimeRef);

                // Re-draw the area
                Rectangle hInvalidRect = m_hInfoList.Bounds;
                m_hForm.Invalidate(hInvalidRect);
            }
        }

        /// <summary>
        /// The interface must be able to be saved down
        /// </summary>
        /// <param name="hStream">The serialisation may need to be flushed down to the stream if it does it's own version</param>
        /// <param name="hWriter">Same with writer, don't want to mix the two.</param>
        /// <param name="hFormatter">The binary or soap formatter</param>
        /// <returns>Returns true for success, false for failure</returns>
        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            // Get that base information
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            int iVersion = 0;
            hWriter.Write(iVersion);

            // Save data
            SaveData_V0 hSaveData = new SaveData_V0();
            // These flags precede the display handle and the elements so LoadFromStream knows
            // which element records follow. The write order here must match the read order there.
            hSaveData.m_bBoardExists = m_hBoard != null ? true : false;
            hSaveData.m_bStringListExists = m_hStringList != null ? true : false;

            // Save this down
            hFormatter.Serialize(hStream, hSaveData);

            // Serialise any handles we have (but flag them in hSaveData as section on Load())
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hDisplayData, hStream, hWriter, hFormatter);

            // Save down the board
            if (m_hBoard != null)
            {
                if (!m_hBoard.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            // Save down the string
            if (m_hStringList != null)
            {
                if (!m_hStringList.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            // This is the end marker, compared against the same constant in LoadFromStream.
            int iCheckValue = 550670761;
            hWriter.Write(iCheckValue);

            return bSuccess;
        }

        /// <summary>
        /// Load from the stream. Since the Tiger Interface can be changed dynamicaly
        /// we have to re-save everything.
        /// </summary>
        /// <param name="hCurrentGame">The logic of the game. Will be passed the correct Tiger_Game_Wordsearch</param>
        /// <param name="hForm">The form we will be working in</param>
        /// <param name="hStream">The stream to deserialise from</param>
        /// <param name="hReader">The reader, you can read an int out if you know it's a version number</param>
        /// <param name="hFormatter">Read out any special types</param>
        /// <returns>True for success, false for failure (the main menu will be shown instead)</returns>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, 
                                            System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // An unknown version skips everything in between, but the check value is still read
            // and the game still assigned.
            if (iVersion != 0)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Get the handle back out for the display
                m_hDisplayData = (DisplayData)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

                // Get components if needed
                m_hBoard = null;
                // Both elements are cleared first, so one missing from the save stays null.
                m_hStringList = null;

                if (hSaveData.m_bBoardExists)
                {
                    m_hBoard = new Interface_Element_Word_Search();
                    if (!m_hBoard.LoadFromStream(this, hStream, hReader, hFormatter))
                    {
                        bSuccess = false;
                    }
                }
                if (hSaveData.m_bStringListExists)
                {
                    m_hStringList = new Interface_Element_String_List();
                    if (!m_hStringList.LoadFromStream(this, hStream, hReader, hFormatter))
                    {
                        bSuccess = false;
                    }
                }
            }

            // Set the game
            m_hGame = (Tiger_Game_Wordsearch)hCurrentGame;

            int iCheckValue = hReader.ReadInt32();
            if (iCheckValue != 550670761)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Invalidates the whole form to re-draw it all.
        /// </summary>
        public void Invalidate()
        {
            if (m_hForm != null)
            {
                m_hForm.Invalidate();
            }
        }

        /// <summary>
        /// This could be pushed down the chain but I just added it to the interfact to get the
        /// game working.
        /// </summary>
        /// <param name="iPrimary">The first chosen position</param>
        /// <param name="iSecondary">The second chosen position</param>
        /// <returns>The feedback from the game for this choice</returns>
        public TIGER_CHOICE_FEEDBACK Choose(int iPrimary, int iSecondary)
        {
            // The list is crossed out using the game's LastChoiceIndex, which is read after
            // m_hGame.Choose so it refers to this choice, and only for NEW or SUCCESS.
            if (m_hGame == null || m_hGame.Net == null)
            {
                throw new Tiger_Generic_Exception("Game not set or set-up correctly");
            }

            // Pass to the game to call all the handler and sound stuff
            TIGER_CHOICE_FEEDBACK eReturn = m_hGame.Choose(iPrimary, iSecondary);

            // Check for success
            if (eReturn == TIGER_CHOICE_FEEDBACK.NEW || eReturn == TIGER_CHOICE_FEEDBACK.SUCCESS)
            {
                // Cross it out
                m_hStringList.SetCrossOut(m_hGame.LastChoiceIndex, true);
            }

            return eReturn;
        }
        /// <summary>
        /// Is the game finished?
        /// </summary>
        /// <returns>True once the game is finished, the message shown and acknowledged</returns>
        public override bool IsFinished()
        {
            // This returns true only when the game reports finished, the fade has run 2000 ms and
            // the result area has been clicked.
            return m_hGame.Finished && m_iFailedTimer >= 2000 && m_bValidated;
        }

        /// <summary>
        /// The failed state uses the same three conditions, with m_bFailed in place of the game's
        /// finish flag.
        /// </summary>
        public override bool IsFailed()
        {
            return m_bFailed && m_iFailedTimer >= 2000 && m_bValidated;
        }

        public override void GiveUp()
        {
            // Giving up after the game has ended does nothing, so the sound and the score are not
            // applied twice.
            if (m_hGame.Finished || m_bFailed)
            {
                return;
            }

            Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.FAILURE_GAME);
            
            // Errors is set to the gave-up marker rather than to a count.
            m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;

            // Resetting the timer starts the fade from zero, and HandleTimer counts it up because
            // m_bFailed is now set.
            m_iFailedTimer = 0;
            m_bFailed = true;

            return;
        }

        /// <summary>
        /// Re-size the board when the display data changes.
        /// </summary>
        /// <param name="hDisplay">The data affecting the sizing of these elements.</param>
        protected void SetDisplayData(DisplayData hDisplay)
        {
            // This is called from every Render. The layout is recomputed only when the passed
            // display data differs from the stored copy, which is then overwritten; only the board
            // is moved and resized.
            if (m_hDisplayData == null)
            {
                throw new Tiger_Generic_Exception("Display data has not been initialised");
            }
            if (hDisplay == null)
            {
                throw new Tiger_Generic_Exception("Passing in bad display data handle");
            }

            // Resize them:
            if (!m_hDisplayData.op_Equality(hDisplay))
            {
                // Save down the new display information
                m_hDisplayData.op_Assign(hDisplay);

                // Calculate the board
                Rectangle BoardRectangle = this.CalculateBoardRect();

                // Position the board inside it
                m_hBoard.SetPosition(BoardRectangle.Left, BoardRectangle.Top);

                Size hPuzzleSize = BoardRectangle.Size;
                Size hClientSize = BoardRectangle.Size;

                m_hBoard.SetSize(hClientSize.Width, hPuzzleSize.Height);
            }
        }

        /// <summary>
        /// The board is the client area inset by MinMargin on every side. A 1024x768 client with a
        /// margin of 16 gives 992x736, placed 16 pixels in from the client's own origin.
        /// </summary>
        protected Rectangle CalculateBoardRect()
        {
            // Get the options
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            if (hLayout == null)    // Options are corrupted!
            {
                throw new Tiger_Generic_Exception("Layout options invalid");
            }

            // Calculate the bounds of the board in its container
            int iMargin = hLayout.MinMargin;
            int iBorder = hLayout.MinMargin;

            Size hClientSize = m_hDisplayData.ClientRect.Size;
            int iBoardWidth = hClientSize.Width - iMargin * 2;
            int iBoardHeight = m_hDisplayData.ClientRect.Size.Height - iBorder * 2;

            Rectangle BoardRectangle = new Rectangle(iMargin + m_hDisplayData.ClientRect.Left,
                                                     iBorder + m_hDisplayData.ClientRect.Top,
                                                     iBoardWidth, iBoardHeight);

            return BoardRectangle;
        }

        /// <summary>
        /// Serialisation version will often require this structure.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// These flags tell LoadFromStream whether a board or string list record follows in the
            /// stream.
            /// </summary>
            public bool m_bBoardExists;
            public bool m_bStringListExists;
        };
    }
}
