/*
 * Models which characters follow which, using counts that become probabilities, and draws random
 * characters from the model. Building goes in two phases. First, symbols are counted. Then the
 * first AddTransition or query sorts and freezes the symbol list and allocates an all-zero
 * transition matrix. The first transition query normalises each row, after which no transitions
 * can be added. A symbol's position in the sorted list is its index in both probability arrays,
 * found by binary search on the character. The whole state can be saved to and loaded from a file
 * or a stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    [Serializable]
    partial struct Tiger_Tuple : IComparable, IEquatable<Tiger_Tuple>
    {
        /// <summary>
        /// The symbol character; it alone decides equality and ordering.
        /// </summary>
        public char m_sValue;
        /// <summary>
        /// How many times the symbol was added; starts at 1.
        /// </summary>
        public int m_iKey;

        public Tiger_Tuple([MarshalAs(UnmanagedType.U2)] char sValue, int iKey)
        {
            m_sValue = sValue;
            m_iKey = iKey;
        }

        /// <summary>
        /// Equality ignores the count, so IndexOf finds a symbol with a probe tuple of any count.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Equals(Tiger_Tuple xObject)
        {
            bool bResult;
            bResult = m_sValue == xObject.m_sValue;
            return bResult;
        }

        /// <summary>
        /// Changes only this copy; a tuple read from the list must be stored back for the increment
        /// to be kept.
        /// </summary>
        public void IncrementKey()
        {
            m_iKey++;
        }

        /// <summary>
        /// Orders by character only; Sort and BinarySearch on the symbol list use this ordering.
        /// </summary>
        public int CompareTo(object xObject) { return m_sValue.CompareTo(((Tiger_Tuple)xObject).m_sValue); }
    }

    class Tiger_Markov : Tiger_Saveable
    {
        /// <summary>
        /// Source of every random draw; the seeded constructor makes the draws repeat for the same
        /// calls.
        /// </summary>
        protected Random m_hxRNG;
        /// <summary>
        /// Symbol and count pairs, unordered while symbols are being added and sorted by
        /// FinishSymbols.
        /// </summary>
        protected List<Tiger_Tuple> m_hlxSymbols;
        /// <summary>
        /// Set by FinishSymbols; after that AddSymbol throws and the probability arrays exist.
        /// </summary>
        protected bool m_bSymbolsFinished = false;
        /// <summary>
        /// Set by FinishModel once the rows are normalised; after that AddTransition throws.
        /// </summary>
        protected bool m_bModelFinished = false;
        /// <summary>
        /// Zero until FinishSymbols or a load sets it; it is the length used for both arrays.
        /// </summary>
        protected int m_iNumSymbols = 0;
        /// <summary>
        /// Each symbol's count divided by the sum of all counts, indexed like the sorted list.
        /// </summary>
        protected float[] m_hafSymbolProbabilities = null;
        /// <summary>
        /// Row i, column j holds how often symbol j followed symbol i. These are raw counts until
        /// FinishModel, after which each non-empty row is divided by its total.
        /// </summary>
        protected float[][] m_haafMarkovProbabilities = null;

        public Tiger_Markov(int iSeed)
        {
            m_hxRNG = new Random(iSeed);
            m_hlxSymbols = new List<Tiger_Tuple>();
        }

        public Tiger_Markov()
        {
            m_hxRNG = new Random();
            m_hlxSymbols = new List<Tiger_Tuple>();
        }

        #region Old Loading/ Saving

        /// <summary>
        /// Writes a Unicode binary file in this order: the header string, version 0, the symbol
        /// count, the two phase flags, then a count and a character per symbol. Once symbols are
        /// finished, it also writes the independent probabilities and the matrix row by row. The
        /// list count equals m_iNumSymbols at that point, because no symbol can be added after
        /// FinishSymbols. The matrix is written as it stands, so the model flag tells whether it
        /// holds counts or normalised rows.
        /// </summary>
        public void SaveToFile(string hFileName)
        {
            BinaryWriter hWriter = new BinaryWriter(File.Open(hFileName, FileMode.Create), System.Text.Encoding.Unicode);

            // write header
            string s = "TIGER_BRAIN_TRAINER_FILE";
            hWriter.Write(s);

            // write version number
            int iVersion = 0;
            hWriter.Write(iVersion);

            // write num symbols
            int iListCount = m_hlxSymbols.Count;
            hWriter.Write(iListCount);
            hWriter.Write(m_bModelFinished);
            hWriter.Write(m_bSymbolsFinished);

            // write symbol letter list
            int i;
            Tiger_Tuple hT;
            for (i = 0; i < iListCount; ++i)
            {
                hT = m_hlxSymbols[i];
                hWriter.Write(hT.m_iKey);

                hWriter.Write(hT.m_sValue);
            }

            // write out probability data if we finished it.
            if (m_bSymbolsFinished)
            {
                int j;

                // write out independant probabilities
                for (j = 0; j < m_iNumSymbols; ++j)
                {
                    hWriter.Write(m_hafSymbolProbabilities[j]);
                }

                // write out probabilities for all transitions
                for (j = 0; j < m_iNumSymbols; ++j)
                {
                    for (i = 0; i < m_iNumSymbols; ++i)
                    {
                        hWriter.Write(m_haafMarkovProbabilities[j][i]);
                    }
                }
            }

            hWriter.Close();
        }

        /// <summary>
        /// Reads the layout that SaveToFile writes, in the same order and encoding, and throws on a
        /// wrong header or on a version other than 0. The probability arrays are rebuilt only when
        /// the saved symbols flag is true; otherwise their previous contents stay.
        /// </summary>
        public void LoadFromFile(string hFileName)
        {
        	BinaryReader hReader = new BinaryReader(File.Open(hFileName, FileMode.Open, FileAccess.Read), System.Text.Encoding.Unicode);
         
            if (hReader != null)
            {
                // check header
                string hxString1, hxString2;
                hxString1 = "TIGER_BRAIN_TRAINER_FILE";
                hxString2 = hReader.ReadString();

                if (string.Compare(hxString1, hxString2) == 0)
                {
                    // check version info
                    int iVersion;
                    iVersion = hReader.ReadInt32();

                    if (iVersion == 0)
                    {
                        m_iNumSymbols = hReader.ReadInt32();
                        m_bModelFinished = hReader.ReadBoolean();
                        m_bSymbolsFinished = hReader.ReadBoolean();
                        if (m_iNumSymbols == 0)
                            m_hlxSymbols = new List<Tiger_Tuple>(1);
                        else
                            m_hlxSymbols = new List<Tiger_Tuple>(m_iNumSymbols);

                        int i, j;

                        //load symbol list
                        for (i = 0; i < m_iNumSymbols; ++i)
                        {
                            Tiger_Tuple hT = new Tiger_Tuple();
                            hT.m_iKey = hReader.ReadInt32();
                            hT.m_sValue = hReader.ReadChar();
                            m_hlxSymbols.Add(hT);
                        }

                        // if symbols finished, load probability data
                        if (m_bSymbolsFinished)
                        {
                            m_hafSymbolProbabilities = new float[m_iNumSymbols];
                            m_haafMarkovProbabilities = new float[m_iNumSymbols][];

                            for (i = 0; i < m_iNumSymbols; ++i)
                            {
                                m_haafMarkovProbabilities[i] = new float[m_iNumSymbols];
                            }

                            // load independant event probabilities
                            for (i = 0; i < m_iNumSymbols; ++i)
                            {
                                m_hafSymbolProbabilities[i] = hReader.ReadSingle();
                            }

                            // load markov probabilities
                            for (j = 0; j < m_iNumSymbols; ++j)
                            {
                                for (i = 0; i < m_iNumSymbols; ++i)
                                {
                                    m_haafMarkovProbabilities[j][i] = hReader.ReadSingle();
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Tiger_Generic_Exception("Error, unrecognised version number");
                    }
                }
                else
                {
                    throw new Tiger_Generic_Exception("Error, file is not of the correct type");
                }

                hReader.Close();
            } 
        }
        #endregion

        #region Add Methods
        /// <summary>
        /// Counts one occurrence of a character. A new character is appended with count 1. A known
        /// one is copied out, incremented, removed and re-appended, because incrementing the copy
        /// alone would not change the list. Order does not matter yet, since FinishSymbols sorts
        /// the list. Example: adding a, b, a leaves (b,1), (a,2). Throws once symbols are finished.
        /// </summary>
        public void AddSymbol([MarshalAs(UnmanagedType.U2)]char sSymbol)
        {
            if (m_bSymbolsFinished == true)
            {
                throw new Tiger_Generic_Exception("Cannot add new symbol after transitions have been added");
            }
            int iIndex;
            iIndex = m_hlxSymbols.IndexOf(new Tiger_Tuple(sSymbol, 1));
            if (iIndex < 0)
            {
                Tiger_Tuple hT = new Tiger_Tuple(sSymbol, 1);
                m_hlxSymbols.Add(hT);
                return;
            }

            Tiger_Tuple hTT = m_hlxSymbols[iIndex];
            hTT.IncrementKey();
            m_hlxSymbols.RemoveAt(iIndex);
            m_hlxSymbols.Add(hTT);
        }

        /// <summary>
        /// Counts one step from sSymbol1 to sSymbol2. The first call finishes the symbols, so every
        /// AddSymbol call must come before it. Throws for an unknown character, and after the model
        /// is finished, which the first query does.
        /// </summary>
        public void AddTransition([MarshalAs(UnmanagedType.U2)]char sSymbol1, [MarshalAs(UnmanagedType.U2)]char sSymbol2)
        {
            if (m_bModelFinished)
            {
                throw new Tiger_Generic_Exception("Cannot add transition after the model has been finalised");
            }

            if (m_bSymbolsFinished == false)
            {
                FinishSymbols();
            }

            int iIndex1, iIndex2;

            Tiger_Tuple hT = new Tiger_Tuple(sSymbol1, 1);
            iIndex1 = m_hlxSymbols.BinarySearch(hT);
            Tiger_Tuple hT1 = new Tiger_Tuple(sSymbol2, 1);
            iIndex2 = m_hlxSymbols.BinarySearch(hT1);

            if (iIndex1 < 0 || iIndex2 < 0)
            {
                throw new Tiger_Generic_Exception("Could not find symbol in symbol list");
            }

            // Raw count; FinishModel later turns each row into probabilities.
            m_haafMarkovProbabilities[iIndex1][iIndex2] += 1.0f;
        }
        #endregion

        #region Properties
        public bool ModelFinished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool bResult = m_bModelFinished;
                return bResult;
            }
        }

        public bool SymbolsFinished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool bResult = m_bSymbolsFinished;
                return bResult;
            }
        }

        public int NumSymbols
        {
            get
            {
                int iResult = m_iNumSymbols;
                return iResult;
            }
        }
        #endregion

        #region Info Retreival
        /// <summary>
        /// Finishes the symbols and the model if needed, so any later AddTransition throws, and
        /// throws for an unknown character. Example: if a was followed by b three times and by c
        /// once, the a row becomes b 0.75 and c 0.25, so a then b returns 0.75.
        /// </summary>
        public double GetTransitionProbability([MarshalAs(UnmanagedType.U2)]char sSymbol1, [MarshalAs(UnmanagedType.U2)]char sSymbol2)
        {
            if (m_bSymbolsFinished == false)
            {
                FinishSymbols();
            }

            if (m_bModelFinished == false)
            {
                FinishModel();
            }

            int iIndex1, iIndex2;
            double iResult;

            Tiger_Tuple hT = new Tiger_Tuple(sSymbol1, 1);
            iIndex1 = m_hlxSymbols.BinarySearch(hT);
            Tiger_Tuple hT1 = new Tiger_Tuple(sSymbol2, 1);
            iIndex2 = m_hlxSymbols.BinarySearch(hT1);

            if (iIndex1 < 0 || iIndex2 < 0)
            {
                throw new Tiger_Generic_Exception("Could not find symbol in list");
            }

            iResult = m_haafMarkovProbabilities[iIndex1][iIndex2];

            return iResult;
        }

        /// <summary>
        /// Draws a character likely to follow all the given states. Repeated states are dropped,
        /// keeping first occurrences in order. For k from the number of distinct states down to 2,
        /// the rows of the first k states are multiplied entry by entry, then normalised and
        /// sampled when their total is large enough. With one distinct state, or when no k works,
        /// it draws from the first state alone. An unknown state returns the first state given, and
        /// an empty array throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U2)]
        public char GetRandomTransition(char[] hasCurrentStates)
        {
            if (m_bSymbolsFinished == false)
            {
                FinishSymbols();
            }

            if (m_bModelFinished == false)
            {
                FinishModel();
            }

            int i, j, k, l, m, n;
            char cResult;


            // simple frequency of occurance check
            float[] haProbabilities;
            float fTotal;
            char[] hsInputStrings = new char[hasCurrentStates.Length];
            int iLen = 0;
           
            // The inner loop breaks at the first earlier equal state, so j reaches i only when
            // state i is new.
            for (i = 0; i < hasCurrentStates.Length; ++i)
            {
                for (j = 0; j < i; ++j)
                {
                    if (hasCurrentStates[i] == hasCurrentStates[j])
                        break;
                }

                if (j == i)
                {
                    hsInputStrings[iLen] = hasCurrentStates[i];
                    iLen++;
                }
            }
            

            haProbabilities = new float[m_iNumSymbols];

            // Example: distinct states a and b with rows a = {b 0.5, c 0.5} and b = {a 0.5, c 0.5}
            // give products a 0, b 0, c 0.25. The total is 0.25, so after normalising c is drawn
            // with probability 1.
            for (k = iLen; k > 1; k--)
            {
                for (i = 0; i < m_iNumSymbols; ++i)
                {
                    haProbabilities[i] = 1.0f;
                }

                for (m = 0; m < k; ++m)
                {
                    int iSymbol;
                    Tiger_Tuple hT;

                    hT = new Tiger_Tuple(hsInputStrings[m], 1);
                    iSymbol = m_hlxSymbols.BinarySearch(hT);
                    if (iSymbol < 0)
                    {
                        cResult = hasCurrentStates[0];
                        return cResult;
                    }

                    for (j = 0; j < m_iNumSymbols; ++j)
                    {
                        haProbabilities[j] *= m_haafMarkovProbabilities[iSymbol][j];
                    }
                }

                fTotal = 0;
                for (l = 0; l < m_iNumSymbols; ++l)
                {
                    fTotal += haProbabilities[l];
                }

                // A total at or below 0.0001 counts as no common successor, so the last of the k
                // states is dropped and the loop retries.
                if (fTotal > 0.0001f)
                {
                    fTotal = 1.0f / fTotal;

                    for (n = 0; n < m_iNumSymbols; ++n)
                    {
                        haProbabilities[n] *= fTotal;
                    }

                    cResult = GetRandomTransitionFromVector(haProbabilities);
                    return cResult;
                }
            }

            cResult = GetRandomTransition(hsInputStrings[0]);
            return cResult;
        }

        /// <summary>
        /// Draws a successor from the state's normalised row. An unknown state is returned
        /// unchanged. When the vector draw finds nothing and returns (char)0, an independent symbol
        /// is drawn instead.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U2)]
        public char GetRandomTransition([MarshalAs(UnmanagedType.U2)]char sCurrentState)
        {
            if (m_bSymbolsFinished == false)
            {
                FinishSymbols();
            }

            if (m_bModelFinished == false)
            {
                FinishModel();
            }

            Tiger_Tuple hT = new Tiger_Tuple(sCurrentState, 1);
            int iSymbol = m_hlxSymbols.BinarySearch(hT);
            if (iSymbol < 0)
            {
                return sCurrentState;
            }

            char hResult;
            hResult = GetRandomTransitionFromVector(m_haafMarkovProbabilities[iSymbol]);
            
            if (hResult != (char)0)
            {
                return hResult;
            }

            return GetRandomSymbol();
        }

        /// <summary>
        /// Finishes only the symbols, not the model, so transitions can still be added after this
        /// call.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U2)]
        public char GetRandomSymbol()
        {
            if (m_bSymbolsFinished == false)
            {
                FinishSymbols();
            }

            char cResult;            
            cResult = GetRandomTransitionFromVector(m_hafSymbolProbabilities);
            return cResult;
        }
        #endregion

        #region Saving / Loading

        /// <summary>
        /// Writes version 0 through the writer, a snapshot of every field through the formatter,
        /// including the random generator, then an end marker that LoadFromStream checks.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bResult = false;

            // write version number
            int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 hData = new SaveData_V0();

            hData.m_bModelFinished = m_bModelFinished;
            hData.m_bSymbolsFinished = m_bSymbolsFinished;
            hData.m_haafMarkovProbabilities = m_haafMarkovProbabilities;
            hData.m_hafSymbolProbabilities = m_hafSymbolProbabilities;
            hData.m_hlxSymbols = m_hlxSymbols;
            hData.m_hxRNG = m_hxRNG;
            hData.m_iNumSymbols = m_iNumSymbols;

            hFormatter.Serialize(hStream, hData);

            // write end of file position test value
            int iEnd = 975816492;
            hWriter.Write(iEnd);

            bResult = true;
            return bResult;
        }

        /// <summary>
        /// Restores every field from version 0 data, so a loaded model resumes in the phase it was
        /// saved in. Another version or a wrong end marker returns false; with a wrong marker, the
        /// fields have already been replaced.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bResult = true;

            // check version info
            int iVersion = hReader.ReadInt32();

            if (iVersion == 0)
            {
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_bModelFinished = hData.m_bModelFinished;
                m_bSymbolsFinished = hData.m_bSymbolsFinished;
                m_haafMarkovProbabilities = hData.m_haafMarkovProbabilities;
                m_hafSymbolProbabilities = hData.m_hafSymbolProbabilities;
                m_hlxSymbols = hData.m_hlxSymbols;
                m_hxRNG = hData.m_hxRNG;
                m_iNumSymbols = hData.m_iNumSymbols;

            }
            else
            {
                bResult = false;
            }

            // check end of file marker
            int iEOF = hReader.ReadInt32();
            if (iEOF != 975816492)
                bResult = false;

            return bResult;
        }

        /// <summary>
        /// Version 0 snapshot; LoadFromStream casts the deserialized object to this type.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public bool m_bSymbolsFinished = false;
            public bool m_bModelFinished = false;
            public int m_iNumSymbols = 0;
            public Random m_hxRNG;
            public List<Tiger_Tuple> m_hlxSymbols;
            public float[] m_hafSymbolProbabilities = null;
            public float[][] m_haafMarkovProbabilities = null;
        }
        #endregion

        /// <summary>
        /// Roulette-wheel draw. With R uniform in [0, 1), it adds up the entries in symbol order
        /// and returns the symbol at which the running sum first reaches R. Example: [0.2, 0.5,
        /// 0.3] with R 0.6 gives sums 0.2 then 0.7, so the second symbol. If the sum never reaches
        /// R, the first symbol with a positive entry is returned; if there is none, (char)0 is
        /// returned. The vector must have at least m_iNumSymbols entries, indexed like the sorted
        /// list.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U2)]
        protected char GetRandomTransitionFromVector(float[] hafProbabilities)
        {
            int i, j;
            char cResult;

            float SR;
            float R;
            R = (float)m_hxRNG.NextDouble();

            SR = 0.0f;
            // Search through all the probabilities until we are greater than the RNG
            for (i = 0; i < m_iNumSymbols; ++i)
            {
                SR += hafProbabilities[i];
                if (SR >= R)
                {
                    Tiger_Tuple hTiger = m_hlxSymbols[i];
                    cResult = hTiger.m_sValue;
                    return cResult;
                }
            }

            // we failed to find a match. Search for first non-zero probability. 
            // this implies the truth is actually vector = 0 in this instance
            for (j = 0; j < m_iNumSymbols; ++j)
            {
                if (hafProbabilities[j] > 0)
                {
                    Tiger_Tuple hTiger = m_hlxSymbols[j];
                    cResult = hTiger.m_sValue;
                    return cResult;
                }
            }

            // we failed clamp to zero.
            return (char)0;

        }

        /// <summary>
        /// Freezes the symbol list. Throws if it is already frozen or if there are no symbols.
        /// Sorts the list so that binary searches work and indices line up with the arrays. Then
        /// computes each symbol's independent probability and allocates a zero matrix. Example:
        /// counts a 2, b 1, c 1 sum to 4 and give 0.5, 0.25, 0.25.
        /// </summary>
        protected void FinishSymbols()
        {
            if (m_bSymbolsFinished == true)
            {
                throw new Tiger_Generic_Exception("Symbols already finished");
            }
            
            m_iNumSymbols = m_hlxSymbols.Count;

            if (m_iNumSymbols == 0)
            {
                throw new Tiger_Generic_Exception("No symbols in the model");
            }

            m_hlxSymbols.Sort();

            int iTupleSum = 0;
            int i, j;

            // calculate total number of observations
            for (i = 0; i < m_iNumSymbols; ++i)
            {
                Tiger_Tuple hT;
                hT = m_hlxSymbols[i];
                iTupleSum += hT.m_iKey;
            }

            // allocate some memory for our probability data
            m_hafSymbolProbabilities = new float[m_iNumSymbols];
            m_haafMarkovProbabilities = new float[m_iNumSymbols][];

            // calculate the probability of each event occuring independantly as well as
            // initialising the transition matrix to zero

            for (i = 0; i < m_iNumSymbols; ++i)
            {
                Tiger_Tuple hT = m_hlxSymbols[i];
                // The count is cast to float before the division, so the result is a fraction
                // rather than an integer quotient.
                m_hafSymbolProbabilities[i] = (float)hT.m_iKey / iTupleSum;

                m_haafMarkovProbabilities[i] = new float[m_iNumSymbols];
                for (j = 0; j < m_iNumSymbols; ++j)
                {
                    m_haafMarkovProbabilities[i][j] = 0.0f;
                }
            }

            m_bSymbolsFinished = true;
        }

        /// <summary>
        /// Divides each row by its total. Counts are whole numbers, so a total above 0.01 means at
        /// least one transition, and rows without any stay all zero. Requires FinishSymbols to have
        /// run, since that is where the matrix is allocated. Throws if called twice.
        /// </summary>
        protected void FinishModel()
        {
            if (m_bModelFinished == true)
            {
                throw new Tiger_Generic_Exception("Model already finished");
            }

            float fWeight;
            int i, j;

            // calculate total number of transitions out of each node (sum of all rows in the matrix)
            for (i = 0; i < m_iNumSymbols; ++i)
            {
                // sum all the columns for row i
                fWeight = 0.0f;
                for (j = 0; j < m_iNumSymbols; ++j)
                {
                    fWeight += m_haafMarkovProbabilities[i][j];
                }
                // if total greater than zero, normalise row to 1
                if (fWeight > 0.01f)
                {
                    fWeight = 1.0f / fWeight;

                    for (j = 0; j < m_iNumSymbols; ++j)
                    {
                        m_haafMarkovProbabilities[i][j] *= fWeight;
                    }
                }
            }

            m_bModelFinished = true;
        }
    }
}
