/*
 * Splits one tab-separated line into fields, blanking any field that starts with "//". It can also
 * remove the difficulty column, keeping its number as Difficulty. An entry is empty when every
 * field was commented out; then it holds no fields, GetField returns null and NumFields is 0.
 */
namespace BrainTrainer
{
    using System;

    class Tiger_Data_File_Entry
    {
        protected string[] m_haxFields;
        protected Int32 m_iDifficulty;
        protected bool m_bEmpty;

        public Tiger_Data_File_Entry(Int32 iDifficultyField, string hxLine)
        {
            m_iDifficulty = -1;
            m_bEmpty = true;
            string[] haxFields;
            haxFields = hxLine.Split(new char[] { '\t' });
            string[] haxTrimmedFields;

            haxTrimmedFields = new string[haxFields.Length];
            for (int j = 0; j < haxFields.Length; j++)
            {
                if (!haxFields[j].StartsWith("//"))
                {
                    haxTrimmedFields.SetValue(haxFields[j], j);
                    m_bEmpty = false;
                }
                else
                {
                    haxTrimmedFields.SetValue("", j);
                }
            }


            // The difficulty column is removed only when its index is above 0 and inside the line;
            // otherwise all fields are kept and Difficulty stays -1. For "cat\t3\tdog" with column
            // 1, the fields become ["cat","dog"] and Difficulty becomes 3.
            if (m_bEmpty)
            {
                m_haxFields = null;
            }
            else if (iDifficultyField > 0 && haxTrimmedFields.Length > iDifficultyField)
            {
                m_haxFields = new string[haxTrimmedFields.Length - 1];
                for(int i = 0, j = 0 ; i < haxTrimmedFields.Length ; i++)
                {
                    if (i != iDifficultyField)
                    {
                        m_haxFields.SetValue(haxTrimmedFields[i], j++);
                    }
                    else
                    {
                        // A blank, commented-out or non-numeric difficulty cell gives -1, since
                        // TryParse leaves 0 on failure.
                        if (!Int32.TryParse(haxTrimmedFields[i], out m_iDifficulty))
                        {
                            m_iDifficulty = -1;
                        }
                    }
                }
            }
            else
            {
                m_haxFields = new string[haxTrimmedFields.Length];
                Array.Copy(haxTrimmedFields, m_haxFields, haxTrimmedFields.Length);
            }

        }

        public bool IsEmpty()
        {
            return m_bEmpty;
        }

        public string GetField(int iIndex)
        {
            if(m_bEmpty)
            {
                return null;
            }

            // An index at or past NumFields throws.
            return m_haxFields[iIndex];
        }

        public int Difficulty
        {
            get
            {
                return m_iDifficulty;
            }
        }

        public int NumFields
        {
            get
            {
                if (m_bEmpty)
                {
                    return 0;
                }

                return m_haxFields.Length;
            }
        }
    }
}
