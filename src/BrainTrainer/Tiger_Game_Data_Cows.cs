/*
 * Holds the settings for the cows game: a stage count, a fall time, rounds per stage, answers per
 * round, a percentage of positive items and a spawn rate for each stage. SaveToStream appends a
 * version number, one serialized SaveData_V0 object and a fixed footer after the base class's
 * data. LoadFromStream reads them back in that order and returns false on an unknown version or a
 * footer mismatch. SetDefaults sets the stage count from the workout level. GetSpawnRate indexes
 * the per-stage rates.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Cows : Tiger_Game_Data
    {
        protected int m_iNumStages;
        protected int m_iFallTime;
        protected int m_iNumRoundsPerStage;
        protected int m_iNumAnswersPerRound;
        protected int m_iPercentPositive;
        /// <summary>
        /// Spawn rate for each stage, read by zero-based stage through GetSpawnRate. The defaults
        /// hold three entries, matching the largest default stage count of 3.
        /// </summary>
        protected int[] m_haiSpawnRates;
        
        /// <summary>
        /// Version 0 stream layout. LoadFromStream's case 0 casts the deserialized object to this
        /// type.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iNumStages;
            public int m_iFallTime;
            public int m_iNumRoundsPerStage;
            public int m_iNumAnswersPerRound;
            public int m_iPercentPositive;
            public int[] m_haiSpawnRates;
        }

        public Tiger_Game_Data_Cows(TIGER_GAME_TYPE eType) : base(eType) { }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag read back first by LoadFromStream to choose the decoding branch.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_haiSpawnRates = this.m_haiSpawnRates;
            hSaveData.m_iFallTime = this.m_iFallTime;
            hSaveData.m_iNumAnswersPerRound = this.m_iNumAnswersPerRound;
            hSaveData.m_iNumRoundsPerStage = this.m_iNumRoundsPerStage;
            hSaveData.m_iNumStages = this.m_iNumStages;
            hSaveData.m_iPercentPositive = this.m_iPercentPositive;
            hFormatter.Serialize(hStream, hSaveData);

            // Footer that LoadFromStream compares with the same constant to confirm the object was
            // read in step.
            hWriter.Write((int)0x5A41C90A);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Only version 0 is decoded. Other values leave the fields untouched and set the
            // result to false.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_haiSpawnRates = hSaveData.m_haiSpawnRates;
                        this.m_iFallTime = hSaveData.m_iFallTime;
                        this.m_iNumAnswersPerRound = hSaveData.m_iNumAnswersPerRound;
                        this.m_iNumRoundsPerStage = hSaveData.m_iNumRoundsPerStage;
                        this.m_iNumStages = hSaveData.m_iNumStages;
                        this.m_iPercentPositive = hSaveData.m_iPercentPositive;
                        break;
                    }
                default:
                    {
                        bRetVal = false;
                        break;
                    }
            }

            int iFooter = hReader.ReadInt32();
            // A mismatched footer makes the result false without throwing.
            if (iFooter != 0x5A41C90A)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            // EASY gives 1 stage, MEDIUM gives 2 and any other level gives 3. Each of these counts
            // stays within the three spawn-rate entries set below.
            if (eLevel == TIGER_WORKOUT_LEVEL.EASY)
            {
                m_iNumStages = 1;
            }
            else if (eLevel == TIGER_WORKOUT_LEVEL.MEDIUM)
            {
                m_iNumStages = 2;
            }
            else
            {
                m_iNumStages = 3;
            }

            // Fixed for every level: a fall time of 6000, one round per stage with ten answers, 50
            // percent positive, and a spawn rate of 2000 for each of the three stages.
            m_iFallTime = 6000;
            m_iNumRoundsPerStage = 1;
            m_iNumAnswersPerRound = 10;
            m_iPercentPositive = 50;
            m_haiSpawnRates = new int[] { 2000, 2000, 2000 };
        }

        #region Get/Set

        /// <summary>
        /// The setters store values without checks. A NumStages above 3 leads GetSpawnRate to throw
        /// for the stages past the array.
        /// </summary>
        public int NumStages
        {
            get { return m_iNumStages; }
            set { m_iNumStages = value; }
        }

        public int FallTime
        {
            get { return m_iFallTime; }
            set { m_iFallTime = value; }
        }

        public int NumRoundsPerStage
        {
            get { return m_iNumRoundsPerStage; }
            set { m_iNumRoundsPerStage = value; }
        }

        public int NumAnswersPerRound
        {
            get { return m_iNumAnswersPerRound; }
            set { m_iNumAnswersPerRound = value; }
        }

        public int PercentPositive
        {
            get { return m_iPercentPositive; }
            set { m_iPercentPositive = value; }
        }

        /// <summary>
        /// iStage is zero-based. An index at or past the array's length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetSpawnRate(int iStage)
        {
            return m_haiSpawnRates[iStage];
        }

        #endregion
    }
}
