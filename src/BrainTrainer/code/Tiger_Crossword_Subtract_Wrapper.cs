/*
 * Pairs a word-index list with a banned-index list so the pair can act as a hash key. Equality
 * calls IndexList.Equals on both parts, and the hash code XORs their two hashes, so swapping the
 * parts leaves the hash code unchanged.
 */
using System;

namespace BrainTrainer
{
    class Tiger_Crossword_Subtract_Wrapper
    {
        public Tiger_Crossword_Subtract_Wrapper(Tiger_Crossword_IndexList hParent, Tiger_Crossword_IndexList hBanned)
        {
            m_hParent = hParent;
            m_hBanned = hBanned;
        }

        public override bool Equals(object hEq)
        {
            Tiger_Crossword_Subtract_Wrapper hOther = (Tiger_Crossword_Subtract_Wrapper)hEq;
            bool bRetVal = (hOther.m_hBanned.Equals(m_hBanned) && hOther.m_hParent.Equals(m_hParent));
            return bRetVal;
        }

        public override int GetHashCode()
        {
            int iRetVal = (int) (m_hParent.Hash ^ m_hBanned.Hash);
            return iRetVal;
        }

        protected Tiger_Crossword_IndexList m_hParent;
        protected Tiger_Crossword_IndexList m_hBanned;
    }
}
