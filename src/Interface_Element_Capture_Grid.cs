/*
 * Draws a rectangular grid of evenly spaced cells at a fixed position, maps between pixel points
 * and cell indices, and saves or restores its layout. Position, size, cell counts and the three
 * colours live in protected fields. Render, GetIndexForPosition and GetPositionForIndex read those
 * fields, and the setters and LoadFromStream overwrite them. Every layout method spaces cells by
 * the integer (size - 1) / cell count, so the positions GetPositionForIndex returns sit one pixel
 * past the lines Render draws. Saving writes a version number, a formatter-serialized snapshot and
 * a fixed end marker, and loading expects that same order.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    class Interface_Element_Capture_Grid : Interface_Element
    {
        protected int m_iPosX;
        protected int m_iPosY;
        protected int m_iSizeX;
        protected int m_iSizeY;
        /// <summary>
        /// Number of cells across and down; Render and both index methods divide by these, so they
        /// must be above zero.
        /// </summary>
        protected int m_iCellsX;
        protected int m_iCellsY;
        /// <summary>
        /// Colour of the main grid lines drawn at each cell boundary.
        /// </summary>
        protected System.Drawing.Color m_xLineCol1;
        /// <summary>
        /// Colour of the outer outline and of the second line drawn one pixel past each inner grid
        /// line.
        /// </summary>
        protected System.Drawing.Color m_xLineCol2;
        protected System.Drawing.Color m_xBackCol;

        public Interface_Element_Capture_Grid(int iPosX,
                                              int iPosY,
                                              int iSizeX,
                                              int iSizeY,
                                              int iCellsX,
                                              int iCellsY,
                                              System.Drawing.Color xLineCol1,
                                              System.Drawing.Color xLineCol2,
                                              System.Drawing.Color xBackCol)
        {
            m_iPosX = iPosX;
            m_iPosY = iPosY;
            m_iSizeX = iSizeX;
            m_iSizeY = iSizeY;
            m_iCellsX = iCellsX;
            m_iCellsY = iCellsY;
            m_xLineCol1 = xLineCol1;
            m_xLineCol2 = xLineCol2;
            m_xBackCol = xBackCol;
        }

        /// <summary>
        /// Leaves every field at its default, including zero cell counts, so LoadFromStream has to
        /// fill the grid before it is drawn or queried.
        /// </summary>
        public Interface_Element_Capture_Grid()
        {
        }

        /// <summary>
        /// Writes a version number with the writer, then the SaveData_V0 snapshot through the
        /// formatter on the same stream, then a fixed end marker; LoadFromStream reads these three
        /// parts in this order. Always returns true.
        /// </summary>
        public override bool SaveToStream(System.IO.Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bReturn = true;

            // Version 0 selects the SaveData_V0 layout on load; a new layout needs a new number
            // and a matching case in LoadFromStream.
            Int32 iVersionInt = 0;
            hWriter.Write(iVersionInt);
            
            {
                SaveData_V0 hSaveData = new SaveData_V0();

                hSaveData.m_iCellsX = m_iCellsX;
                hSaveData.m_iCellsY = m_iCellsY;
                hSaveData.m_iPosX = m_iPosX;
                hSaveData.m_iPosY = m_iPosY;
                hSaveData.m_iSizeX = m_iSizeX;
                hSaveData.m_iSizeY = m_iSizeY;
                hSaveData.m_xBackCol = m_xBackCol;
                hSaveData.m_xLineCol1 = m_xLineCol1;
                hSaveData.m_xLineCol2 = m_xLineCol2;

                hFormatter.Serialize(hStream, hSaveData);
            }

            // End marker that LoadFromStream compares against to detect a stream that is
            // misaligned or holds other data.
            hWriter.Write(1642334409);

            return bReturn;
        }

        /// <summary>
        /// Returns false for an unknown version, in which case no snapshot is read and the fields
        /// keep their old values. It also returns false when the end marker does not match. The
        /// marker is read in both cases.
        /// </summary>
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bReturn = true;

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

                        m_iCellsX = hSaveData.m_iCellsX;
                        m_iCellsY = hSaveData.m_iCellsY;
                        m_iPosX = hSaveData.m_iPosX;
                        m_iPosY = hSaveData.m_iPosY;
                        m_iSizeX = hSaveData.m_iSizeX;
                        m_iSizeY = hSaveData.m_iSizeY;
                        m_xBackCol = hSaveData.m_xBackCol;
                        m_xLineCol1 = hSaveData.m_xLineCol1;
                        m_xLineCol2 = hSaveData.m_xLineCol2;
                        break;
                    }
            }
            
            Int32 iFile = hReader.ReadInt32();
            if (iFile != 1642334409)
                bReturn = false;

            return bReturn;
        }

        public override System.Drawing.Size GetSize()
        {
            return new System.Drawing.Size(m_iSizeX, m_iSizeY);
        }

        public override System.Drawing.Point GetPosition()
        {
            return new System.Drawing.Point(m_iPosX, m_iPosY);
        }

        public override void SetSize(int iX, int iY)
        {
            m_iSizeX = iX;
            m_iSizeY = iY;
        }

        public override void SetPosition(int iX, int iY)
        {
            m_iPosX = iX;
            m_iPosY = iY;
        }

        /// <summary>
        /// Fills the background, outlines the bounds in the second colour, then draws the grid
        /// lines on top.
        /// </summary>
        public override void Render(System.Windows.Forms.PaintEventArgs hArgs)
        {
            hArgs.Graphics.FillRectangle( new System.Drawing.SolidBrush(m_xBackCol),
                                            m_iPosX,
                                            m_iPosY,
                                            m_iSizeX,
                                            m_iSizeY);

            hArgs.Graphics.DrawRectangle( new System.Drawing.Pen(m_xLineCol2),
                                            m_iPosX,
                                            m_iPosY,
                                            m_iSizeX,
                                            m_iSizeY);

            
            System.Drawing.Pen hPen = new System.Drawing.Pen(m_xLineCol1);
            System.Drawing.Pen hPen2 = new System.Drawing.Pen(m_xLineCol2);

            // Integer spacing: a size of 101 with 4 cells gives 25, which puts vertical lines at
            // offsets 25, 50, 75 and 100; any remainder pixels stay between the last line and the
            // outline.
            int iSpaceX = (m_iSizeX-1) / m_iCellsX;
            int iSpaceY = (m_iSizeY-1) / m_iCellsY;

            // Each inner boundary gets a first-colour line plus a second-colour line one pixel
            // further on; the last pass draws only the first-colour line at the far edge.
            for (int iW = 1; iW <= m_iCellsX; ++iW )
            {
                hArgs.Graphics.DrawLine(hPen, m_iPosX+(iSpaceX*iW), m_iPosY, m_iPosX+(iSpaceX*iW), m_iPosY+m_iSizeY);
                if (iW < m_iCellsX)
                    hArgs.Graphics.DrawLine(hPen2, m_iPosX+(iSpaceX*iW)+1, m_iPosY, m_iPosX+(iSpaceX*iW)+1, m_iPosY+m_iSizeY);
            }

            for (int iW =1; iW <= m_iCellsY; ++iW )
            {
                hArgs.Graphics.DrawLine(hPen, m_iPosX, m_iPosY+(iSpaceY*iW), m_iPosX+m_iSizeX, m_iPosY+(iSpaceY*iW));
                if (iW < m_iCellsY)
                    hArgs.Graphics.DrawLine(hPen2, m_iPosX, m_iPosY+(iSpaceY*iW)+1, m_iPosX+m_iSizeX, m_iPosY+(iSpaceY*iW)+1);
            }

        }

        /// <summary>
        /// Returns the row-major index of the cell whose origin is nearest to the point, or -1 when
        /// the shifted point falls outside the interior.
        /// </summary>
        public int GetIndexForPosition(int iX, int iY)
        {
            int iInteriorPosX = m_iPosX + 1;
            int iInteriorPosY = m_iPosY + 1;
            int iInteriorSizeX = m_iSizeX - 1;
            int iInteriorSizeY = m_iSizeY - 1;

            int iIndex;

            int iCellX = iInteriorSizeX/m_iCellsX;
            int iCellY = iInteriorSizeY/m_iCellsY;
            // Shifting by half a cell rounds to the nearest cell. With the grid at 0, a size of
            // 101 and 4 cells (interior 1 to 100, cell 25), x = 13 becomes 25 and lands in column
            // 0, while x = 14 becomes 26 and lands in column 1. Points in the right or bottom half
            // of the last column or row move past the interior and return -1.
            iX += iCellX / 2;
            iY += iCellY / 2;

			if ( iX >= iInteriorPosX  && iX < iInteriorPosX + iInteriorSizeX &&
				 iY >= iInteriorPosY && iY < iInteriorPosY + iInteriorSizeY)
            {
                int iRelativeX = iX - iInteriorPosX;
                int iRelativeY = iY - iInteriorPosY;

                // Scales the offset across the whole interior: with an interior of 100 and 4
                // cells, a relative x of 41 gives 164 / 100, which is column 1.
                int iSlotX = (iRelativeX*m_iCellsX) / iInteriorSizeX;  
                int iSlotY = (iRelativeY*m_iCellsY) / iInteriorSizeY;
                
                // Row-major order: index = column + row * cells across.
                iIndex = iSlotX + (iSlotY*m_iCellsX);
            }
            else
            {
                iIndex = -1;
            }

            return iIndex;
        }

        /// <summary>
        /// Inverse of GetIndexForPosition: returns the top-left pixel just inside the cell, or (0,
        /// 0) for -1. With 4 cells across and a 25-pixel cell, index 6 is column 2, row 1, giving x
        /// = PosX + 51.
        /// </summary>
        public System.Drawing.Point GetPositionForIndex(int iIndex)
        {
            if (iIndex == -1)
            {
                return new System.Drawing.Point(0, 0);
            }

            int iGridX = iIndex % m_iCellsX;
            int iGridY = iIndex / m_iCellsX;

            int iCellX = (m_iSizeX-1) / m_iCellsX;
            int iCellY = (m_iSizeY-1) / m_iCellsY;

            return new System.Drawing.Point(m_iPosX+(iCellX*iGridX)+1, m_iPosY+(iCellY*iGridY)+1);
        }

        public System.Drawing.Rectangle Bounds
        {
            get { return new System.Drawing.Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY); }
        }

        /// <summary>
        /// Snapshot the formatter serializes for version 0; its fields mirror the element's fields
        /// and are copied one by one in both directions.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iPosX;
            public int m_iPosY;
            public int m_iSizeX;
            public int m_iSizeY;
            public int m_iCellsX;
            public int m_iCellsY;
            public System.Drawing.Color m_xLineCol1;
            public System.Drawing.Color m_xLineCol2;
            public System.Drawing.Color m_xBackCol;
        };
    }
}
