/*
 * Builds random magic squares, turns them into puzzles with blank cells, and reads or writes both
 * grids through a binary stream. Grids are row-major int arrays of Order*Order cells: a generated
 * solution holds 1 to Size, and a puzzle holds the same values with 0 marking a blank.
 * GeneratePuzzle needs a solution first, either from Generate or from LoadFromStreamInt.
 * RotateFlipOffsetRandom then reshapes and shifts both grids together, so they stay in step. The
 * line-sum, blank-count and min/max helpers serve both the backtracking generator and the
 * deduction check that decides which cells may be blanked.
 */
namespace BrainTrainer
{
using System;
using System.IO;

class Tiger_Magic_Square
  {
    /// <summary>
    /// Side length n of the square; every index below is decoded as row = index / n and column =
    /// index % n.
    /// </summary>
    protected int m_iOrder=0;
    /// <summary>
    /// Target total for every row, column and both diagonals, e.g. 15 for a generated 3x3.
    /// </summary>
    protected int m_iRowSum;
    /// <summary>
    /// Cell count, n*n, and the length of both grid arrays.
    /// </summary>
    protected int m_iSize;
    protected int[] m_haiSolution=null;
    /// <summary>
    /// Same layout as the solution, with 0 meaning a blank cell; generated values are never 0, so 0
    /// cannot clash with a real entry.
    /// </summary>
    protected int[] m_haiPuzzle=null;
    /// <summary>
    /// Scratch copy of the unused numbers, because MinSumOfN and MaxSumOfN may reorder their input
    /// and the real bag's order must survive for backtracking.
    /// </summary>
    protected int[] m_haiTemp;

  public Tiger_Magic_Square()
    {
    }

  /// <summary>
  /// Reads the layout written by SaveToStreamInt in the same order and returns false if the leading
  /// or trailing check value does not match.
  /// </summary>
  public bool LoadFromStreamInt(BinaryReader hStream)
    {
    bool bRet=true;
    int iValidation;
    
    // A nonzero leading value is rejected before any field is touched.
    if (hStream.ReadInt32()!=0)
      return false;
    
    // From here the fields are overwritten, so a later check failure still leaves the new order,
    // sum and size in place.
    m_iOrder=hStream.ReadInt32();
    m_iRowSum=hStream.ReadInt32();
    m_iSize=hStream.ReadInt32();
    
    // Each flag says whether its array follows; an array whose flag is false keeps whatever it
    // held before the call.
    bool bSolution=hStream.ReadBoolean(), bPuzzle=hStream.ReadBoolean();
    
    if (bSolution)
      {
      m_haiSolution=new int[m_iSize];
      for(int i=0; i<m_iSize; i++)
        m_haiSolution[i]=hStream.ReadInt32();
      }
      
    if (bPuzzle)
      {
      m_haiPuzzle=new int[m_iSize];
      for(int i=0; i<m_iSize; i++)
        m_haiPuzzle[i]=hStream.ReadInt32();
      }
      
    // Trailing marker that must equal the constant SaveToStreamInt writes last.
    iValidation=hStream.ReadInt32();

    if (iValidation!=1961254985)
      bRet=false;
      
    return bRet;
    }
  /// <summary>
  /// Writes a leading 0, order, row sum, size, two presence flags, each present grid as Size ints,
  /// then a fixed trailing marker; it returns true in every case.
  /// </summary>
  public bool SaveToStreamInt(BinaryWriter hStream)
    {
    bool bRet=true;
    
    int iValidation=0;
    
    hStream.Write(iValidation);
    
    hStream.Write(m_iOrder);
    hStream.Write(m_iRowSum);
    hStream.Write(m_iSize);
    
    // A null grid is stored as a false flag with no cells, which LoadFromStreamInt mirrors by
    // skipping that array.
    bool bSolution=(m_haiSolution!=null)?true:false;
    bool bPuzzle=(m_haiPuzzle!=null)?true:false;
    
    hStream.Write(bSolution);
    hStream.Write(bPuzzle);
    
    if (bSolution)
      {
      for(int i=0; i<m_iSize; i++)
        hStream.Write(m_haiSolution[i]);
      }
      
    if (bPuzzle)
      {
      for(int i=0; i<m_iSize; i++)
        hStream.Write(m_haiPuzzle[i]); 
      }
      
    iValidation=1961254985;      

    hStream.Write(iValidation);
      
    return bRet;    
    }

