// The abstract base of every screen: the fields the screens share (layout rectangles, text panels, timers, flags,
// score record, give-up button), their defaults, and the saving and loading of that shared state.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// The abstract base of every game screen. It holds the state screens share: the form, a score
    /// record, a random generator, layout rectangles, text panels with their line indices, a
    /// play-area box, the give-up box and button, timers and result flags. Initialise links the
    /// form, creates the score record and generator, and marks the screen ready; a subclass calls
    /// it and Render before doing its own work. SaveToStream and LoadFromStream handle this shared
    /// part in a fixed order before a subclass adds its own: version, one serialised record, each
    /// existing element in Elements() order, the score, then an end marker.
    /// </summary>
    abstract class Tiger_Interface
    {
        /// <summary>
        /// Alignment bits of Interface_Element_Text (same layout as TIGER_TEXT_ALIGN).
        /// </summary>
        public enum TEXT_ALIGN : uint
        {
            /// <summary>
            /// Each value is a single bit, so values can be ORed; Interface_Element_String_List
            /// passes ALIGN_H_CENTER cast to uint.
            /// </summary>
            ALIGN_V_CENTER = 2,
            ALIGN_BOTTOM = 4,
            ALIGN_H_CENTER = 16,
            ALIGN_RIGHT = 32,
        }

        // ------------------------------------------------------------
        // Set up and per round

        public virtual void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            // Kept so that screens and element callbacks can invalidate areas of the window.
            m_hForm = hForm;
            // With a game, the score record is tied to the game's type and the game system's
            // current mode; without one, a blank record is made.
            m_hScore = (hCurrentGame != null) ? new Tiger_Score_Record(hCurrentGame.Type, Tiger_Game_System.Mode)
                                              : new Tiger_Score_Record();
            // Each screen gets its own generator, which is rebuilt after a load rather than saved.
            m_hRNG = new Random();
            // Read through Initialised; LoadFromStream restores it from the saved record.
            m_bInitialised = true;
        }

        public bool Initialised
        {
            get { return m_bInitialised; }
        }

        public virtual void NextRound(DisplayData hDisplay, Graphics hGraphics)
        {
        }

        public virtual void Shutdown()
        {
        }

        public virtual void SetPosition(Rectangle xNewPos)
        {
        }

        public virtual void OnExit()
        {
        }

        // ------------------------------------------------------------
        // Drawing and input

        public virtual void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            // The box is drawn before the button so the button sits on top of it. Both stay null
            // until CreateGiveUpButton runs or a load restores them.
            if (m_hGiveUpBox != null)
            {
                m_hGiveUpBox.Render(hArgs);
            }
            if (m_hGiveUpInt != null)
            {
                m_hGiveUpInt.Render(hArgs);
            }
        }

        public abstract bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs);

        public virtual bool HandleKey(KEY_EVENT_TYPE eType, KeyEventArgs hArgs)
        {
            // Returning false reports the key as unused.
            return false;
        }

        public abstract void HandleTimer(int iInterval);

        public abstract void GiveUp();

        // ------------------------------------------------------------
        // Element callbacks

        public virtual void OnInvalidateArea(Rectangle xArea)
        {
            // Passes the area to the form so that only that part is repainted.
            m_hForm.Invalidate(xArea);
        }

        public virtual void OnButtonToggle(int iButtonID, bool bRaised)
        {
        }

        public virtual void OnNotifyCapture(int iButtonID, bool bCapture)
        {
        }

        public virtual void OnNotifyRotate(int iButtonID, int iRotation)
        {
        }

        // ------------------------------------------------------------
        // State the game system asks for

        public virtual bool IsFinished()
        {
            return false;
        }

        public virtual bool IsFailed()
        {
            return false;
        }

        public virtual bool IsStageFinished()
        {
            return false;
        }

        public virtual bool AllStagesFinished()
        {
            return false;
        }

        public virtual bool IsStageIntroNeeded()
        {
            // The only query that defaults to true: a stage introduction is wanted unless a screen
            // says otherwise.
            return true;
        }

        public Tiger_Score_Record Score
        {
            get { return m_hScore; }
        }

        // ------------------------------------------------------------
        // Give-up button: a box below the help list holding the button (the button ID reaches OnButtonToggle).

        protected void CreateGiveUpButton(Graphics hGraphics, int iButtonID, Rectangle xHelpListBounds, int iFontSize)
        {
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            if (hLayout == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            TIGER_SURROUND_STYLE eStyle = TIGER_SURROUND_STYLE.TSTYLE_RAISED_2;
            // Height is two font sizes plus the style margin on each side; font 12 with a margin
            // of 4 gives 32.
            int iBoxHeight = iFontSize * 2 + Interface_Element_Box.GetMargin(eStyle) * 2;
            // Placed MinMargin below the help list, with the list's left edge and width.
            Rectangle xBoxRect = new Rectangle(xHelpListBounds.Left, xHelpListBounds.Bottom + hLayout.MinMargin,
                                               xHelpListBounds.Width, iBoxHeight);
            m_hGiveUpBox = new Interface_Element_Box(xBoxRect.Left, xBoxRect.Top, xBoxRect.Width, xBoxRect.Height,
                                                     eStyle, hLayout.BoardColour);

            // The button is centred in the box, eight tenths of its width and one font size tall.
            Tiger_Button_Options hOptions = new Tiger_Button_Options(null, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GIVE_UP),
                hLayout.ButtonFontName, hLayout.BoardFontColour, 8, iFontSize, 80, false,
                xBoxRect.Left + xBoxRect.Width / 2, xBoxRect.Top + xBoxRect.Height / 2, xBoxRect.Width * 8 / 10, iFontSize,
                0, 18, iButtonID, TIGER_BUTTON_STYLE.TBUTTON_SECOND_HIGHLIGHT, TIGER_BUTTON_STYLE.TBUTTON_SECOND_HIGHLIGHT,
                TIGER_BUTTON_STYLE.TBUTTON_SECOND_HIGHLIGHT, true, true, false, true,
                hLayout.ButtonDefaultColour, hLayout.ButtonSelectedColour);
            // The screen is passed in so that the button can call back into it.
            m_hGiveUpInt = new Interface_Element_Button(hOptions, this);
        }

        // ------------------------------------------------------------
        // Saving and loading of the shared state; every subclass calls these first.

        public virtual bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bResult = true;

            // Format version 0, the only one LoadFromStream accepts.
            int iVersion = 0;
            hWriter.Write(iVersion);

            // One snapshot of the elements fixes the order for the flags and the writes below.
            Interface_Element[] ahElements = Elements();
            SaveData_V0 hSave = new SaveData_V0();
            hSave.m_bInitialised = m_bInitialised;
            hSave.m_xPuzzleRect = m_xPuzzleRect;
            hSave.m_xBoardRect = m_xBoardRect;
            hSave.m_xIntRect = m_xIntRect;
            hSave.m_bFinished = m_bFinished;
            hSave.m_bFailed = m_bFailed;
            hSave.m_bValidated = m_bValidated;
            hSave.m_iTimer = m_iTimer;
            hSave.m_iFailedTimer = m_iFailedTimer;
            hSave.m_iTimeRef = m_iTimeRef;
            hSave.m_iPercentRef = m_iPercentRef;
            hSave.m_iPiecesRef = m_iPiecesRef;
            hSave.m_iMovesRef = m_iMovesRef;
            hSave.m_iStatusRef = m_iStatusRef;
            hSave.m_iStageRef = m_iStageRef;
            hSave.m_iSuccessRef = m_iSuccessRef;
            // One flag per slot says whether the element exists; null elements write nothing, so
            // the loader needs to know which ones to read.
            hSave.m_abElementExists = new bool[ahElements.Length];
            for (int i = 0; i < ahElements.Length; i++)
            {
                hSave.m_abElementExists[i] = (ahElements[i] != null);
            }
            hSave.m_bScoreExists = (m_hScore != null);
            // The record is written before any element, matching the read order in LoadFromStream.
            hFormatter.Serialize(hStream, hSave);

            foreach (Interface_Element hElement in ahElements)
            {
                // A failure in one element clears the result, but the rest are still written so
                // the stream keeps its layout.
                if (hElement != null && !hElement.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bResult = false;
                }
            }
            // The score comes after all elements and is written only if it exists, as
            // hSave.m_bScoreExists records.
            if (m_hScore != null && !m_hScore.SaveToStream(hWriter))
            {
                bResult = false;
            }

            // A fixed marker closing the shared part; LoadFromStream checks for the same constant.
            int iEndMarker = 1416194377;
            hWriter.Write(iEndMarker);

            return bResult;
        }

        public virtual bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bResult = true;
            // The form is not saved; the caller supplies the current one.
            m_hForm = hForm;

            int iVersion = hReader.ReadInt32();
            // For an unknown version the record, the elements and the score are not read.
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_bInitialised = hSave.m_bInitialised;
                m_xPuzzleRect = hSave.m_xPuzzleRect;
                m_xBoardRect = hSave.m_xBoardRect;
                m_xIntRect = hSave.m_xIntRect;
                m_bFinished = hSave.m_bFinished;
                m_bFailed = hSave.m_bFailed;
                m_bValidated = hSave.m_bValidated;
                m_iTimer = hSave.m_iTimer;
                m_iFailedTimer = hSave.m_iFailedTimer;
                m_iTimeRef = hSave.m_iTimeRef;
                m_iPercentRef = hSave.m_iPercentRef;
                m_iPiecesRef = hSave.m_iPiecesRef;
                m_iMovesRef = hSave.m_iMovesRef;
                m_iStatusRef = hSave.m_iStatusRef;
                m_iStageRef = hSave.m_iStageRef;
                m_iSuccessRef = hSave.m_iSuccessRef;
                m_hRNG = new Random();          // Random does not serialise under Mono

                // Same order as Elements().
                bool[] abExists = hSave.m_abElementExists;
                // Each flag says whether to read that slot; a slot saved as null is left null.
                m_hInfoList = LoadElement<Interface_Element_Dynamic_Text>(abExists[0], ref bResult, hStream, hReader, hFormatter);
                m_hHelpList = LoadElement<Interface_Element_Dynamic_Text>(abExists[1], ref bResult, hStream, hReader, hFormatter);
                m_hStatusDisplay = LoadElement<Interface_Element_Dynamic_Text>(abExists[2], ref bResult, hStream, hReader, hFormatter);
                m_hFailure = LoadElement<Interface_Element_Dynamic_Text>(abExists[3], ref bResult, hStream, hReader, hFormatter);
                m_hSuccess = LoadElement<Interface_Element_Dynamic_Text>(abExists[4], ref bResult, hStream, hReader, hFormatter);
                m_hInstructions = LoadElement<Interface_Element_Dynamic_Text>(abExists[5], ref bResult, hStream, hReader, hFormatter);
                m_hPlayArea = LoadElement<Interface_Element_Box>(abExists[6], ref bResult, hStream, hReader, hFormatter);
                m_hGiveUpBox = LoadElement<Interface_Element_Box>(abExists[7], ref bResult, hStream, hReader, hFormatter);
                m_hGiveUpInt = LoadElement<Interface_Element_Button>(abExists[8], ref bResult, hStream, hReader, hFormatter);

                // Cleared first, so a save made without a score leaves none.
                m_hScore = null;
                if (hSave.m_bScoreExists)
                {
                    m_hScore = new Tiger_Score_Record();
                    if (!m_hScore.LoadFromStream(hReader))
                    {
                        bResult = false;
                    }
                }
            }

            // Read on every path, matching the marker written last by SaveToStream.
            int iEndMarker = hReader.ReadInt32();
            if (iEndMarker != 1416194377)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// The order of this array is the save format: changing it makes existing saves load into
        /// the wrong fields.
        /// </summary>
        private Interface_Element[] Elements()
        {
            return new Interface_Element[] { m_hInfoList, m_hHelpList, m_hStatusDisplay, m_hFailure, m_hSuccess,
                                             m_hInstructions, m_hPlayArea, m_hGiveUpBox, m_hGiveUpInt };
        }

        /// <summary>
        /// Makes an empty T with its parameterless constructor and lets it read itself, passing
        /// this screen in. A failed read still returns the element but clears bResult.
        /// </summary>
        protected T LoadElement<T>(bool bExists, ref bool bResult, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
            where T : Interface_Element, new()
        {
            if (!bExists)
            {
                return null;
            }
            T hElement = new T();
            if (!hElement.LoadFromStream(this, hStream, hReader, hFormatter))
            {
                bResult = false;
            }
            return hElement;
        }

        // ------------------------------------------------------------
        // Shared data

        protected MainForm m_hForm;
        /// <summary>
        /// Set by Initialise, or by a load when a score was saved; saved only when it is not null.
        /// </summary>
        protected Tiger_Score_Record m_hScore;
        protected Random m_hRNG;
        /// <summary>
        /// Private so that only Initialise and LoadFromStream set it; others read it through
        /// Initialised.
        /// </summary>
        private bool m_bInitialised;

        // Layout
        protected Rectangle m_xPuzzleRect;
        /// <summary>
        /// The Balls screen uses this as its square board.
        /// </summary>
        protected Rectangle m_xBoardRect;
        protected Rectangle m_xIntRect;

        // Text panels and their line indices (returned by Interface_Element_Dynamic_Text.AddText)
        protected Interface_Element_Dynamic_Text m_hInfoList;
        protected Interface_Element_Dynamic_Text m_hHelpList;
        protected Interface_Element_Dynamic_Text m_hStatusDisplay;
        protected Interface_Element_Dynamic_Text m_hFailure;
        protected Interface_Element_Dynamic_Text m_hSuccess;
        protected Interface_Element_Dynamic_Text m_hInstructions;
        protected int m_iTimeRef;
        protected int m_iPercentRef;
        protected int m_iPiecesRef;
        protected int m_iMovesRef;
        protected int m_iStatusRef;
        protected int m_iStageRef;
        protected int m_iSuccessRef;

        // Other elements
        protected Interface_Element_Box m_hPlayArea;
        protected Interface_Element_Button m_hGiveUpInt;
        /// <summary>
        /// Private so that only this class creates and draws the box, while subclasses can reach
        /// the button.
        /// </summary>
        private Interface_Element_Box m_hGiveUpBox;

        // Timers (ms) and flags
        protected int m_iTimer;
        protected int m_iFailedTimer;
        protected bool m_bFinished;
        protected bool m_bFailed;
        protected bool m_bValidated;

        /// <summary>
        /// The serialised shape for version 0. Its fields must stay as they are for existing save
        /// files to load.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public bool m_bInitialised;
            public Rectangle m_xPuzzleRect;
            public Rectangle m_xBoardRect;
            public Rectangle m_xIntRect;
            public bool m_bFinished;
            public bool m_bFailed;
            public bool m_bValidated;
            public int m_iTimer;
            public int m_iFailedTimer;
            public int m_iTimeRef;
            public int m_iPercentRef;
            public int m_iPiecesRef;
            public int m_iMovesRef;
            public int m_iStatusRef;
            public int m_iStageRef;
            public int m_iSuccessRef;
            /// <summary>
            /// One flag per Elements() slot, in the same order.
            /// </summary>
            public bool[] m_abElementExists;
            public bool m_bScoreExists;
        }
    }
}
