/*
 * Holds the settings for the anagram game: a stage count, words per stage, a maximum time and a
 * per-stage time difference. It writes them to a stream after the base class's own data and reads
 * them back the same way. SaveToStream writes a version number, one serialized SaveData_V0 object,
 * then a fixed footer. LoadFromStream must read the same stream in that order, after the base
 * class has read its part. SetDefaults fills the same four fields with fixed values.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Anagrams : Tiger_Game_Data
    {
        protected int m_iNumStages;
        protected int m_iNumWordsPerStage;
        protected int m_iMaxTime;
        protected int m_iTimeDiffPerStage;

        /// <summary>
        /// Snapshot of the four fields for the version 0 format. LoadFromStream's case 0 casts the
        /// deserialized object to this type, so its fields define what a version 0 stream holds.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iNumStages;
            public int m_iNumWordsPerStage;
            public int m_iMaxTime;
            public int m_iTimeDiffPerStage;
        }

        public Tiger_Game_Data_Anagrams(TIGER_GAME_TYPE eType) : base(eType) { }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag that LoadFromStream reads first to choose how to decode the object that
            // follows.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_iMaxTime = this.m_iMaxTime;
            hSaveData.m_iNumStages = this.m_iNumStages;
            hSaveData.m_iNumWordsPerStage = this.m_iNumWordsPerStage;
            hSaveData.m_iTimeDiffPerStage = this.m_iTimeDiffPerStage;
            hFormatter.Serialize(hStream, hSaveData);

            // Footer written after the object. LoadFromStream compares it with the same constant
            // to detect a stream that is out of step.
            hWriter.Write((int)0x171B62E4);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // An unknown version only sets the result to false, and the fields keep whatever
            // values they had.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_iMaxTime = hSaveData.m_iMaxTime;
                        this.m_iNumStages = hSaveData.m_iNumStages;
                        this.m_iNumWordsPerStage = hSaveData.m_iNumWordsPerStage;
                        this.m_iTimeDiffPerStage = hSaveData.m_iTimeDiffPerStage;
                        break;
                    }
                default:
                    {
                        bRetVal = false;
                        break;
                    }
            }

            int iFooter = hReader.ReadInt32();
            // A mismatch marks the load as failed but the method still returns normally. The
            // result starts from the base class's result, so either part can make it false.
            if (iFooter != 0x171B62E4)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        // default doesn't change.
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iNumStages = 1;
            m_iNumWordsPerStage = 5;
            m_iMaxTime = 600;
            m_iTimeDiffPerStage = 60;
        }

        #region Get/Set

        public int NumStages
        {
            get { return m_iNumStages; }
            set { m_iNumStages = value; }
        }

        public int NumWordsPerStage
        {
            get { return m_iNumWordsPerStage; }
            set { m_iNumWordsPerStage = value; }
        }

        /// <summary>
        /// MaxTime and TimeDiffPerStage have no setter, so only SetDefaults or LoadFromStream
        /// change them.
        /// </summary>
        public int MaxTime
        {
            get { return m_iMaxTime; }
        }

        public int TimeDiffPerStage
        {
            get { return m_iTimeDiffPerStage; }
        }

        #endregion
    }
}