  /// <summary>
  /// Applies a random symmetry and a random offset to every cell; rotations and a mirror map lines
  /// onto lines, so the square stays magic.
  /// </summary>
  public void RotateFlipOffsetRandom()
    {
    Random hRandom=new Random();
    
    // Zero to three quarter turns, so all four orientations are possible.
    int iRotations=hRandom.Next(0,4);
    for(int i=0; i<iRotations; i++)
      RotateOnce();
      
    if (hRandom.Next(0,2)==0)
      FlipOnce();
      
    // Finds the smallest power of ten above the row sum: for a sum of 15 the loop stops at 100.
    int iDigits=10;
    while (iDigits<m_iRowSum)
      iDigits*=10;
      
    // Headroom before the sum would reach that power of ten, 100 - 15 = 85 in the example.
    iDigits=iDigits-m_iRowSum;
    
    // Random headroom split per cell: Next(0, 85) / 3 gives an offset of 0 to 28, so the new row
    // sum is at most 15 + 28 * 3 = 99.
    iDigits=hRandom.Next(0, iDigits)/m_iOrder;
      
    for(int i=0; i<m_iSize; i++)
      {
      if (m_haiSolution!=null)
        m_haiSolution[i]+=iDigits;
        
      // Blank cells stay 0 so they remain blank after the shift.
      if (m_haiPuzzle!=null && m_haiPuzzle[i]!=0)
        m_haiPuzzle[i]+=iDigits;
      }
    
    // Each line has Order cells, each raised by the offset, so the target grows by offset times
    // Order.
    m_iRowSum+=(iDigits*m_iOrder);
    }

  /// <summary>
  /// Retries until GenerateInternal succeeds; each attempt builds a fresh shuffle, so a dead end or
  /// the iteration cap just starts over.
  /// </summary>
  public void Generate(int iOrder)
    {
    while (!GenerateInternal(iOrder))
      ;
    }


  /// <summary>
  /// Starts from a full copy of the solution and blanks cells in shuffled order, keeping a blank
  /// only while IsTriviallySoluble can still refill the grid.
  /// </summary>
  public void GeneratePuzzle()
    {
    m_haiPuzzle=(int[])m_haiSolution.Clone();

    Random hRandom=new Random();
    // The list holds the cell indices still eligible for blanking; the loop below shuffles it by
    // swapping each slot with a random one.
    int[] habiList=new int[m_iSize];

    for (int k=0; k<m_iSize; k++)
      habiList[k]=k;
      
    for (int i=0; i<m_iSize; i++)
      {
      int iSwapIndex=hRandom.Next(0,m_iSize);

      int iTemp=habiList[i];
      habiList[i]=habiList[iSwapIndex];
      habiList[iSwapIndex]=iTemp;
      }

    // Only the first iCount entries are candidates; blanked cells are swapped out past that
    // boundary.
    int iCount=m_iSize;
    bool bRestart;
    // Passes repeat until one pass blanks nothing.
    do
      {
      bRestart=false;
      
      for (int i=0; i<iCount; i++)
        {
        int iCandidate=habiList[i];
  
        int iBackup=m_haiPuzzle[iCandidate];
        
        m_haiPuzzle[iCandidate]=0;
        
        if (IsTriviallySoluble(m_haiPuzzle))
          {
          // The blank stays, and the last live candidate is moved into this slot so the list stays
          // packed.
          habiList[i]=habiList[iCount-1];
          iCount--;
          
          // Stepping back makes the next iteration test the candidate just moved into slot i.
          i--;
          
          bRestart=true;
          }
        else
          {
          // Blanking this cell made the grid undeducible, so its value is restored.
          m_haiPuzzle[iCandidate]=iBackup;
          }
        }
      } while (bRestart);
    }

  public int Order
    {
    get{ return m_iOrder;}
    }
  public int RowSum
    {
    get{ return m_iRowSum;}
    }
  public int Size
    {
    get{ return m_iSize;}
    }
    
  public int GetSolutionSquare(int iIndex)
    {
    return m_haiSolution[iIndex];
    }
  public void SetSolutionSquare(int iIndex, int iValue)
    {
    m_haiSolution[iIndex]=iValue;
    }
  public int GetPuzzleSquare(int iIndex)
    {
    return m_haiPuzzle[iIndex];
    }
  public void SetPuzzleSquare(int iIndex, int iValue)
    {
    m_haiPuzzle[iIndex]=iValue;
    }
  /// <summary>
  /// True only when both grids exist and every puzzle cell matches the solution.
  /// </summary>
  public bool IsFinished()
    {
    if (m_haiSolution==null || m_haiPuzzle==null)
      return false;
      
    for (int i=0; i<m_iSize; i++)
      {
      if (m_haiSolution[i]!=m_haiPuzzle[i])
        return false;
      }
      
    return true;
    }
    
