/*
 * Stores one clue's placement as a start, a length and a grid direction, set once in the
 * constructor and exposed read-only; the type is marked serializable.
 */
using System;

namespace BrainTrainer
{
    [Serializable]
    class Tiger_Crossword_Clue_Ref
    {
        public Tiger_Crossword_Clue_Ref(int iStart, int iLength, TIGER_GRID_DIRECTION eDirection)
        {
            m_iStart = iStart;
            m_iLength = iLength;
            m_eDirection = eDirection;
        }

        public int Start { get { return m_iStart; } }
        public int Length { get { return m_iLength; } }
        public TIGER_GRID_DIRECTION Direction { get { return m_eDirection; } }

        protected int m_iStart;
        protected int m_iLength;
        protected TIGER_GRID_DIRECTION m_eDirection;
    }
}
