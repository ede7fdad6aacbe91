/*
 * Builds and checks a square edge-matching puzzle. Initialise reads the grid size and the number
 * of edge types from the game options. It then builds a solved layout in the initial grid, where
 * each pair of touching edges shares a shuffled value and every outer edge is 0, and it leaves the
 * player grid empty. CheckForFinish sets the finished flag once every player square holds a tile
 * whose edges, read through its rotation, are 0 on the border and equal to each neighbour's.
 * SaveToStream and LoadFromStream write and read a version number, both grids with their sizes,
 * and a closing marker, in that order.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace BrainTrainer
{
	/// <summary>
	/// A tile with a fixed number of edge values. Directions map to slots through the rotation
	/// offset, so turning the tile changes which stored value each direction reads without moving
	/// any value.
	/// </summary>
	[Serializable]
	class Tiger_Edge_Tile 
	{
		// Number of edges in this tile.

		protected int m_iNumEdges;

		// By what amount is this tile rotated.
		
		protected int m_iRotation;

		// The edges themselves.

		protected int[] m_haiEdges;
		
		public Tiger_Edge_Tile(int iNumEdges)
		{
			m_iNumEdges = iNumEdges;
			m_iRotation = 0;

			m_haiEdges = new int[m_iNumEdges];
			for(int i=0 ; i<m_iNumEdges ; i++) m_haiEdges[i] = 0;
		}
		
		public int	NumEdges				{ get { return m_iNumEdges; }}
		
		public int	Rotation				{ get { return m_iRotation; }
		set { if(value < 0) 
				{
					// Maps a negative turn into 0 to n-1. With 4 edges, -1 gives (4 - 1) % 4 = 3,
					// and -4 gives (4 - 0) % 4 = 0.
					m_iRotation = (m_iNumEdges - (-value % m_iNumEdges)) % m_iNumEdges;
				}
				else
				{
					m_iRotation = value % m_iNumEdges;
				}
			}
		}
		
		public void SetEdge(TIGER_GRID_DIRECTION eDir, int iValue)
		{
			// SetEdge and GetEdge use the same offset, so a value stored for a direction is read
			// back from that direction while the rotation stays the same. With 4 edges and
			// rotation 1, a direction whose value is 3 uses slot 0.
			m_haiEdges [((int)eDir + m_iRotation) % m_iNumEdges] = iValue;
		}

		public int GetEdge(TIGER_GRID_DIRECTION eDir)
		{
			return m_haiEdges [((int)eDir + m_iRotation) % m_iNumEdges];
		}

	};

	/// <summary>
	/// Both grids are flat arrays in row-major order, with square (x, y) at index x + y * m_iSizeX.
	/// </summary>
	class Tiger_Game_Tiles : Tiger_Game
	{
		// The number of squares in our grid in x and y directions.

		protected int m_iSizeX;
		protected int m_iSizeY;

		// They grid as the player currently sees it.

		protected Tiger_Edge_Tile[] m_haxGrid;

		// The grid when the game first started.

		protected Tiger_Edge_Tile[] m_haxInitialGrid;
		
		public	Tiger_Game_Tiles()
		{
			m_eType = TIGER_GAME_TYPE.GAME_TILES;
		}
		
		public	override void Initialise()
		{
			base.Initialise();

			// Get the options.

			Tiger_Game_Options hOptions = (Tiger_Game_Options) Game_Data_System.GetGameOptions();

			if(hOptions == null)
			{
				throw new Tiger_Generic_Exception("Cannot retrieve game options");
			}

			m_iSizeX = hOptions.Tiles.SizeX;
			m_iSizeY = hOptions.Tiles.SizeY;

			int	iSize = m_iSizeX * m_iSizeY;
			int i,x,y;

			int iNumEdgeTypes = hOptions.Tiles.NumEdgeTypes;

			m_haxGrid = new Tiger_Edge_Tile[iSize];
			m_haxInitialGrid = new Tiger_Edge_Tile[iSize];

			// Initialise our grids.

			for(i=0 ; i<iSize ; i++)
			{
				// Player squares start empty, and CheckForFinish treats any null square as not
				// finished.
				m_haxGrid[i] = null;
				m_haxInitialGrid[i] = new Tiger_Edge_Tile(4);
			}

			// Set up the boundary edges.

			for(x=0 ; x<m_iSizeX ; x++)
			{
				// Row 0 is the southern boundary and the last row the northern one, so y grows
				// northwards. Outer edges get the value 0.
				m_haxInitialGrid[x].SetEdge(TIGER_GRID_DIRECTION.GRID_SOUTH, 0);
				m_haxInitialGrid[x + (iSize - m_iSizeX)].SetEdge(TIGER_GRID_DIRECTION.GRID_NORTH, 0);
			}

			for(y=0 ; y<m_iSizeY ; y++)
			{
				m_haxInitialGrid[y * m_iSizeX].SetEdge(TIGER_GRID_DIRECTION.GRID_WEST, 0);
				m_haxInitialGrid[y * m_iSizeX + (m_iSizeX - 1)].SetEdge(TIGER_GRID_DIRECTION.GRID_EAST, 0);
			}

			// Choose edge types for all the other edges. We first make an
			// array which determine the sequence in which we fill the edges.
			// The edge sequence is randomised.

			int iNumInnerEdges = (m_iSizeX - 1) * m_iSizeY + (m_iSizeY - 1) * m_iSizeX;

			// Counts the shared edges: the vertical ones between columns plus the horizontal ones
			// between rows. A 3 by 3 grid has 2*3 + 2*3 = 12.
			int[] haiEdgeSequence = new int[iNumInnerEdges];

			for(i=0 ; i<iNumInnerEdges ; i++)
			{
				// Spreads the values 1 to iNumEdgeTypes - 1 evenly, so none uses the boundary
				// value 0. With 12 edges and 4 types, i*3/12 + 1 gives 1 for i 0-3, 2 for i 4-7
				// and 3 for i 8-11.
				haiEdgeSequence[i] = (i * (iNumEdgeTypes - 1)) / iNumInnerEdges + 1;
			}

			Random rndGen = new Random();

			int ix;
			int iSwap;
			for(i=0 ; i<iNumInnerEdges ; i++)
			{
				// Swaps each position with a random position anywhere in the array, which mixes
				// the order but keeps the count of each value.
				ix = rndGen.Next(0, iNumInnerEdges);
				iSwap = haiEdgeSequence[i];
				haiEdgeSequence[i] = haiEdgeSequence[ix];
				haiEdgeSequence[ix] = iSwap;
			}


			// Now we can fill the squares in the correct order.

			int iSeq = 0;
			int iSq;
			// East-west pairs take the first (m_iSizeX - 1) * m_iSizeY entries and north-south
			// pairs take the rest, so iSeq ends at iNumInnerEdges. Both sides of a pair get the
			// same value, which makes the initial grid solved.
			for(x=0 ; x<m_iSizeX-1 ; x++)
			{
				for(y=0 ; y<m_iSizeY ; y++)
				{
					iSq = x + y*m_iSizeX;
					m_haxInitialGrid[iSq].SetEdge(TIGER_GRID_DIRECTION.GRID_EAST, haiEdgeSequence[iSeq]);
					m_haxInitialGrid[iSq + 1].SetEdge(TIGER_GRID_DIRECTION.GRID_WEST, haiEdgeSequence[iSeq]);
					iSeq++;
				}
			}

			for(y=0 ; y<m_iSizeY-1 ; y++)
			{
				for(x=0 ; x<m_iSizeX ; x++)
				{
					iSq = x + y*m_iSizeX;
					m_haxInitialGrid[iSq].SetEdge(TIGER_GRID_DIRECTION.GRID_NORTH, haiEdgeSequence[iSeq]);
					m_haxInitialGrid[iSq + m_iSizeX].SetEdge(TIGER_GRID_DIRECTION.GRID_SOUTH, haiEdgeSequence[iSeq]);
					iSeq++;
				}
			}
		}
		
		public	override void StartGame()
		{
		}
		
		public	override void Shutdown()
		{
		}

		/// <summary>
		/// The fields are saved as one serialised object. V0 matches the version number 0 written
		/// before it.
		/// </summary>
		[Serializable]
			class SaveData_V0
		{
			public int				m_iSizeX;
			public int				m_iSizeY;
			public Tiger_Edge_Tile[] m_haxGrid;
			public Tiger_Edge_Tile[] m_haxInitialGrid;
		};

		public override bool	SaveToStream(Stream hStream, BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
		{
			// Call parent version.

			bool r = base.SaveToStream(hStream, hWriter, hFormatter);

			// The order is version, then serialised data, then end marker, and LoadFromStream
			// reads them back in this order.
			hWriter.Write(0);			// Version number.

			// Write our data.

			SaveData_V0 hData = new SaveData_V0();

			hData.m_haxGrid = m_haxGrid;
			hData.m_haxInitialGrid = m_haxInitialGrid;
			hData.m_iSizeX = m_iSizeX;
			hData.m_iSizeY = m_iSizeY;

			hFormatter.Serialize(hStream, hData);

			hWriter.Write(932610278);

			return r;
		}

		public override bool	LoadFromStream(Stream hStream, BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
		{
			// Call parent version.

			bool r = base.LoadFromStream(hStream, hReader, hFormatter);

			// Read in version number.

			int iVersion = hReader.ReadInt32();

			// Any other version skips reading the grids and makes the result false.
			if(iVersion != 0)
			{
				r = false;
			}
			else
			{
				SaveData_V0 hData;

				hData = (SaveData_V0)hFormatter.Deserialize(hStream);

				m_haxGrid = hData.m_haxGrid;
				m_haxInitialGrid = hData.m_haxInitialGrid;
				m_iSizeX = hData.m_iSizeX;
				m_iSizeY = hData.m_iSizeY;
			}

			// Check EOF.

			int okay = hReader.ReadInt32();
			
			// The marker must equal the constant written last by SaveToStream. A mismatch makes
			// the result false even if the data loaded.
			if(okay != 932610278)
			{
				r = false;
			}

			return r;
		}

		public void	CheckForFinish()
		{
			int	iCurSquare;
			bool bFinished = true;
			int x, y;
			
			// A break only leaves the inner row loop, so the bFinished test here is what stops the
			// column loop.
			for(x=0 ; x<m_iSizeX && bFinished ; x++)
			{
				for(y=0 ; y<m_iSizeY ; y++)
				{
					iCurSquare = x + y*m_iSizeX;

					if(m_haxGrid[iCurSquare] == null)
					{
						bFinished = false;
						break;
					}

					int iNorth;
					int iSouth;
					int iEast;
					int iWest;

					iNorth = m_haxGrid[iCurSquare].GetEdge(TIGER_GRID_DIRECTION.GRID_NORTH);
					iEast = m_haxGrid[iCurSquare].GetEdge(TIGER_GRID_DIRECTION.GRID_EAST);
					iWest = m_haxGrid[iCurSquare].GetEdge(TIGER_GRID_DIRECTION.GRID_WEST);
					iSouth = m_haxGrid[iCurSquare].GetEdge(TIGER_GRID_DIRECTION.GRID_SOUTH);

					// Border sides must carry 0, the same value Initialise gives the outer edges.
					if(x == 0 && iWest != 0)
					{
						bFinished = false;
						break;
					}
					else if(x == m_iSizeX - 1 && iEast != 0)
					{
						bFinished = false;
						break;
					}
					else if(y == 0 && iSouth != 0)
					{
						bFinished = false;
						break;
					}
					else if(y == m_iSizeY - 1 && iNorth != 0)
					{
						bFinished = false;
						break;
					}

					if(x > 0)
					{
						// Each neighbour must be placed, and its touching edge must equal this
						// one. GetEdge applies each tile's own rotation.
						if(m_haxGrid[iCurSquare-1] == null || m_haxGrid[iCurSquare-1].GetEdge(TIGER_GRID_DIRECTION.GRID_EAST) != iWest)
						{
							bFinished = false;
							break;
						}
					}

					if(x < m_iSizeX-1)
					{
						if(m_haxGrid[iCurSquare+1] == null || m_haxGrid[iCurSquare+1].GetEdge(TIGER_GRID_DIRECTION.GRID_WEST) != iEast)
						{
							bFinished = false;
							break;
						}
					}

					if(y > 0)
					{
						if(m_haxGrid[iCurSquare-m_iSizeX] == null || m_haxGrid[iCurSquare-m_iSizeX].GetEdge(TIGER_GRID_DIRECTION.GRID_NORTH) != iSouth)
						{
							bFinished = false;
							break;
						}
					}

					if(y < m_iSizeY-1)
					{
						if(m_haxGrid[iCurSquare+m_iSizeX] == null || m_haxGrid[iCurSquare+m_iSizeX].GetEdge(TIGER_GRID_DIRECTION.GRID_SOUTH) != iNorth)
						{
							bFinished = false;
							break;
						}
					}
				}
			}

			// The result goes to the inherited finished flag, not to a return value.
			m_bFinished = bFinished;
		}

		// Accesse functions.

		public Tiger_Edge_Tile[] Grid
		{
			// Returns the array itself, so a caller placing tiles in it changes the grid that
			// CheckForFinish checks.
			get { return m_haxGrid; }
		}

		public Tiger_Edge_Tile[] InitialGrid
		{
			get { return m_haxInitialGrid; }
		}
	}
}