  /// <summary>
  /// Mirrors each present grid left to right into a new array that replaces the old one.
  /// </summary>
  protected void FlipOnce()
    {
    if (m_haiSolution==null && m_haiPuzzle==null)
      return;

    for (int i=0; i<2; i++)
      {
      bool bSolution=(i==0);

      if (bSolution && m_haiSolution==null)
        continue;

      if (!bSolution && m_haiPuzzle==null)
        continue;
        
      int[] haiGrid=new int[m_iSize];

      for(int j=0; j<m_iSize; j++)
        {
        int iValue;

        int iRow=j/m_iOrder;

        // Column c goes to n-1-c; for n=3, columns 0,1,2 become 2,1,0 within the same row.
        int iColumn=m_iOrder-(j%m_iOrder+1);
        
        if (bSolution)
          iValue=m_haiSolution[j];
        else
          iValue=m_haiPuzzle[j];
          
        haiGrid[iRow*m_iOrder+iColumn]=iValue;
        }
        
      if (bSolution)
        m_haiSolution=haiGrid;
      else
        m_haiPuzzle=haiGrid;
      }
    }
  /// <summary>
  /// Turns each present grid a quarter turn clockwise into a new array.
  /// </summary>
  protected void RotateOnce()
    {
    if (m_haiSolution==null && m_haiPuzzle==null)
      return;

    for (int i=0; i<2; i++)
      {
      bool bSolution=(i==0);

      if (bSolution && m_haiSolution==null)
        continue;

      if (!bSolution && m_haiPuzzle==null)
        continue;
        
      int[] haiGrid=new int[m_iSize];

      for(int j=0; j<m_iSize; j++)
        {
        int iValue;

        int iColumn=j%m_iOrder;

        // Cell (r, c) lands at row c, column n-1-r: for n=3, top-left (0,0) moves to top-right
        // index 2.
        int iRow=m_iOrder-(j/m_iOrder+1);
        
        if (bSolution)
          iValue=m_haiSolution[j];
        else
          iValue=m_haiPuzzle[j];
          
        haiGrid[iColumn*m_iOrder+iRow]=iValue;
        }
        
      if (bSolution)
        m_haiSolution=haiGrid;
      else
        m_haiPuzzle=haiGrid;
      }
    }

