/*
 * Runs a calculation-checking round in which the player presses a tick or cross button to judge
 * whether the current calculation in a scrolling list is correct. NextRound builds the whole
 * layout and the three scrolling lists from the game's calculations, then sets the INTRO state.
 * OnButtonToggle checks each answer and either scrolls to the next calculation or switches to
 * CORRECT or INCORRECT. HandleTimer then drives the clock or the overlay fade, Render draws the
 * fading overlay, and a click on it sets m_bValidated. IsStageFinished and IsFailed report an
 * outcome only after 2000 ms of fade and that click. SaveToStream and LoadFromStream write and
 * read the same fields and elements in one fixed order between two markers.
 */
using BrainTrainer;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;



namespace BrainTrainer
{
    /// <summary>
    /// States of a round. NONE is held while NextRound rebuilds the layout, and INTRO once it has
    /// finished. CORRECT and INCORRECT show the result overlay.
    /// </summary>
    enum CALCULATION_STATE
    {
        NONE = -1,
        INTRO = 0,
        PUZZLE = 1,
        CORRECT = 2,
        INCORRECT = 3
    };

    /// <summary>
    /// Screen for the calculation game, layered on the shared Tiger_Interface base.
    /// </summary>
    class Tiger_Calculation_Interface : Tiger_Interface
    {
        /// <summary>
        /// Game whose calculations are shown; the cast in Initialise and LoadFromStream requires a
        /// Tiger_Game_Calculation.
        /// </summary>
        protected Tiger_Game_Calculation m_hGame;
        protected Interface_Element_Box m_hListArea;
        /// <summary>
        /// Calculation descriptions in the done colour, scrolled one step per correct answer in
        /// step with the other two lists.
        /// </summary>
        protected Interface_Element_Scrolling_List m_hScrollText;
        /// <summary>
        /// Tick or cross image per calculation, chosen from that calculation's Correct flag; its
        /// scroll settings are copied from m_hScrollText on the first render.
        /// </summary>
        protected Interface_Element_Scrolling_List m_hScrollImage;
        /// <summary>
        /// Descriptions again in the normal board colour, in the band below the other two lists.
        /// </summary>
        protected Interface_Element_Scrolling_List m_hScrollQuestion;
        /// <summary>
        /// Two answer buttons: index 0 shows the tick and index 1 shows the cross.
        /// </summary>
        protected Interface_Element_Button[] m_haxButtons;
        protected Rectangle m_xListRect;
        /// <summary>
        /// Inner area of m_xListRect after the box margin; the gradient and all three lists are
        /// placed inside it.
        /// </summary>
        protected Rectangle m_xListRectInt;
        protected Bitmap m_hGradient;
        protected Image m_hTick;
        protected Image m_hCross;
        protected int m_iScrollTimer;
        /// <summary>
        /// False after NextRound until the first Render has synchronised the image list's scrolling
        /// with the text list.
        /// </summary>
        protected bool m_bScrollWidthSet;
        /// <summary>
        /// Zero-based index of the calculation the player is answering now.
        /// </summary>
        protected int m_iQuestion;
        protected CALCULATION_STATE m_eState;
        

        public Tiger_Calculation_Interface()
        {
            
        }

        /// <summary>
        /// Serializable snapshot of this class's plain fields. The Exists flags and the button
        /// count tell LoadFromStream which element objects follow it in the stream.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public bool m_bListAreaExists;
	        public bool m_bScrollTextExists;
	        public bool m_bScrollImageExists;
	        public bool m_bScrollQuestionExists;
	        public int m_iNumButtons;
            public Rectangle m_xListRect;
            public Rectangle m_xListRectInt;
            public int m_iScrollTimer;
            public bool m_bScrollWidthSet;
            public int m_iQuestion;
            public CALCULATION_STATE m_eState;
        };

    
        /// <summary>
        /// Resets the elapsed time, takes the stage count from the calculation options and builds
        /// the first round. It throws if the game options cannot be read.
        /// </summary>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics );

            m_hGame = (Tiger_Game_Calculation)hCurrentGame;

