using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace BrainTrainer
{
    /// <summary>
    /// Contains the data and answer state for an individual cows entry
    /// </summary>
    [Serializable()]
    class Tiger_Cows_Record
    {
        /// <summary>
        /// Records the name of the record (e.g. "55" or "22 x 14")
        /// </summary>
        protected string m_hName;

        /// <summary>
        /// Breakdown string for the value. This is shown if the user gets it 
        /// right/wrong (e.g. "11 x 5 = 55" or "16 x 15 is not a multiple of 10")
        /// </summary>
        protected string m_hBreakdown;

        /// <summary>
        /// True if the value was a multiple
        /// </summary>
        protected bool m_bAnswer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hName">Name of the value</param>
        /// <param name="hBreakdown">Breakdown of how the multiple works out assuming the answer is "Yes"</param>
        /// <param name="bAnswer">True if its a multiple</param>
        public Tiger_Cows_Record(string hName, string hBreakdown, bool bAnswer)
        {
            m_hName = hName;
            m_hBreakdown = hBreakdown;
            m_bAnswer = bAnswer;
        }

        /// <summary>
        /// Name of the value
        /// </summary>
        public string Name
        {
            get
            {
                return m_hName;
            }
        }

        /// <summary>
        /// Breakdown of how the value works out in the positive case
        /// </summary>
        public string Breakdown
        {
            get
            {
                return m_hBreakdown;
            }
        }

        /// <summary>
        /// True if the value is a multiple.
        /// </summary>
        public bool Answer
        {
            get
            {
                return m_bAnswer;
            }
        }
    }

    /// <summary>
    /// Implements the "Cows" game
    /// </summary>
    class Tiger_Game_Cows : Tiger_Game
    {
        /// <summary>
        /// Current round values
        /// </summary>
        protected Tiger_Cows_Record[] m_haxCowRecords;

        /// <summary>
        /// Current Round
        /// </summary>
        protected int m_iRound;

        /// <summary>
        /// Number of values in this round
        /// </summary>
        protected int m_iNumValues;

        /// <summary>
        /// Number of multiples in this round
        /// </summary>
        protected int m_iNumAnswers;

        /// <summary>
        /// Multiples target for the round
        /// </summary>
        protected int m_iMultiplesTarget;

        /// <summary>
        /// Constructor
        /// </summary>
        public Tiger_Game_Cows()
        {
            m_eType = TIGER_GAME_TYPE.TGT_COWSANDBULLS;
            // -1 is never a valid target, so the first target draw is never rejected as a repeat.
            m_iMultiplesTarget = -1;
        }

        /// <summary>
        /// Resets the game
        /// </summary>
        public override void Initialise()
        {
            m_iStage = 0;

            // Starts at -1 so that the NextRound call below moves it to round 0 of stage 0.
            m_iRound = -1;
            m_iMultiplesTarget = -1;
            NextRound();
        }

        /// <summary>
        /// Called when the game starts
        /// </summary>
        public override void StartGame()
        {
        }

        /// <summary>
        /// Called when the game stops (this is the place to kill media)
        /// </summary>
        public override void Shutdown()
        {
        }

        /// <summary>
        /// Save the game in use
        /// </summary>
        /// <param name="hStream">Stream to write to</param>
        /// <param name="hWriter">Writer to use</param>
        /// <param name="hFormatter">Formatter to use</param>
        /// <returns>True if it succeeds</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bResult = base.SaveToStream(hStream, hWriter, hFormatter);

            // LoadFromStream accepts only version 0, so a change to SaveData_V0 fields needs a new
            // number here.
            const int iSaveVersion = 0;
            hWriter.Write(iSaveVersion);

            SaveData_V0 hStuff = new SaveData_V0();
            hStuff.m_haxCowRecords = m_haxCowRecords;
            hStuff.m_iMultiplesTarget = m_iMultiplesTarget;
            hStuff.m_iNumAnswers = m_iNumAnswers;
            hStuff.m_iNumValues = m_iNumValues;
            hStuff.m_iRound = m_iRound;

            // The order is base data, version, serialized object, then mark. LoadFromStream reads
            // in the same order.
            hFormatter.Serialize(hStream, hStuff);

            //
            // Write special mark
            //
            const int iMark = 0x5F81E377;
            // On load this must follow the serialized object exactly, which shows the formatter
            // consumed the whole payload.
            hWriter.Write(iMark);

            return bResult;
        }

        /// <summary>
        /// Load the game in use
        /// </summary>
        /// <param name="hStream">Stream to write to</param>
        /// <param name="hReader">Reader to use</param>
        /// <param name="hFormatter">Formatter to use</param>
        /// <returns>True if it succeeds</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bResult = base.LoadFromStream(hStream, hReader, hFormatter);

            // Read version
            int iVersion = hReader.ReadInt32();

            // An unknown version skips the payload but still reads a mark, so the result stays
            // false.
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                SaveData_V0 hStuff = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_haxCowRecords = hStuff.m_haxCowRecords;
                m_iMultiplesTarget = hStuff.m_iMultiplesTarget;
                m_iNumAnswers = hStuff.m_iNumAnswers;
                m_iNumValues = hStuff.m_iNumValues;
                m_iRound = hStuff.m_iRound;
            }

            //
            // Read special mark
            //
            const int iMark = 0x5F81E377;
            int iActual = hReader.ReadInt32();
            if (iActual != iMark)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Go to the next round
        /// </summary>
        public override void NextRound()
        {            
            int iResult, iTmpResult;
            int iValue, iTmp;
            bool bAnswer;

            // Get rounds info
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get game options");
            }

            // Get new round
            m_iRound++;
            // Rounds run from 0 to NumRoundsPerStage - 1, then the stage advances.
            if (m_iRound == hOptions.Cows.NumRoundsPerStage)
            {
                m_iRound = 0;
                m_iStage++;
            }

            Random hRnd = new Random();
            int iMaxValue = -1;
            int iNewTarget;

            // Work out new multiples target
            if (m_iStage == 0)
            {
                do
                {
                    // Next's upper bound is exclusive, so this gives 2..9. The loop keeps
                    // consecutive rounds from repeating a target.
                    iNewTarget = hRnd.Next(2, 10);
                } while (iNewTarget == m_iMultiplesTarget);

                m_iMultiplesTarget = iNewTarget;
                // For example, target 7 gives 70, so values are drawn from 7..70.
                iMaxValue = m_iMultiplesTarget * 10;
            }
            else if (m_iStage == 1)
            {
                do
                {
                    // This gives 11..19.
                    iNewTarget = hRnd.Next(11, 20);
                } while (iNewTarget == m_iMultiplesTarget);

                m_iMultiplesTarget = iNewTarget;
                iMaxValue = m_iMultiplesTarget * 12;
            }
            else if (m_iStage == 2)
            {
                do
                {
                    // This gives 4..19, never 10.
                    iNewTarget = hRnd.Next(4, 20);
                } while (iNewTarget == m_iMultiplesTarget || iNewTarget == 10);

                m_iMultiplesTarget = iNewTarget;
                iMaxValue = m_iMultiplesTarget * 12;
            }
            else
            {
                // Only stages 0 to 2 exist, so a NextRound after the last round of stage 2 throws.
                throw new Tiger_Generic_Exception("Unknown round number");
            }

            int iNumPositives = hOptions.Cows.NumAnswersPerRound;
            // For example, 5 positives at 25 percent gives 20 records. Integer division truncates.
            // PercentPositive must be 1..100, or fewer records than positives are made while
            // NumAnswers still reports iNumPositives.
            int iNumRecords = iNumPositives * 100 / hOptions.Cows.PercentPositive;
            m_haxCowRecords = new Tiger_Cows_Record[iNumRecords];

            // Create records
            for (int iRecord = 0; iRecord < iNumRecords; ++iRecord)
            {
                // Positives fill the first slots. The shuffle below mixes them in.
                if (iRecord < iNumPositives)
                {
                    bAnswer = true;

                    do
                    {
                        iResult = hRnd.Next(m_iMultiplesTarget, iMaxValue + 1);
                    }
                    while (iResult % m_iMultiplesTarget != 0 || (m_iStage == 2 && iResult < 4));
                }
                else
                {
                    bAnswer = false;

                    do
                    {
                        // Because iMaxValue is at least 10 times the target, there are always
                        // non-multiples in range.
                        iResult = hRnd.Next(m_iMultiplesTarget, iMaxValue + 1);
                    }
                    while (iResult % m_iMultiplesTarget == 0);
                }

                if (m_iStage == 0 || m_iStage == 1)
                {
                    string hBreakdown = null;

                    // Create breakdown
                    if (bAnswer == true)
                    {
                        // For example, 42 with target 7 gives "= 7 x 6".
                        hBreakdown = string.Format("= {0} x {1}", m_iMultiplesTarget, iResult / m_iMultiplesTarget);
                    }
                    else
                    {
                        hBreakdown = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.COWS_INFO2), m_iMultiplesTarget);
                    }

                    m_haxCowRecords[iRecord] = new Tiger_Cows_Record(string.Format("{0}", iResult), hBreakdown, bAnswer);
                }
                else
                {
                    // Find divisor and multiplier
                    int iDivisor = (int)Math.Sqrt(iResult);
                    do
                    {
                        // Factors run from 2 to floor(sqrt) + 1. Neither factor may equal the
                        // target, so the expression doesn't reveal it.
                        iTmpResult = hRnd.Next(2, iDivisor + 2);
                    }
                    while (iTmpResult == m_iMultiplesTarget || (iResult / iTmpResult) == m_iMultiplesTarget);

                    iTmp = (iResult / iTmpResult);

                    // Extra adjustment of the multiplier
                    if (iTmp > 2 && ((iTmp - 1) % m_iMultiplesTarget) != 0 && hRnd.Next(0, 2) != 0)
                    {
                        iTmp = iTmp - 1;
                    }

                    // This randomises which factor is shown first.
                    if (hRnd.Next(0, 2) != 0)
                    {
                        // Swap if necessary
                        iDivisor = iTmpResult;
                        iTmpResult = iTmp;
                        iTmp = iDivisor;
                    }
                    // Find remainder
                    iValue = iResult - (iTmpResult * iTmp);

                    string hBreakdown = null;

                    // Create breakdown
                    if (bAnswer == true)
                    {
                        hBreakdown = string.Format("= {0} = {1} x {2}", iResult, m_iMultiplesTarget, iResult / m_iMultiplesTarget);
                    }
                    else
                    {
                        hBreakdown = string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.COWS_INFO1), iResult, m_iMultiplesTarget);
                    }

                    // Display final string
                    if (iValue != 0)
                    {
                        m_haxCowRecords[iRecord] = new Tiger_Cows_Record(string.Format("({0} x {1}) + {2}", iTmpResult, iTmp, iValue), hBreakdown, bAnswer);
                    }
                    else
                    {
                        m_haxCowRecords[iRecord] = new Tiger_Cows_Record(string.Format("{0} x {1}", iTmpResult, iTmp), hBreakdown, bAnswer);
                    }
                }                
            }

            // Randomise    
            for (int iRecord = 0; iRecord < iNumRecords; ++iRecord)
            {
                // The swap partner can be any slot, including itself.
                int iOther = hRnd.Next(0, iNumRecords);

                Tiger_Cows_Record hTmp = m_haxCowRecords[iRecord];
                m_haxCowRecords[iRecord] = m_haxCowRecords[iOther];
                m_haxCowRecords[iOther] = hTmp;
            }

            m_iNumValues = iNumRecords;
            m_iNumAnswers = iNumPositives;
        }

        /// <summary>
        /// Retrieves a given value
        /// </summary>
        /// <param name="iValue">Value to retrieve</param>
        /// <returns>The specified value</returns>
        public Tiger_Cows_Record GetValue(int iValue)
        {
            return m_haxCowRecords[iValue];
        }

        /// <summary>
        /// Number of values in use this round
        /// </summary>
        public int NumValues
        {
            get
            {
                return m_iNumValues;
            }
        }

        /// <summary>
        /// Number of helpful answers this round
        /// </summary>
        public int NumAnswers
        {
            get
            {
                return m_iNumAnswers;
            }
        }

        /// <summary>
        /// Current multiple target
        /// </summary>
        public int MultiplesTarget
        {
            get
            {
                return m_iMultiplesTarget;
            }
        }

        /// <summary>
        /// Current round
        /// </summary>
        public int Round
        {
            get
            {
                return m_iRound;
            }
        }

        /// <summary>
        /// Internal save data object
        /// </summary>
        [Serializable()]
        class SaveData_V0
        {
            public Tiger_Cows_Record[] m_haxCowRecords;
            public int m_iRound;
            public int m_iNumValues;
            public int m_iNumAnswers;
            public int m_iMultiplesTarget;            
        }
    }
}
