/*
 * Keeps a list of score records, writes it to and reads it from a binary stream, and returns
 * filtered views of it. A stream holds a header signature, an Int32 record count, each record's
 * own serialized data, and a footer signature, and loading checks both signatures. Filters build a
 * new history around a new list that holds the same record instances as this one; the ALL style
 * shares this history's list itself. AverageScore sums each record's weighted score plus bonus.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace BrainTrainer
{
    /// <summary>
    /// Holds the records in the order they were added or loaded, which the last-N-games filter
    /// relies on when it walks backwards.
    /// </summary>
    class Tiger_Score_History
    {
        //=============================================================   
        //============================================================= 
        // Instance members
        protected  List<Tiger_Score_Record>    m_hlxScoreEventList;
     
        //=============================================================
        public Tiger_Score_History(List<Tiger_Score_Record> hlxList)
        {
            // Keeps the caller's list object itself, so later changes through either reference
            // show up in both.
            m_hlxScoreEventList = hlxList;
        }

        public Tiger_Score_History()
        {
            // Starts with room for 32 records; the list grows past that as needed.
            m_hlxScoreEventList = new List<Tiger_Score_Record>(32);
        }

        //=============================================================
        public void Record(Tiger_Score_Record hRecord)
        {
            // Stores a new record built from the argument rather than the caller's instance.
            m_hlxScoreEventList.Add(new Tiger_Score_Record(hRecord));
        }

        //=============================================================
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveToStream(
            BinaryWriter hWriter
            )
        {
            // Returns false if any record fails to save or any write throws, in which case the
            // stream may already hold a partial history.
            try
            {
                // write header
                const UInt32 iSignStart = 0x00000000;
                hWriter.Write(iSignStart);

                // The count is written before the records so LoadFromStream knows how many to
                // read.
                hWriter.Write(m_hlxScoreEventList.Count);
                for (int iRecord = 0; iRecord < m_hlxScoreEventList.Count; iRecord++)
                {
                    if (!m_hlxScoreEventList[iRecord].SaveToStream(hWriter))
                    {
                        return (false);
                    }
                }

                // write footer
                const UInt32 iSignEnd = 0x3F026091;
                hWriter.Write(iSignEnd);
            }

            catch (Exception)
            {
                return (false);
            }

            return (true);
        }
        //=============================================================
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LoadFromStream(
             BinaryReader hReader
        )
        {
            // The list is replaced before records are read, so a failure partway leaves this
            // history holding only the records loaded so far.
            try
            {
                // read header
                UInt32 iSignStart = hReader.ReadUInt32();
                if (iSignStart != 0x00000000)
                {
                    return (false);
                }

                int iNumElements = hReader.ReadInt32();
                int iAllocNum;
                // Capacity is at least 32; a negative count also takes this branch, and the loop
                // below then reads no records before checking the footer.
                if (iNumElements < 32)
                {
                    iAllocNum = 32;
                }
                else
                {
                    iAllocNum = iNumElements;
                }
                m_hlxScoreEventList = new List<Tiger_Score_Record>(iAllocNum);
                for (int iRecord = 0; iRecord < iNumElements; iRecord++)
                {
                    Tiger_Score_Record hNewRecord = new Tiger_Score_Record();
                    if (!hNewRecord.LoadFromStream(hReader))
                    {
                        return (false);
                    }
                    m_hlxScoreEventList.Add(hNewRecord);
                }

                // read footer
                UInt32 iSignEnd = hReader.ReadUInt32();
                // A footer mismatch means the record data did not use up exactly the bytes that
                // were written, so the load is rejected.
                if (iSignEnd != 0x3F026091)
                {
                    return (false);
                }
            }

            catch (Exception)
            {
                // Any exception, such as reading past the end of the stream, is reported as a
                // failed load rather than passed to the caller.
                return (false);
            }

            return (true);

        }
        //=============================================================
        public int NumRecords
        {
            get
            {
                return (m_hlxScoreEventList.Count);
            }
        }
        //=============================================================
        public int AverageScore
        {
            get
            {
                // An empty history returns 0 rather than dividing by zero.
                if (m_hlxScoreEventList.Count == 0)
                {
                    return (0);
                }
                else
                {
                    int iTotalTheoreticalScore = 0;
                    for (int iRecord = 0; iRecord < m_hlxScoreEventList.Count; iRecord++)
                    {
                        Tiger_Score hWeightedscore = m_hlxScoreEventList[iRecord].CalculateWeightedScore();
                        iTotalTheoreticalScore += 
                            (hWeightedscore.m_iScore + hWeightedscore.m_iBonus);
                        
                    }
                    // Integer division truncates: totals of 100, 80 and 70 over 3 records give 250
                    // / 3 = 83.
                    return (iTotalTheoreticalScore / m_hlxScoreEventList.Count);
                }
            }
        }
        //=============================================================
        public Tiger_Score_Record GetRecord(int iRecord)
        {
            // An index outside 0 to NumRecords - 1 makes the List indexer throw
            // ArgumentOutOfRangeException.
            return (m_hlxScoreEventList[iRecord]);
        }

        public List<Tiger_Score_Record> GetList()
        {
            // Returns the internal list itself, so callers can change this history through it.
            return (m_hlxScoreEventList);
        }
       
        //=============================================================
        public Tiger_Score_History FilterByMode(
            TIGER_GAME_MODE eMode
            )
        {
            List<Tiger_Score_Record> hTemp = new List<Tiger_Score_Record>(32);

            for (int iRecord = 0; iRecord < m_hlxScoreEventList.Count; iRecord++)
            {
                // Equality on the mode keeps matching records in their original order.
                if(m_hlxScoreEventList[iRecord].GameMode == eMode)
                {
                    hTemp.Add(m_hlxScoreEventList[iRecord]);
                }
            }
            
            Tiger_Score_History hNewList = new Tiger_Score_History(hTemp);

            return (hNewList);
        }

        //=============================================================
        public Tiger_Score_History FilterByType(
            TIGER_GAME_TYPE eType
            )
        {
            List<Tiger_Score_Record> hTemp = new List<Tiger_Score_Record>(32);

            for (int iRecord = 0; iRecord < m_hlxScoreEventList.Count; iRecord++)
            {
                if (m_hlxScoreEventList[iRecord].GameType == eType)
                {
                    hTemp.Add(m_hlxScoreEventList[iRecord]);
                }
            }

            Tiger_Score_History hNewList = new Tiger_Score_History(hTemp);

            return (hNewList);
        }
        //=============================================================
        public Tiger_Score_History FilterByCat(
            TIGER_GAME_CATEGORY eCat
            )
        {
            List<Tiger_Score_Record> hTemp = new List<Tiger_Score_Record>(32);

            for (int iRecord = 0; iRecord < m_hlxScoreEventList.Count; iRecord++)
            {
                // A record is kept when the category that Tiger_Game_System maps its game type to
                // equals eCat.
                if (Tiger_Game_System.GetCatForType(m_hlxScoreEventList[iRecord].GameType) == eCat)
                {
                    hTemp.Add(m_hlxScoreEventList[iRecord]);
                }
            }

            Tiger_Score_History hNewList = new Tiger_Score_History(hTemp);

            return (hNewList);
        }

        //=============================================================
        public Tiger_Score_History FilterByStyle(
          TIGER_SCORE_HISTORY_STYLE eStyle,
          int iLastN,
          int iLastNDays
          )
        {
            switch (eStyle)
            {
                case TIGER_SCORE_HISTORY_STYLE.ALL:
                    //========================================
                {
                    // Wraps the same list object rather than a copy, so records added to the
                    // result also appear in this history.
                    Tiger_Score_History hNewList = new Tiger_Score_History(m_hlxScoreEventList);
                    return (hNewList);
                }
                //======================
                case TIGER_SCORE_HISTORY_STYLE.LAST_N_GAMES:
                    //====================================
                {
                    List<Tiger_Score_Record> hTemp0 = new List<Tiger_Score_Record>(32);
                    // One counter per game type, indexed by the type's integer value, counts how
                    // many records of that type have been kept.
                    int[] aiPerModeCounts = new int[(int)TIGER_GAME_TYPE.COUNT];
                    for (int iRecord = 0; iRecord < (int)TIGER_GAME_TYPE.COUNT; iRecord++)
                    {
                        aiPerModeCounts[iRecord] = 0;
                    }
                    int iRecordNewCount = 0;
                    int iMax = m_hlxScoreEventList.Count;
                    // added in reverse order
                    for (int iRecord = iMax - 1; iRecord >= 0; iRecord--)
                    {
                        TIGER_GAME_TYPE eType = m_hlxScoreEventList[iRecord].GameType;
                        // For types A, B, A, A at positions 0 to 3 with iLastN 2, the walk keeps 3
                        // and 2, then 1, and skips 0 because A already has 2.
                        if (aiPerModeCounts[(int)eType] < iLastN)
                        {
                            hTemp0.Add(m_hlxScoreEventList[iRecord]);
                            aiPerModeCounts[(int)eType]++;
                            iRecordNewCount++;
                        }
                    }

                    // now resort
                    for (int iRecord = 0; iRecord < iRecordNewCount / 2; iRecord++)
                    {
                        // swap pairs
                        Tiger_Score_Record hTempRecord = hTemp0[iRecord];
                        hTemp0[iRecord] = hTemp0[iRecordNewCount - (iRecord + 1)];
                        hTemp0[iRecordNewCount - (iRecord + 1)] = hTempRecord;
                    }
                    Tiger_Score_History hNewList = new Tiger_Score_History(hTemp0);

                    return (hNewList);
                }
                //======================
                case TIGER_SCORE_HISTORY_STYLE.LAST_N_DAYS:
                    //====================================
                {
                    List<Tiger_Score_Record> hTemp0 = new List<Tiger_Score_Record>(32);
                    DateTime hDateMark = DateTime.Now;
                    // The cutoff is the current local time minus iLastNDays whole days, so 7 means
                    // exactly 7 times 24 hours before now.
                    hDateMark = hDateMark.AddDays((double)-(iLastNDays));
                    int iMax = m_hlxScoreEventList.Count;
                    for (int iRecord = 0; iRecord < iMax; iRecord++)
                    {
                        DateTime hRecordTime = m_hlxScoreEventList[iRecord].GetTimeStamp();
                        // Only records stamped strictly after the cutoff are kept, in their
                        // original order.
                        if (DateTime.Compare(hRecordTime, hDateMark) > 0)
                        {
                            hTemp0.Add(m_hlxScoreEventList[iRecord]);
                        }
                    }
                    Tiger_Score_History hNewList = new Tiger_Score_History(hTemp0);

                    return (hNewList);
                }
                default:
                    // An unhandled style stops in debug builds; release builds return null, which
                    // callers must check for.
                    System.Diagnostics.Debug.Assert(false);
                    return (null);
            }
        }
    };
};
