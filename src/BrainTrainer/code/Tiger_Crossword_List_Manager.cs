/*
 * Loads a word list once, groups word positions by length, and answers pattern queries with the
 * indices of matching words. A query filters only the bucket for the pattern's length and caches
 * the full match list, keyed by the constraint. Banned indices are removed afresh on every call,
 * so the cache never depends on what is banned. The returned indices are positions in the master
 * word list, which GetWordForIndex turns back into words.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace BrainTrainer
{
    class Tiger_Crossword_List_Manager
    {
        public Tiger_Crossword_List_Manager()
        {
            m_iCacheMisses = 0;
            m_iCacheHits = 0;
            m_iSubtractMisses = 0;
            m_iSubtractHits = 0;
            m_iMemory = 0;

            m_hlxMasterWordList = new List<string>(64);
            m_hQueryTable = new Hashtable(1000);

            LoadFile(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("wordlist_edit.txt")));
        }

        /// <summary>
        /// Returns the words that match the constraint, minus the banned indices. The cached list
        /// is shared with later calls, so callers must not change the result when hBannedWords is
        /// null, because SubtractUnsorted then returns the cached list itself.
        /// </summary>
        public Tiger_Crossword_IndexList SatisfyConstraint(Tiger_Crossword_Constraint hConstraint, Tiger_Crossword_IndexList hBannedWords)
        {
            Tiger_Crossword_IndexList hList = null;

            if (m_hQueryTable.ContainsKey(hConstraint))
            {
                hList = (Tiger_Crossword_IndexList)m_hQueryTable[hConstraint];
                m_iCacheHits++;
            }
            else
            {
                // The constraint length must lie between the shortest and longest loaded word
                // lengths, or this array index is out of range. The bucket is ascending, so the
                // cached list is too, as SubtractUnsorted requires.
                hList = m_haxListsByLength[hConstraint.Length - m_iMinLength].FilterByConstraint(m_hlxMasterWordList, hConstraint);
                m_iCacheMisses++;
                m_hQueryTable.Add(hConstraint, hList);
                // Running total of the indices held across all cached lists.
                m_iMemory += hList.Count;
            }

            Tiger_Crossword_IndexList hRetVal = hList.SubtractUnsorted(hBannedWords);
            return hRetVal;
        }
        
        /// <summary>
        /// Gives a lower bound on the matches left after banning: the match count minus the banned
        /// count, without checking which banned indices actually match. It can be negative; for
        /// example, 5 matches and 7 banned words give -2.
        /// </summary>
        public int MinSizeForConstraint(Tiger_Crossword_Constraint hConstraint, Tiger_Crossword_IndexList hBannedWords)
        {
            Tiger_Crossword_IndexList hList = null;

            if (m_hQueryTable.ContainsKey(hConstraint))
            {
                hList = (Tiger_Crossword_IndexList)m_hQueryTable[hConstraint];
                m_iCacheHits++;
            }
            else
            {
                hList = m_haxListsByLength[hConstraint.Length - m_iMinLength].FilterByConstraint(m_hlxMasterWordList, hConstraint);
                m_iCacheMisses++;
                m_hQueryTable.Add(hConstraint, hList);
                m_iMemory += hList.Count;
            }

            int iHintSize = hList.Count - hBannedWords.Count;
            return iHintSize;
        }
        
        public string GetWordForIndex(int iIndex)
        {
            return m_hlxMasterWordList[iIndex];
        }
        
        /// <summary>
        /// Reads the non-empty lines and stores them uppercased in file order. It also tracks the
        /// shortest and longest lengths, so that one bucket per length fits between them.
        /// </summary>
        protected void LoadFile(string hPath)
        {
            StreamReader hStream = new StreamReader(hPath);
            string hLine = hStream.ReadLine();
            int iCurMinLength = 1000;
            int iCurMaxLength = 0;

            while (hLine != null)
            {
                if (hLine.Length > 0)
                {
                    if (hLine.Length < iCurMinLength)
                        iCurMinLength = hLine.Length;
                    if (hLine.Length > iCurMaxLength)
                        iCurMaxLength = hLine.Length;
                    m_hlxMasterWordList.Add(hLine.ToUpper());
                }

                hLine = hStream.ReadLine();
            }

            m_iMaxLength = iCurMaxLength;
            m_iMinLength = iCurMinLength;

            // Example: words of lengths 3 and 5 give three buckets, and the length-4 bucket stays
            // empty.
            int iTotalLists = iCurMaxLength - iCurMinLength + 1;
            m_haxListsByLength = new Tiger_Crossword_IndexList[iTotalLists];

            for (int i = 0; i < iTotalLists; ++i)
                m_haxListsByLength[i] = new Tiger_Crossword_IndexList();

            // Indices are added in increasing order, so each bucket is sorted ascending, which the
            // merge-based set operations rely on.
            for (int i = 0; i < m_hlxMasterWordList.Count; ++i)
                m_haxListsByLength[(m_hlxMasterWordList[i].Length - m_iMinLength)].AddIndex(i);
        }

        protected Hashtable m_hQueryTable;
        protected Hashtable m_hQueryTableSub;
        protected List<string> m_hlxMasterWordList;
        protected Tiger_Crossword_IndexList[] m_haxListsByLength;
        protected int m_iMinLength;
        protected int m_iMaxLength;
        protected int m_iCacheHits;
        protected int m_iCacheMisses;
        protected int m_iSubtractHits;
        protected int m_iSubtractMisses;
        protected int m_iMemory;
    }
}