  /// <summary>
  /// Fills the solution by depth-first search over a fixed cell order, pruning any placement after
  /// which some line can no longer reach the target; returns false when the first cell runs out of
  /// choices or the iteration cap is hit.
  /// </summary>
  protected bool GenerateInternal(int iOrder)
    {
    m_iOrder=iOrder;
    m_iSize=iOrder*iOrder;
    
    m_haiSolution=new int[m_iSize];
    
    for (int i=0; i<m_iSize; i++)
      m_haiSolution[i]=0;

    m_haiTemp=new int[m_iSize];
    
    // n(n*n+1)/2 written as Size(Size+1)/(2n): for n=3 that is 9*10/6 = 15, for n=4 it is 16*17/8
    // = 34.
    m_iRowSum=m_iSize*(m_iSize+1)/(iOrder*2);

    Random hRandom=new Random();
    
    // The bag holds 1..Size; its first iNumbersLeft entries are always the unused numbers, and a
    // cell's attempt counter indexes into it.
    int[] haiNumberBag=new int[m_iSize];
    
    for(int i=0; i<m_iSize;i++)
      haiNumberBag[i]=i+1;
    
    for(int i=0; i<m_iSize; i++)
      {
      int iSwapIndex=hRandom.Next(0,m_iSize);

      int iTemp=haiNumberBag[i];
      haiNumberBag[i]=haiNumberBag[iSwapIndex];
      haiNumberBag[iSwapIndex]=iTemp;
      }

    /* Sneaky time - put the middle digit in first to void having to worry about it 
    being in a bad place later */
    if (iOrder%2 != 0)
      {
      // For n=3 this is 5; moving it to slot 0 makes it the first value tried at the first filled
      // cell, which for odd n is the centre.
      int iMiddleDigit=(m_iSize+1)/2;
      for (int i=1; i<m_iSize; i++)
        {
        if (haiNumberBag[i]==iMiddleDigit)
          {
          int iTemp=haiNumberBag[0];
          haiNumberBag[0]=haiNumberBag[i];
          haiNumberBag[i]=iTemp;
          break;
          }
        }
      }
      
    // Counts the unused numbers and marks the end of the live part of the bag.
    int iNumbersLeft=m_iSize;

    /* We position digits firstly to the matrixes diagonals followed by the remaining squares.
    This is done to increase our chances of fitting all squares in as they become available */
    int[] habiAttempts=new int[m_iSize];
    // Per fill step, the index of the next bag entry to try.
    for (int i=0; i<m_iSize; i++)
      habiAttempts[i]=0;
      
    // Fill order: haiPosition[k] is the cell filled at step k.
    int[] haiPosition=new int[m_iSize];
    for (int i=0; i<m_iSize; i++)
      haiPosition[i]=-1;
      
    // Seed the matrix
    haiPosition[0]=(m_iSize-1)/2;
    
    // Marks cells already put in the fill order so no cell appears twice.
    bool[] hbPositionTaken=new bool[m_iSize];
    for (int i=0; i<m_iSize; i++)
      hbPositionTaken[i]=false;
      
    hbPositionTaken[haiPosition[0]]=true;

    // The main-diagonal cells follow the seed, then the anti-diagonal cells, each in index order
    // and skipping ones already taken.
    int iPlacements=1;
    for (int i=0; i<m_iSize; i++)
      {
      int iColumn=i%m_iOrder, iRow=i/m_iOrder;
      if (iColumn==iRow && !hbPositionTaken[i])
        {
        haiPosition[iPlacements]=i;
        iPlacements++;
        hbPositionTaken[i]=true;
        }
      }

    for (int i=0; i<m_iSize; i++)
      {
      int iColumn=i%m_iOrder, iRow=i/m_iOrder;
      if (iColumn+iRow==iOrder-1 && !hbPositionTaken[i])
        {
        haiPosition[iPlacements]=i;
        iPlacements++;
        hbPositionTaken[i]=true;
        }
      }
    
    // Remaining cells are added one per pass; the strict comparison means ties go to the lowest
    // index.
    while (iPlacements<m_iSize)
      {
      int iBestCount=-1, iBestIndex=-1;
      for (int i=0; i<m_iSize; i++)
        {
        if (hbPositionTaken[i])
          continue;
        
        int iColumn=i%m_iOrder, iRow=i/m_iOrder;

        int iCount=GetCellsRow(iRow, haiPosition)+GetCellsColumn(iColumn, haiPosition);
        if (iCount>iBestCount)
          {
          iBestCount=iCount;
          iBestIndex=i;
          }
        }

      haiPosition[iPlacements]=iBestIndex;
      iPlacements++;
      hbPositionTaken[iBestIndex]=true;
      }

    // Cache of the least and greatest sum of k unused numbers at index k-1, cleared every step;
    // rows, columns and diagonals share it because they all draw from the same bag.
    int[] haiMin=new int[iOrder];
    int[] haiMax=new int[iOrder];

    int iPos=0;    

    // Loop until all digits are placed - a successful algorithm

    int iPosition=haiPosition[iPos];

    // Counts placements, used by the cap below.
    int iIterations=0;
  
  while (true)
    {
    int iAttempts=habiAttempts[iPos];
    
    // Every unused number has been tried here, so this cell's counter resets and the previous cell
    // is undone and moved to its next choice.
    if (iAttempts>=iNumbersLeft)
      {
      habiAttempts[iPos]=0;
      
      if (iPos==0)
        return false;
      
      iPos--;
      iPosition=haiPosition[iPos];
      iNumbersLeft++;
      
      // Undoing exactly reverses the placement swap: the number that filled the gap returns to the
      // end and the removed digit returns to its old slot, so counters stay valid.
      haiNumberBag[iNumbersLeft-1]=haiNumberBag[habiAttempts[iPos]];
      haiNumberBag[habiAttempts[iPos]]=m_haiSolution[iPosition];
      
      m_haiSolution[iPosition]=0;
      
      habiAttempts[iPos]=habiAttempts[iPos]+1;
      }
    else
      {
      int iDigit=haiNumberBag[iAttempts];
      
      /* Test if we can put it in.  We look at a digit and test a number of things:
            All remaining row and column sum must not be less than partial row and column sum
            For each partial row and column we test a) it doesnt exceed the row sum and 
                                                 b) if we place this digit in we can still fulfill the 
                                                 digits we place later */
      m_haiSolution[iPosition]=iDigit;
      // The last unused number fills the gap left by the taken digit; e.g. bag [7,2,9] taking 7
      // becomes [9,2] with two numbers left.
      haiNumberBag[iAttempts]=haiNumberBag[iNumbersLeft-1];
      iNumbersLeft--;
      iPos++;
      // After the final cell, iPos equals Size, and the position is not read again unless a
      // backtrack lowers iPos.
      if (iPos<m_iSize)
        iPosition=haiPosition[iPos];

      iIterations++;
      
      /* If we run off, restart - we've overrun 200,000 iterations (fairly extreme) */
      if (iIterations>200000)
        return false;
      
      bool bValid=true;

      // A zero entry marks an uncomputed cache slot, which works because a sum of one or more
      // positive numbers is never 0.
      for (int i=0; i<iOrder; i++)
        {
        haiMin[i]=0;
        haiMax[i]=0;
        }
        
      for (int j=0; j<iOrder; j++)
        {
        int iRowSum=GetRowSum(j, m_haiSolution);
        int iColumnSum=GetColumnSum(j, m_haiSolution);
        
        // Partial sum exceeds the row sum - bail
        if (iRowSum>m_iRowSum || iColumnSum>m_iRowSum)
          {
          bValid=false;
          break;
          }
        else
          {
          int iRow=GetCellsRow(j, m_haiSolution);
          int iColumn=GetCellsColumn(j, m_haiSolution);

          // Refreshed for each line because the helpers may have reordered the previous copy.
          for (int i=0; i<iNumbersLeft; i++)
            m_haiTemp[i]=haiNumberBag[i];

          int iMin;
          int iMax;
          // With k blank cells in the row, the row can still be completed only if partial + least
          // k-sum <= target <= partial + greatest k-sum; with k = 0 both sums are 0, so the row
          // must equal the target exactly.
          if (iRow==0 || haiMin[iRow-1]==0)
            {
            iMin=MinSumOfN(iRow, iNumbersLeft, m_haiTemp);
            iMax=MaxSumOfN(iRow, iNumbersLeft, m_haiTemp);
            if (iRow!=0)
              {
              haiMin[iRow-1]=iMin;
              haiMax[iRow-1]=iMax;
              }
            }
          else
            {
            iMin=haiMin[iRow-1];
            iMax=haiMax[iRow-1];
            }

          int iColMin;
          int iColMax;
          if (iColumn==0 || haiMin[iColumn-1]==0)
            {
            iColMin=MinSumOfN(iColumn, iNumbersLeft, m_haiTemp);
            iColMax=MaxSumOfN(iColumn, iNumbersLeft, m_haiTemp);
            if (iColumn!=0)
              {
              haiMin[iColumn-1]=iColMin;
              haiMax[iColumn-1]=iColMax;
              }
            }
          else
            {
            iColMin=haiMin[iColumn-1];
            iColMax=haiMax[iColumn-1];
            }

          // Example for n=3: a row holding 9 with one blank and unused numbers 1..4 needs 9+1 <=
          // 15 <= 9+4, so it fails.
          if (iRowSum+iMin>m_iRowSum || iColumnSum+iColMin>m_iRowSum
          || iRowSum+iMax<m_iRowSum || iColumnSum+iColMax<m_iRowSum)
            {
            bValid=false;
            break;
            }
          }
        }

      // The diagonal checks reuse m_haiTemp from the row loop; any order of it gives the same
      // least and greatest sums, and the loop filled it on every path that reaches this point.
      if (bValid)
        {
        int iDiagonal=GetDiagonalSum(0, m_haiSolution);
        int iDiags=GetCellsDiagonal(0, m_haiSolution);
        int iMin, iMax;
        
        if (iDiags==0 || haiMin[iDiags-1]==0)
          {
          iMin=MinSumOfN(iDiags, iNumbersLeft, m_haiTemp);
          iMax=MaxSumOfN(iDiags, iNumbersLeft, m_haiTemp);
          if (iDiags!=0)
            {
            haiMin[iDiags-1]=iMin;
            haiMax[iDiags-1]=iMax;
            }
          }
        else
          {
          iMin=haiMin[iDiags-1];
          iMax=haiMax[iDiags-1];
          }

        int iDiagonalB=GetDiagonalSum(1, m_haiSolution);
        int iDiagsB=GetCellsDiagonal(1, m_haiSolution);          
        int iMinB, iMaxB;
        
        if (iDiagsB==0 || haiMin[iDiagsB-1]==0)
          {
          iMinB=MinSumOfN(iDiagsB, iNumbersLeft, m_haiTemp);
          iMaxB=MaxSumOfN(iDiagsB, iNumbersLeft, m_haiTemp);
          if (iDiagsB!=0)
            {
            haiMin[iDiagsB-1]=iMinB;
            haiMax[iDiagsB-1]=iMaxB;
            }
          }
        else
          {
          iMinB=haiMin[iDiagsB-1];
          iMaxB=haiMax[iDiagsB-1];
          }
          
        if (iDiagonal+iMin>m_iRowSum || iDiagonal+iMax<m_iRowSum
        || iDiagonalB+iMinB>m_iRowSum || iDiagonalB+iMaxB<m_iRowSum)
          bValid=false;

        }
      
      // The new digit broke a bound, so it is undone at once, exactly as above, and the same cell
      // tries its next bag entry.
      if (!bValid)
        {
        iPos--;
        iPosition=haiPosition[iPos];
        iNumbersLeft++;

        haiNumberBag[iNumbersLeft-1]=haiNumberBag[habiAttempts[iPos]];
        haiNumberBag[habiAttempts[iPos]]=m_haiSolution[iPosition];
        
        m_haiSolution[iPosition]=0;
        habiAttempts[iPos]=habiAttempts[iPos]+1;
        }
      else if (iNumbersLeft==0)
        break;
      }
    }

    return true;      
    }

