/*
 * Runs an animal sound-memory game. Each round adds one random animal to a sequence, plays the
 * sequence back while highlighting each animal's outline, and then checks the player's clicks
 * against it in order. Initialise lays out a square puzzle area, scales the animal bitmaps and
 * their outlines into a centred field, and builds the side panels and the give-up button.
 * HandleTimer moves the state from SHOW to PLAY to ANSWER, and back to SHOW after a fully correct
 * answer. HandleMouse judges clicks during ANSWER, and a wrong click or a give-up moves the state
 * to FAILED. Render draws from the fields these methods update, which call OnInvalidateArea for
 * any region whose look changed, and SaveToStream and LoadFromStream write and read that state in
 * one fixed order between two markers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

using System.IO;

namespace BrainTrainer
{
    /// <summary>
    /// Memory-sequence game screen built on Tiger_Interface; base members such as m_iTimer,
    /// m_iFailedTimer, m_bValidated, m_hScore and m_hRNG carry the shared timing, score and random
    /// state used here.
    /// </summary>
    class Tiger_Animals_Interface : Tiger_Interface
    {
        /// <summary>
        /// The current game, cast from the game passed to Initialise or LoadFromStream; the cast
        /// throws InvalidCastException if that game is not a Tiger_Game_Animals.
        /// </summary>
        protected Tiger_Game_Animals m_hGame;

        /// <summary>
        /// Framed box drawn around the field the animals sit in; its Bounds also fix
        /// m_xActiveIntRect and the bottom edge of the instruction text.
        /// </summary>
        protected Interface_Element_Box m_hActiveArea;
        /// <summary>
        /// Text panel over the lower half of the board whose element m_iOverlayRef is switched
        /// between the well-done and watch messages.
        /// </summary>
        protected Interface_Element_Dynamic_Text m_hOverlay;
        /// <summary>
        /// Holds 2 × NumAnimals bitmaps: indices below m_iNumAnimals are the clickable animals, and
        /// index i + m_iNumAnimals is the enlarged outline of animal i, drawn behind it while it is
        /// selected.
        /// </summary>
        protected Interface_Element_Moveable_Bitmap[] m_haxAnimals;
        /// <summary>
        /// Gradient image painted into m_xActiveIntRect behind the animals.
        /// </summary>
        protected Bitmap m_hGreyscaleGradient;
        /// <summary>
        /// Interior of m_hActiveArea, inset by the play-area margin on every side.
        /// </summary>
        protected Rectangle m_xActiveIntRect;
        /// <summary>
        /// Element index in m_hInstructions whose text HandleTimer replaces.
        /// </summary>
        protected int m_iListenRef;

        /// <summary>
        /// Countdown for the current highlight; when it runs out, m_iSelection is cleared. Each
        /// highlight starts at 400.
        /// </summary>
        protected int m_iSelectionTimer;
        /// <summary>
        /// Lockout after a correct click in ANSWER; further clicks are ignored until it reaches 0.
        /// Each correct click sets it to 250.
        /// </summary>
        protected int m_iInputTimer;
        /// <summary>
        /// Countdown that repaints the whole board when it reaches 0.
        /// </summary>
        protected int m_iOverlayTimer;

        /// <summary>
        /// Element index of the message in m_hOverlay.
        /// </summary>
        protected int m_iOverlayRef;

        /// <summary>
        /// Index of the animal whose outline is drawn, or -1 for none.
        /// </summary>
        protected int m_iSelection;
        /// <summary>
        /// Number of animals; the outline for animal i sits at m_haxAnimals[i + m_iNumAnimals].
        /// </summary>
        protected int m_iNumAnimals;
        /// <summary>
        /// Current length of the sequence. It grows by one each round in SHOW and is the value
        /// shown as the move count after a fully correct answer.
        /// </summary>
        protected int m_iMove;
        /// <summary>
        /// Cursor into m_hliSequence: the next entry to play in PLAY, or the next entry the player
        /// must click in ANSWER. It is reset to 0 at the start of each phase.
        /// </summary>
        protected int m_iPos;
        /// <summary>
        /// Gap between played sounds this round: MaxTime minus m_iMove × DeltaTime, but never below
        /// MinTime.
        /// </summary>
        protected int m_iTimeDelta;

        /// <summary>
        /// Animal indices to repeat, with one appended per round, so entry k stays the same for
        /// every later round.
        /// </summary>
        protected List<int> m_hliSequence;

        /// <summary>
        /// Current phase: SHOW waits before a round, PLAY plays the sequence, ANSWER takes clicks,
        /// and FAILED fades out the board.
        /// </summary>
        protected ANIMALS_STATE m_eState;


        /// <summary>
        /// Serialisable snapshot of this screen's value fields, written by SaveToStream as one
        /// formatter object; changing its members changes the stream layout the loader expects.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// Tells the loader whether an m_hActiveArea element follows in the stream.
            /// </summary>
            public bool m_bActiveAreaExists;
            /// <summary>
            /// Tells the loader whether an m_hOverlay element follows the active frame in the
            /// stream.
            /// </summary>
            public bool m_bOverlayExists;
            /// <summary>
            /// Length of m_haxAnimals at save time, or 0 if it was null; this is the number of
            /// bitmap elements the loader reads.
            /// </summary>
            public int m_iNumAnimalsREF;
            public Rectangle m_xActiveIntRect;

            public int m_iListenRef;

            public int m_iSelectionTimer;
            public int m_iInputTimer;
            public int m_iOverlayTimer;

            public int m_iOverlayRef;

            public int m_iSelection;
            public int m_iNumAnimals;
            public int m_iMove;
            public int m_iPos;
            public int m_iTimeDelta;

            /// <summary>
            /// The sequence list is serialised inside the snapshot, so the loader gets a list with
            /// the same entries.
            /// </summary>
            public List<int> m_hliSequence;

            public ANIMALS_STATE m_eState;
        }


        /// <summary>
        /// All setup happens in Initialise, which must run before Render or any handler.
        /// </summary>
        public Tiger_Animals_Interface()
            : base()
        {
        }


        /// <summary>
        /// Sets the starting round state and builds every element from the current game and layout
        /// options; Render and the handlers use these elements directly, so this must run first.
        /// </summary>
        public override void Initialise(
            Tiger_Game hCurrentGame, 
            MainForm hForm, 
            DisplayData hDisplay,
            Graphics hGraphics)
        {
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);
            m_hGame = (Tiger_Game_Animals)hCurrentGame;

            Tiger_Game_Options hOptions;
            Tiger_Layout_Options hLayout;

            hOptions = Game_Data_System.GetGameOptions();
            hLayout = Game_Data_System.GetLayoutOptions();

            // Both option sets are needed to compute the layout, so setup stops with an exception
            // if either is absent.
            if (hOptions == null) 
                    throw new Tiger_Generic_Exception("Could not get game options");
            if (hLayout == null) 
                    throw new Tiger_Generic_Exception("Could not get layout options");

            // Delay before the first round: SHOW counts this down, swaps the instruction text at
            // 500 and starts the first round at 0.
            m_iTimer = 2500;

            m_iFailedTimer = 0;

            m_iSelectionTimer = 0;
            m_iInputTimer = 0;
            m_iOverlayTimer = 0;

            // -1 means no outline is highlighted.
            m_iSelection = -1;

            m_iNumAnimals = hOptions.Animals.NumAnimals;
            m_eState = ANIMALS_STATE.ANIMALSSTATE_SHOW;
            m_iMove = 0;
            m_iPos = 0;
            // Starts at the slowest gap; SHOW recomputes it before each round.
            m_iTimeDelta = hOptions.Animals.MaxTime;

            // The 8 is only the initial capacity; the list grows as rounds add entries.
            m_hliSequence = new List<int>(8);

            {
                int iMargin, iSide;
                int iGreyWidth, iGreyHeight;
                Point[] xPos;
                Size[] xSize;
                Size xFieldSize;
                int iGameSize, iBoardSize;
                int iInfoWidth;
                int iBoardMargin;
                int i;

                iBoardMargin = hLayout.MinMargin;
                iMargin = hLayout.MinMargin;

                // The board's width and height are the client area less MinMargin on each side.
                iBoardSize = hDisplay.ClientRect.Width - 2 * iBoardMargin;
                iGameSize  = hDisplay.ClientRect.Height - 2 * iMargin;

                // The puzzle is a square whose side is the smaller board dimension; for example, a
                // 900 × 600 board gives a 600 × 600 square at the board's top left.
                if (iBoardSize < iGameSize)
                        iSide = iBoardSize;
                else
                        iSide = iGameSize;

                // Twice NumAnimals slots: the plain animals first, then the outlines.
                m_haxAnimals = new Interface_Element_Moveable_Bitmap[hOptions.Animals.NumAnimals * 2];

                Image[] axAnimals = new Image[hOptions.Animals.NumAnimals * 2];

                // Loads four animal images, then their outlines in the same order; with NumAnimals
                // at 4, image i + NumAnimals is the outline of image i.
                try
                {
                    axAnimals[0] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_CAT);
                    axAnimals[1] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_COW);
                    axAnimals[2] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_CROW);
                    axAnimals[3] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_SHEEP);
                    axAnimals[4] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_CAT_OUTLINE);
                    axAnimals[5] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_COW_OUTLINE);
                    axAnimals[6] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_CROW_OUTLINE);
                    axAnimals[7] = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.IMAGE_ANIMAL_SHEEP_OUTLINE);
                } 
                catch (Exception hEx) 
                {
                    IDisposable hDisposable = hEx as IDisposable;
                    if (hDisposable != null)
                        hDisposable.Dispose();
                }

                m_xBoardRect = new Rectangle(
                    hDisplay.ClientRect.Left + iBoardMargin,
                    hDisplay.ClientRect.Top + iMargin,
                    iBoardSize, 
                    iGameSize
                    );
                m_xPuzzleRect = new Rectangle(
                    m_xBoardRect.X,
                    m_xBoardRect.Y,
                    iSide,
                    iSide
                    );

                // Frame around the play area; its margin then becomes iMargin for all insets
                // below.
                m_hPlayArea = new Interface_Element_Box(
                    m_xPuzzleRect.Left,
                    m_xPuzzleRect.Top,
                    m_xPuzzleRect.Width,
                    m_xPuzzleRect.Height,
                    TIGER_SURROUND_STYLE.SURROUND_BOXED,
                    hLayout.BoardColour
                    );
                
                // From here on, iMargin is the frame's margin rather than MinMargin; the interior,
                // the active area and the text panels are all inset by it.
                iMargin = m_hPlayArea.GetMargin();
                
                m_xIntRect = new Rectangle(
                    m_xPuzzleRect.Left + iMargin,
                    m_xPuzzleRect.Top + iMargin,
                    m_xPuzzleRect.Width - 2 * iMargin,
                    m_xPuzzleRect.Height - 2 * iMargin);

                iSide = 90;

                // 5% of the board width (50/1000), passed to the panels' AddText calls.
                iInfoWidth = m_xBoardRect.Width * 50 / 1000;

                // Animal positions and the 580 × 381 field are in reference units; positions are
                // given for the first four animals, and sizes come from the loaded images.
                xPos = new Point[hOptions.Animals.NumAnimals];
                xSize = new Size[hOptions.Animals.NumAnimals];
                xPos[0] = new Point(0, 10);
                xPos[1] = new Point(263, 215);
                xPos[2] = new Point(278, 0);
                xPos[3] = new Point(17, 152);
                xFieldSize = new Size(580, 381);

                for (i = 0; i < hOptions.Animals.NumAnimals; i++)
                        xSize[i] = axAnimals[i].Size;

                // Space available for the field: the interior less twice the margin on each side.
                iGreyWidth = (m_xIntRect.Width - (iMargin * 2));
                iGreyHeight = (m_xIntRect.Height - (iMargin * 2));

                // The field is fitted into 90% of that space.
                int iSimpleDimension = (iGreyWidth)*90/100;
                int iHeightDimension = (iGreyHeight)*90/100;
                int iMinRatio;
                int iXOffset, iYOffset;

                {
                    // Scale factors are in thousandths of the reference size, and taking the
                    // smaller one keeps the field's aspect ratio. For example, a 500 × 400 space
                    // gives 450·1000/580 = 775 and 360·1000/381 = 944, so the ratio is 775 and the
                    // field becomes 449 × 295.
                    iSimpleDimension = iSimpleDimension*1000/xFieldSize.Width;
                    iHeightDimension = iHeightDimension*1000/xFieldSize.Height;

                    if(iSimpleDimension < iHeightDimension)
                        iMinRatio = iSimpleDimension;
                    else
                        iMinRatio = iHeightDimension;

                    iGreyWidth = iMinRatio * xFieldSize.Width/1000;
                    iGreyHeight = iMinRatio * xFieldSize.Height/1000;

                    // These offsets centre the scaled field within the interior; they are relative
                    // here and are shifted to form coordinates just below.
                    iXOffset = (m_xIntRect.Width - iGreyWidth) / 2;
                    iYOffset = (m_xIntRect.Height - iGreyHeight) / 2;
                }

                iXOffset += m_xIntRect.Left;
                iYOffset += m_xIntRect.Top;


                // Each animal is placed by scaling its reference position and image size by
                // iMinRatio/1000 from the field's top left.
                for (i = 0; i < m_iNumAnimals; i++)
                {
                    // For example, with a ratio of 775, position (263, 215) maps to offsets of 203
                    // and 166.
                    int iX = (iXOffset + xPos[i].X * iMinRatio / 1000);
                    int iY = (iYOffset + xPos[i].Y * iMinRatio / 1000);
                    int iW = xSize[i].Width * iMinRatio / 1000;
                    int iH = xSize[i].Height * iMinRatio / 1000;

                    m_haxAnimals[i] = new Interface_Element_Moveable_Bitmap(axAnimals[i],
                        iX,
                        iY,
                        iW,
                        iH,
                        0, 0, 0, true, false, false, null, 0);
                    // The outline extends 20 reference units beyond the animal on every side,
                    // making it 40 units wider and taller, so it shows as a border when drawn
                    // beneath the animal.
                    m_haxAnimals[i + m_iNumAnimals] = new Interface_Element_Moveable_Bitmap(
                        axAnimals[i + m_iNumAnimals],
                        iXOffset + (xPos[i].X - 20) * iMinRatio / 1000,
                        iYOffset + (xPos[i].Y - 20) * iMinRatio / 1000,
                        (xSize[i].Width + 40) * iMinRatio / 1000,
                        (xSize[i].Height + 40) * iMinRatio / 1000,
                        0, 0, 0, true, false, false, null, 0);
                }

                // Frame around the field, twice the margin outside it on each side, with a fully
                // transparent fill (ARGB 0).
                m_hActiveArea = new Interface_Element_Box(
                        iXOffset - iMargin*2, iYOffset-iMargin*2, 
                        (int)(iGreyWidth+iMargin*4),(int)(iGreyHeight+iMargin*4),
                        TIGER_SURROUND_STYLE.SURROUND_BOXED,
                        Color.FromArgb(0)
                        );

                Rectangle xAABounds = m_hActiveArea.Bounds;

                // The frame's interior, one margin in from its bounds, is where the gradient is
                // drawn.
                m_xActiveIntRect = new Rectangle(
                    xAABounds.Left+iMargin,
                    xAABounds.Top+iMargin,
                    xAABounds.Width-(iMargin*2),
                    xAABounds.Height-(iMargin*2)
                    );

                // The two layout colours reach MakeGradient as GradientCol1 then GradientCol2; the
                // gradient's size (field plus two margins each way) equals the frame's width less
                // two margins.
                Color hC1 = hLayout.GradientCol2;
                Color hC2 = hLayout.GradientCol1;
                m_hGreyscaleGradient = Tiger_Graphics.MakeGradient(iGreyWidth+iMargin*2,iGreyHeight+iMargin*2,hC2,hC1);

                // The info panel fills the board to the right of the square, one MinMargin away
                // from it.
                Rectangle xInfoRect = new Rectangle(
                    m_xPuzzleRect.Right + iBoardMargin,
                    m_xPuzzleRect.Top,
                    m_xBoardRect.Width - (m_xPuzzleRect.Width + iBoardMargin),
                    m_xBoardRect.Height
                    );
                
                m_hInfoList = new Interface_Element_Dynamic_Text(
                    xInfoRect.X,
                    xInfoRect.Y,
                    xInfoRect.Width,
                    xInfoRect.Height,
                    hLayout.MinMargin / 3,
                    TIGER_SURROUND_STYLE.SURROUND_BOXED,
                    hLayout.BoardColour,
                    1
                    );

                m_hInfoList.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_GREYSCALE_INSTRUCTIONS),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iInfoWidth,
                    60,
                    (uint)(TIGER_TEXT_ALIGN.TTA_CENTRE | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    0
                    );

                // string.Format returns "0" here because the format string has no placeholder; the
                // returned reference lets HandleMouse update the move count later.
                m_iMovesRef = m_hInfoList.AddText(
                    string.Format("0", hOptions.Calculation.NumAnswersPerStage), 
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iInfoWidth,
                    60,
                    (uint)(TIGER_TEXT_ALIGN.TTA_CENTRE | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    1
                    );
                // Sizing must run before Bounds is read below; Bounds then gives the height the
                // info panel actually uses.
                m_hInfoList.SizeElements(hGraphics);

                Rectangle xInfoBounds = m_hInfoList.Bounds;

                Rectangle xInfoArea = new Rectangle(
                    xInfoRect.Left,
                    xInfoRect.Top,
                    xInfoRect.Width,
                    xInfoBounds.Height
                    );

                // The help panel takes the rest of the board height below the info panel, one
                // MinMargin lower.
                Rectangle xHelpRect = new Rectangle(
                    xInfoRect.Left,
                    xInfoArea.Bottom + iBoardMargin,
                    xInfoRect.Width,
                    m_xBoardRect.Height - (xInfoArea.Height + iBoardMargin)
                    );

                m_hHelpList = new Interface_Element_Dynamic_Text(
                    xHelpRect.X,
                    xHelpRect.Y,
                    xHelpRect.Width,
                    xHelpRect.Height,
                    hLayout.MinMargin / 3,
                    TIGER_SURROUND_STYLE.SURROUND_BOXED,
                    hLayout.BoardColour,
                    1
                    );

                m_hHelpList.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_GREYSCALE_STATUS_NEW_STAGE),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iInfoWidth,
                    80,
                    (uint)(TIGER_TEXT_ALIGN.TTA_CENTRE | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    0
                    );

                m_hHelpList.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_SCREEN_RESIZE),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iInfoWidth,
                    80,
                    (uint)(TIGER_TEXT_ALIGN.LEFT | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    1
                    );

                m_hHelpList.SizeElements(hGraphics);

                // The instruction text sits between the top of the square and the top of the
                // active frame, inset by two margins at each end.
                m_hInstructions = new Interface_Element_Dynamic_Text(
                    m_xPuzzleRect.Left + iMargin*2,
                    m_xPuzzleRect.Top + iMargin*2,
                    m_xPuzzleRect.Width - iMargin*4,
                    xAABounds.Top - m_xPuzzleRect.Top - iMargin*4,
                    0,
                    TIGER_SURROUND_STYLE.SURROUND_NONE,
                    hLayout.Transparent,
                    1
                    );

                m_hInstructions.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_LISTEN),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iInfoWidth,
                    80,
                    (uint)(TIGER_TEXT_ALIGN.TTA_CENTRE | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    0
                    );

                m_hInstructions.SizeElements(hGraphics);

                // From here the layout variables are reused as size arguments for the failure and
                // overlay texts: 90, then 10% and 2% of the board width.
                iGameSize = 90;
                iBoardSize = m_xBoardRect.Width * 100 / 1000;
                iInfoWidth = m_xBoardRect.Width * 20 / 1000;
                // The failure panel spans the middle three fifths of the square's width and covers
                // its lower half; Render shows it only once the fade is complete.
                m_hFailure = new Interface_Element_Dynamic_Text(
                    m_xPuzzleRect.Left + m_xPuzzleRect.Width/5,
                    m_xPuzzleRect.Top + m_xPuzzleRect.Height/2,
                    m_xPuzzleRect.Width * 3/5,
                    m_xPuzzleRect.Height/2,
                    hLayout.MinMargin / 3,
                    TIGER_SURROUND_STYLE.SURROUND_BOXED,
                    hLayout.BoardColour,
                    2
                    );

                m_hFailure.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_INCORRECT_FIRST_LINE),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iBoardSize,
                    iGameSize,
                    (uint)TIGER_TEXT_ALIGN.TTA_CENTRE,
                    0
                    );

                m_hFailure.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_INCORRECT_SECOND_LINE),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iInfoWidth,
                    iGameSize,
                    (uint)(TIGER_TEXT_ALIGN.TTA_CENTRE | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    1
                    );

                int iTextSize = m_xBoardRect.Width*200/1000;

                // The overlay covers the lower half of the whole board.
                m_hOverlay = new Interface_Element_Dynamic_Text(
                    m_xBoardRect.Left,
                    m_xBoardRect.Top + m_xBoardRect.Height/2,
                    m_xBoardRect.Width,
                    m_xBoardRect.Height/2,
                    hLayout.MinMargin / 3,
                    TIGER_SURROUND_STYLE.SURROUND_NONE,
                    hLayout.Transparent,
                    18
                    );

                m_iOverlayRef = m_hOverlay.AddText(
                    Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_WELL_DONE),
                    hLayout.InterfaceFontName,
                    hLayout.BoardFontColour,
                    iTextSize,
                    iGameSize,
                    (uint)(TIGER_TEXT_ALIGN.TTA_CENTRE | TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL),
                    0
                    );

                m_iOverlayTimer = 1500;

                Rectangle xAABoundsL = m_hHelpList.Bounds;
                // Button id 100 is the one OnButtonToggle maps to GiveUp; the button is placed
                // using the help panel's bounds.
                CreateGiveUpButton(hGraphics, 100, 
                    xAABoundsL, 
                    m_xBoardRect.Width*50/1000);
                
                m_eState = ANIMALS_STATE.ANIMALSSTATE_SHOW;
            }
        }


        /// <summary>
        /// Draws back to front: frame, gradient, the selected outline, the active frame, the
        /// animals, then the panels, so a selected outline appears as a border behind its animal.
        /// In FAILED, a darkening layer and later the failure text are drawn over the interior.
        /// </summary>
        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            base.Render(hArgs, hDisplay);

            m_hPlayArea.Render(hArgs);

            hArgs.Graphics.DrawImage(m_hGreyscaleGradient, 
                m_xActiveIntRect.Left, 
                m_xActiveIntRect.Top, 
                m_xActiveIntRect.Width+1, 
                m_xActiveIntRect.Height+1);

            // Only the outline of m_iSelection is drawn, and it is drawn before the animals so
            // they cover its middle.
            if (m_iSelection >= 0)
                m_haxAnimals[m_iSelection + m_iNumAnimals].Render(hArgs);
            
            m_hActiveArea.Render(hArgs);

            for (int i = 0; i < m_iNumAnimals; i++)
                    m_haxAnimals[i].Render(hArgs);

            m_hInfoList.Render(hArgs);
            m_hHelpList.Render(hArgs);
            m_hInstructions.Render(hArgs);

            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_FAILED) 
            {
                Tiger_Layout_Options hLayout;
                hLayout = Game_Data_System.GetLayoutOptions();
                if(hLayout == null)
                    throw new Tiger_Generic_Exception("Could not get layout options");

                float fFade;
                int iMaxPercent = 160;

                // Fade progress is the elapsed failed time divided by 2000, capped at 1.
                if (m_iFailedTimer <= 2000)
                    fFade = (float)((float)m_iFailedTimer / 2000.0);
                else
                    fFade = 1.0f;

                // A smoothstep f²(3 − 2f) followed by a square root eases the fade; for example,
                // at 1000, f = 0.5, the smoothstep gives 0.5 and the root gives 0.707.
                fFade = (float)Math.Sqrt(fFade*fFade*(3-fFade*2));

                // Clamps the eased value to the range 0 to 1.
                if(fFade < 0)
                    fFade = 0;
                if(fFade > 1)
                    fFade = 1;

                // Alpha peaks at 160: at 0.707, (int)180.8 = 180 and 180·160/255 = 112; at 1,
                // 255·160/255 = 160.
                int iAlpha = (int)(fFade*255+0.5)*iMaxPercent/255;

                Color hOverlayColor;
                

                // The alpha goes into the top byte of a packed ARGB integer, to which the layout's
                // FailureBlend value is added.
                hOverlayColor = Color.FromArgb((iAlpha << 24) + (int)hLayout.FailureBlend);

                hArgs.Graphics.FillRectangle(new SolidBrush(hOverlayColor), m_xIntRect);

                // The failure text appears only after the 2000 fade has finished.
                if (m_iFailedTimer >= 2000 && m_hFailure != null) 
                {
                    m_hFailure.Render(hArgs);
                }
            }
        }

        /// <summary>
        /// Returns true when the event was consumed, either by the give-up button or by a judged
        /// click on an animal.
        /// </summary>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            int i;
            Tiger_Game_Options hOptions;
            hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null) 
                    throw new Tiger_Generic_Exception("Could not get game options");

            // The give-up button gets the first chance at the event in every state except FAILED.
            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_ANSWER ||
                m_eState == ANIMALS_STATE.ANIMALSSTATE_PLAY ||
                m_eState == ANIMALS_STATE.ANIMALSSTATE_SHOW)
            {
                if (m_hGiveUpInt != null &&
                    m_hGiveUpInt.HandleMouse(eType, hArgs))
                {
                    return true;
                }
            }

            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_FAILED)
            {
                // In FAILED, the first mouse-down records the acknowledgement that IsFinished
                // waits for, along with the fade.
                if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_DOWN && !m_bValidated)
                {
                    m_bValidated = true;
                }
            }
            else
                if (m_eState == ANIMALS_STATE.ANIMALSSTATE_ANSWER &&
                    m_iInputTimer <= 0)
                {
                    // Clicks count only in ANSWER once the lockout has expired, and only for a
                    // left-button down that an animal element accepts; at most one animal is
                    // judged per event.
                    for (i = 0; i < m_iNumAnimals; i++)
                    {
                        if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_DOWN &&
                            hArgs.Button == MouseButtons.Left &&
                            m_haxAnimals[i].HandleMouse(eType, hArgs))
                        {
                            Rectangle xRect;

                            // A click is correct when its index equals the sequence entry at the
                            // cursor. For example, with sequence [2, 0, 3] and m_iPos at 1,
                            // clicking animal 0 advances the cursor to 2, while clicking any other
                            // animal fails.
                            if (m_hliSequence[m_iPos] == i)
                            {
                                Tiger_Sound_System.PlayOnce(hOptions.Animals.GetSound(m_hliSequence[m_iPos]));
                                m_iInputTimer = 250;
                                m_iPos++;

                                // After the last entry, this shows the move count, sets the
                                // well-done message, adds one to the score and returns to SHOW,
                                // with a 1500 wait before the next round is added.
                                if (m_iPos == m_iMove)
                                {
                                    m_hInfoList.SetTextForElement(m_iMove.ToString(), m_iMovesRef);
                                    m_hOverlay.SetTextForElement(
                                        Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_WELL_DONE),
                                        m_iOverlayRef);
                                    m_iOverlayTimer = 1500;

                                    int iScore = m_hScore.Score;
                                    m_hScore.Score = iScore + 1;

                                    OnInvalidateArea(m_xBoardRect);

                                    m_iTimer = 1500;
                                    m_eState = ANIMALS_STATE.ANIMALSSTATE_SHOW;
                                }
                            }
                            else
                            {
                                // A wrong click fails the game exactly as GiveUp does, resetting
                                // the fade timer so the darkening starts from zero.
                                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_WRONGANSWER);

                                m_iOverlayTimer = 0;
                                m_iFailedTimer = 0;

                                m_eState = ANIMALS_STATE.ANIMALSSTATE_FAILED;

                                OnInvalidateArea(m_xBoardRect);
                            }

                            // The old outline's area is invalidated before switching to the new
                            // selection, so both areas are redrawn.
                            if (m_iSelection >= 0)
                            {
                                xRect = m_haxAnimals[m_iSelection + m_iNumAnimals].GetBounds();
                                OnInvalidateArea(xRect);
                            }

                            m_iSelection = i;
                            m_iSelectionTimer = 400;

                            xRect = m_haxAnimals[m_iSelection + m_iNumAnimals].GetBounds();
                            OnInvalidateArea(xRect);

                            return true;
                        }
                    }
                }

                return false;
        }


        /// <summary>
        /// Advances every countdown by iInterval. The state blocks run in the order FAILED, ANSWER,
        /// SHOW, PLAY, so a SHOW that ends during this tick reaches the PLAY block in the same
        /// call.
        /// </summary>
        public override void HandleTimer(int iInterval)
        {
            Tiger_Game_Options hOptions;

            hOptions = Game_Data_System.GetGameOptions();

            if (hOptions == null) 
                    throw new Tiger_Generic_Exception("Could not get game options");

            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_FAILED)
            {
                // Failed time keeps counting, and the interior is repainted on each tick to
                // advance the fade.
                m_iFailedTimer += iInterval;
                OnInvalidateArea(m_xIntRect);
            }

            if (m_iOverlayTimer > 0)
            {
                m_iOverlayTimer -= iInterval;

                if (m_iOverlayTimer <= 0)
                {
                    m_iOverlayTimer = 0;

                    OnInvalidateArea(m_xBoardRect);
                }
            }

            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_ANSWER)
            {
                // Counts the click lockout down, stopping at 0.
                if (m_iInputTimer > 0)
                {
                    m_iInputTimer -= iInterval;

                    if (m_iInputTimer < 0)
                        m_iInputTimer = 0;
                }

                // m_iTimer is 500 when ANSWER begins; when it runs out, the instruction and
                // overlay texts switch to the watch message, once per ANSWER phase.
                if (m_iTimer > 0)
                {
                    m_iTimer -= iInterval;

                    if (m_iTimer <= 0)
                    {
                        m_iTimer = 0;

                        m_hInstructions.SetTextForElement(
                            Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_WATCH),
                            m_iListenRef);
                        m_hOverlay.SetTextForElement(
                            Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_WATCH),
                            m_iOverlayRef);
                        m_iOverlayTimer = 500;

                        OnInvalidateArea(m_xBoardRect);
                    }
                }
            }

            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_SHOW)
            {
                // Before a round, the instruction text changes once as the countdown crosses 500,
                // and the round starts when it reaches 0.
                int iOldValue = m_iTimer;

                m_iTimer -= iInterval;

                if (iOldValue > 500 && m_iTimer <= 500)
                {
                    m_hInstructions.SetTextForElement(
                        Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_ANIMALS_WELL_DONE),
                        m_iListenRef);
                    Rectangle xAABoundsL = m_hInstructions.Bounds;
                    OnInvalidateArea(xAABoundsL);
                }

                if (m_iTimer <= 0)
                {
                    // For example, with MaxTime 1000, DeltaTime 100 and MinTime 300, m_iMove 4
                    // gives 600; at m_iMove 8 it would be 200, which is raised to 300.
                    m_iTimeDelta = hOptions.Animals.MaxTime - (m_iMove*hOptions.Animals.DeltaTime);

                    if (m_iTimeDelta < hOptions.Animals.MinTime)
                            m_iTimeDelta = hOptions.Animals.MinTime;

                    // Next(0, NumAnimals) picks a value from 0 to NumAnimals − 1, which is
                    // appended to the existing sequence.
                    m_hliSequence.Add(m_hRNG.Next(0, hOptions.Animals.NumAnimals));
                    m_iMove++;
                    m_iPos = 0;
                    // Setting the timer to 0 makes the PLAY block below play the first sound in
                    // this same call.
                    m_iTimer = 0;
                    m_eState = ANIMALS_STATE.ANIMALSSTATE_PLAY;
                }
            }

            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_PLAY)
            {
                // Each time this countdown runs out, one entry is played and highlighted, and the
                // countdown restarts at m_iTimeDelta.
                m_iTimer -= iInterval;

                if (m_iTimer <= 0)
                {
                    m_iTimer = m_iTimeDelta;

                    Tiger_Sound_System.PlayOnce(hOptions.Animals.GetSound(m_hliSequence[m_iPos]));

                    m_iSelection = m_hliSequence[m_iPos];
                    m_iSelectionTimer = 400;
                    m_iPos = m_iPos + 1;

                    // After the last entry, the cursor returns to 0 for the answer, a 500 pause
                    // precedes the watch message, and the whole board is repainted; otherwise only
                    // the new outline's area is repainted.
                    if (m_iPos == m_iMove)
                    {
                        m_iPos = 0;
                        m_iTimer = 500;
                        m_eState = ANIMALS_STATE.ANIMALSSTATE_ANSWER;

                        OnInvalidateArea(m_xBoardRect);
                    }
                    else
                    {
                        Rectangle xRect;
                        xRect = m_haxAnimals[m_iSelection + m_iNumAnimals].GetBounds();
                        OnInvalidateArea(xRect);
                    }
                }
            }

            // When a highlight expires, m_iSelection is cleared before invalidating so the repaint
            // draws no outline; the old index is kept to find the area to redraw.
            if (m_iSelectionTimer > 0)
            {
                m_iSelectionTimer -= iInterval;

                if (m_iSelectionTimer <= 0)
                {
                    Rectangle xRect;
                    int iSelection;

                    iSelection = m_iSelection;
                    m_iSelection = -1;
                    m_iSelectionTimer = 0;

                    xRect = m_haxAnimals[iSelection + hOptions.Animals.NumAnimals].GetBounds();
                    OnInvalidateArea(xRect);
                }
            }
        }

        /// <summary>
        /// After the base data, writes marker 0, the snapshot, the gradient bitmap, the active
        /// frame and overlay if present, each element of m_haxAnimals, and then the end marker. A
        /// failing element sets the result to false, but writing continues so the full layout is
        /// still written. LoadFromStream reads in exactly this order.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bOutput = base.SaveToStream(hStream, hWriter, hFormatter);

            const int iMarker = 0;
            // Written last; the loader reads it back and reports failure if it does not match.
            const int iEndMarker = 626286029;

            hWriter.Write(iMarker);

            SaveData_V0 hStreamData;

            {
                hStreamData = new SaveData_V0();

                hStreamData.m_bActiveAreaExists = m_hActiveArea != null ? true : false;
                hStreamData.m_bOverlayExists = m_hOverlay != null ? true : false;
                hStreamData.m_eState = m_eState;
                hStreamData.m_hliSequence = m_hliSequence;
                hStreamData.m_iInputTimer = m_iInputTimer;
                hStreamData.m_iListenRef = m_iListenRef;
                hStreamData.m_iMove = m_iMove;
                hStreamData.m_iNumAnimals = m_iNumAnimals;
                // Count of bitmap elements written below; it is 0 when the array is null, in which
                // case no elements are written.
                hStreamData.m_iNumAnimalsREF = m_haxAnimals != null ? m_haxAnimals.Length : 0;
                hStreamData.m_iOverlayRef = m_iOverlayRef;
                hStreamData.m_iOverlayTimer = m_iOverlayTimer;
                hStreamData.m_iPos = m_iPos;
                hStreamData.m_iSelection = m_iSelection;
                hStreamData.m_iSelectionTimer = m_iSelectionTimer;
                hStreamData.m_iTimeDelta = m_iTimeDelta;
                hStreamData.m_xActiveIntRect = m_xActiveIntRect;

                hFormatter.Serialize(hStream, hStreamData);
            }

            // The gradient bitmap is written through the handle saver, just after the snapshot.
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hGreyscaleGradient, hStream, hWriter, hFormatter);

            if (m_hActiveArea != null &&
                !m_hActiveArea.SaveToStream(hStream, hWriter, hFormatter))
            {
                bOutput = false;
            }

            if (m_hOverlay != null &&
                !m_hOverlay.SaveToStream(hStream, hWriter, hFormatter))
            {
                bOutput = false;
            }

            {
                int i;

                // The loop bound comes from the snapshot, so the number of elements written
                // matches the count the loader reads.
                for (i = 0; i < hStreamData.m_iNumAnimalsREF; i++)
                {
                    if (!m_haxAnimals[i].SaveToStream(hStream, hWriter, hFormatter))
                    {
                        bOutput = false;
                    }
                }
            }

            hWriter.Write(iEndMarker);

            return bOutput;
        }

        /// <summary>
        /// Reads the layout written by SaveToStream. A wrong opening marker sets the result to
        /// false and skips the snapshot and elements; the closing marker is read in either case.
        /// </summary>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bOutput = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            const int iMarker = 0;
            const int iEndMarker = 626286029;

            int iFileMarker = hReader.ReadInt32();
            if (iFileMarker != iMarker)
            {
                bOutput = false;
            }
            else
            {
                SaveData_V0 hStreamData;

                hStreamData = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Value fields are restored from the snapshot; m_haxAnimals, m_hActiveArea and
                // m_hOverlay are rebuilt below from the elements that follow.
                m_eState = hStreamData.m_eState;
                m_hliSequence = hStreamData.m_hliSequence;
                m_iInputTimer = hStreamData.m_iInputTimer;
                m_iListenRef = hStreamData.m_iListenRef;
                m_iMove = hStreamData.m_iMove;
                m_iNumAnimals = hStreamData.m_iNumAnimals;
                m_iOverlayRef = hStreamData.m_iOverlayRef;
                m_iOverlayTimer = hStreamData.m_iOverlayTimer;
                m_iPos = hStreamData.m_iPos;
                m_iSelection = hStreamData.m_iSelection;
                m_iSelectionTimer = hStreamData.m_iSelectionTimer;
                m_iTimeDelta = hStreamData.m_iTimeDelta;
                m_xActiveIntRect = hStreamData.m_xActiveIntRect;

                // The gradient is read before any element, matching the save order.
                m_hGreyscaleGradient = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

                // Cleared first, so any element not present in the save stays null instead of
                // keeping an earlier instance.
                m_hActiveArea = null;
                m_hOverlay = null;
                m_haxAnimals = null;

                if (hStreamData.m_bActiveAreaExists)
                {
                    m_hActiveArea = new Interface_Element_Box();

                    if (!m_hActiveArea.LoadFromStream(this, hStream, hReader, hFormatter))
                    {
                        bOutput = false;
                    }
                }

                if (hStreamData.m_bOverlayExists)
                {
                    m_hOverlay = new Interface_Element_Dynamic_Text();

                    if (!m_hOverlay.LoadFromStream(this, hStream, hReader, hFormatter))
                    {
                        bOutput = false;
                    }
                }

                // Each bitmap is created empty and filled from the stream in its saved order, so
                // outline i + m_iNumAnimals keeps its pairing with animal i.
                if (hStreamData.m_iNumAnimalsREF > 0)
                {
                    int i;
                    m_haxAnimals = new Interface_Element_Moveable_Bitmap[hStreamData.m_iNumAnimalsREF];

                    for (i = 0; i < hStreamData.m_iNumAnimalsREF; i++)
                    {
                        m_haxAnimals[i] = new Interface_Element_Moveable_Bitmap();

                        if (!m_haxAnimals[i].LoadFromStream(this, hStream, hReader, hFormatter))
                        {
                            bOutput = false;
                        }
                    }
                }
            }

            {
                int iFileEndMarker;
                // The game reference is not stored in the stream, so it is taken from the caller.
                m_hGame = (Tiger_Game_Animals)hCurrentGame;

                iFileEndMarker = hReader.ReadInt32();
                if (iFileEndMarker != iEndMarker)
                {
                    bOutput = false;
                }
            }

            return bOutput;
        }

        /// <summary>
        /// Every repaint request in this screen goes through here to the form's Invalidate for the
        /// given area.
        /// </summary>
        public override void OnInvalidateArea(Rectangle xArea)
        {
            m_hForm.Invalidate(xArea);
        }

        /// <summary>
        /// The game is finished only after a failure, once more than 2000 of fade time has passed
        /// and the player has clicked; the click may come before or after the fade ends.
        /// </summary>
        public override bool IsFinished()
        {
            return (
            m_eState == ANIMALS_STATE.ANIMALSSTATE_FAILED &&
            m_iFailedTimer > 2000 &&
            m_bValidated);
        }

        public override void OnButtonToggle(int iButtonID, bool bRaised)
        {
            switch (iButtonID)
            {
                // 100 is the id passed to CreateGiveUpButton in Initialise.
                case 100:
                    {
                        GiveUp();
                        break;
                    }
            }
        }

        /// <summary>
        /// Fails the game from any active state, with the same sound and timer resets as a wrong
        /// click; in FAILED it does nothing, so the sound is not repeated.
        /// </summary>
        public override void GiveUp()
        {
            if (m_eState == ANIMALS_STATE.ANIMALSSTATE_ANSWER ||
                m_eState == ANIMALS_STATE.ANIMALSSTATE_PLAY ||
                m_eState == ANIMALS_STATE.ANIMALSSTATE_SHOW
                )
            {
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_WRONGANSWER);

                m_iOverlayTimer = 0;
                m_iFailedTimer = 0;

                m_eState = ANIMALS_STATE.ANIMALSSTATE_FAILED;

                OnInvalidateArea(m_xBoardRect);
            }
        }

        /// <summary>
        /// Fills a new bitmap pixel by pixel with a diagonal grey ramp at half opacity, dark at the
        /// top left and light at the bottom right.
        /// </summary>
        protected void MakeGreyscaleGradient(int iWidth, int iHeight)
        {
            int x;
            int y;
            m_hGreyscaleGradient = new Bitmap(iWidth, iHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int colVal, actVal;
            Color c;
            // The step is 65535/(w + h − 2) in 8.8 fixed point, so the brightness (x + y)·step >>
            // 8 runs from 0 at (0,0) to about 255 at the far corner. For example, a 100 × 100
            // bitmap gives a step of 330, and x + y = 99 gives 127.
            int iGreyStep = (65535 / (iWidth + iHeight - 2));
            for (y = 0; y < iHeight; ++y)
            {
                for (x = 0; x < iWidth; ++x)
                {
                    actVal = ((x + y) * iGreyStep) >> 8;
                    // Int32.MinValue sets the alpha byte to 0x80 (128), and actVal is copied into
                    // the blue, green and red bytes.
                    colVal = actVal + Int32.MinValue + (actVal << 8) + (actVal << 16);
                    c = Color.FromArgb(colVal);
                    m_hGreyscaleGradient.SetPixel(x, y, c);
                }
            }
            return;
        }
    }
}
