using System;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.Serialization;         // In case we need to serialise

namespace BrainTrainer
{
    /// <summary>
    /// An interface that displays the game introduction messages to allows the user to actually select
    /// when they are ready to start play, this means we don't have a surprise puzzle to start with,
    /// gives them some recovery time after practice and gives the helper the opportunity to check on them
    /// and explain the game.
    /// </summary>
    class Tiger_Intro_Interface : Tiger_Interface
    {
        /// <summary>
        /// The background box (rounded corners and all of course).
        /// </summary>
        protected Interface_Element_Box m_hBox;

        /// <summary>
        /// The text we are going to show.
        /// </summary>
        protected Interface_Element_Dynamic_Text m_hText;

        /// <summary>
        /// The constructor
        /// </summary>
        public Tiger_Intro_Interface()
        {
        }

        /// <summary>
        /// Set's up the intro interface from a game.
        /// </summary>
        /// <param name="hCurrentGame">The game with logic to work out the text</param>
        /// <param name="hForm">The form we are working in for handles etc</param>
        /// <param name="hDisplay">Relevant info on layout for sizes</param>
        /// <param name="hGraphics">the graphics context for layout</param>
        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            // Do the generic initialisation
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            // Get the options
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            // Both options objects are required: the stage comes from the game options, and every
            // size and colour below comes from the layout options.
            if (hOptions == null)    // Options are corrupted!
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }
            if (hLayout == null)    // Options are corrupted!
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            // Collect the strings, first two and last have defaults
            string szMainString = null;
            string szUpperString = null;
            string szLowerString = null;
            string szHitMe = null;

            // Get the stage (this is a poor hack, it could be done better with an
            // interface to the stage info in Tiger_Game_Dynamic)
            int iStage = hOptions.Stage;

