/*
 * Draws a grid of single characters, one per cell, on top of the inherited grid. Each cell's
 * character sits in m_hasChars in row-major order, so a grid m_iSizeX cells across and m_iSizeY
 * down needs that many characters. Render first lets the base draw, then finds the largest pixel
 * font that fits every character into a cell, then centres each character in its cell. Save and
 * load run the base part first and then append this class's own version, character snapshot and
 * end marker, so both sides must stay in step.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    class Interface_Element_Char_Grid : Interface_Element_Grid
    {
        /// <summary>
        /// Characters in row-major order; in a grid 3 cells across, column 2 of row 1 is index 5.
        /// </summary>
        protected char[] m_hasChars;

        /// <summary>
        /// Builds the grid with a 1 by 1 cell size, then passes the target space to the inherited
        /// SetSize.
        /// </summary>
        public static Interface_Element_Char_Grid CreateToSize(
            int iSpaceX,
            int iSpaceY,
            int iPosX,
            int iPosY,
            int iSizeX,
            int iSizeY,
            [MarshalAs(UnmanagedType.U1)] bool bSquare,
            char[] hasChars)
        {
            Interface_Element_Char_Grid hTemp = new Interface_Element_Char_Grid(1, 1, iPosX, iPosY, iSizeX, iSizeY, bSquare, hasChars);

            hTemp.SetSize(iSpaceX, iSpaceY);

            return hTemp;
        }

        public Interface_Element_Char_Grid(int iCellSizeX,
                                           int iCellSizeY,
                                           int iPosX,
                                           int iPosY,
                                           int iSizeX,
                                           int iSizeY,
                                           [MarshalAs(UnmanagedType.U1)] bool bSquare,
                                           char[] hasChars) :
            base(iCellSizeX, iCellSizeY, iPosX, iPosY, iSizeX, iSizeY, bSquare)
        {
            m_hasChars = hasChars;

            // This check runs after the base constructor. A 3 by 2 grid needs at least 6
            // characters, and a longer array is accepted with the extra entries left unused.
            if (hasChars.Length < iSizeX*iSizeY)
                throw new Tiger_Generic_Exception("Array not long enough");
        }

        public Interface_Element_Char_Grid()
        {
        }

        /// <summary>
        /// Base data comes first in the stream, and this class adds its own version, snapshot and
        /// end marker after it. The result is whatever the base returned.
        /// </summary>
        public override bool SaveToStream(System.IO.Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bReturn = base.SaveToStream(hStream, hWriter, hFormatter);

            Int32 iVersionInt = 0;
            hWriter.Write(iVersionInt);

            {
                SaveData_V0 hSaveData = new SaveData_V0();

                hSaveData.m_hasChars = m_hasChars;

                hFormatter.Serialize(hStream, hSaveData);
            }

            hWriter.Write(63054886);

            return bReturn;
        }

        /// <summary>
        /// Starts from the base result, so a base failure stays false; an unknown version here or a
        /// mismatched end marker also gives false.
        /// </summary>
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bReturn = base.LoadFromStream(hInterface, hStream, hReader, hFormatter);

            Int32 iVersionInt = hReader.ReadInt32();
            switch (iVersionInt)
            {
                default:
                    {
                        bReturn = false;
                        break;
                    }
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                        m_hasChars = hSaveData.m_hasChars;
                        break;
                    }
            }

            Int32 iFile = hReader.ReadInt32();
            if (iFile != 63054886)
                bReturn = false;

            return bReturn;
        }

        public override void Render(System.Windows.Forms.PaintEventArgs hArgs)
        {
            base.Render(hArgs);

            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();

            if (hOptions == null)
                throw new Tiger_Generic_Exception("Layout options invalid");

            Font hFont = null;


            // Get a good font size
            int iLineY;

            int iMinSize = hOptions.MinFontSize;
            
            System.Drawing.SolidBrush hBrush;

            // The target box is a percentage of the cell: a 40-pixel cell with a FontSizePc of 75
            // gives 30 pixels.
            int iSpaceX = (m_iCellSizeX*hOptions.FontSizePc)/100;
            int iSpaceY = (m_iCellSizeY*hOptions.FontSizePc)/100;

            hBrush = new System.Drawing.SolidBrush(hOptions.BoardFontColour);

            {
                iLineY = iSpaceY;
                // Starts at the target height in pixels and shrinks by one pixel until the widest
                // and the tallest of all characters fit the target box, disposing the previous
                // font on each try. If nothing fits, the loop ends with iLineY one below
                // MinFontSize and no text is drawn; if the target already starts below the
                // minimum, no font is created at all.
                while (iLineY>=iMinSize)
                {
                    int iHasMax = m_iSizeX*m_iSizeY;

                    if (hFont != null)
                        hFont.Dispose();

                    hFont = new System.Drawing.Font(hOptions.BoardFontName, iLineY, GraphicsUnit.Pixel);

                    int iMaxStringWidth = 0;
                    int iMaxStringHeight = 0;
                    for (int iI = 0; iI < iHasMax; ++iI)
                    {
                        string strTest = new string(m_hasChars[iI], 1);

                        Size hSize = hArgs.Graphics.MeasureString(strTest, hFont).ToSize();

                        if (hSize.Width > iMaxStringWidth)
                            iMaxStringWidth = hSize.Width;

                        if (hSize.Height > iMaxStringHeight)
                            iMaxStringHeight = hSize.Height;
                    }

                    if ( (iMaxStringWidth <= iSpaceX) &&
                         (iMaxStringHeight <= iSpaceY) )
                        break;

                    --iLineY;
                }

            }

            if (iLineY >= iMinSize)
            {
                // Cells advance by their size plus the layout's line thickness, row by row and
                // then column by column.
                int iPosY = m_iPosY;
                for (int iI = 0; iI < m_iSizeY; ++iI)
                {
                    int iPosX = m_iPosX;
                    for (int iJ = 0; iJ < m_iSizeX; ++iJ)
                    {
                        // Centres each character by taking the cell centre and subtracting half of
                        // the character's measured size.
                        float iXLoc = (float)(iPosX + (float)m_iCellSizeX / 2.0);
                        float iYLoc = (float)(iPosY + (float)m_iCellSizeY / 2.0);
                        
                        string strText = new string(m_hasChars[iJ + (iI*m_iSizeX)], 1);

                        SizeF hSize = hArgs.Graphics.MeasureString(strText, hFont);

                        iXLoc = (float)(iXLoc - hSize.Width * 0.5);
                        iYLoc = (float)(iYLoc - hSize.Height * 0.5);

                        hArgs.Graphics.DrawString(strText, hFont, hBrush, iXLoc, iYLoc);

                        iPosX += m_iCellSizeX + hOptions.LineThickness;
                    }
                    iPosY += m_iCellSizeY + hOptions.LineThickness;
                }
            }


            // A new brush and font are created on every paint, so both are released here.
            if (hBrush != null)
            {
                hBrush.Dispose();
                hBrush = null;
            }

            if (hFont != null)
            {
                hFont.Dispose();
                hFont = null;
            }
        }

        /// <summary>
        /// Version 0 snapshot holding only the character array; the base class saves its own part
        /// separately.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public char[] m_hasChars;
        };
    }
}
