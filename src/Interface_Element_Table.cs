/*
 * Lays out text cells in a grid of columns inside a bordered box, choosing one shared font size
 * that fits all of them. AddText fills each column's list of cells. On the first Render,
 * SizeElements measures the cells, picks the font size, row height and column offsets, and shrinks
 * the box height to fit. Render then draws each cell from those values. SaveToStream and
 * LoadFromStream write and read the same sequence: base data, a version number, a serialized
 * settings block, every cell in column order, then an end marker.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;


namespace BrainTrainer
{
    class Interface_Element_Table:Interface_Element_Box
    {
        /// <summary>
        /// One list per column; entry j of a list is the cell in row j, and columns may hold
        /// different numbers of cells.
        /// </summary>
        protected List<Tiger_Scrolling_List_Element>[] m_halColumns;
        protected int m_iColumnMargin;
        protected int m_iRowMargin;
        protected UInt32 m_uAlign;
        protected bool m_bSized;
        protected int m_iFontSize;
        /// <summary>
        /// Box height computed by SizeElements and passed to the base SetSize, replacing the height
        /// given to the constructor.
        /// </summary>
        protected int m_iActualSizeY;
        protected int m_iRowHeight;
        protected int m_iNumRows;
        /// <summary>
        /// Horizontal offset of each column from the inner left edge, filled by SizeElements for
        /// the font size it settles on.
        /// </summary>
        protected int[] m_haiColumnPositions;

        public Interface_Element_Table(int iPosX, int iPosY, int iSizeX, int iSizeY, int iColumns, int iColumnMargin, int iRowMargin, TIGER_SURROUND_STYLE eStyle, UInt32 uElementAlign, System.Drawing.Color xBackCol)
            : base(iPosX, iPosY, iSizeX, iSizeY, eStyle, xBackCol)
        {
            m_iColumnMargin = iColumnMargin;
            m_iRowMargin = iRowMargin;
            m_uAlign = uElementAlign;
            m_bSized = false;
            // The column count is fixed here; AddText indexes this array directly.
            m_halColumns = new List<Tiger_Scrolling_List_Element>[iColumns];
            for (int i = 0; i < iColumns; ++i)
            {
                m_halColumns[i] = new List<Tiger_Scrolling_List_Element>(4);
            }
        }

        /// <summary>
        /// Leaves every field at its default, so the table has no columns until LoadFromStream
        /// fills them.
        /// </summary>
        public Interface_Element_Table()
        {
        }



        /// <summary>
        /// Holds the table's layout state and the cell count of each column, so loading knows how
        /// many cells follow it in the stream.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public int m_iNumColumns;
            public int[] m_haiNumRowsPerColumn;
            public int m_iColumnMargin;
            public int m_iRowMargin;
            public UInt32 m_uAlign;
            public bool m_bSized;
            public int m_iFontSize;
            public int m_iActualSizeY;
            public int m_iRowHeight;
            public int m_iNumRows;
            public int[] m_haiColumnPositions;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            SaveData_V0 hSaveData;
            int i;
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            int iVersion = 0;
            hWriter.Write(iVersion);
            hSaveData = new SaveData_V0();
            hSaveData.m_bSized = m_bSized;
            hSaveData.m_haiColumnPositions = m_haiColumnPositions;
            hSaveData.m_iActualSizeY = m_iActualSizeY;
            hSaveData.m_iColumnMargin = m_iColumnMargin;
            hSaveData.m_iFontSize = m_iFontSize;
            hSaveData.m_iNumRows = m_iNumRows;
            hSaveData.m_iRowHeight = m_iRowHeight;
            hSaveData.m_iRowMargin = m_iRowMargin;
            hSaveData.m_uAlign = m_uAlign;
            hSaveData.m_iNumColumns = m_halColumns != null ? m_halColumns.Length : 0;
            if (hSaveData.m_iNumColumns > 0)
            {
                hSaveData.m_haiNumRowsPerColumn = new int[hSaveData.m_iNumColumns];
                for (i = 0; i < hSaveData.m_iNumColumns; ++i)
                {
                    // A null column is recorded as -1, which LoadFromStream reads back as a null
                    // slot.
                    hSaveData.m_haiNumRowsPerColumn[i] = m_halColumns[i] != null ? m_halColumns[i].Count : -1;
                }
            }
            else
            {
                hSaveData.m_haiNumRowsPerColumn = null;
            }

            // The cells are written after the settings block and in column order, which is the
            // order LoadFromStream reads them back in.
            hFormatter.Serialize(hStream, hSaveData);

            if (hSaveData.m_iNumColumns > 0)
            {
                for (int j = 0; j < hSaveData.m_iNumColumns; ++j)
                {
                    for (i = 0; i < hSaveData.m_haiNumRowsPerColumn[j]; ++i)
                    {
                        // A failing cell clears the result but saving carries on, so the rest of
                        // the stream keeps its layout.
                        if (!m_halColumns[j][i].SaveToStream(hStream, hWriter, hFormatter))
                        {
                            bSuccess = false;
                        }
                    }
                }
            }

            // LoadFromStream checks for this same value to confirm it read exactly what was
            // written.
            int iEndMark = 0x7CAED172;
            hWriter.Write(iEndMark);
            return bSuccess;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hInterface, hStream, hReader, hFormatter);
            int iVersion = hReader.ReadInt32();
            // Any version other than 0 skips reading the settings and cells, so the end-mark read
            // below lands on unrelated data.
            if (iVersion != 0)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_bSized = hSaveData.m_bSized;
                m_haiColumnPositions = hSaveData.m_haiColumnPositions;
                m_iActualSizeY = hSaveData.m_iActualSizeY;
                m_iColumnMargin = hSaveData.m_iColumnMargin;
                m_iFontSize = hSaveData.m_iFontSize;
                m_iNumRows = hSaveData.m_iNumRows;
                m_iRowHeight = hSaveData.m_iRowHeight;
                m_iRowMargin = hSaveData.m_iRowMargin;
                m_uAlign = hSaveData.m_uAlign;
                m_halColumns = null;
                if (hSaveData.m_iNumColumns != 0 && hSaveData.m_haiNumRowsPerColumn != null)
                {
                    // Columns
                    m_halColumns = new List<Tiger_Scrolling_List_Element>[hSaveData.m_iNumColumns];
                    for (int i = 0; i < hSaveData.m_iNumColumns; ++i)
                    {
                        int iRows = hSaveData.m_haiNumRowsPerColumn[i];
                        // For -1 the slot stays null, and the row loop below runs zero times.
                        if (iRows >= 0)
                        {
                            m_halColumns[i] = new List<Tiger_Scrolling_List_Element>(iRows);
                        }

                        // Rows
                        for (int j = 0; j < iRows; ++j)
                        {
                            Tiger_Scrolling_List_Element hElement = new Tiger_Scrolling_List_Element();
                            // A cell that fails to load is left out but reading goes on, so the
                            // following cells stay aligned with the stream.
                            if (hElement.LoadFromStream(hInterface, hStream, hReader, hFormatter))
                            {
                                m_halColumns[i].Add(hElement);
                            }
                            else
                            {
                                bSuccess = false;
                            }
                        }
                    }
                }
            }

            int iEndMark = hReader.ReadInt32();
            if (iEndMark != 0x7CAED172)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        public override void Render(System.Windows.Forms.PaintEventArgs hArgs)
        {
            // Sizing waits for the first paint because measuring text needs the Graphics object.
            if (!m_bSized)
            {
                SizeElements(hArgs.Graphics);
            }

            base.Render(hArgs);
            int i;
            int j;
            int iMargin = GetMargin();
            int iPosY;
            int iPosX;
            int iNumColumns;
            iNumColumns = m_halColumns.Length;
            for (i = 0; i < iNumColumns; ++i)
            {
                // Example: column offset 56, border margin 4 and column margin 6 place the column
                // 66 pixels right of the box's left edge.
                iPosX = m_iPosX + m_haiColumnPositions[i] + iMargin + m_iColumnMargin;
                for (j = 0; j < m_iNumRows; ++j)
                {
                    // Example: row height 20, row margin 4, border margin 3: row 2 starts at
                    // m_iPosY + 24*2 + 3 + 4 = m_iPosY + 55.
                    iPosY = m_iPosY + (m_iRowHeight + m_iRowMargin) * j + iMargin + m_iRowMargin;
                    // Columns shorter than m_iNumRows leave their lower rows empty.
                    if (m_halColumns[i].Count > j)
                    {
                        m_halColumns[i][j].Render(hArgs.Graphics, iPosX, iPosY, m_iFontSize);
                    }
                }
            }
        }

        public void AddText(string hString, int iColumn, string hFontName, int iFontSizeMin, int iFontSizeMax, System.Drawing.Color xFontColour, [MarshalAs(UnmanagedType.U1)] bool bBold)
        {
            m_halColumns[iColumn].Add(new Tiger_Scrolling_List_Element(hString, hFontName, iFontSizeMin, iFontSizeMax, xFontColour, bBold));
        }

        /// <summary>
        /// Tries font sizes from large to small until every column fits the inner area, then stores
        /// the size, the row height and the column offsets.
        /// </summary>
        public void SizeElements(System.Drawing.Graphics hGraphics)
        {
            int i;
            int j;
            int k;
            int iMargin = GetMargin();
            int iPosY;
            int iPosX;
            int iNumColumns;
            int iSize;
            iNumColumns = m_halColumns.Length;
            // Inner width left for text once the column margins and both borders are removed.
            // Example: width 300, 3 columns, margin 6, border 4 gives 300 - (24 + 8) = 268.
            int iWorkSizeX = m_iSizeX - ((iNumColumns + 1) * m_iColumnMargin + iMargin * 2);
            int iTemp;
            int iCurTotalWidth;
            int iCurTotalHeight;
            int iBestTotalWidth = Int32.MaxValue;
            int iBestTotalHeight = Int32.MaxValue;

            int[] aiColumnWidths = new int[iNumColumns];
            bool bSatisfied;
            
            // The search starts at the smallest FontSizeMax over all cells and stops at the
            // largest FontSizeMin. Example: cells allowing 8–20 and 12–16 try sizes 16 down to 12.
            int iFontSizeMinDesired = 10000;
            int iFontSizeMaxDesired = 0;
            for (k = 0; k < iNumColumns; ++k)
            {
                for (j = 0; j < m_halColumns[k].Count; ++j)
                {
                    if (m_halColumns[k][j].FontSizeMax < iFontSizeMinDesired)
                    {
                        iFontSizeMinDesired = m_halColumns[k][j].FontSizeMax;
                    }
                    if (m_halColumns[k][j].FontSizeMin > iFontSizeMaxDesired)
                    {
                        iFontSizeMaxDesired = m_halColumns[k][j].FontSizeMin;
                    }
                }
            }

            int iRowCountMax = 0;
            for (k = 0; k < iNumColumns; ++k)
            {
                if (m_halColumns[k].Count > iRowCountMax)
                {
                    iRowCountMax = m_halColumns[k].Count;
                }
            }
            m_iNumRows = iRowCountMax;
            int iWorkSizeY = m_iSizeY - ((iRowCountMax + 1) * m_iRowMargin - iMargin * 2);

            m_haiColumnPositions = new int [iNumColumns];
            bSatisfied = false;
            // Each pass measures every cell at iSize; the decrement still runs after a fitting
            // pass, so iSize ends one below the size that fit.
            for (iSize = iFontSizeMinDesired; iSize >= iFontSizeMaxDesired && !bSatisfied; --iSize)
            {
                iCurTotalHeight = 0;
                iCurTotalWidth = 0;
                iTemp = 0;
                Array.Clear(aiColumnWidths, 0, iNumColumns);
                for (i = 0; i < iNumColumns; ++i)
                {
                    int iColHeight = 0;
                    for (k = 0; k < iRowCountMax; ++k)
                    {
                        if (m_halColumns[i].Count > k)
                        {
                            System.Drawing.Size xTemp = m_halColumns[i][k].CalculateSize(hGraphics, iSize);
                            // Despite its name, iColHeight holds the widest cell in the column,
                            // which becomes the column width.
                            if (xTemp.Width > iColHeight) { iColHeight = xTemp.Width; }
                            // iTemp tracks the tallest cell across all columns, so every row gets
                            // this one height.
                            if (xTemp.Height > iTemp) { iTemp = xTemp.Height; }
                        }
                    }
                    aiColumnWidths[i] = iColHeight;
                    iCurTotalWidth = iCurTotalWidth + iColHeight;
                }
                iCurTotalHeight = iTemp * iRowCountMax;
                m_iRowHeight = iTemp;
                // Fits only when both the summed column widths and the stacked rows stay inside
                // the inner area.
                if (iCurTotalWidth <= iWorkSizeX && iCurTotalHeight <= iWorkSizeY)
                {
                    bSatisfied = true;
                }

                // Work out where to put all the columns for this size.
                m_haiColumnPositions[0] = 0;
                for (i = 1; i < iNumColumns; ++i)
                {
                    // Each column starts after the previous one's width plus one column margin.
                    // Example: widths 50 and 70 with margin 6 give offsets 0, 56, 132.
                    m_haiColumnPositions[i] = m_haiColumnPositions[i - 1] + aiColumnWidths[i - 1] + m_iColumnMargin;
                }
            }
            // Reached when no size fit, or when the last size tried was the floor itself; either
            // way the floor size is used.
            if (iSize < iFontSizeMaxDesired)
            {
                iPosX = iFontSizeMaxDesired;
            }
            else
            {
                // Undoes the loop's extra decrement, giving back the size that fit.
                iPosX = bSatisfied ? iSize + 1 : iSize;
            }
            m_iFontSize = iPosX;
            m_iActualSizeY = m_iRowHeight * iRowCountMax + iMargin * 2 + m_iRowMargin * (iRowCountMax + 1);
            // Only the height changes; the width stays as constructed.
            base.SetSize(m_iSizeX, m_iActualSizeY);

            m_bSized = true;
        }

        /// <summary>
        /// Position calls made through this override are ignored, so the table stays where it was
        /// first placed.
        /// </summary>
        public override void SetPosition(int iX, int iY)
        {
            // Do nothing here. It's set by the layout.
        }
    }
}
