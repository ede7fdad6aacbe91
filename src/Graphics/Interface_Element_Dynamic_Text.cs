// The text panel of the intro and of every game: a box holding lines of text, section boundaries and spacers,
// stacked from the top. Each text is drawn at the largest font size, up to its maximum, at which it fits its
// share (a percentage) of the inner width; a long text that would have to shrink below half its maximum is
// word-wrapped instead. SizeElements then fits the box's height to its lines.
// The box's alignment: 1 = the given y is its top, 2 = the given y is its vertical centre (the given height is
// then shared above and below it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// Lines live in two parallel lists: m_hlxLines describes each line and m_hlhTexts holds the
    /// matching text element or null, so one index addresses both.
    /// </summary>
    class Interface_Element_Dynamic_Text : Interface_Element_Box
    {
        /// <summary>
        /// With the vertical-centre bit set, the box's top is the given y minus half the height: y
        /// 300 and height 200 give top 200, centred at 300.
        /// </summary>
        public Interface_Element_Dynamic_Text(int iPosX, int iPosY, int iSizeX, int iSizeY, int iMargin,
                                              TIGER_SURROUND_STYLE eStyle, Color xBackColour, uint uAlign)
            : base(iPosX, ((uAlign & (uint)Tiger_Interface.TEXT_ALIGN.ALIGN_V_CENTER) != 0) ? iPosY - iSizeY / 2 : iPosY,
                   iSizeX, iSizeY, eStyle, xBackColour)
        {
            m_iMargin = iMargin;
            m_uAlign = uAlign;
        }

        public Interface_Element_Dynamic_Text()
        {
        }

        // ------------------------------------------------------------
        // Adding lines; AddText returns the line's index for SetTextForElement/SetColourForElement.
        // iFontSize is the largest font size (pixels), iWidthPercent the share of the inner width the text may take,
        // uAlign its horizontal placement (8 left, 16 centre, 32 right), iStyle a FontStyle value (1 = bold).

        public int AddText(string sText, string sFont, Color xColour, int iFontSize, int iWidthPercent, uint uAlign, int iStyle)
        {
            Line hLine = new Line();
            hLine.m_eType = LINE_TYPE.TEXT;
            hLine.m_sText = sText;
            hLine.m_sFont = sFont;
            hLine.m_iFontSize = iFontSize;
            hLine.m_iWidthPercent = iWidthPercent;
            hLine.m_uAlign = uAlign;
            // Only the bold bit of the style is kept; italic, underline and the rest are dropped.
            hLine.m_bBold = (iStyle & (int)FontStyle.Bold) != 0;
            // The text element gets just the horizontal-centre and right bits of uAlign, plus
            // vertical centring, because SizeElements places it at its line's vertical middle and
            // at the left edge, centre or right edge of the box.
            uint uTextAlign = (uAlign & ((uint)Tiger_Interface.TEXT_ALIGN.ALIGN_H_CENTER | (uint)Tiger_Interface.TEXT_ALIGN.ALIGN_RIGHT))
                              | (uint)Tiger_Interface.TEXT_ALIGN.ALIGN_V_CENTER;
            // Created at 0,0; SizeElements gives the real position and FitText the real font size.
            return AddLine(hLine, new Interface_Element_Text(sText, sFont, xColour, 0, 0, iFontSize, uTextAlign, hLine.m_bBold));
        }

        public int AddText(string sText, string sFont, Color xColour, int iFontSize, int iWidthPercent, int iAlign, int iStyle)
        {
            return AddText(sText, sFont, xColour, iFontSize, iWidthPercent, (uint)iAlign, iStyle);
        }

        public int AddText(string sText, string sFont, Color xColour, int iFontSize, int iWidthPercent, uint uAlign, FontStyle eStyle)
        {
            return AddText(sText, sFont, xColour, iFontSize, iWidthPercent, uAlign, (int)eStyle);
        }

        public void AddSectionBoundary(int iThickness, Color xColour)
        {
            Line hLine = new Line();
            hLine.m_eType = LINE_TYPE.BOUNDARY;
            // The thickness is the line's height; SizeElements adds m_iMargin above and below it.
            hLine.m_iHeight = iThickness;
            hLine.m_xColour = xColour;
            AddLine(hLine, null);
        }

        public void AddSpacer(int iSize)
        {
            Line hLine = new Line();
            hLine.m_eType = LINE_TYPE.SPACER;
            hLine.m_iHeight = iSize;
            AddLine(hLine, null);
        }

        private int AddLine(Line hLine, Interface_Element_Text hText)
        {
            // Both lists grow together, so the returned index is valid in each; clearing m_bSized
            // makes the next Render lay the panel out again.
            m_hlxLines.Add(hLine);
            m_hlhTexts.Add(hText);
            m_bSized = false;
            return m_hlxLines.Count - 1;
        }

        // ------------------------------------------------------------
        // Changing lines

        public void SetTextForElement(string sText, int iRef)
        {
            // Only the line's text changes; m_bRefit makes Render fit it into the line's existing
            // height, and the box is not laid out again.
            m_hlxLines[iRef].m_sText = sText;
            m_hlxLines[iRef].m_bRefit = true;
        }

        public void SetColourForElement(Color xColour, int iRef)
        {
            // iRef must be a text line: boundaries and spacers have no text element.
            m_hlhTexts[iRef].TextColour = xColour;
        }

        // ------------------------------------------------------------
        // Layout and drawing

        public void SizeElements(Graphics hGraphics)
        {
            // The inset on every side is the box's own margin plus the panel's margin.
            int iEdge = GetMargin() + m_iMargin;

            // Stack the lines.
            int iY = 0;
            for (int i = 0; i < m_hlxLines.Count; i++)
            {
                Line hLine = m_hlxLines[i];
                if (hLine.m_eType == LINE_TYPE.TEXT)
                {
                    // int.MaxValue leaves height unbounded here, so only the width and the
                    // half-width rule for wrapped text limit the size.
                    FitText(i, int.MaxValue, hGraphics);
                    hLine.m_iTop = iY;
                    // The height is measured from the shown text at its fitted size, so a wrapped
                    // text makes its line taller.
                    hLine.m_iHeight = Interface_Element_Text.MeasureSpace(m_hlhTexts[i].Text, hLine.m_sFont, m_hlhTexts[i].FontSize,
                                                                          hGraphics, hLine.m_bBold).Height;
                    iY += hLine.m_iHeight;
                }
                else if (hLine.m_eType == LINE_TYPE.BOUNDARY)
                {
                    // E.g. thickness 2 and m_iMargin 5: the boundary's top is 5 below the running
                    // y, which then moves on by 12.
                    hLine.m_iTop = iY + m_iMargin;
                    iY += hLine.m_iHeight + m_iMargin * 2;
                }
                else
                {
                    hLine.m_iTop = iY;
                    iY += hLine.m_iHeight;
                }
            }

            // Fit the box around them.
            int iSizeY = iY + iEdge * 2;
            int iPosY = m_iPosY;
            if ((m_uAlign & (uint)Tiger_Interface.TEXT_ALIGN.ALIGN_V_CENTER) != 0)
            {
                // m_iPosY is already the top, so this keeps the old centre: top 200 and height 200
                // (centre 300) resized to 110 give top 245, centre 300 again.
                iPosY = m_iPosY + (m_iSizeY - iSizeY) / 2;
            }
            SetPosition(m_iPosX, iPosY);
            // Only the height is fitted; the width stays as given.
            SetSize(m_iSizeX, iSizeY);

            // Place the texts.
            for (int i = 0; i < m_hlxLines.Count; i++)
            {
                Line hLine = m_hlxLines[i];
                if (hLine.m_eType == LINE_TYPE.TEXT)
                {
                    // Centred unless a left or right bit is set; with both, left wins.
                    int iX = m_iPosX + m_iSizeX / 2;
                    if ((hLine.m_uAlign & (uint)TIGER_TEXT_ALIGN.LEFT) != 0)
                    {
                        iX = m_iPosX + iEdge;
                    }
                    else if ((hLine.m_uAlign & (uint)TIGER_TEXT_ALIGN.RIGHT) != 0)
                    {
                        iX = m_iPosX + m_iSizeX - iEdge;
                    }
                    // The y is the middle of the line, matching the vertical centring given to the
                    // text element.
                    m_hlhTexts[i].SetPosition(iX, m_iPosY + iEdge + hLine.m_iTop + hLine.m_iHeight / 2);
                }
            }
            m_bSized = true;
        }

        public override void Render(PaintEventArgs hArgs)
        {
            // Layout needs a Graphics to measure text, so it waits for the first paint after a
            // line is added.
            if (!m_bSized)
            {
                SizeElements(hArgs.Graphics);
            }
            // The box is drawn first so that texts and boundaries are painted over it.
            base.Render(hArgs);

            int iEdge = GetMargin() + m_iMargin;
            for (int i = 0; i < m_hlxLines.Count; i++)
            {
                Line hLine = m_hlxLines[i];
                if (hLine.m_eType == LINE_TYPE.TEXT)
                {
                    // A changed text keeps its line's height and shrinks if it no longer fits.
                    if (hLine.m_bRefit)
                    {
                        // Passing the stored line height bounds the refit, so the box keeps its
                        // size.
                        FitText(i, hLine.m_iHeight, hArgs.Graphics);
                    }
                    m_hlhTexts[i].Render(hArgs);
                }
                else if (hLine.m_eType == LINE_TYPE.BOUNDARY)
                {
                    // A boundary spans the full inner width, inset by the margin on both sides.
                    hArgs.Graphics.FillRectangle(new SolidBrush(hLine.m_xColour), m_iPosX + iEdge, m_iPosY + iEdge + hLine.m_iTop,
                                                 m_iSizeX - iEdge * 2, hLine.m_iHeight);
                }
            }
        }

        // Sets the font size and the shown (perhaps wrapped) text of a text line; a wrapped block may be at most half
        // as tall as it is wide.
        private void FitText(int iRef, int iMaxHeight, Graphics hGraphics)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            // Layout options are null until Game_Data_System.Initialise has run.
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Layout options invalid");
            }
            Line hLine = m_hlxLines[iRef];
            // E.g. width 400, inset 10 and 75 percent: (400 - 20) * 75 / 100 = 285; integer
            // division truncates.
            int iWidth = (m_iSizeX - (GetMargin() + m_iMargin) * 2) * hLine.m_iWidthPercent / 100;
            string sShown = hLine.m_sText;
            int iFontSize = Interface_Element_Text.GetFontSizeToFitBounds(sShown, hLine.m_sFont, iWidth, iMaxHeight,
                                                                          hLine.m_iFontSize, hOptions.MinFontSize, false, hGraphics, hLine.m_bBold);
            // Wrapping is tried only below half the maximum: maximum 24 and fitted 11 give 22 <
            // 24, so sizes 24 down to 12 are tried; fitted 12 keeps the single line.
            if (iFontSize * 2 < hLine.m_iFontSize)
            {
                // The first, largest size whose wrapped block fits wins; if none does, the
                // single-line size and text stay.
                for (int iSize = hLine.m_iFontSize; iSize > iFontSize; iSize--)
                {
                    string sWrapped = Wrap(hLine.m_sText, hLine.m_sFont, iSize, iWidth, hLine.m_bBold, hGraphics);
                    Size xSize = Interface_Element_Text.MeasureSpace(sWrapped, hLine.m_sFont, iSize, hGraphics, hLine.m_bBold);
                    // The block must fit the width and be no taller than half the width or the
                    // allowed height; with width 285 during layout that is 142 pixels.
                    if (xSize.Width <= iWidth && xSize.Height <= Math.Min(iWidth / 2, iMaxHeight))
                    {
                        iFontSize = iSize;
                        sShown = sWrapped;
                        break;
                    }
                }
            }
            // The element shows the wrapped copy while m_sText keeps the original, so a later
            // refit wraps from unbroken text.
            m_hlhTexts[iRef].Text = sShown;
            m_hlhTexts[iRef].SetFontSize(iFontSize);
            hLine.m_bRefit = false;
        }

        // Breaks each paragraph of the text at spaces so that its lines fit the width.
        private static string Wrap(string sText, string sFont, int iFontSize, int iWidth, bool bBold, Graphics hGraphics)
        {
            List<string> hlsLines = new List<string>();
            foreach (string sParagraph in sText.Split('\n'))
            {
                string sLine = null;
                foreach (string sWord in sParagraph.Split(' '))
                {
                    string sLonger = (sLine == null) ? sWord : sLine + " " + sWord;
                    // The first word of a line is never measured, so a single word wider than
                    // iWidth stays on its own line, and FitText's width check then rejects that
                    // size.
                    if (sLine != null && Interface_Element_Text.MeasureSpace(sLonger, sFont, iFontSize, hGraphics, bBold).Width > iWidth)
                    {
                        hlsLines.Add(sLine);
                        sLonger = sWord;
                    }
                    sLine = sLonger;
                }
                // The last line of each paragraph is always added; an empty paragraph gives an
                // empty line.
                hlsLines.Add(sLine);
            }
            return string.Join("\n", hlsLines);
        }

        // ------------------------------------------------------------
        // Saving and loading

        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Order written: base data, version, the formatter-serialized fields and lines, each
            // text element's own data, then the end marker; LoadFromStream reads in the same
            // order.
            bool bResult = base.SaveToStream(hStream, hWriter, hFormatter);

            int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 hSave = new SaveData_V0();
            hSave.m_iMargin = m_iMargin;
            hSave.m_uAlign = m_uAlign;
            hSave.m_bSized = m_bSized;
            hSave.m_hlxLines = m_hlxLines;
            hFormatter.Serialize(hStream, hSave);

            foreach (Interface_Element_Text hText in m_hlhTexts)
            {
                // Null entries for boundaries and spacers write nothing; loading recreates them
                // from each line's type, so saved text elements match TEXT lines one for one.
                if (hText != null && !hText.SaveToStream(hStream, hWriter, hFormatter))
                {
                    bResult = false;
                }
            }

            // The same constant is checked at the end of LoadFromStream to confirm the reader
            // stayed in step.
            int iEndMarker = 1148417108;
            hWriter.Write(iEndMarker);

            return bResult;
        }

        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bResult = base.LoadFromStream(hInterface, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Any version but 0 marks failure and skips the body.
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iMargin = hSave.m_iMargin;
                m_uAlign = hSave.m_uAlign;
                m_bSized = hSave.m_bSized;
                m_hlxLines = hSave.m_hlxLines;

                // Rebuilt in line order, with null for boundaries and spacers, restoring the
                // one-index-for-both-lists rule.
                m_hlhTexts = new List<Interface_Element_Text>();
                foreach (Line hLine in m_hlxLines)
                {
                    Interface_Element_Text hText = null;
                    if (hLine.m_eType == LINE_TYPE.TEXT)
                    {
                        hText = new Interface_Element_Text();
                        if (!hText.LoadFromStream(hInterface, hStream, hReader, hFormatter))
                        {
                            bResult = false;
                        }
                    }
                    m_hlhTexts.Add(hText);
                }
            }

            int iEndMarker = hReader.ReadInt32();
            if (iEndMarker != 1148417108)
            {
                bResult = false;
            }

            return bResult;
        }

        // ------------------------------------------------------------
        // Data

        protected int m_iMargin;
        /// <summary>
        /// Only the vertical-centre bit is read, in the constructor and in SizeElements.
        /// </summary>
        protected uint m_uAlign;
        /// <summary>
        /// False after any line is added; Render lays the panel out while it is false.
        /// </summary>
        protected bool m_bSized;
        protected List<Line> m_hlxLines = new List<Line>();
        protected List<Interface_Element_Text> m_hlhTexts = new List<Interface_Element_Text>();   // null for boundaries and spacers

        protected enum LINE_TYPE
        {
            TEXT,
            BOUNDARY,
            SPACER,
        }

        // One line of the panel; m_iTop and m_iHeight are its place below the inner top, set by SizeElements
        // (boundaries and spacers get their height when added).
        [Serializable]
        protected class Line
        {
            public LINE_TYPE m_eType;
            public string m_sText;                   // as given; the text element shows it, perhaps wrapped
            public string m_sFont;
            public int m_iFontSize;
            public int m_iWidthPercent;
            public uint m_uAlign;
            public bool m_bBold;
            /// <summary>
            /// Used only by boundaries.
            /// </summary>
            public Color m_xColour;
            public int m_iTop;
            public int m_iHeight;
            /// <summary>
            /// Set by SetTextForElement, cleared by FitText.
            /// </summary>
            public bool m_bRefit;
        }

        /// <summary>
        /// The formatter-written part of version 0; a changed layout needs a new version number so
        /// that old saves keep loading here.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iMargin;
            public uint m_uAlign;
            public bool m_bSized;
            public List<Line> m_hlxLines;
        }
    }
}
