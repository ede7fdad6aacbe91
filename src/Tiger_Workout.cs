using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    /// <summary>
    /// A workout of four stages, one game from each category in shuffled order. m_iProgress is the
    /// index of the current stage.
    /// </summary>
    class Tiger_Workout : Tiger_Saveable
    {
        #region Variables
        /// <summary>
        /// These fields form the saved format. Changing them breaks reading saves already written
        /// under version 0.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public TIGER_GAME_TYPE[] m_haeGameTypes;
            public Int32 m_iProgress;
            public Int32 m_iNumScoreRecords;
        }

        protected TIGER_GAME_TYPE[] m_haeGameTypes;
        protected Tiger_Score_Record[] m_haxGameScores;
        protected Int32 m_iProgress = 0;
        #endregion

        #region Methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public Tiger_Workout()
        {
            Int32 iIndex;
            Int32[] ai_GameCatList; // A shuffle array of games for each category.
            Int32 iShuffleTemp;
            Int32 iRandom;
            Random hRNG = new Random();
            // Four stages, filled by casting the values 0 to 3 to categories.
            m_haeGameTypes = new TIGER_GAME_TYPE[4];
            m_haxGameScores = new Tiger_Score_Record[4];

            // Firstly set game types to a shuffled category arrangement.
            ai_GameCatList = new Int32[4];

            for (iIndex = 0; iIndex < ai_GameCatList.Length; iIndex++)
            {
                ai_GameCatList[iIndex] = iIndex;
            }

            for (iIndex = 0; iIndex < ai_GameCatList.Length; iIndex++)
            {
                // Swapping keeps the array a permutation, so each category appears exactly once.
                iRandom = hRNG.Next(0, ai_GameCatList.Length);
                // Swap entries.
                iShuffleTemp = ai_GameCatList[iIndex];
                ai_GameCatList[iIndex] = ai_GameCatList[iRandom];
                ai_GameCatList[iRandom] = iShuffleTemp;
            }

            // Now set each stage to a random member of each category, so we have a balanced workout.
            for (iIndex = 0; iIndex < 4; iIndex++)
            {
                m_haeGameTypes[iIndex]  = GetRandomGameForCat((TIGER_GAME_CATEGORY)ai_GameCatList[iIndex], hRNG);
                m_haxGameScores[iIndex] = null;
            }
        }

        /// <summary>
        /// Progress to next stage.
        /// </summary>
        public void NextStage()
        {
            // There is no bound here. Once progress reaches NumStages, Finished becomes true.
            m_iProgress++;
        }

        public void RecordScore(Tiger_Score_Record hRecord)
        {
            // Stores a copy into the current stage. Precondition: not Finished, otherwise the
            // index is past the array.
            m_haxGameScores[m_iProgress] = new Tiger_Score_Record( hRecord );
        }

        /// <summary>
        /// Stream self to file stream.
        /// </summary>
        /// <returns>True if successful.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            SaveData_V0 hSaveData;
            Boolean bOK = true;
            Int32 iIndex;
            Int32 iNumScoreRecords;

            // Save version number.
            hWriter.Write( 0 );

            // Counts only the leading run of non-null records, so records after the first null are
            // not saved. Scores for stages 0 and 1 give 2.
            iNumScoreRecords = 0;

            if (m_haxGameScores != null)
            {
                for (iIndex = 0; iIndex < m_haxGameScores.Length; iIndex++)
                {
                    if (m_haxGameScores[iIndex] == null)
                    {
                        break;
                    }
                    else
                    {
                        iNumScoreRecords++;
                    }
                }
            }

            hSaveData = new SaveData_V0();

            hSaveData.m_haeGameTypes = m_haeGameTypes;
            hSaveData.m_iNumScoreRecords = iNumScoreRecords;
            hSaveData.m_iProgress = m_iProgress;

            // Stream layout: Int32 version 0, this formatter body, each record through the writer,
            // then a fixed Int32 terminator that LoadFromStream checks.
            hFormatter.Serialize( hStream, hSaveData );

            for (iIndex = 0; iIndex < hSaveData.m_iNumScoreRecords; iIndex++)
            {
                if( !m_haxGameScores[iIndex].SaveToStream( hWriter ) )
                {
                    bOK = false;
                }
            }

            // Write terminator.
            hWriter.Write( 912376914 );

            return bOK;
        }

        /// <summary>
        /// Read self from file stream.
        /// </summary>
        /// <returns>True if successful.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            SaveData_V0 hSaveData;
            Boolean bOK = true;
            Int32 iVersion = 0;
            Int32 iIndex;
            Int32 iTerm;

            // Check version number.
            iVersion = hReader.ReadInt32();
            // An unknown version skips the body, yet the next Int32 is still read as the
            // terminator.
            if (iVersion != 0)
            {
                bOK = false;
            }
            else
            {
                hSaveData = (SaveData_V0) hFormatter.Deserialize(hStream);

                // Game types come from the save, so NumStages follows the saved array length.
                // There are always four score slots.
                m_haeGameTypes      = hSaveData.m_haeGameTypes;
                m_iProgress         = hSaveData.m_iProgress;

                m_haxGameScores = new Tiger_Score_Record[ 4 ];

                for (iIndex = 0; iIndex < 4; iIndex++)
                {
                    m_haxGameScores[iIndex] = null;
                }

                if (hSaveData.m_iNumScoreRecords != 0)
                {
                    // The count comes from the stream; more than four throws
                    // IndexOutOfRangeException.
                    for (iIndex = 0; iIndex < hSaveData.m_iNumScoreRecords; iIndex++)
                    {
                        m_haxGameScores[iIndex] = new Tiger_Score_Record();

                        if (!m_haxGameScores[iIndex].LoadFromStream(hReader))
                        {
                            bOK = false;
                        }
                    }
                }
            }

            // Check terminator.
            iTerm = hReader.ReadInt32();
            // A wrong terminator only makes the result false. Fields already loaded are kept.
            if (iTerm != 912376914)
            {
                bOK = false;
            }

            return bOK;            
        }

        /// <summary>
        /// Get hight score for specified stage of workout.
        /// </summary>
        /// <param name="iStage">The stage of the workout to get.</param>
        /// <returns>The high score, or null if not yet set.</returns>
        public Tiger_Score_Record GetScoreRecord(Int32 iStage)
        {
            // Null for stages not yet played.
            return m_haxGameScores[iStage];
        }

        /// <summary>
        /// Get game type for specified stage.
        /// </summary>
        /// <returns>The game type.</returns>
        public TIGER_GAME_TYPE GetGameType(Int32 iStage)
        {
            return m_haeGameTypes[iStage];
        }

        /// <summary>
        /// Get game category for specified stage.
        /// </summary>
        /// <returns>The game category.</returns>
        public TIGER_GAME_CATEGORY GetGameCategory(Int32 iStage)
        {
            return Tiger_Game_System.GetCatForType(m_haeGameTypes[iStage]);
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Get current game type.
        /// </summary>
        /// <returns>The game type.</returns>
        public TIGER_GAME_TYPE CurrentGameType
        {
            get
            {
                // Finished guards the index: past the last stage, TYPE_NONE is returned.
                if( !this.Finished )
                {
                    return m_haeGameTypes[m_iProgress];
                }
                else
                {
                    return TIGER_GAME_TYPE.TYPE_NONE;
                }
            }
        }

        /// <summary>
        /// Get current game category.
        /// </summary>
        /// <returns>The game category.</returns>
        public TIGER_GAME_CATEGORY CurrentGameCategory
        {
            get
            {
                if( !this.Finished )
                {
                    return GetGameCategory(m_iProgress);
                }
                else
                {
                    return TIGER_GAME_CATEGORY.CAT_NONE;
                }
            }
        }

        /// <summary>
        /// return number of workout stages.
        /// </summary>
        /// <returns>The number of stages.</returns>
        public Int32 NumStages
        {
            get
            {
                return m_haeGameTypes.Length;
            }
        }

        /// <summary>
        /// return Whether workout is finished or not.
        /// </summary>
        /// <returns>True if finished.</returns>
        public Boolean Finished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // With four stages, a progress of 4 or more means finished.
                return m_iProgress >= m_haeGameTypes.Length;
            }
        }
        #endregion


        /// <summary>
        /// Return the type of a random game for the specified category.
        /// </summary>
        /// <param name="eCat">The cateogory to pick from.</param>
        /// <param name="hRNG">Random number generator to use.</param>
        /// <returns>The type of a random game for the given category.</returns>
        public static TIGER_GAME_TYPE GetRandomGameForCat(TIGER_GAME_CATEGORY eCat, Random hRNG)
        {
            TIGER_GAME_TYPE[] ae_GameTypeList = GetTypeListForCat(eCat);
            TIGER_GAME_TYPE eGameChoice;

            // The upper bound of Next is exclusive, so every list index can be chosen. An empty
            // list gives Next(0, 0) == 0, and the index throws.
            eGameChoice = ae_GameTypeList[ hRNG.Next( 0, ae_GameTypeList.Length ) ];

            return eGameChoice;
        }

        /// <summary>
        /// Get all game types in the above category.
        /// </summary>
        /// <param name="eCat">The category in question.</param>
        /// <returns>An array of all game types in the category.</returns>
        public static TIGER_GAME_TYPE[] GetTypeListForCat(TIGER_GAME_CATEGORY eCat)
        {
            Int32 iNumTypes = 0;
            Int32 iIndex;
            TIGER_GAME_TYPE[] ae_Ret;

            // First count how many in the category.
            for (iIndex = 0; iIndex < (Int32)TIGER_GAME_TYPE.NUM_TYPES; iIndex++)
            {
                // TGT_BALLS is never offered in a workout. The counting pass sizes the array
                // exactly, so both passes must apply the same filter.
                if ((TIGER_GAME_TYPE)iIndex != TIGER_GAME_TYPE.TGT_BALLS)
                {
                    if (Tiger_Game_System.GetCatForType((TIGER_GAME_TYPE)iIndex) == eCat)
                    {
                        iNumTypes++;
                    }
                }
            }

            // Allocate memory.
            ae_Ret = new TIGER_GAME_TYPE[iNumTypes];

            // Now fill in the list.
            iNumTypes = 0;

            // Same filter as the counting pass. If the two differ, the array size and the fill
            // disagree.
            for (iIndex = 0; iIndex < (Int32)TIGER_GAME_TYPE.NUM_TYPES; iIndex++)
            {
                TIGER_GAME_TYPE eType = (TIGER_GAME_TYPE)iIndex;

                if (eType != TIGER_GAME_TYPE.TGT_BALLS)
                {
                    if (Tiger_Game_System.GetCatForType(eType) == eCat)
                    {
                        ae_Ret[iNumTypes] = eType;
                        iNumTypes++;
                    }
                }
            }

            // Return.
            return ae_Ret;
        }
    }
}
