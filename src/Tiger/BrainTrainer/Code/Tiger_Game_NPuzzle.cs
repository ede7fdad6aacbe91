using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    /// <summary>
    /// Sliding-tile puzzle on an m_iSize square grid. Value 0 is the blank, and the puzzle is
    /// solved when 1..n^2-1 run left to right, top to bottom, with the blank last.
    /// </summary>
    internal class Tiger_Game_NPuzzle : Tiger_Game
    {
        public Tiger_Game_NPuzzle()
        {
            m_eType = TIGER_GAME_TYPE.TIGER_GAME_TYPE__NPUZZLE;
        }

        public override void Initialise()
        {
            base.Initialise();

            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();

            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Cannot retrieve game options");
            }
            else
            {
                // generate a shuffle order
                int iNumPuzzleTiles;
                int[] aiOrder;

                m_iSize = hOptions.NPuzzle.Size;
                iNumPuzzleTiles = m_iSize * m_iSize;
                aiOrder = new int[iNumPuzzleTiles];

                int iSwap;
                Random hRNG = new Random();

                m_haiStartingOrder = new int[iNumPuzzleTiles];
                m_haiCurrentOrder = new int[iNumPuzzleTiles];

                // keep shuffling until we have a valid puzzle order
                do
                {
                    // now we have the tiles in order ..
                    for (int i = 0; i < iNumPuzzleTiles; ++i)
                    {
                        // This starts from the solved layout. For size 3 that is 1..8 followed by
                        // 0.
                        aiOrder[i] = (i + 1) % iNumPuzzleTiles;
                    }

                    // ... we can shuffle them around ..
                    for (int i = 0; i < iNumPuzzleTiles; ++i)
                    {
                        // Each position is swapped with a random position anywhere in the array.
                        int iRndSwap = hRNG.Next(0, iNumPuzzleTiles);
                        iSwap = aiOrder[iRndSwap];
                        aiOrder[iRndSwap] = aiOrder[i];
                        aiOrder[i] = iSwap;
                    }

                    // ... we make sure that the blank is at the end ...
                    for (int i = 0; i < iNumPuzzleTiles; ++i)
                    {
                        // The blank is moved to the last cell because IsOrderValid leaves that
                        // cell out of the parity count. That rule only holds with the blank in the
                        // bottom-right.
                        if (aiOrder[i] == 0)
                        {
                            aiOrder[i] = aiOrder[iNumPuzzleTiles - 1];
                            aiOrder[iNumPuzzleTiles - 1] = 0;
                            break;
                        }
                    }

                    // ...  and store the result for use.
                    aiOrder.CopyTo(m_haiCurrentOrder, 0);

                } while (!IsOrderValid(aiOrder) || IsPuzzleFinished());

                // m_haiCurrentOrder was already copied inside the loop because IsPuzzleFinished
                // reads it in the loop condition. That condition also rejects a shuffle that comes
                // out already solved.
                aiOrder.CopyTo(m_haiStartingOrder, 0);

                m_bFinished = false;
            }
        } // Initialise

        public override void StartGame()
        {
            m_bFinished = false;
        }

        public override void Shutdown()
        {
            m_iSize = 0;
            m_bFinished = false;
        }

        public override void HandleTimer(int iInterval)
        {
        }

        [Serializable]
        class SaveData_V0
        {
            public int[] m_haiStartingOrder;
            public int[] m_haiCurrentOrder;
            public int m_iSize;
            public int m_iLastMove;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            base.SaveToStream(hStream, hWriter, hFormatter);

            // Same layout as the other games: version, serialized SaveData_V0, then the end
            // marker.
            const int iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 hSaveData = new SaveData_V0();

            // The arrays go in by reference and are serialized straight away.
            hSaveData.m_haiCurrentOrder = m_haiCurrentOrder;
            hSaveData.m_haiStartingOrder = m_haiStartingOrder;
            hSaveData.m_iLastMove = m_iLastMove;
            hSaveData.m_iSize = m_iSize;
            hFormatter.Serialize(hStream, hSaveData);

            const int iTigerFileFormatGameEndMarker = 1783512380;
            hWriter.Write(iTigerFileFormatGameEndMarker);

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hStream, hReader, hFormatter);

            const int iTestVersion = 0;
            int iVersion = hReader.ReadInt32();
            if (iVersion != iTestVersion)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_haiCurrentOrder = hSaveData.m_haiCurrentOrder;
                m_haiStartingOrder = hSaveData.m_haiStartingOrder;
                m_iLastMove = hSaveData.m_iLastMove;
                m_iSize = hSaveData.m_iSize;
            }

            // This must equal the marker that SaveToStream writes.
            const int iExpectedEndMarker = 1783512380;
            int iActualEndMarker = hReader.ReadInt32();
            if (iActualEndMarker != iExpectedEndMarker)
            {
                bSuccess = false;
            }

            return (bSuccess);
        }

        /// <summary>
        /// Feedback from the current selection. 
        /// </summary>
        public TIGER_CHOICE_FEEDBACK Choose(int iTileNumber)
        {
            // Once finished, every choice reports COMPLETE and nothing moves.
            if (m_bFinished)
            {
                return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_COMPLETE;
            }

            // Let's work out where the tile is
            int iTileCount = m_iSize * m_iSize;

            // Only tile numbers 1..count-1 can be chosen. The blank (0) and anything out of range
            // are rejected before the search.
            if ((iTileNumber <= 0) || (iTileNumber > (iTileCount - 1)))
            {
                return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_INVALID;
            }

            for (int i = 0; i < iTileCount; ++i)
            {
                if (m_haiCurrentOrder[i] == iTileNumber)
                {
                    // we've found the tile. Is it adjacent to a blank?
                    int iX = i % m_iSize;
                    int iY = i / m_iSize;
                    // Neighbours are checked left, right, up, down. The iX and iY guards stop a
                    // move from wrapping across a row end or off the grid.
                    int iBlank = -1;

                    // if we are testing left -> right, top -> bottom we only need check
                    // the left, up and down tile since we would have checked the
                    // right-hand tile (or it would have checked us)
                    // for 0 blanks, nothing will happen. For 1 blank, the current tile
                    // will move into it. For 2 blanks, as the check order prevents
                    // the current tile moving either up or left when their are two
                    // blanks, only the up or left blank can get filled by us. This 
                    // prevents us sandwiching two blanks with out tile.
                    if ((iX > 0) && (m_haiCurrentOrder[i - 1] == 0))
                    {
                        iBlank = i - 1;
                    }
                    else if ((iX < m_iSize - 1) && (m_haiCurrentOrder[i + 1] == 0))
                    {
                        iBlank = i + 1;
                    }
                    else if ((iY > 0) && (m_haiCurrentOrder[i - m_iSize] == 0))
                    {
                        iBlank = i - m_iSize;
                    }
                    else if ((iY < m_iSize - 1) && (m_haiCurrentOrder[i + m_iSize] == 0))
                    {
                        iBlank = i + m_iSize;
                    }

                    if (iBlank != -1)
                    {
                        // The tile and the blank swap places. LastMove records the cell the tile
                        // moved into.
                        m_haiCurrentOrder[iBlank] = iTileNumber;
                        m_haiCurrentOrder[i] = 0;
                        m_iLastMove = iBlank;

                        if (IsPuzzleFinished())
                        {
                            m_bFinished = true;
                            return (TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_COMPLETE);
                        }

                        return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_GOOD;
                    }

                    // The tile is not next to the blank, so the board is left unchanged.
                    return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_BAD;
                }
            }

            // This is reached only if the current order is missing a number in 1..count-1.
            throw new Tiger_Generic_Exception("Lost a tile in the valid range");
        }
        #region augmented_methods
        public int CalculateNumberInPlace()
        {
            // after a shutdown we're going to get zero size. That's not going to help
            // us calculate the percentage.
            int iTileCount = m_iSize * m_iSize - 1;
            int iNumInPlace = 0;

            for (int i = 0; i < iTileCount; ++i)
            {
                if (m_haiCurrentOrder[i] == (i + 1))
                {
                    ++iNumInPlace;
                }
            }
            return (iNumInPlace);
        } // CalculateNumberInPlace

        /// <summary>
        /// The current order. Index goes Left to Right, Top to bottom. Values
        /// are in the range 0 - (iSize^2 - 1), 0 being a blank tile and everything
        /// else a normal one.
        /// </summary>
        public int[] CurrentOrder
        {
            // This returns the game's own array, so changes the caller makes alter the board.
            get
            {
                return (m_haiCurrentOrder);
            }
        }

        public override bool Finished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (m_bFinished);
            }
        }

        public int LastMove
        {
            get
            {
                return (m_iLastMove);
            }
        }
        #endregion

        #region internal_methods
        /// <summary>
        /// A valid order can be reached through our sliding tile ops
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsOrderValid(int[] haiOrderToTest)
        {
            // Inversions are counted over the first n^2-1 cells only, which leaves out the blank
            // in the last cell. For example, 2 1 3 4 5 6 7 8 0 has one inversion, which is odd, so
            // it is rejected.
            int iMaxTileIndex = (m_iSize * m_iSize) - 1;
            int iInversionCount = 0;

            // Heres the rub ....
            // http://en.wikipedia.org/wiki/N-puzzle tells us that we must
            // count the number of inversions. An inversion is where a
            // tile appears to the right of a tile of lesser numeric value.
            // in the puzzle without the blank tile. If the number of inversions
            // is odd then the puzzle is impossible to solve since our
            // only legal operation (sliding a tile) leaves the puzzle in
            // an even-inversion number since it does a rotation. The
            // inversions are calculated by taking one tile, counting all
            // the inversions that it produces, then doing this for the
            // rest of the tiles, not counting the blank tile

            for (int i = 0; i < iMaxTileIndex - 1; ++i)
            {
                int iValue = haiOrderToTest[i];

                for (int j = i + 1; j < iMaxTileIndex; ++j)
                {
                    if (haiOrderToTest[j] < iValue)
                    {
                        ++iInversionCount;
                    }
                }
            }

            if ((iInversionCount % 2) == 0)
            {
                return (true);
            }

            return (false);
        } // IsOrderValid

        /// <summary>
        /// The puzzle is complete when the tiles are the size of the grid,
        /// ordered 1, 2, 3 from L-R, T-B
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsPuzzleFinished()
        {
            // Only the first n^2-1 cells are checked. If they hold 1..n^2-1, the blank must be in
            // the last cell.
            int iMaxTileIndex = (m_iSize * m_iSize) - 1;

            for (int i = 0; i < iMaxTileIndex; ++i)
            {
                if (m_haiCurrentOrder[i] != (i + 1))
                {
                    return (false);
                }
            }

            return (true);
        } // IsPuzzleFinished

        protected int m_iSize;
        protected int m_iLastMove;
        protected int[] m_haiStartingOrder;
        protected int[] m_haiCurrentOrder;

        #endregion
    } // Tiger_Game_NPuzzle
} // Brain_Trainer
