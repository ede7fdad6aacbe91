/*
 * Builds and runs the screen shown after a workout: Initialise lays out a raised board with a
 * heading, a one-line verdict, a four-column table of per-stage scores with a total row, a row of
 * game-type pictures with up, level or down arrows, and an OK button. Each verdict compares a
 * stage's weighted score with the profile's historical average for that game type through
 * CalculateDeltaForStage and CalculateAverageDelta, both of which read the shared
 * Tiger_Game_System.CurrentWorkout. Initialise must run before Render, mouse or timer calls,
 * because those use the elements it creates without null checks. SaveToStream and LoadFromStream
 * write and read one fixed sequence of versioned data, child elements and an end marker, so their
 * orders must stay matched.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// Interface screen that shows the results of a workout.
    /// </summary>
    class Tiger_Workout_Summary_Interface : Tiger_Interface
    {
        /// <summary>
        /// Raised outer frame around the whole board; its margin sets how far m_xIntRect is inset.
        /// </summary>
        protected Interface_Element_Box m_hBox;
        /// <summary>
        /// Lowered panel below the heading that holds the summary, the table and the pictures.
        /// </summary>
        protected Interface_Element_Box m_hControlBox;
        protected Interface_Element_Text m_hHeading;
        /// <summary>
        /// Four-column table of category, game name, score and verdict, filled by SetWorkout.
        /// </summary>
        protected Interface_Element_Table m_hBreakdown;
        protected Interface_Element_Text m_hSummary;
        protected Interface_Element_Button m_hOKButton;
        /// <summary>
        /// Per-stage arrays with one slot for each workout stage. Initialise sets the borders,
        /// bitmaps and arrows to null together when the pictures are too small to show. Render
        /// walks m_haxBitmaps.Length and uses the same index for the borders and arrows.
        /// </summary>
        protected Interface_Element_Box[] m_haxBitmapBorders;
        protected Interface_Element_Bitmap[] m_haxBitmaps;
        protected Interface_Element_Text[] m_haxBitmapLabels;
        protected Interface_Element_Bitmap[] m_haxArrows;
        /// <summary>
        /// Gradient drawn across m_xIntRect, one pixel taller than that rectangle both when it is
        /// created and when it is drawn.
        /// </summary>
        protected Bitmap m_hBackground;
        /// <summary>
        /// m_xInnerRect is m_xBackgroundRect inset by the board margin; the summary and the table
        /// are placed inside it.
        /// </summary>
        protected Rectangle m_xInnerRect;
        protected Rectangle m_xBackgroundRect;    
        /// <summary>
        /// Source of the score history; when it is null every delta is 0, so every verdict reads as
        /// average.
        /// </summary>
        protected Tiger_Profile m_hProfile;
        /// <summary>
        /// Font size fitted to the summary sentence in Initialise and reused for every table row,
        /// so it must be set before SetWorkout adds rows.
        /// </summary>
        protected int m_iSummaryFontSize;
        /// <summary>
        /// Guards SetWorkout so its rows are added only once after each Initialise.
        /// </summary>
        protected bool m_bWorkoutSet;

        /// <summary>
        /// Used when the screen is built fresh; the profile supplies the history that scores are
        /// compared against.
        /// </summary>
        public Tiger_Workout_Summary_Interface(Tiger_Profile hProfile)
        {
            m_hProfile = hProfile;
        }

        /// <summary>
        /// Leaves the profile null; LoadFromStream can restore it from saved data.
        /// </summary>
        public Tiger_Workout_Summary_Interface()
        {
        }

        /// <summary>
        /// Fills the breakdown table with one row per workout stage, then a closing total row. It
        /// does its work at most once until Initialise clears m_bWorkoutSet, and it needs
        /// m_hBreakdown and m_iSummaryFontSize set already. When there is no current workout no
        /// rows are added, but the flag is still set.
        /// </summary>
        public void SetWorkout()
        {
            if (!m_bWorkoutSet)
            {
                Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
                if (hOptions == null)
                {
                    throw new Tiger_Generic_Exception("Could not get layout options");
                }

                Tiger_Workout hWorkout = Tiger_Game_System.CurrentWorkout;
                if (hWorkout != null)
                {
                    int iTotal = 0;

                    // Each stage's verdict comes from its delta, with a band of ±6 counted as
                    // average: a delta of -7 is bad, -6 is average and +7 is good.
                    for (int i = 0; i < hWorkout.NumStages; ++i)
                    {                        
                        TIGER_GAME_TYPE eType = hWorkout.GetGameType(i);
                        TIGER_GAME_CATEGORY eCategory = hWorkout.GetGameCategory(i);
                        int iDelta = CalculateDeltaForStage(i);
                        int iIndicator;
                        if (iDelta < -6)
                        {
                            iIndicator = -1;
                        }
                        else if (iDelta > 6)
                        {
                            iIndicator = 1;
                        }
                        else
                        {
                            iIndicator = 0;
                        }
                        TIGER_TEXT_TYPE eIndicatorText;
                        if (iIndicator == 0)
                        {
                            eIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_AVERAGE;
                        }
                        else if (iIndicator < 0)
                        {
                            eIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_BAD;
                        }
                        else
                        {
                            eIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_GOOD;
                        }

                        Color hIndicatorCol;
                        if (iIndicator == 0)
                        {
                            hIndicatorCol = hOptions.WorkoutAverageText;
                        }
                        else if (iIndicator < 0)
                        {
                            hIndicatorCol = hOptions.WorkoutBadText;
                        }
                        else
                        {
                            hIndicatorCol = hOptions.WorkoutGoodText;
                        }

                        Tiger_Score hScore = hWorkout.GetScoreRecord(i).CalculateWeightedScore();
                        // The score shown and totalled is the weighted score plus bonus, the same
                        // figure the delta methods compare with history.
                        iTotal += hScore.m_iScore + hScore.m_iBonus;
                        // The text lookups add the category or game type index to the first enum
                        // entry, so the text entries for each kind must be consecutive and in enum
                        // order.
                        m_hBreakdown.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GAME_TYPE_0 + (int)eCategory), 0, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hOptions.BoardFontColour, false);
                        m_hBreakdown.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0 + (int)eType), 1, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hOptions.BoardFontColour, false);
                        m_hBreakdown.AddText(string.Format("{0}", hScore.m_iBonus + hScore.m_iScore), 2, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hOptions.BoardFontColour, false);
                        m_hBreakdown.AddText(Tiger_Text_System.GetText(eIndicatorText), 3, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hIndicatorCol, false);
                    }

                    // Integer mean of the stage scores, truncated: totals of 85, 70 and 92 give
                    // 247 / 3 = 82. NumStages must be non-zero when this line runs.
                    iTotal /= hWorkout.NumStages;

                    // The overall verdict uses a wider ±10 band because CalculateAverageDelta sums
                    // the stage deltas without dividing them. Deltas of +5, +4 and +3 are each
                    // average on their own, but their total of +12 reads as good.
                    int iAverageDelta = CalculateAverageDelta();
                    int iAverageIndicator;
                    if (iAverageDelta < -10)
                    {
                        iAverageIndicator = -1;
                    }
                    else if (iAverageDelta > 10)
                    {
                        iAverageIndicator = 1;
                    }
                    else
                    {
                        iAverageIndicator = 0;
                    }

                    TIGER_TEXT_TYPE eAverageIndicatorText;
                    if (iAverageIndicator == 0)
                    {
                        eAverageIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_AVERAGE;
                    }
                    else if (iAverageIndicator < 0)
                    {
                        eAverageIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_BAD;
                    }
                    else
                    {
                        eAverageIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_GOOD;
                    }

                    Color hAverageIndicatorCol;
                    if (iAverageIndicator == 0)
                    {
                        hAverageIndicatorCol = hOptions.WorkoutAverageText;
                    }
                    else if (iAverageIndicator < 0)
                    {
                        hAverageIndicatorCol = hOptions.WorkoutBadText;
                    }
                    else
                    {
                        hAverageIndicatorCol = hOptions.WorkoutGoodText;
                    }

                    // The total row leaves column 0 empty and passes true as the final argument,
                    // unlike the stage rows.
                    m_hBreakdown.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_TOTAL), 1, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hOptions.BoardFontColour, true);
                    m_hBreakdown.AddText(string.Format("{0}", iTotal), 2, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hOptions.BoardFontColour, true);
                    m_hBreakdown.AddText(Tiger_Text_System.GetText(eAverageIndicatorText), 3, hOptions.InterfaceFontName, 8, m_iSummaryFontSize, hAverageIndicatorCol, true);
                }

                m_bWorkoutSet = true;
            }
        }

        /// <summary>
        /// Builds every element from the display's client area, working outside in: board, heading,
        /// OK button, control panel, summary, table, then pictures. If either option set can't be
        /// loaded, a Tiger_Generic_Exception is thrown before anything is built.
        /// </summary>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hGameOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Clearing m_bWorkoutSet lets SetWorkout fill the new table created below.
            m_bFinished = false;
            m_bWorkoutSet = false;

            int iHMarg = hOptions.MinMargin;
            int iVMarg = hOptions.MinMargin;

            // The board fills the client area less MinMargin on each side; m_xIntRect then removes
            // the raised box's own border.
            int iWidth = hDisplay.ClientRect.Width - iHMarg * 2;
            int iHeight = hDisplay.ClientRect.Height - iVMarg * 2;
            m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iHMarg, hDisplay.ClientRect.Top + iVMarg, iWidth, iHeight);

            m_hBox = new Interface_Element_Box(m_xBoardRect.Left, m_xBoardRect.Top, m_xBoardRect.Width, m_xBoardRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, hOptions.BoardColour);
            int iMargin = m_hBox.GetMargin();
            m_xIntRect = new Rectangle(m_xBoardRect.Left + iMargin, m_xBoardRect.Top + iMargin, m_xBoardRect.Width - iMargin * 2, m_xBoardRect.Height - iMargin * 2);

            // Sizes scale with board width in thousandths: an 800-pixel board gives a heading size
            // of 44 and a button unit of 48.
            int iHeadingFontSize = m_xBoardRect.Width * 55 / 1000;
            // The height is measured from the workout-name text rather than the summary heading
            // that is drawn, and it fixes where the control panel starts.
            Size hSize = Interface_Element_Text.MeasureSpace(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_NAME), hOptions.InterfaceFontName, iHeadingFontSize, hGraphics);
            m_hHeading = new Interface_Element_Text(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY_HEADING), hOptions.InterfaceFontName, hOptions.BoardFontColour, m_xBoardRect.Left + m_xBoardRect.Width / 2, m_xIntRect.Top + iVMarg, iHeadingFontSize, 16, true);

            int iControlTop = m_xIntRect.Top + iVMarg * 2 + hSize.Height;
            int iBWidth = m_xBoardRect.Width * 60 / 1000;
            // The OK button is placed at the horizontal centre of the board, iVMarg plus one
            // button unit above the interior bottom, with a size of 2.5 by 1 button units.
            Tiger_Button_Options hOKOptions = new Tiger_Button_Options(null, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_OK), hOptions.ButtonFontName, hOptions.BoardFontColour, 8, iBWidth, 80, false, m_xBoardRect.Left + m_xBoardRect.Width / 2, m_xIntRect.Bottom - (iVMarg + iBWidth), iBWidth * 5 / 2, iBWidth, 1, 16, 0, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_POPUP, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_POPUP, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_POPUP, true, true, false, true, hOptions.ButtonDefaultColour, hOptions.ButtonSelectedColour);
            m_hOKButton = new Interface_Element_Button(hOKOptions, this);

            // The control panel height runs from below the heading down to one margin above the
            // button's Y position.
            int iControlHeight = hOKOptions.m_iPosY - iVMarg - iControlTop;

            int iLoweredMargin = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_LOWERED);
            // Three nested rectangles: the control panel is inset from the interior by the raised
            // margin, the background is inset again by the lowered border, and the inner content
            // area is inset once more by the raised margin.
            Rectangle xControlRect = new Rectangle(m_xIntRect.Left + iMargin, iControlTop + iMargin, m_xIntRect.Width - iMargin * 2, iControlHeight - iMargin * 2);
            m_xBackgroundRect = new Rectangle(xControlRect.Left + iLoweredMargin, xControlRect.Top + iLoweredMargin, xControlRect.Width - iLoweredMargin * 2, xControlRect.Height - iLoweredMargin * 2);
            m_xInnerRect = new Rectangle(m_xBackgroundRect.Left + iMargin, m_xBackgroundRect.Top + iMargin, m_xBackgroundRect.Width - iMargin * 2, m_xBackgroundRect.Height - iMargin * 2);
            m_hControlBox = new Interface_Element_Box(xControlRect.Left, xControlRect.Top, xControlRect.Width, xControlRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_LOWERED, hOptions.DataTransCol);

            m_hBackground = Tiger_Graphics.MakeGradient(m_xIntRect.Width, m_xIntRect.Height + 1, hOptions.GradientCol1, hOptions.GradientCol2);

            // Summary
            int iAverageDelta = CalculateAverageDelta();
            // The summary verdict uses the same ±10 band as the total row in SetWorkout, but picks
            // the longer summary phrases.
            int iIndicator;
            if (iAverageDelta < -10)
            {
                iIndicator = -1;
            }
            else if (iAverageDelta > 10)
            {
                iIndicator = 1;
            }
            else
            {
                iIndicator = 0;
            }

            // The column gap is 2% of the inner width plus the horizontal margin. The table starts
            // 15% in (30/200) and spans 70%, which centres it.
            int iColumnMargin = m_xInnerRect.Width * 20 / 1000 + iHMarg;
            int iSummaryFitSize = m_xInnerRect.Width * 75 / 100;
            int iTableLeft = m_xInnerRect.Left + m_xInnerRect.Width * 30 / 200;
            int iTableWidth = m_xInnerRect.Width * 70 / 100;
            TIGER_TEXT_TYPE eIndicatorText;
            if (iIndicator == -1)
            {
                eIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY_BAD;
            }
            else if (iIndicator == 0)
            {
                eIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY_AVERAGE;
            }
            else
            {
                eIndicatorText = TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY_GOOD;
            }

            // The verdict phrase is inserted into the summary format string. The font size is then
            // fitted to bounds of 75% of the inner width in both directions.
            string szText = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY), Tiger_Text_System.GetText(eIndicatorText));            
            m_iSummaryFontSize = Interface_Element_Text.GetFontSizeToFitBounds(szText, hOptions.InterfaceFontName, iSummaryFitSize, iSummaryFitSize, m_xBoardRect.Width * 50 / 1000, 8, false, hGraphics);
            int iSummaryCenterX = m_xInnerRect.Left + m_xInnerRect.Width / 2;
            Size hSummarySize = Interface_Element_Text.MeasureSpace(szText, hOptions.InterfaceFontName, m_iSummaryFontSize, hGraphics);
            m_hSummary = new Interface_Element_Text(szText, hOptions.InterfaceFontName, hOptions.BoardFontColour, iSummaryCenterX, m_xInnerRect.Top, m_iSummaryFontSize, 17, false);

            // The table fills the space from just below the measured summary text down to one
            // margin above the inner bottom.
            int iTableTop = m_xInnerRect.Top + (hSummarySize.Height + iMargin);
            int iContentBottom = m_xInnerRect.Bottom - iMargin;

            Rectangle xTableRect = new Rectangle(iTableLeft, iTableTop, iTableWidth, iContentBottom - iTableTop);

            // Breakdown
            m_hBreakdown = new Interface_Element_Table(xTableRect.Left, xTableRect.Top, xTableRect.Width, xTableRect.Height, 4, iColumnMargin, iVMarg / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_LOWERED, 8, hOptions.Transparent);        
            // SetWorkout must come after the table is created and before SizeElements, which
            // measures the rows just added.
            SetWorkout();
            m_hBreakdown.SizeElements(hGraphics);

            // Bitmaps and Arrows
            Tiger_Workout hWorkout = Tiger_Game_System.CurrentWorkout;
            if (hWorkout != null)
            {
                int iNumStages = hWorkout.NumStages;
                m_haxBitmaps = new Interface_Element_Bitmap[iNumStages];
                m_haxBitmapBorders = new Interface_Element_Box[iNumStages];
                m_haxArrows = new Interface_Element_Bitmap[iNumStages];
                int iMaxWidth = 0;
                int iMaxHeight = 0;
                Bitmap[] haxGameTypes = new Bitmap[iNumStages];
                // The first pass loads each stage's game-type picture and records the largest
                // width and height, so every picture is drawn at one common size.
                for (int i = 0; i < iNumStages; ++i)
                {
                    haxGameTypes[i] = Tiger_Graphics.GetGameTypeBitmap(hWorkout.GetGameType(i));
                    if (haxGameTypes[i].Width > iMaxWidth)
                    {
                        iMaxWidth = haxGameTypes[i].Width;
                    }

                    if (haxGameTypes[i].Height > iMaxHeight)
                    {
                        iMaxHeight = haxGameTypes[i].Height;
                    }
                }

                Size hTableSize = m_hBreakdown.GetSize();
                int iBitmapAreaTop = hTableSize.Height + xTableRect.Top + iMargin;
                // Width left for the pictures after gaps and borders. With a 700-pixel interior, 3
                // stages, margin 4 and lowered margin 2, this is 700 - (16 + 12) = 672, and the
                // width limit becomes 672 / 3 * 70 / 100 = 156.
                int iPerStageWidth = m_xIntRect.Width - (iMargin * (iNumStages + 1) + iLoweredMargin * iNumStages * 2);
                int iHeightLimit = (iContentBottom - iBitmapAreaTop - iLoweredMargin * 2) * 70 / 100;
                int iWidthLimit = iPerStageWidth / iNumStages * 70 / 100;
                // Pictures are built only when the largest height and the largest width both
                // exceed 40 pixels. Otherwise the three arrays are set to null and Render skips
                // them.
                if (iMaxHeight > 40)
                {
                    if (iMaxWidth > 40)
                    {
                        // Scales down while keeping the aspect ratio, height first and then width.
                        // A 120x100 picture with a height limit of 80 becomes 96x80, and a width
                        // limit of 60 then gives 60x50.
                        if (iHeightLimit < iMaxHeight)
                        {
                            iMaxWidth = iHeightLimit * iMaxWidth / iMaxHeight;
                            iMaxHeight = iHeightLimit;
                        }

                        if (iWidthLimit < iMaxWidth)
                        {
                            iMaxHeight = iWidthLimit * iMaxHeight / iMaxWidth;
                            iMaxWidth = iWidthLimit;
                        }

                        // Equal gaps before, between and after the pictures: (700 - 3 * 60) / 4 =
                        // 130. The pictures are centred vertically in the space below the table.
                        int iGap = (m_xIntRect.Width - iMaxWidth * iNumStages) / (iNumStages + 1);
                        int iBitmapTop = iBitmapAreaTop + (iContentBottom - iBitmapAreaTop - iMaxHeight) / 2;
                        int iBitmapLeft = iGap + m_xIntRect.Left;
                        int iBordSize = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_LOWERED);
                        Bitmap hArrowDown = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_DOWN);
                        Bitmap hArrowNone = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_NONE);
                        Bitmap hArrowUp = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_ARROW_UP);
                        for (int i = 0; i < iNumStages; ++i)
                        {
                            // Each stage's arrow uses the same ±6 band as that stage's verdict
                            // text in the table.
                            int iStageDelta = CalculateDeltaForStage(i);
                            int iStageIndicator;
                            if (iStageDelta < -6)
                            {
                                iStageIndicator = -1;
                            }
                            else if (iStageDelta > 6)
                            {
                                iStageIndicator = 1;
                            }
                            else
                            {
                                iStageIndicator = 0;
                            }

                            Bitmap hArrow;
                            if (iStageIndicator == 0)
                            {
                                hArrow = hArrowNone;
                            }
                            else if (iStageIndicator < 0)
                            {
                                hArrow = hArrowDown;
                            }
                            else
                            {
                                hArrow = hArrowUp;
                            }

                            // The arrow is half the picture's size and centred on it. For example,
                            // a 60x50 picture at (130, 300) gets a 30x25 arrow at (145, 313).
                            int iCenterX = iBitmapLeft + iMaxWidth / 2;
                            int iCenterY = iBitmapTop + iMaxHeight / 2;
                            int iArrowL = iCenterX - iMaxWidth / 4;
                            int iArrowT = iCenterY - iMaxHeight / 4;
                            m_haxBitmaps[i] = new Interface_Element_Bitmap(haxGameTypes[i], iBitmapLeft, iBitmapTop, iMaxWidth, iMaxHeight, true);
                            // The border surrounds the picture by the lowered margin on every side
                            // and is one pixel shorter in height.
                            m_haxBitmapBorders[i] = new Interface_Element_Box(iBitmapLeft - iBordSize, iBitmapTop - iBordSize, iMaxWidth + iBordSize * 2, iMaxHeight + iBordSize * 2 - 1, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_LOWERED, hOptions.Transparent);
                            m_haxArrows[i] = new Interface_Element_Bitmap(hArrow, iArrowL, iArrowT, iMaxWidth/2, iMaxHeight/2, true);
                            iBitmapLeft = iBitmapLeft + (iMaxWidth + iGap);
                        }
                    }
                    else
                    {
                        m_haxBitmaps = null;
                        m_haxBitmapBorders = null;
                        m_haxArrows = null;
                    }
                }
                else
                {
                    m_haxBitmaps = null;
                    m_haxBitmapBorders = null;
                    m_haxArrows = null;
                }
            }
        }

        /// <summary>
        /// Draws back to front: frame, gradient, panel, texts, table and button, then each stage's
        /// border, picture and arrow, so the arrow sits on top of its picture.
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            m_hBox.Render(hArgs);
            hArgs.Graphics.DrawImage(m_hBackground, m_xIntRect.Left, m_xIntRect.Top, m_xIntRect.Width, m_xIntRect.Height + 1);
            m_hControlBox.Render(hArgs);
            m_hHeading.Render(hArgs);
            m_hSummary.Render(hArgs);
            m_hBreakdown.Render(hArgs);            
            m_hOKButton.Render(hArgs);

            if (m_haxBitmaps != null)
            {
                for (int i = 0; i < m_haxBitmaps.Length; ++i)
                {
                    m_haxBitmapBorders[i].Render(hArgs);
                    m_haxBitmaps[i].Render(hArgs);
                    m_haxArrows[i].Render(hArgs);
                }
            }
        }

        /// <summary>
        /// Only the OK button receives mouse input; the return value says whether it consumed the
        /// event.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            if (m_hOKButton.HandleMouse(eType, hArgs))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes the elapsed time to the OK button, the only element here that gets timer ticks.
        /// </summary>
        public override void HandleTimer(int iInterval)
        {
            m_hOKButton.HandleTimer(iInterval);
        }

        /// <summary>
        /// Writes in a fixed order: base data, version 0, the SaveData_V0 bundle, the background
        /// bitmap, each existing child element, the profile, the four arrays, then the end marker.
        /// LoadFromStream reads in the same order. If one child fails to save, the result is
        /// cleared, but the later children are still written.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version.
            const int iVersion = 0;
            hWriter.Write(iVersion);

            // Key Member Variables Bundle
            SaveData_V0 hData = new SaveData_V0();
            // Existence flags and array lengths tell LoadFromStream which children follow in the
            // stream; a null array is recorded as length 0.
            hData.m_bBoxExists = m_hBox != null;
            hData.m_bBreakdownExists = m_hBreakdown != null;
            hData.m_bControlBoxExists = m_hControlBox != null;
            hData.m_bHeadingExists = m_hHeading != null;
            hData.m_bOKButtonExists = m_hOKButton != null;
            hData.m_bSummaryExists = m_hSummary != null;
            hData.m_bProfileExists = m_hProfile != null;
            hData.m_iNumBitmapBorders = m_haxBitmapBorders != null ? m_haxBitmapBorders.Length : 0;
            hData.m_iNumBitmapLabels = m_haxBitmapLabels != null ? m_haxBitmapLabels.Length : 0;
            hData.m_iNumBitmaps = m_haxBitmaps != null ? m_haxBitmaps.Length : 0;
            hData.m_iNumArrows = m_haxArrows != null ? m_haxArrows.Length : 0;
            hData.m_bWorkoutSet = m_bWorkoutSet;
            hData.m_iSummaryFontSize = m_iSummaryFontSize;
            hData.m_xBackgroundRect = m_xBackgroundRect;
            hData.m_xInnerRect = m_xInnerRect;
            // The bundle goes through the IFormatter, while the version and end marker go through
            // the BinaryWriter, all on the same stream.
            hFormatter.Serialize(hStream, hData);

            // Serializable Handles
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground, hStream, hWriter, hFormatter);

            // Saving Child Objects
            if (m_hBox != null && !m_hBox.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hBreakdown != null && !m_hBreakdown.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hControlBox != null && !m_hControlBox.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hHeading != null && !m_hHeading.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hOKButton != null && !m_hOKButton.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            if (m_hSummary != null && !m_hSummary.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

            // The profile saves through the writer alone, unlike the elements, which take the
            // stream, writer and formatter.
            if (m_hProfile != null && !m_hProfile.SaveToStream(hWriter))
            {
                bSuccess = false;
            }

            // Arrays are written in the same order their counts were recorded, and LoadFromStream
            // uses those counts to rebuild them.
            for (int i = 0; i < hData.m_iNumBitmapBorders; ++i)
            {
                if (!m_haxBitmapBorders[i].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            for (int i = 0; i < hData.m_iNumBitmapLabels; ++i)
            {
                if (!m_haxBitmapLabels[i].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            for (int i = 0; i < hData.m_iNumBitmaps; ++i)
            {
                if (!m_haxBitmaps[i].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            for (int i = 0; i < hData.m_iNumArrows; ++i)
            {
                if (!m_haxArrows[i].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            // Fixed end marker that LoadFromStream reads back; a mismatch makes the load report
            // failure.
            const int iEndValue = 1112767393;
            hWriter.Write(iEndValue);
            return bSuccess;
        }

        /// <summary>
        /// Rebuilds the screen from data written by SaveToStream. Only version 0 is understood. Any
        /// other version marks failure and reads no bundle or children before it checks the end
        /// marker.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, System.IO.Stream hStream, System.IO.BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            // Version.            
            int iVersion = hReader.ReadInt32();
            switch (iVersion)
            {
                case 0:
                    {
                        // Key Member Variables Bundle
                        SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        // Restoring the flag keeps a later SetWorkout call from adding rows to the
                        // restored table again.
                        m_bWorkoutSet = hData.m_bWorkoutSet;
                        m_iSummaryFontSize = hData.m_iSummaryFontSize;
                        m_xBackgroundRect = hData.m_xBackgroundRect;
                        m_xInnerRect = hData.m_xInnerRect;

                        // Serializable Handles
                        m_hBackground = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

                        // Every child reference is cleared first, so anything not flagged as saved
                        // stays null instead of keeping an earlier object.
                        m_hBox = null;
                        m_hBreakdown = null;
                        m_hControlBox = null;
                        m_hHeading = null;
                        m_hOKButton = null;
                        m_hSummary = null;
                        m_hProfile = null;
                        m_haxBitmapBorders = null;
                        m_haxBitmapLabels = null;
                        m_haxBitmaps = null;
                        m_haxArrows = null;

                        // Load child objects.
                        if (hData.m_bBoxExists)
                        {
                            // Each child is created empty and then loads itself, with this screen
                            // passed as its owner. A failed load marks failure, but reading
                            // continues in the saved order.
                            m_hBox = new Interface_Element_Box();
                            if (!m_hBox.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (hData.m_bBreakdownExists)
                        {
                            m_hBreakdown = new Interface_Element_Table();
                            if (!m_hBreakdown.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (hData.m_bControlBoxExists)
                        {
                            m_hControlBox = new Interface_Element_Box();
                            if (!m_hControlBox.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (hData.m_bHeadingExists)
                        {
                            m_hHeading = new Interface_Element_Text();
                            if (!m_hHeading.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (hData.m_bOKButtonExists)
                        {
                            m_hOKButton = new Interface_Element_Button();
                            if (!m_hOKButton.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (hData.m_bSummaryExists)
                        {
                            m_hSummary = new Interface_Element_Text();
                            if (!m_hSummary.LoadFromStream(this, hStream, hReader, hFormatter))
                            {
                                bSuccess = false;
                            }
                        }

                        if (hData.m_bProfileExists)
                        {
                            // The profile loads from the reader only, matching how SaveToStream
                            // wrote it.
                            m_hProfile = new Tiger_Profile();
                            if (!m_hProfile.LoadFromStream(hReader))
                            {
                                bSuccess = false;
                            }
                        }

                        // Arrays are allocated only for positive counts. A count of 0 leaves the
                        // array null, so Render skips the pictures.
                        if (hData.m_iNumBitmapBorders > 0)
                        {
                            m_haxBitmapBorders = new Interface_Element_Box[hData.m_iNumBitmapBorders];

                            for (int i = 0; i < hData.m_iNumBitmapBorders; ++i)
                            {
                                m_haxBitmapBorders[i] = new Interface_Element_Box();
                                if (!m_haxBitmapBorders[i].LoadFromStream(this, hStream, hReader, hFormatter))
                                {
                                    bSuccess = false;
                                }
                            }
                        }

                        if (hData.m_iNumBitmapLabels > 0)
                        {
                            m_haxBitmapLabels = new Interface_Element_Text[hData.m_iNumBitmapLabels];

                            for (int i = 0; i < hData.m_iNumBitmapLabels; ++i)
                            {
                                m_haxBitmapLabels[i] = new Interface_Element_Text();
                                if (!m_haxBitmapLabels[i].LoadFromStream(this, hStream, hReader, hFormatter))
                                {
                                    bSuccess = false;
                                }
                            }
                        }

                        if (hData.m_iNumBitmaps > 0)
                        {
                            m_haxBitmaps = new Interface_Element_Bitmap[hData.m_iNumBitmaps];

                            for (int i = 0; i < hData.m_iNumBitmaps; ++i)
                            {
                                m_haxBitmaps[i] = new Interface_Element_Bitmap();
                                if (!m_haxBitmaps[i].LoadFromStream(this, hStream, hReader, hFormatter))
                                {
                                    bSuccess = false;
                                }
                            }
                        }

                        if (hData.m_iNumArrows > 0)
                        {
                            m_haxArrows = new Interface_Element_Bitmap[hData.m_iNumArrows];

                            for (int i = 0; i < hData.m_iNumArrows; ++i)
                            {
                                m_haxArrows[i] = new Interface_Element_Bitmap();
                                if (!m_haxArrows[i].LoadFromStream(this, hStream, hReader, hFormatter))
                                {
                                    bSuccess = false;
                                }
                            }
                        }                        
                    }
                    break;
                default:
                    {
                        bSuccess = false;
                    }
                    break;
            }

            // Check the magic value.
            int iEndValue = hReader.ReadInt32();
            // The marker is read even after an unknown version, and the result is false on any
            // mismatch.
            if (iEndValue != 1112767393)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Passes the area to the form's Invalidate, which schedules a repaint of just that region.
        /// </summary>
        public override void OnInvalidateArea(Rectangle xArea)
        {
            m_hForm.Invalidate(xArea);
        }

        /// <summary>
        /// A toggle from ID 0 marks the screen finished; other IDs and the bRaised state are
        /// ignored.
        /// </summary>
        public override void OnButtonToggle(int iButtonID, [MarshalAs(UnmanagedType.U1)] bool bRaised)
        {
            if (iButtonID == 0)
            {
                m_bFinished = true;
            }
        }

        /// <summary>
        /// Reports m_bFinished, which Initialise clears and OnButtonToggle sets.
        /// </summary>
        public bool Finished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_bFinished; }
        }

        public override void GiveUp()
        {
        }

        /// <summary>
        /// Adds up, over each stage whose game type has history, the stage's weighted score plus
        /// bonus minus that type's historical average. The result is a sum, not divided by the
        /// stage count. Stages without history add nothing, and a missing profile, history or
        /// workout gives 0.
        /// </summary>
        protected int CalculateAverageDelta()
        {
            if (m_hProfile == null)
            {
                return 0;
            }

            Tiger_Score_History hHistory = m_hProfile.ScoreHistory;
            if (hHistory == null)
            {
                return 0;
            }
            
            Tiger_Workout hWorkout = Tiger_Game_System.CurrentWorkout;
            if (hWorkout == null)
            {
                return 0;
            }

            int iTotal = 0;
            for (int i = 0; i < hWorkout.NumStages; ++i)
            {
                // FilterByType limits the history to this stage's game type, so a score is
                // compared only with earlier plays of the same game.
                Tiger_Score_History hFiltered = hHistory.FilterByType(hWorkout.GetGameType(i));
                if (hFiltered.NumRecords != 0)
                {
                    Tiger_Score_Record hRecord = hWorkout.GetScoreRecord(i);
                    Tiger_Score hScore = hRecord.CalculateWeightedScore();
                    int iPercent = hScore.m_iScore + hScore.m_iBonus;
                    iTotal += iPercent - hFiltered.AverageScore;
                }
            }

            return iTotal;
        }

        /// <summary>
        /// Returns one stage's weighted score plus bonus minus the historical average for its game
        /// type. For example, 72 against an average of 63 gives +9, above the ±6 band. Returns 0,
        /// which reads as average, when the profile, history or workout is missing or the type has
        /// no records.
        /// </summary>
        protected int CalculateDeltaForStage(int iStage)
        {
            if (m_hProfile == null)
            {
                return 0;
            }

            Tiger_Score_History hHistory = m_hProfile.ScoreHistory;
            if (hHistory == null)
            {
                return 0;
            }

            Tiger_Workout hWorkout = Tiger_Game_System.CurrentWorkout;
            if (hWorkout == null)
            {
                return 0;
            }

            Tiger_Score_History hFiltered = hHistory.FilterByType(hWorkout.GetGameType(iStage));
            if (hFiltered.NumRecords == 0)
            {
                return 0;
            }

            Tiger_Score_Record hRecord = hWorkout.GetScoreRecord(iStage);
            Tiger_Score hScore = hRecord.CalculateWeightedScore();
            int iPercent = hScore.m_iScore + hScore.m_iBonus;
            return iPercent - hFiltered.AverageScore;
        }

        /// <summary>
        /// Serialized bundle for version 0 of the save format, read back by case 0 of
        /// LoadFromStream. Changing its fields changes the stored layout, and a different layout
        /// needs a new version number and a matching case.
        /// </summary>
        [Serializable()]
        class SaveData_V0
        {
            /// <summary>
            /// Existence flags for the single child elements and the profile, checked on load
            /// before each one is read.
            /// </summary>
            public bool m_bBoxExists;
            public bool m_bControlBoxExists;
            public bool m_bHeadingExists;
            public bool m_bBreakdownExists;
            public bool m_bSummaryExists;
            public bool m_bOKButtonExists;
            public bool m_bProfileExists;
            public Rectangle m_xInnerRect;
            public Rectangle m_xBackgroundRect;
            /// <summary>
            /// Element counts for the four per-stage arrays, 0 when an array was null.
            /// </summary>
            public int m_iNumBitmapBorders;
            public int m_iNumBitmapLabels;
            public int m_iNumBitmaps;
            public int m_iNumArrows;
            public int m_iSummaryFontSize;
            public bool m_bWorkoutSet;
        }
    }
}