            m_hScore.TimeElapsed = 0;
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }
            m_hScore.TotalStages = hOptions.Calculation.NumStages;

            NextRound(hDisplay, hGraphics);
        }
       
        /// <summary>
        /// Rebuilds every element of a round from the client rectangle and the layout options, and
        /// resets the answer state to the first calculation. The state stays NONE while building
        /// and becomes INTRO at the end.
        /// </summary>
        public override void NextRound(DisplayData hDisplay, Graphics hGraphics)
        {
            base.NextRound(hDisplay, hGraphics);

            int iWidth, iHeight, iMargin, iButtonWidth, iButtonHeight, iButtonCenterX1, iButtonCenterX2, iButtonCenterY, i, iScrollHeight, iPuzzleWidth, iPuzzleHeight, iX, iY, iScrollTextHeight, iScrollImageWidth, iPlayMargin;

            int iDraggerPct, iSpacerPct, iHelpPanePct, iStagePanePct, iInstructionFontPct;

            Image hImage;
            Tiger_Button_Options hButtonOptions;
            Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
         
            if (hGameOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }
            if (hLayout == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Both timers restart, so the clock and the overlay fade begin from zero.
            m_iFailedTimer = m_iTimer = 0;

            m_eState = CALCULATION_STATE.NONE;
            m_bScrollWidthSet = false;
            m_iQuestion = 0;

            m_bValidated = false;

            int iHorizontalMargin, iVerticalMargin;


            iVerticalMargin = iHorizontalMargin = hLayout.MinMargin;

            
            iWidth = (hDisplay.ClientRect.Width - iHorizontalMargin * 2);
            iHeight = (hDisplay.ClientRect.Height - iVerticalMargin * 2);

            // The puzzle area is a square with the shorter side. For example, an 800x600 usable
            // area gives a 600x600 puzzle on the left.
            int iSide = (iWidth < iHeight) ? iWidth : iHeight;
            iPuzzleWidth = iPuzzleHeight = iSide;

            try
            {
                m_hTick = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TICK_IMAGE);
                m_hCross = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.CROSS_IMAGE);
            }
            catch (Exception)
            {
            }

            Rectangle xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iHorizontalMargin, hDisplay.ClientRect.Top + iVerticalMargin, iWidth, iHeight);

            m_xBoardRect = xBoardRect;

            Rectangle xPuzzleRect = new Rectangle(m_xBoardRect.X, m_xBoardRect.Y, iPuzzleWidth, iPuzzleHeight);
            

           

            m_xPuzzleRect = xPuzzleRect;

            m_hPlayArea = new Interface_Element_Box(m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_RAISED, hLayout.BoardColour);

            iPlayMargin = m_hPlayArea.GetMargin();

            
            //create all puzzle parts
            {
                // The list box takes 90% of the width and 80% of the height, centred. A 600 px
                // square gives 540x480 at an offset of (30, 60).
                iWidth = m_xPuzzleRect.Width * 90 / 100;
                iHeight = m_xPuzzleRect.Height * 80 / 100;

                iX = m_xPuzzleRect.Left + (m_xPuzzleRect.Width - iWidth) / 2;
                iY = m_xPuzzleRect.Top + (m_xPuzzleRect.Height - iHeight) / 2;


                Rectangle xListRect = new Rectangle(iX, iY, iWidth, iHeight);

                m_xListRect = xListRect;

                m_hListArea = new Interface_Element_Box(iX, iY, iWidth, iHeight, TIGER_SURROUND_STYLE.TIGER_SURROUND_RAISED, hLayout.Transparent);

                iMargin = m_hListArea.GetMargin();

                Rectangle xListRectInt = new Rectangle(iX + iMargin, iY + iMargin, iWidth - iMargin * 2, iHeight - iMargin * 2);

                m_xListRectInt = xListRectInt;

                // The gradient is made at the inner list size so Render can draw it unscaled into
                // m_xListRectInt.
                m_hGradient = Tiger_Graphics.MakeGradient(m_xListRectInt.Width, m_xListRectInt.Height, hLayout.GradientCol1, hLayout.GradientCol2);

                iDraggerPct = 10;
                iSpacerPct = 20;
                iHelpPanePct = 30;
                iStagePanePct = 49;

                // The inner height is split into three bands: 49% for the scrolling lists, 30% for
                // the buttons and the remainder for the question list. With 400 px this gives 196,
                // 120 and 84.
                iScrollTextHeight = m_xListRectInt.Height * iStagePanePct / 100;

                iScrollHeight = m_xListRectInt.Height * iHelpPanePct / 100;

                iPuzzleHeight = m_xListRectInt.Height - (iScrollTextHeight + iScrollHeight);
                // This width is taken from the outer list rectangle, and the image list is aligned
                // to the right edge of the inner one.
                iScrollImageWidth = m_xListRect.Width * iSpacerPct / 100;

                m_hScrollText = new Interface_Element_Scrolling_List(m_xListRectInt.Left, m_xListRectInt.Top, m_xListRectInt.Width * (100 - iDraggerPct) / 100, iScrollTextHeight, TIGER_SURROUND_STYLE.TIGER_SURROUND_NONE, hLayout.Transparent, 3, -3, -3, 90, 90, false, 10u);
                m_hScrollImage = new Interface_Element_Scrolling_List(m_xListRectInt.Right - iScrollImageWidth, m_xListRectInt.Top, iScrollImageWidth, iScrollTextHeight, TIGER_SURROUND_STYLE.TIGER_SURROUND_NONE, hLayout.Transparent, 3, -3, -3, 90, 90, false, 10u);

                m_hScrollQuestion = new Interface_Element_Scrolling_List(m_xListRectInt.Left, m_xListRectInt.Top + iScrollTextHeight, m_xListRectInt.Width, iPuzzleHeight, TIGER_SURROUND_STYLE.TIGER_SURROUND_CONCAVE, hLayout.Transparent,  1, 0, 0, 90, 90, true, 18u);

                // Each calculation adds one entry to all three lists, so the lists stay
                // index-aligned with m_iQuestion.
                for (i = 0; i <m_hGame.NumCalculations; i++)
                {
                    m_hScrollText.AddText(m_hGame.GetCalculation(i).Description, hLayout.BoardFontName, 8, m_xBoardRect.Width * 100 / 1024, hLayout.CalcDoneColour);
                    m_hScrollQuestion.AddText(m_hGame.GetCalculation(i).Description, hLayout.BoardFontName, 8, m_xBoardRect.Width * 100 / 1024, hLayout.BoardFontColour);

                    if (m_hGame.GetCalculation(i).Correct)
                    {
                        hImage = m_hTick;
                    }
                    else
                    {
                        hImage = m_hCross;
                    }

                    m_hScrollImage.AddImage(hImage, hImage.Size.Width, hImage.Size.Height);
                       
                    
                }


                

                iButtonWidth = 60;

                // Button height is 60% of the button band, and the width keeps the tick image's
                // aspect ratio. A 120 px band gives 72 px high, and a 40x32 tick gives 90 px wide.
                iButtonHeight = iScrollHeight * iButtonWidth/ 100;
                iButtonWidth = (m_hTick.Size.Width * iButtonHeight / m_hTick.Size.Height);
                iButtonCenterX1 = m_xListRectInt.Left + m_xListRectInt.Width / 3;
                iButtonCenterX2 = m_xListRectInt.Right - m_xListRectInt.Width / 3;
                // Vertically centred in the button band below the lists; the two buttons sit at
                // one third and two thirds across.
                iButtonCenterY = m_xListRectInt.Top + iScrollTextHeight + iPuzzleHeight + iScrollHeight/2;

                m_haxButtons = new Interface_Element_Button[2];
           

                hButtonOptions = new Tiger_Button_Options(m_hTick, (string)null,
                        hLayout.BoardFontName, hLayout.BoardFontColour, 8, 8, 80, false,
                        iButtonCenterX1, iButtonCenterY,
                        iButtonWidth, iButtonHeight,
                        0, 18u,
                        0,
                        TIGER_BUTTON_STYLE.TIGER_BS_BLUR_TOP, 
                        TIGER_BUTTON_STYLE.TIGER_BS_SQUARE_BLUR_BOTTOM, TIGER_BUTTON_STYLE.TIGER_BS_SQUARE_BLUR_BOTTOM, true, true, false, true, 
                        hLayout.ButtonDefaultColour, hLayout.ButtonSelectedColour);

               // The same options object is changed and passed again to make the cross button with
               // ID 1 at the second position.
               m_haxButtons[0] = new Interface_Element_Button(hButtonOptions, this);
               hButtonOptions.m_hBackground = m_hCross;
               hButtonOptions.m_iPosX = iButtonCenterX2;
               hButtonOptions.m_iButtonID = 1;
               m_haxButtons[1] = new Interface_Element_Button(hButtonOptions, this);

            }


            //now create the info and help panels
            {
                // The info and help panels fill the board width left to the right of the square
                // puzzle, with one margin between.
                Rectangle xInfoRect = new Rectangle(m_xPuzzleRect.Right + iHorizontalMargin, m_xPuzzleRect.Top, m_xBoardRect.Width - (m_xPuzzleRect.Width + iHorizontalMargin), m_xBoardRect.Height);
                

                m_hInfoList = new Interface_Element_Dynamic_Text(xInfoRect.X, xInfoRect.Y, xInfoRect.Width, xInfoRect.Height, hLayout.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_RAISED, hLayout.BoardColour, 1);

                m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_INFO), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * 50 / 1000, 60, 18, 0);
                m_iTimeRef = m_hInfoList.AddText("00:00:00", hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * 50 / 1000, 60, 18, 1);
                m_hInfoList.AddSectionBoundary(hLayout.BorderThickness, hLayout.BorderColour);

                m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_MOVES), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * 50 / 1000, 60, 18, 0);
                // The moves counter starts at zero over the options' answers per stage. After each
                // correct answer OnButtonToggle rewrites it as the current question over
                // NumCalculations.
                m_iMovesRef = m_hInfoList.AddText(string.Format("0/{0}", hGameOptions.Calculation.NumAnswersPerStage), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * 50 / 1000, 60, 18, 1);
               
                // Elements must be sized before Bounds is read, because the help panel is placed
                // below the measured info height.
                m_hInfoList.SizeElements(hGraphics);

                Rectangle xInfoSize = m_hInfoList.Bounds;

                Rectangle xInfoAreaRect = new Rectangle(xInfoRect.Left, xInfoRect.Top, xInfoRect.Width, xInfoSize.Height);
                Rectangle xHelpRect = new Rectangle(xInfoRect.Left, xInfoAreaRect.Bottom + iVerticalMargin, xInfoRect.Width, m_xBoardRect.Height - (xInfoAreaRect.Height + iVerticalMargin));

                m_hHelpList = new Interface_Element_Dynamic_Text(xHelpRect.X, xHelpRect.Y, xHelpRect.Width, xHelpRect.Height, hLayout.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_RAISED, hLayout.BoardColour, 1);

                m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_HELP), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * 50 / 1000, 80, 18, 0);
                m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SMILEY), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * 50 / 1000, 80, 10, 1);

                m_hHelpList.SizeElements(hGraphics);

                int iMessageFontPct = 100;


                iInstructionFontPct = 20;
                // The success overlay says finished on the last stage and success otherwise, the
                // same test IsFinished uses.
                string strMessage = (hGameOptions.Stage == hGameOptions.Calculation.NumStages) ? Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_FINISHED) : Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_SUCCESS);

                {
                    // Success and failure overlays share one rectangle: three fifths of the puzzle
                    // width, starting one fifth in, covering its lower half.
                    m_hSuccess = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, hLayout.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_RAISED, hLayout.BoardColour, 2);

                    m_hSuccess.AddText(strMessage, hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * iMessageFontPct / 1000, 90, 16, 0);
                    m_hSuccess.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_CLICK_TO_CONTINUE), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * iInstructionFontPct / 1000, 90, 18, 1);

                    m_hFailure = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, hLayout.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_RAISED, hLayout.BoardColour, 2);

                    m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_INCORRECT), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * iMessageFontPct / 1000, 90, 16, 0);
                    m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_CLICK_TO_CONTINUE), hLayout.InterfaceFontName, hLayout.BoardFontColour, m_xBoardRect.Width * iInstructionFontPct / 1000, 90, 18, 1);
                }

                

                {
                    /*background overlay area for winning and failing*/
                    Rectangle xIntRect = new Rectangle(m_xPuzzleRect.Left + iPlayMargin, m_xPuzzleRect.Top + iPlayMargin, m_xPuzzleRect.Width - iPlayMargin * 2, m_xPuzzleRect.Height - iPlayMargin * 2);

                    // This inner puzzle area is where Render fades the overlay colour and where
                    // HandleMouse accepts the continue click.
                    m_xIntRect = xIntRect;
               
                }


                Rectangle xHelpSize = m_hHelpList.Bounds;

                // The give-up button is placed using the help panel's measured bounds. Its 100
                // matches the ID that OnButtonToggle treats as giving up.
                CreateGiveUpButton(hGraphics, 100, xHelpSize, (m_xBoardRect.Width * 50) / 1000);

                m_eState = CALCULATION_STATE.INTRO;
            }
        }

        /// <summary>
        /// Draws back to front, so later elements cover earlier ones. The result overlay comes
        /// last, so it covers the puzzle.
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            int i;

            base.Render(hArgs, hDisplay);

            // AutoSetScrollSize needs a Graphics, so this runs on the first paint after NextRound.
            // Copying the range, position and step keeps the image list scrolling in step with the
            // text list.
            if (!m_bScrollWidthSet)
            {
                m_hScrollText.AutoSetScrollSize(hArgs.Graphics);
                m_hScrollImage.ScrollMin = m_hScrollText.ScrollMin;
                m_hScrollImage.ScrollMax = m_hScrollText.ScrollMax;
                m_hScrollImage.ScrollPos = m_hScrollText.ScrollPos;
                m_hScrollImage.ScrollSize = m_hScrollText.ScrollSize;

                m_bScrollWidthSet = true;

            }
           
            
            //first draw the play area background
            m_hPlayArea.Render(hArgs);
            // The gradient fills the list interior before the box surround and the lists are drawn
            // on top of it.
            hArgs.Graphics.DrawImage(m_hGradient, m_xListRectInt);

            //draw the list area
            m_hListArea.Render(hArgs);
          

            //draw the actual lists
            m_hScrollText.Render(hArgs);
            m_hScrollImage.Render(hArgs);
            m_hScrollQuestion.Render(hArgs);

      
            //draw the action buttons over the top
            for (i = 0; i < m_haxButtons.Length; i++)
            {
                // The buttons are drawn in every state, although HandleMouse passes input to them
                // only in INTRO.
                m_haxButtons[i].Render(hArgs);

            }

            //and finally the help and info panels
            m_hInfoList.Render(hArgs);
            m_hHelpList.Render(hArgs);
          

            //next render the indication box if showing on the puzzle
            if (m_eState == CALCULATION_STATE.INCORRECT || m_eState == CALCULATION_STATE.CORRECT)
            {
                Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();

                if (hLayout== null)
                {
                    throw new Tiger_Generic_Exception("Could not get layout options");
                }

                float fProportion;



                uint uiBlendColour;
              

                int iBlend, iFailedPropMax = 160;

                // The fade runs over the first 2000 ms of m_iFailedTimer and then holds at full.
                if (m_iFailedTimer <= 2000)
                    fProportion = (float)((float)m_iFailedTimer / 2000.0);
                else
                    fProportion = 1.0f;

                // The clamped proportion is eased with p²(3−2p) and then square-rooted, so the
                // fade rises quickly and settles. At p = 0.5 the ease gives 0.5 and the root gives
                // about 0.707.
                fProportion = (float)Math.Sqrt((double)fProportion * (double)fProportion * ((double)3.0f - (double)fProportion * 2.0));

                if (fProportion < 0)
                    fProportion = 0;
                if (fProportion > 1)
                    fProportion = 1;

                /*since we're writing the alpha channel this nasty cast is neccesary*/
                {
                    // The eased value becomes an alpha capped at 160. At 0.707, 180 × 160 / 255
                    // gives 112, and at full proportion it gives 160.
                    iBlend = (int)(fProportion * 255.0 + 0.5) * iFailedPropMax / 255;

                    if (m_eState == CALCULATION_STATE.INCORRECT)
                        uiBlendColour = hLayout.FailureBlend;
                    else
                        uiBlendColour = hLayout.SuccessBlend;

                    // The alpha is added above the layout colour's low bytes, so the blend colour
                    // is expected to have a zero alpha byte.
                    Color hBlendColour = System.Drawing.Color.FromArgb((iBlend << 24) + (int)uiBlendColour);

                    hArgs.Graphics.FillRectangle(new SolidBrush(hBlendColour), m_xIntRect);
                }
                

                if (m_eState == CALCULATION_STATE.CORRECT)
                    m_hSuccess.Render(hArgs);
                else if (m_hFailure != null)
                    m_hFailure.Render(hArgs);
            }
        }

        /// <summary>
        /// Give-up input is handled while playing and answer buttons only in INTRO. On the result
        /// overlay, a left press inside m_xIntRect sets m_bValidated and still returns false.
        /// </summary>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
         
            //first handle any buttons
            if ((m_eState == CALCULATION_STATE.INTRO || m_eState == CALCULATION_STATE.PUZZLE) && m_hGiveUpInt != null)
            {
                if (m_hGiveUpInt.HandleMouse(eType, hArgs))
                    return true;
            }


            if (m_eState == CALCULATION_STATE.INTRO)
            {
                int i;

                for (i = 0; i < m_haxButtons.Length; i++)
                {
                    if (m_haxButtons[i].HandleMouse(eType, hArgs))
                        return true;
                }

             
            }
            else if (m_eState == CALCULATION_STATE.INCORRECT || m_eState == CALCULATION_STATE.CORRECT)
            {
                if (eType == MOUSE_EVENT_TYPE.TIGER_MOUSE_DOWN && hArgs.Button == MouseButtons.Left)
                {
                    if (m_xIntRect.Contains(hArgs.X, hArgs.Y))
                    {
                        m_bValidated = true;
                    }
                }
            }
           
            return false;
        }

        /// <summary>
        /// In INTRO the clock and button animations advance. In CORRECT or INCORRECT only the fade
        /// timer grows, and the overlay area is repainted on each tick.
        /// </summary>
        public override void HandleTimer(int iInterval)
        {

            if (m_eState == CALCULATION_STATE.INTRO)
            {
                int i;
                int iOldTimer = m_iTimer;
                

                m_iTimer += iInterval;

                /*draw the time only if the seconds have changed*/
                if ((iOldTimer / 1000) != (m_iTimer / 1000))
                {
                    // TimeElapsed and the displayed clock change only when the whole-second count
                    // changes. For example, 3725 s shows 01:02:05.
                    int iSeconds = m_iTimer / 1000;

                    ++m_hScore.TimeElapsed;
                    
                    //we have to know the rectangle that has changed in order to force the window to redraw it, so we can't just
                    //do a set text for element.

                    m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", (iSeconds / 3600) % 99, (iSeconds / 60) % 60, iSeconds % 60), m_iTimeRef);

                    Rectangle xInfoChange = m_hInfoList.Bounds;
                    OnInvalidateArea(xInfoChange);
                }

                for (i = 0; i < m_haxButtons.Length; i++)
                {
                    m_haxButtons[i].HandleTimer(iInterval);
                }

            }
            else if (m_eState == CALCULATION_STATE.CORRECT || m_eState == CALCULATION_STATE.INCORRECT)
            {

                m_iFailedTimer += iInterval;

                OnInvalidateArea(m_xIntRect);
            }
        }

        /// <summary>
        /// Writes a leading 0 marker, the SaveData_V0 snapshot, the cross, gradient and tick
        /// images, then each existing element. Last comes a fixed closing marker. Any element
        /// failure makes the result false, but writing continues.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            int iMarker;

            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            /*Tiger save data begins here*/
            {
                iMarker = 0;

                hWriter.Write(iMarker);

                SaveData_V0 hSave = new SaveData_V0();

                hSave.m_bListAreaExists = m_hListArea != null;
		        hSave.m_bScrollImageExists = m_hScrollImage != null;
		        hSave.m_bScrollQuestionExists = m_hScrollQuestion != null;
		        hSave.m_bScrollTextExists = m_hScrollText != null;
		        hSave.m_bScrollWidthSet = m_bScrollWidthSet;
		        hSave.m_eState = m_eState;
                hSave.m_iNumButtons = m_haxButtons != null ? m_haxButtons.Length : 0;
                hSave.m_iQuestion = m_iQuestion;
                hSave.m_iScrollTimer = m_iScrollTimer;
                hSave.m_xListRect = m_xListRect;
                hSave.m_xListRectInt = m_xListRectInt;
                
                hFormatter.Serialize(hStream, hSave);
             
                Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hCross, hStream, hWriter, hFormatter);
               
                Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hGradient, hStream, hWriter, hFormatter);
                
                Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hTick, hStream, hWriter, hFormatter);

                // This order (list area, image list, question list, text list, buttons) must match
                // the read order in LoadFromStream.
                if (m_hListArea != null)
                {
                    if (!m_hListArea.SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
                if (m_hScrollImage != null)
                {
                    if (!m_hScrollImage.SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
                if (m_hScrollQuestion != null)
                {
                    if (!m_hScrollQuestion.SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
                if (m_hScrollText != null)
                {
                    if (!m_hScrollText.SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
                for (int i = 0; i < hSave.m_iNumButtons; i++)
                {
                    if (!m_haxButtons[i].SaveToStream(hStream, hWriter, hFormatter))
                        bSuccess = false;
                }
            }

            /*Tiger save data done*/

            iMarker = 396257661;
            // LoadFromStream checks this closing value to confirm the read ended where the write
            // did.
            hWriter.Write(iMarker);

            return bSuccess;
        }


        /// <summary>
        /// Reads what SaveToStream wrote in the same order, recreating only the elements flagged as
        /// present. A leading marker other than 0 skips the whole block and returns false.
        /// </summary>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            int iMarker;

            bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            /*Tiger load data begins here*/
            {
                iMarker = (int)hReader.ReadInt32();

                if (iMarker != 0)
                {
                    bSuccess = false;
                }
                else
                {
                    SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);

		            m_bScrollWidthSet = hSave.m_bScrollWidthSet;
		            m_eState = hSave.m_eState;
                    m_iQuestion = hSave.m_iQuestion;
                    m_iScrollTimer = hSave.m_iScrollTimer;
                    m_xListRect = hSave.m_xListRect;
                    m_xListRectInt = hSave.m_xListRectInt;
	        
                    // The images are read in the order they were saved: cross, gradient, tick.
                    m_hCross = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
            
                    m_hGradient = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
               
                    m_hTick = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

                    // All elements are cleared first, so any not flagged in the snapshot stay null
                    // after loading.
                    m_hListArea = null;
                    m_hScrollImage = null;
                    m_hScrollQuestion = null;
                    m_hScrollText = null;
                    m_haxButtons = null;

                    if (hSave.m_bListAreaExists)
                    {
                        m_hListArea = new Interface_Element_Box();

                        if (!m_hListArea.LoadFromStream(this, hStream, hReader, hFormatter))
                            bSuccess = false;
                    }
                    if (hSave.m_bScrollImageExists)
                    {
                        m_hScrollImage = new Interface_Element_Scrolling_List();

                        if (!m_hScrollImage.LoadFromStream(this, hStream, hReader, hFormatter))
                            bSuccess = false;
                    }
                    if (hSave.m_bScrollQuestionExists)
                    {
                        m_hScrollQuestion = new Interface_Element_Scrolling_List();

                        if (!m_hScrollQuestion.LoadFromStream(this, hStream, hReader, hFormatter))
                            bSuccess = false;
                    }
                    if (hSave.m_bScrollTextExists)
                    {
                        m_hScrollText = new Interface_Element_Scrolling_List();

                        if (!m_hScrollText.LoadFromStream(this, hStream, hReader, hFormatter))
                            bSuccess = false;
                    }
                    // Exactly the saved count of buttons is rebuilt, each from an empty button
                    // that then reads its own data.
                    if (hSave.m_iNumButtons > 0)
                    {
                        m_haxButtons = new Interface_Element_Button[hSave.m_iNumButtons];

                        for (int i = 0; i < hSave.m_iNumButtons; i++)
                        {
                            m_haxButtons[i] = new Interface_Element_Button();
                            if (!m_haxButtons[i].LoadFromStream(this, hStream, hReader, hFormatter))
                                bSuccess = false;
                        }
                    }
                }
            }

            /*Tiger load data done*/

            m_hGame = (Tiger_Game_Calculation)hCurrentGame;

            

            iMarker = (int)hReader.ReadInt32();

            if (iMarker != 396257661)
            {
                bSuccess = false;
            }


            return bSuccess;
        }
       
        /// <summary>
        /// Asks the form to repaint just the given rectangle.
        /// </summary>
        public override void OnInvalidateArea(Rectangle xArea)
        {
            m_hForm.Invalidate(xArea);
        }
        
        /// <summary>
        /// ID 100 gives up, ID 0 answers that the calculation is correct, and any other ID answers
        /// incorrect. A right answer on the last calculation wins the stage, an earlier one
        /// advances, and a wrong answer fails without touching Errors.
        /// </summary>
        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            if (iButtonID == 100)
            {
                GiveUp();
            }
            else
            {
                bool bChoice = iButtonID == 0 ? true : false;

                if (m_hGame.GetCalculation(m_iQuestion).Correct == bChoice)
                {
                    int iCurrentMove, iCurrentPass;
                   
                   


                    /*stage won*/
                    if (m_iQuestion == m_hGame.NumCalculations - 1)
                    {
                        // On the last calculation the moves text reads NumCalculations over
                        // NumCalculations. The fade timer restarts so the success overlay fades
                        // in.
                        iCurrentMove = m_hScore.Moves++;
                        iCurrentPass = m_hScore.StagesCompleted++;
                        m_hScore.PercentOfStageCompleted = 0;


                        m_hInfoList.SetTextForElement(string.Format("{0}/{1}", m_iQuestion + 1, m_hGame.NumCalculations), m_iMovesRef);
                		
                        m_iFailedTimer = 0;
                        m_eState = CALCULATION_STATE.CORRECT;

                        Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_STAGE_UNFOLD);

                        Rectangle xScoreArea = m_hInfoList.Bounds;
                        OnInvalidateArea(xScoreArea);

                    }
                    else
                    {
                        iCurrentMove = m_hScore.Moves++;
                        
                        

                        System.Diagnostics.Debug.Assert(m_hGame.NumCalculations >= 1 && m_xBoardRect.Height >= 1);

                        // Progress counts the answered calculations. With 5 calculations and
                        // m_iQuestion 2, this gives 60 and the moves text becomes 3/5.
                        m_hScore.PercentOfStageCompleted = (m_iQuestion + 1) * 100 / m_hGame.NumCalculations;

                        ++m_iQuestion;

                        m_hInfoList.SetTextForElement(string.Format("{0}/{1}", m_iQuestion, m_hGame.NumCalculations), m_iMovesRef);

                        Rectangle xInfoChange = m_hInfoList.Bounds;
                        OnInvalidateArea(xInfoChange);


                        // All three lists scroll one step together so that the next calculation
                        // lines up with its image.
                        m_hScrollText.ScrollDown();
                        m_hScrollImage.ScrollDown();
                        m_hScrollQuestion.ScrollDown();

                        OnInvalidateArea(m_xListRectInt);
                    }
                }
                else
                {
                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CRASH);

                    m_iFailedTimer = 0;
                    m_eState = CALCULATION_STATE.INCORRECT;
                }
            }
        }
        
        /// <summary>
        /// True only after a correct stage has faded for at least 2000 ms and the player has
        /// clicked the overlay.
        /// </summary>
        public override bool IsStageFinished()
        {
            return (m_eState == CALCULATION_STATE.CORRECT && m_iFailedTimer >= 2000 && m_bValidated ? true : false);
        }

        /// <summary>
        /// The last stage is reached when the options' current stage equals the configured number
        /// of stages. It throws if the options cannot be read.
        /// </summary>
        public override bool IsFinished()
        {
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            return (IsStageFinished() && hOptions.Stage == hOptions.Calculation.NumStages? true : false);
        }

        /// <summary>
        /// Mirrors IsStageFinished for the INCORRECT state, whether it was reached by a wrong
        /// answer or by giving up.
        /// </summary>
        public override bool IsFailed()
        {
            return (m_eState == CALCULATION_STATE.INCORRECT && m_iFailedTimer >= 2000 && m_bValidated ? true : false);
        }

        /// <summary>
        /// This game never asks for a stage introduction.
        /// </summary>
        public override bool IsStageIntroNeeded()
        {
            bool bNeeded = false;

            return bNeeded;
        }

        /// <summary>
        /// Only acts while playing, so repeat calls once the state is INCORRECT neither replay the
        /// sound nor add another error.
        /// </summary>
        public override void GiveUp()
        {
            if (m_eState == CALCULATION_STATE.INTRO || m_eState == CALCULATION_STATE.PUZZLE)
            {
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_CRASH);

                m_iFailedTimer = 0;
                m_eState = CALCULATION_STATE.INCORRECT;

                ++m_hScore.Errors;
            }
        }
    }
}
