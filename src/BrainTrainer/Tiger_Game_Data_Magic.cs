/*
 * Holds the settings for the magic game: a start and end board size and how many puzzles to play
 * at each size in that range. The game is marked sizeable. SetSize and SetDefaults both reset it
 * to a single puzzle at one size, with start equal to end. GetSizeForPuzzle and GetNumPuzzles walk
 * the per-size counts to map puzzle numbers to sizes and to total them. SaveToStream and
 * LoadFromStream use the same version, SaveData_V0 object and footer sequence after the base
 * class's data.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Magic : Tiger_Game_Data
    {
        protected int m_iStartSize;
        protected int m_iEndSize;
        /// <summary>
        /// Element i holds the number of puzzles for size m_iStartSize + i. Every path that sets it
        /// here stores one entry with start equal to end.
        /// </summary>
        protected int[] m_haiPuzzlesForSize;

        [Serializable]
        private class SaveData_V0
        {
            public int m_iStartSize;
            public int m_iEndSize;
            public int[] m_haiPuzzlesForSize;
        }

        /// <summary>
        /// Sets the base class's m_bSizeable flag to true for this game.
        /// </summary>
        public Tiger_Game_Data_Magic(TIGER_GAME_TYPE eType) : base(eType) 
        {
            m_bSizeable = true;
        }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag that LoadFromStream reads before the serialized object.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_haiPuzzlesForSize = this.m_haiPuzzlesForSize;
            hSaveData.m_iEndSize = this.m_iEndSize;
            hSaveData.m_iStartSize = this.m_iStartSize;
            hFormatter.Serialize(hStream, hSaveData);

            // Footer checked against the same constant by LoadFromStream.
            hWriter.Write((int)0x69AEB5E6);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Only version 0 is decoded. Other values leave the sizes and counts unchanged and
            // make the result false.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_haiPuzzlesForSize = hSaveData.m_haiPuzzlesForSize;
                        this.m_iEndSize = hSaveData.m_iEndSize;
                        this.m_iStartSize = hSaveData.m_iStartSize;
                        break;
                    }
                default:
                    {
                        bRetVal = false;
                        break;
                    }
            }

            int iFooter = hReader.ReadInt32();
            // A mismatched footer turns the result false.
            if (iFooter != 0x69AEB5E6)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        /// <summary>
        /// Only iX is used, since sizes are square. For example, SetSize(5, 5) gives start 5, end 5
        /// and one puzzle at size 5.
        /// </summary>
        public override void SetSize(int iX, int iY)
        {
            m_haiPuzzlesForSize = new int[1] { 1 };
            
            m_iEndSize = iX;
            m_iStartSize = iX;
        }

        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_haiPuzzlesForSize = new int[1] { 1 };
            
            // Each level takes the X of one valid size by index: EASY gives 4, MEDIUM gives 5 and
            // any other level gives 6. Each level plays a single puzzle at that one size.
            if (eLevel == TIGER_WORKOUT_LEVEL.EASY)
            {
                m_iEndSize = GetValidSizes()[0].m_iX;
                m_iStartSize = m_iEndSize;
            }
            else if (eLevel == TIGER_WORKOUT_LEVEL.MEDIUM)
            {
                m_iEndSize = GetValidSizes()[1].m_iX;
                m_iStartSize = m_iEndSize;
            }
            else
            {
                m_iEndSize = GetValidSizes()[2].m_iX;
                m_iStartSize = m_iEndSize;
            }
        }

        /// <summary>
        /// Three square sizes in ascending order, which SetDefaults indexes from 0 to 2.
        /// </summary>
        public override Tiger_Game_Size[] GetValidSizes()
        {
            return new Tiger_Game_Size[] { new Tiger_Game_Size(4, 4), new Tiger_Game_Size(5, 5), new Tiger_Game_Size(6, 6) };
        }

        #region Get/Set

        public int StartSize
        {
            get { return m_iStartSize; }
            set { m_iStartSize = value; }
        }

        public int EndSize
        {
            get { return m_iEndSize; }
            set { m_iEndSize = value; }
        }

        /// <summary>
        /// iSize is turned into an array index by subtracting the start size. With start 4, size 4
        /// maps to index 0. Sizes outside the stored range throw.
        /// </summary>
        public int GetNumPuzzlesForSize(int iSize)
        {
            return m_haiPuzzlesForSize[iSize - m_iStartSize];
        }

        /// <summary>
        /// Accumulates the counts until the running total passes iPuzzleNumber. For example, with
        /// counts {2, 3} and start 4: puzzle 1 gives size 4, puzzle 2 gives size 5 (totals 2, then
        /// 5), and puzzle 5 passes neither and gets -1.
        /// </summary>
        public int GetSizeForPuzzle(int iPuzzleNumber)
        {
            int iNumPuzzles = 0;
            for (int i = 0; i < m_haiPuzzlesForSize.Length; ++i)
            {
                iNumPuzzles += m_haiPuzzlesForSize[i];
                if (iNumPuzzles > iPuzzleNumber)
                {
                    return i + m_iStartSize;
                }
            }

            return -1;
        }

        /// <summary>
        /// Total of all per-size counts, which is 1 with every setup this class writes.
        /// </summary>
        public int GetNumPuzzles()
        {
            int iNumPuzzles = 0;
            for (int i = 0; i < m_haiPuzzlesForSize.Length; ++i)
            {
                iNumPuzzles += m_haiPuzzlesForSize[i];
            }

            return iNumPuzzles;
        }

        #endregion
    }
}