  /// <summary>
  /// Simulates solving by repeatedly filling the first blank that is the only blank in its row,
  /// column or a diagonal, using target minus that line's sum.
  /// </summary>
  protected bool IsTriviallySoluble(int[] haiGrid)
    {
    // Works on a copy so the caller's grid keeps its blanks.
    int[] haiTemp=(int[])haiGrid.Clone();
    
    int iFilledSquares=0;
    for (int i=0; i<m_iSize; i++)
      {
      if (haiTemp[i]!=0)
        iFilledSquares++;
      }
        
    while (iFilledSquares<m_iSize)
      {
      int i;
      for (i=0; i<m_iSize; i++)
        {
        if (haiTemp[i]!=0)
          continue;

        int iRow=i/m_iOrder;
        int iColumn=i%m_iOrder;

        int iCellsRow=GetCellsRow(iRow, haiTemp);
        int iCellsColumn=GetCellsColumn(iColumn, haiTemp);

        // Each branch fills one cell, and the break below restarts the scan from index 0 so
        // earlier cells can use it.
        if (iCellsRow==1)
          {
          int iSum=GetRowSum(iRow, haiTemp);
          haiTemp[i]=m_iRowSum-iSum;
          iFilledSquares++;
          }
        else if (iCellsColumn==1)
          {
          int iSum=GetColumnSum(iColumn, haiTemp);
          haiTemp[i]=m_iRowSum-iSum;
          iFilledSquares++;
          }
        else if (iRow==iColumn && GetCellsDiagonal(0, haiTemp)==1) 
          {
          int iSum=GetDiagonalSum(0, haiTemp);
          haiTemp[i]=m_iRowSum-iSum;
          iFilledSquares++;
          }
        else if (iRow+iColumn==m_iOrder-1 && GetCellsDiagonal(1, haiTemp)==1)
          {
          int iSum=GetDiagonalSum(1, haiTemp);
          haiTemp[i]=m_iRowSum-iSum;
          iFilledSquares++;
          }
        else
          {
          continue;
          }

        break;
        }
          
      // A full scan with no deduction while blanks remain means the grid cannot be completed this
      // way.
      if (i==m_iSize && iFilledSquares<m_iSize)
        return false;
      }

    return true;
    }

