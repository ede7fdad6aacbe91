/*
 * Stores the codewords puzzle's grid side length and clue count, which are set by workout level or
 * by SetSize. Saving writes the base data, a version number, a serialized record and a trailing
 * marker. Loading reads them back in the same order. Version 0 records carry only the size, and
 * version 1 adds the clue count. Any version mismatch or wrong marker makes the load return false.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace BrainTrainer
{
    internal class Tiger_Game_Data_Codewords
        : Tiger_Game_Data
    {
        protected int m_iSize;
        protected int m_iClues;

        public Tiger_Game_Data_Codewords(TIGER_GAME_TYPE eType)
            : base(eType)
        {
            // Tells the shared base data that this game accepts a size.
            m_bSizeable = true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bRet = base.SaveToStream(hStream, hWriter, hFormatter);

            int iVersion = 1;
            // The version goes first so that LoadFromStream knows which record class to
            // deserialize. Adding a field means a new record class, a higher number here and a new
            // case in LoadFromStream.
            hWriter.Write(iVersion);

            SaveData_V1 pData = new SaveData_V1();
            pData.m_iSize = m_iSize;
            pData.m_iClues = m_iClues;
            hFormatter.Serialize(hStream, pData);
            // Written after the record and compared on load to detect a stream that is out of step
            // or cut short.
            Int32 iMarker = 33707648;
            hWriter.Write(iMarker);

            return bRet;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // The base result is kept, and any later failure only turns it to false; reading
            // continues so the marker is still consumed.
            bool bRet = base.LoadFromStream(hStream, hReader, hFormatter);
            int iVersion = hReader.ReadInt32();

            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 pData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        m_iSize = pData.m_iSize;
                        // Version 0 records had no clue count, so it defaults to 0.
                        m_iClues = 0;
                    }
                    break;

                case 1:
                    {
                        SaveData_V1 pData = (SaveData_V1)hFormatter.Deserialize(hStream);
                        m_iSize = pData.m_iSize;
                        m_iClues = pData.m_iClues;
                    }
                    break;

                default:
                    bRet = false;
                    break;
            }

            // The marker is read even when the version was unknown.
            Int32 iMarker = hReader.ReadInt32();

            if (iMarker != 33707648)
            {
                bRet = false;
            }

            return bRet;
        }

        public override void SetSize(Int32 iX, Int32 iY)
        {
            m_iSize = iX; //pas iY die gebruiken we niet
        }

        /// <summary>
        /// Beginner gives 4 clues and GetValidSizes()[0].m_iX = 13. Medium gives 3 clues and size
        /// 15. Expert and none give 2 clues and size 15. Any other level leaves both fields
        /// unchanged.
        /// </summary>
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            switch (eLevel)
            {
                case TIGER_WORKOUT_LEVEL.TWLV_BEGINNER:
                    {
                        m_iClues = 4;
                        m_iSize = GetValidSizes()[0].m_iX;
                    }
                    break;

                case TIGER_WORKOUT_LEVEL.TWLV_MEDIUM:
                    {
                        m_iClues = 3;
                        m_iSize = GetValidSizes()[1].m_iX;
                    }
                    break;

                case TIGER_WORKOUT_LEVEL.TWLV_EXPERT:
                case TIGER_WORKOUT_LEVEL.TWLV_NONE:
                    {
                        m_iClues = 2;
                        m_iSize = GetValidSizes()[1].m_iX;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a new array on each call. SetDefaults depends on the order: index 0 is the 13×13
        /// grid and index 1 is the 15×15 grid.
        /// </summary>
        public override Tiger_Game_Size[] GetValidSizes()
        {
            Tiger_Game_Size[] hSizes = new Tiger_Game_Size[2];

            hSizes[0] = new Tiger_Game_Size(13, 13);
            hSizes[1] = new Tiger_Game_Size(15, 15);

            return hSizes;
        }

        public int Size
        {
            get
            {
                return m_iSize;
            }
        }

        public int Clues
        {
            get
            {
                return m_iClues;
            }
        }

        /// <summary>
        /// The record layout for version-0 streams, kept so older data still deserializes.
        /// </summary>
        [Serializable()]
        private class SaveData_V0
        {
            public int m_iSize;
        }

        /// <summary>
        /// The current record layout written by SaveToStream.
        /// </summary>
        [Serializable()]
        private class SaveData_V1
        {
            public int m_iSize;
            public int m_iClues;
        }
    };
}
