// The heading and word list of Wordsearch and Memory Cards: a box with the (bold) heading on top and the words
// below it in columns, filled column by column; SetCrossOut strikes a found word through.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// Draws a framed list of words with an optional heading centred on top, the words laid out in
    /// equal columns that are filled top to bottom and then left to right. Crossed-out words are
    /// recoloured and struck through. MeasureSizeForLayout and Render share MeasureLargestItem and
    /// GetEdge, so a box sized by the first holds exactly what the second draws. The crossed-out
    /// flags form an array parallel to the word list and share its indices. Both are saved and
    /// loaded after the base box's own data.
    /// </summary>
    class Interface_Element_String_List : Interface_Element_Box
    {
        public Interface_Element_String_List(string sHeading, List<string> hlsItems, string sFontName, int iFontSize, int iColumns,
                                             int iPosX, int iPosY, int iSizeX, int iSizeY, TIGER_SURROUND_STYLE eStyle, Color xBackColour)
            : base(iPosX, iPosY, iSizeX, iSizeY, eStyle, xBackColour)
        {
            m_sHeading = sHeading;
            // Copies the list, so later changes the caller makes to its own list do not change the
            // words shown.
            m_hlsItems = new List<string>(hlsItems);
            // One flag per word, at the same index, all false to begin with.
            m_abCrossedOut = new bool[hlsItems.Count];
            m_sFontName = sFontName;
            m_iFontSize = iFontSize;
            m_iColumns = iColumns;
        }

        /// <summary>
        /// Leaves every field unset; LoadFromStream fills them all.
        /// </summary>
        public Interface_Element_String_List()
        {
        }

        /// <summary>
        /// iIndex is the word's position in the list given to the constructor, and an index outside
        /// it throws IndexOutOfRangeException. Nothing here invalidates the box, so the change
        /// shows at the next Render.
        /// </summary>
        public void SetCrossOut(int iIndex, bool bCrossedOut)
        {
            m_abCrossedOut[iIndex] = bCrossedOut;
        }

        // ------------------------------------------------------------
        // Layout: the size the box needs, and the drawing, share the measures below.

        public static Size MeasureSizeForLayout(string sHeading, List<string> hlsItems, string sFontName, Graphics hGraphics,
                                                int iFontSize, int iColumns, TIGER_SURROUND_STYLE eStyle)
        {
            Tiger_Layout_Options hOptions = GetLayoutOptions();
            // Every word gets a cell as wide as the widest word and as tall as the tallest, so the
            // grid is uniform.
            Size xItem = MeasureLargestItem(hlsItems, sFontName, iFontSize, hGraphics);
            // Division rounded up: 7 words in 3 columns give (7 + 2) / 3 = 3 rows.
            int iRows = (hlsItems.Count + iColumns - 1) / iColumns;
            // Separations lie only between columns: a cell width of 100, a separation of 20 and 3
            // columns give 100 * 3 + 20 * 2 = 340.
            int iWidth = xItem.Width * iColumns + hOptions.ListColumnSeparation * (iColumns - 1);
            // Every row, the last included, carries one row separation below it.
            int iHeight = (xItem.Height + hOptions.ListRowSeparation) * iRows;
            // A heading widens the box when it is wider than the columns, and it adds its own
            // height plus the header separation.
            if (sHeading != null)
            {
                Size xHeading = Interface_Element_Text.MeasureSpace(sHeading, sFontName, iFontSize, hGraphics, true);
                iWidth = Math.Max(iWidth, xHeading.Width);
                iHeight += xHeading.Height + hOptions.ListHeaderSeparation;
            }
            // The edge is added on both sides, with the same value Render uses to inset its
            // content.
            int iEdge = GetEdge(eStyle, hOptions);
            return new Size(iWidth + iEdge * 2, iHeight + iEdge * 2);
        }

        public override void Render(PaintEventArgs hArgs)
        {
            // The base draws the surround and background first, so the text lands on top of them.
            base.Render(hArgs);

            Tiger_Layout_Options hOptions = GetLayoutOptions();
            int iEdge = GetEdge(m_eStyle, hOptions);
            int iY = m_iPosY + iEdge;
            uint uAlign = (uint)Tiger_Interface.TEXT_ALIGN.ALIGN_H_CENTER;
            if (m_sHeading != null)
            {
                // The heading is centred on the middle of the box, and the bold flag matches the
                // one used to measure it.
                new Interface_Element_Text(m_sHeading, m_sFontName, hOptions.ListFontColour, m_iPosX + m_iSizeX / 2, iY,
                                           m_iFontSize, uAlign, true).Render(hArgs);
                // Moves down by the same height plus separation that MeasureSizeForLayout added
                // for the heading.
                iY += Interface_Element_Text.MeasureSpace(m_sHeading, m_sFontName, m_iFontSize, hArgs.Graphics, true).Height
                      + hOptions.ListHeaderSeparation;
            }

            // Each word is centred in its column.
            Size xItem = MeasureLargestItem(m_hlsItems, m_sFontName, m_iFontSize, hArgs.Graphics);
            // The row count is the same as in the measure, so the layout fills the height that was
            // reserved; Max keeps it at one or more.
            int iRows = Math.Max(1, (m_hlsItems.Count + m_iColumns - 1) / m_iColumns);
            // Adding one separation before dividing makes each column one cell plus one separation
            // wide. With the example above, (340 + 20) / 3 = 120. A heading wider than the columns
            // spreads them out evenly.
            int iColumnWidth = (m_iSizeX - iEdge * 2 + hOptions.ListColumnSeparation) / m_iColumns;
            for (int i = 0; i < m_hlsItems.Count; i++)
            {
                // i / iRows picks the column and i % iRows the row, so with 3 rows word 4 goes to
                // column 1, row 1. The x value is the middle of the cell, (120 - 20) / 2 = 50
                // pixels into the column.
                int iX = m_iPosX + iEdge + (i / iRows) * iColumnWidth + (iColumnWidth - hOptions.ListColumnSeparation) / 2;
                int iItemY = iY + (i % iRows) * (xItem.Height + hOptions.ListRowSeparation);
                Color xColour = m_abCrossedOut[i] ? hOptions.ListCrossedOutColour : hOptions.ListFontColour;
                new Interface_Element_Text(m_hlsItems[i], m_sFontName, xColour, iX, iItemY, m_iFontSize, uAlign, false).Render(hArgs);
                if (m_abCrossedOut[i])
                {
                    // The exact text size is used, not the cell size, so the strike line spans
                    // only the letters of this word.
                    Size xText = Interface_Element_Text.MeasureSpaceExact(m_hlsItems[i], m_sFontName, m_iFontSize, hArgs.Graphics);
                    int iLineY = iItemY + xText.Height / 2;
                    // Thickness is a tenth of the font size but at least 1: size 24 gives 2 and
                    // size 8 gives 1.
                    hArgs.Graphics.DrawLine(new Pen(xColour, Math.Max(1, m_iFontSize / 10)), iX - xText.Width / 2, iLineY,
                                            iX + xText.Width / 2, iLineY);
                }
            }
        }

        /// <summary>
        /// Width and height are maximised separately, so the result can come from two different
        /// words; an empty list gives 0 x 0.
        /// </summary>
        private static Size MeasureLargestItem(List<string> hlsItems, string sFontName, int iFontSize, Graphics hGraphics)
        {
            Size xLargest = new Size(0, 0);
            foreach (string sItem in hlsItems)
            {
                Size xSize = Interface_Element_Text.MeasureSpace(sItem, sFontName, iFontSize, hGraphics);
                xLargest = new Size(Math.Max(xLargest.Width, xSize.Width), Math.Max(xLargest.Height, xSize.Height));
            }
            return xLargest;
        }

        private static int GetEdge(TIGER_SURROUND_STYLE eStyle, Tiger_Layout_Options hOptions)
        {
            // Style margin plus half the minimum margin; Measure and Render both call this, so the
            // content fits the box exactly.
            return GetMargin(eStyle) + hOptions.MinMargin / 2;
        }

        private static Tiger_Layout_Options GetLayoutOptions()
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            // Null when Game_Data_System.Initialise has not run.
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Layout options invalid");
            }
            return hOptions;
        }

        // ------------------------------------------------------------
        // Saving and loading

        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Base data goes first because LoadFromStream reads in that same order.
            bool bResult = base.SaveToStream(hStream, hWriter, hFormatter);

            // Format version 0, the only one LoadFromStream accepts.
            int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 hSave = new SaveData_V0();
            hSave.m_sHeading = m_sHeading;
            // The formatter writes the contents of the list and the array along with the record.
            hSave.m_hlsItems = m_hlsItems;
            hSave.m_abCrossedOut = m_abCrossedOut;
            hSave.m_sFontName = m_sFontName;
            hSave.m_iFontSize = m_iFontSize;
            hSave.m_iColumns = m_iColumns;
            hFormatter.Serialize(hStream, hSave);

            // A fixed marker after this element's data; LoadFromStream compares it with the same
            // constant to catch a stream read out of step.
            int iEndMarker = 1397511252;
            hWriter.Write(iEndMarker);

            // Only the base result is returned; the writes made here do not change it.
            return bResult;
        }

        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // The base part is read first, mirroring SaveToStream.
            bool bResult = base.LoadFromStream(hInterface, hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                // Replaces the list and the flags together, so they stay the same length as when
                // they were saved.
                SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_sHeading = hSave.m_sHeading;
                m_hlsItems = hSave.m_hlsItems;
                m_abCrossedOut = hSave.m_abCrossedOut;
                m_sFontName = hSave.m_sFontName;
                m_iFontSize = hSave.m_iFontSize;
                m_iColumns = hSave.m_iColumns;
            }

            // Read whatever the version check decided, matching the marker written after the data.
            int iEndMarker = hReader.ReadInt32();
            if (iEndMarker != 1397511252)
            {
                bResult = false;
            }

            return bResult;
        }

        // ------------------------------------------------------------
        // Data

        protected string m_sHeading;                 // null for no heading
        protected List<string> m_hlsItems;
        /// <summary>
        /// Parallel to m_hlsItems: index i is true once word i has been crossed out.
        /// </summary>
        protected bool[] m_abCrossedOut;
        protected string m_sFontName;
        protected int m_iFontSize;
        /// <summary>
        /// Number of columns; MeasureSizeForLayout and Render divide by it.
        /// </summary>
        protected int m_iColumns;

        /// <summary>
        /// The serialised shape for version 0. Its fields must stay as they are for existing save
        /// files to load.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public string m_sHeading;
            public List<string> m_hlsItems;
            public bool[] m_abCrossedOut;
            public string m_sFontName;
            public int m_iFontSize;
            public int m_iColumns;
        }
    }
}
