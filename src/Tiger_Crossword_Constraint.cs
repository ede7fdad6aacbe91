/*
 * Describes a word pattern in which '_' matches any character and every other character must match
 * exactly. Value equality lets a pattern key a hash table. Init computes the hash from the
 * characters and marks the pattern completed when it has no '_'.
 */
namespace BrainTrainer
{
    class Tiger_Crossword_Constraint
    {
        public Tiger_Crossword_Constraint(char[] hasChars)
        {
            m_hString = new string(hasChars);
            Init();
        }

        public Tiger_Crossword_Constraint(string hString)
        {
            m_hString = hString;
            Init();
        }

        protected string m_hString;
        protected bool m_bCompleted;
        protected uint m_uHash;

        /// <summary>
        /// Example: C_T accepts CAT but rejects CAB and COAT. The comparison is case-sensitive, so
        /// letters must be uppercase to match the uppercased word list.
        /// </summary>
        public bool Satisfies(string hTest)
        {
            bool bRetVal = false;

            if (hTest.Length != m_hString.Length)
                return false;
            
            int iCount = 0;
            for(int i=0; i<m_hString.Length; i++)
            {
                if(m_hString[i] == '_' || m_hString[i] == hTest[i])
                    bRetVal = true;
                else
                    iCount++;
            }

            if (iCount == 0)
                return true;

            return false;
        }

        public bool Completed
        {
            get { return m_bCompleted; }
        }

        public int Length
        {
            get { return m_hString.Length; }
        }

        public override bool Equals(object hEq)
        {
            bool bRetVal = false;

            Tiger_Crossword_Constraint chEq = (Tiger_Crossword_Constraint)hEq;

            if (string.Compare(chEq.m_hString, m_hString) == 0)
                bRetVal = true;

            return bRetVal;
        }

        public override int GetHashCode()
        {
            int iRetVal = (int) m_uHash;
            return iRetVal;
        }

        /// <summary>
        /// Seeds the hash at 17265963 and folds in each character with the same multiply-add that
        /// IndexList uses, so identical strings give identical hashes.
        /// </summary>
        protected void Init()
        {
            m_bCompleted = true;
            m_uHash = 17265963;
            for (int i = 0; i < m_hString.Length; ++i)
            {
                m_uHash = m_uHash * 2654435761 + m_hString[i];
                if(m_hString[i] == '_')
                    m_bCompleted = false;
            }
        }
    }
}
