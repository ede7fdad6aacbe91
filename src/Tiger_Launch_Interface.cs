/*
 * Builds and runs the launch screen: a background box filling the client area, a centred box
 * holding four stacked buttons, and a spinner of 33 cutout images drawn behind them. Initialise
 * lays out every element from the layout options and the display's client rect. Render draws the
 * spinner first, then the boxes, then the buttons, so later elements paint over earlier ones.
 * Mouse and timer input reach the elements only while m_eRequest is TIR_UNKNOWN; a button toggle
 * sets a request, which stops both, and the value is exposed through Request. SaveToStream and
 * LoadFromStream write and read the same sequence of version, flag record, present elements,
 * buttons and end marker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;
using System.Resources;

namespace BrainTrainer
{
	class Tiger_Launch_Interface : Tiger_Interface
	{
		// Protected member data
		protected Interface_Element_Box m_hBox;
		protected Interface_Element_Box m_hButtonBox;
		protected Interface_Element_Spinner m_hSpinner;
		/// <summary>
		/// Filled by Initialise with four buttons whose array index is also the button ID that
		/// OnButtonToggle maps to a request.
		/// </summary>
		protected Interface_Element_Button[] m_haxButtons;

		// Seriasable data
		[Serializable]
		private class SaveData_V0
		{
			/// <summary>
			/// The presence flags and button count tell LoadFromStream which element records follow
			/// and how many buttons to read, in the same order SaveToStream writes them.
			/// </summary>
			public bool m_bBoxExists;
			public bool m_bButtonBoxExists;
			public bool m_bSpinnerExists;
			public int m_iNumButtons;

			public TIGER_INTERFACE_REQUEST m_eRequest;
		}

		// Protected member data
		protected TIGER_INTERFACE_REQUEST m_eRequest;

		// Overidden public virtual methods
		public Tiger_Launch_Interface()
		{
		}

		public override void Initialise(BrainTrainer.Tiger_Game hCurrentGame, BrainTrainer.MainForm hForm, BrainTrainer.DisplayData hDisplay, Graphics hGraphics)
		{
			base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

			Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			
			if ( hOptions == null )
			{
				throw ( new Tiger_Generic_Exception("Could not get game options") );
			}

			if ( hLayout == null )
			{
				throw ( new Tiger_Generic_Exception("Could not get layout options") );
			}

			// TIR_UNKNOWN means no choice has been made yet; HandleMouse and HandleTimer act only
			// in this state.
			m_eRequest = TIGER_INTERFACE_REQUEST.TIR_UNKNOWN;

			int iVMargin = hLayout.MinMargin;
			int iHMargin = hLayout.MinMargin;

			// Insets the client rect by MinMargin on every side; for example, an 800x600 client
			// with margin 10 gives a 780x580 board at (10,10).
			m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iHMargin, hDisplay.ClientRect.Top + iVMargin, hDisplay.ClientRect.Width - ( 2 * iHMargin ), hDisplay.ClientRect.Height - ( 2 * iVMargin ));

			Color color = hLayout.LaunchBackCol;

			m_hBox = new Interface_Element_Box (m_xBoardRect.Left, m_xBoardRect.Top, m_xBoardRect.Width, m_xBoardRect.Height, TIGER_SURROUND_STYLE.TSS_SPACED_OUT, color);

			int iMargin = m_hBox.GetMargin();

			// The interior rect is inset again by the box's own margin; the spinner fills it and
			// HandleTimer repaints it each tick.
			m_xIntRect = new Rectangle (m_xBoardRect.Left + iMargin, m_xBoardRect.Top + iMargin, m_xBoardRect.Width - ( 2 * iMargin ), m_xBoardRect.Height - ( 2 * iMargin ));

			// The button unit is 6.5% of board width. With a board 1000 wide, width is 65,
			// iBStackHeight is 195 and iButtonSpacing is 13. The box height then fits four 65-high
			// buttons, five gaps and two margins: 260 + 65 + 2 * iMargin.
			int width = ( m_xBoardRect.Width * 65 ) / 1000;
			int iBStackHeight = ( ( width * 6 ) / 2 );
			int iButtonSpacing = ( width * 20 ) / 100;
			int iBAreaHeight = ( width * 4 ) + ( iMargin * 2 ) + ( iButtonSpacing * 5 );

			int iBoxWidth = iBStackHeight + ( iMargin * 2 ) + ( iButtonSpacing * 2 );
			int iBoxHeight = iBAreaHeight;

			// Centres the button box in the interior rect on both axes.
			int iBoxPosX = m_xIntRect.Left + ( ( m_xIntRect.Width - iBoxWidth ) / 2 );
			int iBoxPosY = m_xIntRect.Top + ( ( m_xIntRect.Height - iBoxHeight ) / 2 );

			color = hLayout.LaunchButtonCol;

			m_hButtonBox = new Interface_Element_Box (iBoxPosX, iBoxPosY, iBoxWidth, iBoxHeight, TIGER_SURROUND_STYLE.TSS_SPACED_OUT, color);

			Color hDefault = hLayout.ButtonDefaultColour;
			Color hSelect = hLayout.ButtonSelectedColour;

			Color hBoardText = hLayout.BoardFontColour;

			// The same options object serves all four buttons; the loop overwrites its text, ID
			// and position before constructing each one.
			Tiger_Button_Options AO = new Tiger_Button_Options(null, null, hLayout.ButtonFontName, hBoardText, 8, width, 90, false, 0, 0, iBStackHeight, width, 1 , 0x10, 0, TIGER_BUTTON_STYLE.TBS_SPACED, TIGER_BUTTON_STYLE.TBS_SPACED, TIGER_BUTTON_STYLE.TBS_SPACED, true, true, false, true, hDefault, hSelect );

			TIGER_TEXT_TYPE[] aeTypes = new TIGER_TEXT_TYPE[]{ TIGER_TEXT_TYPE.TT_LAUNCH_1, TIGER_TEXT_TYPE.TT_LAUNCH_2, TIGER_TEXT_TYPE.TT_LAUNCH_3, TIGER_TEXT_TYPE.TT_LAUNCH_4 };

			m_haxButtons = new Interface_Element_Button[ 4 ];

			// Every button uses the interior's horizontal centre, so they stand in one column.
			int iStartX = m_xIntRect.Left + ( m_xIntRect.Width / 2 );

			// The first button starts one spacing below the box's inner margin, and each later one
			// is placed width + iButtonSpacing lower.
			int iStartY = iBoxPosY + iMargin + iButtonSpacing;

			// Starts above any real size so the first button's font size replaces it; after the
			// loop it holds the smallest size chosen by Create.
			int iMinFontSize = 10000;

			for ( int i = 0 ; i < 4 ; i++ )
			{
				AO.m_hText = Tiger_Text_System.GetText(aeTypes[i]);
				AO.m_iButtonID = i;
				AO.m_iPosX = iStartX;
				AO.m_iPosY = iStartY;

				m_haxButtons[ i ] = new Interface_Element_Button(AO, this);
				m_haxButtons[ i ].Create(hGraphics);

				if ( m_haxButtons[ i ].FontSize < iMinFontSize )
				{
					iMinFontSize = m_haxButtons[ i ].FontSize;
				}

				iStartY += width + iButtonSpacing;
			}

			// Add tooltips
			m_haxButtons[ 0 ].AddToolTip(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TT_LAUNCH_1TTIP), (uint)(TIGER_ALIGN.CENTER_X | TIGER_ALIGN.MIN_Y), hGraphics);
			m_haxButtons[ 1 ].AddToolTip(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TT_LAUNCH_2TTIP), (uint)(TIGER_ALIGN.CENTER_X | TIGER_ALIGN.MIN_Y), hGraphics);
			m_haxButtons[ 2 ].AddToolTip(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TT_LAUNCH_3TTIP), (uint)(TIGER_ALIGN.CENTER_X | TIGER_ALIGN.MIN_Y), hGraphics);
			m_haxButtons[ 3 ].AddToolTip(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TT_LAUNCH_4TTIP), (uint)(TIGER_ALIGN.CENTER_X | TIGER_ALIGN.MIN_Y), hGraphics);

			// Applies the smallest font size to all four buttons so their labels match.
			for ( int i = 0 ; i < 4 ; i++ )
			{
				m_haxButtons[ i ].SetFontSize(iMinFontSize, hGraphics);
			}

			// Cutout images 0 to 32 are passed to the spinner in index order.
			Image [] _haxImages = new Image[33];

			for ( int i = 0 ; i < 33 ; i++ )
			{
				_haxImages[ i ] = Tiger_Graphics.GetCutoutImage(i);
			}

			m_hSpinner = new Interface_Element_Spinner(m_xIntRect.Left, m_xIntRect.Top, m_xIntRect.Width, m_xIntRect.Height, 15, _haxImages, 30.0f, 60.0f, 2.0f, 5.0f);
		}

		public override void Render(PaintEventArgs hArgs, BrainTrainer.DisplayData hDisplay)
		{
			// Render spinner
			m_hSpinner.Render(hArgs);

			// Render box
			m_hBox.Render(hArgs);

			// Render button box
			m_hButtonBox.Render(hArgs);

			for ( int i = 0 ; i < 4 ; i++ )
			{
				m_haxButtons[ i ].Render(hArgs);
			}
		}

		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
			// Once a request is set, clicks are ignored. The loop stops at the first button that
			// reports it handled the event.
			if ( m_eRequest == TIGER_INTERFACE_REQUEST.TIR_UNKNOWN )
			{
				// See if any button has been pressed
				for ( int i = 0 ; i < 4 ; i ++ )
				{
					if ( m_haxButtons[ i ].HandleMouse(eType, hArgs) )
					{
						return ( true );
					}
				}
			}

			return ( false );
		}

		public override void HandleTimer(int iInterval)
		{
			// After a choice is made, the spinner and buttons stop updating and no further
			// repaints are requested.
			if ( m_eRequest == TIGER_INTERFACE_REQUEST.TIR_UNKNOWN )
			{
				m_hSpinner.HandleTimer(iInterval);

				// Update the buttons
				for ( int i = 0 ; i < 4 ; i ++ )
				{
					m_haxButtons[ i ].HandleTimer(iInterval);
				}

				// Invalidate whole interface
				OnInvalidateArea(m_xIntRect);
			}
		}

		/// <summary>
		/// Base data is written first, then the version, the flag record, the box, the button box,
		/// the spinner, each button and the end marker. A failing element makes the result false
		/// but does not stop the writing, so the rest of the layout is still written.
		/// </summary>
		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			Boolean bRet = base.SaveToStream (hStream, hWriter, hFormatter);

			int iVersion = 0;

			hWriter.Write(iVersion);

			SaveData_V0 hData = new SaveData_V0();
			
			hData.m_bBoxExists = ( m_hBox != null );
			hData.m_bButtonBoxExists = ( m_hButtonBox != null );
			hData.m_bSpinnerExists = ( m_hSpinner != null );
			hData.m_iNumButtons = ( m_haxButtons != null ) ? ( m_haxButtons.Length ) : ( 0 );
			hData.m_eRequest = m_eRequest;

			hFormatter.Serialize(hStream, hData);

			if ( m_hBox != null )
			{
				if ( ! m_hBox.SaveToStream(hStream, hWriter, hFormatter) )
				{
					bRet = false;
				}
			}
			
			if ( m_hButtonBox != null )
			{
				if ( ! m_hButtonBox.SaveToStream(hStream, hWriter, hFormatter) )
				{
					bRet = false;
				}
			}

			if ( m_hSpinner != null )
			{
				if ( ! m_hSpinner.SaveToStream(hStream, hWriter, hFormatter) )
				{
					bRet = false;
				}
			}

			for ( int i = 0 ; i < hData.m_iNumButtons ; i++ )
			{
				if ( ! m_haxButtons[ i ].SaveToStream(hStream, hWriter, hFormatter) )
				{
					bRet = false;
				}
			}

			// LoadFromStream compares against this same constant to detect a misread stream.
			int iEndMarker = 684374720;

			hWriter.Write(iEndMarker);

			return ( bRet );
		}

		/// <summary>
		/// Reads in exactly the order SaveToStream writes. Any failure, including an unsupported
		/// version or a wrong end marker, yields false.
		/// </summary>
		public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			Boolean bRet = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);
			
			int iVersion = hReader.ReadInt32();

			if ( iVersion != 0 )
			{
				bRet = false;
			}
			else
			{
				SaveData_V0 hData = (SaveData_V0) hFormatter.Deserialize(hStream);

				m_eRequest = hData.m_eRequest;

				// Remove all internal data first
				m_hBox = null;
				m_hButtonBox = null;
				m_hSpinner = null;
				m_haxButtons = null;

				// Each saved element is rebuilt with its parameterless constructor and filled from
				// the stream. Clearing the references first keeps elements absent from the save at
				// null.
				if ( hData.m_bBoxExists )
				{
					m_hBox = new Interface_Element_Box();
					
					if ( ! m_hBox.LoadFromStream(this, hStream, hReader, hFormatter) )
					{
						bRet = false;
					}
				}
				
				if ( hData.m_bButtonBoxExists )
				{
					m_hButtonBox = new Interface_Element_Box();
					
					if ( ! m_hButtonBox.LoadFromStream(this, hStream, hReader, hFormatter) )
					{
						bRet = false;
					}
				}

				if ( hData.m_bSpinnerExists )
				{
					m_hSpinner = new Interface_Element_Spinner();
					
					if ( ! m_hSpinner.LoadFromStream(this, hStream, hReader, hFormatter) )
					{
						bRet = false;
					}
				}

				// A saved count of zero leaves m_haxButtons null.
				if ( hData.m_iNumButtons > 0 )
				{
					m_haxButtons = new Interface_Element_Button[hData.m_iNumButtons];

					for ( int i = 0 ; i < hData.m_iNumButtons ; i++ )
					{
						m_haxButtons[ i ] = new Interface_Element_Button();
					
						if ( ! m_haxButtons[ i ].LoadFromStream(this, hStream, hReader, hFormatter) )
						{
							bRet = false;
						}
					}
				}
			}

			int iEndMarker = hReader.ReadInt32();

			if ( iEndMarker != 684374720 )
			{
				bRet = false;
			}

			return ( bRet );
		}

		/// <summary>
		/// Asks the form to repaint only the given area.
		/// </summary>
		public override void OnInvalidateArea(Rectangle xArea)
		{
			m_hForm.Invalidate(xArea);
		}

		/// <summary>
		/// Maps button IDs 0 to 3 to play, time, stats and top options requests. bRaised is not
		/// used, and any other ID leaves the request unchanged.
		/// </summary>
		public override void OnButtonToggle(int iButtonID, Boolean bRaised)
		{
			switch ( iButtonID )
			{
			case 0:
				m_eRequest = TIGER_INTERFACE_REQUEST.TIR_PLAY;
				break;

			case 1:
				m_eRequest = TIGER_INTERFACE_REQUEST.TIR_TIME;
				break;

			case 2:
				m_eRequest = TIGER_INTERFACE_REQUEST.TIR_STATS;
				break;

			case 3:
				m_eRequest = TIGER_INTERFACE_REQUEST.TIR_OPTIONS_TOP;
				break;

			}
		}

		// Public methods
		public TIGER_INTERFACE_REQUEST Request
		{
			get
			{
				return ( m_eRequest );
			}

			// Setting TIR_UNKNOWN re-enables mouse and timer handling.
			set
			{
				m_eRequest = value;
			}
		}

		/// <summary>
		/// Does nothing on this screen.
		/// </summary>
		public override void GiveUp()
		{
		}
	}
}