            // Main game text
            szMainString = Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)hCurrentGame.Type + (int)TIGER_TEXT_TYPE.WS_INFO));

            // Set the instruction text
            szUpperString = Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)hCurrentGame.Type + (int)TIGER_TEXT_TYPE.WS_INST));

            // Set the hit me text
            szHitMe = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GEN_STARTGAME);

            // The lower string starts as an empty string rather than null, so the null test
            // further down never skips it. Every game adds this line, and it stays blank unless
            // the anagram case fills it.
            szLowerString = "";
            // Additional type specific strings
            switch (hCurrentGame.Type)
            {
                case TIGER_GAME_TYPE.WORDGRID:
                case TIGER_GAME_TYPE.TGT_MEMORYCARDS:
                case TIGER_GAME_TYPE.TGT_NPUZZLE:
                case TIGER_GAME_TYPE.TGT_JIGSAW:
                case TIGER_GAME_TYPE.TGT_BALLS:
                case TIGER_GAME_TYPE.TGT_MEMORYWORDS:
                case TIGER_GAME_TYPE.TGT_NOMINOES:
                case TIGER_GAME_TYPE.TGT_TILES:
                case TIGER_GAME_TYPE.TGT_MAGIC:
                case TIGER_GAME_TYPE.TGT_COWSANDBULLS:
                case TIGER_GAME_TYPE.TGT_TILTMAZE:
                case TIGER_GAME_TYPE.TGT_CALCULATION:
                case TIGER_GAME_TYPE.TGT_ANIMALS:
                case TIGER_GAME_TYPE.TGT_CODEWORDS:
                    break;
                // Only the anagram game shows the stage, with iStage formatted into the WS_STAGE
                // text as argument {0}.
                case TIGER_GAME_TYPE.TGT_ANAGRAMS:
                    // Tell them what level this it is.
                    szLowerString = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WS_STAGE),
                                                  iStage);
                    break;
                default:
                    // Any game type not listed above ends initialisation with an exception. A new
                    // game type therefore has to be added to one of these cases even when it needs
                    // no extra text.
                    throw new Tiger_Generic_Exception("Unknown game type, update this switch");
            }

            // BoardPos insets the client area by this margin on every side. With a 20 pixel
            // margin, an 800x600 client leaves a 760x560 board at (20,20).
            int iSpacingMargin = hLayout.MinMargin;

            // Get the client area
            Rectangle ClientRect = hDisplay.ClientRect;

            // Get the "float" window
            Rectangle BoardPos = new Rectangle(ClientRect.Left + iSpacingMargin,
                                               ClientRect.Top + iSpacingMargin,
                                               ClientRect.Width - iSpacingMargin * 2,
                                               ClientRect.Height - iSpacingMargin * 2);

            // Set up the box
            m_hBox = new Interface_Element_Box(BoardPos.Left, BoardPos.Top,
                                               BoardPos.Width, BoardPos.Height,
                                               TIGER_SURROUND_STYLE.BORDER,
                                               hLayout.BoardColour);

            // Board size - because of the minimum board size, I suspect this
            // will be wider than it is tall, hence the names, this is for centring
            int iHeight = BoardPos.Width / 2;
            // iHeight takes half the board width and iWidth half the board height, and the text
            // box receives them in that order. In the example above that is 380 and 280.
            int iWidth = BoardPos.Height / 2;
            // This centres the text box horizontally: (20 + 780 - 380) / 2 = 210, which equals 20
            // + (760 - 380) / 2.
            int iLeft = (BoardPos.Left + BoardPos.Right - iHeight) / 2;
            // The top edge is the vertical midpoint of the board, 300 in the example, rather than
            // a centred position.
            int iTop = (BoardPos.Top + BoardPos.Bottom) / 2;

            // Set up the text box
            m_hText = new Interface_Element_Dynamic_Text(
                                    iLeft,          // All a bit over sized, we will resize the whole thing 
                                    iTop,
                                    iHeight,
                                    iWidth,
                                    hLayout.MinMargin / 2,
                                    TIGER_SURROUND_STYLE.BORDER,
                                    hLayout.BoardColour,
                                    2);

            // Calculate the text sizes
            int iExitWidth = iHeight / 15;
            // Both values scale with iHeight. In the example the main and stage lines get 380 / 15
            // = 25 and the instruction and start lines get 380 / 25 = 15.
            int iMessWidth = iHeight / 25;

            int iDefaultSize = 90;   // At 45 degrees is the top right

            // A string the text system returned as null is skipped instead of being added.
            if (!(szMainString is null))
            {
                m_hText.AddText(szMainString,
                                hLayout.BoardFontName,
                                hLayout.BoardFontColour,
                                iExitWidth,
                                iDefaultSize,
                                18,
                                0);
            }
            if (!(szLowerString is null))
            {
                m_hText.AddText(szLowerString,
                                hLayout.BoardFontName,
                                hLayout.BoardFontColour,
                                iExitWidth,
                                iDefaultSize,
                                18,
                                0);
            }

            if (!(szUpperString is null))
            {
                m_hText.AddText(szUpperString,
                                hLayout.BoardFontName,
                                hLayout.BoardFontColour,
                                iMessWidth,
                                iDefaultSize,
                                18,
                                1);
            }

            if (!(szHitMe is null))
            {
                m_hText.AddText(szHitMe,
                                hLayout.BoardFontName,
                                hLayout.BoardFontColour,
                                iMessWidth,
                                iDefaultSize,
                                18,
                                1);
            }
        }

        /// <summary>
        /// Shut down, nothing to do for this interface
        /// </summary>
        public override void Shutdown()
        {
        }

        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            // This is set on the paint's Graphics before either element draws, so both get
            // ClearType grid-fitted text.
            hArgs.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // The box is drawn first so the text lands on top of it.
            m_hBox.Render(hArgs);
            m_hText.Render(hArgs);
        }

        /// <summary>
        /// Handles the mouse, a left button press says ok.
        /// </summary>
        /// <param name="eType">Mouse down, up or move.</param>
        /// <param name="hArgs">Mouse handle, containing button type and position</param>
        /// <returns>True if the event was handled</returns>
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            // Any left press counts wherever it lands; the position is not checked. Other buttons
            // and move or up events are reported as unhandled.
            if (eType == MOUSE_EVENT_TYPE.MOUSE_DOWN && hArgs.Button == System.Windows.Forms.MouseButtons.Left)
            {
                return true;
            }

            // Didn't handle.
            return false;
        }

        // Timer - nothing to do
        public override void HandleTimer(int iInterval)
        {
        }

        /// <summary>
        /// Serialisation version will often require this structure.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// These flags are written ahead of the elements so the loader knows which element
            /// records follow in the stream.
            /// </summary>
            public bool m_bBoxExists;
            public bool m_bTextExists;
        };

        /// <summary>
        ///The interface must be able to be saved down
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
            // The write order (base data, version, flags, box, text, check value) is the order
            // LoadFromStream reads back. Changing either side means changing the other.
            hWriter.Write(iVersion);

            // Save data
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_bBoxExists = m_hBox != null ? true : false;
            hSaveData.m_bTextExists = m_hText != null ? true : false;

            hFormatter.Serialize(hStream, hSaveData);

            // Save down the box
            if (m_hBox != null)
            {
                if (!m_hBox.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            // Save down the text
            if (m_hText != null)
            {
                if (!m_hText.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
            }

            // This is the end marker. LoadFromStream compares against the same constant to spot a
            // stream that was read out of step.
            int iCheckValue = 1646609021;
            hWriter.Write(iCheckValue);

            return bSuccess;
        }

        /// <summary>
        /// Load from the stream. Since the Tiger Interface can be changed dynamicaly
        /// we have to re-save everything.
        /// </summary>
        /// <param name="hCurrentGame">The logic of the game</param>
        /// <param name="hForm">The form we will be working in</param>
        /// <param name="hStream">The stream to deserialise from</param>
        /// <param name="hReader">The reader, you can read an int out if you know it's a version number</param>
        /// <param name="hFormatter">Read out any special types</param>
        /// <returns>True for success, false for failure (the main menu will be shown instead)</returns>
        public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, 
                                            System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            // The base data is read first because it was written first, leaving the stream at this
            // class's version number.
            bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // An unknown version skips the flags and elements, but the trailing check value is
            // still read before false is returned.
            if (iVersion != 0)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Get components if needed
                m_hBox = null;
                // Both elements are cleared first, so one that is absent from the save stays null.
                m_hText = null;

                if (hSaveData.m_bBoxExists)
                {
                    m_hBox = new Interface_Element_Box();
                    // A failed element only marks the result false; loading carries on with the
                    // next element and the check value.
                    if (!m_hBox.LoadFromStream(this, hStream, hReader, hFormatter))
                    {
                        bSuccess = false;
                    }
                }
                if (hSaveData.m_bTextExists)
                {
                    m_hText = new Interface_Element_Dynamic_Text();
                    if (!m_hText.LoadFromStream(this, hStream, hReader, hFormatter))
                    {
                        bSuccess = false;
                    }
                }
            }

            int iCheckValue = hReader.ReadInt32();
            if (iCheckValue != 1646609021)
            {
                bSuccess = false;
            }

            return bSuccess;
        }


        /// <summary>
        /// Set the client position.
        /// </summary>
        /// <param name="xNewPos">The new position</param>
        public override void SetPosition(Rectangle xNewPos)
        {
            // Does nothing
        }

        /// <summary>
        /// Giving up does nothing on the introduction.
        /// </summary>
        public override void GiveUp()
        {
        }

        /// <summary>
        /// Nothing to re-draw for the introduction.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Nothing to re-draw for the introduction.
        /// </summary>
        /// <param name="xArea">The area to invalidate</param>
        public void InvalidateArea(Rectangle xArea)
        {
        }
    }
}
