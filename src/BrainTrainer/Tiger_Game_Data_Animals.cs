/*
 * Holds the settings for the animal-sound game: a maximum, minimum and delta time, a count of
 * sounds per change, an animal count and the sound given to each animal. SaveToStream appends,
 * after the base class's data, a version number, one serialized SaveData_V0 object and a fixed
 * footer. LoadFromStream reads them back in the same order and returns false on an unknown version
 * or a footer mismatch. SetDefaults fills every field, and GetSound indexes the sound array
 * directly.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Animals : Tiger_Game_Data
    {
        protected int m_iMaxTime;
        protected int m_iMinTime;
        protected int m_iDeltaTime;
        protected int m_iNumSoundsPerChange;
        protected int m_iNumAnimals;
        /// <summary>
        /// One entry per animal, read by GetSound. SetDefaults fills four entries to match its
        /// m_iNumAnimals of 4.
        /// </summary>
        protected TIGER_SOUND_TYPE[] m_haeAnimalSounds;
 
        /// <summary>
        /// Version 0 stream layout. The sound array is serialized inside this one object together
        /// with the scalar fields.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iMaxTime;
            public int m_iMinTime;
            public int m_iDeltaTime;
            public int m_iNumSoundsPerChange;
            public int m_iNumAnimals;
            public TIGER_SOUND_TYPE[] m_haeAnimalSounds;
        }

        public Tiger_Game_Data_Animals(TIGER_GAME_TYPE eType) : base(eType) { }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag that LoadFromStream reads before deserializing, to pick the matching
            // snapshot type.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_haeAnimalSounds = this.m_haeAnimalSounds;
            hSaveData.m_iDeltaTime = this.m_iDeltaTime;
            hSaveData.m_iMaxTime = this.m_iMaxTime;
            hSaveData.m_iMinTime = this.m_iMinTime;
            hSaveData.m_iNumAnimals = this.m_iNumAnimals;
            hSaveData.m_iNumSoundsPerChange = this.m_iNumSoundsPerChange;
            hFormatter.Serialize(hStream, hSaveData);

            // Fixed footer that LoadFromStream checks against the same constant after the object.
            hWriter.Write((int)0x5F1D00BE);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Only version 0 is decoded. Any other value leaves every field unchanged and makes
            // the result false.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_haeAnimalSounds = hSaveData.m_haeAnimalSounds;
                        this.m_iDeltaTime = hSaveData.m_iDeltaTime;
                        this.m_iMaxTime = hSaveData.m_iMaxTime;
                        this.m_iMinTime = hSaveData.m_iMinTime;
                        this.m_iNumAnimals = hSaveData.m_iNumAnimals;
                        this.m_iNumSoundsPerChange = hSaveData.m_iNumSoundsPerChange;
                        break;
                    }
                default:
                    {
                        bRetVal = false;
                        break;
                    }
            }

            int iFooter = hReader.ReadInt32();
            // A footer that differs from the one SaveToStream writes turns the result false, even
            // when the version and object were read.
            if (iFooter != 0x5F1D00BE)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        // default doesn't change.
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iMaxTime = 1000;
            m_iMinTime = 500;
            m_iDeltaTime = 75;
            m_iNumSoundsPerChange = 1;

            m_iNumAnimals = 4;
            m_haeAnimalSounds = new TIGER_SOUND_TYPE[] { TIGER_SOUND_TYPE.OSTRICH01, TIGER_SOUND_TYPE.PARROT01, TIGER_SOUND_TYPE.RHINO01, TIGER_SOUND_TYPE.TREE_FROG_01 };
        }

        #region Get/Set

        /// <summary>
        /// These values have no setters, so only SetDefaults or LoadFromStream change them.
        /// </summary>
        public int MaxTime
        {
            get { return m_iMaxTime; }
        }

        public int MinTime
        {
            get { return m_iMinTime; }
        }

        public int DeltaTime
        {
            get { return m_iDeltaTime; }
        }

        public int NumSoundsPerChange
        {
            get { return m_iNumSoundsPerChange; }
        }

        public int NumAnimals
        {
            get { return m_iNumAnimals; }
        }

        /// <summary>
        /// iAnimal is a zero-based index into the sound array. With the defaults, valid values are
        /// 0 to 3. An index at or past the array's length throws IndexOutOfRangeException.
        /// </summary>
        public TIGER_SOUND_TYPE GetSound(int iAnimal)
        {
            return m_haeAnimalSounds[iAnimal];
        }

        #endregion
    }
}
