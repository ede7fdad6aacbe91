// The score screen: after a game it shows the game's record (OK, and Play Again outside a workout);
// with no record (the launch screen's Stats) it graphs the current profile's history, by category.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// Score screen with two modes, chosen by whether SetScoreRecord left a record. With a record
    /// it shows the game's figures in a table; with none it shows filter buttons and a graph of the
    /// profile's history. The owner reads Finished and PlayAgain to learn which button closed the
    /// screen.
    /// </summary>
    class Tiger_Score_Interface : Tiger_Interface
    {
        // Button IDs: OK, Play Again, and the history filters (all games, then the four categories)
        protected const int c_iOKButton = 0;
        /// <summary>
        /// Play Again shares the button-ID space with OK, so the IDs must stay distinct for
        /// OnButtonToggle to tell them apart.
        /// </summary>
        protected const int c_iPlayAgainButton = 1;
        /// <summary>
        /// Filter buttons take IDs 10 to 14. OnButtonToggle maps ID 10 to filter -1 (all games) and
        /// ID 10 + k + 1 to category k; for example, ID 12 gives 12 - 10 - 1 = 1.
        /// </summary>
        protected const int c_iFilterAllButton = 10;
        /// <summary>
        /// One "all games" button plus one per category. This must match the number of
        /// TIGER_TEXT_GAME_TYPE_ texts that GetFilterName reaches.
        /// </summary>
        protected const int c_iNumFilters = 5;

        public Tiger_Score_Interface()
        {
        }

        // Called before Initialise; null shows the profile's history
        public void SetScoreRecord(Tiger_Score_Record hRecord)
        {
            // Keeps its own Tiger_Score_Record built from the caller's one, not the caller's
            // instance; null selects history mode in Initialise.
            m_hRecord = (hRecord != null) ? new Tiger_Score_Record(hRecord) : null;
        }

        /// <summary>
        /// Builds every element from the display size, so it must run after SetScoreRecord. It also
        /// clears the Finished and PlayAgain flags for a fresh showing.
        /// </summary>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            // Without layout options no size or colour can be worked out, so the screen refuses to
            // build.
            if (hLayout == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            m_bFinished = false;
            m_bPlayAgain = false;

            // Board
            int iMinMargin = hLayout.MinMargin;
            // The board is inset by MinMargin on each side; for an 800x600 client area and a
            // margin of 10 it is 780x580 at (10, 10).
            m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iMinMargin, hDisplay.ClientRect.Top + iMinMargin,
                                         hDisplay.ClientRect.Width - iMinMargin * 2, hDisplay.ClientRect.Height - iMinMargin * 2);
            m_hBox = new Interface_Element_Box(m_xBoardRect.Left, m_xBoardRect.Top, m_xBoardRect.Width, m_xBoardRect.Height,
                                               TIGER_SURROUND_STYLE.SURROUND_RAISED_SINGLE, hLayout.BoardColour);
            // The interior rectangle sits inside the raised frame. Later positions are taken from
            // it or from the board rectangle.
            int iMargin = m_hBox.GetMargin();
            m_xIntRect = new Rectangle(m_xBoardRect.Left + iMargin, m_xBoardRect.Top + iMargin,
                                       m_xBoardRect.Width - iMargin * 2, m_xBoardRect.Height - iMargin * 2);

            // Heading: the game's name, or the history's
            string szHeading = (m_hRecord != null)
                ? Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0 + (int)m_hRecord.GameType)
                : Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_HISTORY);
            // The heading is 5.5% of the board width, by integer division: 780 * 55 / 1000 = 42.
            int iHeadingSize = m_xBoardRect.Width * 55 / 1000;
            // The measured heading height fixes where the sunken control box starts, further down.
            Size xHeadingSize = Interface_Element_Text.MeasureSpace(szHeading, hLayout.InterfaceFontName, iHeadingSize, hGraphics);
            m_hHeading = new Interface_Element_Text(szHeading, hLayout.InterfaceFontName, hLayout.BoardFontColour,
                                                    m_xBoardRect.Left + m_xBoardRect.Width / 2, m_xIntRect.Top + iMinMargin,
                                                    iHeadingSize, 16u, true);

            // OK, with Play Again beside it after a game that is not part of a workout
            bool bOfferPlayAgain = (m_hRecord != null && Tiger_Game_System.CurrentWorkout == null);
            // Button height is 6% of board width and width is three times that; with a 780 board
            // that is 46 and 138.
            int iButtonSize = m_xBoardRect.Width * 60 / 1000;
            int iButtonWidth = iButtonSize * 6 / 2;
            // With two buttons, OK is centred one button width left of the board centre and Play
            // Again one width right, leaving a gap one button wide between them.
            int iButtonCentre = m_xBoardRect.Left + m_xBoardRect.Width / 2;
            // The button row's top is the interior bottom less a margin and the button height, so
            // the buttons sit near the bottom edge.
            Tiger_Button_Options hButtonOptions = CreateButtonOptions(hLayout, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_OK),
                bOfferPlayAgain ? iButtonCentre - iButtonWidth : iButtonCentre, m_xIntRect.Bottom - (iMinMargin + iButtonSize),
                iButtonWidth, iButtonSize, c_iOKButton);
            m_hOKButton = new Interface_Element_Button(hButtonOptions, this);
            if (bOfferPlayAgain)
            {
                // Play Again reuses the OK options with only X, text and ID changed, so both
                // buttons share size, Y and colours.
                hButtonOptions.m_iPosX = iButtonCentre + iButtonWidth;
                hButtonOptions.m_hText = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_PLAY_AGAIN);
                hButtonOptions.m_iButtonID = c_iPlayAgainButton;
                m_hPlayAgainButton = new Interface_Element_Button(hButtonOptions, this);
            }

            // Sunken box between the heading and the buttons
            int iBoxTop = m_xIntRect.Top + iMinMargin * 2 + xHeadingSize.Height;
            // The control box fills from below the heading to one margin above the button row;
            // m_iPosY is the same for both buttons.
            int iBoxHeight = hButtonOptions.m_iPosY - iMinMargin - iBoxTop;
            int iFrameWidth = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE);
            // The control box is inset by the raised frame's margin; m_xInnerRect is then inset
            // again by the sunken frame plus that margin, and all content is laid out in it.
            Rectangle xControlRect = new Rectangle(m_xIntRect.Left + iMargin, iBoxTop + iMargin,
                                                   m_xIntRect.Width - iMargin * 2, iBoxHeight - iMargin * 2);
            m_hControlBox = new Interface_Element_Box(xControlRect.Left, xControlRect.Top, xControlRect.Width, xControlRect.Height,
                                                      TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE, hLayout.DataTransCol);
            m_xInnerRect = new Rectangle(xControlRect.Left + iFrameWidth + iMargin, xControlRect.Top + iFrameWidth + iMargin,
                                         xControlRect.Width - (iFrameWidth + iMargin) * 2, xControlRect.Height - (iFrameWidth + iMargin) * 2);

            // The gradient is one pixel taller than the interior, matching the size Render draws
            // it at.
            m_hBackground = Tiger_Graphics.MakeGradient(m_xIntRect.Width, m_xIntRect.Height + 1, hLayout.GradientCol1, hLayout.GradientCol2);

            if (m_hRecord != null)
            {
                // Record mode fills m_hSummary and m_hBreakdown; history mode fills m_hSummary,
                // m_hGraph and the filter buttons. Render, HandleMouse and HandleTimer null-check
                // the mode-specific fields.
                CreateRecordElements(hLayout, hGraphics);
            }
            else
            {
                CreateHistoryElements(hLayout, hGraphics);
            }
        }

        // The figures of the game just played, as the game filled them, under its weighted score
        protected void CreateRecordElements(Tiger_Layout_Options hLayout, Graphics hGraphics)
        {
            // The shown total is weighted score plus bonus, the same sum the history graph plots
            // per record.
            Tiger_Score xScore = m_hRecord.CalculateWeightedScore();
            string szSummary = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_TOTAL), xScore.m_iScore + xScore.m_iBonus);
            // The font size is fitted to a space 65% of the inner width in each direction. The
            // same size is then used for every breakdown row.
            int iSummarySpace = m_xInnerRect.Width * 65 / 100;
            int iSummarySize = Interface_Element_Text.GetFontSizeToFitBounds(szSummary, hLayout.InterfaceFontName, iSummarySpace, iSummarySpace,
                                                                             m_xBoardRect.Width * 50 / 1000, 8, false, hGraphics);
            Size xSummarySize = Interface_Element_Text.MeasureSpace(szSummary, hLayout.InterfaceFontName, iSummarySize, hGraphics);
            m_hSummary = new Interface_Element_Text(szSummary, hLayout.InterfaceFontName, hLayout.BoardFontColour,
                                                    m_xInnerRect.Left + m_xInnerRect.Width / 2, m_xInnerRect.Top, iSummarySize, 16u, true);

            // The table is half the inner width, starting a quarter in so it is centred, and runs
            // from under the summary to the inner bottom, with two columns for label and value.
            int iTableTop = m_xInnerRect.Top + xSummarySize.Height + hLayout.MinMargin;
            m_hBreakdown = new Interface_Element_Table(m_xInnerRect.Left + m_xInnerRect.Width / 4, iTableTop,
                                                       m_xInnerRect.Width / 2, m_xInnerRect.Bottom - iTableTop, 2,
                                                       m_xInnerRect.Width * 20 / 1000 + hLayout.MinMargin, hLayout.MinMargin / 3,
                                                       TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE, 8u, hLayout.Transparent);

            int iTime = m_hRecord.TimeElapsed;
            // Rows with a zero or negative value are left out, so each game shows only the figures
            // it fills. Errors is the one row always shown.
            if (iTime > 0)
            {
                // Seconds are split into h:m:s; 3725 gives 01:02:05. Hours are reduced modulo 99.
                AddRow(hLayout, iSummarySize, TIGER_TEXT_TYPE.TIGER_TEXT_TIME_TAKEN,
                       string.Format("{0:D2}:{1:D2}:{2:D2}", (iTime / 3600) % 99, (iTime / 60) % 60, iTime % 60));
            }
            if (m_hRecord.Moves > 0)
            {
                AddRow(hLayout, iSummarySize, TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_MOVES, m_hRecord.Moves.ToString());
            }
            // An error count at or above c_iGaveUp shows the gave-up text instead of a number.
            AddRow(hLayout, iSummarySize, TIGER_TEXT_TYPE.TIGER_TEXT_ERRORS,
                   (m_hRecord.Errors >= Tiger_Score_Record.c_iGaveUp) ? Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_GAVE_UP)
                                                                    : m_hRecord.Errors.ToString());
            if (m_hRecord.Pieces > 0)
            {
                AddRow(hLayout, iSummarySize, TIGER_TEXT_TYPE.TEXT_PIECES, m_hRecord.Pieces.ToString());
            }
            if (m_hRecord.TotalStages > 0)
            {
                AddRow(hLayout, iSummarySize, TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_STAGES,
                       string.Format("{0} / {1}", m_hRecord.StagesCompleted, m_hRecord.TotalStages));
            }
            if (m_hRecord.PercentOfStageCompleted > 0)
            {
                AddRow(hLayout, iSummarySize, TIGER_TEXT_TYPE.TIGER_TEXT_PERCENT_COMPLETED,
                       string.Format("{0}%", m_hRecord.PercentOfStageCompleted));
            }
            // Sizing runs once, after every row has been added.
            m_hBreakdown.SizeElements(hGraphics);
        }

        /// <summary>
        /// Adds one label/value pair: the label goes in column 0 and the value in column 1, both at
        /// the summary's font size.
        /// </summary>
        protected void AddRow(Tiger_Layout_Options hLayout, int iFontSize, TIGER_TEXT_TYPE eLabel, string szValue)
        {
            m_hBreakdown.AddText(Tiger_Text_System.GetText(eLabel), 0, hLayout.InterfaceFontName, 8, iFontSize, hLayout.BoardFontColour, false);
            m_hBreakdown.AddText(szValue, 1, hLayout.InterfaceFontName, 8, iFontSize, hLayout.BoardFontColour, true);
        }

        // A row of filter buttons, the filtered count and average, and the graph of the filtered scores
        protected void CreateHistoryElements(Tiger_Layout_Options hLayout, Graphics hGraphics)
        {
            int iMinMargin = hLayout.MinMargin;
            int iButtonHeight = m_xBoardRect.Width * 50 / 1000;
            // Five buttons share the inner width with four gaps; an inner width of 700 and a
            // margin of 10 give (700 - 40) / 5 = 132.
            int iButtonWidth = (m_xInnerRect.Width - iMinMargin * (c_iNumFilters - 1)) / c_iNumFilters;
            m_haxFilterButtons = new Interface_Element_Button[c_iNumFilters];
            for (int i = 0; i < c_iNumFilters; ++i)
            {
                // Button i is named for filter i - 1, so button 0 is "all games". Its centre X is
                // the left edge plus i steps of width plus gap, plus half a width.
                Tiger_Button_Options hOptions = CreateButtonOptions(hLayout, GetFilterName(i - 1),
                    m_xInnerRect.Left + (iButtonWidth + iMinMargin) * i + iButtonWidth / 2, m_xInnerRect.Top,
                    iButtonWidth, iButtonHeight, c_iFilterAllButton + i);
                m_haxFilterButtons[i] = new Interface_Element_Button(hOptions, this);
            }

            int iSummaryTop = m_xInnerRect.Top + iButtonHeight + iMinMargin;
            // The font is sized for the summary filled with large sample values (99999 games,
            // average 100), so later counts fit the same size. The element is created with this
            // text and SetFilter replaces it.
            string szWidest = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_HISTORY_SUMMARY), 99999, 100);
            int iSummarySize = Interface_Element_Text.GetFontSizeToFitBounds(szWidest, hLayout.InterfaceFontName, m_xInnerRect.Width, m_xInnerRect.Width,
                                                                             m_xBoardRect.Width * 35 / 1000, 8, false, hGraphics);
            Size xSummarySize = Interface_Element_Text.MeasureSpace(szWidest, hLayout.InterfaceFontName, iSummarySize, hGraphics);
            m_hSummary = new Interface_Element_Text(szWidest, hLayout.InterfaceFontName, hLayout.BoardFontColour,
                                                    m_xInnerRect.Left + m_xInnerRect.Width / 2, iSummaryTop, iSummarySize, 16u, false);

            // The graph takes the space from under the summary to the inner bottom. Its gradient
            // runs in the reverse colour order to the board background and is sized inside the
            // sunken frame.
            int iGraphTop = iSummaryTop + xSummarySize.Height + iMinMargin;
            int iGraphHeight = m_xInnerRect.Bottom - iGraphTop;
            int iGraphMargin = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE);
            Bitmap hGraphBackground = Tiger_Graphics.MakeGradient(m_xInnerRect.Width - iGraphMargin * 2, iGraphHeight - iGraphMargin * 2 + 1,
                                                                  hLayout.GradientCol2, hLayout.GradientCol1);
            m_hGraph = new Interface_Element_Graph(m_xInnerRect.Left, iGraphTop, m_xInnerRect.Width, iGraphHeight,
                                                   TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE, hLayout.Transparent, hGraphBackground,
                                                   m_xBoardRect.Width * 28 / 1000, m_xBoardRect.Width * 20 / 1000, iMinMargin);

            // Fills the graph and summary with every game on first display. It needs m_hGraph and
            // m_hSummary to exist already, so it comes last.
            SetFilter(-1);
        }

        // iFilter: -1 for every game, else a TIGER_GAME_CATEGORY
        protected void SetFilter(int iFilter)
        {
            // With no current profile an empty history is used, so the graph gets an empty series
            // and the count is 0.
            Tiger_Profile hProfile = Tiger_Profile_System.GetCurrentProfile();
            Tiger_Score_History hHistory = (hProfile != null) ? hProfile.ScoreHistory : new Tiger_Score_History();
            if (iFilter >= 0)
            {
                // Category filtering works on a history returned by FilterByCat, which replaces
                // the local reference; the profile's own reference is left in place.
                hHistory = hHistory.FilterByCat((TIGER_GAME_CATEGORY)iFilter);
            }

            // One point per record in history order, each being weighted score plus bonus, the
            // same total the record screen shows.
            int[] aiScores = new int[hHistory.NumRecords];
            for (int i = 0; i < aiScores.Length; ++i)
            {
                Tiger_Score xScore = hHistory.GetRecord(i).CalculateWeightedScore();
                aiScores[i] = xScore.m_iScore + xScore.m_iBonus;
            }

            string szName = GetFilterName(iFilter);
            // A single series, named after the filter, which also becomes the graph's title.
            m_hGraph.SetData(new int[][] { aiScores }, new string[] { szName }, true, false);
            m_hGraph.SetLabels(szName, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_GRAPH_Y),
                               Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_GRAPH_X));
            // The summary shows the filtered record count and the filtered history's average
            // score.
            m_hSummary.Text = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_HISTORY_SUMMARY),
                                            hHistory.NumRecords, hHistory.AverageScore);
        }

        protected static string GetFilterName(int iFilter)
        {
            // Any negative filter means all games. Otherwise the category is an offset from
            // TIGER_TEXT_GAME_TYPE_0, so those texts must be consecutive in category order.
            if (iFilter < 0)
            {
                return Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_ALL_GAMES);
            }
            return Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GAME_TYPE_0 + iFilter);
        }

        protected Tiger_Button_Options CreateButtonOptions(Tiger_Layout_Options hLayout, string szText, int iCentreX, int iTop, int iWidth, int iHeight, int iButtonID)
        {
            // Every button on this screen gets the same font and colours, is drawn from colour in
            // all three styles, and has a text size equal to its height.
            return new Tiger_Button_Options(null, szText, hLayout.ButtonFontName, hLayout.BoardFontColour, 8, iHeight, 80, false,
                                            iCentreX, iTop, iWidth, iHeight, 1, 16u, iButtonID,
                                            TIGER_BUTTON_STYLE.BUTTON_FROM_COLOUR, TIGER_BUTTON_STYLE.BUTTON_FROM_COLOUR, TIGER_BUTTON_STYLE.BUTTON_FROM_COLOUR,
                                            true, true, false, true, hLayout.ButtonDefaultColour, hLayout.ButtonSelectedColour);
        }

        /// <summary>
        /// Draw order matters: the frame first, then the gradient over the interior, then the
        /// sunken box, text, table or graph, and buttons last so nothing covers them.
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            m_hBox.Render(hArgs);
            hArgs.Graphics.DrawImage(m_hBackground, m_xIntRect.Left, m_xIntRect.Top, m_xIntRect.Width, m_xIntRect.Height + 1);
            m_hControlBox.Render(hArgs);
            m_hHeading.Render(hArgs);
            m_hSummary.Render(hArgs);
            if (m_hBreakdown != null)
            {
                m_hBreakdown.Render(hArgs);
            }
            if (m_hGraph != null)
            {
                m_hGraph.Render(hArgs);
            }
            if (m_haxFilterButtons != null)
            {
                foreach (Interface_Element_Button hButton in m_haxFilterButtons)
                {
                    hButton.Render(hArgs);
                }
            }
            m_hOKButton.Render(hArgs);
            if (m_hPlayAgainButton != null)
            {
                m_hPlayAgainButton.Render(hArgs);
            }
        }

        /// <summary>
        /// Events go to OK, then Play Again, then the filters, and stop at the first button that
        /// handles them.
        /// </summary>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            if (m_hOKButton.HandleMouse(eType, hArgs))
            {
                return true;
            }
            if (m_hPlayAgainButton != null && m_hPlayAgainButton.HandleMouse(eType, hArgs))
            {
                return true;
            }
            if (m_haxFilterButtons != null)
            {
                foreach (Interface_Element_Button hButton in m_haxFilterButtons)
                {
                    if (hButton.HandleMouse(eType, hArgs))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Only the Stats menu receives keys: Enter or Escape leaves it
        public override bool HandleKey(KEY_EVENT_TYPE eType, KeyEventArgs hArgs)
        {
            // Any other key is reported unhandled so the caller can deal with it.
            if (hArgs.KeyCode == Keys.Enter || hArgs.KeyCode == Keys.Escape)
            {
                m_bFinished = true;
                return true;
            }
            return false;
        }

        public override void HandleTimer(int iInterval)
        {
            // Every existing button gets the timer tick, presumably for its own state changes.
            m_hOKButton.HandleTimer(iInterval);
            if (m_hPlayAgainButton != null)
            {
                m_hPlayAgainButton.HandleTimer(iInterval);
            }
            if (m_haxFilterButtons != null)
            {
                foreach (Interface_Element_Button hButton in m_haxFilterButtons)
                {
                    hButton.HandleTimer(iInterval);
                }
            }
        }

        /// <summary>
        /// bRaised is ignored, so any toggle of a button triggers its action.
        /// </summary>
        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            if (iButtonID == c_iOKButton)
            {
                m_bFinished = true;
            }
            else if (iButtonID == c_iPlayAgainButton)
            {
                m_bPlayAgain = true;
            }
            else if (iButtonID >= c_iFilterAllButton && iButtonID < c_iFilterAllButton + c_iNumFilters)
            {
                // Converts the button ID to a filter (ID 10 gives -1, all games), rebuilds the
                // graph and summary, and repaints only the interior.
                SetFilter(iButtonID - c_iFilterAllButton - 1);
                m_hForm.Invalidate(m_xIntRect);
            }
        }

        /// <summary>
        /// Giving up has no meaning on a score screen, so it does nothing.
        /// </summary>
        public override void GiveUp()
        {
        }

        public bool Finished
        {
            get { return m_bFinished; }
        }

        /// <summary>
        /// Settable so the owner can clear the request once it has been acted on.
        /// </summary>
        public bool PlayAgain
        {
            get { return m_bPlayAgain; }
            set { m_bPlayAgain = value; }
        }

        #region File save and load
        /// <summary>
        /// Writes the base data, version 0, the SaveData_V0 flags, the background bitmap if
        /// present, each non-null element in Elements() order, the filter buttons, the record, and
        /// the end marker. A failing part clears the result but writing continues, so the layout
        /// stays the same for LoadFromStream.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bResult = base.SaveToStream(hStream, hWriter, hFormatter);

            int iVersion = 0;
            hWriter.Write(iVersion);

            Interface_Element[] ahElements = Elements();
            SaveData_V0 hSave = new SaveData_V0();
            hSave.m_bPlayAgain = m_bPlayAgain;
            hSave.m_bRecordExists = (m_hRecord != null);
            hSave.m_bBackgroundExists = (m_hBackground != null);
            hSave.m_iNumFilterButtons = (m_haxFilterButtons != null) ? m_haxFilterButtons.Length : 0;
            // One existence flag per Elements() slot lets the loader skip null slots and keep the
            // stream aligned.
            hSave.m_abElementExists = new bool[ahElements.Length];
            for (int i = 0; i < ahElements.Length; ++i)
            {
                hSave.m_abElementExists[i] = (ahElements[i] != null);
            }
            hFormatter.Serialize(hStream, hSave);

            if (m_hBackground != null)
            {
                Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground, hStream, hWriter, hFormatter);
            }
            foreach (Interface_Element hElement in ahElements)
            {
                if (hElement != null && !hElement.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bResult = false;
                }
            }
            // Filter buttons are outside Elements() and are written after it, one per counted
            // button, matching the load loop.
            for (int i = 0; i < hSave.m_iNumFilterButtons; ++i)
            {
                if (!m_haxFilterButtons[i].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bResult = false;
                }
            }
            if (m_hRecord != null && !m_hRecord.SaveToStream(hWriter))
            {
                bResult = false;
            }

            // This sentinel is written last; LoadFromStream checks it against its own copy of the
            // constant, so the two must match.
            const int iEndMarker = 1398034258;
            hWriter.Write(iEndMarker);

            return bResult;
        }

        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // Reads back exactly the order SaveToStream wrote. An unknown version reads nothing
            // further before checking the end marker and returns false.
            bool bResult = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            switch (iVersion)
            {
                case 0:
                {
                    SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);
                    m_bPlayAgain = hSave.m_bPlayAgain;

                    m_hBackground = null;
                    if (hSave.m_bBackgroundExists)
                    {
                        // The background is read only when it was saved, otherwise it is left
                        // null, as the saved flag records.
                        m_hBackground = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
                    }

                    // Same order as Elements()
                    bool[] abExists = hSave.m_abElementExists;
                    // Indexes 0 to 7 must match the order in Elements(). Adding an element means
                    // changing both, and SaveData_V0 with them.
                    m_hBox = LoadElement<Interface_Element_Box>(abExists[0], ref bResult, hStream, hReader, hFormatter);
                    m_hControlBox = LoadElement<Interface_Element_Box>(abExists[1], ref bResult, hStream, hReader, hFormatter);
                    m_hHeading = LoadElement<Interface_Element_Text>(abExists[2], ref bResult, hStream, hReader, hFormatter);
                    m_hSummary = LoadElement<Interface_Element_Text>(abExists[3], ref bResult, hStream, hReader, hFormatter);
                    m_hBreakdown = LoadElement<Interface_Element_Table>(abExists[4], ref bResult, hStream, hReader, hFormatter);
                    m_hGraph = LoadElement<Interface_Element_Graph>(abExists[5], ref bResult, hStream, hReader, hFormatter);
                    m_hOKButton = LoadElement<Interface_Element_Button>(abExists[6], ref bResult, hStream, hReader, hFormatter);
                    m_hPlayAgainButton = LoadElement<Interface_Element_Button>(abExists[7], ref bResult, hStream, hReader, hFormatter);

                    m_haxFilterButtons = null;
                    if (hSave.m_iNumFilterButtons > 0)
                    {
                        m_haxFilterButtons = new Interface_Element_Button[hSave.m_iNumFilterButtons];
                        for (int i = 0; i < hSave.m_iNumFilterButtons; ++i)
                        {
                            // Every counted filter button was written, so each is read with the
                            // flag set to true.
                            m_haxFilterButtons[i] = LoadElement<Interface_Element_Button>(true, ref bResult, hStream, hReader, hFormatter);
                        }
                    }

                    m_hRecord = null;
                    if (hSave.m_bRecordExists)
                    {
                        // The record is created empty and filled from the reader, in the same
                        // place in the stream where SaveToStream wrote it.
                        m_hRecord = new Tiger_Score_Record();
                        if (!m_hRecord.LoadFromStream(hReader))
                        {
                            bResult = false;
                        }
                    }
                    break;
                }
                default:
                {
                    bResult = false;
                    break;
                }
            }

            const int iEndMarker = 1398034258;
            // A missing or different marker means the reads went out of step with what was
            // written, and the load is reported as failed.
            if (hReader.ReadInt32() != iEndMarker)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// This array fixes both the save order and the index of each flag in m_abElementExists.
        /// </summary>
        protected Interface_Element[] Elements()
        {
            return new Interface_Element[] { m_hBox, m_hControlBox, m_hHeading, m_hSummary, m_hBreakdown, m_hGraph,
                                             m_hOKButton, m_hPlayAgainButton };
        }
        #endregion

        #region Member variables
        /// <summary>
        /// Null in history mode; otherwise this screen's own Tiger_Score_Record, taken from the
        /// caller's.
        /// </summary>
        protected Tiger_Score_Record m_hRecord;
        protected bool m_bPlayAgain;

        protected Interface_Element_Box m_hBox;
        protected Interface_Element_Box m_hControlBox;
        protected Interface_Element_Text m_hHeading;
        protected Interface_Element_Text m_hSummary;
        /// <summary>
        /// Set only in record mode.
        /// </summary>
        protected Interface_Element_Table m_hBreakdown;
        /// <summary>
        /// Set only in history mode, together with m_haxFilterButtons.
        /// </summary>
        protected Interface_Element_Graph m_hGraph;
        protected Interface_Element_Button m_hOKButton;
        /// <summary>
        /// Null unless a record was shown outside a workout.
        /// </summary>
        protected Interface_Element_Button m_hPlayAgainButton;
        /// <summary>
        /// Null in record mode; in history mode one button per filter, where index i is filter i -
        /// 1.
        /// </summary>
        protected Interface_Element_Button[] m_haxFilterButtons;

        protected Bitmap m_hBackground;
        /// <summary>
        /// Area inside the sunken box where the history or record content is laid out.
        /// </summary>
        protected Rectangle m_xInnerRect;
        #endregion

        /// <summary>
        /// Flags that tell LoadFromStream which optional parts follow in the stream. It is written
        /// by the formatter, so changing its fields changes the saved format for version 0.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public bool m_bPlayAgain;
            public bool m_bRecordExists;
            public bool m_bBackgroundExists;
            public int m_iNumFilterButtons;
            public bool[] m_abElementExists;
        }
    }
}
