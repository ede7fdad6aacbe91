// The placement half of Tiger_Word_Net: finds where a word fits in the grid in a given direction.
using System;

namespace BrainTrainer
{
    partial class Tiger_Word_Net
    {
        /// <summary>
        /// Finds a start cell from which sWord fits in direction iDirection: every letter lands on an empty cell
        /// or on the same letter, and at least one cell is empty. With bOverlap only places that cross at least one letter already in the grid count.
        /// Returns a boxed Tiger_Grid_Place, or null if there is none. The search starts at a random cell.
        /// </summary>
        protected System.ValueType FindGridWordPlace(string sWord, int iDirection, bool bOverlap)
        {
            TIGER_GRID_DIRECTION eDirection = (TIGER_GRID_DIRECTION)iDirection;
            int iDiffX = GetDiffXForDirection(eDirection);
            int iDiffY = GetDiffYForDirection(eDirection);
            int iCells = m_iSizeX * m_iSizeY;
            // The search starts at a random cell and wraps modulo iCells, so places are spread
            // over the grid. On a polygon net iCells is 0 and no place is found.
            int iStart = m_hxRNG.Next(0, iCells);

            for (int c = 0; c < iCells; ++c)
            {
                int iPlace = (iStart + c) % iCells;
                int iX = iPlace % m_iSizeX;
                int iY = iPlace / m_iSizeX;
                // The path is straight, so if its last cell is in bounds every cell is. With
                // m_iSizeX 5, a 3-letter word going RIGHT from x 3 ends at x 5 and is skipped.
                int iEndX = iX + (sWord.Length - 1) * iDiffX;
                int iEndY = iY + (sWord.Length - 1) * iDiffY;
                if (iEndX < 0 || iEndX >= m_iSizeX || iEndY < 0 || iEndY >= m_iSizeY)
                    continue;

                bool bFits = true;
                bool bCrosses = false;
                // A place that adds no new letter would only repeat what is already there, so it
                // is rejected.
                bool bAddsLetter = false;
                for (int i = 0; i < sWord.Length && bFits; ++i)
                {
                    char sCell = m_haxNet[iPlace + i * iDiffX + i * m_iSizeX * iDiffY].Character;
                    if (sCell == '\0')
                        bAddsLetter = true;
                    else if (sCell == sWord[i])
                        bCrosses = true;
                    else
                        bFits = false;
                }

                if (bFits && bAddsLetter && (bCrosses || !bOverlap))
                {
                    Tiger_Grid_Place xPlace;
                    xPlace.m_iPlace = iPlace;
                    xPlace.m_eDirection = eDirection;
                    // Boxed so that null can signal no place was found.
                    return xPlace;
                }
            }
            return null;
        }
    }
}
