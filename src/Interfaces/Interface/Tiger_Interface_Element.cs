namespace BrainTrainer
{
    using MSWindows = System.Windows.Forms;
    using WinDrawing = System.Drawing;
    using System.Collections.Generic;
    using System;
    using System.Runtime.Serialization;
    using System.IO;

    /// <summary>
    /// Interface element. These are little building bits of interfaces. They may be things like buttons or text displays.
    /// Overall these elements can be arranged into another element that makes an interface.
    /// </summary>
    abstract class Interface_Element
    {
        /// <summary>
        /// Renders the element.
        /// </summary>
        /// <param name="hArgs">The paint event arguments.</param>
        public abstract void Render(MSWindows.PaintEventArgs hArgs);
        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="iX">The x coordinate.</param>
        /// <param name="iY">The y coordinate.</param>
        public abstract void SetPosition(int iX, int iY);

        /// <summary>
        /// Sets the size.
        /// </summary>
        /// <param name="iX">The x coordinate.</param>
        /// <param name="iY">The y coordinate.</param>
        public abstract void SetSize(int iX, int iY);
        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <returns> the point indicating the size of the element.</returns>
        public abstract WinDrawing.Size GetSize();
        /// <summary>
        /// Elements that do not override this report the origin.
        /// </summary>
        public virtual  WinDrawing.Point GetPosition() 
        {
	        return (new WinDrawing.Point(0,0));
        }
        /// <summary>
        /// Saves to a data stream.
        /// </summary>
        /// <param name="hStream">Stream to write to.</param>
        /// <param name="hWriter">Binary write to the stream.</param>
        /// <param name="hFormatter">Formatter to use.</param>
        public abstract bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter);
        /// <summary>
        /// Loads from a data stream.
        /// </summary>
        /// <param name="hInterface">The interface this belongs to. This may be needed to get addresses for elements for callback details.</param>
        /// <param name="hStream">Stream to read from.</param>
        /// <param name="hReader">Binary reader to read from the stream.</param>
        /// <param name="hFormatter">Formatter to use.</param>
        public abstract bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter);
        /// <summary>
        /// Handles the mouse.
        /// </summary>
        public virtual bool HandleMouse(MOUSE_EVENT_TYPE eType, MSWindows.MouseEventArgs hArgs)
        {
	        return (false);
        }
        /// <summary>
        /// Gets the selection, if any selectable items exist.
        /// </summary>
        /// <returns> List of indices that are currently selected.</returns>
        public virtual List<int> GetSelection()
        {
	        // Returns null, not an empty list, so callers must test for null.
	        return (null);
        }
    };
    
    /// <summary>
    /// An interface element 
    /// </summary>
    class Interface_Element_Tool_Tip : Interface_Element
    {
        /// <summary>
        /// Text for the tooltip when it's used.
        /// </summary>
        protected Interface_Element_Text m_hText;
        /// <summary>
        /// Is enabled.
        /// </summary>
        protected bool m_bEnabled;
        /// <summary>
        /// Background colour.
        /// </summary>
        protected WinDrawing.Color m_xBackColour;
        /// <summary>
        /// Border colour.
        /// </summary>
        protected WinDrawing.Color m_xBorderColour;
        /// <summary>
        /// The bounds.
        /// </summary>
        protected WinDrawing.Rectangle m_xBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="Interface_Element_Tool_Tip"/> class.
        /// </summary>
        /// <param name="hText">The h text.</param>
        /// <param name="hFontName">Name of the h font.</param>
        /// <param name="xColour">The h colour.</param>
        /// <param name="xBackColour">Color of the h back.</param>
        /// <param name="xBorderColour">Color of the h border.</param>
        /// <param name="iPosX">The i x.</param>
        /// <param name="iPosY">The i y.</param>
        /// <param name="iFontSize">Size of the i font.</param>
        /// <param name="uAlign">The u align.</param>
        /// <param name="hGraphics">The h graphics.</param>
        public Interface_Element_Tool_Tip(string hText, string hFontName, WinDrawing.Color xColour, WinDrawing.Color xBackColour, WinDrawing.Color xBorderColour,
									        int iPosX, int iPosY, int iFontSize, uint uAlign, WinDrawing.Graphics hGraphics)
        {
	        // Starts hidden; Render draws nothing until Enabled is set.
	        m_bEnabled = false;
	        m_xBackColour = xBackColour;
	        m_xBorderColour = xBorderColour;

	        // Work out position for the frame.
	        int iX;
	        int iY;

	        // The box is the text size plus 4, and the text is drawn top-left (9 = 1|8) at iX+2,
	        // iY+2, giving a 2-pixel margin on each side.
	        WinDrawing.Size xFontSize = Interface_Element_Text.MeasureSpaceExact(hText, hFontName, iFontSize, hGraphics, false);

            // Which alignment mode?
            if ((uAlign & 1u) != 0) // Top
            {
                // Bit 1 is tested first, so it wins if bit 2 is also set.
                iY = iPosY;
            }
            else if ((uAlign & 2u) != 0) // Center
            {
                // Centres the box on iPosY. A 16-pixel text height gives a 20-pixel box, so iY =
                // iPosY-10.
                iY = (iPosY - ((xFontSize.Height + 4) / 2));
            }
            else
            {
                // With neither bit set, the box ends at iPosY and sits above it.
                iY = (iPosY - (xFontSize.Height + 4));
            }
            // Which alignment mode?
            if ((uAlign & 8u) != 0) // Left
            {
                iX = iPosX;
            }
            else if ((uAlign & 16u) != 0) // Centre
            {
                // Centres the box on iPosX, with the same arithmetic as the vertical centre.
                iX = (iPosX - ((xFontSize.Width + 4) / 2));
            }
            else
            {
                // With neither bit set, the box's right edge lands on iPosX.
                iX = (iPosX - (xFontSize.Width + 4));
            }

	        // Make the bounds.
	        m_xBounds = new(iX, iY, xFontSize.Width + 4, xFontSize.Height + 4);

	        // Create the text, aligned top left.
	        m_hText = new Interface_Element_Text(hText, hFontName, xColour, iX + 2, iY + 2, iFontSize, 9u, false);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Interface_Element_Tool_Tip"/> class.
        /// </summary>
        public Interface_Element_Tool_Tip() { }
        /// <summary>
        /// Creates the standard tool tip, used for option elements.
        /// </summary>
        /// <param name="hText">The text to insert into the tool tip element.</param>
        /// <param name="xParentBounds">The bounds of the parent element this tool tip is for.</param>
        /// <param name="uAlign">Alignment.</param>
        /// <param name="hGraphics">Device context.</param>
        public static Interface_Element_Tool_Tip CreateStandardToolTip(string hText, WinDrawing.Rectangle xParentBounds, uint uAlign, WinDrawing.Graphics hGraphics)
        {
            // Get our layout settings.
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            if (hLayout == null)
            {
                // Throws instead of building a tip with no font or colours.
                throw new Tiger_Generic_Exception("Layout options invalid");
            }

	        int iX; 
	        int iY;
            // Which alignment mode?
            if ((uAlign & 8u) != 0) // Left
            {
                // The left flag places the tip to the right of the parent. With Right=100 and
                // MinMargin=5, the tip's left edge sits at 105.
                iX = xParentBounds.Right + hLayout.MinMargin;
            }
            else if ((uAlign & 16u) != 0) // Center
            {
                iX = xParentBounds.Left + (xParentBounds.Width / 2);
            }
            else
            {
                // Otherwise the tip's right edge sits MinMargin left of the parent.
                iX = xParentBounds.Left - (hLayout.MinMargin);
            }
            // Which alignment mode?
            if ((uAlign & 1u) != 0) // Top
            {
                // The top flag places the tip below the parent, its top edge MinMargin under the
                // parent's bottom.
                iY = xParentBounds.Bottom + hLayout.MinMargin;
            }
            else if ((uAlign & 2u) != 0) // Center
            {
                iY = xParentBounds.Top + (xParentBounds.Height / 2);
            }
            else
            {
                // Otherwise the tip's bottom edge sits MinMargin above the parent.
                iY = xParentBounds.Top - (hLayout.MinMargin);
            }

	        // Create the tooltip now.
	        WinDrawing.Color xTextCol;
            WinDrawing.Color xBackCol;
	        WinDrawing.Color xBorderCol;
	        xTextCol = hLayout.ToolTipTextCol;
	        xBackCol = hLayout.ToolTipBackCol;
	        xBorderCol = hLayout.ToolTipBorderCol;

	        // The same uAlign is passed on, so each flag picks both the anchor side and which tip
	        // edge sits on that anchor. Font size is fixed at 12.
	        Interface_Element_Tool_Tip hTip = new Interface_Element_Tool_Tip(hText, hLayout.ToolTipFontName,
														xTextCol, xBackCol, xBorderCol, iX, iY, 12, uAlign,
														hGraphics);
	        return (hTip);
        }
        /// <summary>
        /// Saves to a data stream.
        /// </summary>
        /// <param name="hStream">Stream to write to.</param>
        /// <param name="hWriter">Binary write to the stream.</param>
        /// <param name="hFormatter">Formatter to use.</param>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
	        bool bRet = true;
            // Block id 0; LoadFromStream rejects any other value.
            int iBlock = 0;

            // Write a start marker.
            hWriter.Write(iBlock);

            // Reserve a save structure.
            SaveData_V0 hSave = new();

            // Save down element data.
            hSave.m_bEnabled = m_bEnabled;
            // Tells the loader whether a text block follows the object.
            hSave.m_bTextElementExists = (m_hText != null ? true : false);
            hSave.m_xBackColour = m_xBackColour;
            hSave.m_xBorderColour = m_xBorderColour;
            hSave.m_xBounds = m_xBounds;

            // Serialise down everything else.
            hFormatter.Serialize(hStream, hSave);

	        // Save down the text element.
	        if (m_hText != null)
            {
                // A text failure is recorded, but the end marker is still written.
                if (!m_hText.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bRet = false;
                }
            }

            // Write an end marker.
            int iEndMarker = 1053248095;
            // Must equal the value checked in LoadFromStream.
            hWriter.Write(iEndMarker);

            return bRet;
        }

        /// <summary>
        /// Loads from a datastream.
        /// </summary>
        /// <param name="hInterface">The interface this element is loaded into.</param>
        /// <param name="hStream">Stream to load from.</param>
        /// <param name="hReader">Binary reader to read from the stream.</param>
        /// <param name="hFormatter">Formatter to use.</param>
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
	        bool bRet = true;
	        // Block ID.
	        int iBlock = hReader.ReadInt32();
	        // On a wrong id nothing more is read except the end marker.
	        if (iBlock != 0)
	        {
		        bRet = false;
	        }
	        else
	        {
                // Load interface element data.
                SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Initialise down element data.
                m_bEnabled = hSave.m_bEnabled;
                m_xBackColour = hSave.m_xBackColour;
                m_xBorderColour = hSave.m_xBorderColour;
                m_xBounds = hSave.m_xBounds;

                // Cleared first so stale text never survives when the flag is false.
                m_hText = null;
                if (hSave.m_bTextElementExists)
                {
                    m_hText = new Interface_Element_Text();
                    if (!m_hText.LoadFromStream(hInterface, hStream, hReader, hFormatter))
                    {
                        bRet = false;
                    }
                }
	        }

	        // Block end marker.
	        int iEndMarker = hReader.ReadInt32();
	        // A mismatch means this block's reads did not line up with what was written.
	        if (iEndMarker != 1053248095)
	        {
		        bRet = false;
	        }

	        return (bRet);
        }
        /// <summary>
        /// Renders the tool tip.
        /// </summary>
        /// <param name="hArgs">The paint event arguments.</param>
        public override void Render(MSWindows.PaintEventArgs hArgs)
        {
	        // Because a disabled tip returns here, m_hText only has to exist while enabled.
	        if (!m_bEnabled)
	        {
		        return;
	        }
            hArgs.Graphics.FillRectangle(new WinDrawing.SolidBrush(m_xBackColour), m_xBounds);
            hArgs.Graphics.DrawRectangle(new WinDrawing.Pen(m_xBorderColour), m_xBounds);
            // Requires m_hText to be set. The parameterless constructor leaves it null until
            // LoadFromStream fills it.
            m_hText.Render(hArgs);
        }
        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="iX">The x coordinate.</param>
        /// <param name="iY">The y coordinate.</param>
        public override void SetPosition(int iX, int iY)
        {
        }

        /// <summary>
        /// Sets the size.
        /// </summary>
        /// <param name="iX">The x coordinate.</param>
        /// <param name="iY">The y coordinate.</param>
        public override void SetSize(int iX, int iY)
        {
        }
        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <returns> the point indicating the size of the element.</returns>
        public override WinDrawing.Size GetSize()
        {
	        // Always zero; the real extent is in Bounds.
	        return (new WinDrawing.Size(0,0));
        }
        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>
        /// The bounds.
        /// </value>
        public WinDrawing.Rectangle Bounds
        {
            // Set only by the full constructor or LoadFromStream; SetPosition and SetSize leave it
            // unchanged.
            get { return m_xBounds; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Interface_Element_Tool_Tip"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled
        {
            get { return (m_bEnabled); }
            set { m_bEnabled = value; }
        }

        /// <summary>
        /// Block 0's payload layout; changing these fields changes what LoadFromStream can read.
        /// </summary>
        [System.Serializable]
        private class SaveData_V0
        {
            public bool m_bEnabled;
            public bool m_bTextElementExists;
            public WinDrawing.Color m_xBackColour;
            public WinDrawing.Color m_xBorderColour;
            public WinDrawing.Rectangle m_xBounds;
        }
    };

}
