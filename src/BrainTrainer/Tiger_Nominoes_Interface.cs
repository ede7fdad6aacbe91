namespace BrainTrainer
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.IO;


	//===========================================================================
	// Description: The interface class for the nominoes game.
	//===========================================================================
	internal class Tiger_Nominoes_Interface : Tiger_Interface
	{
		#region Construction/Destruction.
		public Tiger_Nominoes_Interface()
		{}

		// Virtual Methods.
		//=======================================================================
		//	Name        : Initialise()
		//	Description : Asks the interface to initialise itself.
		//	Notes       : Called once at the start of the game, and should take 
		//                care of initialising itself.
		//	Inputs      : hCurrentGame - The game for which we are an interface.
		//                hForm        - A ptr to the main form for which the 
		//                               current interface is attached.
		//                hGraphics    - Graphics context to use when setting up 
		//                               the interface.
		//=======================================================================
		public override void Initialise( Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics )
		{
			base.Initialise( hCurrentGame, hForm, hDisplay, hGraphics );

			// Get the options we need for our initialisation.
			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			if ( hGameOptions == null )
			{
				throw( new Tiger_Generic_Exception( "Could not get game options" ) );
			}

			// Get the layout details
			Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions();
			if ( hLayoutOptions == null )
			{
				throw( new Tiger_Generic_Exception( "Could not get layout options" ) );
			}

			// Keep a ptr to our game
			m_hGame = (Tiger_Game_Nominoes)hCurrentGame;

			// Initialise state variables
			m_iFailedTimer     = 0;
			m_iTimer           = 0;
			m_iPiecesPlaced    = 0;
			m_bValidated       = false;
			m_bFailed          = false;
			m_hScore.StagesCompleted = 0;

			// Get the options we need for our boards size
			int iSizeX    = hGameOptions.Nominoes.SizeX;
			int iSizeY    = hGameOptions.Nominoes.SizeY;
			m_iPieces     = hGameOptions.Nominoes.NumPieces;
			m_hScore.Pieces = m_iPieces;

			// Work out the largest playing area, based on minimum margin and screen size.
			int iBoardLeft   = hLayoutOptions.MinMargin;
			int iBoardTop    = hLayoutOptions.MinMargin;
			int iAvailWidth  = hDisplay.ClientRect.Width  - iBoardLeft * 2;
			int iAvailHeight = hDisplay.ClientRect.Height - iBoardTop * 2;
			// The puzzle area is a square of the smaller available side. For example, 1000x700
			// with a margin of 20 gives 960x660, so a 660 square.
			int iRenderSize  = ( iAvailWidth < iAvailHeight ) ? iAvailWidth : iAvailHeight;

			m_xBoardRect     = new Rectangle( hDisplay.ClientRect.Left + iBoardLeft, hDisplay.ClientRect.Top + iBoardTop, iAvailWidth, iAvailHeight );
			m_xPuzzleRect = new Rectangle( m_xBoardRect.X, m_xBoardRect.Y, iRenderSize, iRenderSize );

			Color hBoardCol = hLayoutOptions.BoardColour;
			m_hPlayArea    = new Interface_Element_Box( m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.TSTYLE_RAISED_2, hBoardCol );

			// Now we can work otu a suitable grid size for rendering the puzzle
			const int iColourRatio = 25;
			int iMarginSize    = m_hPlayArea.GetMargin();
			// The cells take 25% of the inner area. For example, a 600 square with a margin of 10
			// gives 580 * 580 = 336400, then 84100, then 3364 per cell on a 5x5 grid. Its root is
			// 58, rounded below to 56.
			int iArea          = ( m_xPuzzleRect.Width - iMarginSize * 2 ) * ( m_xPuzzleRect.Height - iMarginSize * 2 );
			int iPieceArea     = ( iArea * iColourRatio ) / 100;
			int iCellArea      = iPieceArea / ( iSizeX * iSizeY );
			int iCellSize      = (int)Math.Sqrt( iCellArea );
			// Rounds the cell size down to a multiple of 4.
			if ( iCellSize % 4 != 0 )
				iCellSize = iCellSize - ( iCellSize % 4 );

			m_iCellSizeX = iCellSize;
			m_iCellSizeY = iCellSize;
			m_iSizeX   = iSizeX;
			m_iSizeY   = iSizeY;

			// Work out the boundaries of the capture grid
			int iWidth  = m_iCellSizeX * iSizeX + 1;
			// Adds one pixel to each side length for the closing grid line.
			int iHeight = m_iCellSizeY * iSizeY + 1;
			// Centres the grid in the square puzzle area.
			int iLeft   = m_xPuzzleRect.Left + ( m_xPuzzleRect.Width  / 2 - iWidth  / 2 );
			int iTop    = m_xPuzzleRect.Top  + ( m_xPuzzleRect.Height / 2 - iHeight / 2 );

			// Get the colours of the grid
			Color hBackCol = hLayoutOptions.NominoesBackCol;
			Color hLineCol2 = hLayoutOptions.NominoesLineCol2;
			Color hLineCol1 = hLayoutOptions.NominoesLineCol1;
			m_hGrid         = new Interface_Element_Capture_Grid( iLeft, iTop, iWidth, iHeight, iSizeX, iSizeY, hLineCol1, hLineCol2, hBackCol );

			// Allocate memory for the partial grid list and pieces. Set everything to 
			// its initial numbers
			m_haaiGridRefs = new int[ m_iPieces ][];
			// Null means unplaced. This must be in place, together with the grid, play area and
			// cell size, before MakeTiles runs.
			for ( int iCount = 0; iCount < m_iPieces; iCount++ )
			{
				m_haaiGridRefs[ iCount ] = null;
			}

			// Generate a set of random nominoes for the game.
			MakeTiles();

			// Now we can set up the other areas, using what we see as a margin size.
			int iMargin = m_xBoardRect.Width * 50 / 1000;

			// Dynamic text area for showing important info. We only add this information
			// here, but we won't fully populate it till after the creation of the tiles 
			// as we need that for the help text.
			int iAreaWidth  = m_xBoardRect.Size.Width  - ( m_xPuzzleRect.Size.Width  + iBoardLeft );
			int iAreaHeight = m_xBoardRect.Size.Height;
			// The info area sits to the right of the puzzle, one margin apart. For example, 960 -
			// (660 + 20) = 280 wide.
			int iAreaLeft   = m_xPuzzleRect.Right + iBoardLeft;
			int iAreaTop    = m_xPuzzleRect.Top;
			Rectangle xInfoArea = new Rectangle( iAreaLeft, iAreaTop, iAreaWidth, iAreaHeight );

			Color hInfoAreaCol = hLayoutOptions.BoardColour;
			m_hInfoList        = new Interface_Element_Dynamic_Text( xInfoArea.X, xInfoArea.Y, xInfoArea.Width, xInfoArea.Height, 
				hLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TSTYLE_RAISED_2, hInfoAreaCol, 1 );

			// Timer
			Color hMinimalFontColour = hLayoutOptions.BoardFontColour;
			m_hInfoList.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_TIME ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, iMargin, 60, 18, 0 );
			m_iTimeRef = m_hInfoList.AddText( "00:00:00", hLayoutOptions.InterfaceFontName, hMinimalFontColour, iMargin, 60, 18, 1 );

			// Add a divider before we start the score list.
			Color hBorderCol = hLayoutOptions.BorderColour;
			m_hInfoList.AddSectionBoundary( hLayoutOptions.BorderThickness, hBorderCol );

			// Pieces display. We show changes to this before anything else.
			hMinimalFontColour = hLayoutOptions.BoardFontColour;
			m_hInfoList.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_PIECES ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, iMargin, 60, 18, 0 );
			m_iPiecesRef = m_hInfoList.AddText( string.Format( "0/{0:D}", m_iPieces ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, iMargin, 60, 18, 1 );

			// Size the contents of the info list correctly.
			m_hInfoList.SizeElements( hGraphics );
			// The info box must be sized first, because the help area is placed below it.
			Rectangle xInfoBox = m_hInfoList.Bounds;

			// Help area which we populate straight away.
			Rectangle xHelpArea = new Rectangle( iAreaLeft, xInfoArea.Top + xInfoBox.Height + iBoardTop, 
				iAreaWidth, m_xBoardRect.Height - ( xInfoBox.Height + iBoardTop ) );

			Color hHelpAreaCol = hLayoutOptions.BoardColour;
			m_hHelpList        = new Interface_Element_Dynamic_Text( xHelpArea.X, xHelpArea.Y, xHelpArea.Width, xHelpArea.Height, 
				hLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TSTYLE_RAISED_2, hHelpAreaCol, 1 );

			// Add some text to it to explain how to run the game.
			hMinimalFontColour = hLayoutOptions.BoardFontColour;
			m_hHelpList.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_TIP_NOMINOES ), hLayoutOptions.InterfaceFontName, 
				hMinimalFontColour, iMargin, 80, 18, 0 );
			m_hHelpList.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_CLICK_PIECE ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, iMargin, 80, 10, 1 );
			m_hHelpList.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_CLICK_NEW ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, iMargin, 80, 10, 1 );
			// The help list must be sized first, because CreateGiveUpButton places its box below
			// the help bounds.
			m_hHelpList.SizeElements( hGraphics );

			// Finally the restart button. Work out the position by taking the box of the help display.
			CreateGiveUpButton( hGraphics );

			// This message should elapse across about 4 lines
			const int iFontHeight = 90;
			int iFontWidth        = m_xBoardRect.Width * 100 / 1000;
			int iLineMargin       = m_xBoardRect.Width * 20 / 1000;
			Color hStatusCol    = hLayoutOptions.BoardColour;
			// The status box is centred horizontally at 3/5 of the puzzle width and occupies the
			// lower half.
			m_hStatusDisplay    = new Interface_Element_Dynamic_Text( m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, 
				m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2,
				hLayoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TSTYLE_RAISED_2, hStatusCol, 2 );

			hMinimalFontColour = hLayoutOptions.BoardFontColour;
			// GiveUp replaces this entry with the losing text.
			m_iStatusRef       = m_hStatusDisplay.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_YOU_WIN ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, 
				iFontWidth, iFontHeight, 16, 0 );

			hMinimalFontColour = hLayoutOptions.BoardFontColour;
			m_hStatusDisplay.AddText( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_CONGRATULATIONS ), hLayoutOptions.InterfaceFontName, hMinimalFontColour, 
				iLineMargin, iFontHeight, 18, 1 );
		}


		//=======================================================================
		//	Name        : Render()
		//=======================================================================
		public override void Render( PaintEventArgs hArgs, DisplayData hDisplay )
		{
			base.Render( hArgs, hDisplay );

			// Get the layout data for unmatched colours.
			Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions();
			if ( hLayoutOptions == null )
			{
				throw( new Tiger_Generic_Exception( "Could not get layout options" ) );
			}

			// Render the play area, grid lines.
			m_hPlayArea.Render( hArgs );
			m_hGrid.Render( hArgs );

			// Save the old clipping region and clip to the grid before rendering the 
			// various pieces
			Region hOldClip        = hArgs.Graphics.Clip;
			Rectangle xPlayAreaClip = m_hPlayArea.Bounds;
			int iMarginSize       = m_hPlayArea.GetMargin();
			Rectangle xRenderClip   = new Rectangle( xPlayAreaClip.Left + iMarginSize, xPlayAreaClip.Top + iMarginSize,
				xPlayAreaClip.Width  - ( iMarginSize * 2 ),
				xPlayAreaClip.Height - ( iMarginSize * 2 ) );
			// Clips to the inner play area, so pieces dragged across the border are not drawn over
			// it.
			hArgs.Graphics.SetClip( xRenderClip );
			for ( int iCount = 0; iCount < m_iPieces; iCount++ )
			{
				// Render in suitable order.
				m_haxPieces[ m_haiRenderOrder[ iCount ] ].Render( hArgs );
			}
			// Restores the clip so later elements draw unclipped.
			hArgs.Graphics.Clip = hOldClip;

			// Render the side help area, time display, main statistics, secondary stats.
			m_hInfoList.Render( hArgs );

			// Render the help display
			m_hHelpList.Render( hArgs );

			// Then the give up button.
			m_hButtonBox.Render( hArgs );
			m_hGiveUp.Render( hArgs );

			// If we have finished the puzzle, render a 'puzzle over' message in the centre
			// of the puzzle.
			if ( m_hGame.Finished || m_bFailed )
			{
				// Blend the background colour over. The blend occurs over the first 
				// two seconds and then remains at that level until the game is finished.
				int iBackCol = 0;

				int iAlpha  = 160;
				// Maps the time since the game ended onto a blend factor from 0 to 256 over 2000
				// ms, then holds it at 256. For example, 1000 ms gives 1000 * 256 / 2000 = 128.
				int iBlendT = ( m_iFailedTimer * 256 / 2000 );
				if ( iBlendT > 256 )
					iBlendT = 256;

				// Each of these two lines applies the smoothstep curve t * t * (3 * 256 - 2 * t),
				// scaled back into the 0 to 256 range by the shift of 16. The end points stay
				// fixed, since 0 gives 0, 128 gives 128 and 256 gives 65536 * 256 >> 16 = 256.
				// Applying it twice gives a slower start and a sharper middle, so t = 64 becomes
				// 40 after one pass.
				iBlendT = ( iBlendT * iBlendT * ( 768 - iBlendT * 2 ) ) >> 16;
				iBlendT = ( iBlendT * iBlendT * ( 768 - iBlendT * 2 ) ) >> 16;

				// Interpolates the overlay alpha between iBackCol and iAlpha. Once the blend
				// factor reaches 256 the overlay sits at alpha 160 of 255, so the finished puzzle
				// still shows through.
				int iColAlpha = ( ( 256 - iBlendT ) * iBackCol + ( iBlendT *  iAlpha ) ) / 256;
				uint uiCol;

				if ( m_bFailed )
				{
					// The computed alpha is placed in bits 24 to 31 of the ARGB value, and the
					// layout's blend value supplies the rest of the colour.
					uiCol = (uint)( hLayoutOptions.FailureBlend + ( iColAlpha << 24 ) );
				}
				else
				{
					uiCol = (uint)( hLayoutOptions.SuccessBlend + ( iColAlpha << 24 ) );
				}
				Color hBlendColour  = Color.FromArgb( (int)uiCol ); 
				hArgs.Graphics.FillRectangle( new SolidBrush( hBlendColour ), xRenderClip );

				// Once this is complete we can show the message itself.
				if ( m_iFailedTimer > 2000 )
				{
					// The status message appears only after the 2000 ms fade, the same threshold
					// IsFinished and IsFailed use before they report true.
					m_hStatusDisplay.Render( hArgs );
				}
			}
		}


		//=======================================================================
		//	Name        : HandleMouse()
		//	Description : Processes mouse events for interface elements and 
		//                invalidates the correct area of the form, based on what
		//                has changed
		//	Inputs      : eType - The kind of mouse event that occurred.
		//                hArgs - A structure containing the mouse details.
		//	Outputs     : True if the message was handled, false otherwise.
		//=======================================================================
		public override bool HandleMouse( MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs )
		{
			bool bHandled;
			if ( !m_hGame.Finished && !m_bFailed )
			{
				Rectangle xPlayArea = m_hPlayArea.Bounds;

				// Check if any of the currently captured pieces need to generate focus or a 
				// mouse up event. Discard their capture if the mouse is out of the play area, 
				// otherwise process a potential mouse event.
				for ( int iCount = 0; iCount < m_iPieces; iCount++ )
				{
					if ( m_haxPieces[ iCount ].Captured )
					{
						Rectangle xArea = m_haxPieces[ iCount ].GetBounds();
						// The old bounds are invalidated before the event is handled, so a piece
						// dragged elsewhere leaves no stale image behind.
						OnInvalidateArea( xArea );

						// A drag that leaves the play area drops the capture, and that piece does
						// not handle the event.
						if ( !xPlayArea.Contains( hArgs.X, hArgs.Y ) )
						{
							m_haxPieces[ iCount ].UnCapture();
						}
						else if ( m_haxPieces[ iCount ].HandleMouse( eType, hArgs ) )
						{
							Rectangle xNewArea = m_haxPieces[ iCount ].GetBounds();
							OnInvalidateArea( xNewArea );
							return true;
						}
					}
				}

				// Go through our map with pieces. This is ordered so the last piece
				// in the array is the one we want to try capture first. This could
				// be done with a foreach loop, but we prefer a for loop here so we 
				// can figure out exactly who handled a message, in order to invalidate
				// the correct areas.
				for ( int iCount = 0; iCount < m_iPieces; iCount++ )
				{
					// Walks the render order backwards, so the topmost drawn piece gets the first
					// chance to take the event. Only one piece handles any event.
					int iIndex = m_haiRenderOrder[ m_iPieces - ( iCount + 1 ) ];
					Rectangle xOldArea = m_haxPieces[ iIndex ].GetBounds();

					if ( m_haxPieces[ iIndex ].HandleMouse( eType, hArgs ) )
					{
						OnInvalidateArea( xOldArea );

						Rectangle xNewArea = m_haxPieces[ iIndex ].GetBounds();
						OnInvalidateArea( xNewArea );
						return true;
					}
				}

				// Now we pass the message to the only clickable button that we have
				// right now.
				bHandled = m_hGiveUp.HandleMouse( eType, hArgs );
			}
			else
			{
				if ( m_hGame.Finished || m_bFailed )
				{
					if ( MOUSE_EVENT_TYPE.MOUSE_DOWN_SINGLE == eType )
					{
						// Exit the game if the puzzle area is left clicked.
						Rectangle hPlayZone = m_hPlayArea.Bounds;
						// After a win or a give-up, a left click inside the play area sets
						// m_bValidated. IsFinished and IsFailed both need this flag.
						if ( hPlayZone.Contains( hArgs.X, hArgs.Y ) && MouseButtons.Left == hArgs.Button )
						{
							m_bValidated = true;
						}
					}
				}
				// Events are never reported as handled once the game has ended.
				bHandled = false;
			}
			return bHandled;
		}


		//=======================================================================
		//	Name        : HandleTimer()
		//=======================================================================
		public override void HandleTimer( int iInterval )
		{
			if ( m_hGame.Finished || m_bFailed )
			{
				// Increment the timer and change the level of any message blend that is
				// being used.
				m_iFailedTimer += iInterval;
				// m_iFailedTimer counts time after both a win and a give-up. The puzzle area is
				// redrawn on every tick so the fade animates.
				OnInvalidateArea( m_xPuzzleRect );
			}
			else
			{
				// Work out the time in seconds before and after the interval. If they 
				// aren't the same, update the timer label and invalidate the area
				// of the update timer to reflect this.
				int t1 = m_iTimer / 1000;
				m_iTimer += iInterval;
				int t2 = m_iTimer / 1000;
				// The label is updated only when the whole-second count changes. For example, 950
				// ms plus a 100 ms tick moves it from 0 to 1.
				if ( t1 != t2 )
				{
					m_hScore.TimeElapsed = t2;
					// Formats the time as hours, minutes and seconds, with hours wrapping at 99.
					// For example, 3725 s shows as 01:02:05.
					m_hInfoList.SetTextForElement( string.Format( "{0:D2}:{1:D2}:{2:D2}", (t2/3600)%99, (t2/60)%60, t2%60 ), m_iTimeRef );
					Rectangle xInfoArea = m_hInfoList.Bounds;
					OnInvalidateArea( xInfoArea );
				}

				// Pass it to the give up button so that it can watch for the repeat 
				// timer to fire if required.
				m_hGiveUp.HandleTimer( iInterval );
			}
		}


		//=======================================================================
		//	Name        : SaveToStream()
		//=======================================================================
		public override bool SaveToStream( Stream hStream, BinaryWriter hWriter, IFormatter hFormatter )
		{
			// No holes in this data version.
			bool bSuccess = base.SaveToStream( hStream, hWriter, hFormatter );
			int  iBlockVersion = 0;
			// Block layout: version int, serialised SaveData_V0, then button box, give-up button,
			// grid, each piece, and finally the integrity int. LoadFromStream reads them back in
			// exactly this order.
			hWriter.Write( iBlockVersion );

			// Write our the contents of the grid array to help us work out what was what 
			// in the grid, and what order the tiles were generated, and other stuff 
			// associated with the grid setup.
			SaveData_V0 hData = new SaveData_V0();

			// These existence flags and the piece count tell LoadFromStream which element records
			// follow the serialised object.
			hData.m_bButtonBoxExists = ( m_hButtonBox != null );
			hData.m_bGiveUpExists    = ( m_hGiveUp	  != null );
			hData.m_bGridExists      = ( m_hGrid	  != null );
			hData.m_iNumPieces       = ( m_haxPieces  != null ) ? m_haxPieces.Length : 0;
			hData.m_haaiGridRefs	 = m_haaiGridRefs;
			hData.m_haiRenderOrder   = m_haiRenderOrder;
			hData.m_iCellSizeX	     = m_iCellSizeX;
			hData.m_iCellSizeY       = m_iCellSizeY;
			hData.m_iMoves			 = m_iMoves;
			hData.m_iPieces          = m_iPieces;
			hData.m_iPiecesPlaced    = m_iPiecesPlaced;
			hData.m_iSizeX           = m_iSizeX;
			hData.m_iSizeY           = m_iSizeY;

			// Serialise the data object.
			hFormatter.Serialize( hStream, hData );

			// Now we write out the the remaining objects
			if ( m_hButtonBox != null )
			{
				// A failed element save is recorded, but the remaining elements are still written
				// so the stream keeps its layout.
				if ( !m_hButtonBox.SaveToStream( hStream, hWriter, hFormatter ) )
				{
					bSuccess = false;
				}
			}

			if ( m_hGiveUp != null )
			{
				if ( !m_hGiveUp.SaveToStream( hStream, hWriter, hFormatter ) )
				{
					bSuccess = false;
				}
			}

			if ( m_hGrid != null )
			{
				if ( !m_hGrid.SaveToStream( hStream, hWriter, hFormatter ) )
				{
					bSuccess = false;
				}
			}

			// Pieces are written in array order, so piece IDs keep matching m_haaiGridRefs and
			// m_haiRenderOrder after loading.
			for ( int iCount = 0; iCount < hData.m_iNumPieces; iCount++ )
			{
				if ( !m_haxPieces[ iCount ].SaveToStream( hStream, hWriter, hFormatter ) )
				{
					bSuccess = false;
				}
			}

			// LoadFromStream compares against this same constant, so the two values must change
			// together.
			int iIntegrity = 540741970;
			hWriter.Write( iIntegrity );

			return bSuccess;
		}


		//=======================================================================
		//	Name        : LoadFromStream()
		//=======================================================================
		public override bool LoadFromStream( Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter )
		{
			bool bSuccess = base.LoadFromStream( hCurrentGame, hForm, hStream, hReader, hFormatter );

			// Only version 0 is understood. Any other version makes the load report failure.
			int iBlockVersion = hReader.ReadInt32();
			if ( 0 == iBlockVersion )
			{
				// Deserialise our data.
				SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize( hStream );

				// Store the data in our variables.
				m_haaiGridRefs = hData.m_haaiGridRefs;
				// The loaded arrays replace the current ones outright.
				m_haiRenderOrder = hData.m_haiRenderOrder;
				m_iCellSizeX = hData.m_iCellSizeX;
				m_iCellSizeY = hData.m_iCellSizeY;
				m_iMoves = hData.m_iMoves;
				m_iPieces = hData.m_iPieces;
				m_iPiecesPlaced = hData.m_iPiecesPlaced;
				m_iSizeX = hData.m_iSizeX;
				m_iSizeY = hData.m_iSizeY;

				// Load up any objects that exist and adjust references.
				m_hButtonBox = null;
				// Elements are rebuilt only when the saved flags say they existed, and they are
				// read in the order SaveToStream wrote them.
				m_hGiveUp = null;
				m_hGrid = null;
				m_haxPieces = null;

				if ( hData.m_bButtonBoxExists )
				{
					m_hButtonBox = new Interface_Element_Box();
					if ( !m_hButtonBox.LoadFromStream( this, hStream, hReader, hFormatter ) )
					{
						bSuccess = false;
					}
				}

				if ( hData.m_bGiveUpExists )
				{
					m_hGiveUp = new Interface_Element_Button();
					if ( !m_hGiveUp.LoadFromStream( this, hStream, hReader, hFormatter ) )
					{
						bSuccess = false;
					}
				}

				if ( hData.m_bGridExists )
				{
					m_hGrid = new Interface_Element_Capture_Grid();
					if ( !m_hGrid.LoadFromStream( this, hStream, hReader, hFormatter ) )
					{
						bSuccess = false;
					}
				}

				// Pull out the pieces, allocate array entries.
				if ( hData.m_iNumPieces > 0 )
				{
					// Pieces are rebuilt in saved order, so each index stays the piece ID that
					// OnNotifyCapture receives.
					m_haxPieces = new Interface_Element_Moveable_Bitmap[ hData.m_iNumPieces ];
					for ( int iCount = 0; iCount < hData.m_iNumPieces; iCount++ )
					{
						m_haxPieces[ iCount ] = new Interface_Element_Moveable_Bitmap();
						if ( !m_haxPieces[ iCount ].LoadFromStream( this, hStream, hReader, hFormatter ) )
						{
							bSuccess = false;
						}
					}
				}
			}
			else
			{
				// Version mismatch.
				bSuccess = false;
			}

			// The game reference is taken from the caller whatever the version check found.
			m_hGame = (Tiger_Game_Nominoes)hCurrentGame;

			// Read in an integrity test value at this point.
			int iIntegrity = hReader.ReadInt32();
			// A mismatch here marks the load as failed, but nothing read so far is rolled back.
			if ( iIntegrity != 540741970 )
			{
				bSuccess = false;
			}

			return bSuccess;
		}


		//=======================================================================
		//	Name        : OnInvalidateArea()
		//	Description : Called when an area of the interface has changed and
		//                must be invalidated by the main form.
		//	Notes       : Allows an interface element to invalidate top level
		//                parental windows that contain it.
		//	Inputs      : xArea - The area that has changed
		//=======================================================================
		public override void OnInvalidateArea( Rectangle xArea )
		{
			m_hForm.Invalidate( xArea );
		}


		//=======================================================================
		//	Name        : OnNotifyCapture()
		//	Description : Tells us that a piece has been either captured or 
		//                uncaptured. Used to figure out where the mouse 
		//                manipulated pieces have been put, update what is 
		//                in the grid. Stuff like that.
		//=======================================================================
		public override void OnNotifyCapture( int iButtonID, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1)]  bool bCapture )
		{
			Tiger_Nomino_Piece hPiece;
			bool               bPlaced = false;

			if ( bCapture && iButtonID >= 0 )
			{
				// Someone captured a piece, possibly by mistake. We should clear the surrounding grid 
				// references that they used to occupy. We tag this as a move, because we are adjusting
				// the state of the puzzle.
				if ( null != m_haaiGridRefs[ iButtonID ] )
				{
					// Clear the old array data for the grid.
					for ( int iCount = 0; iCount < m_haaiGridRefs[ iButtonID ].Length; iCount++ )
					{
						// m_haaiGridRefs holds, for each piece, the grid squares it occupies, and
						// null means the piece is not placed. Picking up a placed piece frees
						// those squares.
						m_hGame.SetGridSquare( m_haaiGridRefs[ iButtonID ][ iCount ], false );
					}

					// Clear the piece down as being unallocated.
					m_haaiGridRefs[ iButtonID ] = null;
					// Lifting a placed piece counts as a move and lowers the placed count. bPlaced
					// is set so the pieces display below is refreshed.
					m_iPiecesPlaced--;
					m_iMoves++;
					m_hScore.Moves = m_iMoves;
					bPlaced = true;
				}

				// Play a relevant sound
				Tiger_Sound_System.PlayOnce( TIGER_SOUND_TYPE.SOUND_PIECE_CLICK );

				// Move our ordering on so that it holds last in the order above all the others.
				bool bStartMoving = false;
				// Moves the captured piece to the end of the render order, so it is drawn last and
				// tested first for mouse hits. Entries after it shift down by one. If it is
				// already last, the loop finds nothing and the line below rewrites the same value.
				// The ID must appear exactly once in the order.
				for ( int iCount = 0; iCount < m_iPieces - 1; iCount++ )
				{
					if ( m_haiRenderOrder[ iCount ] == iButtonID )
					{
						bStartMoving = true;
					}

					if ( bStartMoving )
					{
						m_haiRenderOrder[ iCount ] = m_haiRenderOrder[ iCount + 1 ];
					}
				}
				m_haiRenderOrder[ m_iPieces - 1 ] = iButtonID;
			}
			else if ( !bCapture && iButtonID >= 0 )
			{
				// Get a ptr to the referenced piece.
				hPiece = m_hGame.GetPiece( iButtonID );
				// Copies the displayed rotation onto the game piece before its cells are read, so
				// the fit test below uses the orientation the player sees.
				hPiece.Rotation = m_haxPieces[ iButtonID ].Rotation;

				// Figure out if it occupies a free area of the grid, after a size check and position
				// check. Because items can be rotated freely with each other, we can't use a really
				// simple check like we were doing during pre-rendering of the nominoes. This means we
				// have to look for overlaps manually.
				Rectangle xPieceBounds = m_haxPieces[ iButtonID ].GetBounds();
				int iIndex = m_hGrid.GetIndexForPosition( xPieceBounds.Left, xPieceBounds.Top );
				bool bAllocatedPiece = false;

				if ( iIndex >= 0 )
				{
					// Got within reasonable bounds of the grid. Work out if it will fit in the gridded
					// area, assuming it won't collide with anything already placed in the grid.
					int x1      = iIndex % m_iSizeX;
					int y1      = iIndex / m_iSizeX;
					bool bValid = true;
					for ( int y2 = 0; y2 < hPiece.SizeY && bValid; y2++ )
					{
						for ( int x2 = 0; x2 < hPiece.SizeX; x2++ )
						{
							// Only care about positive squares.
							if ( hPiece.GetPiece( x2, y2 ) )
							{
								// Check grid size.
								int xPos = x1 + x2;
								int yPos = y1 + y2;

								// Only the upper bounds need testing here, because x1, y1, x2 and
								// y2 are never negative. Only filled cells of the piece's bounding
								// box are tested, so empty corners may hang off the grid. The
								// break leaves just the inner loop, and bValid then stops the
								// outer one.
								if ( xPos >= m_iSizeX || yPos >= m_iSizeY )
								{
									bValid = false;
									break;
								}

								// Check the grid square is still free
								if ( m_hGame.GetGridSquare( xPos + yPos * m_iSizeX ) )
								{
									bValid = false;
									break;
								}
							}
						}
					}

					// Now mark out the grid, and as long as we got a non-intersecting capture, we 
					// have now successfully captured the piece into the grid.
					if ( bValid )
					{
						// Put the render order back to placement order for this item
						for ( int iCount = 0; iCount < m_iPieces; iCount++ )
						{
							// A placed piece goes to the front of the render order, so it is drawn
							// beneath any loose pieces. Entries before it shift up by one. Later
							// passes of the outer loop cannot match the ID again, because it now
							// sits only at index 0.
							if ( m_haiRenderOrder[ iCount ] == iButtonID )
							{
								for ( int iCopy = iCount; iCopy > 0; iCopy-- )
								{
									m_haiRenderOrder[ iCopy ] = m_haiRenderOrder[ iCopy - 1 ];
								}
								m_haiRenderOrder[ 0 ] = iButtonID;
							}
						}

						// Move the render rectangle for the current button
						OnInvalidateArea( xPieceBounds );

						Point xScreenPos = m_hGrid.GetPositionForIndex( iIndex );
						// Each piece bitmap has a one-pixel transparent border, and its cells are
						// drawn at an offset of 1. Subtracting that pixel puts the first cell
						// exactly on the grid position for the index.
						int iDiffX = xScreenPos.X - ( xPieceBounds.Left + 1 );
						int iDiffY = xScreenPos.Y - ( xPieceBounds.Top  + 1 );
						m_haxPieces[ iButtonID ].Move( iDiffX, iDiffY );
						Rectangle xNewArea = m_haxPieces[ iButtonID ].GetBounds();
						OnInvalidateArea( xNewArea );

						// Grab a list of the free grid references covered by the piece, store them
						// for this particular capture, and mark the grid on aswell. This list is 
						// used for releasing a piece.
						m_haaiGridRefs[ iButtonID ] = new int[ hPiece.Order ];
						// The list has hPiece.Order entries, one for each filled cell. It is
						// filled in the same row-major order that the fit test used.
						int iPos = 0;
						for ( int y2 = 0; y2 < hPiece.SizeY && bValid; y2++ )
						{
							for ( int x2 = 0; x2 < hPiece.SizeX; x2++ )
							{
								// Only care about positive squares.
								if ( hPiece.GetPiece( x2, y2 ) )
								{
									// Mark the grid
									int iGridPos = ( x1 + x2 ) + ( ( y1 + y2 ) * m_iSizeX );
									m_hGame.SetGridSquare( iGridPos, true );

									// Add the reference number to the array.
									m_haaiGridRefs[ iButtonID ][ iPos ] = iGridPos;
									iPos++;
								}
							}
						}

						// Mark the captured peice as suitably setup in our data.
						m_iPiecesPlaced++;
						m_iMoves++;
						m_hScore.Moves = m_iMoves;
						bPlaced = true;
						bAllocatedPiece = true;
					}
				}

				// Play the sound for the release, unless the puzzle has just been completed
				if ( m_iPiecesPlaced != m_iPieces )
				{
					// When this release completes the puzzle, no release sound plays, so only the
					// completion sound below is heard.
					if ( bAllocatedPiece )
						Tiger_Sound_System.PlayOnce( TIGER_SOUND_TYPE.SOUND_PIECE_CORRECT );
					else
						Tiger_Sound_System.PlayOnce( TIGER_SOUND_TYPE.SOUND_PIECE_CLICK );
				}
			}

			// Update info area
			if ( bPlaced )
			{
				// Puzzle complete.
				if ( m_iPiecesPlaced == m_iPieces )
				{
					// The puzzle is complete once every piece has grid squares assigned. This
					// holds because m_iPiecesPlaced moves in step with m_haaiGridRefs entries
					// being set and cleared.
					Tiger_Sound_System.PlayOnce( TIGER_SOUND_TYPE.SOUND_PUZZLE_COMPLETE );
					m_hScore.StagesCompleted = 1;
				}

				// Uses the same "placed/total" form as the "0/N" text set in Initialise.
				m_hInfoList.SetTextForElement( string.Format( "{0}/{1}", m_iPiecesPlaced, m_iPieces ), m_iPiecesRef );
				Rectangle xInfoArea = m_hInfoList.Bounds;
				OnInvalidateArea( xInfoArea );
			}
		}
		
		
		//=======================================================================
		//	Name        : OnButtonToggle()
		//	Description : Event received when a toggle button is clicked
		//=======================================================================
		public override void OnButtonToggle( int iButtonID, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1)]  bool bRaised )
		{
			// Give up
			if ( 0 == iButtonID )
			{
				// Button 0 is the give-up button, the only button this interface creates. It is
				// ignored once the game has ended.
				if ( !m_hGame.Finished && !m_bFailed )
				{
					GiveUp();
				}
			}
		}


		//=======================================================================
		//	Name        : IsFinished()
		//	Description : Polled to see if the game has finished
		//=======================================================================
		public override bool IsFinished()
		{
			// A win ends the game only after the 2000 ms fade and a confirming click in the play
			// area.
			return ( m_hGame.Finished && m_iFailedTimer > 2000 && m_bValidated );
		}


		//=======================================================================
		//	Name        : IsFailed()
		//	Description : Polled to see if the game failed
		//=======================================================================
		public override bool IsFailed()
		{
			// Same conditions as IsFinished, but for a give-up.
			return ( m_bFailed && m_iFailedTimer > 2000 && m_bValidated );
		}


		// Events
		//=======================================================================
		//	Name        : GiveUp
		//	Description : The player has given up on the challenge they are 
		//                meant to be performing.
		//	Notes       : The interface indicates the failure.
		//=======================================================================
		public override void GiveUp()
		{
			// So long as we haven't already finished...
			if ( !m_hGame.Finished && !m_bFailed )
			{
				// Indicate the level of pain to the score system.
				m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
				// Only the first call while the game is running has an effect. It records the
				// give-up as the error score, swaps the status text and starts the failure fade.
				Tiger_Sound_System.PlayOnce( TIGER_SOUND_TYPE.SOUND_PUZZLE_OVER );

				// Show some text that explains how rubbish the player is.
				m_hStatusDisplay.SetTextForElement( Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_LOSE_NOMINOS ), m_iStatusRef );

				// Mark the game as failed.
				m_bFailed = true;
			}
		}


		// Protected Methods.
		//=======================================================================
		//	Name        : MakeTiles()
		//	Description : Privately creates the tiles for the game and stores
		//                the resulting array of tiles.
		//=======================================================================
		protected void MakeTiles()
		{
			Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions();
			if ( hLayoutOptions == null )
			{
				throw( new Tiger_Generic_Exception( "Could not get layout options" ) );
			}

			// Handy
			Random hRand = new Random();

			// Use the colour scheme for the nominoes to work out the number of colours
			int iCount, iNumColours = hLayoutOptions.NominoColours.Length;

			// Allocate space for the pieces.
			m_haxPieces		= new Interface_Element_Moveable_Bitmap[ m_iPieces ];
			m_haiRenderOrder	= new int[ m_iPieces ];

			// Get the area we can generated nominoes in, taking account of the 
			// border that is already added in.
			int iMarginSize = m_hPlayArea.GetMargin();
			Rectangle xPlayAreaClip = m_hPlayArea.Bounds;
			Rectangle xRenderClip = new Rectangle( xPlayAreaClip.Left + iMarginSize, xPlayAreaClip.Top + iMarginSize, 
				xPlayAreaClip.Width  - ( iMarginSize * 2 ), 
				xPlayAreaClip.Height - ( iMarginSize * 2 ) );

			// Generate pieces
			int iCol = 0;
			for ( iCount = 0; iCount < m_iPieces; iCount++ )
			{
				// Create a new bitmap with a transparent background of the correct size.
				Tiger_Nomino_Piece hPiece = m_hGame.GetPiece( iCount );
				int iWidth  = hPiece.SizeX * m_iCellSizeX;
				int iHeight = hPiece.SizeY * m_iCellSizeY;
				// Two pixels larger than the cells, leaving a one-pixel border on each side. The
				// cells are drawn at an offset of 1 to match.
				Bitmap hBitmap = new Bitmap( iWidth + 2, iHeight + 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
				// Alpha 0, so everything outside the filled cells stays transparent.
				Color hBack = Color.FromArgb( 0x00000000 );
				Graphics hGraphics = Graphics.FromImage( hBitmap );
				hGraphics.FillRectangle( new SolidBrush( hBack ), 0, 0, iWidth + 2, iHeight + 2 );

				// Select a suitable colour for the fill so its an alternating mix as you
				// process successive tiles. Then create the filled tiles with an appropriate interior.
				Color hCol = hLayoutOptions.NominoColours[ iCol ];
				// Colours cycle through NominoColours, which must hold at least one entry. With
				// three colours, pieces get 0, 1, 2, 0 and so on.
				iCol = ( iCol + 1 ) % iNumColours;
				Brush hBackBrush = new SolidBrush( hCol );
				Pen hLinePen = new Pen( hLayoutOptions.NominoesEdgeCol );
				// These totals become the centroid of the filled cells' centres, relative to the
				// first cell. For example, a horizontal pair of 40-pixel cells has centres 20 and
				// 60, giving 40.
				int iAveX = 0;
				int iAveY = 0;
				for ( int y = 0; y < hPiece.SizeY; y++ )
				{
					for ( int x = 0; x < hPiece.SizeX; x++ )
					{
						if ( hPiece.GetPiece( x, y ) )
						{
							int iRenderX = ( x * m_iCellSizeX );
							int iRenderY = ( y * m_iCellSizeY );
							hGraphics.FillRectangle( hBackBrush, iRenderX + 1, iRenderY + 1, m_iCellSizeX, m_iCellSizeY );
							iAveX += iRenderX + ( m_iCellSizeX / 2 );
							iAveY += iRenderY + ( m_iCellSizeY / 2 );
						}
					}
				}

				// Then we add in some lines to make the corners look nice and jaggedy
				for ( int y = 0; y < hPiece.SizeY; y++ )
				{
					for ( int x = 0; x < hPiece.SizeX; x++ )
					{
						if ( hPiece.GetPiece( x, y ) )
						{
							int iRenderX = ( x * m_iCellSizeX );
							int iRenderY = ( y * m_iCellSizeY );

							// Neighbour tests go one cell outside the piece. GetPiece must return
							// false there so outer edges get an outline.
							if ( !hPiece.GetPiece( x - 1, y ) )
							{
								hGraphics.DrawLine( hLinePen, iRenderX + 1, iRenderY + 1, iRenderX + 1, iRenderY + m_iCellSizeY );
							}

							if ( !hPiece.GetPiece( x + 1, y ) )
							{
								hGraphics.DrawLine( hLinePen, iRenderX + m_iCellSizeX, iRenderY + 1, iRenderX + m_iCellSizeX, iRenderY + m_iCellSizeY );
							}

							if ( !hPiece.GetPiece( x, y - 1 ) )
							{
								hGraphics.DrawLine( hLinePen, iRenderX + 1, iRenderY + 1, iRenderX + m_iCellSizeX, iRenderY + 1 );
							}

							if ( !hPiece.GetPiece( x, y + 1 ) )
							{
								hGraphics.DrawLine( hLinePen, iRenderX + 1, iRenderY + m_iCellSizeY, iRenderX + m_iCellSizeX, iRenderY + m_iCellSizeY );
							}
						}
					}
				}

				// Work out the average offset pretty easy.
				iAveX = iAveX / hPiece.Order;
				// Order is used as the count of filled cells, so it must be nonzero.
				iAveY = iAveY / hPiece.Order;

				// Get a random initial rotation
				int iRotation = hRand.Next( 0, 4 ) * 90;
				// Next(0, 4) returns 0 to 3, so the rotation is 0, 90, 180 or 270 degrees.
				hPiece.Rotation  = iRotation;

				// Create the object at a random pos and set it up. Ensure that it does not 
				// overlap with the grid. Be careful, the grid cell size is the same as a single 
				// tile.
				int iRandomX = hRand.Next( xRenderClip.Left, xRenderClip.Right  - iWidth );
				// Next's upper bound is exclusive. The piece must be narrower and shorter than the
				// render clip for these ranges to be valid.
				int iRandomY = hRand.Next( xRenderClip.Top,  xRenderClip.Bottom - iHeight );
				m_haxPieces[ iCount ] = new Interface_Element_Moveable_Bitmap( hBitmap, iRandomX, iRandomY, iWidth + 2, iHeight + 2, iAveX, iAveY,
					iRotation, true, true, true, this, iCount );
				m_haiRenderOrder[ iCount ] = iCount;

				// Start the process of nudging the randomly selected position to a 
				// position where the piece does not overlap the main grid.
				int iSizeDelta = 100000000;

				// Store the initial position
				Point xSavedPos = new Point( iRandomX, iRandomY );

				Rectangle xInit             = m_haxPieces[ iCount ].GetBounds();
				// The difference between the piece's position and its bounds, so later positions
				// can be set by bounds.
				int iAdjustX                = m_haxPieces[ iCount ].PosX - xInit.Left;
				int iAdjustY                = m_haxPieces[ iCount ].PosY - xInit.Top;
				Size xSize1                 = m_hGrid.GetSize();
				Size xSize2                 = m_hGrid.GetSize();
				Point xPos1                 = m_hGrid.GetPosition();
				Point xPos2                 = m_hGrid.GetPosition();
				// The grid rectangle, which pieces should avoid overlapping.
				Rectangle xOpt            = new Rectangle( xPos2.X, xPos1.Y, xSize2.Width, xSize1.Height );
				
				const int iTestSize         = 50;
				// Tries 50 random spots and keeps the one whose bounds overlap the grid least. The
				// first trial always wins, because its overlap is below the starting value.
				for ( int iTest = 0; iTest < iTestSize; iTest++ )
				{
					int iX                  = hRand.Next( xRenderClip.Left, xRenderClip.Right - xInit.Width );
					int iY                  = hRand.Next( xRenderClip.Top,  xRenderClip.Bottom - xInit.Height );
					m_haxPieces[ iCount ].SetPosition( iX + iAdjustX, iY + iAdjustY );
					xInit                   = m_haxPieces[ iCount ].GetBounds();

					Rectangle xIntersection = Rectangle.Intersect( xInit, xOpt );
					int iSize               = xIntersection.Width * xIntersection.Height;
					if ( iSize < iSizeDelta )
					{
						iSizeDelta = iSize;
						xSavedPos = new Point( iX + iAdjustX, iY + iAdjustY );
					}
				}

				// Store the best position found
				m_haxPieces[ iCount ].SetPosition( xSavedPos.X, xSavedPos.Y );
			}
		}


		//=======================================================================
		//	Name        : CreateGiveUpButton()
		//	Description : Creates the 'Give Up' button for the game, and positions
		//                it somewhere reasonable.
		//=======================================================================
		protected void CreateGiveUpButton( Graphics hGraphics )
		{
			Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions();
			if ( hLayoutOptions == null )
			{
				throw( new Tiger_Generic_Exception( "Could not get layout options" ) );
			}

			// First we calculate the height of the box to contain the button and its texts. We consider
			// the width to be the same as the width of the helpbox, for now, with margin above and below.
			const int iWidth = 80;
			// 5% of the board width. For example, 960 gives 48.
			int iHeightCopy = m_xBoardRect.Width * 50 / 1000;

			int iMargin = hLayoutOptions.MinMargin;
			Rectangle xHelpRect  = m_hHelpList.Bounds;
			// The box is 3/4 of the help area's height and sits one margin below it.
			int iBoxHeight    = xHelpRect.Height * 3 / 4;
			Rectangle xBoxRect = new Rectangle( xHelpRect.Left, xHelpRect.Bottom + iMargin, xHelpRect.Width, iBoxHeight );
			Color hBoxCol     = hLayoutOptions.BoardColour;
			m_hButtonBox      = new Interface_Element_Box( xBoxRect.Left, xBoxRect.Top, xBoxRect.Width, xBoxRect.Height,
				TIGER_SURROUND_STYLE.TSTYLE_RAISED_2, hBoxCol );

			// Then we put a button into it, with text that indicates the need to give up, and the 
			// reason for doing so.
			int iButtonHeight    = iHeightCopy;
			int iButtonOffsetX   = xBoxRect.Width * 8 / 10;
			int iButtonCenterX   = xBoxRect.Left + xBoxRect.Width / 2;
			int iButtonCenterY   = xBoxRect.Top  + xBoxRect.Height / 2;

			Color hButtonHighCol = hLayoutOptions.ButtonSelectedColour;
			Color hButtonNormCol = hLayoutOptions.ButtonDefaultColour;
			Color hButtonFontCol = hLayoutOptions.BoardFontColour;

			Tiger_Button_Options hButtonOptions = new Tiger_Button_Options( null, Tiger_Text_System.GetText( TIGER_TEXT_TYPE.TEXT_GIVEUP ), 
				hLayoutOptions.ButtonFontName, hButtonFontCol, 8, iButtonHeight, iWidth, false, iButtonCenterX, iButtonCenterY, 
				iButtonOffsetX, iButtonHeight, 0, 18, 0, TIGER_BUTTON_STYLE.TBUTTON_SECOND_HIGHLIGHT, 
				TIGER_BUTTON_STYLE.TBUTTON_SECOND_HIGHLIGHT, TIGER_BUTTON_STYLE.TBUTTON_SECOND_HIGHLIGHT, true, 
				true, false, true, hButtonNormCol, hButtonHighCol );

			m_hGiveUp = new Interface_Element_Button( hButtonOptions, this );
		}
		#endregion Construction/Destruction.


		#region Member Variables.
		// Ptr to our game object for either getting or setting the game data. 
		protected Tiger_Game_Nominoes		m_hGame;
		protected Interface_Element_Box      m_hButtonBox;
		protected Interface_Element_Button   m_hGiveUp;

		// Member variables that record the pieces that make up the nominoes game and 
		// their position in the grid.
		protected Interface_Element_Moveable_Bitmap[]   m_haxPieces;
		protected Interface_Element_Capture_Grid		m_hGrid;

		// Records which space in the grid is being held by a particular bitmap. This
		// is used to get the grid back to a valid state, if a user chose to undo a 
		// particular placement.
		protected int[][]	m_haaiGridRefs;
		/// <summary>
		/// Piece IDs in draw order. The last entry is drawn on top and is tested first for the
		/// mouse.
		/// </summary>
		protected int[]		m_haiRenderOrder;

		// The number of pieces in the puzzle.
		protected int    m_iPieces;

		// The size of the grid, and hence square requirement, used to show the 
		// game state.
		protected int	 m_iSizeX;
		protected int    m_iSizeY;

		// Yet another length record
		protected int    m_iCellSizeX;
		protected int    m_iCellSizeY;

		// How many pieces have been put down by the player, and the 
		// amount of moves made in total.
		protected int    m_iPiecesPlaced;
		protected int    m_iMoves;
		#endregion Member Variables.


		#region Private Classes and Structures.
		// This exists because we have a variable number of objects refered to in 
		// containment form. This is why it does not inherit from a particular type.
		[Serializable]
		private class SaveData_V0
		{
			// Saves a variable number of objects referenced in the base class.
			public bool    m_bButtonBoxExists;
			public bool    m_bGiveUpExists;
			public bool    m_bGridExists;
			public int     m_iNumPieces;

			// Saves the state of the puzzle.
			public int[][]	m_haaiGridRefs;
			public int[]		m_haiRenderOrder;
			public int    m_iPieces;
			public int	 m_iSizeX;
			public int    m_iSizeY;
			public int    m_iCellSizeX;
			public int    m_iCellSizeY;
			public int    m_iPiecesPlaced;
			public int    m_iMoves;
		}
		#endregion Private Classes and Structures.
	}
}
