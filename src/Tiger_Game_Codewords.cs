/*
 * Runs one codewords puzzle. Initialise loads a grid database, picks at random one grid whose
 * width and height both equal the configured Codewords size, and then FillAndEncode turns it into
 * a filled grid, an encoded grid and a play grid, each built from the one before. GetPlayGrid
 * exposes the play grid, and NextRound repeats the whole of Initialise. SaveToStream and
 * LoadFromStream write and read, after the base game's data, a version number, a serialized
 * record, each present grid in a fixed order and a closing guard integer, so the two methods must
 * keep the same order.
 */
using System;
using System.IO;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace BrainTrainer
{
    /// <summary>
    /// Holds the grid stages of the current puzzle together with the generator state needed to
    /// rebuild or save it.
    /// </summary>
    class Tiger_Game_Codewords : Tiger_Game
    {

        protected Random m_hRNG;

        /// <summary>
        /// Each grid below m_hDB is a separate stage: the chosen database grid, then that grid
        /// filled with words, then the filled grid encoded, then a copy of the encoded grid for
        /// play.
        /// </summary>
        protected Tiger_Crossword_Grid_DB m_hDB;
        protected Tiger_Crossword_Grid m_hEmptyGrid;
        protected Tiger_Crossword_Grid m_hFilledGrid;
        protected Tiger_Crossword_Grid m_hEncodedGrid;
        protected Tiger_Crossword_Grid m_hPlayGrid;

        /// <summary>
        /// Replaced with a fresh list before every fill attempt, so words banned during a failed
        /// attempt do not carry over into the next one.
        /// </summary>
        protected Tiger_Crossword_IndexList m_hBannedWords;

        protected Tiger_Crossword_List_Manager m_hListMan;

        /// <summary>
        /// Index into m_hDB, not into the list of matching grids counted in Initialise.
        /// </summary>
        protected int m_iCurrentGrid;

        public Tiger_Game_Codewords()
        {
            m_eType = TIGER_GAME_TYPE.GAME_CODEWORDS;
        }

        /// <summary>
        /// Written through the formatter, which is why it and the Random it holds must be
        /// serializable; SaveToStream sets only the RNG, the grid index and the four grid flags
        /// that tell LoadFromStream which grids follow.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public Random m_hRNG;
            public int m_iCurrentGrid;
            public bool m_bDBExists;
            public bool m_bEmptyGridExists;
            public bool m_bFilledGridExists;
            public bool m_bEncodedGridExists;
            public bool m_bPlayGridExists;
            public bool m_bBannedWordsExists;
            public bool m_bListManExists;
        };

        public override void Initialise()
        {
            Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
            if (hGameOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            m_hRNG = new Random();

            m_hListMan = new Tiger_Crossword_List_Manager();
            m_hDB = new Tiger_Crossword_Grid_DB(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("grids.txt")));

            // Get the current number of suitable grids (correct size)
            int iCountGrids = 0;
            // First pass only counts the grids of the wanted size so that one can be picked
            // uniformly.
            for (int iGrid = 0; iGrid < m_hDB.NumGrids; ++iGrid)
            {
                if (m_hDB.GetGrid(iGrid).SizeX == hGameOptions.Codewords.Size &&
                    m_hDB.GetGrid(iGrid).SizeY == hGameOptions.Codewords.Size)
                {
                    ++iCountGrids;
                }
            }

            // Random crossword type
            int iRandomCrossword = m_hRNG.Next(0, iCountGrids);

            // Find the required crossword
            iCountGrids = 0;
            // Second pass turns the random ordinal back into a database index: if grids 1, 4 and 6
            // match and the draw is 2, m_iCurrentGrid becomes 6. If no grid matches, Next(0, 0)
            // returns 0, nothing is assigned, and m_iCurrentGrid keeps its earlier value.
            for(int iGrid = 0; iGrid < m_hDB.NumGrids; ++iGrid)
            {
                if(m_hDB.GetGrid(iGrid).SizeX == hGameOptions.Codewords.Size &&
                    m_hDB.GetGrid(iGrid).SizeY == hGameOptions.Codewords.Size)
                {
                    if(iCountGrids == iRandomCrossword)
                    {
                        m_iCurrentGrid = iGrid;
                    }
                    ++iCountGrids;

                }                
            }
            
            m_hBannedWords = new Tiger_Crossword_IndexList();
            // FillAndEncode builds new grids from this one through the copy constructor instead of
            // filling it directly.
            m_hEmptyGrid = m_hDB.GetGrid(m_iCurrentGrid);

            FillAndEncode();
        }

        public override void StartGame()
        {
        }

        public override void Shutdown()
        {
        }


        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccessful = base.SaveToStream(hStream, hWriter, hFormatter);
            // Version number read first by LoadFromStream to choose how to parse the rest.
            hWriter.Write(0);
            SaveData_V0 hSave = new SaveData_V0();

            hSave.m_bEmptyGridExists = (m_hEmptyGrid != null) ? true : false;
            hSave.m_bEncodedGridExists = (m_hEncodedGrid != null) ? true : false;
            hSave.m_bFilledGridExists = (m_hFilledGrid != null) ? true : false;
            hSave.m_bPlayGridExists = (m_hPlayGrid != null) ? true : false;

            hSave.m_hRNG = m_hRNG;
            hSave.m_iCurrentGrid = m_iCurrentGrid;

            hFormatter.Serialize(hStream, hSave);

            // A failed grid write marks the result as unsuccessful but writing continues, so the
            // guard is still written at the end.
            if (m_hEmptyGrid != null &&
                false == m_hEmptyGrid.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccessful = false;
            }

            if (m_hEncodedGrid != null &&
                false == m_hEncodedGrid.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccessful = false;
            }

            if (m_hFilledGrid != null &&
                false == m_hFilledGrid.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccessful = false;
            }

            if (m_hPlayGrid != null &&
                false == m_hPlayGrid.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccessful = false;
            }

            // Closing guard; LoadFromStream compares it to detect a stream that was read too far
            // or not far enough.
            hWriter.Write(834523671);

            return bSuccessful;
        }

        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccessful = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            if (iVersion == 0)
            {
                SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_hRNG = hSave.m_hRNG;
                m_iCurrentGrid = hSave.m_iCurrentGrid;

                // Only the four grids are restored; the database, list manager and banned words
                // stay null after a load.
                m_hBannedWords = null;
                m_hDB = null;
                m_hEmptyGrid = null;
                m_hEncodedGrid = null;
                m_hFilledGrid = null;
                m_hListMan = null;
                m_hPlayGrid = null;

                if (hSave.m_bEmptyGridExists)
                {
                    m_hEmptyGrid = new Tiger_Crossword_Grid();
                    if (!m_hEmptyGrid.LoadFromStream(hStream, hReader, hFormatter))
                    {
                        bSuccessful = false;
                    }
                }

                if (hSave.m_bEncodedGridExists)
                {
                    m_hEncodedGrid = new Tiger_Crossword_Grid();
                    if (!m_hEncodedGrid.LoadFromStream(hStream, hReader, hFormatter))
                    {
                        bSuccessful = false;
                    }
                }

                if (hSave.m_bFilledGridExists)
                {
                    m_hFilledGrid = new Tiger_Crossword_Grid();
                    if (!m_hFilledGrid.LoadFromStream(hStream, hReader, hFormatter))
                    {
                        bSuccessful = false;
                    }
                }

                if (hSave.m_bPlayGridExists)
                {
                    m_hPlayGrid = new Tiger_Crossword_Grid();
                    if (!m_hPlayGrid.LoadFromStream(hStream, hReader, hFormatter))
                    {
                        bSuccessful = false;
                    }
                }
            }
            else
            {
                // For an unknown version nothing more is read before the guard, which then will
                // most likely not match as well.
                bSuccessful = false;
            }

            int iGuard = hReader.ReadInt32();
            if (iGuard != 834523671)
            {
                bSuccessful = false;
            }

            return bSuccessful;
        }


        public override void NextRound()
        {
            Initialise();
        }


        /// <summary>
        /// Returns null before Initialise has run, or after a load whose save held no play grid.
        /// </summary>
        public Tiger_Crossword_Grid GetPlayGrid()
        {
            return m_hPlayGrid;
        }

        protected void FillAndEncode()
        {
            int iCount = 0;
            // Repeats with a fresh copy of the empty grid until Fill returns true; iCount only
            // counts the attempts and does not stop the loop.
            do
            {               
                m_hFilledGrid = new Tiger_Crossword_Grid(m_hEmptyGrid);
                m_hBannedWords = new Tiger_Crossword_IndexList();
                ++iCount;
            }
            while (false == m_hFilledGrid.Fill(m_hListMan, m_hBannedWords));

            // Encoding a copy leaves m_hFilledGrid holding the answers, and the play grid is a
            // further copy so that play does not change m_hEncodedGrid.
            m_hEncodedGrid = new Tiger_Crossword_Grid(m_hFilledGrid);
            m_hEncodedGrid.Encode();            
            m_hPlayGrid = new Tiger_Crossword_Grid(m_hEncodedGrid);
        }
    };

}
