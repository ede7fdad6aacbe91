/*
 * Keeps one settings page per game type, indexed by the type's enum value, together with the
 * workout level and a stage counter. Construction builds every page and resets them to level none
 * at stage 1. Saving writes a version, a record with level, page count and stage, then each page
 * in index order and a trailing marker. Loading rebuilds the page array from that layout. The
 * typed getters cast the page at a fixed index to its specific class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace BrainTrainer
{
    internal class Tiger_Game_Options
        : Tiger_Saveable
    {
        /// <summary>
        /// Length TGT_MAX, where slot i holds the page created for game type i; every lookup here
        /// indexes by enum value.
        /// </summary>
        protected Tiger_Game_Data[] haxGamePages;
        protected Int32 m_iStage;
        protected TIGER_WORKOUT_LEVEL m_eLevel;

        public Tiger_Game_Options()
        {
            haxGamePages = new Tiger_Game_Data[(int)TIGER_GAME_TYPE.TGT_MAX];

            for (int i = 0; i < (int)TIGER_GAME_TYPE.TGT_MAX; i++)
            {
                // Pages are created at level none, and ResetData below then applies the level
                // defaults.
                haxGamePages[i] = Tiger_Game_Data.Create((TIGER_GAME_TYPE)i, TIGER_WORKOUT_LEVEL.TWLV_NONE);
            }

            ResetData(TIGER_WORKOUT_LEVEL.TWLV_NONE);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Turns false if any page fails, but every page is still written so the stream layout
            // stays complete.
            bool bRet = true;

            int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 pData = new SaveData_V0();
            pData.m_eLevel = m_eLevel;
            
            if(haxGamePages != null)
            {
                pData.m_iNumGamePages = haxGamePages.Length;
            }
            else
            {
                // With no page array the count is 0, so no pages follow the record.
                pData.m_iNumGamePages = 0;
            }
            
            pData.m_iStage = m_iStage;

            hFormatter.Serialize(hStream, pData);

            // Pages go out in index order, and LoadFromStream recreates slot i as type i, so this
            // order must not change.
            for (Int32 i = 0; i < pData.m_iNumGamePages; i++)
            {
                if (haxGamePages[i].SaveToStream(hStream, hWriter, hFormatter) == false)
                {
                    bRet = false;
                }
            }

            int iMarker = 1681483107;
            hWriter.Write(iMarker);

            return bRet;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bRet = true;

            int iVersion = hReader.ReadInt32();

            // On an unknown version nothing is deserialized and the existing pages are left as
            // they were; only the marker is read.
            if (iVersion != 0)
            {
                bRet = false;
            }
            else
            {
                SaveData_V0 pData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_eLevel = pData.m_eLevel;
                m_iStage = pData.m_iStage;

                if (haxGamePages != null)
                {
                    haxGamePages = null;
                }

                // The count must be between 1 and TGT_MAX. With a count of 5, pages 0 to 4 are
                // read from the stream and pages 5 to TGT_MAX - 1 keep the defaults from
                // CreateDefaultPages.
                if (pData.m_iNumGamePages <= (Int32)TIGER_GAME_TYPE.TGT_MAX && pData.m_iNumGamePages > 0)
                {
                    // This runs after m_eLevel is loaded, so the default pages use the saved
                    // level.
                    CreateDefaultPages();

                    for (Int32 i = 0; i < pData.m_iNumGamePages; i++)
                    {
                        // Each slot is rebuilt as a fresh page of its own type before its saved
                        // data is read.
                        haxGamePages[i] = Tiger_Game_Data.Create((TIGER_GAME_TYPE)i, TIGER_WORKOUT_LEVEL.TWLV_NONE);

                        if (haxGamePages[i].LoadFromStream(hStream, hReader, hFormatter) == false)
                        {
                            bRet = false;
                        }
                    }
                }
                else
                {
                    // An invalid count leaves default pages and reads no page data, so the marker
                    // is read straight after the record.
                    CreateDefaultPages();
                    bRet = false;
                }
            }

            int iMarker = hReader.ReadInt32();

            if (iMarker != 1681483107)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Replaces the whole page array and applies defaults for the current m_eLevel to each
        /// page.
        /// </summary>
        private void CreateDefaultPages()
        {
            haxGamePages = new Tiger_Game_Data[(int)TIGER_GAME_TYPE.TGT_MAX];

            for (int i = 0; i < (int)TIGER_GAME_TYPE.TGT_MAX; i++)
            {
                haxGamePages[i] = Tiger_Game_Data.Create((TIGER_GAME_TYPE)i, TIGER_WORKOUT_LEVEL.TWLV_NONE);
                haxGamePages[i].SetDefaults(m_eLevel);
            }
        }

        /// <summary>
        /// Needs a full page array, because it touches every slot from 0 to TGT_MAX - 1. The stage
        /// counter restarts at 1.
        /// </summary>
        public void ResetData(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_eLevel = eLevel;
            m_iStage = 1;

            for (Int32 i = 0; i < (Int32)TIGER_GAME_TYPE.TGT_MAX; i++)
            {
                haxGamePages[i].SetDefaults(eLevel);
            }
        }

        /// <summary>
        /// The shared counter is raised before the page is told, so the first call after ResetData
        /// passes 2.
        /// </summary>
        public void NewStage(TIGER_GAME_TYPE eType)
        {
            m_iStage++;

            haxGamePages[(int)eType].NewStage(m_iStage);
        }

        public Int32 Stage
        {
            get
            {
                return m_iStage;
            }
        }

        /// <summary>
        /// There is no range check, so a value outside 0 to TGT_MAX - 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Tiger_Game_Data GetOptionsForType(TIGER_GAME_TYPE eType)
        {
            return haxGamePages[(int)eType];
        }

        /// <summary>
        /// Each typed getter casts the fixed slot, and the cast throws InvalidCastException if that
        /// slot holds another page class.
        /// </summary>
        public Tiger_Game_Data_Wordsearch Wordsearch
        {
            get
            {
                return (Tiger_Game_Data_Wordsearch)haxGamePages[(int)TIGER_GAME_TYPE.TGT_WORDSEARCH];
            }
        }

        public Tiger_Game_Data_Memory_Cards MemoryCards
        {
            get
            {
                return (Tiger_Game_Data_Memory_Cards)haxGamePages[(int)TIGER_GAME_TYPE.TGT_MEMORYCARDS];
            }
        }

        public Tiger_Game_Data_NPuzzle NPuzzle
        {
            get
            {
                return (Tiger_Game_Data_NPuzzle)haxGamePages[(int)TIGER_GAME_TYPE.TGT_NPUZZLE];
            }
        }

        public Tiger_Game_Data_Jigsaw Jigsaw
        {
            get
            {
                return (Tiger_Game_Data_Jigsaw)haxGamePages[(int)TIGER_GAME_TYPE.TGT_JIGSAW];
            }
        }

        public Tiger_Game_Data_Balls Balls
        {
            get
            {
                return (Tiger_Game_Data_Balls)haxGamePages[(int)TIGER_GAME_TYPE.TGT_BALLS];
            }
        }

        public Tiger_Game_Data_Memory_Words MemoryWords
        {
            get
            {
                return (Tiger_Game_Data_Memory_Words)haxGamePages[(int)TIGER_GAME_TYPE.TGT_MEMORYWORDS];
            }
        }

        public Tiger_Game_Data_Nominoes Nominoes
        {
            get
            {
                return (Tiger_Game_Data_Nominoes)haxGamePages[(int)TIGER_GAME_TYPE.TGT_NOMINOES];
            }
        }

        public Tiger_Game_Data_Tiles Tiles
        {
            get
            {
                return (Tiger_Game_Data_Tiles)haxGamePages[(int)TIGER_GAME_TYPE.TGT_TILES];
            }
        }

        public Tiger_Game_Data_Anagrams Anagrams
        {
            get
            {
                return (Tiger_Game_Data_Anagrams)haxGamePages[(int)TIGER_GAME_TYPE.TGT_ANAGRAMS];
            }
        }

        public Tiger_Game_Data_Magic Magic
        {
            get
            {
                return (Tiger_Game_Data_Magic)haxGamePages[(int)TIGER_GAME_TYPE.TGT_MAGIC];
            }
        }

        public Tiger_Game_Data_Cows Cows
        {
            get
            {
                return (Tiger_Game_Data_Cows)haxGamePages[(int)TIGER_GAME_TYPE.TGT_COWSANDBULLS];
            }
        }

        public Tiger_Game_Data_Tilt_Maze TiltMaze
        {
            get
            {
                return (Tiger_Game_Data_Tilt_Maze)haxGamePages[(int)TIGER_GAME_TYPE.TGT_TILTMAZE];
            }
        }

        public Tiger_Game_Data_Calculation Calculation
        {
            get
            {
                return (Tiger_Game_Data_Calculation)haxGamePages[(int)TIGER_GAME_TYPE.TGT_CALCULATION];
            }
        }

        public Tiger_Game_Data_Animals Animals
        {
            get
            {
                return (Tiger_Game_Data_Animals)haxGamePages[(int)TIGER_GAME_TYPE.TGT_ANIMALS];
            }
        }

        public Tiger_Game_Data_Codewords Codewords
        {
            get
            {
                return (Tiger_Game_Data_Codewords)haxGamePages[(int)TIGER_GAME_TYPE.TGT_CODEWORDS];
            }
        }

        /// <summary>
        /// The record written after the version number, followed in the stream by that many page
        /// blocks.
        /// </summary>
        [Serializable()]
        private class SaveData_V0
        {
            public SaveData_V0()
            {
            }

            public int m_iNumGamePages;
            public int m_iStage;
            public TIGER_WORKOUT_LEVEL m_eLevel;
        }
    }
}
