/*
 * Keeps a list of words for exact, prefix and wildcard lookup and turns it into a letter-adjacency
 * model. Words are appended unsorted. Exact and prefix lookups first sort the counted part of the
 * list whenever a word was added since the last sort, so that binary search can run. Queries hold
 * the lowercased pattern in a field while they run and clear it afterwards. The list, count,
 * capacity and sorted flag are saved to and restored from a stream between a version number and an
 * end marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    #region Comparers

    /// <summary>
    /// Prefix ordering: space, dot and hyphen are removed from both strings. The first argument,
    /// the list element as List.BinarySearch passes it, is then cut to the length of the pattern,
    /// so an element whose cleaned form starts with the pattern compares as 0. Example: "ice-cream"
    /// becomes "icecream", is cut to "ice" and equals pattern "ice".
    /// </summary>
    class Tiger_PreString_Comparer<T> : IComparer<T>
    {
        public virtual int Compare(T hxComp1, T hxComp2)
        {
            string hxX = ((string)(object)hxComp1).Replace(" ", "").Replace(".", "").Replace("-", "");
            string hxY = ((string)(object)hxComp2).Replace(" ", "").Replace(".", "").Replace("-", "");

            int iLength;
            if (hxX.Length < hxY.Length)
                iLength = hxX.Length;
            else
                iLength = hxY.Length;

            int iResult;
            int result = string.Compare(hxX.Substring(0, iLength).ToLower(), hxY.ToLower());

            // An element shorter than the pattern never compares as a match.
            if (result == 0 && iLength < hxY.Length)
                iResult = -1;
            else
                iResult = result;

            return iResult;
        }
    }

    /// <summary>
    /// Ordering for Sort and for exact lookup that ignores separators. Characters other than space,
    /// dot and hyphen are copied to the front of a buffer the size of the input, and the buffers
    /// are compared lowercased with the current culture. Sorting and searching with this one
    /// comparer keeps the binary search consistent with the list order.
    /// </summary>
    class Tiger_NoSpace_Comparer<T> : IComparer<T>
    {
        #region IComparer<T> Members

        public virtual int Compare(T hxComp1, T hxComp2)
        {
            string hxX = (string)(object)hxComp1;
            string hxY = (string)(object)hxComp2;

            char[] hsX;
            char[] hsY;
            char[] hsSpacelessX;
            char[] hsSpacelessY;
            int i, j; // iterators
            int x, y; // string lengths
            x = hxX.Length;
            y = hxY.Length;

            hsX = hxX.ToCharArray();
            hsY = hxY.ToCharArray();

            // convert input strings to spaceless character arrays
            hsSpacelessX = new char[x];
            i = 0;
            for (j = 0; j < x; j++)
            {
                if (hsX[j] != (char)' ' && hsX[j] != (char)'.' && hsX[j] != (char)'-')
                {
                    hsSpacelessX[i] = hsX[j];
                    i++;
                }
            }

            hsSpacelessY = new char[y];
            i = 0;
            for (j = 0; j < y; j++)
            {
                if (hsY[j] != (char)' ' && hsY[j] != (char)'.' && hsY[j] != (char)'-')
                {
                    hsSpacelessY[i] = hsY[j];
                    i++;
                }
            }

            // compare spaceless arrays
            int iResult;
            iResult = string.Compare(new string(hsSpacelessX).ToLower(), new string(hsSpacelessY).ToLower());

            return iResult;
        }

        #endregion
    }

    #endregion

    class Tiger_Dictionary : Tiger_Saveable
    {
        /// <summary>
        /// Only the first m_iWords entries are sorted and searched.
        /// </summary>
        protected List<string> m_hlxWordList;
        protected int m_iGuideSize;
        protected int m_iWords;
        /// <summary>
        /// Cleared by AddWord; lookups sort while it is false.
        /// </summary>
        protected bool m_bSorted;
        /// <summary>
        /// Lowercased pattern of the running query, read by PatternMatch and by the search lambda.
        /// </summary>
        protected string m_hxPattern;
        /// <summary>
        /// Pattern characters that PatternMatch tests position by position.
        /// </summary>
        protected char[] m_hawCharArray;

        /// <summary>
        /// iGuideSize only sets the starting capacity of the list.
        /// </summary>
        public Tiger_Dictionary(int iGuideSize)
        {
            m_iGuideSize = iGuideSize;
            m_iWords = 0;
            m_bSorted = false;
            m_hxPattern = null;
            m_hawCharArray = null;
            m_hlxWordList = new List<string>(m_iGuideSize);
        }

        //! Blank Construsctor for serialized loading
        public Tiger_Dictionary()
        {
        }

        /// <summary>
        /// Version 0 snapshot; LoadFromStream casts the deserialized object back to this type.
        /// </summary>
        [System.Serializable]
        private class SaveData_VO // Version Zero
        {
            public List<string> m_hlxWordList;
            public int m_iGuideSize;
            public int m_iWords;
            public bool m_bSorted;
        }

        /// <summary>
        /// Writes version 0 through the writer, the snapshot through the formatter, then a fixed
        /// end marker. LoadFromStream reads them in this order, so the writer and the formatter
        /// must target the same stream. Returns true unless something throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bResult;

            // write version number
            int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_VO hData = new SaveData_VO();
            hData.m_bSorted = m_bSorted;
            hData.m_hlxWordList = m_hlxWordList;
            hData.m_iGuideSize = m_iGuideSize;
            hData.m_iWords = m_iWords;

            hFormatter.Serialize(hStream, hData);

            // write end of file position test value
            int iEnd = 917347382;
            hWriter.Write(iEnd);

            bResult = true;
            return bResult;
        }

        /// <summary>
        /// Accepts only version 0; any other version returns false without deserializing. A wrong
        /// end marker also returns false, but the fields have already been replaced by then.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bResult = true;
            int iVersion = hReader.ReadInt32();


            if (iVersion == 0)
            {
                SaveData_VO hData = (SaveData_VO)hFormatter.Deserialize(hStream);
                m_bSorted = hData.m_bSorted;
                m_hlxWordList = hData.m_hlxWordList;
                m_iGuideSize = hData.m_iGuideSize;
                m_iWords = hData.m_iWords;
            }
            else
            {
                bResult = false;
            }

            // check for end of file marker
            int iEOF = hReader.ReadInt32();
            if (iEOF != 917347382)
                bResult = false;

            return bResult;
        }

        /// <summary>
        /// Adds a word unless the list already holds it exactly. The duplicate check is
        /// case-sensitive and uses the word as passed, before separators are removed. With
        /// bIgnoreSpaces, spaces, dots and hyphens are dropped, so "ice-cream." is stored as
        /// "icecream".
        /// </summary>
        public void AddWord(string hxWord, [MarshalAs(UnmanagedType.U1)]bool bIgnoreSpaces)
        {
            if (m_hlxWordList.IndexOf(hxWord) == -1) // ensure no duplicates
            {
                int i;
                char[] hsTemp;
                int j;
                char[] hxOutput;
                string hxSaveString = hxWord;

                if (bIgnoreSpaces == true)
                {
                    hsTemp = hxWord.ToCharArray();
                    hxOutput = new char[hsTemp.Length];

                    j = 0;
                    for (i = 0; i < hsTemp.Length; i++)
                    {
                        if (hsTemp[i] != (char)' ' && hsTemp[i] != (char)'.' && hsTemp[i] != (char)'-')
                        {
                            hxOutput[j] = hsTemp[i];
                            j++;
                        }
                    }

                    hxSaveString = new string(hxOutput, 0, j);
                }

                m_hlxWordList.Add(hxSaveString);

                m_iWords++;
                // The word went to the end of the list, so the next lookup must sort again.
                m_bSorted = false;
            }
        }

        //! Would like to cache this for speed, but i have forebodings of lazy editing / adding addwords resulting in corrupt data
        public Tiger_Markov BuildMarkovModel()
        {
            // Builds a fresh model from the lowercased words. All symbols are added before any
            // transition, because the first AddTransition freezes the symbol list and any later
            // AddSymbol throws. Each adjacent pair of non-separators is added in both directions,
            // so the counts are symmetric. Example: "ab c" gives symbols a, b and c, but only the
            // transitions a to b and b to a; the space keeps b and c unlinked.
            int i, j;
            char[] hsWordLetters;
            Tiger_Markov hxResult = new Tiger_Markov();
            char[] hsIgnoreChars;
            hsIgnoreChars = new char[3];
            hsIgnoreChars[0] = (char)' ';
            hsIgnoreChars[1] = (char)'.';
            hsIgnoreChars[2] = (char)'-';

            // firstly add all the symbols
            for (i = 0; i < m_iWords; i++)
            {
                string ss = m_hlxWordList[i].ToLower();
                hsWordLetters = ss.ToCharArray();
                for (j = 0; j < hsWordLetters.Length; j++)
                {
                    if (Array.IndexOf(hsIgnoreChars, hsWordLetters[j]) < 0) // ignore all space characters
                    {
                        hxResult.AddSymbol(hsWordLetters[j]);
                    }
                }
            }

            for (i = 0; i < m_iWords; i++)
            {
                string sss = m_hlxWordList[i].ToLower();
                hsWordLetters = sss.ToCharArray();
                for (j = 0; j < hsWordLetters.Length - 1; j++)
                {
                    if (Array.IndexOf(hsIgnoreChars, hsWordLetters[j]) < 0 &&
                       Array.IndexOf(hsIgnoreChars, hsWordLetters[j+1]) < 0) // ignore all space characters
                    {
                        hxResult.AddTransition(hsWordLetters[j], hsWordLetters[j + 1]);
                        hxResult.AddTransition(hsWordLetters[j + 1], hsWordLetters[j]);
                    }
                }
            }

            return hxResult;
        }


        /// <summary>
        /// True when GetExactMatch returns an index; the call may sort the list as a side effect.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasExactMatch(string hxPattern, [MarshalAs(UnmanagedType.U1)]bool bIgnoreSpaces)
        {
            bool bResult;
            bResult = GetExactMatch(hxPattern, bIgnoreSpaces) >= 0;
            return bResult;
        }

        /// <summary>
        /// Returns the word's index in the sorted list, usable with GetWord. When ignoring
        /// separators, it binary-searches with the comparer Sort used, and a miss is negative (the
        /// complement of the insertion point). Otherwise a linear case-insensitive scan compares
        /// the stored words as they are, and a miss is -1. Example: stored "ice cream" matches
        /// "Ice-Cream" only when separators are ignored.
        /// </summary>
        public int GetExactMatch(string hxPattern , [MarshalAs(UnmanagedType.U1)]bool bIgnoreSpaces)
        {
           int iResult;
           if (m_bSorted == false)
               Sort();

           if (bIgnoreSpaces == true)
           {
               m_hxPattern = hxPattern.ToLower();
               iResult = m_hlxWordList.BinarySearch(0, m_iWords, m_hxPattern, new Tiger_NoSpace_Comparer<string>());
               m_hxPattern = null;
            
           }
           else
           {
               m_hxPattern = hxPattern.ToLower();
               iResult = m_hlxWordList.FindIndex(0, m_iWords, w => string.Compare(w, m_hxPattern, true, CultureInfo.CurrentCulture) == 0);
               m_hxPattern = null;
           }

           return iResult;
        }

        /// <summary>
        /// Returns all words whose cleaned form starts with the pattern, in sorted order, or null
        /// when none does. Binary search lands on any one match. The do-while walks back to the
        /// entry before the first match, the increment steps onto it, and the matches are then
        /// counted and copied. Example: "ice", "icecream", "icy" with pattern "ice" gives the first
        /// two, since "icy" cut to three letters is greater than "ice".
        /// </summary>
        public List<string> GetPreStringMatches(string hxPattern)
        {
            List<string> hlxResult;
            int i, iIndex;
            int iSize;

            if (m_bSorted == false)
                Sort();

            m_hxPattern = hxPattern.ToLower();
            Tiger_PreString_Comparer<string> hxComp = new Tiger_PreString_Comparer<string>();

            iIndex = m_hlxWordList.BinarySearch(0, m_iWords, m_hxPattern, hxComp);
            if (iIndex < 0)
            {
                m_hxPattern = null;
                hlxResult = null;
            }
            else
            {
                do
                {
                    iIndex--;
                } while (iIndex >= 0 && hxComp.Compare(m_hlxWordList[iIndex], m_hxPattern) == 0);

                iIndex++;

                i = 0;
                for (iSize = iIndex; iSize < m_iWords && hxComp.Compare(m_hlxWordList[iSize], m_hxPattern) == 0; iSize++)
                {
                    i++;
                }
                hlxResult = new List<string>(i);

                for (iSize = iIndex; iSize < iIndex + i; iSize++)
                {
                    hlxResult.Add(m_hlxWordList[iSize]);
                }

                m_hxPattern = null;
            }

            return hlxResult;
        }

        /// <summary>
        /// Returns the words of the pattern's length that agree with it case-insensitively at each
        /// position, where '_' matches any character. The whole list is scanned unsorted, no match
        /// gives an empty list, and a null pattern throws. Example: "c_t" matches "Cat" and "cot"
        /// but not "cart".
        /// </summary>
        public List<string> GetPatternMatches(string hxPattern)
        {
            List<string> hxResult;
            if (hxPattern == null)
                throw new Tiger_Generic_Exception("Pattern not set");

            m_hxPattern = hxPattern.ToLower();
            m_hawCharArray = m_hxPattern.ToCharArray();

            hxResult = m_hlxWordList.FindAll(PatternMatch);

            m_hxPattern = null;

            return hxResult;
        }

        /// <summary>
        /// FindAll predicate that relies on the pattern fields set by GetPatternMatches; outside
        /// that call m_hxPattern is null and the length check throws. Separators count as ordinary
        /// characters here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool PatternMatch(string hxTerm)
        {
            bool bResult;
            char[] hsTerm;
            int i, iLen;


            if (hxTerm == null)
                return false;

            if (hxTerm.Length != m_hxPattern.Length)
                return false;

            string s = hxTerm.ToLower();
            hsTerm = s.ToCharArray();

            iLen = hsTerm.Length;
            for (i = 0; i < iLen; i++)
            {
                if (m_hawCharArray[i] != '_' && m_hawCharArray[i] != hsTerm[i])
                    return false;
            }

            bResult = true;
            return bResult;
        }

        /// <summary>
        /// The index is into the current list order, which is sorted after any exact or prefix
        /// lookup. With bCullSpaces, separators are removed from the returned copy only.
        /// </summary>
        public string GetWord(int iIndex, [MarshalAs(UnmanagedType.U1)]bool bCullSpaces)
        {
            string hxResult;

            if (bCullSpaces == true)
            {
                int i, j;
                string h = m_hlxWordList[iIndex];
                char[] hsLetters = h.ToCharArray();
                char[] hsResult = new char[hsLetters.Length];
                i = 0;
                for (j = 0; j < hsLetters.Length; j++)
                {
                    if (hsLetters[j] != (char)' ' && hsLetters[j] != (char)'.' && hsLetters[j] != (char)'-')
                    {
                        hsResult[i] = hsLetters[j];
                        i++;
                    }
                }

                hxResult = new string(hsResult, 0, i);
            }
            else
            {
                hxResult = m_hlxWordList[iIndex];
            }

            return hxResult;
        }

        public int NumWords
        {
            get
            {
                return m_iWords;
            }
        }

        /// <summary>
        /// Sorts only the counted range; both binary searches depend on this order.
        /// </summary>
        protected void Sort()
        {
            m_hlxWordList.Sort(0, m_iWords, new Tiger_NoSpace_Comparer<string>());
            m_bSorted = true;
        }

    }
}
