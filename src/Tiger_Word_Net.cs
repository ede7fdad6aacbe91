/*
 * Builds letter nets of linked records, either a rectangular grid or concentric polygon rings
 * around a centre, through the CreateGrid and CreatePolygon factories. A grid can be seeded with
 * dictionary words along straight lines, after which the remaining empty records are filled from a
 * Markov model that conditions each new letter on its filled neighbours. GetWordList then scans a
 * grid back for dictionary words in the given directions. The shared Random travels with the
 * records, and SaveToStream and LoadFromStream write and read the whole state in one framed block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace BrainTrainer
{
    /// <summary>
    /// One cell of a net: a character, '\0' while empty, and a list of links to neighbouring
    /// records that is created on the first AddLink.
    /// </summary>
    [System.Serializable]
    class Tiger_Net_Record
    {
        protected int m_iIndex;
        protected char m_sCharacter;
        /// <summary>
        /// Kept equal to the list's count by AddLink and used as the loop bound over the links.
        /// </summary>
        protected int m_iNumLinks;
        protected List<Tiger_Net_Record> m_hlxLinks; 

        public Tiger_Net_Record(int iIndex)
        {
            m_iIndex = iIndex;
            m_sCharacter = '\0';
            m_iNumLinks = 0;
            m_hlxLinks = null;
        }

        public void AddLink(Tiger_Net_Record hxLink)
        {
            if(m_hlxLinks == null)
                m_hlxLinks = new List<Tiger_Net_Record>();

            m_hlxLinks.Add(hxLink);
            ++m_iNumLinks;
        }

        /// <summary>
        /// Counts linked records holding a character; it throws for a record with no links, so it
        /// relies on the factories having linked every record.
        /// </summary>
        public int CountFilledNeighbours()
        {
            if (m_hlxLinks == null)
                throw new Tiger_Generic_Exception("Should not be called if no neighbours exist");
            
            int iCount = 0;
            for(int i = 0; i < m_iNumLinks; ++i)
                if(m_hlxLinks[i].Character != '\0')
                    ++iCount;
            return iCount;
        }
 
        /// <summary>
        /// Returns null when the record has no links; an index past NumLinks throws from the list.
        /// </summary>
        public Tiger_Net_Record GetLink(int iIndex)
        {

            if (m_hlxLinks != null)
                return m_hlxLinks[iIndex];
            else
                return null;
        }

        public int NumLinks { get { return m_iNumLinks; } }
        public char Character { get { return m_sCharacter; } set { m_sCharacter = value; } }
    }

    partial class Tiger_Word_Net : Tiger_Saveable
    {
        /// <summary>
        /// Serialisable mirror of every field, so a whole net is written in one formatter call; the
        /// records go in as an object graph, so their links come back with them.
        /// </summary>
        [System.Serializable]
        protected class SaveData_VO
        {
            public List<string> m_hlxAddedWordList;
            public Tiger_Net_Record[] m_haxNet;
            public System.Random m_hxRNG;
            public int m_iElements;
            public int m_iSizeX, m_iSizeY, m_iLayers, m_iSides;
        }

        /// <summary>
        /// Words placed by FillGridFromDictionary, in lower case; the list is recreated on each
        /// fill.
        /// </summary>
        protected List<string> m_hlxAddedWordList;
        protected Tiger_Net_Record[] m_haxNet;
        protected System.Random m_hxRNG;
        protected int m_iElements;
        /// <summary>
        /// A net is a grid when SizeX and SizeY are nonzero and a polygon when Layers and Sides are
        /// nonzero; each factory sets one pair and leaves the other at zero.
        /// </summary>
        protected int m_iSizeX, m_iSizeY;
        protected int m_iLayers, m_iSides;

        /// <summary>
        /// Allocates iSize empty, unlinked records whose index matches their array slot; the
        /// factories then set the shape and add links.
        /// </summary>
        protected Tiger_Word_Net(int iSize)
        {
            m_iElements = iSize;
            m_iSizeX = m_iSizeY = m_iLayers = m_iSides = 0;
            m_haxNet = new Tiger_Net_Record[iSize];

            for (int i = 0; i < iSize; ++i)
                m_haxNet[i] = new Tiger_Net_Record(i);

            m_hxRNG = new System.Random();
        }

        /// <summary>
        /// Leaves every field at its default, so the net has no records until LoadFromStream
        /// assigns them; GetElement returns '\0' in that state.
        /// </summary>
        public Tiger_Word_Net()
        {
        }

        /// <summary>
        /// Writes a zero int, the serialised field snapshot, then a fixed trailing int, and always
        /// returns true.
        /// </summary>
        public virtual bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            int iMagic = 0x00000000;
            hWriter.Write(iMagic);

            SaveData_VO hSave = new SaveData_VO();
            hSave.m_haxNet = m_haxNet;
            hSave.m_hlxAddedWordList = m_hlxAddedWordList;
            hSave.m_hxRNG = m_hxRNG;
            hSave.m_iElements = m_iElements;
            hSave.m_iLayers = m_iLayers;
            hSave.m_iSides = m_iSides;
            hSave.m_iSizeX = m_iSizeX;
            hSave.m_iSizeY = m_iSizeY;
            hFormatter.Serialize(hStream, hSave);

            iMagic = 0x5190608D; // WordNet Save Data magic number
            hWriter.Write(iMagic);

            return true;
        }

        /// <summary>
        /// Mirrors SaveToStream: a nonzero header skips deserialisation but the trailer is still
        /// read, and either mismatch makes the result false.
        /// </summary>
        public virtual bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bRes = true;

            int iMagic = hReader.ReadInt32();
            if(iMagic != 0x00000000)
                bRes = false;
            else
            {
                SaveData_VO hSave = (SaveData_VO)hFormatter.Deserialize(hStream);
                m_haxNet = hSave.m_haxNet;
                m_hlxAddedWordList = hSave.m_hlxAddedWordList;
                m_hxRNG = hSave.m_hxRNG;
                m_iElements = hSave.m_iElements;
                m_iLayers = hSave.m_iLayers;
                m_iSides = hSave.m_iSides;
                m_iSizeX = hSave.m_iSizeX;
                m_iSizeY = hSave.m_iSizeY;
            }

            iMagic = hReader.ReadInt32();
            if (iMagic != 0x5190608D)
                bRes = false;
            
            return bRes;
        }

        public bool IsPolygon()
        {
            return (m_iLayers != 0 && m_iSides != 0) ? true : false;
        }

        public bool IsGrid()
        {
            return (m_iSizeX != 0 && m_iSizeY != 0) ? true : false;
        }

        public char GetElement(int iIndex)
        {
            if (m_haxNet == null)
                return '\0';
            else
                return m_haxNet[iIndex].Character;
        }

        /// <summary>
        /// Empties every character but keeps links, dimensions and the word list.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_iElements; ++i)
                m_haxNet[i].Character = '\0';
        }

        /// <summary>
        /// For each of iMaxWords words up to ten attempts are made; each attempt draws up to five
        /// random dictionary words to find one not yet placed, then tries directions in turn.
        /// Failed words are skipped, so fewer than iMaxWords may end up placed.
        /// </summary>
        public void FillGridFromDictionary(Tiger_Dictionary hxDict, int iMaxWords, int iNumDirections)
        {
            string sWord;
            int i, j, iDirection, p;
            m_hlxAddedWordList = new List<string>(iMaxWords);

            System.ValueType hxPlace;
            // The start direction is drawn once and carried across words, because the inner loop
            // advances it after every try, so successive words begin from different directions.
            iDirection = m_hxRNG.Next(0, iNumDirections);

            for (int iWord = 0; iWord < iMaxWords; ++iWord)
            {
                for (int iAttempt = 0; iAttempt < 10; ++iAttempt)
                {
                    //Look for a valid word
                    sWord = null;
                    for (i = 0; i < 5; ++i)
                    {
                        sWord = string.Copy(hxDict.GetWord(m_hxRNG.Next(0, hxDict.NumWords), true)).ToLower();
                        if (!m_hlxAddedWordList.Contains(sWord))
                            break;
                    }
                    if (i == 5) //Couldn't find a word that wasn't already in the grid
                        continue;

                    //Look for a valid direction and place
                    hxPlace = null;
                    // For each direction FindGridWordPlace is tried with true first and then
                    // false; the result is a boxed Tiger_Grid_Place, or null when none fits.
                    for (j = 0; j < iNumDirections; ++j)
                    {
                        hxPlace = FindGridWordPlace(sWord, iDirection, true);
                        if (hxPlace == null)
                            hxPlace = FindGridWordPlace(sWord, iDirection, false);
                        iDirection = ++iDirection % iNumDirections;
                        if (hxPlace != null)
                            break;
                    }
                    if (hxPlace == null)    //Couldn't find a place for this word
                        continue;

                    //Place the word
                    Tiger_Grid_Place xPlace = (Tiger_Grid_Place)hxPlace;
                    int iDiffX = GetDiffXForDirection(xPlace.m_eDirection);
                    int iDiffY = GetDiffYForDirection(xPlace.m_eDirection);
                    for (i = 0; i < sWord.Length; ++i)
                    {
                        // Each letter steps iDiffX columns and iDiffY rows from the start index;
                        // with SizeX 4, start 1 and offsets (0, 1), a three-letter word lands on
                        // 1, 5 and 9.
                        int iPos = xPlace.m_iPlace + i * iDiffX + (i * m_iSizeX * iDiffY);
                        m_haxNet[iPos].Character = sWord[i];
                    }
                    m_hlxAddedWordList.Add(sWord);
                    break;
                }
            }
        }

        /// <summary>
        /// Fills every empty record, one per pass, keeping letters already placed. Each pass grows
        /// from the empty records with the most filled neighbours, drawing the new letter from the
        /// Markov model given those neighbours; when no empty record touches a filled one, a random
        /// record is seeded instead. The loop ends only when no record is empty.
        /// </summary>
        public void CompleteFromMarkovModel(Tiger_Markov hxMarkov)
        {
            // A polygon's centre, record 0, is seeded first so growth starts from the middle; any
            // letter already there is replaced.
            if (IsPolygon())
            {
                m_haxNet[0].Character = hxMarkov.GetRandomSymbol();
            }

            Tiger_Net_Record hCurrent;
            char[] axPrev;
            Tiger_Net_Record[] haxPossibleCurrents = new Tiger_Net_Record[m_iElements];
            Tiger_Net_Record[] haxRelations = new Tiger_Net_Record[m_iElements];

            bool bFinished = false;
            while (bFinished == false)
            {
                int m = 0;
                int i;
                int iFilled;
                // The threshold falls from 8 to 1 and stops at the first level with a candidate,
                // so candidates are the empty records with at least that many filled neighbours;
                // reaching 0 means no empty record has a filled neighbour.
                for (iFilled = 8; iFilled > 0; --iFilled)
                {
                    for (i = 0; i < m_iElements; ++i)
                    {
                        if ((m_haxNet[i].Character == '\0') && (m_haxNet[i].CountFilledNeighbours() >= iFilled))
                        {
                            haxPossibleCurrents[m] = m_haxNet[i];
                            ++m;
                        }
                    }
                    if (m != 0)
                        break;
                }

                if (m != 0)
                {
                    //Choose a random current
                    hCurrent = haxPossibleCurrents[m_hxRNG.Next(0, m)];

                    //Get the list of Neighbours
                    axPrev = new char[iFilled];
                    // The first iFilled filled neighbours in link order supply the context; the
                    // candidate has at least that many, so axPrev is always full.
                    int c = 0;
                    Tiger_Net_Record hxTemp;
                    for (i = 0; i < hCurrent.NumLinks; ++i)
                    {
                        hxTemp = hCurrent.GetLink(i);
                        if (hxTemp.Character != '\0')
                        {
                            axPrev[c] = hxTemp.Character;
                            if (++c == iFilled)
                                break;
                        }
                    }
                    if (hCurrent.Character != '\0')
                        throw new Tiger_Generic_Exception("Replacing a legitimate character");

                    hCurrent.Character = hxMarkov.GetRandomTransition(axPrev);
                }
                else
                {
                    //No filled cell to grow from: seed a random empty cell
                    i = m_hxRNG.Next(0, m_iElements);
                    // The drawn record may already be filled, in which case this pass changes
                    // nothing and the next pass draws again.
                    if (m_haxNet[i].Character == '\0')
                        m_haxNet[i].Character = hxMarkov.GetRandomSymbol();
                }

                // Any remaining '\0' keeps the loop running.
                bFinished = true;
                for (i = 0; i < m_iElements; ++i)
                {
                    if (m_haxNet[i].Character == '\0')
                    {
                        bFinished = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// From every cell, in each of the first iNumDirections directions, every run of at least
        /// iMinLength letters starting there is looked up exactly; matches are returned
        /// upper-cased, without duplicates, in sorted order.
        /// </summary>
        public List<string> GetWordList(Tiger_Dictionary hDict, int iNumDirections, int iMinLength)
        {
            if (IsGrid() == false)
                throw new Tiger_Generic_Exception("Method only valid for grid nets");

            List<string> hlxRes = new List<string>(16);

            for (int d = 0; d < iNumDirections; ++d)
            {
                // The loop counter is cast to TIGER_GRID_DIRECTION, so the directions used are
                // those with numeric values 0 to iNumDirections - 1.
                int iDiffX = GetDiffXForDirection((TIGER_GRID_DIRECTION)d);
                int iDiffY = GetDiffYForDirection((TIGER_GRID_DIRECTION)d);
                int iMaxStringLength = (m_iSizeX > m_iSizeY) ? m_iSizeX : m_iSizeY;

                for (int y = 0; y < m_iSizeY; ++y)
                {
                    for (int x = 0; x < m_iSizeX; ++x)
                    {
                        //To find the length of the violation case
                        int i;
                        int curX, curY;
                        // i ends as the number of cells from (x, y) that stay inside the grid
                        // along this direction, capped at the larger dimension; on a 5 by 3 grid
                        // going right from x 2 that is 3.
                        for (i = 0; i < iMaxStringLength; ++i)
                        {
                            curX = x + i * iDiffX;
                            curY = y + i * iDiffY;
                            if (curX < 0 || curX >= m_iSizeX || curY < 0 || curY >= m_iSizeY)
                                break;
                        }
                        if (i < iMinLength) //The word is too short: no point in trying to recognise it - any subsets will be put in anyway
                            continue;

                        char[] aWordChars = new char[iMaxStringLength];
                        for (int l = 0; l < i; ++l) //Could just check subsets only if a word doesn't begin with the start of a real word, but might as well check rest
                        {
                            int curPosX = x + l * iDiffX;
                            int curPosY = y + l * iDiffY;
                            aWordChars[l] = m_haxNet[curPosX + curPosY * m_iSizeX].Character;

                            // Once the run is long enough each prefix is checked, so a 4-cell run
                            // with iMinLength 3 tests the first 3 and then all 4 letters.
                            if (l >= iMinLength - 1)
                            {
                                string sWord = new string(aWordChars, 0, l + 1);

                                //Look for a word in the dictionary
                                int iIndex = hDict.GetExactMatch(sWord, true);
                                if (iIndex >= 0)
                                {
                                    // Matches are upper-cased before the duplicate check, so a
                                    // word found in several places or directions is listed once.
                                    string sNewWord = hDict.GetWord(iIndex, false).ToUpper();
                                    if (!hlxRes.Contains(sNewWord))
                                        hlxRes.Add(sNewWord);
                                }
                            }
                        }
                    }
                }
            }

            hlxRes.Sort();
            return hlxRes;
        }

        public int SizeX { get { return m_iSizeX; } }
        public int SizeY { get { return m_iSizeY; } }
        public int Layers { get { return m_iLayers; } }
        public int Sides { get { return m_iSides; } }

        /// <summary>
        /// Column step per letter: right-hand directions give 1, left-hand ones -1, vertical ones
        /// 0, and any other value throws.
        /// </summary>
        protected int GetDiffXForDirection(TIGER_GRID_DIRECTION eDirection)
        {
            switch (eDirection)
            {
                case TIGER_GRID_DIRECTION.TIGER_UP_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_DOWN_RIGHT:
                    return 1;

                case TIGER_GRID_DIRECTION.TIGER_UP:
                case TIGER_GRID_DIRECTION.TIGER_DOWN:
                    return 0;

                case TIGER_GRID_DIRECTION.TIGER_UP_LEFT:
                case TIGER_GRID_DIRECTION.TIGER_LEFT:
                case TIGER_GRID_DIRECTION.TIGER_DOWN_LEFT:
                    return -1;

                default:
                    throw new Tiger_Generic_Exception("Unrecognised direction");

            }
        }

        /// <summary>
        /// Row step per letter: UP directions give 1, so in the index arithmetic they add SizeX per
        /// letter, DOWN ones subtract it, and horizontal ones give 0.
        /// </summary>
        protected int GetDiffYForDirection(TIGER_GRID_DIRECTION eDirection)
        {
            switch (eDirection)
            {
                case TIGER_GRID_DIRECTION.TIGER_UP_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_UP:
                case TIGER_GRID_DIRECTION.TIGER_UP_LEFT:
                    return 1;

                case TIGER_GRID_DIRECTION.TIGER_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_LEFT:
                    return 0;

                case TIGER_GRID_DIRECTION.TIGER_DOWN_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_DOWN:
                case TIGER_GRID_DIRECTION.TIGER_DOWN_LEFT:
                    return -1;

                default:
                    throw new Tiger_Generic_Exception("Unrecognised direction");

            }
        }

        //Factory methods for each type
        public static Tiger_Word_Net CreatePolygon(int iSides, int iLayers)
        {
            // Record 0 is the centre and side i of layer j sits at i + 1 + j * iSides, so 4 sides
            // and 2 layers make 9 records with the outer ring at 5 to 8; fewer than 4 sides or 1
            // layer is rejected.
            if (iLayers < 1 || iSides < 4)
                throw new Tiger_Generic_Exception("Too few sides or layers");

            Tiger_Word_Net hxNet = new Tiger_Word_Net(iLayers * iSides + 1);
            hxNet.m_iLayers = iLayers;
            hxNet.m_iSides = iSides;

            //Create the relations between the records
            for (int i = 0; i < iSides; ++i)
            {
                // Centre and innermost ring are linked both ways, giving the centre iSides links.
                hxNet.m_haxNet[0].AddLink(hxNet.m_haxNet[i + 1]);
                hxNet.m_haxNet[i + 1].AddLink(hxNet.m_haxNet[0]);

                for (int j = 0; j < iLayers - 1; ++j)
                {
                    // Radial links join each record to the one iSides further out, both ways, for
                    // every layer but the outermost.
                    int iIndex = i + 1 + j * iSides;
                    hxNet.m_haxNet[iIndex].AddLink(hxNet.m_haxNet[iSides + iIndex]);
                    hxNet.m_haxNet[iSides + iIndex].AddLink(hxNet.m_haxNet[iIndex]);
                }

                for (int j = 0; j < iLayers; ++j)
                {
                    int iIndex = i + 1 + j * iSides;
                    // Ring neighbours wrap within the layer: with 4 sides, record 1 links to 4 and
                    // 2, and record 8 links to 7 and 5. Each record adds only its own two, but
                    // since all do, ring links end up both ways.
                    int iAnti = (i == 0) ? (j + 1) * iSides : iIndex - 1;
                    int iClock = (i == iSides - 1) ? j * iSides + 1 : iIndex + 1;

                    hxNet.m_haxNet[iIndex].AddLink(hxNet.m_haxNet[iAnti]);
                    hxNet.m_haxNet[iIndex].AddLink(hxNet.m_haxNet[iClock]);
                }
            }

            return hxNet;
        }

        /// <summary>
        /// Records are row-major, x + y * iSizeX; each cell links left, to row y - 1, right and to
        /// row y + 1, in that order, skipping edges, so corners get 2 links and inner cells 4. Both
        /// dimensions must exceed 1.
        /// </summary>
        public static Tiger_Word_Net CreateGrid(int iSizeX, int iSizeY)
        {
            if (iSizeX <= 1 || iSizeY <= 1)
                throw new Tiger_Generic_Exception("Too small dimension for grid");

            Tiger_Word_Net hxNet = new Tiger_Word_Net(iSizeX * iSizeY);
            hxNet.m_iSizeX = iSizeX;
            hxNet.m_iSizeY = iSizeY;

            for (int y = 0; y < iSizeY; ++y)
            {
                int iUp = y - 1;
                int iDn = y + 1;

                for (int x = 0; x < iSizeX; ++x)
                {
                    int iLt = x - 1;
                    int iRt = x + 1;

                    //Left
                    if (x != 0)
                        hxNet.m_haxNet[x + y * iSizeX].AddLink(hxNet.m_haxNet[iLt + y * iSizeX]);

                    //Up
                    if (y != 0)
                        hxNet.m_haxNet[x + y * iSizeX].AddLink(hxNet.m_haxNet[x + iUp * iSizeX]);

                    //Right
                    if (x != iSizeX - 1)
                        hxNet.m_haxNet[x + y * iSizeX].AddLink(hxNet.m_haxNet[iRt + y * iSizeX]);

                    //Down
                    if (y != iSizeY - 1)
                        hxNet.m_haxNet[x + y * iSizeX].AddLink(hxNet.m_haxNet[x + iDn * iSizeX]);

                }
            }

            return hxNet;
        }

    }
}
