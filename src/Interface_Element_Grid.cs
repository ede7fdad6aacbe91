/*
 * Models a rectangular board of m_iSizeX by m_iSizeY cells drawn from a pixel origin, with
 * separator lines whose thickness and colour come from the shared layout options. SetSize works
 * out the cell pixel size from the space available, and GetSize turns it back into a total extent.
 * Cells are numbered row by row, so column x of row y is x + y*m_iSizeX. GetCellCoord,
 * GetPixelCoord and the selection drawing in Render all use this numbering. Saving writes a zero
 * verifier int, the serialized field snapshot and then a class-specific sentinel int, and loading
 * must read them in that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    class Interface_Element_Grid : Interface_Element      // Represents a 2x2 grid, 3x3 grid, 4x4 grid,
    {
        /// <summary>
        /// Pixel width of one cell, not counting the separator line. SetSize recomputes it, and
        /// with m_iCellSizeY it sets the pitch used by every coordinate conversion.
        /// </summary>
        protected int           m_iCellSizeX;
        protected int           m_iCellSizeY;
        /// <summary>
        /// Pixel position of the grid's top-left corner. Rendering and both coordinate conversions
        /// measure from here.
        /// </summary>
        protected int           m_iPosX;
        protected int           m_iPosY;
        /// <summary>
        /// Number of cells across and down. It is a cell count, not a pixel count.
        /// </summary>
        protected int           m_iSizeX;
        protected int           m_iSizeY;
        /// <summary>
        /// When true, SetSize gives the cells equal width and height, using the smaller of the two
        /// fitted sizes.
        /// </summary>
        protected bool          m_bSquare;
        /// <summary>
        /// Cell indices to highlight. A value of -1 means no selection.
        /// </summary>
        protected int           m_iPrimarySelection;
        protected int           m_iSecondarySelection;

#region Member Functions
        //-------------------------------------------------------------------
        public static Interface_Element_Grid CreateToSize(int iSpaceX, int iSpaceY, int iPosX, int iPosY, int iSizeX, int iSizeY, bool bSquare)
        {
            // The cell size of 1 is only a placeholder. SetSize overwrites both cell sizes from
            // the space given and the grid dimensions passed here.
            Interface_Element_Grid  xOut = new Interface_Element_Grid(1, 1, iPosX, iPosY, iSizeX, iSizeY, bSquare);
            xOut.SetSize(iSpaceX, iSpaceY);
            return(xOut);
        }

        public Interface_Element_Grid(int iCellSizeX, int iCellSizeY, int iPosX, int iPosY, int iSizeX, int iSizeY, bool bSquare)
        {
            m_iCellSizeX = iCellSizeX;
            m_iCellSizeY = iCellSizeY;
            m_iPosX = iPosX;
            m_iPosY = iPosY;
            m_iSizeX = iSizeX;
            m_iSizeY = iSizeY;
            m_bSquare = bSquare;
            m_iPrimarySelection = -1;
            m_iSecondarySelection = -1;
        }

        /// <summary>
        /// All fields keep their language defaults, so the selections start at 0 rather than -1
        /// until LoadFromStream or SetSelection sets them.
        /// </summary>
        public Interface_Element_Grid()
        {
        }
        //-------------------------------------------------------------------
        #region Save & Load Functions
        [System.Serializable]
        class SaveData_V0
        {
            /// <summary>
            /// Holds a copy of each grid field for the IFormatter. Any field added to the grid must
            /// be copied in both SaveToStream and LoadFromStream.
            /// </summary>
            public int      m_iCellSizeX;
            public int      m_iCellSizeY;
            public int      m_iPosX;
            public int      m_iPosY;
            public int      m_iSizeX;
            public int      m_iSizeY;
            public bool     m_bSquare;
            public int      m_iPrimarySelection;
            public int      m_iSecondarySelection;
        }

        /// <summary>
        /// Writes the verifier with the BinaryWriter, then serializes the snapshot onto the same
        /// stream, then writes the sentinel. This always returns true.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccess = true;

            int iSentinal;
            int iVerify = 0;

            hWriter.Write(iVerify);      //Write verifier BEFORE data

            SaveData_V0 xData = new SaveData_V0();

            xData.m_bSquare = m_bSquare;
            xData.m_iCellSizeX = m_iCellSizeX;
            xData.m_iCellSizeY = m_iCellSizeY;
            xData.m_iPosX = m_iPosX;
            xData.m_iPosY = m_iPosY;
            xData.m_iPrimarySelection = m_iPrimarySelection;
            xData.m_iSecondarySelection = m_iSecondarySelection;
            xData.m_iSizeX = m_iSizeX;
            xData.m_iSizeY = m_iSizeY;

            hFormatter.Serialize(hStream, xData);

            iSentinal = 597907679;

            hWriter.Write(iSentinal);    //Write sentinel AFTER data

            return bSuccess;
        }

        /// <summary>
        /// The snapshot is deserialized only when the verifier reads as 0; otherwise the fields
        /// stay as they were. The next int is read as the sentinel in both cases. A bad verifier or
        /// sentinel returns false, but fields that were already restored are not rolled back.
        /// </summary>
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream  hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = true;

            int     iVerify = hReader.ReadInt32();

            SaveData_V0 xData;

            if(iVerify != 0)
            {
                bSuccess = false;
            }
            else
            {
                xData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_bSquare = xData.m_bSquare;
                m_iCellSizeX = xData.m_iCellSizeX;
                m_iCellSizeY = xData.m_iCellSizeY;
                m_iPosX = xData.m_iPosX;
                m_iPosY = xData.m_iPosY;
                m_iPrimarySelection = xData.m_iPrimarySelection;
                m_iSecondarySelection = xData.m_iSecondarySelection;
                m_iSizeX = xData.m_iSizeX;
                m_iSizeY = xData.m_iSizeY;
            }

            int     iSentinal = hReader.ReadInt32();

            if(iSentinal != 597907679)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
        #endregion Save & Load Functions
        //-------------------------------------------------------------------
        public override void Render(PaintEventArgs hArgs)
        {
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //-------------

            int iCellPlusLineX = xOpt.LineThickness + m_iCellSizeX;
            // Pitch from one cell's left or top edge to the next. For example, a 32-pixel cell
            // with a 2-pixel line gives a pitch of 34.
            int iCellPlusLineY = xOpt.LineThickness + m_iCellSizeY;

            Size    xSize = GetSize();
            //-----------
            int     iI;
            int     iJ;

            Pen     xLinePen = new Pen(xOpt.LineColour);

            // The first horizontal separator sits just below row 0. Each separator is
            // LineThickness one-pixel lines stacked downward, and there are m_iSizeY-1 of them, so
            // a single row draws none.
            int     iLineY = m_iPosY + m_iCellSizeY;
            for(iI = 1; iI < m_iSizeY; ++iI)
            {
                for(int iWL = 0; iWL < xOpt.LineThickness; ++iWL)
                {
                    hArgs.Graphics.DrawLine(xLinePen, m_iPosX, iLineY + iWL, m_iPosX + xSize.Width, iLineY + iWL);
                }
                iLineY += iCellPlusLineY;
            }

            // Vertical separators follow the same pattern, starting just right of column 0.
            int     iLineX = m_iPosX + m_iCellSizeX;
            for(iI = 1; iI < m_iSizeX; ++iI)
            {
                for(int iWL = 0; iWL < xOpt.LineThickness; ++iWL)
                {
                    hArgs.Graphics.DrawLine(xLinePen, iLineX + iWL, m_iPosY, iLineX + iWL, m_iPosY + xSize.Height);
                }
                iLineX += iCellPlusLineX;
            }
            //-----------
            //Then fill the cells

            SolidBrush  xBrush = new SolidBrush(xOpt.BoardColour);

            // Cells are filled at the pitch, so the fills cover only the gaps between separators
            // and leave the lines visible.
            int     iY = m_iPosY;
            for(iI = 0; iI < m_iSizeY; ++iI)
            {
                int iX = m_iPosX;
                for(iJ = 0; iJ < m_iSizeX; ++iJ)
                {
                    hArgs.Graphics.FillRectangle(xBrush, iX, iY, m_iCellSizeX, m_iCellSizeY);
                    iX += iCellPlusLineX;
                }
                iY += iCellPlusLineY;
            }

            //----------------
            //Selections next
            if(m_iPrimarySelection >= 0)
            {
                // Turns the index into a column and row, then into the cell's top-left pixel. For
                // example, index 5 in a 3-wide grid is column 2, row 1, so x = m_iPosX + 2*(line +
                // cell).
                int iSelX = m_iPrimarySelection % m_iSizeX;
                int iSelY = m_iPrimarySelection / m_iSizeX;
                int iPixelX = iSelX * xOpt.LineThickness + iSelX * m_iCellSizeX + m_iPosX;
                int iPixelY = iSelY * xOpt.LineThickness + iSelY * m_iCellSizeY + m_iPosY;

                xBrush = new SolidBrush(xOpt.BoardSelColour1);
                hArgs.Graphics.FillRectangle(xBrush, iPixelX, iPixelY, m_iCellSizeX, m_iCellSizeY);

                // The secondary cell is drawn only when it is set and differs from the primary. It
                // reuses the BoardSelColour1 brush.
                if(m_iSecondarySelection >= 0 && m_iSecondarySelection != m_iPrimarySelection)
                {
                    int iSelX2 = m_iSecondarySelection % m_iSizeX;
                    int iSelY2 = m_iSecondarySelection / m_iSizeX;

                    int iXD = iSelX2 - iSelX;
                    int iYD = iSelY2 - iSelY;

                    int signX;
                    // The signs give the step direction on each axis: -1, 0 or +1.
                    if(iXD == 0)    signX = 0;  else signX = iXD < 0 ? -1 : +1;
                    int signY;
                    if(iYD == 0)    signY = 0;  else signY = iYD < 0 ? -1 : +1;

                    int iD;
                    if(iXD < 0) iXD = -iXD;
                    if(iYD < 0) iYD = -iYD;

                    // iD is the larger of the absolute column and row distances, and it sets how
                    // many cells the walk fills.
                    if(iXD > iYD)   iD = iXD;
                    else            iD = iYD;

                    int     iPixCurrX = iPixelX;
                    int     iPixCurrY = iPixelY;
                    // Each step moves one pitch on both signed axes, so the walk lands exactly on
                    // the secondary cell only when it shares a row, column or 45-degree diagonal
                    // with the primary. For example, primary 0 and secondary 8 in a 3x3 grid fill
                    // cells (1,1) and (2,2).
                    for(iI = 1; iI <= iD; ++iI)
                    {
                        iPixCurrX += signX * iCellPlusLineX;
                        iPixCurrY += signY * iCellPlusLineY;
                        hArgs.Graphics.FillRectangle(xBrush, iPixCurrX, iPixCurrY, m_iCellSizeX, m_iCellSizeY);
                    }
                }
            }
        }

        //-------------------------------------------------------------------
        public override void SetPosition(int iX, int iY)
        {
            m_iPosX = iX;
            m_iPosY = iY;
        }
        //-------------------------------------------------------------------
        public override void SetSize(int iX, int iY)
        {
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //--------
            int     iRequestCellPixelX = (iX - xOpt.LineThickness * (m_iSizeX - 1))/(m_iSizeX);
            int     iRequestCellPixelY = (iY - xOpt.LineThickness * (m_iSizeY - 1))/(m_iSizeY);
            //------
            if(m_bSquare)
            {
                // Taking the smaller fitted size keeps square cells inside both available
                // dimensions.
                int iC = (iRequestCellPixelX < iRequestCellPixelY) ? iRequestCellPixelX : iRequestCellPixelY;
                m_iCellSizeX = (iC);
                m_iCellSizeY = (iC);
            }
            else
            {
                m_iCellSizeX = (iRequestCellPixelX);
                m_iCellSizeY = (iRequestCellPixelY);
            }
        }
        //-------------------------------------------------------------------
        public override Size GetSize()
        {
            // Returns the cells plus n-1 separators on each axis, the inverse of SetSize. For
            // example, 3 cells of 32 with a 2-pixel line gives 100.
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //-------
            Size xRequest = new Size(m_iCellSizeX * m_iSizeX + xOpt.LineThickness * (m_iSizeX - 1), m_iCellSizeY * m_iSizeY + xOpt.LineThickness * (m_iSizeY - 1));
            return(xRequest);
        }
        //-------------------------------------------------------------------
        public void SetSelection(int iPrimary, int iSecondary)
        {
            // No range check is done. Render ignores negative values, and it ignores a secondary
            // that equals the primary.
            m_iPrimarySelection = iPrimary;
            m_iSecondarySelection = iSecondary;
        }
        //-------------------------------------------------------------------
        public int GetCellCoord(int iPX, int iPY)
        {
            Tiger_Layout_Options xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //-------

            int iCX = (iPX - m_iPosX)/(m_iCellSizeX + xOpt.LineThickness);
            int iCY = (iPY - m_iPosY) / (m_iCellSizeY + xOpt.LineThickness);

            // Points beyond the grid on either axis give -1 instead of an index.
            if(iCX < 0 || iCX >= m_iSizeX || iCY < 0 || iCY >= m_iSizeY)
            {
                return(-1);
            }
            return(iCX + iCY * m_iSizeX);
        }
        //-------------------------------------------------------------------
        public Point GetPixelCoord(int iCS)
        {
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //----------
            if(iCS < 0 || iCS >= (m_iSizeX * m_iSizeY))
            {
                Point xPi = new Point(-1, -1);
                return(xPi);
            }
            int iCX = iCS % m_iSizeX;
            int iCY = iCS / m_iSizeX;
            int iPX = iCX * (m_iCellSizeX + xOpt.LineThickness) + m_iPosX + m_iCellSizeX/2;
            int iPY = iCY * (m_iCellSizeY + xOpt.LineThickness) + m_iPosY + m_iCellSizeY/2;

            Point   xP = new Point(iPX, iPY);
            return(xP);
        }

        //-------------------------------------------------------------------
        public int  CellSizeX
        {
            get
            {
                // Reports the cell width last set by the constructor, SetSize or LoadFromStream.
                int     iS = m_iCellSizeX;
                return(iS);
            }
        }
        //-------------------------------------------------------------------
        public int  CellSizeY
        {
            get
            {
                int     iS = m_iCellSizeY;
                return(iS);
            }
        }
        //-------------------------------------------------------------------
#endregion
    }
}
