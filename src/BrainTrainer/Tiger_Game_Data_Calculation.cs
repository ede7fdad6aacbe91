/*
 * Holds the settings for the calculation game. These include how many stages to play, answers per
 * stage, the percentage of positive items and upper bounds on term and answer sizes. They also
 * include a per-stage count of left-hand and right-hand terms. SaveToStream appends a version
 * number, one serialized SaveData_V0 object and a fixed footer after the base class's data.
 * LoadFromStream reads them back in that order. SetDefaults picks the stage count from the workout
 * level and fixed values for the rest. GetNumLHSTerms and GetNumRHSTerms look up the term counts
 * by zero-based stage.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Calculation : Tiger_Game_Data
    {
        protected int m_iNumStages;
        protected int m_iNumAnswersPerStage;
        protected int m_iPercentPositive;
        protected int m_iMaxTermSize;
        protected int m_iMaxAnswerSize;
        protected int m_iMaxTermSizeForMult;
        /// <summary>
        /// Count of left-hand terms for each stage, read through GetNumLHSTerms. The defaults hold
        /// four entries, enough for the largest default stage count of 4.
        /// </summary>
        protected int[] m_haiNumLHSTerms;
        /// <summary>
        /// Count of right-hand terms for each stage, read through GetNumRHSTerms and sized like the
        /// left-hand array.
        /// </summary>
        protected int[] m_haiNumRHSTerms;

        /// <summary>
        /// Version 0 stream layout. Both arrays travel inside this single serialized object with
        /// the scalar settings.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iNumStages;
            public int m_iNumAnswersPerStage;
            public int m_iPercentPositive;
            public int m_iMaxTermSize;
            public int m_iMaxAnswerSize;
            public int m_iMaxTermSizeForMult;
            public int[] m_haiNumLHSTerms;
            public int[] m_haiNumRHSTerms;
        }
        
        public Tiger_Game_Data_Calculation(TIGER_GAME_TYPE eType) : base(eType) { }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag that LoadFromStream reads first to decide how to decode the object.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_haiNumLHSTerms = this.m_haiNumLHSTerms;
            hSaveData.m_haiNumRHSTerms = this.m_haiNumRHSTerms;
            hSaveData.m_iMaxAnswerSize = this.m_iMaxAnswerSize;
            hSaveData.m_iMaxTermSize = this.m_iMaxTermSize;
            hSaveData.m_iMaxTermSizeForMult = this.m_iMaxTermSizeForMult;
            hSaveData.m_iNumAnswersPerStage = this.m_iNumAnswersPerStage;
            hSaveData.m_iNumStages = this.m_iNumStages;
            hSaveData.m_iPercentPositive = this.m_iPercentPositive;
            hFormatter.Serialize(hStream, hSaveData);

            // Footer constant that LoadFromStream expects to find right after the object.
            hWriter.Write((int)0x6AA4FB3F);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Any version but 0 skips deserialization, leaves the fields as they were and makes
            // the result false.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_haiNumLHSTerms = hSaveData.m_haiNumLHSTerms;
                        this.m_haiNumRHSTerms = hSaveData.m_haiNumRHSTerms;
                        this.m_iMaxAnswerSize = hSaveData.m_iMaxAnswerSize;
                        this.m_iMaxTermSize = hSaveData.m_iMaxTermSize;
                        this.m_iMaxTermSizeForMult = hSaveData.m_iMaxTermSizeForMult;
                        this.m_iNumAnswersPerStage = hSaveData.m_iNumAnswersPerStage;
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
            // A footer that doesn't match makes the result false, on top of whatever the base
            // class returned.
            if (iFooter != 0x6AA4FB3F)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            // Only the stage count depends on the level: EASY gives 1, MEDIUM gives 2 and any
            // other level gives 4.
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
                m_iNumStages = 4;
            }

            // These values are the same for every level: ten answers per stage, 50 percent
            // positive, terms up to 100, answers up to 200 and terms up to 20 for multiplication.
            m_iNumAnswersPerStage = 10;
            m_iPercentPositive = 50;
            m_iMaxTermSize = 100;
            m_iMaxAnswerSize = 200;
            m_iMaxTermSizeForMult = 20;
            // Paired by stage with the right-hand counts below. Stage 0 has 2 left and 1 right
            // term, and stage 3 has 4 left and 3 right. EASY's single stage only reaches index 0.
            m_haiNumLHSTerms = new int[] { 2, 3, 4, 4 };
            m_haiNumRHSTerms = new int[] { 1, 1, 1, 3 };
        }

        #region Get/Set

        /// <summary>
        /// iStage is zero-based. A stage at or beyond the array's length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetNumLHSTerms(int iStage)
        {
            return m_haiNumLHSTerms[iStage];
        }

        public int GetNumRHSTerms(int iStage)
        {
            return m_haiNumRHSTerms[iStage];
        }

        /// <summary>
        /// The setter doesn't check the value against the per-stage arrays. A NumStages above their
        /// length makes later lookups for the extra stages throw.
        /// </summary>
        public int NumStages
        {
            get { return m_iNumStages; }
            set { m_iNumStages = value; }
        }

        public int NumAnswersPerStage
        {
            get { return m_iNumAnswersPerStage; }
            set { m_iNumAnswersPerStage = value; }
        }

        public int PercentPositive
        {
            get { return m_iPercentPositive; }
            set { m_iPercentPositive = value; }
        }

        public int MaxTermSize
        {
            get { return m_iMaxTermSize; }
            set { m_iMaxTermSize = value; }
        }

        public int MaxAnswerSize
        {
            get { return m_iMaxAnswerSize; }
            set { m_iMaxAnswerSize = value; }
        }

        public int MaxTermSizeForMult
        {
            get { return m_iMaxTermSizeForMult; }
            set { m_iMaxTermSizeForMult = value; }
        }

        #endregion
    }
}
