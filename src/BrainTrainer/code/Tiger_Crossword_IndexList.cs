/*
 * Holds a list of integer word indices plus a running hash of them, and derives new lists by
 * filtering against a pattern, intersecting or subtracting. Intersect and Subtract walk both lists
 * in a single merge pass, so both must be sorted ascending. SubtractUnsorted sorts a copy of the
 * other list first, but still needs this one sorted. Results are built through AddIndex, except
 * where a null argument returns this instance, so each result's hash matches its contents in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrainTrainer
{
    class Tiger_Crossword_IndexList
    {
        public Tiger_Crossword_IndexList()
        {
            m_hliIndices = new List<int>(64);
        }

        protected List<int> m_hliIndices;
        /// <summary>
        /// Order-dependent hash of every index added, starting at zero for an empty list; AddIndex
        /// and RemoveLast keep it in step with m_hliIndices.
        /// </summary>
        protected uint m_uHash;

        /// <summary>
        /// Keeps the indices whose words in hWordList satisfy the constraint, in their existing
        /// order, so a sorted input gives a sorted result. Every index must be valid for hWordList.
        /// </summary>
        public Tiger_Crossword_IndexList FilterByConstraint(List<string> hWordList, Tiger_Crossword_Constraint hConstraint)
        {
            Tiger_Crossword_IndexList hRetVal = new Tiger_Crossword_IndexList();

            for(int i=0; i<m_hliIndices.Count; i++)
            {
                int iIndex = m_hliIndices[i];
                if (hConstraint.Satisfies(hWordList[iIndex]))
                    hRetVal.AddIndex(iIndex);
            }

            return hRetVal;
        }

        /// <summary>
        /// Merge-style intersection of two ascending lists in linear time. Example: [1,4,7] with
        /// [4,5,7] skips 1, pairs 4, skips their 5 and pairs 7, giving [4,7]. A null argument gives
        /// a new empty list.
        /// </summary>
        public Tiger_Crossword_IndexList Intersect(Tiger_Crossword_IndexList hList)
        {
            if (hList == null)
                return new Tiger_Crossword_IndexList();

            int iOurIndex = 0;
            int iTheirIndex = 0;
            int iOurCount = m_hliIndices.Count;
            int iTheirCount = hList.m_hliIndices.Count;
            Tiger_Crossword_IndexList hRetVal = new Tiger_Crossword_IndexList();

            while (iOurIndex < iOurCount && iTheirIndex < iTheirCount)
            {
                //advance to smallest member of both lists
                while ((iOurIndex < iOurCount) && (m_hliIndices[iOurIndex] < hList.m_hliIndices[iTheirIndex]))
                    iOurIndex++;

                if (iOurIndex == iOurCount)
                    break;

                while ((iTheirIndex < iTheirCount) && (m_hliIndices[iOurIndex] > hList.m_hliIndices[iTheirIndex]))
                    iTheirIndex++;

                if (iOurIndex == iOurCount || iTheirIndex == iTheirCount)
                    break;

                //add while equals
                while ((iOurIndex < iOurCount) && (iTheirIndex < iTheirCount) && (m_hliIndices[iOurIndex] == hList.m_hliIndices[iTheirIndex]))
                {
                    hRetVal.AddIndex(m_hliIndices[iOurIndex]);
                    iOurIndex++;
                    iTheirIndex++;
                }
            }
            return hRetVal;
        }

        /// <summary>
        /// Removes from this ascending list every value that is also in the ascending hList, and
        /// copies the other values in order. Example: [1,4,7] minus [4,9] keeps 1, drops the 4
        /// pair, and keeps 7 because it is below 9, giving [1,7]. With a null argument this same
        /// instance is returned, not a copy.
        /// </summary>
        public Tiger_Crossword_IndexList Subtract(Tiger_Crossword_IndexList hList)
        {
            if (hList == null)
                return this;

            int iOurIndex = 0;
            int iTheirIndex = 0;
            int iOurCount = m_hliIndices.Count;
            int iTheirCount = hList.m_hliIndices.Count;
            Tiger_Crossword_IndexList hRetVal = new Tiger_Crossword_IndexList();

            while (iOurIndex < iOurCount && iTheirIndex < iTheirCount)
            {
                //advance to smalles member of both lists
                while ((iOurIndex < iOurCount) && (m_hliIndices[iOurIndex] < hList.m_hliIndices[iTheirIndex]))
                {
                    hRetVal.AddIndex(m_hliIndices[iOurIndex]);
                    iOurIndex++;
                }

                if (iOurIndex == iOurCount)
                    break;

                while ((iTheirIndex < iTheirCount) && (m_hliIndices[iOurIndex] > hList.m_hliIndices[iTheirIndex]))
                    iTheirIndex++;

                // Their list is used up; the tail loop below copies the rest of ours.
                if (iTheirIndex == iTheirCount)
                    break;

                //add while equals
                while ((iOurIndex < iOurCount) && (iTheirIndex < iTheirCount) && (m_hliIndices[iOurIndex] == hList.m_hliIndices[iTheirIndex]))
                {
                    // Equal values are consumed in pairs, so a value repeated in this list is
                    // dropped only as many times as it appears in hList.
                    iOurIndex++;
                    iTheirIndex++;
                }
            }

            // Copies whatever remains once there is nothing left in hList to compare against.
            while (iOurIndex < iOurCount)
            {
                hRetVal.AddIndex(m_hliIndices[iOurIndex]);
                iOurIndex++;
            }
            return hRetVal;
        }

        public Tiger_Crossword_IndexList SubtractUnsorted(Tiger_Crossword_IndexList hList)
        {
            if (hList == null)
                return this;

            // Sorts a copy, so hList keeps its own order; only the argument may be unsorted.
            int[] arrIndices = hList.m_hliIndices.ToArray();
            Array.Sort(arrIndices);

            int iOurIndex = 0;
            int iTheirIndex = 0;
            int iOurCount = m_hliIndices.Count;
            int iTheirCount = hList.m_hliIndices.Count;
            Tiger_Crossword_IndexList hRetVal = new Tiger_Crossword_IndexList();

            while (iOurIndex < iOurCount && iTheirIndex < iTheirCount)
            {
                //advance to smalles member of both lists
                while ((iOurIndex < iOurCount) && (m_hliIndices[iOurIndex] < arrIndices[iTheirIndex]))
                {
                    hRetVal.AddIndex(m_hliIndices[iOurIndex]);
                    iOurIndex++;
                }

                if (iOurIndex == iOurCount)
                    break;

                while ((iTheirIndex < iTheirCount) && (m_hliIndices[iOurIndex] > arrIndices[iTheirIndex]))
                    iTheirIndex++;

                if (iTheirIndex == iTheirCount)
                    break;

                //add while equals
                while ((iOurIndex < iOurCount) && (iTheirIndex < iTheirCount) && (m_hliIndices[iOurIndex] == arrIndices[iTheirIndex]))
                {
                    iOurIndex++;
                    iTheirIndex++;
                }
            }

            while (iOurIndex < iOurCount)
            {
                hRetVal.AddIndex(m_hliIndices[iOurIndex]);
                iOurIndex++;
            }
            return hRetVal;
        }

        /// <summary>
        /// Lists count as equal when their counts and hashes match. Elements are not compared one
        /// by one, and the hash depends on insertion order.
        /// </summary>
        public override bool Equals(object hEq)
        {
            Tiger_Crossword_IndexList hTest = (Tiger_Crossword_IndexList)hEq;
            if (hTest.m_hliIndices.Count != m_hliIndices.Count)
                return false;
            if (hTest.m_uHash != m_uHash)
                return false;
            return true;
        }

        /// <summary>
        /// Appends an index and folds it into the hash as hash*2654435761+index with uint
        /// wrap-around, then returns the previous hash for RemoveLast. Example: on an empty list,
        /// adding 3 gives hash 3 and returns 0; adding 5 next gives 3668339992 and returns 3.
        /// </summary>
        public uint AddIndex(int iIndex)
        {
            m_hliIndices.Add(iIndex);
            uint uHash = m_uHash;
            m_uHash = m_uHash * 2654435761 + (uint)iIndex;
            return uHash;
        }

        /// <summary>
        /// Undoes the most recent AddIndex. The caller must pass the hash that call returned,
        /// because the hash cannot be unwound from the list alone, and removals must run in reverse
        /// order of the adds.
        /// </summary>
        public void RemoveLast(uint uHashToRestore)
        {
            m_hliIndices.RemoveAt(m_hliIndices.Count - 1);
            m_uHash = uHashToRestore;
        }

        public int GetIndex(int iIndex)
        {
            return m_hliIndices[iIndex];
        }

        /// <summary>
        /// A linear scan, so it works whether or not the list is sorted.
        /// </summary>
        public bool Contains(int iIndex)
        {
            for (int i = 0; i < m_hliIndices.Count; ++i)
            {
                if (m_hliIndices[i] == iIndex)
                    return true;
            }
            return false;
        }

        public int Count { get { return m_hliIndices.Count; } }
        public uint Hash { get { return m_uHash; } }
    }
}
