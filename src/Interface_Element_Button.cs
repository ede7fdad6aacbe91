/*
 * Implements a screen button that draws itself, reacts to the mouse, and saves and restores its
 * state in a versioned binary format. The owning interface's handlers are subscribed to three
 * events, and the button raises those events to request repaints and to report toggles and
 * captures. Render calls Create on first use, which sizes the button and builds its text element.
 * HandleMouse and HandleTimer change the shared hover and press state that Render reads.
 * SaveToStream and LoadFromStream must read and write the same sequence: header object, images,
 * child elements, then an end marker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
	internal class Interface_Element_Button : Interface_Element
	{
		/// <summary>
		/// Header object for save format version 2. It adds the tool-tip flag, the tool-tip timer
		/// and the count of style images that follow. The formatter restores it by type, so the
		/// loader must cast to this exact class.
		/// </summary>
		[Serializable()]
		private class SaveData_V1
		{
			public bool m_bOptionsExists;
			public bool m_bTextExists;
			public bool m_bToolTipExists;
			public int m_iPosX;
			public int m_iPosY;
			public bool m_bCreated;
			public bool m_bCaptured;
			public bool m_bRaised;
			public bool m_bEnabled;
			public bool m_bMoveable;
			public bool m_bAutoRaise;
			public int m_iAutoRaiseTimer;
			public int m_iToolTipTimer;
			public int m_iNumStyles;
		};

		/// <summary>
		/// Header object for save versions 0 and 1. It has no tool-tip data and no style-image
		/// count. Version 1 streams always carry three style images after it.
		/// </summary>
		[Serializable()]
		private class SaveData_V0
		{
			public bool m_bTextExists;
			public bool m_bOptionsExists;
			public int m_iPosX;
			public int m_iPosY;
			public bool m_bCreated;
			public bool m_bCaptured;
			public bool m_bRaised;
			public bool m_bEnabled;
			public bool m_bMoveable;
			public bool m_bAutoRaise;
			public int m_iAutoRaiseTimer;
		};

		//Object parameters
		protected System.Drawing.Image m_hBitmap;
		/// <summary>
		/// Pre-built images for each button state, indexed by m_iStyle. When this is non-null,
		/// Render draws the matching image instead of a fill colour and border.
		/// </summary>
		protected System.Drawing.Image [] m_haxStyles;
		protected Interface_Element_Text m_hText;
		protected Tiger_Button_Options m_hOptions;
		protected Interface_Element_Tool_Tip m_hToolTip;

		//Stored data
		protected int m_iPosX, m_iPosY;
		/// <summary>
		/// Index into m_haxStyles. HandleMouse sets it to 0 when the pointer is off the button, 1
		/// while the pointer hovers over a raised button, and 2 after a click. HandleTimer shows
		/// the tool tip only while it is 1.
		/// </summary>
		protected int m_iStyle;

		//Transitory data
		protected bool m_bCreated;
		protected bool m_bCaptured;
		protected bool m_bRaised;
		protected bool m_bEnabled;
		protected bool m_bMoveable;
		protected bool m_bAutoRaise;
		/// <summary>
		/// -1 when idle. It is set to 150 when an auto-raise button is pressed and reset to -1 when
		/// the button is released.
		/// </summary>
		protected int m_iAutoRaiseTimer;
		/// <summary>
		/// Accumulated hover time, in HandleTimer's interval units, used to delay showing the tool
		/// tip.
		/// </summary>
		protected int m_iToolTipTimer;

		//Events
		protected event Tiger_Invalidate_Area m_heInvalidateAreaEvent;
		protected event Tiger_Button_Toggle m_heButtonToggleEvent;
		protected event Tiger_Notify_Capture m_heNotifyCaptureEvent;

		/// <summary>
		/// Builds a live button from options and wires it to hInterface. Position and flags come
		/// from hOptions, and m_iToolTipTimer keeps its default of zero.
		/// </summary>
		public Interface_Element_Button ( Tiger_Button_Options hOptions, Tiger_Interface hInterface )
		{
			m_hBitmap = null;
			m_hText = null;
			m_iPosX = hOptions.m_iPosX;
			m_iPosY = hOptions.m_iPosY;
			m_bCreated = false;
			m_bCaptured = false;
			m_bRaised = hOptions.m_bRaised;
			m_bEnabled = true;
			m_bMoveable = hOptions.m_bMoveable;
			m_bAutoRaise = hOptions.m_bAutoRaise;
			m_iAutoRaiseTimer = -1;

			// The options are copied into a fresh object. Later changes, such as Create resizing
			// the button, then affect only this copy and not the caller's options.
			m_hOptions = new Tiger_Button_Options();
			m_hOptions.op_Assign ( hOptions );

			m_hBitmap = m_hOptions.m_hBackground;

			m_haxStyles = null;
			// Only a disabled-3D raised style gets pre-built state images, sized to the button
			// from the layout colours. It starts at image 0. Missing layout options are fatal
			// here.
			if ( m_hOptions.m_eRaised == TIGER_BUTTON_STYLE.TBS_3DBUTTONDISABLED )
			{
				m_iStyle = 0;

				Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions ();
				if ( hLayoutOptions == null )
				{
					throw new Tiger_Generic_Exception ( "Layout options invalid" );
				}

				Color xHighlight, xStandard, xDark, xDark3D;
				xDark3D = hLayoutOptions.Colour3DDark;
				xDark = hLayoutOptions.ButtonColourDark;
				xStandard = hLayoutOptions.ButtonColourStandard;
				xHighlight = hLayoutOptions.ButtonColourHighlight;
				m_haxStyles = Tiger_Graphics.MakeButtonBitmaps ( m_hOptions.m_iSizeX, m_hOptions.m_iSizeY, xHighlight, xStandard, xDark, xDark3D );
			}

			// The same three subscriptions are made in LoadFromStream, because a button built with
			// the default constructor is wired up only when it is loaded.
			m_heInvalidateAreaEvent += new Tiger_Invalidate_Area ( hInterface.OnInvalidateArea );
			m_heButtonToggleEvent += new Tiger_Button_Toggle ( hInterface.OnButtonToggle );
			m_heNotifyCaptureEvent += new Tiger_Notify_Capture ( hInterface.OnNotifyCapture );
		}

		/// <summary>
		/// Creates an empty button that is filled in only by LoadFromStream.
		/// </summary>
		public Interface_Element_Button ()
		{
		}

/// <summary>
/// Writes the button as version 2. The layout is: the version int, a SaveData_V1 object, the
/// background image handle, each style image handle, then options, text and tool tip, each only if
/// present, and finally the end marker. Child-element failures are reported in the return value,
/// but writing continues so the marker is still written.
/// </summary>
public override bool SaveToStream ( Stream hStream, BinaryWriter hWriter, IFormatter hFormatter )
{
	//Constants
	const int TIGER_BUTTON_VERSION = 2;
	const int TIGER_BUTTON_MARKER = 0x1100E460;

	bool bOk = true;

	// The version is written raw, ahead of the formatter data, so LoadFromStream can choose which
	// header class to cast to.
	hWriter.Write ( TIGER_BUTTON_VERSION );

	SaveData_V1 hSaveData;
	hSaveData = new SaveData_V1 ();
	hSaveData.m_bAutoRaise = m_bAutoRaise;
	hSaveData.m_bCaptured = m_bCaptured;
	hSaveData.m_bCreated = m_bCreated;
	hSaveData.m_bEnabled = m_bEnabled;
	hSaveData.m_bMoveable = m_bMoveable;
	// The presence flags tell the loader which child elements follow. Without them it could not
	// tell where each element's data begins.
	hSaveData.m_bOptionsExists = ( m_hOptions != null );
	hSaveData.m_bRaised = m_bRaised;
	hSaveData.m_bTextExists = ( m_hText != null );
	hSaveData.m_bToolTipExists = ( m_hToolTip != null );
	hSaveData.m_iAutoRaiseTimer = m_iAutoRaiseTimer;
	if ( m_haxStyles != null )
	{
		hSaveData.m_iNumStyles = m_haxStyles.Length;
	}
	else
	{
		hSaveData.m_iNumStyles = 0;
	}
	hSaveData.m_iToolTipTimer = m_iToolTipTimer;
	hSaveData.m_iPosX = m_iPosX;
	hSaveData.m_iPosY = m_iPosY;
	// m_iStyle is not part of the header, so a loaded button keeps whatever value its constructor
	// left.
	hFormatter.Serialize ( hStream, hSaveData );

	// The loop count comes from the header just written, so the number of handles written here
	// matches what version-2 loading reads back.
	Tiger_Handle_Saver.Instance.SaveSerializableHandle ( m_hBitmap, hStream, hWriter, hFormatter );
	for ( int i = 0; i < hSaveData.m_iNumStyles; i++ )
	{
		Tiger_Handle_Saver.Instance.SaveSerializableHandle ( m_haxStyles [ i ], hStream, hWriter, hFormatter );
	}

	//Options
	if ( m_hOptions != null )
	{
		if ( !m_hOptions.SaveToStream ( hStream, hWriter, hFormatter ) ) bOk = false;
	}

	//Text display
	if ( m_hText != null )
	{
		if ( !m_hText.SaveToStream ( hStream, hWriter, hFormatter ) ) bOk = false;
	}

	//Tool Tip display
	if ( m_hToolTip != null )
	{
		if ( !m_hToolTip.SaveToStream ( hStream, hWriter, hFormatter ) ) bOk = false;
	}
	
	// The trailing marker lets LoadFromStream detect a misaligned stream. Its value must match the
	// constant checked there.
	hWriter.Write ( TIGER_BUTTON_MARKER );

	return bOk;
}

		/// <summary>
		/// Restores state written by any of the three known versions. Each branch reads its header,
		/// then the image handles, then options and text, and, in version 2 only, the tool tip. The
		/// order in each branch matches the write order of that version. Returns false if the
		/// version is unknown, a child fails to load, or the end marker does not match.
		/// </summary>
		public override bool LoadFromStream ( Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter )
		{
			bool bOk = true;

			int iVersion = hReader.ReadInt32 ();

			// Versions 0 and 1 share a header type. They differ only in that version 1 is followed
			// by exactly three style images.
			switch ( iVersion )
			{		
				// Version 0
				case 0:
				{
					SaveData_V0 hSaveData;
					hSaveData = (SaveData_V0)hFormatter.Deserialize ( hStream );

					m_bAutoRaise	= hSaveData.m_bAutoRaise;
					m_bCaptured		= hSaveData.m_bCaptured;
					m_bCreated		= hSaveData.m_bCreated;
					m_bEnabled		= hSaveData.m_bEnabled;
					m_bMoveable		= hSaveData.m_bMoveable;
					m_bRaised		= hSaveData.m_bRaised;
					m_iAutoRaiseTimer = hSaveData.m_iAutoRaiseTimer;
					m_iPosX			= hSaveData.m_iPosX;
					m_iPosY			= hSaveData.m_iPosY;
					// Version 0 streams carry no style images, so this button loads without
					// pre-built images and draws with fill colours and borders.
					m_hBitmap		= (System.Drawing.Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle ( hStream, hReader, hFormatter );
					m_haxStyles		= null;
					m_hOptions		= null;
					m_hText			= null;
			
					if ( hSaveData.m_bOptionsExists )
					{
						m_hOptions = new Tiger_Button_Options ();
						if ( !m_hOptions.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
					if ( hSaveData.m_bTextExists )
					{
						m_hText = new Interface_Element_Text ();
						if ( !m_hText.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
				}
				break;

				// Version 1
				case 1:
				{
					SaveData_V0 hSaveData;
					hSaveData = (SaveData_V0)hFormatter.Deserialize ( hStream );

					m_bAutoRaise	= hSaveData.m_bAutoRaise;
					m_bCaptured		= hSaveData.m_bCaptured;
					m_bCreated		= hSaveData.m_bCreated;
					m_bEnabled		= hSaveData.m_bEnabled;
					m_bMoveable		= hSaveData.m_bMoveable;
					m_bRaised		= hSaveData.m_bRaised;
					m_iAutoRaiseTimer = hSaveData.m_iAutoRaiseTimer;
					m_iPosX			= hSaveData.m_iPosX;
					m_iPosY			= hSaveData.m_iPosY;
					m_hBitmap		= (System.Drawing.Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle ( hStream, hReader, hFormatter );
					// The count of three is fixed by the version-1 format, because the header does
					// not record it.
					m_haxStyles		= new System.Drawing.Image [ 3 ];
					for ( int i = 0; i < 3; i++ )
					{
						m_haxStyles [ i ] = (System.Drawing.Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle ( hStream, hReader, hFormatter );
					}
					m_hOptions		= null;
					m_hText			= null;
					m_hToolTip		= null;
			
					if ( hSaveData.m_bOptionsExists )
					{
						m_hOptions = new Tiger_Button_Options ();
						if ( !m_hOptions.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
					if ( hSaveData.m_bTextExists )
					{
						m_hText = new Interface_Element_Text ();
						if ( !m_hText.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
				}
				break;

				// Version 2
				case 2:
				{
					SaveData_V1 hSaveData;
					hSaveData = (SaveData_V1)hFormatter.Deserialize ( hStream );

					m_bAutoRaise	= hSaveData.m_bAutoRaise;
					m_bCaptured		= hSaveData.m_bCaptured;
					m_bCreated		= hSaveData.m_bCreated;
					m_bEnabled		= hSaveData.m_bEnabled;
					m_bMoveable		= hSaveData.m_bMoveable;
					m_bRaised		= hSaveData.m_bRaised;
					m_iAutoRaiseTimer = hSaveData.m_iAutoRaiseTimer;
					m_iToolTipTimer = hSaveData.m_iToolTipTimer;
					m_iPosX			= hSaveData.m_iPosX;
					m_iPosY			= hSaveData.m_iPosY;
					m_hBitmap		= (System.Drawing.Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle ( hStream, hReader, hFormatter );
					m_haxStyles		= null;
					m_hOptions		= null;
					m_hText			= null;
					m_hToolTip		= null;
					
					// A count of zero means no images were saved. m_haxStyles stays null and the
					// button uses colour-and-border rendering.
					if ( hSaveData.m_iNumStyles != 0 )
					{
						m_haxStyles		= new System.Drawing.Image [ hSaveData.m_iNumStyles ];
						for ( int i = 0; i < hSaveData.m_iNumStyles; i++ )
						{
							m_haxStyles [ i ] = (System.Drawing.Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle ( hStream, hReader, hFormatter );
						}
					}

					if ( hSaveData.m_bOptionsExists )
					{
						m_hOptions = new Tiger_Button_Options ();
						if ( !m_hOptions.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
					if ( hSaveData.m_bTextExists )
					{
						m_hText = new Interface_Element_Text ();
						if ( !m_hText.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
					if ( hSaveData.m_bToolTipExists )
					{
						m_hToolTip = new Interface_Element_Tool_Tip ();
						if ( !m_hToolTip.LoadFromStream ( hInterface, hStream, hReader, hFormatter ) ) bOk = false;
					}
				}
				break;

				// An unknown version leaves the fields unread. The events are still wired and the
				// marker is still read below.
				default:
					bOk = false;
					break;
			}

			// Subscriptions are added on every load. Loading the same object twice would therefore
			// call each handler twice per event.
			m_heInvalidateAreaEvent += new Tiger_Invalidate_Area ( hInterface.OnInvalidateArea );
			m_heButtonToggleEvent += new Tiger_Button_Toggle ( hInterface.OnButtonToggle );
			m_heNotifyCaptureEvent += new Tiger_Notify_Capture ( hInterface.OnNotifyCapture );

			// This marker value must equal TIGER_BUTTON_MARKER in SaveToStream.
			int iMarker = hReader.ReadInt32 ();

			if ( iMarker != 0x1100E460 ) bOk = false;

			return bOk;
		}

		/// <summary>
		/// Builds a standard tool tip placed relative to the button's current bounds. It replaces
		/// any existing tool tip.
		/// </summary>
		public void AddToolTip ( string hText, uint uAlign, Graphics hGraphics )
		{
			Rectangle xRect = Bounds;
			m_hToolTip = Interface_Element_Tool_Tip.CreateStandardToolTip ( hText, xRect, uAlign, hGraphics );
		}

		/// <summary>
		/// Draws the button: background, image, text, border and tool tip, in that order.
		/// </summary>
		public override void Render ( PaintEventArgs hArgs )
		{
			// Create runs on the first render, because sizing needs a Graphics to measure text. It
			// sets m_bCreated, so it runs only once.
			if ( !m_bCreated )
			{
				Create ( hArgs.Graphics );
			}

			// A disabled button draws nothing, not even a greyed state.
			if ( !m_bEnabled )
			{
				return;
			}

			int iPosX = GetPosX ();
			int iPosY = GetPosY ();

			// Priority is captured, then raised, then lowered. The same priority picks the border
			// drawn below.
			TIGER_BUTTON_STYLE eStyle;
			if ( m_bCaptured )
			{
				eStyle = m_hOptions.m_eCaptured;
			}
			else
			{
				if ( m_bRaised )
				{
					eStyle = m_hOptions.m_eRaised;
				}
				else
				{
					eStyle = m_hOptions.m_eLowered;
				}
			}

			// The inner area is shrunk by the border on every side. For example, a 100x40 button
			// at (10,20) with a 2-pixel border fills a 96x36 area at (12,22).
			int iSize = CalculateBorderSize ( eStyle );

			int iSizeX, iSizeY, iPosXInner, iPosYInner;
			iPosXInner = iPosX + iSize;
			iPosYInner = iPosY + iSize;
			iSizeX = m_hOptions.m_iSizeX - iSize * 2;
			iSizeY = m_hOptions.m_iSizeY - iSize * 2;
			
			// The clip is saved here and restored after the border is drawn, so child rendering
			// cannot leave a narrowed clip for the rest of the paint.
			Region oOldClip = hArgs.Graphics.Clip;

			// Pre-built images are drawn unscaled at the inner corner and replace the fill colour
			// and background bitmap entirely.
			if ( m_haxStyles != null )
			{
				hArgs.Graphics.DrawImageUnscaled ( m_haxStyles [ m_iStyle ], iPosXInner, iPosYInner );
			}
			else
			{
				Color xColour;
				if ( m_bRaised )
				{
					xColour = m_hOptions.m_xColourRaised;
				}
				else
				{
					xColour = m_hOptions.m_xColourLowered;
				}

				// The background bitmap is stretched over the fill to the inner size.
				hArgs.Graphics.FillRectangle ( new SolidBrush ( xColour ), iPosXInner, iPosYInner, iSizeX, iSizeY );
			
				if ( m_hBitmap != null )
				{
					hArgs.Graphics.DrawImage ( m_hBitmap, iPosXInner, iPosYInner, iSizeX, iSizeY ); 
				}
			}

			if ( m_hText != null )
			{
				m_hText.Render ( hArgs );
			}

			// Borders are drawn only in colour mode, because the pre-built images already include
			// their own edges.
			if ( m_haxStyles == null )
			{
				if ( m_bCaptured )
				{
					RenderBorder ( hArgs.Graphics, m_hOptions.m_eCaptured, iPosX, iPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY );
				}
				else if ( m_bRaised )
				{
					RenderBorder ( hArgs.Graphics, m_hOptions.m_eRaised, iPosX, iPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY );
				}
				else
				{
					RenderBorder ( hArgs.Graphics, m_hOptions.m_eLowered, iPosX, iPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY );
				}
			}
			
			hArgs.Graphics.Clip = oOldClip;
					
			// The tool tip is drawn last, after the clip is restored, so it appears above the
			// button and outside its bounds.
			if ( ( m_hToolTip != null ) && ( m_hToolTip.Enabled ) )
			{
				m_hToolTip.Render ( hArgs );
			}
		}

		/// <summary>
		/// Returns true when this button has consumed the event. The checks run in a fixed order:
		/// hover-style change, drag/capture, click toggle, then auto-raise release. An earlier
		/// match returns before the later checks run.
		/// </summary>
		public override bool HandleMouse ( MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs )
		{
			bool bLeftButtonDown = ( hArgs.Button == MouseButtons.Left ) ? true : false;

			if ( !m_bEnabled )
			{
				return false;
			}

			// The hit test uses the drawn top-left from GetPosX and GetPosY, not the stored
			// anchor.
			bool bMouseOn = new Rectangle ( GetPosX (), GetPosY (), m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ).Contains ( hArgs.X, hArgs.Y );

			//first check for tool tip help
			if ( m_haxStyles != null )
			{
				if ( bMouseOn )
				{
					// The pointer has entered a raised button that has pre-built images. The
					// button switches to the hover image and returns false, so the event stays
					// unconsumed and other elements can still see it.
					if ( ( m_iStyle == 0 ) && ( eType != MOUSE_EVENT_TYPE.MET_DOWN ) && ( m_bRaised ) )
					{
						m_iStyle = 1;
						RaiseInvalidateArea ( Bounds );

						return false;
					}
				}
				else
				{
					// The pointer is off the button, so the hover image is dropped. Style 2 is
					// also reset here once the pointer leaves.
					if ( ( eType != MOUSE_EVENT_TYPE.MET_DOWN ) && ( m_bRaised ) && ( m_iStyle != 0 ) )
					{
						m_iStyle = 0;
						RaiseInvalidateArea ( Bounds );

						return false;
					}
				}
			}

			// Dragging starts with a left press on a moveable button and continues on every event
			// while captured, whatever the pointer position.
			if ( m_bCaptured || ( m_bMoveable && ( eType == MOUSE_EVENT_TYPE.MET_DOWN ) && ( !m_bCaptured ) && bMouseOn && bLeftButtonDown ) )
			{
				int iOldPosX = GetPosX ();
				int iOldPosY = GetPosY ();

				// The anchor is set so the button is centred on the cursor for any single
				// horizontal alignment flag. For example, with width 80 and X 200: left alignment
				// stores 160, centre stores 200 and right stores 240. Each of these gives a drawn
				// left edge of 160.
				if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_RIGHT ) != 0 )
				{
					m_iPosX = hArgs.X + m_hOptions.m_iSizeX / 2;
				}
				else if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_CENTRE ) != 0 )
				{
					m_iPosX = hArgs.X;
				}
				else
				{
					m_iPosX = hArgs.X - m_hOptions.m_iSizeX / 2;
				}

				if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_DOWN ) != 0 )
				{
					m_iPosY = hArgs.Y + m_hOptions.m_iSizeY / 2;
				}
				else if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_CENTRE_VERTICAL ) != 0 )
				{
					m_iPosY = hArgs.Y;
				}
				else
				{
					m_iPosY = hArgs.Y - m_hOptions.m_iSizeY / 2;
				}

				// The text is moved to the cursor, which is the button's centre after the move
				// above.
				if ( m_hText != null )
				{
					m_hText.SetPosition ( hArgs.X, hArgs.Y );
				}

				int iNewPosX = GetPosX ();
				int iNewPosY = GetPosY ();

				// Both the old and the new rectangles are repainted, so no trail is left behind.
				if ( ( iOldPosX != iNewPosX ) || ( iOldPosY != iNewPosY ) ) 
				{
					RaiseInvalidateArea ( new Rectangle ( iOldPosX, iOldPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );
					RaiseInvalidateArea ( new Rectangle ( iNewPosX, iNewPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );
				}
			
				// A second left press while captured drops the button. Moves while captured fall
				// through both branches and only reposition it.
				if ( ( eType == MOUSE_EVENT_TYPE.MET_DOWN ) && ( bLeftButtonDown ) && ( m_bCaptured ) )
				{
					Tiger_Sound_System.PlayOnce ( TIGER_SOUND_TYPE.TST_RELEASE );
					m_bCaptured = false;
					RaiseNotifyCapture ( m_hOptions.m_iButtonID, m_bCaptured );
					RaiseInvalidateArea ( new Rectangle ( iNewPosX, iNewPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );
				}
				else if ( !m_bCaptured )
				{
					// This is reached only on the pressing event that started the drag, so a press
					// picks the button up.
					Tiger_Sound_System.PlayOnce ( TIGER_SOUND_TYPE.TST_SELECT );
					m_bCaptured = true;
					RaiseNotifyCapture ( m_hOptions.m_iButtonID, m_bCaptured );
					RaiseInvalidateArea ( new Rectangle ( iNewPosX, iNewPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );
				}
				return true;
			}
			else
			{
				// Non-auto-raise buttons toggle on each press. Auto-raise buttons press down only
				// when raised, and the release is handled below.
				if ( m_hOptions.m_bClickable )
				{
					if ( ( !m_bAutoRaise ) || ( m_bRaised == true ) ) 
					{
						if ( ( eType == MOUSE_EVENT_TYPE.MET_DOWN ) && ( bLeftButtonDown ) && ( bMouseOn ) )
						{
							m_bRaised = !m_bRaised;	
							m_iStyle = 2;
							Tiger_Sound_System.PlayOnce ( TIGER_SOUND_TYPE.TST_CLICK );

							// An auto-raise press repaints but defers the toggle event until the
							// mouse is released over the button.
							if ( m_bAutoRaise )
							{
								m_iAutoRaiseTimer = 150;
								RaiseInvalidateArea ( Bounds );
							}
							else
							{
								RaiseButtonToggle ( m_hOptions.m_iButtonID, m_bRaised );
								RaiseInvalidateArea ( Bounds );
							}
							return true;
						}
						// A clickable button that is not pressed here consumes nothing. This also
						// skips the auto-raise block below, which needs the button to be lowered.
						return false;
					}
				}

				// A lowered auto-raise button springs back on a left-button release.
				if ( ( m_bAutoRaise ) && ( !m_bRaised ) )
				{
					// A release over the button completes the click and reports it as a toggle
					// with false.
					if ( ( eType == MOUSE_EVENT_TYPE.MET_UP ) && ( bLeftButtonDown ) && ( bMouseOn ) )
					{
						m_bRaised = true;
						m_iAutoRaiseTimer = -1;
						
						m_iStyle = 0;
						RaiseButtonToggle ( m_hOptions.m_iButtonID, false );
						
						RaiseInvalidateArea ( Bounds );
						return true;
					}
					else if ( ( eType == MOUSE_EVENT_TYPE.MET_UP ) && ( bLeftButtonDown ) && ( !bMouseOn ) )
					{
						// A release away from the button cancels the click: it springs back
						// without a toggle event.
						m_bRaised = true;
						m_iStyle = 0;
						
						RaiseInvalidateArea ( Bounds );
						return true;
					}
				}
			}

			return false;
		}

		public override Size GetSize ()
		{
			return new Size ( m_hOptions.m_iSizeX, m_hOptions.m_iSizeY );
		}

		public override Point GetPosition ()
		{
			return new Point ( GetPosX (), GetPosY () );
		}

		/// <summary>
		/// Size is controlled only through the options, via Create and SetFontSize, so this does
		/// nothing.
		/// </summary>
		public override void SetSize ( int iX, int iY )
		{
		}

		/// <summary>
		/// iX and iY give the new drawn top-left. The anchor keeps its offset from the top-left, so
		/// alignment is preserved. For example, centre alignment, width 80 and anchor 100 give a
		/// left edge of 60 and an offset of 40. SetPosition(10, y) then stores 50, which draws at
		/// 10.
		/// </summary>
		public override void SetPosition ( int iX, int iY )
		{
			int iOldPosX = GetPosX ();
			int iOldPosY = GetPosY ();

			int iOldCentreX = m_iPosX - iOldPosX;
			int iOldCentreY = m_iPosY - iOldPosY;

			if ( m_hText != null )
			{
				m_hText.SetPosition ( iX + m_hOptions.m_iSizeX / 2, iY + m_hOptions.m_iSizeY / 2 );
			}

			RaiseInvalidateArea ( new Rectangle ( iOldPosX, iOldPosY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );

			m_iPosX = iX + iOldCentreX;
			m_iPosY = iY + iOldCentreY;

			RaiseInvalidateArea ( new Rectangle ( iX, iY, m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );
		}

		/// <summary>
		/// Advances the tool-tip delay by iInterval while the hover style is active, and hides the
		/// tool tip once hovering ends.
		/// </summary>
		public void HandleTimer ( int iInterval )
		{
			if ( m_hToolTip != null )
			{
				if ( m_iStyle == 1 )
				{
					int iOldTime = m_iToolTipTimer;
					m_iToolTipTimer += iInterval;
					// The threshold is checked as a crossing, so the tool tip is enabled and
					// repainted once, not on every tick past 800.
					if ( ( iOldTime < 800 ) && ( m_iToolTipTimer >= 800 ) )
					{
						m_hToolTip.Enabled = true;
						RaiseInvalidateArea ( m_hToolTip.Bounds );
					}
				}
				else
				{
					// The timer is cleared only when a visible tool tip is hidden.
					if ( m_hToolTip.Enabled )
					{
						m_iToolTipTimer = 0;
						m_hToolTip.Enabled = false;
						RaiseInvalidateArea ( m_hToolTip.Bounds );
					}
				}
			}
		}

		/// <summary>
		/// Restores position and state flags from the stored options and recentres the text on the
		/// restored bounds. m_iStyle and m_bCreated are left unchanged.
		/// </summary>
		public void ResetFromOptions ()
		{
			m_iPosX = m_hOptions.m_iPosX;
			m_iPosY = m_hOptions.m_iPosY;
			
			int iPosX = GetPosX ();
			int iPosY = GetPosY ();

			if ( m_hText != null )
			{
				m_hText.SetPosition ( iPosX + m_hOptions.m_iSizeX / 2, iPosY + m_hOptions.m_iSizeY / 2 );
			}

			m_bCaptured = false;
			m_bRaised = m_hOptions.m_bRaised;
			m_bEnabled = true;
			m_bMoveable = m_hOptions.m_bMoveable;
			m_bAutoRaise = m_hOptions.m_bAutoRaise;
			m_iAutoRaiseTimer = -1;
		}

		/// <summary>
		/// Releases a capture without a mouse event and notifies the interface. It does nothing if
		/// the button is not captured.
		/// </summary>
		public void UnCapture ()
		{
			if ( m_bCaptured )
			{
				m_bCaptured = false;
				RaiseNotifyCapture ( m_hOptions.m_iButtonID, m_bCaptured );
				RaiseInvalidateArea ( new Rectangle ( GetPosX (), GetPosY (), m_hOptions.m_iSizeX, m_hOptions.m_iSizeY ) );
			}
		}

		/// <summary>
		/// Returns the space a button built from hOptions needs, or 0x0 for null options.
		/// </summary>
		public static Size MeasureSpace ( Tiger_Button_Options hOptions, Graphics hGraphics )
		{
			if ( hOptions == null )
			{
				return new Size ( 0, 0 );
			}

			if ( ( hOptions.m_bSizeButtonToFit ) && ( hOptions.m_hText != null ) )
			{
				int iMaxBorderSpace = CalculateMaxBorderSpace ( hOptions );
				// In this block, iFontSize holds the total padding: the border and margin, twice
				// each. For example, text 60x20 at 75 percent with border 2 and margin 3 gives a
				// padding of 10 and a size of 60*100/75+10 = 90 by 20*100/75+10 = 36.
				int iFontSize = iMaxBorderSpace * 2 + hOptions.m_iMargin * 2;

				Size xTextSize = Interface_Element_Text.MeasureSpace ( hOptions.m_hText, hOptions.m_hFontName, hOptions.m_iFontSize, hGraphics );
				Size xSize = new Size ( xTextSize.Width * 100 / hOptions.m_iFontSizePercent + iFontSize, xTextSize.Height * 100 / hOptions.m_iFontSizePercent + iFontSize );

				return ( xSize );
			}
			else
			{
				// Without size-to-fit, or with no text, the configured size is returned unchanged.
				Size xSize = new Size ( hOptions.m_iSizeX, hOptions.m_iSizeY );
				return xSize;
			}
		}

		public bool Captured
		{
			get
			{
				return m_bCaptured;
			}
		}

		/// <summary>
		/// Drawn rectangle after alignment is applied. It is recomputed on each read, so it follows
		/// moves and resizes.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				Rectangle xRet = new Rectangle ( GetPosX (), GetPosY (), m_hOptions.m_iSizeX, m_hOptions.m_iSizeY );
				return xRet;
			}
		}

		public Tiger_Button_Options Options
		{
			get
			{
				return m_hOptions;
			}
		}

		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
			set
			{
				m_bEnabled = value;
			}
		}

		public bool Raised
		{
			get
			{
				return m_bRaised;
			}
			set
			{
				m_bRaised = value;
			}
		}

		public bool Moveable
		{
			get
			{
				return m_bMoveable;
			}
			set
			{
				m_bMoveable = value;
			}
		}

		/// <summary>
		/// Reports 0 until Create or SetFontSize has built the text element.
		/// </summary>
		public int FontSize
		{
			get
			{
				if ( m_hText != null )
				{
					return m_hText.FontSize;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Rebuilds the text at an explicit font size, skipping the fitting search in Create. It
		/// marks the button as created, so Render will not rerun Create and undo the choice.
		/// </summary>
		public void SetFontSize ( int iValue, Graphics hGraphics )
		{
			int iPosX = GetPosX ();
			int iPosY = GetPosY ();

			Size xNewSize = MeasureSpace ( m_hOptions, hGraphics );
			int iNewSizeX = xNewSize.Width;
			int iNewSizeY = xNewSize.Height;
			m_hOptions.m_iSizeX = iNewSizeX;
			m_hOptions.m_iSizeY = iNewSizeY;

			// The centre uses the top-left measured before the resize, together with the new size.
			int iCentreX = iPosX + iNewSizeX / 2;
			int iCentreY = iPosY + iNewSizeY / 2;

			m_hText = new Interface_Element_Text ( m_hOptions.m_hText, m_hOptions.m_hFontName, m_hOptions.m_xTextColour, iCentreX, iCentreY, iValue, (uint)TIGER_TEXT_ALIGN.TTA_CENTRE|(uint)TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL, false );

			m_bCreated = true;
		}

		/// <summary>
		/// Sizes the button and builds its centred text element. It must run with a Graphics before
		/// text can be measured.
		/// </summary>
		public void Create ( Graphics hGraphics )
		{
			int iCentreX, iCentreY;

			int iPosX = GetPosX ();
			int iPosY = GetPosY ();

			// With size-to-fit, the options size becomes the measured text size plus padding.
			// Otherwise MeasureSpace returns the current size and this assignment changes nothing.
			Size xNewSize = MeasureSpace ( m_hOptions, hGraphics );
			int iNewSizeX = xNewSize.Width;
			int iNewSizeY = xNewSize.Height;
			m_hOptions.m_iSizeX = iNewSizeX;
			m_hOptions.m_iSizeY = iNewSizeY;
			
			iCentreX = iPosX + iNewSizeX / 2;
			iCentreY = iPosY + iNewSizeY / 2;

			// A fitted button was sized around the configured font, so that font is used directly.
			if ( ( m_hOptions.m_bSizeButtonToFit ) )
			{
				if ( m_hOptions.m_hText != null )
				{
					m_hText = new Interface_Element_Text ( m_hOptions.m_hText, m_hOptions.m_hFontName, m_hOptions.m_xTextColour, iCentreX, iCentreY, m_hOptions.m_iFontSize, (uint)TIGER_TEXT_ALIGN.TTA_CENTRE|(uint)TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL, false );
				}
			}
			else
			{
				if ( m_hOptions.m_hText != null )
				{
					int iFontSize;
					int iReqSizeX, iReqSizeY;

					// If no size in the range fits, the minimum font size is used anyway.
					iFontSize = m_hOptions.m_iMinFontSize;

					int iMaxBorderSpace = CalculateMaxBorderSpace ( m_hOptions );
					
					// For example, 100x40 with border 2 and margin 3 leaves 90x30. At 80 percent,
					// text may use at most 72x24.
					int iAvailSizeX = m_hOptions.m_iSizeX - ( iMaxBorderSpace + m_hOptions.m_iMargin ) * 2;
					int iAvailSizeY = m_hOptions.m_iSizeY - ( iMaxBorderSpace + m_hOptions.m_iMargin ) * 2;
					int iMaxReqSizeX = iAvailSizeX * m_hOptions.m_iFontSizePercent / 100;
					int iMaxReqSizeY = iAvailSizeY * m_hOptions.m_iFontSizePercent / 100;

					// The search counts down from the configured font size, so the first fit is
					// the largest font that fits. An empty range, where the minimum is above the
					// maximum, leaves the minimum.
					for ( int i = m_hOptions.m_iFontSize; i >= m_hOptions.m_iMinFontSize; --i )
					{
						Size xTextSize = Interface_Element_Text.MeasureSpace ( m_hOptions.m_hText, m_hOptions.m_hFontName, i, hGraphics );

						iReqSizeX = xTextSize.Width;
						iReqSizeY = xTextSize.Height;

						if ( ( iReqSizeX <= iMaxReqSizeX ) && ( iReqSizeY <= iMaxReqSizeY ) )
						{
							iFontSize = i;

							break;
						}
					}

					m_hText = new Interface_Element_Text ( m_hOptions.m_hText, m_hOptions.m_hFontName, m_hOptions.m_xTextColour, iCentreX, iCentreY, iFontSize, (uint)TIGER_TEXT_ALIGN.TTA_CENTRE|(uint)TIGER_TEXT_ALIGN.TTA_CENTRE_VERTICAL, false );
				}
			}
			m_bCreated = true;
		}

		/// <summary>
		/// Converts the anchor in m_iPosX to the drawn left edge. Centre alignment is tested before
		/// right alignment. For example, with width 80 and anchor 200: centre gives 160, right
		/// gives 120, and no flag gives 200.
		/// </summary>
		protected int GetPosX ()
		{
			int iPosX = m_iPosX;

			if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_CENTRE ) != 0 )
			{
				iPosX -= m_hOptions.m_iSizeX / 2;
			}
			else if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_RIGHT ) != 0 )
			{
				iPosX -= m_hOptions.m_iSizeX;
			}

			return iPosX;
		}

		/// <summary>
		/// Same conversion as GetPosX for the vertical axis. Centre-vertical takes priority over
		/// down.
		/// </summary>
		protected int GetPosY ()
		{
			int iPosY = m_iPosY;

			if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_CENTRE_VERTICAL ) != 0 )
			{
				iPosY -= m_hOptions.m_iSizeY / 2;
			}
			else if ( ( m_hOptions.m_uAlign & (uint)TIGER_BUTTON_ALIGN.TBA_DOWN ) != 0 )
			{
				iPosY -= m_hOptions.m_iSizeY;
			}

			return iPosY;
		}

		/// <summary>
		/// Returns the widest border among the states the button can actually reach. Text fitted
		/// inside it then never overlaps a border in any state.
		/// </summary>
		protected static int CalculateMaxBorderSpace ( Tiger_Button_Options hOptions )
		{
			int iMaxBorderSpace = 0;

			int iBorderSpaceCaptured = CalculateBorderSize ( hOptions.m_eCaptured );
			int iBorderSpaceRaised = CalculateBorderSize ( hOptions.m_eRaised );
			int iBorderSpaceLowered = CalculateBorderSize ( hOptions.m_eLowered );

			// The captured border counts only if the button can be dragged, because only dragging
			// sets the captured state.
			if ( ( hOptions.m_bMoveable ) && ( iBorderSpaceCaptured > iMaxBorderSpace ) )
			{
				iMaxBorderSpace = iBorderSpaceCaptured;
			}

			// A raised border counts if the button starts raised or can be clicked into the raised
			// state.
			if ( ( hOptions.m_bClickable ) || ( hOptions.m_bRaised ) )
			{
				if ( iBorderSpaceRaised > iMaxBorderSpace )
				{
					iMaxBorderSpace = iBorderSpaceRaised;
				}
			}

			// A lowered border counts if the button starts lowered or can be clicked into the
			// lowered state.
			if ( ( hOptions.m_bClickable ) || ( !hOptions.m_bRaised ) )
			{
				if ( iBorderSpaceLowered > iMaxBorderSpace )
				{
					iMaxBorderSpace = iBorderSpaceLowered;
				}
			}

			return iMaxBorderSpace;
		}
			
		/// <summary>
		/// Draws the one- or two-pixel outline for eStyle around the given rectangle. An unlisted
		/// style throws.
		/// </summary>
		protected static void RenderBorder ( Graphics hGraphics, TIGER_BUTTON_STYLE eStyle, int iPosX, int iPosY, int iSizeX, int iSizeY )
		{
			Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions ();
			if ( hLayoutOptions == null )
			{
				throw new Tiger_Generic_Exception ( "Layout options invalid" );
			}

			switch ( eStyle )
			{
				case TIGER_BUTTON_STYLE.TBS_NONE:
					// Do nothing
					break;

                case TIGER_BUTTON_STYLE.TBS_BLACKLINE:
                    {
                        Color xColour = hLayoutOptions.ButtonBlacklineColour;
                        // GDI+ outlines span width plus one pixel, so the size minus 1 keeps the
                        // line inside the rectangle.
                        hGraphics.DrawRectangle(new Pen(xColour), iPosX, iPosY, iSizeX - 1, iSizeY - 1);
                    }
                    break;

                case TIGER_BUTTON_STYLE.TBS_3DBUTTON:
                    {
                        Pen xColourLight = new Pen(hLayoutOptions.Colour3DLight);
                        Pen xColourDark = new Pen(hLayoutOptions.Colour3DDark);

                        // Light top and left edges with dark bottom and right edges give a raised
                        // look. TBS_3DINVERT swaps the two pens.
                        hGraphics.DrawLine(xColourLight, iPosX, iPosY, iPosX + iSizeX - 1, iPosY);
                        hGraphics.DrawLine(xColourLight, iPosX, iPosY, iPosX, iPosY + iSizeY - 1);
                        hGraphics.DrawLine(xColourDark, iPosX, iPosY + iSizeY - 1, iPosX + iSizeX - 1, iPosY + iSizeY - 1);
                        hGraphics.DrawLine(xColourDark, iPosX + iSizeX - 1, iPosY, iPosX + iSizeX - 1, iPosY + iSizeY - 1);
                    }
                    break;

                case TIGER_BUTTON_STYLE.TBS_3DINVERT:
                    {
                        Pen xColourLight = new Pen(hLayoutOptions.Colour3DLight);
                        Pen xColourDark = new Pen(hLayoutOptions.Colour3DDark);

                        hGraphics.DrawLine(xColourDark, iPosX, iPosY, iPosX + iSizeX - 1, iPosY);
                        hGraphics.DrawLine(xColourDark, iPosX, iPosY, iPosX, iPosY + iSizeY - 1);
                        hGraphics.DrawLine(xColourLight, iPosX, iPosY + iSizeY - 1, iPosX + iSizeX - 1, iPosY + iSizeY - 1);
                        hGraphics.DrawLine(xColourLight, iPosX + iSizeX - 1, iPosY, iPosX + iSizeX - 1, iPosY + iSizeY - 1);
                    }
                    break;

                case TIGER_BUTTON_STYLE.TBS_HIGHLIGHTBUTTON:
                    {
                        Pen xColourLight = new Pen(hLayoutOptions.ButtonHighlightColourLight);
                        Pen xColourDark = new Pen(hLayoutOptions.ButtonHighlightColourDark);

                        // Two nested rectangles, dark outside and light one pixel in.
                        // TBS_HIGHLIGHTINVERT swaps the colours.
                        hGraphics.DrawRectangle(xColourDark, iPosX, iPosY, iSizeX - 1, iSizeY - 1);
                        hGraphics.DrawRectangle(xColourLight, iPosX + 1, iPosY + 1, iSizeX - 3, iSizeY - 3);
                    }
                    break;

                case TIGER_BUTTON_STYLE.TBS_HIGHLIGHTINVERT:
                    {
                        Pen xColourLight = new Pen(hLayoutOptions.ButtonHighlightColourLight);
                        Pen xColourDark = new Pen(hLayoutOptions.ButtonHighlightColourDark);

                        hGraphics.DrawRectangle(xColourLight, iPosX, iPosY, iSizeX - 1, iSizeY - 1);
                        hGraphics.DrawRectangle(xColourDark, iPosX + 1, iPosY + 1, iSizeX - 3, iSizeY - 3);
                    }
                    break;

                // TBS_3DBUTTONDISABLED reaches this default and throws. Render calls RenderBorder
                // only in colour mode.
                default:
                    throw new Tiger_Generic_Exception("Unrecognised button style, update this switch");
			}
		}

		/// <summary>
		/// Returns the border thickness that Render and the fitting code reserve for eStyle.
		/// Unknown styles throw.
		/// </summary>
		protected static int CalculateBorderSize ( TIGER_BUTTON_STYLE eStyle )
		{
			int iSize;

			Tiger_Layout_Options hLayoutOptions = Game_Data_System.GetLayoutOptions ();
			if ( hLayoutOptions == null )
			{
				throw new Tiger_Generic_Exception ( "Layout options invalid" );
			}

			switch ( eStyle )
			{
				case TIGER_BUTTON_STYLE.TBS_NONE:
				{
					iSize = 0;
				}
				break;

				case TIGER_BUTTON_STYLE.TBS_BLACKLINE:
				{
					iSize = hLayoutOptions.ButtonBlacklineThickness;
				}
				break;

				case TIGER_BUTTON_STYLE.TBS_3DBUTTON:
				case TIGER_BUTTON_STYLE.TBS_3DINVERT:
				{
					iSize = hLayoutOptions.Button3DThickness;
				}
				break;

				case TIGER_BUTTON_STYLE.TBS_HIGHLIGHTBUTTON:
				case TIGER_BUTTON_STYLE.TBS_HIGHLIGHTINVERT:
				{
					iSize = hLayoutOptions.ButtonHighlightThickness;
				}
				break;

				// The disabled-3D style reserves a fixed single pixel, independent of the layout
				// options.
				case TIGER_BUTTON_STYLE.TBS_3DBUTTONDISABLED:
				{
					iSize = 1;
				}
				break;

				default:
					throw new Tiger_Generic_Exception ( "Unrecognised button style, update this switch" );
			}

			return iSize;
		}

		/// <summary>
		/// The handler is copied to a local first, so an unsubscribe between the null check and the
		/// call cannot make the call fail. This also applies to the two Raise methods below.
		/// </summary>
		protected void RaiseInvalidateArea ( Rectangle xArea )
		{
			Tiger_Invalidate_Area heHandler = m_heInvalidateAreaEvent;
			if ( heHandler != null )
			{
				heHandler ( xArea );
			}
		}

		protected void RaiseButtonToggle ( int iButtonID, bool bPressed )
		{
			Tiger_Button_Toggle heHandler = m_heButtonToggleEvent;
			if ( heHandler != null )
			{
				heHandler ( iButtonID, bPressed );
			}
		}

		protected void RaiseNotifyCapture ( int iButtonID, bool bCaptured )
		{
			Tiger_Notify_Capture heHandler = m_heNotifyCaptureEvent;
			if ( heHandler != null )
			{
				heHandler ( iButtonID, bCaptured );
			}
		}
	}
}
