/*
 * Sets up and runs the tile-placing puzzle screen: square tiles with coloured, shaped edge markers
 * are scattered around a grid, and the player drags them into cells until the game reports
 * completion or the player gives up. Initialise sizes the board from the display and layout
 * options, builds the panels, and calls MakeTiles to draw every tile into one shared bitmap and
 * cut each cell out as a moveable piece. Mouse events go to the pieces, which call back through
 * OnNotifyCapture; that callback keeps m_haiGridRefs, m_iPiecesPlaced, the game's Grid and the
 * render order in step. HandleTimer drives the clock and, once play ends, a fade overlay that
 * Render draws; IsFinished and IsFailed report only after that fade and a confirming click.
 * SaveToStream and LoadFromStream write and read the same fields in the same fixed order, closed
 * by a marker value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;

namespace BrainTrainer
{
	/// <summary>
	/// Interface class, for interface for tile game
	/// </summary>
	internal class Tiger_Tiles_Interface: Tiger_Interface
	{
		/// <summary>Game data for game</summary>
		protected Tiger_Game_Tiles m_hGame;

		/// <summary>Bitmap containing all tiles in correct shape (for rendering)</summary>
		protected Bitmap m_hTotalBitmap;

		/// <summary>Moveable pieces for selection</summary>
		protected Interface_Element_Moveable_Bitmap[] m_haxPieces;

		/// <summary>Grid to place tiles in</summary>
		protected Interface_Element_Capture_Grid m_hGrid;

		/// <summary>Game data for placed pieces</summary>
		protected int[] m_haiGridRefs;

		/// <summary>Order to render the tiles in, for overlaps</summary>
		protected int[] m_haiRenderOrder;

		/// <summary>Number of Pieces</summary>
		protected int m_iPieces;

		/// <summary>Number of Grid squares</summary>
		protected int m_iSizeX, m_iSizeY;

		/// <summary>Cell size in Pixels</summary>
		protected int m_iCellSizeX, m_iCellSizeY;

		/// <summary>Number of Pieces Placed</summary>
		protected int m_iPiecesPlaced;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Tiger_Tiles_Interface()
		{
		}

		/// <summary>
		/// Initialises the interface
		/// </summary>
		/// <param name="hCurrentGame">Pointer to game class</param>
		/// <param name="hForm">Pointer to main form</param>
		/// <param name="hDisplay">Data for this display</param>
		/// <param name="hGraphics">Pointer to graphics object</param>
		public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
		{
			// The base class is set up first; the game and layout options are then required, and a
			// missing set throws instead of leaving the screen half built.
			base.Initialise (hCurrentGame, hForm, hDisplay, hGraphics);

			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions ();

			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception ("Could not get game options");
			}

			Tiger_Layout_Options hLayOpts = Game_Data_System.GetLayoutOptions ();

			if (hLayOpts == null)
			{
				throw new Tiger_Generic_Exception ("Could not get layout options");
			}

			// The game passed in must be a Tiger_Game_Tiles; any other Tiger_Game makes this cast
			// throw InvalidCastException.
			m_hGame = (Tiger_Game_Tiles) hCurrentGame;
			
			// m_iFailedTimer counts milliseconds after the game finishes or is given up, and
			// drives the fade and the delayed status text.
			m_iFailedTimer = 0;
			m_iTimer = 0;

			m_iPiecesPlaced = 0;
			m_bValidated = false;

			int iSizeX = hGameOptions.Tiles.SizeX;
			int iSizeY = hGameOptions.Tiles.SizeY;

			// There is one piece per grid cell, so a 4 by 4 grid gives 16 pieces, and piece
			// indexes match the indexes of m_hGame.InitialGrid.
			m_iPieces = iSizeX * iSizeY;

			m_hScore.Pieces = m_iPieces;

			// Calculate Sizes

			int iXRim = hLayOpts.MinMargin;
			int iYRim = hLayOpts.MinMargin;

			// The board is the client area less a margin on each side; the puzzle area is a square
			// of the smaller dimension at its top left, which leaves a strip to the right for the
			// info and help panels.
			int iDisplaySizeX = hDisplay.ClientRect.Width - (iXRim * 2);
			int iDisplaySizeY = hDisplay.ClientRect.Height - (iYRim * 2);

			int iSize = (iDisplaySizeX < iDisplaySizeY ) ? iDisplaySizeX : iDisplaySizeY;

			m_xBoardRect = new Rectangle (hDisplay.ClientRect.Left + iXRim, hDisplay.ClientRect.Top + iYRim, iDisplaySizeX, iDisplaySizeY);

			m_xPuzzleRect = new Rectangle (m_xBoardRect.X, m_xBoardRect.Y, iSize, iSize);

			// Make Elements

			Color hBackColour = hLayOpts.BoardColour;

			m_hPlayArea = new Interface_Element_Box (m_xPuzzleRect.Left, m_xPuzzleRect.Top,
				m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.EDGE_BOX, hBackColour);

			// Make Capture Board

			int iMarginSize = 25; // Percent

			int iWidth = m_xPuzzleRect.Width;
			int iHeight = m_xPuzzleRect.Height;

			int iMargin = m_hPlayArea.GetMargin ();

			// The cell size gives all cells together a quarter of the inner play area. For
			// example, a 600 pixel square with a margin of 10 gives 580*580 = 336400, a quarter is
			// 84100, divided among 16 cells is 5256, and the square root truncates to 72.
			int iAvailSize = (iWidth - iMargin * 2) * (iHeight - iMargin * 2);

			int iPercent = iAvailSize * iMarginSize / 100;
			int iTileSize = iPercent / (iSizeX * iSizeY);

			int iCeilSize = (int) Math.Sqrt (iTileSize);

			// These two steps leave an even size that is not a multiple of four, so half a cell is
			// always odd: 73 becomes 72 and then 70, while 74 is kept. 70 gives a half cell of 35.
			if ((iCeilSize % 2) != 0)
			{
				iCeilSize -= (iCeilSize % 2);
			}

			if ((iCeilSize % 4) == 0)
			{
				iCeilSize -= 2;
			}

			m_iCellSizeX = iCeilSize;
			m_iCellSizeY = iCeilSize;

			m_iSizeX = iSizeX;
			m_iSizeY = iSizeY;

			// The extra pixel leaves room for the closing grid line, so 4 cells of 70 give 281
			// pixels. The board is then centred inside the puzzle square.
			int iBoardSizeX = m_iCellSizeX * iSizeX + 1;
			int iBoardSizeY = m_iCellSizeY * iSizeY + 1;

			int iBoardX = m_xPuzzleRect.Left + (m_xPuzzleRect.Width / 2) - (iBoardSizeX / 2);
			int iBoardY = m_xPuzzleRect.Top + (m_xPuzzleRect.Height / 2) - (iBoardSizeY / 2);

			Color hBackColour2 = hLayOpts.NominoesBackCol;
			Color hFrontColour = hLayOpts.NominoesLineCol2;
			Color hBackColour1 = hLayOpts.NominoesLineCol1;

			// The capture grid works out the cell under a dropped piece and where that cell sits
			// on screen; OnNotifyCapture relies on both.
			m_hGrid = new Interface_Element_Capture_Grid (iBoardX, iBoardY, iBoardSizeX, iBoardSizeY, iSizeX, iSizeY,
				hBackColour1, hFrontColour, hBackColour2);

			// Initialise Grid

			m_haiGridRefs = new int[m_iPieces];

			// m_haiGridRefs is indexed by piece and holds the grid cell that piece occupies, with
			// -1 for a piece not on the grid. MakeTiles, called next, reads m_hPlayArea, m_hGrid,
			// the cell sizes, the grid dimensions and m_hGame.InitialGrid, so all of these must be
			// set before it runs.
			for (int ii = 0; ii < m_iPieces; ii++)
			{
				m_haiGridRefs[ii] = -1;
			}

			// Make tiles

			MakeTiles ();

			// Panel text is sized at 5% of the board width, so a 1000 pixel board gives size 50.
			int iFontSize = m_xBoardRect.Width * 50 / 1000;

			Size hSizeRight = m_xBoardRect.Size;

			// Make Info Display

			Size hDisplaySize = m_xBoardRect.Size;
			Size hPuzzleSize = m_xPuzzleRect.Size;

			// The info panel starts one margin to the right of the puzzle square and takes the
			// rest of the board width.
			Rectangle xInfoRect = new Rectangle (m_xPuzzleRect.Right + iXRim, m_xPuzzleRect.Top, hDisplaySize.Width - (hPuzzleSize.Width + iXRim), hSizeRight.Height);

			Color hElementBackCol = hLayOpts.BoardColour;

			m_hInfoList = new Interface_Element_Dynamic_Text (xInfoRect.X, xInfoRect.Y,
				xInfoRect.Width, hSizeRight.Height, (hLayOpts.MinMargin/3),
				TIGER_SURROUND_STYLE.EDGE_BOX, hElementBackCol, 1);

			Color hElementFontCol = hLayOpts.BoardFontColour;

			m_hInfoList.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_TIME),
				hLayOpts.InterfaceFontName, hElementFontCol, iFontSize, 60, 18, 0);

			Color hElementFontCol2 = hLayOpts.BoardFontColour;

			// The index returned for the clock text is kept so that HandleTimer can replace that
			// text each second.
			m_iTimeRef = m_hInfoList.AddText ("00:00:00",
				hLayOpts.InterfaceFontName, hElementFontCol2, iFontSize, 60, 18, 1);

			Color hElementFontCol3 = hLayOpts.BorderColour;

			m_hInfoList.AddSectionBoundary (hLayOpts.BorderThickness, hElementFontCol3);

			Color hElementFontCol4 = hLayOpts.BoardFontColour;

			m_hInfoList.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_PLACED),
				hLayOpts.InterfaceFontName, hElementFontCol4, iFontSize, 60, 18, 0);

			Color hElementFontCol5 = hLayOpts.BoardFontColour;

			// The index returned for the placed count is kept so that OnNotifyCapture can rewrite
			// it as "placed/total".
			m_iPiecesRef = m_hInfoList.AddText (string.Format ("0/{0:D}", m_iPieces),
				hLayOpts.InterfaceFontName, hElementFontCol5, iFontSize, 60, 18, 1);

			// SizeElements has to run after all texts are added, because the Bounds read next
			// depend on it.
			m_hInfoList.SizeElements (hGraphics);

			// Make Help Display

			Rectangle xInfoListRect = m_hInfoList.Bounds;

			Rectangle hUpperRect = new Rectangle (xInfoRect.Left, xInfoRect.Top,  xInfoRect.Width, xInfoListRect.Height);
			// The upper rectangle matches the info panel's sized height; the help panel fills the
			// remaining board height below it, one margin lower.
			Rectangle hLowerRect = new Rectangle (xInfoRect.Left, hUpperRect.Bottom + iYRim, xInfoRect.Width, m_xBoardRect.Height - (hUpperRect.Height + iYRim));

			Color hElementBackCol2 = hLayOpts.BoardColour;

			m_hHelpList = new Interface_Element_Dynamic_Text (hLowerRect.X, hLowerRect.Y,
				hLowerRect.Width, hLowerRect.Height, (hLayOpts.MinMargin/3),
				TIGER_SURROUND_STYLE.EDGE_BOX, hElementBackCol2, 1);

			Color hElementFontCol6 = hLayOpts.BoardFontColour;

			m_hHelpList.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_INSTRUCT25),
				hLayOpts.InterfaceFontName, hElementFontCol6, iFontSize, 80, 18, 0);

			Color hElementFontCol7 = hLayOpts.BoardFontColour;

			m_hHelpList.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_INSTRUCT26),
				hLayOpts.InterfaceFontName, hElementFontCol7, iFontSize, 80, 10, 1);

			Color hElementFontCol8 = hLayOpts.BoardFontColour;

			m_hHelpList.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_INSTRUCT27),
				hLayOpts.InterfaceFontName, hElementFontCol8, iFontSize, 80, 10, 1);


			Color hElementFontCol9 = hLayOpts.BoardFontColour;

			m_hHelpList.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_INSTRUCT28),
				hLayOpts.InterfaceFontName, hElementFontCol9, iFontSize, 80, 10, 1);

			m_hHelpList.SizeElements (hGraphics);

			// Status Display

			int iFailSize = 90;

			// The status title uses 10% of the board width and the "click to" line uses 2%, so a
			// 1000 pixel board gives sizes 100 and 20.
			int iStatusSize = m_xBoardRect.Width * 10 / 100;
			int iFinishSize = m_xBoardRect.Width * 2 / 100;
			{	
				Color hBackColour3 = hLayOpts.BoardColour;

				// The status box starts one fifth of the way across the puzzle square, is three
				// fifths wide, and fills the lower half of it.
				m_hStatusDisplay = new Interface_Element_Dynamic_Text (
					m_xPuzzleRect.Left + (m_xPuzzleRect.Width / 5), m_xPuzzleRect.Top + (m_xPuzzleRect.Height / 2),
					m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, (hLayOpts.MinMargin/3),
					TIGER_SURROUND_STYLE.EDGE_BOX, hBackColour3, 2);
				
				Color hFontColour = hLayOpts.BoardFontColour;

				m_hStatusDisplay.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_TITLE_FINISHED),
					hLayOpts.InterfaceFontName, hFontColour, iStatusSize, iFailSize, 16, 0);

				Color hFontColour2 = hLayOpts.BoardFontColour;

				m_hStatusDisplay.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_CLICKTO),
					hLayOpts.InterfaceFontName, hFontColour2, iFinishSize, iFailSize, 18, 1);
			}

			Rectangle xHelpListRect = m_hHelpList.Bounds;

			// The give-up button is created with ID 100, and OnButtonToggle checks for that same
			// ID. It is placed relative to the help panel's bounds.
			CreateGiveUpButton (hGraphics, 100, xHelpListRect, m_xBoardRect.Width * 50 / 1000);

			// Fail Display
			{
				Color hBackColour3 = hLayOpts.BoardColour;

				// The failure box has the same geometry as the status box; Render shows one or the
				// other depending on whether the game finished or was given up.
				m_hFailure = new Interface_Element_Dynamic_Text (
					m_xPuzzleRect.Left + (m_xPuzzleRect.Width / 5), m_xPuzzleRect.Top + (m_xPuzzleRect.Height / 2),
					m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, (hLayOpts.MinMargin/3),
					TIGER_SURROUND_STYLE.EDGE_BOX, hBackColour3, 2);
				
				Color hFontColour = hLayOpts.BoardFontColour;

				m_hFailure.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_TITLE_FAILED),
					hLayOpts.InterfaceFontName, hFontColour, iStatusSize, iFailSize, 16, 0);

				Color hFontColour2 = hLayOpts.BoardFontColour;

				m_hFailure.AddText (Tiger_Text_System.GetText (TIGER_TEXT_TYPE.TEXT_CLICKTO),
					hLayOpts.InterfaceFontName, hFontColour2, iFinishSize, iFailSize, 18, 1);
			}
		}

		/// <summary>
		/// Renders the current interface
		/// </summary>
		/// <param name="hArgs">Pointer to paint event args</param>
		/// <param name="hDisplay">Data for this display</param>
		public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
		{
			// The drawing order sets the layering: play area, grid, border bitmap, pieces, side
			// panels, and on top the end-of-game overlay.
			base.Render (hArgs, hDisplay);

			Tiger_Layout_Options hLayOpts = Game_Data_System.GetLayoutOptions ();

			if (hLayOpts == null)
			{
				throw new Tiger_Generic_Exception ("Could not get layout options");
			}

			// Render Main Area

			m_hPlayArea.Render (hArgs);
			m_hGrid.Render (hArgs);

			// Display all the pieces

			Rectangle xClipRect;

			{
				Size xGridSize = m_hGrid.GetSize ();
				Point xGridTopLeft = m_hGrid.GetPosition ();

				Rectangle xGridRect = new Rectangle (xGridTopLeft.X, xGridTopLeft.Y, xGridSize.Width, xGridSize.Height);

				// Once MakeTiles has run, the shared bitmap is clear except for a half-cell border
				// ring. Drawing it half a cell up and to the left, and one cell larger, places
				// that ring around the outside of the grid.
				hArgs.Graphics.DrawImage (m_hTotalBitmap, xGridRect.X-(m_iCellSizeX/2), xGridRect.Y-(m_iCellSizeY/2), xGridRect.Width+m_iCellSizeX-1, xGridRect.Height+m_iCellSizeY-1);

				// Set up clipping

				Region hClip = hArgs.Graphics.Clip;

				Rectangle xMainRect = m_hPlayArea.Bounds;

				int iMargin = m_hPlayArea.GetMargin ();

				xClipRect = new Rectangle (xMainRect.Left + iMargin, xMainRect.Top + iMargin,
					xMainRect.Width - (iMargin * 2), xMainRect.Height - (iMargin * 2));

				// Pieces are clipped to the inner play area so a piece dragged near the edge
				// cannot paint over the frame margin; the previous clip is put back afterwards.
				hArgs.Graphics.SetClip (xClipRect);

				for (int ii = 0; ii < m_iPieces; ii++)
				{
					// Pieces are drawn in m_haiRenderOrder, so later entries appear on top;
					// HandleMouse hit-tests in the reverse order to match.
					m_haxPieces[m_haiRenderOrder[ii]].Render (hArgs);
				}

				hArgs.Graphics.Clip = hClip;
			}

			// Render Elements

			m_hInfoList.Render (hArgs);
			m_hHelpList.Render (hArgs);

			// Status Displays

			if ( m_hGame.Finished || m_bFailed )
			{
				// The overlay alpha runs from 0 up to 0xa0 over the first 2000 ms of
				// m_iFailedTimer, mapped onto 0..256 and clamped there.
				int iStart = 0xa0;
				int iEnd = 0x00;

				int iTime = m_iFailedTimer * 256 / 2000;

				if ( iTime > 256 )
				{
					iTime = 256;
				}

				// This eased curve is applied twice, which keeps 0, 128 and 256 fixed but flattens
				// both ends: 64 becomes 40 after one pass and 16 after the second.
				iTime = iTime * iTime * ( (3*256) - ((iTime) * 2) ) >> 16;
				iTime = iTime * iTime * ( (3*256) - ((iTime) * 2) ) >> 16;

				// Fade in the blend colour

				int iBlend = ((iEnd * ( 256-iTime )) + (iStart * iTime)) / 256;

				UInt32 iColour;

				if ( m_bFailed == true )
				{
					iColour = hLayOpts.FailureBlend;
				}
				else
				{
					iColour = hLayOpts.SuccessBlend;
				}

				// The computed alpha is shifted into the top byte and added to the configured
				// blend colour value; at full fade the alpha is 160.
				Color xColour = Color.FromArgb((iBlend << 24) + (int) iColour);

				SolidBrush hSolidBrush = new SolidBrush (xColour);

				hArgs.Graphics.FillRectangle (hSolidBrush, xClipRect );

				// The title and "click to" text appear only after the 2000 ms fade, the same
				// threshold IsFinished and IsFailed use.
				if ( m_iFailedTimer > 2000 )
				{
					if ( m_hGame.Finished == true )
					{
						m_hStatusDisplay.Render (hArgs);
					}
					else if ( m_hFailure != null )
					{
						m_hFailure.Render (hArgs);
					}
				}
			}
		}

		/// <summary>
		/// Method that handles any mouse messages, returns true if it handles it
		/// </summary>
		/// <param name="eType">Type of event</param>
		/// <param name="hArgs">Event args</param>
		/// <returns>True if it handles it, false if it does not</returns>
		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
			// Once play has ended, pieces no longer take input. Only a left click inside the play
			// area sets m_bValidated, which IsFinished and IsFailed require, and the event is
			// still reported as unhandled.
			if ( m_hGame.Finished == true || m_bFailed )
			{
				if ( eType == MOUSE_EVENT_TYPE.MET_MOUSE_DOWN )
				{
					if ( m_hPlayArea.Bounds.Contains (hArgs.X, hArgs.Y) && hArgs.Button == MouseButtons.Left )
					{
						m_bValidated = true;
					}
				}

				return false;
			}

			// The give-up button gets the event first, so clicks on it never reach the pieces.
			if ( m_hGiveUpInt != null )
			{
				if ( m_hGiveUpInt.HandleMouse (eType, hArgs) == true )
				{
					return true;
				}
			}

			// Check Puzzle Box first

			Rectangle xMainArea = m_hPlayArea.Bounds;

			// Handle captured pieces
			for ( int iPositions = 0; iPositions < m_iPieces; iPositions++)
			{
				// A piece holding capture receives every event on its own and stops further
				// searching. Its old bounds are invalidated before it moves.
				if ( m_haxPieces[iPositions].Captured )
				{
					Rectangle xOld = m_haxPieces[iPositions].GetBounds();

					OnInvalidateArea(xOld);

					// Moving outside the play area drops the capture, which leads to the release
					// path in OnNotifyCapture.
					if ( xMainArea.Contains (hArgs.X, hArgs.Y) == false )
					{
						m_haxPieces[iPositions].UnCapture ();
					}
					else
					{
						if ( m_haxPieces[iPositions].HandleMouse (eType, hArgs) == true )
						{
							Rectangle xOld2 = m_haxPieces[iPositions].GetBounds();

							OnInvalidateArea(xOld2);
						}
					}

					return true;
				}
			}

			// Finally go through each piece

			for ( int iIndex = 0; iIndex < m_iPieces; iIndex++)
			{
				// The search runs from the end of the render order so the topmost visible piece
				// under the cursor takes the click.
				int iNewIndex = m_haiRenderOrder[m_iPieces - ( iIndex + 1 )];

				Rectangle hOld = m_haxPieces[iNewIndex].GetBounds();

				if ( m_haxPieces[iNewIndex].HandleMouse (eType, hArgs) == true )
				{
					// Invalidate the area

					OnInvalidateArea (hOld);

					// Invalidate the new area as well

					Rectangle hNew = m_haxPieces[iNewIndex].GetBounds();

					OnInvalidateArea (hNew);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Method that handles the timer
		/// </summary>
		/// <param name="iInterval">Timer period</param>
		public override void HandleTimer (int iInterval)
		{
			if ( m_hGame.Finished == true || m_bFailed == true )
			{
				// After play ends, the clock stops and only the fade timer advances; the whole
				// puzzle square is invalidated on each tick so the overlay animates.
				m_iFailedTimer += iInterval;

				OnInvalidateArea (m_xPuzzleRect);

				return;
			}

			// The display updates only when the whole second changes: 950 ms plus a 100 ms
			// interval gives 1050 ms, which moves from second 0 to second 1.
			int iSec1 = m_iTimer / 1000;

			m_iTimer += iInterval;

			int iSec2 = m_iTimer / 1000;

			if ( iSec1 != iSec2 )
			{
				// Hours are shown modulo 99, so 3725 seconds displays as 01:02:05.
				m_hScore.TimeElapsed = iSec2;
				
				// Need to update the timer display

				m_hInfoList.SetTextForElement (string.Format ("{0:D2}:{1:D2}:{2:D2}", (iSec2/3600) % 99, (iSec2/60) % 60, iSec2 % 60), m_iTimeRef);

				Rectangle xNewArea = m_hInfoList.Bounds;

				OnInvalidateArea (xNewArea);
			}
		}

		/// <summary>
		/// Saves the interface out to the specified stream
		/// </summary>
		/// <param name="hStream">Stream to save to</param>
		/// <param name="hWriter">Binary writer</param>
		/// <param name="hFormatter">Serialisation formatter</param>
		/// <returns>True if successful</returns>
		public override bool SaveToStream (Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			// The data written here, in order, is: base data, version 0, the serialised field
			// block, the border bitmap, the grid if present, each piece, and the closing marker.
			// LoadFromStream reads in exactly this order.
			bool bSuccess = base.SaveToStream (hStream, hWriter, hFormatter);

			int iVersion = 0;

			hWriter.Write (iVersion);

			SaveData_V0 hSaveData = new SaveData_V0 ();

			// The stored piece count comes from the array length, not from m_iPieces, and is the
			// count LoadFromStream uses to rebuild the pieces.
			hSaveData.m_bGridExists = (m_hGrid == null)?false:true;
			hSaveData.m_iNumPieces = (m_haxPieces == null)?0:m_haxPieces.Length;
			hSaveData.m_haiGridRefs = m_haiGridRefs;
			hSaveData.m_haiRenderOrder = m_haiRenderOrder;
			hSaveData.m_iCellSizeX = m_iCellSizeX;
			hSaveData.m_iCellSizeY = m_iCellSizeY;
			hSaveData.m_iPieces = m_iPieces;
			hSaveData.m_iPiecesPlaced = m_iPiecesPlaced;
			hSaveData.m_iSizeX = m_iSizeX;
			hSaveData.m_iSizeY = m_iSizeY;

			hFormatter.Serialize (hStream, hSaveData);

			Tiger_Handle_Saver.Instance.SaveSerializableHandle (m_hTotalBitmap, hStream, hWriter, hFormatter);

			// The grid is written only when it exists; the m_bGridExists flag saved above tells
			// the loader whether to expect it.
			if ( m_hGrid != null && m_hGrid.SaveToStream (hStream, hWriter, hFormatter) == false )
			{
				bSuccess = false;
			}

			for ( int iIndex = 0; iIndex < hSaveData.m_iNumPieces; iIndex++ )
			{
				if ( m_haxPieces [ iIndex ].SaveToStream (hStream, hWriter, hFormatter) == false )
				{
					bSuccess = false;
				}
			}

			// The marker closes this interface's data, and LoadFromStream compares what it reads
			// against the same value.
			int iMarker = 0x399cc06b;

			hWriter.Write (iMarker);

			return bSuccess;
		}		

		/// <summary>
		/// Loads the interface out to the specified stream
		/// </summary>
		/// <param name="hCurrentGame">Pointer to current game</param>
		/// <param name="hForm">Pointer to main form</param>
		/// <param name="hStream">Stream to load from</param>
		/// <param name="hReader">Binary Reader</param>
		/// <param name="hFormatter">Serialisation formatter</param>
		/// <returns>True if successful</returns>
		public override bool LoadFromStream (Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bSuccess = base.LoadFromStream (hCurrentGame, hForm, hStream, hReader, hFormatter);

			// Only version 0 is understood; any other version leaves the fields untouched and
			// reports failure.
			int iVersion = hReader.ReadInt32 ();

			if ( iVersion != 0 )
			{
				bSuccess = false;
			}
			else
			{
				// The deserialised block restores the bookkeeping arrays and sizes exactly as they
				// were saved.
				SaveData_V0 hSaveData = (SaveData_V0) hFormatter.Deserialize (hStream);

				m_haiGridRefs = hSaveData.m_haiGridRefs;
				m_haiRenderOrder = hSaveData.m_haiRenderOrder;
				m_iCellSizeX = hSaveData.m_iCellSizeX;
				m_iCellSizeY = hSaveData.m_iCellSizeY;
				m_iPieces = hSaveData.m_iPieces;
				m_iPiecesPlaced = hSaveData.m_iPiecesPlaced;
				m_iSizeX = hSaveData.m_iSizeX;
				m_iSizeY = hSaveData.m_iSizeY;

				m_hTotalBitmap = (Bitmap) Tiger_Handle_Saver.Instance.LoadSerializableHandle (hStream, hReader, hFormatter);

				// The grid and pieces are cleared before the optional reload, so anything not
				// present in the stream stays null.
				m_hGrid = null;
				m_haxPieces = null;

				if ( hSaveData.m_bGridExists == true )
				{
					m_hGrid = new Interface_Element_Capture_Grid ();

					// Passing this as the owner lets the restored grid and pieces send their
					// callbacks back to this interface.
					if ( m_hGrid.LoadFromStream (this, hStream, hReader, hFormatter) == false )
					{
						bSuccess = false;
					}
				}

				if ( hSaveData.m_iNumPieces > 0 )
				{
					m_haxPieces = new Interface_Element_Moveable_Bitmap [hSaveData.m_iNumPieces];

					for ( int iIndex = 0; iIndex < hSaveData.m_iNumPieces; iIndex++ )
					{
						m_haxPieces [ iIndex ] = new Interface_Element_Moveable_Bitmap();

						if ( m_haxPieces [ iIndex ].LoadFromStream (this, hStream, hReader, hFormatter) == false )
						{
							bSuccess = false;
						}
					}
				}
			}

			// The game reference is set whatever the version check found, so later calls can still
			// reach the game object.
			m_hGame = (Tiger_Game_Tiles) hCurrentGame;

			// If the marker does not match, the stream was not read in step with SaveToStream, and
			// the load reports failure.
			int iMarker = hReader.ReadInt32();

			if ( iMarker != 0x399cc06b )
			{
				bSuccess = false;
			}

			return bSuccess;
		}

		/// <summary>
		/// Invalidates an area on the display
		/// </summary>
		/// <param name="xArea">Rectangle to invalidate in screen co-ords</param>
		public override void OnInvalidateArea (Rectangle xArea)
		{
			m_hForm.Invalidate (xArea);
		}

		/// <summary>
		/// Called when a capture event has occurred
		/// </summary>
		/// <param name="iButtonID">ID of button that has changed capture state</param>
		/// <param name="bCapture">True if captured, false if released</param>
		public override void OnNotifyCapture (int iButtonID, bool bCapture)
		{
			Rectangle xRect, xOldRect;

			bool bChanged = false;

			// A capture means a piece was picked up; a release means it was dropped. A negative ID
			// is ignored in both cases.
			if ( bCapture == true )
			{
				if ( iButtonID < 0 )
				{
				}
				else
				{
					// Picking up a piece already on the grid frees its cell in the game, marks it
					// unplaced, lowers the placed count, and counts as a move.
					if ( m_haiGridRefs [ iButtonID ] != -1 )
					{
						m_hGame.Grid [ m_haiGridRefs [ iButtonID ] ] = null;

						m_haiGridRefs [ iButtonID ] = -1;

						m_iPiecesPlaced--;
						bChanged = true;

						m_hScore.Moves++;
					}

					// Bring this tile to the top of the rendering order

					int iButtonIndex = -1;

					// The picked piece moves to the end of the render order and the entries after
					// it shift down one. For example, [2,0,3,1] with piece 0 picked becomes
					// [2,3,1,0], and piece 0 is then drawn on top.
					for ( int ii = 0; ii < m_iPieces; ii++)
					{
						if ( m_haiRenderOrder[ii] == iButtonID )
						{
							iButtonIndex = ii;

							continue;
						}

						if ( iButtonIndex >= 0 )
						{
							m_haiRenderOrder[ii-1] = m_haiRenderOrder[ii];
						}
					}

					// Should have found it

					m_haiRenderOrder[m_iPieces-1] = iButtonID;

					Tiger_Sound_System.PlayOnce (TIGER_SOUND_TYPE.SET_CLICK);
				}
			}
			else
			{
				if ( iButtonID < 0 )
				{
				}
				else
				{
					// Only a piece that is not on the grid is tested on release. Because pickup
					// clears the reference, this covers every dragged piece.
					if ( m_haiGridRefs [ iButtonID ] == -1 )
					{
						// We check the position of the puzzle boxes now...

						xRect = m_haxPieces[iButtonID].GetBounds ();

						// The cell is found from the top-left corner of the piece's bounds; a
						// negative index means the corner lies outside the grid.
						int iNewGridRef = m_hGrid.GetIndexForPosition (xRect.Left, xRect.Top);

						if ( (iNewGridRef >= 0) && ( m_hGame.Grid[iNewGridRef] == null ) )
						{
							Point xPosition = m_hGrid.GetPositionForIndex (iNewGridRef);

							// The piece bitmap carries a 1 pixel margin, so it is placed one pixel
							// up and left of the cell position to line its outline up with the
							// grid lines.
							m_haxPieces [iButtonID].SetPosition (xPosition.X-1, xPosition.Y-1);

							// The piece's rotation in degrees is stored on the tile as quarter
							// turns, so 270 becomes 3.
							m_hGame.InitialGrid[iButtonID].Rotation = m_haxPieces[iButtonID].Rotation / 90;

							// The game grid cell now refers to the same tile object as
							// InitialGrid, and CheckForFinish then judges the whole grid,
							// including this tile.
							m_hGame.Grid [ iNewGridRef ] = m_hGame.InitialGrid[iButtonID];


							m_hGame.CheckForFinish ();

							m_haiGridRefs [iButtonID] = iNewGridRef;

							m_iPiecesPlaced++;

							m_hScore.Moves++;

							bChanged = true;

							// Remove the original area...

							OnInvalidateArea (xRect);

							// Invalidate the new area as well

							Rectangle hNew = m_haxPieces[iButtonID].GetBounds();

							OnInvalidateArea (hNew);

							if ( m_hGame.Finished == false )
							{
								Tiger_Sound_System.PlayOnce (TIGER_SOUND_TYPE.SET_CLICK2);
							}
							else
							{
								Tiger_Sound_System.PlayOnce (TIGER_SOUND_TYPE.SET_GAMEOVER);
							}
						}
						else
						{
							// A drop outside the grid or onto an occupied cell leaves the piece
							// where it was released, still unplaced.
							Tiger_Sound_System.PlayOnce (TIGER_SOUND_TYPE.SET_CLICK2);
						}
					}
				}
			}

			if ( bChanged == true )
			{
				// The info panel is rewritten only when the placed count actually changed.
				m_hInfoList.SetTextForElement (string.Format ("{0}/{1}", m_iPiecesPlaced, m_iPieces), m_iPiecesRef);

				xOldRect = m_hInfoList.Bounds;

				OnInvalidateArea (xOldRect);
			}
		}

		/// <summary>
		/// Called when a button has been toggled
		/// </summary>
		/// <param name="iButtonID">ID of button</param>
		/// <param name="bRaised">True if raised, false if depressed</param>
		public override void OnButtonToggle (int iButtonID, bool bRaised)
		{
			// ID 100 is the give-up button from Initialise; it has effect only while the game is
			// still in play.
			if ( iButtonID == 100 )
			{
				if ( m_bFailed == false && m_hGame.Finished == false )
				{
					GiveUp ();

					return;
				}
			}
		}

		/// <summary>
		/// Returns whether the game has finished successfully or not
		/// </summary>
		/// <returns>True if finished, false if not</returns>
		public override bool IsFinished ()
		{
			// Success is reported only after the game finishes, the 2000 ms fade completes, and
			// the player has clicked the play area.
			return ( ( m_hGame.Finished == true ) && ( m_iFailedTimer > 2000 ) && ( m_bValidated == true ) );
		}

		/// <summary>
		/// Returns whether the game has finished but failed
		/// </summary>
		/// <returns>True if finished, false if not</returns>
		public override bool IsFailed ()
		{
			// Failure uses the same fade and click conditions as IsFinished, but keys on the
			// given-up flag.
			return ( ( m_bFailed == true ) && ( m_iFailedTimer > 2000 ) && ( m_bValidated == true ) );
		}

		/// <summary>
		/// Sets game so that it has been given up on
		/// </summary>
		public override void GiveUp ()
		{
			// Giving up after play has ended does nothing. Otherwise the fade timer restarts from
			// zero and the score records the gave-up value.
			if ( m_hGame.Finished == false && m_bFailed == false )
			{
				Tiger_Sound_System.PlayOnce (TIGER_SOUND_TYPE.SET_GIVE_UP);

				m_iFailedTimer = 0;

				m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;

				m_bFailed = true;
			}
		}
		
		/// <summary>Serialisable save data</summary>
		[Serializable]
		private class SaveData_V0
		{
			/// <summary>Number of Pieces</summary>
			public int m_iNumPieces;

			/// <summary>Whether grid exists or not</summary>
			public bool m_bGridExists;

			/// <summary>Game data for placed pieces</summary>
			public int[] m_haiGridRefs;

			/// <summary>Order to render the tiles in, for overlaps</summary>
			public int[] m_haiRenderOrder;

			/// <summary>Pieces</summary>
			public int m_iPieces;

			/// <summary>Number of Grid squares</summary>
			public int m_iSizeX, m_iSizeY;

			/// <summary>Cell size in Pixels</summary>
			public int m_iCellSizeX, m_iCellSizeY;

			/// <summary>Number of Pieces Placed</summary>
			public int m_iPiecesPlaced;
		}

		// Local Functions

		/// <summary>
		/// Makes the tiles
		/// </summary>
		protected void MakeTiles ()
		{
			// MakeTiles needs the cell sizes, grid, play area and m_hGame.InitialGrid that
			// Initialise sets up before calling it.
			Tiger_Layout_Options hLayOpts = Game_Data_System.GetLayoutOptions ();

			if (hLayOpts == null)
			{
				throw new Tiger_Generic_Exception ("Could not get layout options");
			}

			Random hRandom = new Random ();

			// Make sure array is allocated

			m_haxPieces = new Interface_Element_Moveable_Bitmap[m_iPieces];

			// Render the Tiles

			int iNomSizeX = m_iCellSizeX;
			int iNomSizeY = m_iCellSizeY;

			Rectangle xMainRect = m_hPlayArea.Bounds;

			int iMargin = m_hPlayArea.GetMargin ();

			Rectangle xClipRect = new Rectangle (xMainRect.Left + iMargin, xMainRect.Top + iMargin,
				xMainRect.Width - (iMargin * 2), xMainRect.Height - (iMargin * 2));

			// The shared bitmap is one cell larger in each direction than the grid, which leaves a
			// half-cell border all round. With 4 by 4 cells of 70, it is 350 by 350 pixels.
			int iWidth = (m_iSizeX+1) * m_iCellSizeX;
			int iHeight = (m_iSizeY+1) * m_iCellSizeY;

			Bitmap hTotalBitmap = new Bitmap (iWidth, iHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			Graphics hTotalGraph = Graphics.FromImage (hTotalBitmap);

			hTotalGraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			Color xRectColour = hLayOpts.TileBackCol;

			hTotalGraph.FillRectangle (new SolidBrush (xRectColour), 0, 0, iWidth, iHeight);

			// With a cell of 70, integer division gives a half cell of 35, an ellipse radius of 23
			// and a shape size of 11.
			float fWorkingX = iNomSizeX/2;
			float fWorkingY = iNomSizeY/2;

			float fCornerXR = iNomSizeX/3;
			float fCornerYR = iNomSizeY/3;

			float fEdgeSize = iNomSizeX;
			float fEdgeSizeY = iNomSizeY;

			float fShapeSize = iNomSizeX / 6;

			for ( int iIndex = 0; iIndex < m_iPieces; iIndex++)
			{
				// Render each tile

				Tiger_Edge_Tile hTile = m_hGame.InitialGrid[iIndex];

				// Tiles are laid out row by row: with 4 columns, index 6 is column 2, row 1.
				int iTileX =  iIndex % m_iSizeX;
				int iTileY = iIndex / m_iSizeX;

				// fX and fY give the cell's top-left corner inside the bitmap, shifted by the
				// half-cell border.
				float fX = (float) (fWorkingX + (iTileX * m_iCellSizeX) + 0.5);
				float fY = (float) (fWorkingY + (iTileY * m_iCellSizeY) + 0.5);

				// Tiles in the left column and top row draw their outer edge marker in colour 0;
				// every other left or top edge comes from a neighbour's right or down marker.
				if ( iTileX == 0 )
				{
					hTotalGraph.FillEllipse (new SolidBrush (hLayOpts.TileColours[0]), (float) (fX-fCornerXR), (float) (fY-fCornerYR + fWorkingY), (float) (fCornerXR*2.0), (float) (fCornerYR*2.0));
				}
			
				if ( iTileY == 0 )
				{
					hTotalGraph.FillEllipse (new SolidBrush (hLayOpts.TileColours[0]), (float) (fX-fCornerXR + fWorkingX), (float) (fY-fCornerYR), (float) (fCornerXR*2.0), (float) (fCornerYR*2.0));
				}

				// Each tile draws markers only on its right and bottom edges. Each ellipse is
				// centred on an edge midpoint, so half of it falls in each of the two cells that
				// share that edge.
				int iE2 = hTile.GetEdge (TIGER_GRID_DIRECTION.EDGE_RIGHT);
				int iE4 = hTile.GetEdge (TIGER_GRID_DIRECTION.EDGE_DOWN);

				hTotalGraph.FillEllipse (new SolidBrush (hLayOpts.TileColours[iE2]), (float) (fX+fEdgeSize-fCornerXR), (float) (fY+fWorkingY-fCornerYR), (float) (fCornerXR*2.0), (float) (fCornerYR*2.0));
				hTotalGraph.FillEllipse (new SolidBrush (hLayOpts.TileColours[iE4]), (float) (fX-fCornerXR + fWorkingX), (float) (fY -fCornerYR + fEdgeSizeY), (float) (fCornerXR*2.0), (float) (fCornerYR*2.0));

				Pen hOutlinePen = new Pen (hLayOpts.NominoesEdgeCol);

				// Rectangle, diamond and cross edge types get an outline shape over the ellipse;
				// other edge types show only the coloured ellipse.
				if ( iE2 == (int) TIGER_EDGE_TYPES.RECTANGLE )
				{
					DrawRectangle (hTotalGraph, hOutlinePen, (int) (fX+fEdgeSize), (int) (fY+fWorkingY), (int) (2.0 * fShapeSize)); 
				}
				else if ( iE2 == (int) TIGER_EDGE_TYPES.DIAMOND )
				{
					DrawDiamond (hTotalGraph, hOutlinePen, (int) (fX+fEdgeSize), (int) (fY+fWorkingY), (int) (2.0 * fShapeSize)); 
				}
				else if ( iE2 == (int) TIGER_EDGE_TYPES.CROSS )
				{
					DrawCross (hTotalGraph, hOutlinePen, (int) (fX+fEdgeSize), (int) (fY+fWorkingY), (int) (2.0 * fShapeSize)); 
				}

				if ( iE4 == (int) TIGER_EDGE_TYPES.RECTANGLE )
				{
					DrawRectangle (hTotalGraph, hOutlinePen, (int) (fX+fWorkingX), (int) (fY+fEdgeSizeY), (int) (2.0 * fShapeSize)); 
				}
				else if ( iE4 == (int) TIGER_EDGE_TYPES.DIAMOND )
				{
					DrawDiamond (hTotalGraph, hOutlinePen, (int) (fX+fWorkingX), (int) (fY+fEdgeSizeY), (int) (2.0 * fShapeSize)); 
				}
				else if ( iE4 == (int) TIGER_EDGE_TYPES.CROSS )
				{
					DrawCross (hTotalGraph, hOutlinePen, (int) (fX+fWorkingX), (int) (fY+fEdgeSizeY), (int) (2.0 * fShapeSize)); 
				}

				// Each piece bitmap is two pixels larger than a cell and starts fully transparent,
				// which leaves a 1 pixel margin around the cell.
				Bitmap hSideBitmap = new Bitmap ((int) (fEdgeSize+2), (int) (fEdgeSizeY+2), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

				Graphics hBitmapGraph = Graphics.FromImage (hSideBitmap);

				Color xClearColour = Color.FromArgb (0);

				hBitmapGraph.FillRectangle (new SolidBrush (xClearColour), 0, 0, fEdgeSize+2, fEdgeSizeY+2);

				// Draw cell
				
				Rectangle xSrcRect = new Rectangle (1, 1, m_iCellSizeX, m_iCellSizeY);

				// The cell is copied out as soon as it is drawn. Because tiles go row by row, the
				// left and upper neighbours have already drawn their halves into this cell, so all
				// four edge markers show on the piece.
				hBitmapGraph.DrawImage (hTotalBitmap, xSrcRect, (int) fX+1, (int) fY+1, (int) fEdgeSize, (int) fEdgeSizeY, GraphicsUnit.Pixel);

				// Draw outline rectangle

				Rectangle hRect = new Rectangle (1, 1, (int) (fEdgeSize - 1), (int) (fEdgeSizeY-1));

				Color xLineColour = hLayOpts.NominoesEdgeCol;

				// The outline sits one pixel inside the piece bitmap, which is why placed pieces
				// are shifted by one pixel to line up.
				hBitmapGraph.DrawRectangle (new Pen (xLineColour), hRect);

				// Create Tile object

				int iAngle = hRandom.Next(0, 4) * 90;

				// Choose random positions for the objects

				int iNewTileX = hRandom.Next (xClipRect.Left, xClipRect.Right-m_iCellSizeX);
				// A random starting position is chosen inside the inner play area, at least one
				// cell away from the right and bottom edges.
				int iNewTileY = hRandom.Next (xClipRect.Top, xClipRect.Bottom-m_iCellSizeY);

				// The pivot is the centre of the piece bitmap, and the rotation is a random
				// multiple of 90 degrees. The ID given is the tile index, which OnNotifyCapture
				// receives back as iButtonID.
				m_haxPieces[iIndex] = new Interface_Element_Moveable_Bitmap (hSideBitmap, iNewTileX, iNewTileY,
					m_iCellSizeX+2, m_iCellSizeY+2, (int) fWorkingX+1, (int) fWorkingY+1,
					iAngle, true, true, true, this, iIndex);

				// Find the position with the least overlap of the grid

				int iBestCollision = 100000000;
				Point xBestPosition = new Point (iNewTileX, iNewTileY);


				Rectangle xTestRect = m_haxPieces[iIndex].GetBounds ();

				// Move to correct position

				int iRelX = m_haxPieces[iIndex].PosX - xTestRect.Left;
				// The offset between the piece position and its rotated bounds lets a chosen
				// top-left for the bounds be turned back into a position to set.
				int iRelY = m_haxPieces[iIndex].PosY - xTestRect.Top;

				Size xGridSize = m_hGrid.GetSize ();
				Point xGridTopLeft = m_hGrid.GetPosition ();

				Rectangle xGridRect = new Rectangle (xGridTopLeft.X, xGridTopLeft.Y, xGridSize.Width, xGridSize.Height);

				// Fifty random positions are tried, and the one whose bounds overlap the grid area
				// least is kept. A position with no overlap scores 0.
				for ( int ii = 0; ii < 50; ii++ )
				{
					int iNewTileX2 = hRandom.Next (xClipRect.Left, xClipRect.Right-xTestRect.Width);
					int iNewTileY2 = hRandom.Next (xClipRect.Top, xClipRect.Bottom-xTestRect.Height);

					m_haxPieces[iIndex].SetPosition (iNewTileX2+iRelX, iNewTileY2+iRelY);

					xTestRect = m_haxPieces[iIndex].GetBounds ();

					Rectangle xOverlap = Rectangle.Intersect (xTestRect, xGridRect);

					int iArea = xOverlap.Width * xOverlap.Height;

					// The strict comparison keeps the earliest of several equally good positions.
					if ( iArea < iBestCollision )
					{
						iBestCollision = iArea;

						Point xTestPos = new Point (iNewTileX2+iRelX, iNewTileY2+iRelY);

						xBestPosition = xTestPos;
					}
				}

				// Position Tile

				m_haxPieces[iIndex].SetPosition (xBestPosition.X, xBestPosition.Y);
			}

			// In copy mode the transparent fill replaces pixels; under the default blending, a
			// fill with alpha 0 would leave them unchanged.
			hTotalGraph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;

			Color xClearColour2 = Color.FromArgb (0);

			// Clearing the whole grid area leaves only the half-cell border ring that Render draws
			// around the grid. With the example sizes, this is 280 by 280 pixels starting at 35.
			hTotalGraph.FillRectangle (new SolidBrush (xClearColour2), (int) fWorkingX, (int) fWorkingY, iWidth - m_iCellSizeX, iHeight - m_iCellSizeY);

			m_hTotalBitmap = hTotalBitmap;

			// Shuffle them up...

			m_haiRenderOrder = new int[m_iPieces];

			// The render order starts as 0..n-1 and then each slot is swapped with a random slot,
			// which scrambles the initial stacking.
			for ( int ii = 0; ii < m_iPieces; ii++)
			{
				m_haiRenderOrder[ii] = ii;
			}

			for ( int ii = 0; ii < m_iPieces; ii++)
			{
				// Any slot can be picked, including the current one, which leaves that entry where
				// it is.
				int iIndex2 = hRandom.Next (0, m_iPieces);

				// Swap with another one

				int iTemp = m_haiRenderOrder[ii];

				m_haiRenderOrder[ii] = m_haiRenderOrder[iIndex2];

				m_haiRenderOrder[iIndex2] = iTemp;
			}
		}

		/// <summary>
		/// Draws a rectangle
		/// </summary>
		/// <param name="hGraphics">Pointer to graphics object</param>
		/// <param name="hPen">Pen to draw with</param>
		/// <param name="iPX">Center X position</param>
		/// <param name="iPY">Center Y position</param>
		/// <param name="iSide">Side</param>
		protected static void DrawRectangle (Graphics hGraphics, Pen hPen, int iPX, int iPY, int iSide)
		{
			// An even side is raised to the next odd number, so with a shape size of 11 the side
			// passed in is 22 and the square is drawn with side 23 around the centre.
			if ( (iSide % 2) == 0 )
			{
				iSide++;
			}

			hGraphics.DrawRectangle (hPen, iPX-(iSide/2), iPY-(iSide/2), iSide, iSide);
		}

		/// <summary>
		/// Draws a diamond
		/// </summary>
		/// <param name="hGraphics">Pointer to graphics object</param>
		/// <param name="hPen">Pen to draw with</param>
		/// <param name="iPX">Center X position</param>
		/// <param name="iPY">Center Y position</param>
		/// <param name="iSide">Side</param>
		protected static void DrawDiamond (Graphics hGraphics, Pen hPen, int iPX, int iPY, int iSide)
		{
			// The half-diagonal is the side times the square root of two, rounded and halved: a
			// side of 22 gives 31 and then 15, so the diamond's corners sit 15 pixels from the
			// centre.
			int iCross = (int) (Math.Sqrt (2) * iSide + 0.5) / 2;
			
			hGraphics.DrawLine (hPen, iPX-iCross, iPY, iPX, iPY-iCross);
			hGraphics.DrawLine (hPen, iPX, iPY-iCross, iPX+iCross, iPY);
			hGraphics.DrawLine (hPen, iPX+iCross, iPY, iPX, iPY+iCross);
			hGraphics.DrawLine (hPen, iPX, iPY+iCross, iPX-iCross, iPY);
		}

		/// <summary>
		/// Draws a cross
		/// </summary>
		/// <param name="hGraphics">Pointer to graphics object</param>
		/// <param name="hPen">Pen to draw with</param>
		/// <param name="iPX">Center X position</param>
		/// <param name="iPY">Center Y position</param>
		/// <param name="iSide">Side</param>
		protected static void DrawCross (Graphics hGraphics, Pen hPen, int iPX, int iPY, int iSide)
		{
			// Each arm reaches a quarter of the rounded diagonal from the centre: a side of 22
			// gives 31/4 = 7, so the two diagonal strokes run from -7 to +7 on both axes.
			int iCross = (int) (Math.Sqrt (2) * iSide + 0.5) / 4;
			
			hGraphics.DrawLine (hPen, iPX-iCross, iPY+iCross, iPX+iCross, iPY-iCross);
			hGraphics.DrawLine (hPen, iPX-iCross, iPY-iCross, iPX+iCross, iPY+iCross);
		}
	}
}
