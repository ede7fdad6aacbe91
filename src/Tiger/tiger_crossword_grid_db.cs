/*
 * Keeps a list of empty crossword grid layouts, built either from a text file with one grid
 * description per line or from a binary stream. The text path hands each line to
 * Tiger_Crossword_Grid.Parse and keeps only the grids it returns. The binary form is nested: a
 * version number, a serialized grid count, one grid record per grid written by that grid's own
 * SaveToStream, then a trailing check value. LoadFromStream must read these back in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    ////////////////
    // public class Tiger_Crossword_Grid_DB
    //
    // Stores a cache of grids
    ////////////////
    class Tiger_Crossword_Grid_DB
    {
        // save data
        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// Only the count is serialized here; the grids themselves follow as separate records
            /// after this object in the stream.
            /// </summary>
            public int m_iNumGrids;
        };

        protected List<Tiger_Crossword_Grid> m_hlxEmptyGrids;

        ////////////////
        // public constructor Tiger_Crossword_Grid_DB
        //
        // Initialize the grid structure by loading in the empty grids as a text file
        ////////////////
        public Tiger_Crossword_Grid_DB(string hFile)
        {
            string hLine;
            Random hRNG = new Random();

            m_hlxEmptyGrids = new List<Tiger_Crossword_Grid>(20);

            StreamReader hStreamReader = new StreamReader(hFile);
            hLine = hStreamReader.ReadLine();

            // Lines for which Parse returns null are skipped, such as blank lines or lines without
            // two dimensions between 1 and 98. A line whose cell count does not match its
            // dimensions makes Parse throw instead.
            while (hLine != null)
            {
                Tiger_Crossword_Grid hGrid = Tiger_Crossword_Grid.Parse(hLine, hRNG);
                if (hGrid != null)
                {
                    m_hlxEmptyGrids.Add(hGrid);
                }
                hLine = hStreamReader.ReadLine();
            }

            hStreamReader.Close();
        }

        public Tiger_Crossword_Grid_DB()
        {
        }

        ////////////////
        // public Tiger_Crossword_Grid GetGrid
        //
        // Get one of the grid types
        ////////////////
        public Tiger_Crossword_Grid GetGrid(int iIndex)
        {
            return m_hlxEmptyGrids[iIndex];
        }

        ////////////////
        // public bool SaveToStream
        //
        // Save the grid to a binary stream
        ////////////////
        public bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            const int CURRENT_VERSION = 0;
            const int PAD_VALUE = 0x13715E51;

            hWriter.Write(CURRENT_VERSION);

            SaveData_V0 hData = new SaveData_V0();
            // A database built with the parameterless constructor has no list, so it is saved as
            // zero grids.
            if (m_hlxEmptyGrids == null)
            {
                hData.m_iNumGrids = 0;
            }
            else
            {
                hData.m_iNumGrids = m_hlxEmptyGrids.Count;
            }
            hFormatter.Serialize(hStream, hData);

            if (m_hlxEmptyGrids != null)
            {
                for (int i = 0; i < m_hlxEmptyGrids.Count; i++)
                {
                    m_hlxEmptyGrids[i].SaveToStream(hStream, hWriter, hFormatter);
                }
            }

            hWriter.Write(PAD_VALUE);

            return true;
        }

        ////////////////
        // public bool LoadFromStream
        //
        // Load the grid db from a binary stream
        ////////////////
        public bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            const int PAD_VALUE = 0x13715E51;

            bool bSuccess = true;

            int iVersion = hReader.ReadInt32();
            // Only version 0 is known. On any other version nothing is deserialized, yet the next
            // int is still read below as the check value.
            if (iVersion != 0)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                int iNumGrids = hData.m_iNumGrids;
                // Grids are read back in the order they were saved, so GetGrid indices match those
                // from before saving.
                m_hlxEmptyGrids = new List<Tiger_Crossword_Grid>(iNumGrids);

                for (int i = 0; i < iNumGrids; i++)
                {
                    Tiger_Crossword_Grid hGrid = new Tiger_Crossword_Grid();
                    hGrid.LoadFromStream(hStream, hReader, hFormatter);
                    m_hlxEmptyGrids.Add(hGrid);
                }
            }

            // This value must equal the one SaveToStream writes last, after every nested grid
            // record.
            int iIntegrityCheck = hReader.ReadInt32();
            if (iIntegrityCheck != PAD_VALUE)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        ////////////////
        // public int NumGrids
        //
        // Return the number of types of grids in the database
        ////////////////
        public int NumGrids { get { return m_hlxEmptyGrids.Count; } }
    };
}
