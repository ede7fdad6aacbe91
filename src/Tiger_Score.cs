/*
 * Holds a score, its bonus and a game status together as one struct, so each copy carries its own
 * values.
 */
using System;

namespace BrainTrainer
{
    struct Tiger_Score
    {
        #region Variables
        public Int32            m_iScore;
        public Int32            m_iBonus;
        public TIGER_SCORE_GAME_STATUS m_eStatus;
        #endregion

        #region Methods
        /// <summary>
        /// Stores all three arguments as given, with no range or enum check.
        /// </summary>
        public Tiger_Score(Int32 iScore, Int32 iBonus, TIGER_SCORE_GAME_STATUS eStatus)
        {
            m_iScore = iScore;
            m_iBonus = iBonus;
            m_eStatus = eStatus;
        }
        #endregion
    }
}
