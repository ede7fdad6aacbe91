using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    /////////////////
    // public class Tiger_Crossword_Grid
    //
    // Represents a crossword grid,can fill it with words, encode it, and evaluate it
    /////////////////
    class Tiger_Crossword_Grid
    {
        // used for saving
        [Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// These fields are the layout of version 0 saved data. Keep them as they are so older
            /// data still deserializes; new fields belong in a new SaveData class with its own case
            /// in LoadFromStream.
            /// </summary>
            public int m_iSizeX;
            public int m_iSizeY;
            public char[] m_hasGrid;
            public char[] m_hasEncoding;
            public char[] m_hasDecoding;
            public List<Tiger_Crossword_Clue_Ref> m_hlxClueList;

            public bool m_bFilled;
            public bool m_bEncoded;
        };

        [Serializable]
        private class SaveData_V1
        {
            /// <summary>
            /// Version 1 layout, the one SaveToStream writes. It differs from version 0 only by
            /// m_haiFrequencies.
            /// </summary>
            public int m_iSizeX;
            public int m_iSizeY;
            public char[] m_hasGrid;
            public char[] m_hasEncoding;
            public char[] m_hasDecoding;
            public int[] m_haiFrequencies;
            public List<Tiger_Crossword_Clue_Ref> m_hlxClueList;

            public bool m_bFilled;
            public bool m_bEncoded;
        };

        /// <summary>
        /// Cells are stored row-major: cell (x, y) is at x + y * m_iSizeX, so in a 15-wide grid (3,
        /// 2) is index 33. A block cell holds '\0'. An open cell holds '_' until a word is written
        /// over it, and then an uppercase letter.
        /// </summary>
        protected int m_iSizeX, m_iSizeY;								// size of the grid
        protected char[] m_hasGrid;										// The unencoded grid
        /// <summary>
        /// Code n (1-based, as shown to the player) stands for m_hasEncoding[n - 1].
        /// m_hasDecoding[n - 1] is the player's guess for it, with '\0' meaning no guess yet.
        /// </summary>
        protected char[] m_hasEncoding;									// the list of tokens in the grid
        protected char[] m_hasDecoding;									// the decoded tokens (initially all zero)
        protected int[] m_haiFrequencies;								// frequencies of each encoding for encodes [0,NumCodes-1] (null if unencoded)
        protected List<Tiger_Crossword_Clue_Ref> m_hlxClueList;			// the list of clues
        protected bool m_bFilled;										// has the grid been filled
        protected bool m_bEncoded;										// has the grid been encoded

        //
        // grid filling members, only valid during the filling operations
        //
        protected Tiger_Crossword_List_Manager m_hListMan;
        protected Tiger_Crossword_IndexList m_hBanned;
        protected bool[] m_habCharsContained;							// index  [0..25] denotes that a corresponding character in the range [A-Z] has been present
        protected Random m_hRNG;										// random number generator
        protected int m_iNumClues;
        protected int m_iBannedStart;									// start location in the banned list. The crossword can not contain any of the words contained in this list

        /////////////////
        // Parameter Constructor
        //
        // Copy constructor
        /////////////////
        public Tiger_Crossword_Grid(Tiger_Crossword_Grid hGrid)
        {
            m_bFilled = hGrid.m_bFilled;
            m_bEncoded = hGrid.m_bEncoded;
            m_iSizeX = hGrid.m_iSizeX;
            m_iSizeY = hGrid.m_iSizeY;
            // Both grids draw from the same Random instance, so using one advances the sequence
            // the other sees.
            m_hRNG = hGrid.m_hRNG;

            // Cells go into a new array, so filling or decoding one grid leaves the other
            // untouched. The members used only while filling are not copied.
            m_hasGrid = new char[m_iSizeX * m_iSizeY];
            Array.Copy(hGrid.m_hasGrid, m_hasGrid, m_iSizeX * m_iSizeY);
            // The encoding arrays exist only once the grid is encoded, and each has NumCodes
            // entries.
            if (hGrid.m_bEncoded)
            {
                m_hasEncoding = new char[hGrid.NumCodes];
                Array.Copy(hGrid.m_hasEncoding, m_hasEncoding, hGrid.NumCodes);
                m_hasDecoding = new char[hGrid.NumCodes];
                Array.Copy(hGrid.m_hasDecoding, m_hasDecoding, hGrid.NumCodes);
                m_haiFrequencies = new int[hGrid.NumCodes];
                Array.Copy(hGrid.m_haiFrequencies, m_haiFrequencies, hGrid.NumCodes);
            }
            else
            {
                m_hasEncoding = null;
                m_hasDecoding = null;
                m_haiFrequencies = null;
            }
            
            // A new list is built, so adding or removing clues here doesn't change the source's
            // list.
            m_hlxClueList = new List<Tiger_Crossword_Clue_Ref>(hGrid.m_hlxClueList.Count);
            for(int i = 0; i < hGrid.m_hlxClueList.Count; i++)
            {
                m_hlxClueList.Add(hGrid.m_hlxClueList[i]);
            }
        }

        /////////////////
        // Parameter constructor
        //
        // Initialize all members
        /////////////////
        public Tiger_Crossword_Grid(Random hRNG)
        {
            // The cell and clue arrays stay null until Parse or LoadFromStream sets them.
            m_bFilled = false;
            m_bEncoded = false;
            m_hRNG = hRNG;
        }

        /// <summary>
        /// Every field keeps its default until LoadFromStream. m_hRNG is not part of the saved
        /// data, so a grid made this way has no generator for Fill or Encode.
        /// </summary>
        public Tiger_Crossword_Grid()
        {
        }

        /////////////////
        // public bool SaveToStream
        //
        // Save the grid to a binary stream
        /////////////////
        public bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Record layout: an int32 version, the formatter's object, then an int32 pad that
            // LoadFromStream compares. PAD_VALUE must equal the constant there.
            const int CURRENT_VERSION = 1;
            const int PAD_VALUE = 0x2D8835B1;

            hWriter.Write(CURRENT_VERSION);

            // The data object holds the grid's own array and list references; nothing is copied
            // before serializing.
            SaveData_V1 hData = new SaveData_V1();
            hData.m_bEncoded = m_bEncoded;
            hData.m_bFilled = m_bFilled;
            hData.m_hasDecoding = m_hasDecoding;
            hData.m_hasEncoding = m_hasEncoding;
            hData.m_hasGrid = m_hasGrid;
            hData.m_haiFrequencies = m_haiFrequencies;
            hData.m_hlxClueList = m_hlxClueList;
            hData.m_iSizeX = m_iSizeX;
            hData.m_iSizeY = m_iSizeY;

            hFormatter.Serialize(hStream, hData);
            hWriter.Write(PAD_VALUE);

            return true;
        }

        /////////////////
        // public bool LoadFromStream
        //
        // Initialize the grid from a binary stream
        /////////////////
        public bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            const int PAD_VALUE = 0x2D8835B1;

            bool bSuccess = true;

            // The version decides which SaveData class the formatter is expected to return, so it
            // is read first.
            int iVersion = hReader.ReadInt32();
            switch (iVersion)
            {
                case 0:
                    {
                        SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        // Version 0 saves have no frequencies, so they are recomputed below.
                        // CalculateFrequencies reads the encoding, the cells and the sizes, so it
                        // must stay after these assignments.
                        m_bEncoded = hData.m_bEncoded;
                        m_bFilled = hData.m_bFilled;
                        m_hasDecoding = hData.m_hasDecoding;
                        m_hasEncoding = hData.m_hasEncoding;
                        m_hasGrid = hData.m_hasGrid;
                        m_hlxClueList = hData.m_hlxClueList;
                        m_iSizeX = hData.m_iSizeX;
                        m_iSizeY = hData.m_iSizeY;
                        // frequencies were added to the file in version 1
                        CalculateFrequencies();
                        break;
                    }
                case 1:
                    {
                        // frequencies added in version 1
                        SaveData_V1 hData = (SaveData_V1)hFormatter.Deserialize(hStream);
                        m_bEncoded = hData.m_bEncoded;
                        m_bFilled = hData.m_bFilled;
                        m_hasDecoding = hData.m_hasDecoding;
                        m_hasEncoding = hData.m_hasEncoding;
                        m_hasGrid = hData.m_hasGrid;
                        m_haiFrequencies = hData.m_haiFrequencies;
                        m_hlxClueList = hData.m_hlxClueList;
                        m_iSizeX = hData.m_iSizeX;
                        m_iSizeY = hData.m_iSizeY;
                        break;
                    }
                default:
                    {
                        // An unknown version leaves the fields untouched and reports failure.
                        bSuccess = false;
                        break;
                    }
            }

            // The pad is checked for every version. A false result can still leave the fields
            // already overwritten from the stream.
            int iIntegrityCheck = hReader.ReadInt32();
            if (iIntegrityCheck != PAD_VALUE)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /////////////////
        // public char GetCell
        //
        // Get the value of a cell (empty cells are '\0', dummy cells are '_')
        /////////////////
        public char GetCell(int iX, int iY)
        {
            // Callers must keep iX in [0, SizeX) and iY in [0, SizeY). An out-of-range iX lands on
            // a neighbouring row rather than throwing.
            return m_hasGrid[iX + iY * m_iSizeX];
        }

        /////////////////
        // public void SetCell
        // 
        // Set the value of a grid cell
        /////////////////
        public void SetCell(int iX, int iY, char sValue)
        {
            m_hasGrid[iX + iY * m_iSizeX] = sValue;
        }

        /////////////////
        // public bool IsCellEncoded
        //
        // Is the cell still showing its encoded value (not yet decoded)
        /////////////////
        public bool IsCellEncoded(int iX, int iY)
        {
            if (m_hasGrid[iX + iY * m_iSizeX] == '\0')
            {
                return false;
            }
            else
            {
                // Any guess, right or wrong, ends the encoded state; IsCellCorrect is what checks
                // the letter.
                int iCell = GetEncodedCell(iX, iY);
                return m_hasDecoding[iCell - 1] == '\0';
            }
        }

        /////////////////
        // public bool IsCellCorrect
        //
        // is the cell both encoded and decoded
        /////////////////
        public bool IsCellCorrect(int iX, int iY)
        {
            if (m_hasGrid[iX + iY * m_iSizeX] == '\0')
            {
                return false;
            }
            else
            {
                int iCell = GetEncodedCell(iX, iY);
                // Compares the guess for this cell's code with the letter actually stored in the
                // cell.
                return m_hasDecoding[iCell - 1] == m_hasGrid[iX + iY * m_iSizeX];
            }
        }

        /////////////////
        // public bool IsCodeCorrect
        //
        // Is the unencoded state showing that the specified code has been inserted correctly
        /////////////////
        public bool IsCodeCorrect(int iCode)
        {
            // iCode is 1-based. Revealed codes pass, because RevealNCells copies the encoding into
            // the decoding.
            return m_hasEncoding[iCode - 1] == m_hasDecoding[iCode - 1];
        }

        /////////////////
        // public int GetEncodedCell
        //
        // Get the encoded value at a particular cell. The result is the array index [1..n] 
        /////////////////
        public int GetEncodedCell(int iX, int iY)
        {
            char sEncoded = m_hasGrid[iX + iY * m_iSizeX];
            if (sEncoded == '\0')
            {
                return 0;
            }
            else
            {
                // IndexOf gives -1 for a symbol not in the encoding, which maps to 0, the same
                // value as a block.
                return Array.IndexOf(m_hasEncoding, sEncoded) + 1;
            }
        }


        /////////////////
        // public string GetCellText
        //
        // Get the characters to display in a cell (encoded, decoded or empty)
        /////////////////
        public string GetCellText(int iX, int iY)
        {
            if (m_hasGrid[iX + iY * m_iSizeX] == '\0')
            {
                return null;
            }
            else if (IsCellEncoded(iX, iY))
            {
                // Shows the 1-based code number, for example "7".
                return String.Format("{0:D}", GetEncodedCell(iX, iY));
            }
            else
            {
                return String.Format("{0}", m_hasDecoding[GetEncodedCell(iX, iY) - 1]);
            }
            
        }

        /////////////////
        // public string GetDecodeText
        //
        // Get the decoded character for a symbol (returns an empty string if the symbol has not been decoded)
        /////////////////
        public string GetDecodeText(int iCode)
        {
            if (m_hasDecoding[iCode - 1] == '\0')
            {
                return "";
            }
            else
            {
                return String.Format("{0}", m_hasDecoding[iCode - 1]);
            }
        }

        /////////////////
        // public bool SetDecode
        //
        // Set the decoded character. Returns true if the character is different from its
        // current settings
        /////////////////
        public bool SetDecode(int iRef, char sDecode)
        {
            // Code 0 is what GetEncodedCell returns for a block, so it has no decoding slot.
            if (iRef == 0)
            {
                return false;
            }
            else if (m_hasDecoding[iRef - 1] != sDecode)
            {
                m_hasDecoding[iRef - 1] = sDecode;
                return true;
            }
            else
            {
                return false;
            }
        }

        /////////////////
        // public bool IsCharDecoded
        //
        // Does the grid have enough information to decode the specified character
        /////////////////
        public bool IsCharDecoded(char sChar)
        {
            // Encode adds each symbol only once, so the first match is the only one.
            for(int i = 0; i < m_hasEncoding.Length; i++)
            {
                if(m_hasEncoding[i] == sChar)
                {
                    return (m_hasEncoding[i] == m_hasDecoding[i]);
                }
            }

            return false;
        }

        /////////////////
        // public bool IsFinished
        //
        // Is the current grid encoded and decoded properly
        /////////////////
        public bool IsFinished()
        {
            // Comparing codes is enough, since each code covers every cell holding its letter.
            for(int i = 0; i < NumCodes; i++)
            {
                if(!IsCodeCorrect(i + 1))
                {
                    return false;
                }
            }

            return true;
        }

        /////////////////
        // public int PercentComplete
        //
        // Get the percentage of cells that are filled correctly. 100 means complete
        /////////////////
        public int PercentComplete()
        {
            int iOK = 0;
            int iTotal = 0;
            // Only non-block cells count. Integer division truncates, so 37 correct out of 40
            // gives 92. The grid must hold at least one non-block cell, because iTotal is the
            // divisor.
            int iGrid = m_iSizeX * m_iSizeY;
            for(int i = 0; i < iGrid; i++)
            {
                if(m_hasGrid[i] != '\0')
                {
                    iTotal++;
                    if(IsCellCorrect(i % m_iSizeX, i / m_iSizeX))
                    {
                        iOK++;
                    }
                }
            }

            return (iOK * 100) / iTotal;
        }

        /////////////////
        // public Tiger_Crossword_Constraint GetClueConstraint
        //
        // Get the constraint for the specified clue
        /////////////////
        public Tiger_Crossword_Constraint GetClueConstraint(int iIndex)
        {
            return new Tiger_Crossword_Constraint(GetClueFromGrid(iIndex));
        }

        //////////////////
        // public bool Fill
        //
        // Fill the grid with characters
        /////////////////
        public bool Fill(Tiger_Crossword_List_Manager hListMan, Tiger_Crossword_IndexList hBannedWords)
        {
            // setup state parameters
            m_hListMan = hListMan;
            // These members only matter for this call; TryFill reads them throughout its
            // recursion.
            m_hBanned = hBannedWords;
            m_iNumClues = NumClues;
            m_iBannedStart = hBannedWords.Count;
            m_habCharsContained = new bool[26];
            for(int i = 0; i < 26; i++)
            {
                m_habCharsContained[i] = false;
            }

            // TryFill adds each placed word to hBannedWords and leaves it there on success. After
            // this call the list also holds this grid's words, even when the letter check below
            // fails.
            if (!TryFill(0))
            {
                return false;
            }
            else
            {
                bool bOK = true;
                // A fill is accepted only if every letter A to Z appears somewhere. Otherwise the
                // result is false, the words stay written in the grid and m_bFilled is left
                // unchanged.
                for(int i = 0; i < 26; i++)
                {
                    if(!m_habCharsContained[i])
                    {
                        bOK = false;
                    }
                }

                if(bOK)
                {
                    m_bFilled = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /////////////////
        // public void Encode
        //
        // Constructs a random encoding of the grid
        /////////////////
        public void Encode()
        {
            // Call this after Fill. Every non-block cell counts as a symbol, so a cell still
            // holding '_' would get a code of its own.
            int iGrid = m_iSizeX * m_iSizeY;
            List<char> hTemp = new List<char>(32);

            // find all the uses of symbols
            for(int i = 0; i < iGrid; i++)
            {
                char c = m_hasGrid[i];
                // Each symbol is collected once, in grid order, so NumCodes is the number of
                // distinct letters. After a successful Fill that is 26.
                if (c != '\0' && hTemp.IndexOf(c) == -1)
                {
                    hTemp.Add(c);
                }
            }

            int iNumChars = hTemp.Count;
            // randomize the list
            for(int i = 0; i < iNumChars; i++)
            {
                // Swaps each position with a random one to put the codes in random order. Code n
                // ends up as hTemp[n - 1].
                int iRand = m_hRNG.Next(0, iNumChars);
                char cTemp = hTemp[i];
                hTemp[i] = hTemp[iRand];
                hTemp[iRand] = cTemp;
            }

            m_hasEncoding = hTemp.ToArray();
            // Frequencies are ranked from the new encoding, so this call must follow the
            // assignment above.
            CalculateFrequencies();

            // setup the grid
            m_hasDecoding = new char[iNumChars];
            // All '\0' means the player has guessed nothing. m_bEncoded is set last, once all the
            // arrays exist.
            Array.Clear(m_hasDecoding, 0, iNumChars);
            m_bEncoded = true;
        }

        public void CalculateFrequencies()
        {
            // With no encoding there is nothing to rank, and m_haiFrequencies is left as it is.
            if (m_hasEncoding != null)
            {
                int iAlphabetSize = m_hasEncoding.Length;
                int iGrid = m_iSizeX * m_iSizeY;
                int[] haiNumAppears = new int[iAlphabetSize];
                Array.Clear(haiNumAppears, 0, iAlphabetSize);
                // get the number of appearances for each character in the alphabet
                for (int i = 0; i < iAlphabetSize; i++)
                {
                    char cSymbol = m_hasEncoding[i];
                    // count the number of times it appears in the grid
                    for (int j = 0; j < iGrid; j++)
                    {
                        if (m_hasGrid[j] == cSymbol)
                        {
                            haiNumAppears[i]++;
                        }
                    }
                }

                // calculate an index for each letter. This is an arbitrary index used around the game to rank alphabets. The goal is to determine which letters should be 'given'
                // for each letter, compare it against the other letters, and count how many of the other letters appear more frequently
                m_haiFrequencies = new int[iAlphabetSize];
                // m_haiFrequencies[i] is the number of codes seen strictly more often than code i,
                // so the commonest code gets 0 and ties share a rank. Counts E=12, T=9, A=9, Z=1
                // give E 0, T 1, A 1, Z 3.
                for (int i = 0; i < iAlphabetSize; i++)
                {
                    int iNumLess = 0;
                    int iToCompare = haiNumAppears[i];
                    for (int j = 0; j < iAlphabetSize; j++)
                    {
                        if (haiNumAppears[j] > iToCompare)
                        {
                            iNumLess++;
                        }
                    }

                    m_haiFrequencies[i] = iNumLess;
                }
            }
        }

        public void RevealNCells(int iNumToReveal)
        {
            // Without frequencies nothing is revealed.
            if (m_haiFrequencies != null)
            {
                int iAlphabetSize = m_haiFrequencies.Length;

                int numRevealed = 0;
                int min = 8;
                int max = 15;
                // Reveals only codes ranked 8 to 14, so neither the commonest nor the rarest
                // letters are given. Codes are taken in code order, which Encode made random. If
                // too few codes fall in that band, fewer than iNumToReveal are revealed.
                for (int i = 0; i < iAlphabetSize && numRevealed < iNumToReveal; i++)
                {
                    if (m_haiFrequencies[i] >= min && m_haiFrequencies[i] < max)
                    {
                        // Copying the encoding into the guess slot makes IsCodeCorrect true and
                        // makes the cells show their letter.
                        m_hasDecoding[i] = m_hasEncoding[i];
                        numRevealed++;
                    }
                }
            }
        }

        //////////////////
        // public property NumClues
        /////////////////
        public int NumClues { get { return m_hlxClueList.Count; } }

        /////////////////
        // public property Filled
        /////////////////
        public bool Filled { get { return m_bFilled; } }

        /////////////////
        // public property NumCodes
        /////////////////
        public int NumCodes { get { return m_hasEncoding.Length; } }

        // get the x size of the grid
        public int SizeX { get { return m_iSizeX; } }
        
        // get the y size of the grid
        public int SizeY { get { return m_iSizeY; } }

        /////////////////
        // protected char[] GetClueFromGrid
        //
        // extract a clue from the grid, unfilled entries are '\0'
        /////////////////
        protected char[] GetClueFromGrid(int iClue)
        {
            char[] hasClue;
            int iX;
            int iY;
            int iStart;
            TIGER_GRID_DIRECTION iDirection;
            int iLength;
            int iDiffX;
            int iDiffY;

            iStart = m_hlxClueList[iClue].Start;
            iDirection = m_hlxClueList[iClue].Direction;
            iDiffX = Tiger_Game.GetDiffXForDirection(iDirection);
            iDiffY = Tiger_Game.GetDiffYForDirection(iDirection);
            
            iLength = m_hlxClueList[iClue].Length;

            hasClue = new char[iLength];
            for(int i = 0; i < iLength; i++)
            {
                hasClue[i] = m_hasGrid[iStart];
                // One step moves iDiffX columns and iDiffY rows, so going south in a 15-wide grid
                // adds 15 per letter. Cells are copied exactly as stored.
                iStart = iStart + iDiffX + m_iSizeX * iDiffY;
            }

            return hasClue;
        }

        /////////////////
        // SetClueInGrid
        //
        // Insert a clue into the grid
        /////////////////
        protected void SetClueInGrid(int iClue, char[] hasClue)
        {
            // hasClue needs at least the clue's length. Crossing cells are overwritten too, which
            // is why TryFill keeps the old contents to write back.
            Tiger_Crossword_Clue_Ref hRef = m_hlxClueList[iClue];
            int iStart = hRef.Start;
            int iLength = hRef.Length;
            TIGER_GRID_DIRECTION iDirection = hRef.Direction;

            int iDiffX = Tiger_Game.GetDiffXForDirection(iDirection);
            int iDiffY = Tiger_Game.GetDiffYForDirection(iDirection);

            for(int i = 0; i < iLength; i++)
            {
                m_hasGrid[iStart] = hasClue[i];
                iStart = iStart + iDiffX + m_iSizeX * iDiffY;
            }
        }


        /////////////////
        // protected bool TryFill
        //
        // recursive algorithm to try to fill cells
        /////////////////
        protected bool TryFill(int iClue)
        {
            // don't check for success, since we only need one word, and the index list doesn't matter after the first add
            if (iClue == m_iNumClues)
            {
                // iClue counts the words placed so far, not which clue comes next. Reaching the
                // clue count means every clue has a word.
                return true;
            }
            else
            {
                // 
                // find the next vacant clue
                //
                int iLeast = 100000000;
                Tiger_Crossword_IndexList hMatches = null;
                int iNextClue = -1;

                // These are the letters in use on entry. They rank the candidates and undo the
                // letter marks of a failed candidate.
                bool[] habOldChars = new bool[26];
                Array.Copy(m_habCharsContained, habOldChars, 26);

                // Picks the open clue with the fewest candidates. The MinSizeForConstraint figure
                // is checked first, and the full candidate list is built only when that figure is
                // below the current best.
                for (int i = 0; i < m_iNumClues; i++)
                {
                    Tiger_Crossword_Constraint hConstraint = GetClueConstraint(i);
                    if (!hConstraint.Completed)
                    {
                        int iApprox = m_hListMan.MinSizeForConstraint(hConstraint, m_hBanned);

                        if (iApprox < iLeast)
                        {
                            Tiger_Crossword_IndexList hIndices = m_hListMan.SatisfyConstraint(hConstraint, m_hBanned);
                            if (hIndices.Count < iLeast)
                            {
                                iLeast = hIndices.Count;
                                hMatches = hIndices;
                                iNextClue = i;
                            }
                        }
                    }
                    else if (m_hListMan.MinSizeForConstraint(hConstraint, new Tiger_Crossword_IndexList()) == 0)
                    {
                        // This is checked with an empty banned list, so a crossing that spells an
                        // already used word still passes. Nothing has changed at this level yet,
                        // so there is nothing to undo.
                        return false;   // completed by its crossings, but not a word
                    }
                }

                if (iNextClue == -1)
                {
                    return true;    // every entry is complete, the last ones by their crossings
                }
                if (iLeast == 0)
                {
                    // Some open clue has no word that fits, so the caller moves on to its next
                    // candidate.
                    return false;
                }
                else
                {
                    // Keeps the clue's current cells, crossing letters included, to write back if
                    // every candidate fails.
                    char[] hasOld = GetClueFromGrid(iNextClue);
                    int[] aiMatchArray = new int[iLeast];

                    // randomize the connections
                    for(int i = 0; i < iLeast; i++)
                    {
                        aiMatchArray[i] = i;
                    }

                    // Random order of the candidate positions in hMatches.
                    for(int i = 0; i < iLeast; i++)
                    {
                        int j = m_hRNG.Next(0, iLeast);
                        int z = aiMatchArray[i];
                        aiMatchArray[i] = aiMatchArray[j];
                        aiMatchArray[j] = z;
                    }

                    // don't filter last, since it will get chosen anyway
                    for(int i = iLeast - 1, j = 0; j < i; j++)
                    {
                        // Candidates made only of letters already in use are swapped to the back,
                        // so words bringing a new letter are tried first. After a swap, i shrinks
                        // the front and j is rechecked, since another candidate now sits there.
                        // With A, E and T in use, TEA goes back and CAT stays in front. Every
                        // candidate is still tried.
                        int iList = hMatches.GetIndex(aiMatchArray[j]);
                        string hsNewItem = m_hListMan.GetWordForIndex(iList);
                        
                        // check if we can push down the number of candidates for an entry by checking the value of each character
                        bool bFoundNewChar = false;
                        for(int k = 0; k < hsNewItem.Length; k++)
                        {
                            if (!habOldChars[hsNewItem[k] - 'A'])
                            {
                                bFoundNewChar = true;
                            }
                        }

                        if (!bFoundNewChar)
                        {
                            int iTemp = aiMatchArray[j];
                            aiMatchArray[j] = aiMatchArray[i];
                            aiMatchArray[i] = iTemp;
                            i--;
                            j--;
                        }
                    }

                    for (int i = 0; i < iLeast; i++)
                    {
                        int iPick = hMatches.GetIndex(aiMatchArray[i]);
                        string hsClue = m_hListMan.GetWordForIndex(iPick);
                        // The next candidate overwrites the same cells, so the cells are only
                        // restored after the loop. Banning the word stops another clue in this
                        // grid from using it.
                        SetClueInGrid(iNextClue, hsClue.ToCharArray());

                        // insert it into the banned list
                        UInt32 uiOld = m_hBanned.AddIndex(iPick);

                        // insert the characters into the character list
                        for (int k = 0; k < hsClue.Length; k++)
                        {
                            // Letters must be 'A' to 'Z'; any other character indexes outside the
                            // 26 flags.
                            m_habCharsContained[hsClue[k] - 'A'] = true;
                        }

                        if (TryFill(iClue + 1))
                        {
                            return true;
                        }

                        
                        // restore
                        Array.Copy(habOldChars, m_habCharsContained, 26);
                        // Passing back what AddIndex returned removes this word's entry. Deeper
                        // calls have already undone their own changes before returning false.
                        m_hBanned.RemoveLast(uiOld);
                    }

                    // this clue could not be set, clear it out and return false
                    SetClueInGrid(iNextClue, hasOld);
                    return false;
                }
            }
        }

        /////////////////
        // GenerateClueRefs
        //
        // Generates an array of clue refs out of the grid
        /////////////////
        protected void GenerateClueRefs()
        {
            // Must run while open cells still hold '_', because Trace counts only '_'. Clues are
            // listed in row-major order of their first cell, with across before down at the same
            // cell.
            m_hlxClueList = new List<Tiger_Crossword_Clue_Ref>(32);
            for (int i = 0; i < m_iSizeY; i++)
            {
                for(int j = 0; j < m_iSizeX; j++)
                {
                    if(GetCell(j, i) == '_')
                    {
                        // check for both horizontal and vertical words starting here
                        if (j == 0 || GetCell(j - 1, i) == '\0')
                        {
                            // A word starts here only when the cell to its west is the edge or a
                            // block. Runs of a single cell are not clues.
                            int iSize = Trace(j, i, TIGER_GRID_DIRECTION.TIGER_DIR_EAST);
                            if (iSize > 1)
                            {
                                m_hlxClueList.Add(new Tiger_Crossword_Clue_Ref(j + i * m_iSizeX, iSize, TIGER_GRID_DIRECTION.TIGER_DIR_EAST));
                            }
                        }


                        if (i == 0 || GetCell(j, i - 1) == '\0')
                        {
                            // Same rule going down: the cell above must be the edge or a block.
                            int iSize = Trace(j, i, TIGER_GRID_DIRECTION.TIGER_DIR_SOUTH);
                            if (iSize > 1)
                            {
                                m_hlxClueList.Add(new Tiger_Crossword_Clue_Ref(j + i * m_iSizeX, iSize, TIGER_GRID_DIRECTION.TIGER_DIR_SOUTH));
                            }
                        }
                    }
                }
            }
        }

        /////////////////
        // protected int Trace
        //
        // trace a clue from a single start
        /////////////////
        protected int Trace(int iX, int iY, TIGER_GRID_DIRECTION eDirection)
        {
            int iDiffX;
            int iDiffY;
            int iSize = 0;

            iDiffX = Tiger_Game.GetDiffXForDirection(eDirection);
            iDiffY = Tiger_Game.GetDiffYForDirection(eDirection);

            int i = iX;
            int j = iY;
            // Stops at the grid edge or at the first cell that isn't '_'. The start cell counts,
            // so a lone open cell gives 1.
            while(i >= 0 && i < m_iSizeX && j >= 0 && j < m_iSizeY && GetCell(i, j) == '_')
            {
                iSize++;
                i += iDiffX;
                j += iDiffY;
            }

            return iSize;
        }

        /////////////////
        // public Tiger_Crossword_Grid Parse
        //
        // Load a grid from its text representation
        /////////////////
        public static Tiger_Crossword_Grid Parse(string hTextRep, Random hRNG)
        {
            // Null or empty text gives null, and so does a malformed size. Only a pattern whose
            // length doesn't match the size throws.
            if(hTextRep == null || hTextRep.Length == 0)
            {
                return null;
            }
            else
            {
                // The expected form is "[WxH]" followed by the cell pattern, as in
                // "[15x15]1101...". After splitting on the brackets, the first non-empty piece is
                // the size and the piece after it is the pattern.
                string[] ahsParts = hTextRep.Split(new char[] { '[', ']' });
                int i;

                if (ahsParts == null || ahsParts.Length == 0)
                {
                    return null;
                }
                else
                {
                    for (i = 0; i < ahsParts.Length; i++)
                    {
                        if (ahsParts[i].Length > 0)
                        {
                            break;
                        }
                    }

                    if (i == ahsParts.Length || ahsParts[i].Length == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // get the grid size
                        string[] ahsDim = ahsParts[i].Split(new char[] { 'x', 'X' });
                        if (ahsDim == null || ahsDim.Length < 2)
                        {
                            return null;
                        }
                        else
                        {
                            int[] aiDim = { 0, 0 };
                            int j;
                            int iCount = 0;
                            for (j = 0; j < ahsDim.Length; j++)
                            {
                                if (ahsDim[j].Length > 0)
                                {
                                    // Non-numeric text makes Convert.ToInt32 throw rather than
                                    // return null. Values outside 1 to 98 are dropped, which then
                                    // fails the check for two values below.
                                    int iTemp = Convert.ToInt32(ahsDim[j]);
                                    if (iTemp > 0 && iTemp < 99)
                                    {
                                        aiDim[iCount] = iTemp;
                                        iCount++;
                                    }
                                }
                            }

                            if (iCount != 2)
                            {
                                return null;
                            }
                            else
                            {
                                // count the number of allowable characters in the grid
                                int iDesired = 0;
                                // Only '1' (open) and '0' (block) count; any other character in
                                // the pattern is ignored.
                                for (j = 0; j < ahsParts[i + 1].Length; j++)
                                {
                                    if (ahsParts[i + 1][j] == '1' || ahsParts[i + 1][j] == '0')
                                    {
                                        iDesired++;
                                    }
                                }

                                // The pattern holds only the first half of the cells, rounded up.
                                // A 15x15 grid has 225 cells, so 113 are given.
                                int iGrid = (aiDim[0] * aiDim[1] + 1) / 2;
                                if (iDesired != iGrid)
                                {
                                    throw new Tiger_Generic_Exception("Dimensions do not match information in input string");
                                }

                                Tiger_Crossword_Grid hGrid = new Tiger_Crossword_Grid(hRNG);
                                hGrid.m_iSizeX = aiDim[0];
                                hGrid.m_iSizeY = aiDim[1];
                                hGrid.m_hasGrid = new char[hGrid.m_iSizeX * hGrid.m_iSizeY];

                                // fill it with '0' and '1' initially
                                int iPlace = 0;
                                // Cells are filled in pattern order, row-major.
                                for (j = 0; j < ahsParts[i + 1].Length; j++)
                                {
                                    if (ahsParts[i + 1][j] == '1')
                                    {
                                        hGrid.m_hasGrid[iPlace] = '_';
                                        iPlace++;
                                    }
                                    else if (ahsParts[i + 1][j] == '0')
                                    {
                                        hGrid.m_hasGrid[iPlace] = '\0';
                                        iPlace++;
                                    }
                                }

                                // Fill it in to make a doubly symmetric grid
                                iPlace = 0;
                                // The remaining cells mirror the given ones through the centre, so
                                // cell k equals cell N-1-k. For 15x15, cells 224 down to 113 copy
                                // cells 0 to 111, and cell 112 is the centre.
                                for (j = hGrid.m_iSizeX * hGrid.m_iSizeY - 1; j >= iDesired; j--, iPlace++)
                                {
                                    hGrid.m_hasGrid[j] = hGrid.m_hasGrid[iPlace];
                                }

                                // The clue refs need the finished cell pattern, so this call comes
                                // last.
                                hGrid.GenerateClueRefs();

                                return hGrid;
                            }
                        }
                    }
                }
            }
        }

    };
}
