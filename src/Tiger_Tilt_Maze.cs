namespace BrainTrainer
{
	/// <summary>
	/// This is a cell in a rectangular array from which hamster tilt mazes are generated.
	/// Each cell can be blocked off in one or more directions (up, down, left, right)
	/// </summary>
	[System.Serializable] internal class Tiger_Tilt_Maze_Cell
	{
		/// <summary>
		/// Constructor. Sets up all the walls for this cell as unblocked.
		/// </summary>
		public Tiger_Tilt_Maze_Cell()
		{
			m_habPaddles = new bool[ 4 ];

			for( int ii = 0; ii < 4; ii++ )
			{
				m_habPaddles[ ii ] = false;
			}
		}

		/// <summary>
		/// Block in the specified direction, or open the specified direction
		/// </summary>
		/// <param name="eDir">The direction whose wall we wish to block/unblock</param>
		/// <param name="bBlock">true = wall, false = unblocked</param>
		public void SetBlock( TIGER_GRID_DIRECTION eDir, bool bBlock )
		{
			m_habPaddles[ (int)eDir ] = bBlock;
		}

		/// <summary>
		/// Check if the specified direction has a wall, or is blocked
		/// </summary>
		/// <param name="eDir">The direction whose wall we wish to check</param>
		/// <returns>true = wall, false = unblocked</returns>
		public bool IsBlocked( TIGER_GRID_DIRECTION eDir )
		{
			return m_habPaddles[ (int)eDir ];
		}

		/// <summary>
		/// Array of all walls for the object, either blocked or unblocked, for the 
		/// cardinal directions in the order TIGER_GRID_DIRECTION enumerates them.
		/// </summary>
		protected bool[] m_habPaddles;
	}


	/// <summary>
	/// This object accepts constructing a hamster maze, saving it, and loading it.
	/// It also accepts information queries about the maze
	/// </summary>
	internal class Tiger_Tilt_Maze
	{
		/// <summary>
		/// This is the structure holding the data to be saved to a stream.
		/// </summary>
		[System.Serializable] private class SaveData_V0
		{
			/// <summary>
			/// An array of all maze cells
			/// </summary>
			public Tiger_Tilt_Maze_Cell[] m_haxCells;

			/// <summary>
			/// The start cell for the maze
			/// </summary>
			public int m_iStartNode;

			/// <summary>
			/// The end cell for the maze
			/// </summary>
			public int m_iEndNode;

			/// <summary>
			/// How many cells wide the maze is
			/// </summary>
			public int m_iSizeX;

			/// <summary>
			/// How many cells tall the maze is
			/// </summary>
			public int m_iSizeY;

			/// <summary>
			/// How many cells there are in the maze
			/// </summary>
			public int m_iArraySize;

			/// <summary>
			/// The number of valid entries in the route node array
			/// </summary>
			public int m_iNumRouteNodes;

			/// <summary>
			/// The number of valid entries in the route cell array
			/// </summary>
			public int m_iNumRouteCells;

			/// <summary>
			/// The route node array
			/// </summary>
			public int[] m_haiRouteNodes;

			/// <summary>
			/// The route cell array
			/// </summary>
			public int[] m_haiRouteCells;

			/// <summary>
			/// Random number generator
			/// </summary>
			public System.Random m_hRNG;
		}

		/// <summary>
		/// Constructor. Create the empty maze. Call Initialise() to set the size, create the cells,
		/// and generate an unsolved maze
		/// </summary>
		public Tiger_Tilt_Maze()
		{

		}

		/// <summary>
		/// Initialise the core parts of the maze structure. Create the cells
		/// </summary>
		/// <param name="iSizeX">The width of the maze</param>
		/// <param name="iSizeY">The height of the maze</param>
		public void Initialise( int iSizeX, int iSizeY )
		{
			m_iSizeX = iSizeX;
			m_iSizeY = iSizeY;

			m_iArraySize = iSizeX * iSizeY;
			m_haxCells = new Tiger_Tilt_Maze_Cell[ m_iArraySize ];

			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				m_haxCells[ ii ] = new Tiger_Tilt_Maze_Cell();
			}

			m_hRNG = new System.Random();
			m_iStartNode = m_hRNG.Next( 0, m_iArraySize );

			int iMaxRouteLength = (int)System.Math.Sqrt( m_iArraySize ) * 2;

			//	Try until we get a route that is at least as long as our target
			do
			{
				GenerateRoute( iMaxRouteLength );
			}
			while( m_iNumRouteNodes < iMaxRouteLength );

			PlacePaddlesForRoute();

			// Keep securing the route away from walls, until we can't any more
			while( SecureRoute() );

			FinishMaze();

			SafeguardRoute();
		}

		/// <summary>
		/// Save the object out to the given stream.
		/// </summary>
		/// <param name="hStream">The given stream</param>
		/// <param name="hWriter">The stream as a Writer</param>
		/// <param name="hFormatter">A serialization object to use to save the bulk of the data</param>
		/// <returns>true on success</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		public bool SaveToStream( System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter )
		{
			bool bRet = true;
			hWriter.Write( TILT_MAZE_V0 );

			// Version 0
			SaveData_V0 hSaveData = new SaveData_V0();

			hSaveData.m_haxCells = m_haxCells;
			hSaveData.m_hRNG = m_hRNG;
			hSaveData.m_iArraySize = m_iArraySize;
			hSaveData.m_iEndNode = m_iEndNode;
			hSaveData.m_iNumRouteCells = m_iNumRouteCells;
			hSaveData.m_iNumRouteNodes = m_iNumRouteNodes;
			hSaveData.m_haiRouteCells = m_haiRouteCells;
			hSaveData.m_haiRouteNodes = m_haiRouteNodes;
			hSaveData.m_iSizeX = m_iSizeX;
			hSaveData.m_iSizeY = m_iSizeY;
			hSaveData.m_iStartNode = m_iStartNode;

			hFormatter.Serialize( hStream, hSaveData );

			hWriter.Write( TILT_MAZE_POSTX );

			return bRet;
		}

		/// <summary>
		/// Load an object from the given stream.
		/// </summary>
		/// <param name="hStream">The given stream</param>
		/// <param name="hReader">The stream as a Reader</param>
		/// <param name="hFormatter">A serialization object to use to load the bulk of the data</param>
		/// <returns>true on success</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		public bool LoadFromStream( System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter )
		{
			bool bRet = true;
			int iVersion = hReader.ReadInt32();
			if( iVersion != TILT_MAZE_V0)
			{
				bRet = false;
			}
			else
			{
				// Version 0.
				SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize( hStream );

				m_haxCells = hSaveData.m_haxCells;
				m_hRNG = hSaveData.m_hRNG;
				m_iArraySize = hSaveData.m_iArraySize;
				m_iEndNode = hSaveData.m_iEndNode;
				m_iNumRouteCells = hSaveData.m_iNumRouteCells;
				m_iNumRouteNodes = hSaveData.m_iNumRouteNodes;
				m_haiRouteCells = hSaveData.m_haiRouteCells;
				m_haiRouteNodes = hSaveData.m_haiRouteNodes;
				m_iSizeX = hSaveData.m_iSizeX;
				m_iSizeY = hSaveData.m_iSizeY;
				m_iStartNode = hSaveData.m_iStartNode;
			}

			int iEndMarker = hReader.ReadInt32();
			if( iEndMarker != TILT_MAZE_POSTX )
			{
				bRet = false;
			}

			return bRet;
		}

		/// <summary>
		/// Width of the maze in units
		/// </summary>
		public int SizeX
		{
			get
			{
				return m_iSizeX;
			}
		}

		/// <summary>
		/// Height of the maze in units
		/// </summary>
		public int SizeY
		{
			get
			{
				return m_iSizeY;
			}
		}

		/// <summary>
		/// The node in the game at which you start
		/// </summary>
		public int StartNode
		{
			get
			{
				return m_iStartNode;
			}
		}

		/// <summary>
		/// The node at the end point of the route.
		/// </summary>
		public int EndNode
		{
			get
			{
				return m_iEndNode;
			}
		}

		/// <summary>
		/// Give the index in our cell array of the cell you would get to if you moved along
		/// a given direction until you hit a wall
		/// </summary>
		/// <param name="iPos">The index in our array to jump from</param>
		/// <param name="eDir">The direction to move</param>
		/// <returns>The index in our array of where you'd end up</returns>
		public int MoveFrom( int iPos, TIGER_GRID_DIRECTION eDir )
		{
			int ii = iPos;
			for( ; !m_haxCells[ ii ].IsBlocked( eDir ); ii += GetDX( eDir ) + ( m_iSizeX * GetDY( eDir ) ) );

			return ii;
		}

		/// <summary>
		/// Return an indication of how complex the maze is. Specifically, it returns
		/// the sum of the natural logs of (branching factor - 1) for every route node
		/// where more than 1 direction is open. 
		/// </summary>
		/// <returns>The complexity measure</returns>
		public float CalculateLogBF()
		{
			float fProduct = 0;
			for( int ii = 0; ii < m_iNumRouteNodes - 1; ii++ )
			{
				int iThisBF = 0;
				int iNode = m_haiRouteNodes[ ii ];
				for( int jj = 0; jj < 4; jj++ )
				{
					if( MoveFrom( iNode, (TIGER_GRID_DIRECTION)jj ) != iNode )
					{
						iThisBF++;
					}
				}

				if( iThisBF > 1 )
				{
					fProduct += (float)System.Math.Log( iThisBF - 1 );
				}
			}

			return fProduct;
		}

		/// <summary>
		/// Take a completed route and add extra paddles that keep the route intact
		/// and do not reduce how much of the maze can be reached. Afterwards, remove
		/// walls that are not needed to keep the route and its structure intact.
		/// </summary>
		protected void FinishMaze()
		{
			int[] aiMoves = new int[ m_iArraySize * 2 ];
			TIGER_GRID_DIRECTION[] aeMoves = new TIGER_GRID_DIRECTION[ m_iArraySize * 2 ];

			//	Form a list of all moves away
			int iNumMoves = 0;
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				if( !m_haxCells[ ii ].IsBlocked( TIGER_GRID_DIRECTION.ETGD_RIGHT ) )
				{
					aiMoves[ iNumMoves ] = ii;
					aeMoves[ iNumMoves++ ] = TIGER_GRID_DIRECTION.ETGD_RIGHT;
				}
				if( !m_haxCells[ ii ].IsBlocked( TIGER_GRID_DIRECTION.ETGD_DOWN ) )
				{
					aiMoves[ iNumMoves ] = ii;
					aeMoves[ iNumMoves++ ] = TIGER_GRID_DIRECTION.ETGD_DOWN;
				}
			}

			//	Shuffle all those moves
			for( int ii = 0; ii < iNumMoves; ii++ )
			{
				int iMove = m_hRNG.Next( 0, iNumMoves );
				int iSwap = aiMoves[ ii ];
				aiMoves[ ii ] = aiMoves[ iMove ];
				aiMoves[ iMove ] = iSwap;

				TIGER_GRID_DIRECTION eSwap = aeMoves[ ii ];
				aeMoves[ ii ] = aeMoves[ iMove ];
				aeMoves[ iMove ] = eSwap;
			}

			bool bChange = true;
			int iNumChanges = 0;
			while( bChange )
			{
				bChange = false;
				for( int ii = 0; ii < iNumMoves; ii++ )
				{
					int iThisMove = aiMoves[ ii ];
					TIGER_GRID_DIRECTION eMove = aeMoves[ ii ];

					//	Skip if there's a barrier
					if( m_haxCells[ iThisMove ].IsBlocked( eMove ) )
					{
						continue;
					}

					//	How attainable is the maze?
					int iCurrentCount = CountAttainability();

					//	Add a paddle in this direction
					PlacePaddle( iThisMove, eMove );

					// Ensure the existing route is not disturbed
					if( !TestRoute() )
					{
						//	This move was not acceptable, remove the paddle and go to the next cell
						RemovePaddle( iThisMove, eMove );
						continue;
					}

					// Ensure attainability did not drop
					if( iCurrentCount > CountAttainability() )
					{
						//	This move was not acceptable, remove the paddle and go to the next cell
						RemovePaddle( iThisMove, eMove );
						continue;
					}

					// Now secure the route away from the new wall
					while( SecureRoute() );
					bChange = true;
					iNumChanges++;
				}
			}

			//	Form a list of all adjacent node endings
			iNumMoves = 0;
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				int iX = ii % m_iSizeX;
				int iY = ii / m_iSizeX;
				if( m_haxCells[ ii ].IsBlocked( TIGER_GRID_DIRECTION.ETGD_RIGHT ) && iX < m_iSizeX - 1 )
				{
					aiMoves[ iNumMoves ] = ii;
					aeMoves[ iNumMoves++ ] = TIGER_GRID_DIRECTION.ETGD_RIGHT;
				}
				if( m_haxCells[ ii ].IsBlocked( TIGER_GRID_DIRECTION.ETGD_DOWN ) && iY < m_iSizeY - 1 )
				{
					aiMoves[ iNumMoves ] = ii;
					aeMoves[ iNumMoves++ ] = TIGER_GRID_DIRECTION.ETGD_DOWN;
				}
			}

			//	Shuffle all those moves
			for( int ii = 0; ii < iNumMoves; ii++ )
			{
				int iMove = m_hRNG.Next( 0, iNumMoves );
				int iSwap = aiMoves[ ii ];
				aiMoves[ ii ] = aiMoves[ iMove ];
				aiMoves[ iMove ] = iSwap;

				TIGER_GRID_DIRECTION eSwap = aeMoves[ ii ];
				aeMoves[ ii ] = aeMoves[ iMove ];
				aeMoves[ iMove ] = eSwap;
			}

			//	These node ends are dead ends, so if they don't change the route, take them away.
			for( int ii = 0; ii < iNumMoves; ii++ )
			{
				int iOldCount = CountAttainability();
				int iThisMove = aiMoves[ ii ];
				TIGER_GRID_DIRECTION eMove = aeMoves[ ii ];

				RemovePaddle( iThisMove, eMove );

				//	Check if we changed the route
				if( !TestRoute() || !TestRouteTree() )
				{
					PlacePaddle( iThisMove, eMove );
				}

				//	Check if we made the maze unattainable
				if( iOldCount > CountAttainability() )
				{
					PlacePaddle( iThisMove, eMove );
				}
			}
		}

		/// <summary>
		/// Test that the run of route cells is never blocked at any step
		/// </summary>
		/// <returns>True if no step between consecutive route cells is blocked</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		protected bool TestRouteRun()
		{
			for( int ii = 1; ii < m_iNumRouteCells; ii++ )
			{
				TIGER_GRID_DIRECTION eDir = DifferenceToDir( m_haiRouteCells[ ii ] - m_haiRouteCells[ ii - 1 ] );
				if( m_haxCells[ m_haiRouteCells[ ii - 1 ] ].IsBlocked( eDir ) )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Check that the route can be run and that each move stops at the next route node
		/// </summary>
		/// <returns>True if the game is solved along this nodal arrangement</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		protected bool TestRoute()
		{
			if( !TestRouteRun() )
			{
				return false;
			}

			for( int ii = 1; ii < m_iNumRouteNodes; ii++ )
			{
				TIGER_GRID_DIRECTION eDir = DifferenceToDir( m_haiRouteNodes[ ii ] - m_haiRouteNodes[ ii - 1 ] );
				if( !m_haxCells[ m_haiRouteNodes[ ii ] ].IsBlocked( eDir ) )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// This function checks that no path reachable from the start node gives
		/// a shortcut along the route.
		/// </summary>
		/// <returns>True if the route graph structure is correct.</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		protected bool TestRouteTree()
		{
			// Create a visited map.
			bool[] habVisitedNodes = new bool[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				habVisitedNodes[ ii ] = false;
			}
		
			// Create a route map
			bool[] habRouteMap = new bool[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				habRouteMap[ ii ] = false;
			}

			for( int ii = 1; ii < m_iNumRouteCells; ii++ )
			{
				habRouteMap[ m_haiRouteCells[ ii ] ] = true;
			}

			// Build a map of successors for the node array
			int[] haiRouteSuccessors = new int[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				haiRouteSuccessors[ ii ] = -1;
			}
			for( int ii = 0; ii < m_iNumRouteNodes - 1; ii++ )
			{
				haiRouteSuccessors[ m_haiRouteNodes[ ii ] ] = m_haiRouteNodes[ ii + 1 ];
			}

			return TestRouteTreeInt( m_iStartNode, habVisitedNodes, TIGER_GRID_DIRECTION.ETGD_INVALID, habRouteMap, haiRouteSuccessors, -1 );
		}

		/// <summary>
		/// Test all the paths from the given node to make sure that they do not yield routes
		/// that are shorter than required.
		/// </summary>
		/// <param name="iNode">The node to test from</param>
		/// <param name="habVisited">A map of nodes visited so far</param>
		/// <param name="eToDir">The direction we moved in to reach this node</param>
		/// <param name="habRouteMap">A map of cells on the route</param>
		/// <param name="haiRouteSuccessors">The next route node for each route node, or -1</param>
		/// <param name="iRouteParent">The last route node we left the route from</param>
		/// <returns>True if no illegal path was found</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		protected bool TestRouteTreeInt( int iNode, bool[] habVisited, TIGER_GRID_DIRECTION eToDir, bool[] habRouteMap, int[] haiRouteSuccessors, int iRouteParent )
		{
			TIGER_GRID_DIRECTION eBack = ReverseDirection( eToDir );

			habVisited[ iNode ] = true;

			// See if this node is on the route
			bool bOnRoute = false;
			if( habRouteMap[ iNode ] || iNode == m_iStartNode )
			{
				bOnRoute = true;
			}

			// Recurse all the directions away from this node
			for( int ii = 0; ii < 4; ii++ )
			{
				TIGER_GRID_DIRECTION eDir = (TIGER_GRID_DIRECTION)ii;

				// Trace along until we hit a node-blockade
				int X = iNode % m_iSizeX;
				int Y = iNode / m_iSizeX;
				int jj;
				for( jj = 0; !m_haxCells[ X + jj * GetDX( eDir ) + (Y + jj * GetDY( eDir ) ) * m_iSizeX ].IsBlocked( eDir ); jj++ );

				// Skip directions that are blocked straight away
				if( jj != 0 )
				{
					int iNewIndex = X + jj * GetDX( eDir ) + (Y + jj * GetDY( eDir ) ) * m_iSizeX;

					// If we are going back down the direction we came from, and
					// this is on the route, make sure we hit its parent
					if( eDir == eBack && bOnRoute )
					{
						if( habRouteMap[ iNewIndex ] && iNewIndex != iRouteParent && iNewIndex != m_iStartNode )
						{
							return false;
						}
					}
					// Otherwise follow moves from off the route, or moves to cells off the route
					else if( !bOnRoute || ( !habRouteMap[ iNewIndex ] && iNewIndex != m_iStartNode ) )
					{
						// Coming back onto the route is only allowed at the successor of the route parent, by reversing
						if( ! bOnRoute && habRouteMap[ iNewIndex ] )
						{
							if( haiRouteSuccessors[ iRouteParent ] != iNewIndex || eDir != eBack )
							{
								return false;
							}
						}

						// Explore cells off the route that have not been visited yet
						if ( ! habRouteMap[ iNewIndex ] && ! habVisited[ iNewIndex ] ) 
						{
							int iLatestRouteParent = iRouteParent;
							if( bOnRoute ) { iLatestRouteParent = iNode; }
							if( ! TestRouteTreeInt( iNewIndex, habVisited, eDir, habRouteMap, haiRouteSuccessors, iLatestRouteParent ) ) 
							{
								return false;
							}
						}
					}
				}
			}

			// Follow the route on to its next node
			if( bOnRoute && haiRouteSuccessors[ iNode ] != -1 && ! TestRouteTreeInt( haiRouteSuccessors[ iNode ], habVisited, DifferenceToDir( haiRouteSuccessors[ iNode ] - iNode ), habRouteMap, haiRouteSuccessors, iNode ) )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Secure the complete solution route away from walls.
		/// This increases branching, which is good to increase difficulty.
		/// </summary>
		/// <returns>true if route needed securing</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		protected bool SecureRoute()
		{
			TIGER_GRID_DIRECTION eDir;
			int X, Y, II, JJ;
			int iThisCell;
			int iOffsetX;
			int iOffsetY;
			int iSideCell;
			int jj;

			// Work out which cells can be reached
			bool[] habAttainability = CalculateAttainability();

			// Work out which cells we must avoid
			bool[] habRouteMap = new bool[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				habRouteMap[ ii ] = false;
			}

			for( int ii = 1; ii < m_iNumRouteCells; ii++ )
			{
				habRouteMap[ m_haiRouteCells[ ii ] ] = true;
			}

			bool bRouteChanged = false;
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				if( !habAttainability[ ii ]       )
				{
				}
				else if( 	habRouteMap[ii] || ii == m_iStartNode)
				{
				}
				else
				{
					X = ii % m_iSizeX;
					Y = ii / m_iSizeX;

					// See if moving from this reachable cell lands on the route
					for( jj = 0; jj < 4; jj++ )
					{
						eDir = (TIGER_GRID_DIRECTION)jj;

						// Trace along until we hit a node-blockade
						for( II = 0; !m_haxCells[ ( X + II * GetDX( eDir ) + ( Y + II * GetDY( eDir ) ) * m_iSizeX ) ].IsBlocked( eDir ); II++ );

						// We are next to a node-blockade
						iOffsetX = X + II * GetDX( eDir );
						iOffsetY = Y + II * GetDY( eDir );
						iThisCell = iOffsetX + iOffsetY * m_iSizeX;

						if( m_haxCells[ iThisCell ].IsBlocked( eDir ) )
						{
							// this cell is on our route
							if( habRouteMap[ iThisCell ] )
							{
								// Step back along the traced line
								for( JJ = II - 1; JJ >= 0; JJ-- )
								{
									iOffsetX = X + JJ * GetDX( eDir );
									iOffsetY = Y + JJ * GetDY( eDir );

									// Add a paddle at the first cell back that is not on the route
									iSideCell = iOffsetX + iOffsetY * m_iSizeX;
									if( iSideCell != m_iStartNode && !habRouteMap[iSideCell] )
									{
										PlacePaddle( iSideCell, eDir );
										bRouteChanged = true;
										break;
									}
								}
							}
						}
					}
				}
			}

			// See if our modifications to the route created something that we cannot traverse
			SafeguardRoute();

			// Report back if the route was secured
			return bRouteChanged;
		}

		/// <summary>
		/// Block moves from route nodes that would land on the route anywhere other than
		/// the previous or next route node, as long as the route can still be run
		/// </summary>
		/// <returns>true if route was changed</returns>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
		protected bool SafeguardRoute()
		{
			// Work out which cells are part of the solution route
			bool[] habRouteMap = new bool[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				habRouteMap[ ii ] = false;
			}

			for( int ii = 1; ii < m_iNumRouteCells; ii++ )
			{
				habRouteMap[ m_haiRouteCells[ ii ] ] = true;
			}

			bool bRouteChanged = false;

			for( int ii = 0; ii < m_iNumRouteNodes; ii++ )
			{
				int iNode = m_haiRouteNodes[ ii ];
				int iBack;
				if( ii == 0 )
				{
					iBack = -1;
				}
				else
				{
					iBack = m_haiRouteNodes[ ii - 1 ];
				}
				int iForward;
				if( ii == m_iNumRouteNodes - 1 )
				{
					iForward = -1;
				}
				else
				{
					iForward = m_haiRouteNodes[ ii + 1 ];
				}

				// Look in each direction from this node in the solution route
				int X = iNode % m_iSizeX;
				int Y = iNode / m_iSizeX;
				int jj;
				int iOffsetX;
				int iOffsetY;
				int iThisCell;

				for( jj = 0; jj < 4; jj++ )
				{
					TIGER_GRID_DIRECTION eDir = (TIGER_GRID_DIRECTION)jj ;
					int II;

					// Trace along until we hit a node-blockade
					for( II = 0; !m_haxCells[ ( X + II * GetDX( eDir ) + ( Y + II * GetDY( eDir ) ) * m_iSizeX ) ].IsBlocked( eDir ); II++ );

					// Check we hit a block
					iOffsetX = X + II * GetDX( eDir );
					iOffsetY = Y + II * GetDY( eDir );
					iThisCell = iOffsetX + iOffsetY * m_iSizeX;

					// If the blockade is part of our solution route, and not the previous or next route node,
					// then block this direction at the node
					if( m_haxCells[ iThisCell ].IsBlocked( eDir ) )
					{
						if( habRouteMap[ iThisCell ] && iThisCell != iBack && iThisCell != iForward )
						{
							PlacePaddle( iNode, eDir );
							// Check that the route can still be run
							if( ! TestRouteRun() )
							{
								RemovePaddle( iNode, eDir );
							}
							else
							{
								bRouteChanged = true;
							}
						}
					}
				}
			}

			return bRouteChanged;
		}

		/// <summary>
		/// Count the number of cells that can be attained from the start node
		/// </summary>
		/// <returns>The count of attainable cells</returns>
		protected int CountAttainability()
		{
			int iAdd = 0;

			bool[] habAttainable = CalculateAttainability();

			// Sum up attainability
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{		
				int iToAdd;
				if( habAttainable[ ii ] == true ) { iToAdd = 1; } else { iToAdd = 0; }
				iAdd += iToAdd;
			}

			return iAdd;
		}

		/// <summary>
		/// Work out which cells can be attained from the start node
		/// </summary>
		/// <returns>A map of attainable cells</returns>
		protected bool[] CalculateAttainability()
		{
			bool[] habAttainable = new bool[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				habAttainable[ ii ] = false;
			}

			// Mark attainability
			Attain( m_iStartNode, habAttainable );

			return habAttainable;
		}

		/// <summary>
		/// Recursive function marking every node that can be reached from the given node
		/// </summary>
		/// <param name="iNode">Index of node to process</param>
		/// <param name="habAttainable">A map of nodes that have been attained so far</param>
		protected void Attain( int iNode, bool[] habAttainable )
		{	
			if( habAttainable[ iNode ] == true ) return;

			// Mark ourselves as attainable
			habAttainable[ iNode ] = true;
			
			int X = iNode % m_iSizeX;
			int Y = iNode / m_iSizeX;
			int ii;
			TIGER_GRID_DIRECTION eDir;
			int iOffsetX;
			int iOffsetY;
			int jj;

			for( ii = 0; ii < 4; ii++ )
			{
				eDir = (TIGER_GRID_DIRECTION)ii;

				// Trace along until we hit a node-blockade
				for( jj = 0; !m_haxCells[ ( X + jj * GetDX( eDir ) + ( Y + jj * GetDY( eDir ) ) * m_iSizeX ) ].IsBlocked( eDir ); jj++ );

				iOffsetX = X + jj * GetDX( eDir );
				iOffsetY = Y + jj * GetDY( eDir );

				// Did we hit a node - recurse cascade
				if( m_haxCells[ ( iOffsetX + iOffsetY * m_iSizeX ) ].IsBlocked( eDir ) )
				{
					Attain( ( iOffsetX + iOffsetY * m_iSizeX ), habAttainable );
				}
			}
		}

		/// <summary>
		/// Wall in the border of the maze, and place the walls that stop each move of the route at its node
		/// </summary>
		protected void PlacePaddlesForRoute()
		{
			for( int ii = 0; ii < m_iSizeX; ii++ )
			{
				m_haxCells[ ii ].SetBlock( TIGER_GRID_DIRECTION.ETGD_UP, true );
				m_haxCells[ ii + ( m_iSizeY - 1 ) * m_iSizeX ].SetBlock( TIGER_GRID_DIRECTION.ETGD_DOWN, true );
			}

			for( int ii = 0; ii < m_iSizeY; ii++ )
			{
				m_haxCells[ ii * m_iSizeX ].SetBlock( TIGER_GRID_DIRECTION.ETGD_LEFT, true );
				m_haxCells[ ii * m_iSizeX + ( m_iSizeX - 1 ) ].SetBlock( TIGER_GRID_DIRECTION.ETGD_RIGHT, true );
			}

			for( int ii = 1; ii < m_iNumRouteNodes; ii++ )
			{
				int iCell = m_haiRouteNodes[ ii ];
				TIGER_GRID_DIRECTION eDir = DifferenceToDir( iCell - m_haiRouteNodes[ ii - 1 ] );
				PlacePaddle( iCell, eDir );
			}
		}

		/// <summary>
		/// Create a random walk for the maze to solve
		/// </summary>
		/// <param name="iMaxNodes">Number of route nodes the random walk tries to reach</param>
		protected void GenerateRoute( int iMaxNodes )
		{
			TIGER_GRID_DIRECTION eDir;
			int X, Y;
			int iRunLength;
			int jj;
			int[] ai;
			TIGER_GRID_DIRECTION eMoveReverse;
			int iNumCell;
			bool[] habNodeMap; bool[] habRouteMap;

			// Form the route and the maps
			m_haiRouteCells = new int[ m_iArraySize ];
			m_haiRouteNodes = new int[ m_iArraySize ];
			// m_haiRouteCells holds every cell on the route in order, m_haiRouteNodes holds the cells where each move stops
			m_haiRouteNodes[ 0 ] = m_iStartNode;
			m_haiRouteCells[ 0 ] = m_iStartNode;

			habNodeMap = new bool[ m_iArraySize ];
			habRouteMap = new bool[ m_iArraySize ];
			for( int ii = 0; ii < m_iArraySize; ii++ )
			{
				habNodeMap[ ii ] = false;
				habRouteMap[ ii ] = false;
			}
			habNodeMap[ m_iStartNode ] = true;
			habRouteMap[ m_iStartNode ] = true; 

			iNumCell = 1;
			eDir = TIGER_GRID_DIRECTION.ETGD_INVALID;
			eMoveReverse = TIGER_GRID_DIRECTION.ETGD_INVALID;
			X = m_iStartNode;

			// Add one node per step until we reach the target or get stuck
			int iNumNode;
			for( iNumNode = 1; iNumNode < iMaxNodes; iNumNode++ )
			{
				ai = TraceTest( X, habNodeMap, habRouteMap );

				int iNonZero = 0; int iTotalNonZero = 0;
				for( jj = 0; jj < 4; jj++ )
				{
					if( jj == (int)eDir || jj == (int)eMoveReverse ) continue;
					if( ai[ jj ] != 0 ) iNonZero++;
					iTotalNonZero += ai[ jj ];
				}

				// If we are at the end... no non-zero route could be found
				if( iNonZero == 0 ) break;

				int iDirToPick = m_hRNG.Next( 0, iTotalNonZero );

				iRunLength = 0; int iChosenSearchLength = -1; TIGER_GRID_DIRECTION eChosenDir = TIGER_GRID_DIRECTION.ETGD_INVALID;
				for( jj = 0; jj < 4; jj++ )
				{
					if( jj == (int)eDir || jj == (int)eMoveReverse ) continue;
					if( iRunLength + ai[ jj ] > iDirToPick )
					{
						iChosenSearchLength = iDirToPick - iRunLength + 1;
						eChosenDir = (TIGER_GRID_DIRECTION)jj;
						break;
					}
					else
					{
						iRunLength += ai[ jj ];
					}
				}

				int iOffsetX = X % m_iSizeX;
				int iOffsetY = X / m_iSizeX;
				int jjj;
				int iCell;
				for( jjj = 1; jjj <= iChosenSearchLength; jjj++ )
				{
					iOffsetX += GetDX( eChosenDir );
					iOffsetY += GetDY( eChosenDir );
			
					iCell = iOffsetX + iOffsetY * m_iSizeX;		
					X = iCell;
					habRouteMap[ iCell ] = true;		
					
					m_haiRouteCells[ iNumCell++ ] = iCell;

					if( jjj == iChosenSearchLength )
					{
						habNodeMap[ iCell ] = true;
						m_haiRouteNodes[ iNumNode ] = iCell;
					}
				}

				eDir = eChosenDir;
				eMoveReverse = ReverseDirection( eDir );
			}

			// Store our real counts into the maze
			m_iNumRouteNodes = iNumNode;
			m_iNumRouteCells = iNumCell;
			m_iEndNode = m_haiRouteNodes[ m_iNumRouteNodes - 1 ];
		}

		/// <summary>
		/// Place a wall in a given cell at the desired direction. Also block off
		/// the matching side of the neighbouring cell in that direction, if there is one.
		/// </summary>
		/// <param name="iCell">The cell to place the barricade into right,left.down or up direction from</param>
		/// <param name="eDir">Direction to put wall in for cell, with reciprocal for next cell</param>
		protected void PlacePaddle( int iCell, TIGER_GRID_DIRECTION eDir )
		{
			m_haxCells[ iCell ].SetBlock( eDir, true );
			int iOffsetX, iOffsetY;
			iOffsetX = ( ( iCell % m_iSizeX ) ) + GetDX( eDir );
			iOffsetY = ( ( iCell / m_iSizeX ) ) + GetDY( eDir );

			if( iOffsetX >= 0 && iOffsetX < m_iSizeX && iOffsetY >= 0 && iOffsetY < m_iSizeY )
			{
				int iThisCell = iOffsetX + iOffsetY * m_iSizeX;
				m_haxCells[ iThisCell ].SetBlock( ReverseDirection( eDir ), true );
			}
		}

		/// <summary>
		/// Remove a wall in a given cell at the desired direction. 
		/// </summary>
		/// <param name="iCell">The cell to remove the barricade into right,left.down or up direction from</param>
		/// <param name="eDir">Direction to remove wall in for cell, with reciprocal for next cell</param>
		protected void RemovePaddle( int iCell, TIGER_GRID_DIRECTION eDir )
		{
			m_haxCells[ iCell ].SetBlock( eDir, false );
			int iOffsetX, iOffsetY;
			iOffsetX = ( ( iCell % m_iSizeX ) ) + GetDX( eDir );
			iOffsetY = ( ( iCell / m_iSizeX ) ) + GetDY( eDir );

			if( iOffsetX >= 0 && iOffsetX < m_iSizeX && iOffsetY >= 0 && iOffsetY < m_iSizeY )
			{
				int iThisCell = iOffsetX + iOffsetY * m_iSizeX;
				m_haxCells[ iThisCell ].SetBlock( ReverseDirection( eDir ), false );
			}
		}

		/// <summary>
		/// For each direction from a given cell, work out how many cells the route could
		/// extend before reaching a route node, the maze edge, or running back over the route
		/// </summary>
		/// <param name="iNode">The cell to trace from</param>
		/// <param name="habNodeMap">A map of route nodes</param>
		/// <param name="habRouteMap">A map of route cells</param>
		/// <returns>The usable length in each direction</returns>
		protected int[] TraceTest( int iNode, bool[] habNodeMap, bool[] habRouteMap )
		{
			int iOffsetX = ( iNode % m_iSizeX );
			int iOffsetY = ( iNode / m_iSizeX );
			int jj;
			int[] aiRet = new int[ 4 ];

			for( int ii = 0; ii < 4; ii++ )
			{
				TIGER_GRID_DIRECTION eDir = (TIGER_GRID_DIRECTION)ii;
				int iOffXNext = iOffsetX + GetDX( eDir );
				int iOffYNext = iOffsetY + GetDY( eDir );

				// Trace a path along this direction, until a node or the edge is hit
				for( jj = 1; iOffXNext >= 0 && iOffXNext < m_iSizeX && iOffYNext >= 0 && iOffYNext < m_iSizeY; jj++, iOffXNext += GetDX( eDir ), iOffYNext += GetDY( eDir ) )
				{
					if( habNodeMap[ iOffXNext + iOffYNext * m_iSizeX ] ) break;
				}

				// Check back along the reverse direction to work out how long the route is going to be before it is blocked off
				jj--;
				while( jj > 0 && habRouteMap[ ( iOffsetX + GetDX( eDir ) * jj) + ( iOffsetY + GetDY( eDir ) * jj ) * m_iSizeX ] )
				{
					jj--;
				}

				aiRet[ ii ] = jj;
			}

			return aiRet;
		}

		/// <summary>
		/// Given a direction on the maze, return the east-west component
		/// </summary>
		/// <param name="eDir">The direction to calculate from</param>
		/// <returns>-1 for left, 0 for up/down, 1 for right</returns>
		protected static int GetDX( TIGER_GRID_DIRECTION eDir )
		{
			switch( eDir )
			{
				case TIGER_GRID_DIRECTION.ETGD_LEFT :
				{
					return -1;
				}
				case TIGER_GRID_DIRECTION.ETGD_RIGHT :
				{
					return 1;
				}
				default :
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Given a direction on the maze, return the north-south component
		/// </summary>
		/// <param name="eDir">The direction to calculate from</param>
		/// <returns>-1 for up, 0 for left/right, 1 for down</returns>
		protected static int GetDY( TIGER_GRID_DIRECTION eDir )
		{
			switch( eDir )
			{
				case TIGER_GRID_DIRECTION.ETGD_UP:
				{
					return -1;
				}
				case TIGER_GRID_DIRECTION.ETGD_DOWN:
				{
					return 1;
				}
				default:
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Reverse the direction
		/// </summary>
		/// <param name="eDir">Direction to usually move in</param>
		/// <returns>The opposite direction to travel in</returns>
		protected static TIGER_GRID_DIRECTION ReverseDirection( TIGER_GRID_DIRECTION eDir )
		{
			switch( eDir )
			{
				case TIGER_GRID_DIRECTION.ETGD_LEFT:
				{
					return TIGER_GRID_DIRECTION.ETGD_RIGHT;
				}
				case TIGER_GRID_DIRECTION.ETGD_UP:
				{
					return TIGER_GRID_DIRECTION.ETGD_DOWN;
				}
				case TIGER_GRID_DIRECTION.ETGD_RIGHT:
				{
					return TIGER_GRID_DIRECTION.ETGD_LEFT;
				}
				case TIGER_GRID_DIRECTION.ETGD_DOWN:
				{
					return TIGER_GRID_DIRECTION.ETGD_UP;
				}
				default:
				{
					return TIGER_GRID_DIRECTION.ETGD_INVALID;
				}
			}
		}

		/// <summary>
		/// Convert a difference into an index between two nodes into a direction for a unit vector
		/// between those two units
		/// </summary>
		/// <param name="iDiff">Difference index between node indices</param>
		/// <returns>A direction for the unit vector</returns>
		protected TIGER_GRID_DIRECTION DifferenceToDir( int iDiff )
		{
			int iDiffAbs;
			if( iDiff < 0 )
			{
				iDiffAbs = -iDiff;
			}
			else
			{
				iDiffAbs = iDiff;
			}

			// Horizontal difference
			if( iDiffAbs < m_iSizeX )
			{
				// Left
				if( iDiff < 0 )
				{
					return TIGER_GRID_DIRECTION.ETGD_LEFT;
				}
				// Right
				else if( iDiff > 0 )
				{
					return TIGER_GRID_DIRECTION.ETGD_RIGHT;
				}
			}
			else
			{
				// Up
				if( iDiff < 0 )
				{
					return TIGER_GRID_DIRECTION.ETGD_UP;
				}
				// Down
				else if( iDiff > 0 )
				{
					return TIGER_GRID_DIRECTION.ETGD_DOWN;
				}
			}

			// Should not reach here.
			return TIGER_GRID_DIRECTION.ETGD_INVALID;
		}

		/// <summary>
		/// Width of the game board in cells
		/// </summary>
		protected int m_iSizeX = -1;

		/// <summary>
		/// Length of the game board in cells
		/// </summary>
		protected int m_iSizeY = -1;

		/// <summary>
		/// How many cells are there in the one dimensional cell array
		/// </summary>
		protected int m_iArraySize = -1;

		/// <summary>
		/// The index of the start node. It is the cell users begin on.
		/// </summary>
		protected int m_iStartNode = -1;

		/// <summary>
		/// The index of the last node on the route.
		/// </summary>
		protected int m_iEndNode = -1;

		/// <summary>
		/// The number of valid entries in the route node array.
		/// </summary>
		protected int m_iNumRouteNodes = -1;

		/// <summary>
		/// The number of valid entries in the route cell array.
		/// </summary>
		protected int m_iNumRouteCells = -1;

		/// <summary>
		/// This is the meat of our maze - a one-dimensional array of cells.
		/// </summary>
		protected Tiger_Tilt_Maze_Cell[] m_haxCells = null;

		/// <summary>
		/// A map of attainable cells.
		/// </summary>
		protected bool[] m_habAttainability;

		/// <summary>
		/// The indices of the nodes on the route specifically.
		/// </summary>
		protected int[] m_haiRouteNodes;

		/// <summary>
		/// The indices of the cells on the route designated specifically.
		/// </summary>
		protected int[] m_haiRouteCells;

		/// <summary>
		/// The random number generator, used to shuffle and build the maze.
		/// </summary>
		protected System.Random m_hRNG;

		/// <summary>
		/// The serialization version for us - tilt maze
		/// </summary>
		protected const int TILT_MAZE_V0 = 0;

		/// <summary>
		/// The boundary check for loading us, post serialization
		/// </summary>
		protected const int TILT_MAZE_POSTX = 0x6687824D;
	}
}