  /// <summary>
  /// Returns the sum of the iCount smallest values among the first iLen entries; iCount must not
  /// exceed iLen.
  /// </summary>
  protected int MinSumOfN(int iCount, int iLen, int[] haiArray)
    {
    if (iCount==0)
      return 0;

    if (iCount==1)
      {
      int iMin=haiArray[0];
      for (int i=1; i<iLen; i++)
        {
        if (haiArray[i]<iMin)
          iMin=haiArray[i];
        }
      return iMin;
      }

    // Small counts keep a running set of the smallest seen values without moving array entries.
    if (iCount==2)
      {
      int iMinA=haiArray[0];
      int iMinB=haiArray[1];

      if (iMinA>iMinB)
        {
        int iTemp=iMinA;
        iMinA=iMinB;
        iMinB=iTemp;
        }

      for (int i=2; i<iLen; i++)
        {
        if (haiArray[i]<iMinB)
          {
          if (haiArray[i]<iMinA)
            {
            iMinB=iMinA;
            iMinA=haiArray[i];
            }
          else
            {
            iMinB=haiArray[i];
            }
          }
        }
        
      return iMinA+iMinB;
      }

    if (iCount==3)
      {
      int iMinA=haiArray[0];
      int iMinB=haiArray[1];
      int iMinC=haiArray[2];

      if (iMinA>iMinB)
        {
        int iTemp=iMinA;
        iMinA=iMinB;
        iMinB=iTemp;
        }
        
      if (iMinA>iMinC)
        {
        int iTemp=iMinA;
        iMinA=iMinC;
        iMinC=iTemp;
        }
                  
      if (iMinB>iMinC)
        {
        int iTemp=iMinB;
        iMinB=iMinC;
        iMinC=iTemp;
        }

      for (int i=3; i<iLen; i++)
        {
        if (haiArray[i]<iMinC)
          {
          if (haiArray[i]<iMinB)
            {
            if (haiArray[i]<iMinA)
              {
              iMinC=iMinB;
              iMinB=iMinA;
              iMinA=haiArray[i];
              }
            else
              {
              iMinC=iMinB;
              iMinB=haiArray[i];
              }
            }
          else
            {
            iMinC=haiArray[i];
            }
          }
        }
        
      return iMinA+iMinB+iMinC;
      }

    // For greater numbers, partially sort the array and add the results
    int iLeft=iLen-1;
    // For four or more, a selection partition narrows [iRight, iLeft] around index iCount-1 until
    // the smallest iCount values sit in the first iCount slots; this reorders the caller's array.
    int iRight=0;

    for ( ;; )
      {
      // One or two elements remain, so after ordering them the prefix is final and can be summed.
      if (iLeft <= iRight+1) 
        {
        if (iLeft == iRight+1 && haiArray[iLeft] < haiArray[iRight])
          {
          int iTemp=haiArray[iLeft];
          haiArray[iLeft]=haiArray[iRight];
          haiArray[iRight]=iTemp;
          }

        int iSum=haiArray[0];
        for (int i=1; i<iCount; i++)
          iSum+=haiArray[i];

        return iSum;
        }
        
      // The middle element is swapped next to the left end and the three ends are sorted so the
      // scans below stop at the range bounds.
      int iMiddle=(iLeft+iRight) >> 1;
      int iMiddleValue=haiArray[iMiddle];
      haiArray[iMiddle]=haiArray[iRight+1];
      haiArray[iRight+1]=iMiddleValue;
      
      if (haiArray[iRight] > haiArray[iLeft])
        {
        int iTemp=haiArray[iRight];
        haiArray[iRight]=haiArray[iLeft];
        haiArray[iLeft]=iTemp;
        }
        
      if (haiArray[iRight+1] > haiArray[iLeft])
        {
        int iTemp=haiArray[iRight+1];
        haiArray[iRight+1]=haiArray[iLeft];
        haiArray[iLeft]=iTemp;
        }
        
      if (haiArray[iRight] > haiArray[iRight+1])
        {
        int iTemp=haiArray[iRight];
        haiArray[iRight]=haiArray[iRight+1];
        haiArray[iRight+1]=iTemp;
        }
        
      int iPivot=haiArray[iRight+1];
      int iI=iRight+1;
      int iJ=iLeft;
      
      for ( ;; ) 
        {  
        while (haiArray[++iI] < iPivot) ;
        while (haiArray[--iJ] > iPivot);

        if (iJ < iI)
          break;

        int iTemp=haiArray[iI];
        haiArray[iI]=haiArray[iJ];
        haiArray[iJ]=iTemp;
        }
        
      haiArray[iRight+1] = haiArray[iJ];
      haiArray[iJ]   = iPivot;

      // Only the side holding index iCount-1 is kept; when the pivot lands exactly there, both
      // bounds move and the range closes.
      if (iJ >= (iCount)-1) 
        iLeft=iJ-1;
        
      if (iJ <= (iCount)-1) 
        iRight=iI;   
      }
    }
  /// <summary>
  /// Mirror of MinSumOfN with every comparison reversed, returning the sum of the iCount largest
  /// values and likewise reordering the array for counts of four or more.
  /// </summary>
  protected int MaxSumOfN(int iCount, int iLen, int[] haiArray)
    {
    if (iCount==0)
      return 0;

    if (iCount==1)
      {
      int iMax=haiArray[0];
      for (int i=1; i<iLen; i++)
        {
        if (haiArray[i]>iMax)
          iMax=haiArray[i];
        }
      return iMax;
      }

    if (iCount==2)
      {
      int iMaxA=haiArray[0];
      int iMaxB=haiArray[1];

      if (iMaxA<iMaxB)
        {
        int iTemp=iMaxA;
        iMaxA=iMaxB;
        iMaxB=iTemp;
        }

      for (int i=2; i<iLen; i++)
        {
        if (haiArray[i]>iMaxB)
          {
          if (haiArray[i]>iMaxA)
            {
            iMaxB=iMaxA;
            iMaxA=haiArray[i];
            }
          else
            {
            iMaxB=haiArray[i];
            }
          }
        }
        
      return iMaxA+iMaxB;
      }

    if (iCount==3)
      {
      int iMaxA=haiArray[0];
      int iMaxB=haiArray[1];
      int iMaxC=haiArray[2];

      if (iMaxA<iMaxB)
        {
        int iTemp=iMaxA;
        iMaxA=iMaxB;
        iMaxB=iTemp;
        }
        
      if (iMaxA<iMaxC)
        {
        int iTemp=iMaxA;
        iMaxA=iMaxC;
        iMaxC=iTemp;
        }
                  
      if (iMaxB<iMaxC)
        {
        int iTemp=iMaxB;
        iMaxB=iMaxC;
        iMaxC=iTemp;
        }

      for (int i=3; i<iLen; i++)
        {
        if (haiArray[i]>iMaxC)
          {
          if (haiArray[i]>iMaxB)
            {
            if (haiArray[i]>iMaxA)
              {
              iMaxC=iMaxB;
              iMaxB=iMaxA;
              iMaxA=haiArray[i];
              }
            else
              {
              iMaxC=iMaxB;
              iMaxB=haiArray[i];
              }
            }
          else
            {
            iMaxC=haiArray[i];
            }
          }
        }
        
      return iMaxA+iMaxB+iMaxC;
      }

    int iLeft=iLen-1;
    int iRight=0;

    for ( ;; )
      {
      if (iLeft <= iRight+1) 
        {
        if (iLeft == iRight+1 && haiArray[iLeft] > haiArray[iRight])
          {
          int iTemp=haiArray[iLeft];
          haiArray[iLeft]=haiArray[iRight];
          haiArray[iRight]=iTemp;
          }

        int iSum=haiArray[0];
        for (int i=1; i<iCount; i++)
          iSum+=haiArray[i];

        return iSum;
        }
        
      int iMiddle=(iLeft+iRight) >> 1;
      int iMiddleValue=haiArray[iMiddle];
      haiArray[iMiddle]=haiArray[iRight+1];
      haiArray[iRight+1]=iMiddleValue;
      
      if (haiArray[iRight] < haiArray[iLeft])
        {
        int iTemp=haiArray[iRight];
        haiArray[iRight]=haiArray[iLeft];
        haiArray[iLeft]=iTemp;
        }
        
      if (haiArray[iRight+1] < haiArray[iLeft])
        {
        int iTemp=haiArray[iRight+1];
        haiArray[iRight+1]=haiArray[iLeft];
        haiArray[iLeft]=iTemp;
        }
        
      if (haiArray[iRight] < haiArray[iRight+1])
        {
        int iTemp=haiArray[iRight];
        haiArray[iRight]=haiArray[iRight+1];
        haiArray[iRight+1]=iTemp;
        }
        
      int iPivot=haiArray[iRight+1];
      int iI=iRight+1;
      int iJ=iLeft;
      
      for ( ;; ) 
        {  
        while (haiArray[++iI] > iPivot) ;
        while (haiArray[--iJ] < iPivot) ;

        if (iJ < iI) 
          break;

        int iTemp=haiArray[iI];
        haiArray[iI]=haiArray[iJ];
        haiArray[iJ]=iTemp;
        }
        
      haiArray[iRight+1] = haiArray[iJ];
      haiArray[iJ]   = iPivot;

      if (iJ >= (iCount)-1) 
        iLeft=iJ-1;
        
      if (iJ <= (iCount)-1) 
        iRight=iI;   
      }
    }
    
