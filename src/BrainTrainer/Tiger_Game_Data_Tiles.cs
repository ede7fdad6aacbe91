/*
 * Holds the settings for the tiles game: a grid width, a grid height and a number of edge types.
 * SaveToStream appends a version number, one serialized SaveData_V0 object and a fixed footer
 * after the base class's data. LoadFromStream reads them back in the same order and returns false
 * on an unknown version or a footer mismatch.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Game_Data_Tiles : Tiger_Game_Data
    {
        protected int m_iSizeX;
        protected int m_iSizeY;
        protected int m_iNumEdgeTypes;

        /// <summary>
        /// Version 0 stream layout, decoded by LoadFromStream's case 0.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public int m_iSizeX;
            public int m_iSizeY;
            public int m_iNumEdgeTypes;
        }

        public Tiger_Game_Data_Tiles(TIGER_GAME_TYPE eType) : base(eType) { }

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version tag read first by LoadFromStream.
            hWriter.Write((int)0);
            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_iNumEdgeTypes = this.m_iNumEdgeTypes;
            hSaveData.m_iSizeX = this.m_iSizeX;
            hSaveData.m_iSizeY = this.m_iSizeY;
            hFormatter.Serialize(hStream, hSaveData);

            // Footer that LoadFromStream checks against the same constant.
            hWriter.Write((int)0x180AD1FD);

            return bRetVal;
        }

        public override bool LoadFromStream(System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

            int iVersion = hReader.ReadInt32();
            // Any version but 0 leaves the three fields unchanged and makes the result false.
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        this.m_iNumEdgeTypes = hSaveData.m_iNumEdgeTypes;
                        this.m_iSizeX = hSaveData.m_iSizeX;
                        this.m_iSizeY = hSaveData.m_iSizeY;
                        break;
                    }
                default:
                    {
                        bRetVal = false;
                        break;
                    }
            }

            int iFooter = hReader.ReadInt32();
            // A mismatched footer makes the result false while the method still returns normally.
            if (iFooter != 0x180AD1FD)
            {
                bRetVal = false;
            }
            
            return bRetVal;
        }

        // default doesn't change.
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iSizeX = 4;
            m_iSizeY = 4;
            m_iNumEdgeTypes = 4;
        }

        #region Get/Set

        /// <summary>
        /// The setters accept any value without checks.
        /// </summary>
        public int SizeX
        {
            get { return m_iSizeX; }
            set { m_iSizeX = value; }
        }

        public int SizeY
        {
            get { return m_iSizeY; }
            set { m_iSizeY = value; }
        }

        public int NumEdgeTypes
        {
            get { return m_iNumEdgeTypes; }
            set { m_iNumEdgeTypes = value; }
        }

        #endregion
    }
}
