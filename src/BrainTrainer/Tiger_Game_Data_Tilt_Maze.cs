/*
 * Holds the settings for the tilt maze game: a stage count and a board size per stage. The game is
 * marked sizeable. SetSize and SetDefaults each set up one stage, from the caller's X or from a
 * level-chosen entry of GetValidSizes. SaveToStream appends a version number, one serialized
 * SaveData_V0 object and a fixed footer after the base class's data. LoadFromStream reads them
 * back in that order and returns false on an unknown version or a footer mismatch.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Tilt_Maze : Tiger_Game_Data
    {
        protected int m_iNumStages;
        /// <summary>
        /// Board size for each stage as a single X value, read by zero-based stage through
        /// GetStageSize.
        /// </summary>
        protected int[] m_haiStageSizes;

        [Serializable]
        private class SaveData_V0
        {
            public int m_iNumStages;
            public int[] m_haiStageSizes;
        }

        /// <summary>
        /// Sets the base class's m_bSizeable flag to true for this game.
        /// </summary>
        public Tiger_Game_Data_Tilt_Maze(TIGER_GAME_TYPE eType) : base(eType) 
        {
            m_bSizeable = true;
        }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag read first by LoadFromStream.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_haiStageSizes = this.m_haiStageSizes;
            hSaveData.m_iNumStages = this.m_iNumStages;
            hFormatter.Serialize(hStream, hSaveData);

            // Footer that LoadFromStream compares with the same constant.
            hWriter.Write((int)0x30F2A2C6);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Only version 0 is decoded. Other values leave the fields unchanged and set the
            // result to false.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_haiStageSizes = hSaveData.m_haiStageSizes;
                        this.m_iNumStages = hSaveData.m_iNumStages;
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
            if (iFooter != 0x30F2A2C6)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        /// <summary>
        /// Sets up one stage of size iX, and iY is not used. For example, SetSize(12, 12) stores
        /// {12}.
        /// </summary>
        public override void SetSize(int iX, int iY)
        {
            m_iNumStages = 1;
            m_haiStageSizes = new int[1] { iX };
        }

        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            Tiger_Game_Size[] haSizes = GetValidSizes();
            // The array gets one slot per valid size (five), but only slot 0 is filled and the
            // rest stay 0.
            m_haiStageSizes = new int[haSizes.Length];
            // INVALID takes the last, largest valid size, 18.
            if (eLevel == TIGER_WORKOUT_LEVEL.INVALID)
            {
                m_iNumStages = 1;
                m_haiStageSizes[0] = haSizes[haSizes.Length - 1].m_iX;
            }
            else
            {
                m_iNumStages = 1;
                // EASY takes index 0 (8), MEDIUM index 2 (12) and HARD index 4 (18). Any other
                // level leaves slot 0 at 0.
                if (eLevel == TIGER_WORKOUT_LEVEL.EASY)
                {
                    m_haiStageSizes[0] = haSizes[0].m_iX;
                }
                else if (eLevel == TIGER_WORKOUT_LEVEL.MEDIUM)
                {
                    m_haiStageSizes[0] = haSizes[2].m_iX;
                }
                else if (eLevel == TIGER_WORKOUT_LEVEL.HARD)
                {
                    m_haiStageSizes[0] = haSizes[4].m_iX;
                }
            }
        }

        /// <summary>
        /// Five square sizes in ascending order, which SetDefaults indexes by position.
        /// </summary>
        public override Tiger_Game_Size[] GetValidSizes()
        {
            return new Tiger_Game_Size[] { new Tiger_Game_Size(8, 8), new Tiger_Game_Size(10, 10), new Tiger_Game_Size(12, 12), new Tiger_Game_Size(15, 15), new Tiger_Game_Size(18, 18) };
        }

        #region Get/Set

        public int NumStages
        {
            get { return m_iNumStages; }
            set { m_iNumStages = value; }
        }

        /// <summary>
        /// iStage is zero-based. An index at or past the array's length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetStageSize(int iStage)
        {
            return m_haiStageSizes[iStage];
        }

        #endregion
    }
}