  /// <summary>
  /// Adds a row's cells; blank cells are 0 and add nothing, so the result is a partial sum.
  /// </summary>
  protected int GetRowSum(int iRow, int[] haiArray)
    {
    int iSum=0;
    // Despite the name, this is the exclusive end of the row's slice.
    int iStartIndex=(iRow+1)*m_iOrder;

    for (int i=iRow*m_iOrder; i<iStartIndex; i++)
      iSum+=haiArray[i];

    return iSum;
    }
  /// <summary>
  /// Counts the row's blank cells, that is, entries equal to 0.
  /// </summary>
  protected int GetCellsRow(int iRow, int[] haiArray)
    {
    int iSum=0;
    int iStartIndex=(iRow+1)*m_iOrder;

    for (int i=iRow*m_iOrder; i<iStartIndex; i++)
      iSum+=(haiArray[i]==0)?1:0;

    return iSum;
    }
  /// <summary>
  /// Steps through the array by Order from the column's first cell.
  /// </summary>
  protected int GetColumnSum(int iColumn, int[] haiArray)
    {
    int iSum=0;
    for (int i=iColumn; i<m_iSize; i+=m_iOrder)
      iSum+=haiArray[i];

    return iSum;
    }
  /// <summary>
  /// Counts blanks in a column with the same stride.
  /// </summary>
  protected int GetCellsColumn(int iColumn, int[] haiArray)
    {
    int iSum=0;
    for (int i=iColumn; i<m_iSize; i+=m_iOrder)
      iSum+=(haiArray[i]==0)?1:0;

    return iSum;
    }
  /// <summary>
  /// Identifier 0 is the top-left to bottom-right diagonal at steps of Order+1; 1 is the other
  /// diagonal; any other value throws.
  /// </summary>
  protected int GetDiagonalSum(int iDiagonal, int[] haiArray)
    {
    int iSum=0;

    if (iDiagonal==0)
      {
      for (int i=0; i<m_iSize; i+=(m_iOrder+1))
        iSum+=haiArray[i];
      }
    else if (iDiagonal==1)
      {
      // Starts at the bottom-left cell and moves up-right by Order-1: for n=3 this visits 6, 4, 2
      // and stops before 0.
      for (int i=m_iSize-m_iOrder; i>0; i-=(m_iOrder-1))
        iSum+=haiArray[i];
      }
    else
      {
      throw new Tiger_Generic_Exception("Unrecognised diagonal identifier");
      }

    return iSum;
    }
  /// <summary>
  /// Counts blanks along the same two diagonals that GetDiagonalSum walks.
  /// </summary>
  protected int GetCellsDiagonal(int iDiagonal, int[] haiArray)
    {
    int iSum=0;

    if (iDiagonal==0)
      {
      for (int i=0; i<m_iSize; i+=(m_iOrder+1))
        iSum+=(haiArray[i]==0)?1:0;
      }
    else if (iDiagonal==1)
      {
      for (int i=m_iSize-m_iOrder; i>0; i-=(m_iOrder-1))
        iSum+=(haiArray[i]==0)?1:0;
      }
    else
      {
      throw new Tiger_Generic_Exception("Unrecognised diagonal identifier");
      }
      
    return iSum;
    }
  }
}
