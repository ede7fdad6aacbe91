/*
 * Builds a random tiling puzzle by carving a rectangular grid into polyomino pieces, and provides
 * a backtracking solver that checks whether the pieces can tile the grid again. CreateNominoes
 * grows random trees of cells from a shrinking free area (GrowNominoTree, checked by flood fill in
 * WalkGrid), turns each tree into a Tiger_Nomino_Piece holding a bounding-box bitmap, and restarts
 * the whole grid whenever a piece cannot be grown. Solve always places the piece with the fewest
 * legal placements first, recursing through SolveInt while SolvePlacePiece and SolveRemovePiece
 * update the shared m_habSolve grid. The player's grid m_habGrid is separate from it, and the game
 * is finished once every square of it is set.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.IO;

namespace BrainTrainer
{
	/// <summary>
	/// One cell of a piece under construction: a grid index plus up to four children, one per
	/// direction slot, forming a tree rooted at the first cell grown.
	/// </summary>
	internal class Tiger_Nomino_Tree
	{
		/// <summary>
		/// Linear grid index, row-major with the grid width as stride; Tiger_Nomino_Piece splits it
		/// back into x and y.
		/// </summary>
		protected int m_iPos;

		/// <summary>
		/// Child links indexed by the integer value of TIGER_GRID_DIRECTION, so only values 0 to 3
		/// fit the array.
		/// </summary>
		protected Tiger_Nomino_Tree[] m_haxDirections;

		public Tiger_Nomino_Tree(int iPos)
		{
			m_iPos = iPos;
			m_haxDirections = new Tiger_Nomino_Tree[4];
			for(int e = 0; e < 4; e++) {
				m_haxDirections[e] = null;
			}
		}

		/// <summary>
		/// Pre-order walk: this node first, then children in slot order, writing into the array at
		/// iCount and advancing it. The array must already hold CountNodes() entries.
		/// </summary>
		protected void FlattenTree(Tiger_Nomino_Tree[] haxNodeArray, ref int iCount)
		{
			haxNodeArray[iCount] = this;
			iCount++;

			for(int iD = 0; iD < 4; iD++) {
				if(m_haxDirections[iD] != null) {
					m_haxDirections[iD].FlattenTree(haxNodeArray, ref iCount);
				}
			}
		}

		/// <summary>
		/// Returns every node in the same pre-order that FindNode counts through, so index i here
		/// is the node FindNode(i) returns.
		/// </summary>
		public Tiger_Nomino_Tree[] FlattenTree()
		{
			Tiger_Nomino_Tree[] haxArray = new Tiger_Nomino_Tree[CountNodes()];
			int iCount = 0;
			FlattenTree(haxArray, ref iCount);

			return haxArray;
		}

		/// <summary>
		/// Each node has equal chance: a uniform index in [0, count) is resolved by FindNode.
		/// </summary>
		public Tiger_Nomino_Tree RandomNode(Random hRNG)
		{
			int iCount = CountNodes();
			return FindNode(hRNG.Next(0, iCount));
		}

		/// <summary>
		/// Recursive count including this node; a lone node gives 1.
		/// </summary>
		public int CountNodes()
		{
			int iSum = 1;
			for(int iD = 0; iD < 4; iD++) {
				if(m_haxDirections[iD] != null) {
					iSum += m_haxDirections[iD].CountNodes();
				}
			}

			return iSum;
		}

		/// <summary>
		/// iCount is incremented on entry, so it becomes iNode+1 exactly at the pre-order node
		/// numbered iNode, which is returned. Example: iNode 0 returns the root at once. Null means
		/// the index lies past this subtree.
		/// </summary>
		protected Tiger_Nomino_Tree FindNode(int iNode, ref int iCount)
		{
			iCount++;
			if(iCount > iNode) {
				return this;
			}

			for(int iD = 0; iD < 4; iD++) {
				if(m_haxDirections[iD] != null) {
					Tiger_Nomino_Tree hNode = m_haxDirections[iD].FindNode(iNode, ref iCount);
					if(hNode != null) {
						return hNode;
					}
				}
			}

			return null;
		}

		public Tiger_Nomino_Tree FindNode(int iNode)
		{
			int iCount = 0;
			return FindNode(iNode, ref iCount);
		}

		public int Pos { get { return m_iPos; } }

		/// <summary>
		/// Null means no child was grown in that direction.
		/// </summary>
		public Tiger_Nomino_Tree GetDirection(TIGER_GRID_DIRECTION eDir)
		{
			return m_haxDirections[(int)eDir];
		}

		public void SetDirection(TIGER_GRID_DIRECTION eDir, Tiger_Nomino_Tree hValue)
		{
			m_haxDirections[(int)eDir] = hValue;
		}
	}


	/// <summary>
	/// Marked serializable because whole piece arrays are written by the game's save data.
	/// </summary>
	[Serializable()]
	internal class Tiger_Nomino_Piece
	{
		protected int m_iOrder;

		protected int m_iSizeX;
		protected int m_iSizeY;

		/// <summary>
		/// Rotation in degrees; GetPiece turns it into a quarter-turn count with (rotation % 360) /
		/// 90, so multiples of 90 are expected.
		/// </summary>
		protected int m_iRotation;

		/// <summary>
		/// Unrotated bounding-box bitmap, row-major with width m_iSizeX; true marks a cell of the
		/// piece.
		/// </summary>
		protected bool[] m_habGrid;

		protected int m_iNumDistinctOrientations;

		public Tiger_Nomino_Piece(Tiger_Nomino_Piece hCopy)
		{
			m_iOrder = hCopy.m_iOrder;
			m_iSizeX = hCopy.m_iSizeX;
			m_iSizeY = hCopy.m_iSizeY;
			m_iRotation = hCopy.m_iRotation;
			m_iNumDistinctOrientations = hCopy.m_iNumDistinctOrientations;

			int iGridSize = m_iSizeX * m_iSizeY;
			m_habGrid = new bool[iGridSize];
			Array.Copy(hCopy.m_habGrid, m_habGrid, iGridSize);
		}

		/// <summary>
		/// Flattens the tree, finds the bounding box of its cell positions using iStride as the
		/// grid width, then sets one bitmap cell per node relative to the box's top-left corner.
		/// </summary>
		public Tiger_Nomino_Piece(Tiger_Nomino_Tree hTree, int iStride)
		{
			if(hTree == null) {
				throw new Tiger_Generic_Exception("Invalid tree");
			}

			Tiger_Nomino_Tree[] haxNodes = hTree.FlattenTree();
			m_iOrder = haxNodes.Length;

			int iPos = haxNodes[0].Pos;
			int iPosX = iPos % iStride;
			int iPosY = iPos / iStride;

			int iMinX = iPosX;
			int iMaxX = iPosX;
			int iMinY = iPosY;
			int iMaxY = iPosY;

			// Min and max both start at the first cell, so a coordinate can lower the minimum or
			// raise the maximum but never both, which is why else-if suffices.
			for(int iO = 1; iO < m_iOrder; iO++) {
				iPos = haxNodes[iO].Pos;
				iPosX = iPos % iStride;
				iPosY = iPos / iStride;

				if(iPosX < iMinX) {
					iMinX = iPosX;
				} else if(iPosX > iMaxX) {
					iMaxX = iPosX;
				}

				if(iPosY < iMinY) {
					iMinY = iPosY;
				} else if(iPosY > iMaxY) {
					iMaxY = iPosY;
				}
			}

			// Example: cells at x 2, 3 and 4 give width 4 - 2 + 1 = 3.
			m_iSizeX = iMaxX - iMinX + 1;
			m_iSizeY = iMaxY - iMinY + 1;

			int iGridSize = m_iSizeX * m_iSizeY;
			m_habGrid = new bool[iGridSize];
			for(int g = 0; g < m_habGrid.Length; g++) {
				m_habGrid[g] = false;
			}

			for(int iO = 0; iO < m_iOrder; iO++) {
				iPos = haxNodes[iO].Pos;
				iPosX = iPos % iStride - iMinX;
				iPosY = iPos / iStride - iMinY;
				m_habGrid[iPosX + (iPosY * m_iSizeX)] = true;
			}

			CalculateDistinctOrientations();
		}

		public int Order { get { return m_iOrder; } }

		/// <summary>
		/// A quarter or three-quarter turn swaps the bounding box's width and height.
		/// </summary>
		public int SizeX
		{
			get
			{
				if((m_iRotation % 180) != 0) {
					return m_iSizeY;
				}
				return m_iSizeX;
			}
		}

		public int SizeY
		{
			get
			{
				if((m_iRotation % 180) != 0) {
					return m_iSizeX;
				}
				return m_iSizeY;
			}
		}

		public int Rotation { get { return m_iRotation; } set { m_iRotation = value; } }

		public int DistinctOrientations { get { return m_iNumDistinctOrientations; } }

		/// <summary>
		/// Reads cell (iX, iY) of the piece as seen at rotation iRotation, mapping it back to the
		/// unrotated bitmap. The bounds test uses SizeX and SizeY, which follow the stored
		/// m_iRotation rather than the iRotation argument.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool GetPiece(int iX, int iY, int iRotation)
		{
			// Coordinates outside the box count as empty instead of throwing.
			if((iX < 0) || (iX >= SizeX) || (iY < 0) || (iY >= SizeY)) {
				return false;
			}

			switch((iRotation % 360) / 90) {
			case 0:
				return m_habGrid[iX + (iY * m_iSizeX)];
			case 1:
				// Quarter turn clockwise: rotated (x, y) reads source column y, row SizeY-1-x.
				// Example with a 3 wide, 2 tall source: rotated (0,0) reads source (0,1), the
				// bottom-left cell.
				return m_habGrid[iY + ((m_iSizeY - (iX + 1)) * m_iSizeX)];
			case 2:
				return m_habGrid[(m_iSizeX - (iX + 1)) + ((m_iSizeY - (iY + 1)) * m_iSizeX)];
			case 3:
				return m_habGrid[(m_iSizeX - (iY + 1)) + (iX * m_iSizeX)];
			}

			throw new Tiger_Generic_Exception("Invalid rotation state");
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetPiece(int iX, int iY)
		{
			return GetPiece(iX, iY, m_iRotation);
		}

		/// <summary>
		/// Sets how many of the rotations 0, 90, 180 and 270 give different shapes, so the solver
		/// tries only that many. bSame and bSame180 are true when the shapes differ, not when they
		/// match.
		/// </summary>
		protected void CalculateDistinctOrientations()
		{
			bool bSame;
			int iRotation = 90;

			// If the piece isn't square, then it has either 2 or 4 distinct orientations.
			bSame = false;
			if(m_iSizeX != m_iSizeY) {
				bSame = true;
			} else {
				for(int y = 0; y < m_iSizeY; y++) {
					for(int x = 0; x < m_iSizeX; x++) {
						if(GetPiece(x, y, 0) != GetPiece(x, y, iRotation)) {
							bSame = true;
						}
					}
				}
			}

			// A square piece unchanged by a quarter turn looks the same at every rotation.
			if(bSame == false) {
				m_iNumDistinctOrientations = 1;
				return;
			}

			// With 180 matching, 270 matches 90, so only 0 and 90 are distinct; otherwise all four
			// are.
			iRotation = 180;
			bool bSame180 = false;

			for(int y = 0; y < m_iSizeY; y++) {
				for(int x = 0; x < m_iSizeX; x++) {
					if(GetPiece(x, y, 0) != GetPiece(x, y, iRotation)) {
						bSame180 = true;
					}
				}
			}

			if(bSame180) {
				m_iNumDistinctOrientations = 4;
			} else {
				m_iNumDistinctOrientations = 2;
			}
		}
	}


	/// <summary>
	/// One candidate position for the solver: top-left offset of the rotated piece's bounding box
	/// on the grid, plus the rotation in degrees.
	/// </summary>
	internal struct Tiger_Nomino_Placement
	{
		public int m_iX;
		public int m_iY;
		public int m_iRotation;

		public Tiger_Nomino_Placement(int iX, int iY, int iRotation)
		{
			m_iX = iX;
			m_iY = iY;
			m_iRotation = iRotation;
		}
	}


	/// <summary>
	/// Puzzle game where the grid is generated by splitting it into pieces; see the file overview
	/// for the generation and solving flow.
	/// </summary>
	internal class Tiger_Game_Nominoes : Tiger_Game
	{
		protected int m_iNumNominoes;

		protected int m_iSizeX;
		protected int m_iSizeY;

		protected int m_iSolutions;

		protected int m_iTreeSize;

		/// <summary>
		/// Product of all pieces' distinct orientation counts, e.g. pieces with 4, 2 and 1
		/// orientations give 8.
		/// </summary>
		protected int m_iDOF;

		protected Tiger_Nomino_Piece[] m_haxPieces;
		protected bool[] m_habGrid;

		/// <summary>
		/// Solver working grid, true where a placed piece covers the square; only Solve and the
		/// Solve* helpers use it.
		/// </summary>
		protected bool[] m_habSolve;
		protected int[] m_haiCellsCovered;
		/// <summary>
		/// Entries below m_iNumNominoes - m_iDepth are the pieces not yet placed; each level of
		/// SolveInt swaps its chosen piece just past that range.
		/// </summary>
		protected int[] m_haiPieceIndices;
		/// <summary>
		/// Number of pieces placed on the current solver path.
		/// </summary>
		protected int m_iDepth;

		public Tiger_Game_Nominoes() : base()
		{
			m_eType = TIGER_GAME_TYPE.NOMINOES;
		}

		/// <summary>
		/// CreateNominoes sets m_iSizeX and m_iSizeY, so the player grid can only be allocated
		/// after it; it starts with every square cleared.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();

			CreateNominoes();

			int iGridSize = m_iSizeX * m_iSizeY;
			m_habGrid = new bool[iGridSize];
			for(int i = 0; i < iGridSize; i++) {
				m_habGrid[i] = false;
			}
		}

		public override void StartGame()
		{
		}

		public override void Shutdown()
		{
		}

		/// <summary>
		/// Stream layout is base data, an Int32 version number, the serialized SaveData_V0, then an
		/// Int32 check value; LoadFromStream reads them in the same order.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			bool bResult = base.SaveToStream(hStream, hWriter, hFormatter);

			int iSaveVersion = 0;
			hWriter.Write(iSaveVersion);

			SaveData_V0 SaveData = new SaveData_V0();
			SaveData.m_habGrid = m_habGrid;
			SaveData.m_haxPieces = m_haxPieces;
			SaveData.m_iDOF = m_iDOF;
			SaveData.m_iNumNominoes = m_iNumNominoes;
			SaveData.m_iSizeX = m_iSizeX;
			SaveData.m_iSizeY = m_iSizeY;
			SaveData.m_iSolutions = m_iSolutions;
			SaveData.m_iTreeSize = m_iTreeSize;
			hFormatter.Serialize(hStream, SaveData);

			int iCheckValue = 0x411FB6DB;
			hWriter.Write(iCheckValue);
			return bResult;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bResult = base.LoadFromStream(hStream, hReader, hFormatter);

			// Only version 0 is understood; any other value makes the load report failure.
			int iSaveVersion = hReader.ReadInt32();
			switch(iSaveVersion) {
			case 0:
				SaveData_V0 SaveData = (SaveData_V0)(hFormatter.Deserialize(hStream));

				m_habGrid = SaveData.m_habGrid;
				m_haxPieces = SaveData.m_haxPieces;
				m_iDOF = SaveData.m_iDOF;
				m_iNumNominoes = SaveData.m_iNumNominoes;
				m_iSizeX = SaveData.m_iSizeX;
				m_iSizeY = SaveData.m_iSizeY;
				m_iSolutions = SaveData.m_iSolutions;
				m_iTreeSize = SaveData.m_iTreeSize;
				break;
			default:
				bResult = false;
				break;
			}

			// A mismatched trailing value marks the stream as misread, so the load reports
			// failure.
			int iCheckValue = hReader.ReadInt32();
			if(iCheckValue != 0x411FB6DB) {
				bResult = false;
			}
			return bResult;
		}

		public int NumNominoes { get { return m_iNumNominoes; } }

		public Tiger_Nomino_Piece GetPiece(int iIndex)
		{
			return m_haxPieces[iIndex];
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetGridSquare(int iIndex)
		{
			return m_habGrid[iIndex];
		}

		/// <summary>
		/// Every change rechecks completion, so the finished flag can be set by the last square
		/// filled.
		/// </summary>
		public void SetGridSquare(int iIndex, [MarshalAs(UnmanagedType.U1)] bool bValue)
		{
			m_habGrid[iIndex] = bValue;

			CheckFinish();
		}

		/// <summary>
		/// Runs the backtracking search on an empty working grid, separate from the player's grid,
		/// and records the result in m_iSolutions and the search size in m_iTreeSize.
		/// </summary>
		public void Solve()
		{
			int iSize = m_iSizeX * m_iSizeY;
			m_habSolve = new bool[iSize];
			m_haiCellsCovered = new int[iSize];

			m_haiPieceIndices = new int[m_iNumNominoes];
			for(int i = 0; i < m_iNumNominoes; i++) {
				m_haiPieceIndices[i] = i;
			}

			m_iDOF = 1;
			for(int i = 0; i < m_iNumNominoes; i++) {
				m_iDOF *= m_haxPieces[i].DistinctOrientations;
			}

			m_iDepth = 0;
			m_iTreeSize = 0;
			// SolveInt returns as soon as one full tiling is found, so this is 1 when a tiling
			// exists and 0 otherwise.
			m_iSolutions = SolveInt();

			// The search leaves pieces at whatever rotation it last tried, so all are reset to
			// unrotated.
			for(int iP = 0; iP < m_iNumNominoes; iP++) {
				m_haxPieces[iP].Rotation = 0;
			}
		}

		/// <summary>
		/// haiSizes[s] is the number of pieces with s+1 cells; pieces are carved in a shuffled
		/// order of sizes, and the whole grid is retried until every piece fits.
		/// </summary>
		protected void CreateNominoes()
		{
			Tiger_Game_Options gameOptions = Game_Data_System.GetGameOptions();
			m_iSizeX = gameOptions.Nominoes.SizeX;
			m_iSizeY = gameOptions.Nominoes.SizeY;

			int[] haiSizes = gameOptions.Nominoes.SizeCountArray;
			m_iNumNominoes = 0;
			for(int iS = 0; iS < gameOptions.Nominoes.MaxPieceSize; iS++) {
				m_iNumNominoes += haiSizes[iS];
			}

			m_haxPieces = new Tiger_Nomino_Piece[m_iNumNominoes];

			Random hRNG = new Random();

			int[] aiPieceOrders = new int[m_iNumNominoes];
			for(int i = 0; i < m_iNumNominoes; i++) {
				aiPieceOrders[i] = i;
			}

			// Swaps each slot with a random slot from the whole array, shuffling which size is
			// carved at each step.
			for(int j = 0; j < m_iNumNominoes; j++) {
				int iSwapIndex = hRNG.Next(0, m_iNumNominoes);
				int iTemp = aiPieceOrders[j];
				aiPieceOrders[j] = aiPieceOrders[iSwapIndex];
				aiPieceOrders[iSwapIndex] = iTemp;
			}

			bool[] habGrid;
			int iNumSquares = gameOptions.Nominoes.SizeX * gameOptions.Nominoes.SizeY;
			// Loops until one full pass places every piece; true in habGrid means the square is
			// still free.
			while(true) {
				habGrid = new bool[iNumSquares];
				for(int x = 0; x < iNumSquares; x++) {
					habGrid[x] = true;
				}

				int iO;
				for(iO = 0; iO < m_iNumNominoes; iO++) {
					int iNewValue = aiPieceOrders[iO];

					Tiger_Nomino_Piece hNomino;
					int iPieceOrder = 0;
					int iTotalCount = 0;
					// Maps the shuffled value to a size through running totals. Example: haiSizes
					// {0, 2, 3} gives values 0 and 1 size 2, and values 2, 3 and 4 size 3.
					for(int iS = 0; iS < haiSizes.Length; iS++) {
						iTotalCount += haiSizes[iS];

						if(iNewValue < iTotalCount) {
							iPieceOrder = iS + 1;
							break;
						}
					}

					// RandomNomino marks the piece's squares taken in habGrid; null means it
					// failed, and this pass is abandoned.
					hNomino = RandomNomino(iPieceOrder, habGrid, hRNG);
					if(hNomino == null) {
						break;
					}

					m_haxPieces[iO] = hNomino;
				}

				if(iO == m_iNumNominoes) {
					break;
				}
			}
		}

		/// <summary>
		/// Picks a free square next to a taken square or the grid edge, and tries up to 10 times to
		/// grow a piece of iOrder cells from it that leaves the remaining free squares connected.
		/// On success it marks the piece's squares taken in habGrid and returns the piece;
		/// otherwise it returns null.
		/// </summary>
		protected Tiger_Nomino_Piece RandomNomino(int iOrder, bool[] habGrid, Random hRNG)
		{
			bool[] habSolve;
			int iIndex;
			int iD;

			int[] aiValids = new int[habGrid.Length];
			int iNumValids = 0;

			for(int y = 0; y < m_iSizeY; y++) {
				for(int x = 0; x < m_iSizeX; x++) {
					int iPos = x + (y * m_iSizeX);

					// If the square is already taken, move onto the next one.
					if(habGrid[iPos] == false) {
						continue;
					}

					// A square is deemed valid to start growing from if at least one
					// of its neighbouring cells is taken or lies outside the grid.
					bool bLeft = (x != 0) ? habGrid[iPos - 1] : false;
					bool bRight = (x < (m_iSizeX - 1)) ? habGrid[iPos + 1] : false;
					bool bUp = (y != 0) ? habGrid[iPos - m_iSizeX] : false;
					bool bDown = (y < (m_iSizeY - 1)) ? habGrid[iPos + m_iSizeX] : false;

					if(bLeft && bRight && bUp && bDown) {
						continue;
					}

					aiValids[iNumValids++] = iPos;
				}
			}

			// Any nonempty free region in the grid has a square on its boundary, so the list is
			// empty only when no square is free.
			iIndex = aiValids[hRNG.Next(0, iNumValids)];
			Tiger_Nomino_Tree hRoot = null;

			// Each attempt grows from the same start square on a fresh copy, so a failed attempt
			// leaves habGrid untouched.
			for(iD = 0; iD < 10; iD++) {
				habSolve = (bool[])habGrid.Clone();
				hRoot = GrowNominoTree(iIndex, iOrder, habSolve, hRNG);

				int iNumLeft = 0;
				for(int iS = 0; iS < habSolve.Length; iS++) {
					if(habSolve[iS]) {
						iNumLeft++;
					}
				}

				if(iNumLeft == 0) {
					break;
				}
				
				int iSolve = -1;
				for(int iS = 0; iS < habSolve.Length; iS++) {
					if(habSolve[iS]) {
						iSolve = iS;
						break;
					}
				}

				// The flood fill from the first free square reaches all free squares only if they
				// form one connected area.
				if(WalkGrid(habSolve, iSolve) == iNumLeft) {
					break;
				}
			}

			// The loop variable reaches 10 only when no attempt was accepted.
			if(iD == 10) {
				return null;
			}
			
			// Commits the accepted shape to the caller's grid; the piece's own tree holds exactly
			// iOrder nodes.
			Tiger_Nomino_Tree[] haxPieceNodes = hRoot.FlattenTree();
			for(int i = 0; i < iOrder; i++) {
				habGrid[haxPieceNodes[i].Pos] = false;
			}

			return new Tiger_Nomino_Piece(hRoot, m_iSizeX);
		}

		/// <summary>
		/// Adds iOrder-1 cells one at a time, each attached to a random existing node through one
		/// of its free orthogonal neighbours, and marks every used cell taken in habGrid.
		/// </summary>
		protected Tiger_Nomino_Tree GrowNominoTree(int iPos, int iOrder, bool[] habGrid, Random hRNG)
		{
			Tiger_Nomino_Tree hRoot = new Tiger_Nomino_Tree(iPos);
			habGrid[iPos] = false;

			// Reused each step; iValidMoves counts how many entries are current.
			TIGER_GRID_DIRECTION[] aeDirections = new TIGER_GRID_DIRECTION[4];
			for(int iO = 0; iO < (iOrder - 1); iO++) {
				Tiger_Nomino_Tree hNode = hRoot.RandomNode(hRNG);
				int iNewPos = hNode.Pos;

				int iNodePosX = iNewPos % m_iSizeX;
				int iNodePosY = iNewPos / m_iSizeX;

				int iValidMoves = 0;
				if((iNodePosX > 0) && habGrid[iNewPos - 1]) {
					aeDirections[iValidMoves++] = TIGER_GRID_DIRECTION.LEFT;
				}
				if((iNodePosY > 0) && habGrid[iNewPos - m_iSizeX]) {
					aeDirections[iValidMoves++] = TIGER_GRID_DIRECTION.UP;
				}
				if((iNodePosX < (m_iSizeX - 1)) && habGrid[iNewPos + 1]) {
					aeDirections[iValidMoves++] = TIGER_GRID_DIRECTION.RIGHT;
				}
				if((iNodePosY < (m_iSizeY - 1)) && habGrid[iNewPos + m_iSizeX]) {
					aeDirections[iValidMoves++] = TIGER_GRID_DIRECTION.DOWN;
				}

				// A node with no free neighbour adds nothing; the step is repeated with another
				// random node.
				if(iValidMoves == 0) {
					iO--;
					continue;
				}

				TIGER_GRID_DIRECTION eDirection = aeDirections[hRNG.Next(0, iValidMoves)];
				iNewPos += GetDiffXForDirection(eDirection) + (m_iSizeX * GetDiffYForDirection(eDirection));
				// The slot is always empty, because a child in that direction would already occupy
				// the chosen cell, which was free.
				hNode.SetDirection(eDirection, new Tiger_Nomino_Tree(iNewPos));
				habGrid[iNewPos] = false;
			}

			return hRoot;
		}

		/// <summary>
		/// Recursive flood fill over orthogonal neighbours; it clears each visited square in
		/// habGrid and returns how many it reached, counting iPos itself.
		/// </summary>
		protected int WalkGrid(bool[] habGrid, int iPos)
		{
			int iSum = 1;
			habGrid[iPos] = false;

			int iPosX = iPos % m_iSizeX;
			int iPosY = iPos / m_iSizeX;

			if((iPosX > 0) && habGrid[iPos - 1]) {
				iSum += WalkGrid(habGrid, iPos - 1);
			}
			if((iPosX < (m_iSizeX - 1)) && habGrid[iPos + 1]) {
				iSum += WalkGrid(habGrid, iPos + 1);
			}
			if((iPosY > 0) && habGrid[iPos - m_iSizeX]) {
				iSum += WalkGrid(habGrid, iPos - m_iSizeX);
			}
			if((iPosY < (m_iSizeY - 1)) && habGrid[iPos + m_iSizeX]) {
				iSum += WalkGrid(habGrid, iPos + m_iSizeX);
			}

			return iSum;
		}

		/// <summary>
		/// Sets the base finished flag only when every player square is set; it never clears it.
		/// </summary>
		protected void CheckFinish()
		{
			int iGridSize = m_iSizeX * m_iSizeY;

			for(int i = 0; i < iGridSize; i++) {
				if(m_habGrid[i] == false) {
					return;
				}
			}

			m_bFinished = true;
		}

		/// <summary>
		/// Depth-first search that fills m_habSolve with the remaining pieces; returns 1 on the
		/// first complete tiling, leaving those pieces placed, or 0 after every option fails.
		/// </summary>
		protected int SolveInt()
		{
			int iSolveMin = -1;
			int iSolveNumPlacements = 0;

			// Counts every call in m_iTreeSize, including dead ends.
			int iNumPieces = m_iNumNominoes - m_iDepth;
			m_iTreeSize++;

			if(iNumPieces == 0) {
				return 1;
			}

			int iResult = 0;
			int iMaxSize = 1000000;
			int iSolveReorderIndex = -1;
			// Picks the remaining piece with the fewest placements, passing the best count so far
			// as a cap so counting can stop early. Ties keep the earlier piece.
			for(int iP = 0; iP < iNumPieces; iP++) {
				int iNumPlacements = SolveNumPlacements(m_haiPieceIndices[iP], iMaxSize);
				if(iNumPlacements < iMaxSize) {
					iMaxSize = iNumPlacements;
					iSolveReorderIndex = iP;
				}
			}

			// A piece with no legal position means this branch cannot be completed.
			if(iMaxSize == 0) {
				return 0;
			}

			// Moving the chosen piece to the end of the remaining range keeps it out of deeper
			// levels, which only look at the first iNumPieces-1 entries.
			int iNominoIndex = m_haiPieceIndices[iSolveReorderIndex];
			int iTemp = m_haiPieceIndices[iSolveReorderIndex];
			m_haiPieceIndices[iSolveReorderIndex] = m_haiPieceIndices[iNumPieces - 1];
			m_haiPieceIndices[iNumPieces - 1] = iTemp;

			// A count below its cap is exact, so iMaxSize is the exact number of placements this
			// returns.
			Tiger_Nomino_Placement[] haxPlacements = SolveGetPlacements(iNominoIndex, iMaxSize);
			for(int iP = 0; iP < iMaxSize; iP++) {
				SolvePlacePiece(iNominoIndex, haxPlacements[iP]);
				m_iDepth++;

				iResult += SolveInt();

				// Each leaf returns 1, so the first success is passed straight up the stack.
				if(iResult != 0) {
					return iResult;
				}

				m_iDepth--;
				// Removing only after the deeper call returns restores m_habSolve exactly before
				// the next placement is tried.
				SolveRemovePiece(iNominoIndex, haxPlacements[iP]);
			}

			return iResult;
		}

		/// <summary>
		/// Counts positions where the piece fits without covering an already covered solver square,
		/// across its distinct rotations. It stops once the count reaches iMaxResult, and it leaves
		/// the piece's Rotation changed.
		/// </summary>
		protected int SolveNumPlacements(int iNominoIndex, int iMaxResult)
		{
			int iResult = 0;
			bool bSuitable = true;

			Tiger_Nomino_Piece hPiece = m_haxPieces[iNominoIndex];

			int iRotation = 0;
			// Only the first DistinctOrientations rotations are tried: 0 alone, 0 and 90, or all
			// four.
			for(int iD = 0; iD < hPiece.DistinctOrientations; iD++) {
				hPiece.Rotation = iRotation;
				iRotation += 90;

				int iSizeX = hPiece.SizeX;
				int iSizeY = hPiece.SizeY;

				// Number of offsets that keep the box inside the grid; e.g. grid width 5 and piece
				// width 3 allow x from 0 to 2. A piece larger than the grid gets no offsets.
				int iIncX = m_iSizeX + 1 - iSizeX;
				int iIncY = m_iSizeY + 1 - iSizeY;
				for(int y = 0; y < iIncY; y++) {
					for(int x = 0; x < iIncX; x++) {
						bSuitable = true;
						// The inner break only leaves the row, so bSuitable in this condition
						// stops the remaining rows.
						for(int iY = 0; (iY < iSizeY) && bSuitable; iY++) {
							for(int iX = 0; iX < iSizeX; iX++) {
								if(hPiece.GetPiece(iX, iY) && m_habSolve[(iX + x) + ((iY + y) * m_iSizeX)]) {
									bSuitable = false;
									break;
								}
							}
						}

						int iBonus;
						if(bSuitable == true) {
							iBonus = 1;
						} else {
							iBonus = 0;
						}

						iResult += iBonus;
						if(iResult >= iMaxResult) {
							return iResult;
						}
					}
				}
			}

			return iResult;
		}

		/// <summary>
		/// Repeats the scan of SolveNumPlacements in the same order and on the same grid state, so
		/// it finds exactly iNumPlacements fitting positions.
		/// </summary>
		protected Tiger_Nomino_Placement[] SolveGetPlacements(int iNominoIndex, int iNumPlacements)
		{
			int iIndex = 0;
			bool bSuitable;

			Tiger_Nomino_Placement[] haxPieces = new Tiger_Nomino_Placement[iNumPlacements];

			Tiger_Nomino_Piece hPiece = m_haxPieces[iNominoIndex];
			int iRotation = 0;
			for(int iD = 0; iD < hPiece.DistinctOrientations; iD++) {
				hPiece.Rotation = iRotation;
				iRotation += 90;

				int iSizeX = hPiece.SizeX;
				int iSizeY = hPiece.SizeY;

				int iIncX = m_iSizeX + 1 - iSizeX;
				int iIncY = m_iSizeY + 1 - iSizeY;
				for(int y = 0; y < iIncY; y++) {
					for(int x = 0; x < iIncX; x++) {
						bSuitable = true;
						for(int iY = 0; (iY < iSizeY) && bSuitable; iY++) {
							for(int iX = 0; iX < iSizeX; iX++) {
								if(hPiece.GetPiece(iX, iY) && m_habSolve[(iX + x) + ((iY + y) * m_iSizeX)]) {
									bSuitable = false;
									break;
								}
							}
						}

						if(bSuitable == true) {
							haxPieces[iIndex++] = new Tiger_Nomino_Placement(x, y, hPiece.Rotation);
						}
					}
				}
			}

			return haxPieces;
		}

		/// <summary>
		/// Rotation must be set before SizeX and SizeY are read, since both depend on it.
		/// </summary>
		protected void SolvePlacePiece(int iNominoIndex, Tiger_Nomino_Placement xPlacement)
		{
			Tiger_Nomino_Piece hPiece = m_haxPieces[iNominoIndex];
			hPiece.Rotation = xPlacement.m_iRotation;

			int iX = xPlacement.m_iX;
			int iY = xPlacement.m_iY;
			int iSizeX = hPiece.SizeX;
			int iSizeY = hPiece.SizeY;
			for(int py = 0; py < iSizeY; py++) {
				for(int px = 0; px < iSizeX; px++) {
					m_habSolve[(px + iX) + ((py + iY) * m_iSizeX)] |= hPiece.GetPiece(px, py);
				}
			}
		}

		/// <summary>
		/// XOR clears exactly the piece's cells because they were all uncovered when the piece was
		/// placed; other squares are unchanged.
		/// </summary>
		protected void SolveRemovePiece(int iNominoIndex, Tiger_Nomino_Placement xPlacement)
		{
			Tiger_Nomino_Piece hPiece = m_haxPieces[iNominoIndex];
			hPiece.Rotation = xPlacement.m_iRotation;

			int iX = xPlacement.m_iX;
			int iY = xPlacement.m_iY;
			int iSizeX = hPiece.SizeX;
			int iSizeY = hPiece.SizeY;
			for(int py = 0; py < iSizeY; py++) {
				for(int px = 0; px < iSizeX; px++) {
					m_habSolve[(px + iX) + ((py + iY) * m_iSizeX)] ^= hPiece.GetPiece(px, py);
				}
			}
		}

		/// <summary>
		/// Column change for one step; only the four direction values are accepted.
		/// </summary>
		public
		static int GetDiffXForDirection(TIGER_GRID_DIRECTION eDirection)
		{
			switch(eDirection) {
			case TIGER_GRID_DIRECTION.LEFT: return -1;
			case TIGER_GRID_DIRECTION.UP: return 0;
			case TIGER_GRID_DIRECTION.RIGHT: return 1;
			case TIGER_GRID_DIRECTION.DOWN: return 0;
			default: throw new Tiger_Generic_Exception("Error: Unsupported direction for nomino");
			}
		}

		/// <summary>
		/// Row change for one step; up lowers the row index, because rows grow downward in the
		/// row-major grid.
		/// </summary>
		public
		static int GetDiffYForDirection(TIGER_GRID_DIRECTION eDirection)
		{
			switch(eDirection) {
			case TIGER_GRID_DIRECTION.LEFT: return 0;
			case TIGER_GRID_DIRECTION.UP: return -1;
			case TIGER_GRID_DIRECTION.RIGHT: return 0;
			case TIGER_GRID_DIRECTION.DOWN: return 1;
			default: throw new Tiger_Generic_Exception("Error: Unsupported direction for nomino");
			}
		}

		/// <summary>
		/// Snapshot of the puzzle for saving; the solver's working state (m_habSolve, piece
		/// indices, depth) is not included.
		/// </summary>
		[Serializable()]
		private class SaveData_V0
		{
			public int m_iNumNominoes;
			public int m_iSizeX;
			public int m_iSizeY;
			public int m_iSolutions;
			public int m_iTreeSize;
			public int m_iDOF;
			public Tiger_Nomino_Piece[] m_haxPieces;
			public bool[] m_habGrid;
		}
	}
}
