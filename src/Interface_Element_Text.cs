/*
 * Draws a line of text at an anchor point with optional alignment, and provides static helpers
 * that measure text and pick the largest font size that fits a box. Render builds a pixel-sized
 * font, measures the string with the typographic format and shifts the anchor by the alignment
 * flags before drawing. Size cannot be set or read on an instance, so callers measure with
 * MeasureSpace or MeasureSpaceExact instead. Saving and loading follow a version, formatter
 * snapshot and end tag sequence, with no separately stored handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrainTrainer
{
    class Interface_Element_Text : Interface_Element
    {
        protected string m_hString;
        protected string m_hFontName;
        protected Color m_xColour;
        protected Int32 m_iPosX;
        protected Int32 m_iPosY;
        protected Int32 m_iFontSize;
        protected UInt32 m_uAlign;
        protected bool m_bBold;
        protected bool m_bEnabled;

        /// <summary>
        /// Both strings must be non-null because Clone is called on them. The element starts
        /// enabled, and uAlign is a bit set of Tiger_Interface.TEXT_ALIGN flags.
        /// </summary>
        public Interface_Element_Text(string hText, string hFontName, Color xColour, Int32 iPosX, Int32 iPosY, Int32 iFontSize, UInt32 uAlign, bool bBold)
        {
            m_xColour = xColour;
            m_iPosX = iPosX;
            m_iPosY = iPosY;
            m_iFontSize = iFontSize;
            m_uAlign = uAlign;
            m_bBold = bBold;
            m_bEnabled = true;
            m_hString = (string)hText.Clone();
            m_hFontName = (string)hFontName.Clone();
        }

        /// <summary>
        /// Leaves every field at its default, including disabled and null strings, for
        /// LoadFromStream to fill.
        /// </summary>
        public Interface_Element_Text()
        {
        }

        [Serializable]
        class SaveData_V0
        {
            public string m_hString;
            public string m_hFontName;
            public Color m_xColour;
            public Int32 m_iPosX;
            public Int32 m_iPosY;
            public Int32 m_iFontSize;
            public UInt32 m_uAlign;
            public bool m_bBold;
            public bool m_bEnabled;
        };

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bResult = true;

            const Int32 iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 setData = new SaveData_V0();
            setData.m_bBold = this.m_bBold;
            setData.m_bEnabled = this.m_bEnabled;
            setData.m_hFontName = this.m_hFontName;
            setData.m_hString = this.m_hString;
            setData.m_iFontSize = this.m_iFontSize;
            setData.m_iPosX = this.m_iPosX;
            setData.m_iPosY = this.m_iPosY;
            setData.m_uAlign = this.m_uAlign;
            setData.m_xColour = this.m_xColour;

            hFormatter.Serialize(hStream, setData);

            // End tag read back and compared by LoadFromStream; both constants must stay equal.
            const Int32 iEndTag = 684881226;
            hWriter.Write(iEndTag);

            return bResult;
        }

        public override bool LoadFromStream(Tiger_Interface hInterface, System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bResult = true;

            Int32 iVersion = hReader.ReadInt32();

            // Versions other than 0 fail without touching the fields, and the end tag is still
            // read afterwards.
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                SaveData_V0 setData = (SaveData_V0)hFormatter.Deserialize(hStream);
                this.m_bBold = setData.m_bBold;
                this.m_bEnabled = setData.m_bEnabled;
                this.m_hFontName = setData.m_hFontName;
                this.m_hString = setData.m_hString;
                this.m_iFontSize = setData.m_iFontSize;
                this.m_iPosX = setData.m_iPosX;
                this.m_iPosY = setData.m_iPosY;
                this.m_uAlign = setData.m_uAlign;
                this.m_xColour = setData.m_xColour;
            }

            const Int32 iEndTag = 684881226;

            Int32 iReadEndTag = hReader.ReadInt32();
            if (iReadEndTag != iEndTag)
            {
                bResult = false;
            }

            return bResult;
        }

        public override void Render(PaintEventArgs hArgs)
        {
            if (!m_bEnabled)
                return;

            // Throws when Game_Data_System returns no layout options, which aborts the paint.
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Layout options invalid");
            }

            FontStyle hFontStyle;
            if (m_bBold)
                hFontStyle = FontStyle.Bold;
            else
                hFontStyle = FontStyle.Regular;

            // GraphicsUnit.Pixel makes m_iFontSize a height in pixels rather than points, matching
            // the fonts built by the measuring helpers.
            Font hFont = new Font(m_hFontName, (float)m_iFontSize, hFontStyle, GraphicsUnit.Pixel);

            // Measured with the same typographic format and 10000-pixel width limit used for
            // drawing, so the offsets below match the drawn text.
            SizeF hSize = hArgs.Graphics.MeasureString(m_hString, hFont, 10000, StringFormat.GenericTypographic);

            float fX = (float)m_iPosX;
            float fY = (float)m_iPosY;

            // Vertical centering wins over bottom alignment when both bits are set; with neither,
            // the anchor is the top edge. For example, Y 100 and height 30 give 85 when centered
            // and 70 when bottom-aligned.
            if ((m_uAlign & (UInt32)Tiger_Interface.TEXT_ALIGN.ALIGN_V_CENTER) != 0)
                fY = fY - ((float)hSize.Height * 0.5f);
            else if ((m_uAlign & (UInt32)Tiger_Interface.TEXT_ALIGN.ALIGN_BOTTOM) != 0)
                fY = fY - (float)hSize.Height;

            // The same rule applies horizontally: centering wins over right alignment, and
            // otherwise the anchor is the left edge. X 100 and width 40 give 80 when centered or
            // 60 when right-aligned.
            if ((m_uAlign & (UInt32)Tiger_Interface.TEXT_ALIGN.ALIGN_H_CENTER) != 0)
                fX = fX - ((float)hSize.Width * 0.5f);
            else if ((m_uAlign & (UInt32)Tiger_Interface.TEXT_ALIGN.ALIGN_RIGHT) != 0)
                fX = fX - (float)hSize.Width;

            hArgs.Graphics.DrawString(m_hString, hFont, new SolidBrush(m_xColour), fX, fY, StringFormat.GenericTypographic);
        }

        public override void SetPosition(Int32 iX, Int32 iY)
        {
            m_iPosX = iX;
            m_iPosY = iY;
        }

        /// <summary>
        /// Always throws, because the drawn size follows from the font and the text, so a new
        /// element must be created to change it.
        /// </summary>
        public override void SetSize(Int32 iX, Int32 iY)
        {
            throw new Tiger_Generic_Exception("Cannot set size with this function, please recreate object");
        }

        /// <summary>
        /// Always throws; callers keep the size they got from MeasureSpace or MeasureSpaceExact
        /// when creating the element.
        /// </summary>
        public override Size GetSize()
        {
            throw new Tiger_Generic_Exception("Cannot get size with this function, store size on creation");
        }

        public void SetFontSize(Int32 iFontSize)
        {
            m_iFontSize = iFontSize;
        }

        public static Size MeasureSpace(string hText, string hFontName, Int32 iFontSize, Graphics hGraphics)
        {
            return (MeasureSpace(hText, hFontName, iFontSize, hGraphics, false));
        }

        /// <summary>
        /// Uses MeasureString's default format, which adds GDI+ padding around the text, so the
        /// result is usually larger than what MeasureSpaceExact gives for the same string.
        /// </summary>
        public static Size MeasureSpace(string hText, string hFontName, Int32 iFontSize, Graphics hGraphics, bool bBold)
        {
            FontStyle hFontStyle;

            if (bBold)
                hFontStyle = FontStyle.Bold;
            else
                hFontStyle = FontStyle.Regular;

            Font hFont = new Font(hFontName, (float)iFontSize, hFontStyle, GraphicsUnit.Pixel);

            SizeF hSizeF = hGraphics.MeasureString(hText, hFont);

            // ToSize truncates each dimension, so the checks below round any fractional part up: a
            // measured 12.3 by 20.0 becomes 13 by 20.
            Size hSize = hSizeF.ToSize();

            Int32 iNewHeight;
            Int32 iNewWidth;

            if ((float)hSize.Height == hSizeF.Height)
                iNewHeight = hSize.Height;
            else
                iNewHeight = hSize.Height + 1;

            if ((float)hSize.Width == hSizeF.Width)
                iNewWidth = hSize.Width;
            else
                iNewWidth = hSize.Width + 1;

            Size hResult = new Size(iNewWidth, iNewHeight);

            return (hResult);
        }

        public static Size MeasureSpaceExact(string hText, string hFontName, Int32 iFontSize, Graphics hGraphics)
        {
            return (MeasureSpaceExact(hText, hFontName, iFontSize, hGraphics, false));
        }

        /// <summary>
        /// Measures the way Render does, with the typographic format and a 10000-pixel width limit.
        /// It then rounds up the same way as MeasureSpace, so the box is never smaller than the
        /// measured text.
        /// </summary>
        public static Size MeasureSpaceExact(string hText, string hFontName, Int32 iFontSize, Graphics hGraphics, bool bBold)
        {
            FontStyle hFontStyle;

            if (bBold)
                hFontStyle = FontStyle.Bold;
            else
                hFontStyle = FontStyle.Regular;

            Font hFont = new Font(hFontName, (float)iFontSize, hFontStyle, GraphicsUnit.Pixel);

            SizeF hSizeF = hGraphics.MeasureString(hText, hFont, 10000, StringFormat.GenericTypographic);

            Size hSize = hSizeF.ToSize();

            Int32 iNewHeight;
            Int32 iNewWidth;

            if ((float)hSize.Height == hSizeF.Height)
                iNewHeight = hSize.Height;
            else
                iNewHeight = hSize.Height + 1;

            if ((float)hSize.Width == hSizeF.Width)
                iNewWidth = hSize.Width;
            else
                iNewWidth = hSize.Width + 1;

            Size hResult = new Size(iNewWidth, iNewHeight);

            return (hResult);
        }

        public static Int32 GetFontSizeToFitBounds(string hText, string hFontName, Int32 iSizeX, Int32 iSizeY, Int32 iFontSizeMax, Int32 iFontSizeMin, bool bExact, Graphics hGraphics)
        {
            return (GetFontSizeToFitBounds(hText, hFontName, iSizeX, iSizeY, iFontSizeMax, iFontSizeMin, bExact, hGraphics, false));
        }

        /// <summary>
        /// Tries sizes from iFontSizeMax downward and returns the first that fits within both
        /// iSizeX and iSizeY. bExact selects the exact or the padded measure.
        /// </summary>
        public static Int32 GetFontSizeToFitBounds(string hText, string hFontName, Int32 iSizeX, Int32 iSizeY, Int32 iFontSizeMax, Int32 iFontSizeMin, bool bExact, Graphics hGraphics, bool bBold)
        {
            Int32 iCurFontSize = iFontSizeMax;

            // iFontSizeMin itself is never measured: if nothing larger fits, the loop stops at it
            // and returns it regardless. For example, with max 20 and min 10, if 20 and 19
            // overflow and 18 fits, 18 is returned. If max is at or below min, max is returned
            // unmeasured.
            while (iCurFontSize > iFontSizeMin)
            {
                Size hSize = new Size();

                if (!bExact)
                {
                    hSize = MeasureSpace(hText, hFontName, iCurFontSize, hGraphics, bBold);
                }
                else
                {
                    hSize = MeasureSpaceExact(hText, hFontName, iCurFontSize, hGraphics, bBold);
                }

                if (hSize.Width <= iSizeX && hSize.Height <= iSizeY)
                    break;

                iCurFontSize--;
            }

            return (iCurFontSize);
        }

        public string Text
        {
            get
            {
                return (m_hString);
            }
            set
            {
                m_hString = value;
            }
        }

        public Color TextColour
        {
            get
            {
                return (m_xColour);
            }
            set
            {
                m_xColour = value;
            }
        }

        /// <summary>
        /// Holds the raw flag bits given at creation; there is no setter, so changing the alignment
        /// needs a new element.
        /// </summary>
        public UInt32 TextAlign
        {
            get
            {
                return m_uAlign;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }

        /// <summary>
        /// Read-only here; SetFontSize changes the value, and Render picks it up at the next paint.
        /// </summary>
        public Int32 FontSize
        {
            get
            {
                return (m_iFontSize);
            }
        }
    }
}
