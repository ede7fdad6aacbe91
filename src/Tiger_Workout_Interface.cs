/*
 * Builds and runs the screen that lists the current workout's stages before play, with an OK and a
 * Cancel button. Initialise lays out nested rectangles from the client area, creates the text,
 * table, button and bitmap elements, and fills the table through SetWorkout. Render draws them in
 * a fixed order, and HandleMouse and HandleTimer pass input to the two buttons. Button presses
 * come back through OnButtonToggle as the Finished and CancelRequested flags, which the caller
 * polls. SaveToStream and LoadFromStream write and read the same state in one fixed order, and
 * they share a trailing marker value that is checked on load.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.IO;

namespace BrainTrainer
{
	/// <summary>
	/// A workout summary screen. Its caller must run Initialise or LoadFromStream before Render,
	/// HandleMouse or HandleTimer, because those use the elements created there.
	/// </summary>
	class Tiger_Workout_Interface : Tiger_Interface
	{
		/// <summary>
		/// Does nothing; all elements are built in Initialise, so a new instance cannot be rendered
		/// until then.
		/// </summary>
		public Tiger_Workout_Interface()
		{
		}

		//virtual functions
		public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
		{
			// Runs first so the base class holds the game, form and display handles before any
			// layout is done.
			base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);		//set basic display and form handles

			//get options
			Tiger_Game_Options hGameOptions		= Game_Data_System.GetGameOptions();
			Tiger_Layout_Options hLayoutOptions	= Game_Data_System.GetLayoutOptions();

			// Both option sets feed almost every size below, so a missing set stops setup with an
			// exception rather than leaving it half built.
			if(hGameOptions == null){
				throw new Tiger_Generic_Exception("Could not get game options");
			}
			if(hLayoutOptions == null){
				throw new Tiger_Generic_Exception("Could not get layout options");
			}

			// Resetting these flags lets an instance be initialised again; clearing m_bWorkoutSet
			// makes the SetWorkout call below refill the table.
			m_bFinished					= false;
			m_bWorkoutSet				= false;
			m_bCancelRequested			= false;

			//create board
			int iBoardWidth			= hDisplay.ClientRect.Width - hLayoutOptions.MinMargin * 2;
			int iBoardHeight		= hDisplay.ClientRect.Height - hLayoutOptions.MinMargin * 2;
			int iBoardLeft			= hDisplay.ClientRect.Left + hLayoutOptions.MinMargin;
			int iBoardTop			= hDisplay.ClientRect.Top + hLayoutOptions.MinMargin;

			m_xBoardRect			= new Rectangle(iBoardLeft, iBoardTop, iBoardWidth, iBoardHeight);
			
			m_hBox					= new Interface_Element_Box(	m_xBoardRect.Left,
																	m_xBoardRect.Top,
																	m_xBoardRect.Width,
																	m_xBoardRect.Height,
																	TIGER_SURROUND_STYLE.SURROUND_RAISED_SINGLE,
																	hLayoutOptions.BoardColour);

			//get interior bounds
			int iMargin				= m_hBox.GetMargin();
			// The interior is the board shrunk by the raised box's own margin on each side, so
			// content does not overlap its frame.
			m_xIntRect				= new Rectangle(	m_xBoardRect.Left + iMargin,
														m_xBoardRect.Top + iMargin,
														m_xBoardRect.Width - (iMargin * 2),
														m_xBoardRect.Height - (iMargin * 2));

			//add heading
			int iHeadingSize		= m_xBoardRect.Width * 55 / 1000;

			// The heading's measured height is used below to place the workout panel under it.
			Size xMeasureHeading	= Interface_Element_Text.MeasureSpace(	Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WORKOUT_INTERFACE),
																			hLayoutOptions.InterfaceFontName,
																			iHeadingSize,
																			hGraphics);

			m_hHeading				= new Interface_Element_Text(	Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WORKOUT_INTERFACE),
																	hLayoutOptions.InterfaceFontName,
																	hLayoutOptions.BoardFontColour,
																	(m_xBoardRect.Left + (m_xBoardRect.Width / 2)),
																	m_xIntRect.Top + hLayoutOptions.MinMargin,
																	iHeadingSize,
																	16u,
																	true);

			//ok and cancel button
			int iOKTop				= m_xIntRect.Top + (hLayoutOptions.MinMargin*2) + xMeasureHeading.Height;
			
			// Button height is 6% of board width and button width is three times that: a
			// 1000-pixel board gives 60x180, and the border offset is also 180.
			int iButtonSize			= m_xBoardRect.Width * 60 / 1000;
			int iButtonWidth		= iButtonSize * 6/2;
			int iButtonBorder		= iButtonWidth;
		
			// The OK button's left edge is one border offset left of the board centre. Its top
			// sits MinMargin plus one button height above the interior bottom.
			Tiger_Button_Options hButtonOptions	= new Tiger_Button_Options(	null,
																			Tiger_Text_System.GetText(TIGER_TEXT_TYPE.OK),
																			hLayoutOptions.ButtonFontName,
																			hLayoutOptions.BoardFontColour,
																			8,
																			iButtonSize,
																			80,
																			false,
																			m_xBoardRect.Left + (m_xBoardRect.Width / 2) - iButtonBorder,
																			m_xIntRect.Bottom - (hLayoutOptions.MinMargin + iButtonSize),
																			iButtonWidth,
																			iButtonSize,
																			1,
																			16u,
																			0,
																			TIGER_BUTTON_STYLE.BUTTON_FROM_COLOUR,
																			TIGER_BUTTON_STYLE.BUTTON_FROM_COLOUR,
																			TIGER_BUTTON_STYLE.BUTTON_FROM_COLOUR,
																			true,
																			true,
																			false,
																			true,
																			hLayoutOptions.ButtonDefaultColour,
																			hLayoutOptions.ButtonSelectedColour);
			
			m_hOKButton				= new Interface_Element_Button(hButtonOptions, this);
			
			// The same options object is edited to describe Cancel: it is moved right by twice the
			// offset, for example from centre-180 to centre+180. It also gets the cancel text and
			// ID 1, which OnButtonToggle maps to a cancel request.
			hButtonOptions.m_iPosX	= hButtonOptions.m_iPosX + (iButtonBorder*2);
			hButtonOptions.m_hText	= Tiger_Text_System.GetText(TIGER_TEXT_TYPE.CANCEL);
			hButtonOptions.m_iButtonID = 1;

			m_hCancelButton			= new Interface_Element_Button(hButtonOptions, this);

			//create board
			int iBoardWorkoutHeight	= hButtonOptions.m_iPosY - hLayoutOptions.MinMargin - iOKTop;

			//adjust workout rectangle size for height
			int iFrameWidth			= Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE);

			// Three nested rectangles follow: the sunken panel, the background inside its frame,
			// and the inner content area inside a further margin.
			Rectangle xWorkoutBoardRect			= new Rectangle(	m_xIntRect.Left + iMargin,
																	iOKTop + iMargin,
																	m_xIntRect.Width - (iMargin * 2),
																	iBoardWorkoutHeight - (iMargin * 2));

			m_xBackgroundRect					= new Rectangle(	xWorkoutBoardRect.Left + iFrameWidth,
																	xWorkoutBoardRect.Top + iFrameWidth,
																	xWorkoutBoardRect.Width - (iFrameWidth * 2),
																	xWorkoutBoardRect.Height - (iFrameWidth * 2));

			m_xInnerRect						= new Rectangle(	m_xBackgroundRect.Left + iMargin,
																	m_xBackgroundRect.Top + iMargin,
																	m_xBackgroundRect.Width - (iMargin * 2),
																	m_xBackgroundRect.Height - (iMargin * 2));

			//create control box
			m_hControlBox			= new Interface_Element_Box(	xWorkoutBoardRect.Left,
																	xWorkoutBoardRect.Top,
																	xWorkoutBoardRect.Width,
																	xWorkoutBoardRect.Height,
																	TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE,
																	hLayoutOptions.DataTransCol);
			//create background
			m_hBackground			= Tiger_Graphics.MakeGradient(m_xIntRect.Width, m_xIntRect.Height+1, hLayoutOptions.GradientCol1, hLayoutOptions.GradientCol2);

			//add headings
			const int iNumColumns	= 3;
			// These are percentages: 20 is per thousand of inner width for the column margin, 50
			// is the table's share of inner width and 65 is the summary's working width.
			const int iColumnMargin = 20;
			const int iColumnMarginPercent = 50;
			const int iColumnPercent = 65;

			int iWorkoutSpace		= m_xInnerRect.Width * iColumnPercent / 100;
			int iWorkoutMargin		= m_xInnerRect.Width * iColumnMargin / 1000 + hLayoutOptions.MinMargin;

			// The table is half the inner width and starts a quarter of the way in, so it is
			// centred. With an 800-pixel inner width it sits 200 pixels in and is 400 wide.
			int iTableLeft			= m_xInnerRect.Left + (m_xInnerRect.Width * iColumnMarginPercent / 200); //center the table, so there is column marginpercent out in X
			int iTableWidth			= m_xInnerRect.Width * iColumnMarginPercent / 100;

			//summary
			const int iSummaryPercent = 50;

			// The summary font size comes from the summary text, the 65% working width and 5% of
			// board width. It is kept in m_iSummaryFontSize so the table rows in SetWorkout use
			// the same size.
			int iSummarySize		= Interface_Element_Text.GetFontSizeToFitBounds(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WORKOUT_SUMMARY),
																					hLayoutOptions.InterfaceFontName,
																					iWorkoutSpace,
																					iWorkoutSpace,
																					m_xBoardRect.Width * iSummaryPercent / 1000,
																					8,
																					false,
																					hGraphics);

			int iSummaryCenter		= m_xInnerRect.Left + (m_xInnerRect.Width / 2);

			Size xMeasureSummary	= Interface_Element_Text.MeasureSpace(	Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WORKOUT_SUMMARY),
																			hLayoutOptions.InterfaceFontName,
																			iSummarySize,
																			hGraphics);

			m_hSummary				= new Interface_Element_Text(			Tiger_Text_System.GetText(TIGER_TEXT_TYPE.WORKOUT_SUMMARY),
																			hLayoutOptions.InterfaceFontName,
																			hLayoutOptions.BoardFontColour,
																			iSummaryCenter,
																			m_xInnerRect.Top,
																			iSummarySize,
																			16u,
																			false);
			m_iSummaryFontSize		= iSummarySize;
			
			//create table
			int iTableTop			= m_xInnerRect.Top + (iMargin) + xMeasureSummary.Height;

			int iTableBottom		= m_xInnerRect.Bottom;
			int iTableHeight		= iTableBottom - iTableTop;
				
			Rectangle xTableRect	= new Rectangle(	iTableLeft,
														iTableTop,
														iTableWidth,
														iTableHeight);

			m_hBreakdown			= new Interface_Element_Table(	xTableRect.Left,
																	xTableRect.Top,
																	xTableRect.Width,
																	xTableRect.Height,
																	iNumColumns,				//3 
																	iWorkoutMargin,
																	hLayoutOptions.MinMargin / 3,
																	TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE,
																	8u,
																	hLayoutOptions.Transparent);

			//add workout stages to table
			SetWorkout();

			//get workout layout
			m_hBreakdown.SizeElements(hGraphics);

			//create image space
			Tiger_Workout hWorkout	= Tiger_Game_System.CurrentWorkout;

			// With no current workout, no stage bitmaps are created and the bitmap arrays keep
			// whatever they held before.
			if(hWorkout != null){
				int iNumStages			= hWorkout.NumStages;
				m_haxBitmaps			= new Interface_Element_Bitmap[iNumStages];
				m_haxBitmapBorders		= new Interface_Element_Box[iNumStages];
				m_haxBitmapLabels		= new Interface_Element_Text[iNumStages];

				//load bitmaps
				int iMaxBitmapWidth		= 0;
				int iMaxBitmapHeight	= 0;

				Bitmap[] axBitmaps	= new Bitmap[iNumStages];
				for(int i=0;i<iNumStages;i++)
				{
					// One bitmap per stage, chosen by its game type; the largest width and height
					// are tracked, and every stage is drawn at that common size.
					axBitmaps[i]		= Tiger_Graphics.GetGameTypeBitmap(hWorkout.GetGameType(i));

					if(axBitmaps[i].Width > iMaxBitmapWidth){
						iMaxBitmapWidth	= axBitmaps[i].Width;
					}
					if(axBitmaps[i].Height > iMaxBitmapHeight){
						iMaxBitmapHeight = axBitmaps[i].Height;
					}
				}

				//find out whether minimum space allowed for bitmap, fill with full size eon timage if not
				const int iWorkoutBitmapPercent	= 70;
				// The bitmap strip begins one margin below the table's sized height.
				Size xBreakdownSize				= ((Interface_Element_Box)m_hBreakdown).GetSize();
				int iBitmapAreaTop				= xTableRect.Top + xBreakdownSize.Height + iMargin;
				// The strip width is the interior width minus one margin per gap (stages + 1) and
				// two frame widths per stage.
				int iBitmapAreaWidth			= m_xIntRect.Width - (iMargin * (iNumStages + 1) + iFrameWidth * iNumStages * 2);
				// Both limits are 70% of the available space: the height limit comes from the
				// strip below the table, and the width limit from one stage's share of the strip
				// width.
				int iMaxBitmapHeightHeight		= (iTableBottom - iBitmapAreaTop - iFrameWidth * 2) * iWorkoutBitmapPercent / 100;
				int iMaxBitmapHeightWidth		= iBitmapAreaWidth / iNumStages * iWorkoutBitmapPercent / 100;

				// Stage images are placed only when the largest bitmap exceeds 40 pixels in both
				// directions; otherwise the arrays are set to null and Render skips them.
				if(iMaxBitmapHeight > 40 && iMaxBitmapWidth > 40){
					
					// Each limit scales while keeping the aspect ratio. For 200x100 with a height
					// limit of 80 the size becomes 160x80; then a width limit of 120 gives 120x60.
					if(iMaxBitmapHeightHeight < iMaxBitmapHeight){
						iMaxBitmapWidth	= iMaxBitmapHeightHeight * iMaxBitmapWidth / iMaxBitmapHeight;
						iMaxBitmapHeight= iMaxBitmapHeightHeight;
					}
					if(iMaxBitmapHeightWidth < iMaxBitmapWidth){
						iMaxBitmapHeight= iMaxBitmapHeightWidth * iMaxBitmapHeight / iMaxBitmapWidth;
						iMaxBitmapWidth	= iMaxBitmapHeightWidth;
					}

					//position bitmaps
					const int iBitmapBorder			= 30;

					// Equal gaps are left between and around the images: an interior 600 wide with
					// 3 images 120 wide gives gaps of (600-360)/4 = 60, so left edges fall at 60,
					// 240 and 420.
					int iMaxBitmapBorder			= (m_xIntRect.Width - (iMaxBitmapWidth * iNumStages)) / (iNumStages+1);
					// The images are centred vertically in the strip below the table.
					int iBitmapTop					= (iTableBottom - iBitmapAreaTop - iMaxBitmapHeight) / 2;

					int iBitmapLeft					= iMaxBitmapBorder + m_xIntRect.Left;
					int iBitmapTabTop				= iBitmapTop + iBitmapAreaTop;
					
					int iBorderSizeRanges			= Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE);
					// The stage-number labels use a font size of 3% of board width.
					int iBorderSizeTabs				= m_xBoardRect.Width * iBitmapBorder / 1000;

					for(int i=0;i<iNumStages;i++)
					{
						//set bitmap
						int iBitmapTabMiddle		= (iBitmapLeft + (iMaxBitmapWidth/2));

						// Each image gets a sunken frame one frame margin larger on every side. It
						// also gets a 1-based stage number centred above it, one frame margin
						// above the frame.
						m_haxBitmaps[i]				= new Interface_Element_Bitmap(	axBitmaps[i],
																					iBitmapLeft,
																					iBitmapTabTop,
																					iMaxBitmapWidth,
																					iMaxBitmapHeight,
																					true);
						//bitmap borders
						m_haxBitmapBorders[i]		= new Interface_Element_Box(	iBitmapLeft - iBorderSizeRanges,
																					iBitmapTabTop - iBorderSizeRanges,
																					iMaxBitmapWidth + iBorderSizeRanges*2,
																					iMaxBitmapHeight + iBorderSizeRanges*2 - 1,
																					TIGER_SURROUND_STYLE.SURROUND_SUNKEN_SINGLE,
																					hLayoutOptions.Transparent);
						//bitmap label
						m_haxBitmapLabels[i]		= new Interface_Element_Text(	i+1 + "",
																					hLayoutOptions.InterfaceFontName,
																					hLayoutOptions.BoardFontColour,
																					iBitmapTabMiddle,
																					iBitmapTabTop - iBorderSizeRanges*2,
																					iBorderSizeTabs,
																					36u,
																					false);
						
						//next bitmap
						iBitmapLeft					+= iMaxBitmapWidth + iMaxBitmapBorder;
					}

				}else{
					m_haxBitmaps			= null;
					m_haxBitmapBorders		= null;
					m_haxBitmapLabels		= null;
				}

			}
		}

		/// <summary>
		/// Elements are drawn in painter's order: board, gradient, panel, text, table, buttons,
		/// then stage images, so later items appear on top.
		/// </summary>
		public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
		{
			//render control box
			m_hBox.Render(hArgs);
			
			//render background
			hArgs.Graphics.DrawImage(	m_hBackground,
										m_xIntRect.Left,
										m_xIntRect.Top,
										m_xIntRect.Width,
										m_xIntRect.Height + 1);

			//render boxes
			m_hControlBox.Render(hArgs);

			//render headings
			m_hHeading.Render(hArgs);
			m_hSummary.Render(hArgs);
			m_hBreakdown.Render(hArgs);
			//render ok button
			m_hOKButton.Render(hArgs);
			// The Cancel button can be null after loading a version 0 save, which does not store
			// one.
			if(m_hCancelButton != null){
				m_hCancelButton.Render(hArgs);
			}

			//render bitmap tabs
			if(m_haxBitmaps != null)
			{
				// The borders and labels arrays are indexed by the bitmap count, so all three must
				// have at least that many entries.
				int iNumBitmaps	= m_haxBitmaps.Length;

				for(int i=0;i<iNumBitmaps;i++)
			{
				m_haxBitmapBorders[i].Render(hArgs);
					m_haxBitmaps[i].Render(hArgs);
					m_haxBitmapLabels[i].Render(hArgs);
				}
			}

		}

		/// <summary>
		/// OK is offered the event first, and the first button that handles it stops the search, so
		/// both buttons never act on one event.
		/// </summary>
		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
			if(m_hOKButton.HandleMouse(eType, hArgs))
			{
				return(true);
			}

			if(m_hCancelButton != null && m_hCancelButton.HandleMouse(eType, hArgs))
			{
				return(true);
			}

			return(false);
		}

		/// <summary>
		/// Gives each button the elapsed timer interval.
		/// </summary>
		public override void HandleTimer(int iInterval)
		{
			m_hOKButton.HandleTimer(iInterval);
			if(m_hCancelButton != null){
				m_hCancelButton.HandleTimer(iInterval);
			}
		}

		#region File save and load
		/// <summary>
		/// Writes, in order: the base data, version 1, a SaveData_V1 record, the background bitmap,
		/// each existing element, the frames, labels and images, and the marker. LoadFromStream
		/// reads in exactly this order.
		/// </summary>
		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			bool bResult	= base.SaveToStream(hStream, hWriter, hFormatter);
			
			//version
			Int32 iVersion	= 1;
			hWriter.Write(iVersion);

			//do multiple handles
			SaveData_V1		xSave	= new SaveData_V1();

			// Existence flags and array counts let the loader know which elements follow, since
			// absent ones write nothing.
			xSave.m_bBoxExists							= (m_hBox != null);
			xSave.m_bBreakdownExists					= (m_hBreakdown != null);
			xSave.m_bCancelButtonExists					= (m_hCancelButton != null);
			xSave.m_bCancelRequested					= m_bCancelRequested;
			xSave.m_bControlBoxExists					= (m_hControlBox != null);
			xSave.m_bHeadingExists						= (m_hHeading != null);
			xSave.m_bOKButtonExists						= (m_hOKButton != null);
			xSave.m_bSummaryExists						= (m_hSummary != null);

			xSave.m_iNumBitmapBorders					= (m_haxBitmapBorders != null) ? m_haxBitmapBorders.Length : 0;
			xSave.m_iNumBitmapLabels					= (m_haxBitmapLabels != null) ? m_haxBitmapLabels.Length : 0;
			xSave.m_iNumBitmaps							= (m_haxBitmaps != null) ? m_haxBitmaps.Length : 0;

			xSave.m_bWorkoutSet							= m_bWorkoutSet;
			xSave.m_iSummaryFontSize					= m_iSummaryFontSize;

			xSave.m_xBackgroundRect						= m_xBackgroundRect;
			xSave.m_xInnerRect							= m_xInnerRect;

			hFormatter.Serialize(hStream, xSave);

			//save my bitmaps
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground, hStream, hWriter, hFormatter);
			
			//save my interface elements
			if(m_hBox != null && m_hBox.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			if(m_hBreakdown != null && m_hBreakdown.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			if(m_hCancelButton != null && m_hCancelButton.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			if(m_hControlBox != null && m_hControlBox.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			if(m_hHeading != null && m_hHeading.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			if(m_hOKButton != null && m_hOKButton.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			if(m_hSummary != null && m_hSummary.SaveToStream(hStream, hWriter, hFormatter) == false){
				bResult	= false;
			}
			for(int i=0;i<xSave.m_iNumBitmapBorders;i++)
			{
				if(m_haxBitmapBorders[i].SaveToStream(hStream, hWriter, hFormatter) == false){
					bResult	= false;
				}
			}

			for(int i=0;i<xSave.m_iNumBitmapLabels;i++)
			{
				if(m_haxBitmapLabels[i].SaveToStream(hStream, hWriter, hFormatter) == false){
					bResult	= false;
				}
			}

			for(int i=0;i<xSave.m_iNumBitmaps;i++)
			{
				if(m_haxBitmaps[i].SaveToStream(hStream, hWriter, hFormatter) == false){
					bResult	= false;
				}
			}

			// LoadFromStream compares this trailing value with its own copy, so the two must stay
			// equal.
			const int _SAFEGUARD_SAVE	= 1103783461;
			hWriter.Write(_SAFEGUARD_SAVE);

			return(bResult);
		}

		/// <summary>
		/// Reads what SaveToStream writes. Version 0 records, which have no Cancel data, are also
		/// accepted, and any element load failure makes the result false without stopping the read.
		/// </summary>
		public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bResult	= base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

			//get current version
			int iVersion	= hReader.ReadInt32();

			switch(iVersion)
			{
			case 0:
			{
				// The version 0 layout has no cancel button or cancel state, so m_bCancelRequested
				// keeps its current value and m_hCancelButton stays null after the clear.
				SaveData_V0 xLoad	= (SaveData_V0)hFormatter.Deserialize(hStream);

				m_bWorkoutSet		= xLoad.m_bWorkoutSet;
				m_iSummaryFontSize	= xLoad.m_iSummaryFontSize;
				m_xBackgroundRect	= xLoad.m_xBackgroundRect;
				m_xInnerRect		= xLoad.m_xInnerRect;

				//load my bitmaps
				m_hBackground		= (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

				// Clearing runs before the element loads, so elements missing from the save end up
				// null instead of keeping objects from the previous layout.
				_ClearElements();

				//load my interface elements
				if(xLoad.m_bBoxExists){
					m_hBox			= new Interface_Element_Box();
					if(!m_hBox.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bBreakdownExists){
					m_hBreakdown	= new Interface_Element_Table();
					if(!m_hBreakdown.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bControlBoxExists){
					m_hControlBox	= new Interface_Element_Box();
					if(!m_hControlBox.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bHeadingExists){
					m_hHeading		= new Interface_Element_Text();
					if(!m_hHeading.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bOKButtonExists){
					m_hOKButton		= new Interface_Element_Button();
					if(!m_hOKButton.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bSummaryExists){
					m_hSummary		= new Interface_Element_Text();
					if(!m_hSummary.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}

				if(!_LoadBitmapElements(xLoad.m_iNumBitmapBorders, xLoad.m_iNumBitmapLabels, xLoad.m_iNumBitmaps, hStream, hReader, hFormatter)){
					bResult	= false;
				}
			}
			break;
			case 1:
			{
				// Version 1 loads elements in the same order SaveToStream writes them; changing
				// either order breaks existing streams.
				SaveData_V1 xLoad	= (SaveData_V1)hFormatter.Deserialize(hStream);

				m_bCancelRequested	= xLoad.m_bCancelRequested;
				m_bWorkoutSet		= xLoad.m_bWorkoutSet;
				m_iSummaryFontSize	= xLoad.m_iSummaryFontSize;
				m_xBackgroundRect	= xLoad.m_xBackgroundRect;
				m_xInnerRect		= xLoad.m_xInnerRect;

				//load my bitmaps
				m_hBackground		= (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

				_ClearElements();

				//load my interface elements
				if(xLoad.m_bBoxExists){
					m_hBox			= new Interface_Element_Box();
					if(!m_hBox.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bBreakdownExists){
					m_hBreakdown	= new Interface_Element_Table();
					if(!m_hBreakdown.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bCancelButtonExists){
					m_hCancelButton	= new Interface_Element_Button();
					if(!m_hCancelButton.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bControlBoxExists){
					m_hControlBox	= new Interface_Element_Box();
					if(!m_hControlBox.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bHeadingExists){
					m_hHeading		= new Interface_Element_Text();
					if(!m_hHeading.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bOKButtonExists){
					m_hOKButton		= new Interface_Element_Button();
					if(!m_hOKButton.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
				if(xLoad.m_bSummaryExists){
					m_hSummary		= new Interface_Element_Text();
					if(!m_hSummary.LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}

				if(!_LoadBitmapElements(xLoad.m_iNumBitmapBorders, xLoad.m_iNumBitmapLabels, xLoad.m_iNumBitmaps, hStream, hReader, hFormatter)){
					bResult	= false;
				}
			}
			break;

			// An unknown version reads no body, so the next four bytes are still read as the
			// marker.
			default:
				//invalid save
				//we cannot recurse because the arrays may not be null or something
				bResult	= false;
				break;
			}

			//read safeguard
			const int _SAFEGUARD_SAVE	= 1103783461;

			// A mismatch with the saved marker marks the load as failed.
			int iSafeStuff		= hReader.ReadInt32();

			if(iSafeStuff != _SAFEGUARD_SAVE)
			{
				bResult	= false;
			}

		
			return(bResult);
		}

		/// <summary>
		/// Sets every element reference to null so a load can rebuild only what the save contains.
		/// </summary>
		private void _ClearElements()
		{
			m_hBox				= null;
			m_hBreakdown		= null;
			m_hCancelButton		= null;
			m_hControlBox		= null;
			m_hHeading			= null;
			m_hOKButton			= null;
			m_hSummary			= null;
			m_haxBitmapBorders	= null;
			m_haxBitmapLabels	= null;
			m_haxBitmaps		= null;
		}

		/// <summary>
		/// Frames, labels and images are read in that order, matching SaveToStream. A count of zero
		/// leaves that array null, as _ClearElements left it.
		/// </summary>
		private bool _LoadBitmapElements(int iNumBorders, int iNumLabels, int iNumBitmaps, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bResult	= true;

			if(iNumBorders > 0)
			{
				m_haxBitmapBorders	= new Interface_Element_Box[iNumBorders];
				for(int i=0;i<iNumBorders;i++)
				{
					m_haxBitmapBorders[i]	= new Interface_Element_Box();
					if(!m_haxBitmapBorders[i].LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
			}

			if(iNumLabels > 0)
			{
				m_haxBitmapLabels	= new Interface_Element_Text[iNumLabels];
				for(int i=0;i<iNumLabels;i++)
				{
					m_haxBitmapLabels[i]	= new Interface_Element_Text();
					if(!m_haxBitmapLabels[i].LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
			}

			if(iNumBitmaps > 0)
			{
				m_haxBitmaps		= new Interface_Element_Bitmap[iNumBitmaps];
				for(int i=0;i<iNumBitmaps;i++)
				{
					m_haxBitmaps[i]			= new Interface_Element_Bitmap();
					if(!m_haxBitmaps[i].LoadFromStream(this, hStream, hReader, hFormatter)){
						bResult	= false;
					}
				}
			}

			return(bResult);
		}
		#endregion

		/// <summary>
		/// Elements call back here to ask the form to repaint their area.
		/// </summary>
		public override void OnInvalidateArea(Rectangle xArea)
		{
			m_hForm.Invalidate(xArea);
		}

		/// <summary>
		/// The button's raised state is ignored, so any toggle of ID 0 sets Finished and any toggle
		/// of ID 1 sets CancelRequested.
		/// </summary>
		public override void OnButtonToggle(int iButtonID, bool bRaised)
		{
			if(iButtonID == 0){
				m_bFinished = true; //OK
			}else if(iButtonID == 1){
				m_bCancelRequested = true; //cancel
			}
		}

#region "Pseudo-events"
		/// <summary>
		/// returns true if the OK button has been pressed
		/// </summary>
		public bool Finished {
			// Finished is set only by OnButtonToggle and cleared only by Initialise.
			get{return(m_bFinished);}
		}

		public bool CancelRequested {
			get{return(m_bCancelRequested);}
			// The setter lets the caller clear a handled cancel request.
			set{m_bCancelRequested = value;}
		}
		#endregion
#region Member variables

/// <summary>
/// The raised outer board box and the sunken workout panel.
/// </summary>
protected Interface_Element_Box		m_hBox, m_hControlBox;
	protected Interface_Element_Text	m_hHeading;
	/// <summary>
	/// A three-column table of stages: number, category and game name.
	/// </summary>
	protected Interface_Element_Table	m_hBreakdown;
	protected Interface_Element_Text	m_hSummary;
	protected Interface_Element_Button	m_hOKButton, m_hCancelButton;

	/// <summary>
	/// Per-stage frame, image and number label; all three are null when no stage images are shown.
	/// </summary>
	protected Interface_Element_Box[]	m_haxBitmapBorders;
	protected Interface_Element_Bitmap[]m_haxBitmaps;
	protected Interface_Element_Text[]	m_haxBitmapLabels;

	/// <summary>
	/// The gradient drawn behind the interior.
	/// </summary>
	protected Bitmap					m_hBackground;
	protected Rectangle					m_xInnerRect, m_xBackgroundRect;

	/// <summary>
	/// Font size shared by the summary heading and the table rows.
	/// </summary>
	protected int						m_iSummaryFontSize;

	/// <summary>
	/// Stops SetWorkout from adding the same rows twice.
	/// </summary>
	protected bool						m_bWorkoutSet;
	protected bool						m_bCancelRequested;
#endregion
		/// <summary>
		/// Adds one table row per workout stage, once per initialisation. The category and name
		/// strings are found by adding the enum values to the first text ID of each group.
		/// </summary>
		public void SetWorkout()
		{
			if(!m_bWorkoutSet)
			{
				//get layout options
				Tiger_Layout_Options hLayout	= Game_Data_System.GetLayoutOptions();

				// SetWorkout can also be called from outside Initialise, so it checks the layout
				// options itself.
				if(hLayout == null){
					throw new Tiger_Generic_Exception("Could not get layout options");
				}

				//get workout
				Tiger_Workout hWorkout			= Tiger_Game_System.CurrentWorkout;

				if(hWorkout != null){
					for(int i=0;i<hWorkout.NumStages;i++)
					{
						TIGER_GAME_TYPE	eGameType	= hWorkout.GetGameType(i);
						TIGER_GAME_CATEGORY	eGameCategory	= hWorkout.GetGameCategory(i);

						Color			hColour	= hLayout.BoardFontColour;
						m_hBreakdown.AddText(	i+1 + ".", 0, hLayout.InterfaceFontName, 8, m_iSummaryFontSize, hColour, false);

						hColour			= hLayout.BoardFontColour;
						m_hBreakdown.AddText(	Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GAME_TYPE_0 + (int)eGameCategory),	1, hLayout.InterfaceFontName, 8, m_iSummaryFontSize, hColour, false);

						hColour			= hLayout.BoardFontColour;
						m_hBreakdown.AddText(	Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0 + (int)eGameType), 2, hLayout.InterfaceFontName, 8, m_iSummaryFontSize, hColour, false);
					}
				}

				m_bWorkoutSet	= true;
			}
		}

		/// <summary>
		/// Does nothing on this screen.
		/// </summary>
		public override void GiveUp()
		{
			//do nothing
		}

#region SaveData
//wee versions
#region Save_V0 class
		[Serializable()]
		class SaveData_V0 
		{
			public bool				m_bBoxExists;
			public bool				m_bControlBoxExists;
			public bool				m_bHeadingExists;
			public bool				m_bBreakdownExists;
			public bool				m_bSummaryExists;
			public bool				m_bOKButtonExists;
			public int				m_iNumBitmapBorders;
			public int				m_iNumBitmaps;
			public int				m_iNumBitmapLabels;
			public Rectangle		m_xInnerRect;
			public Rectangle		m_xBackgroundRect;
			public int				m_iSummaryFontSize;
			public bool				m_bWorkoutSet;
		}
#endregion

		/// <summary>
		/// The attribute applies to SaveData_V1 below; the region directive between them does not
		/// change that.
		/// </summary>
		[Serializable()]
#region Save_V1 class
		class SaveData_V1 
		{
			public bool				m_bBoxExists;
			public bool				m_bCancelButtonExists;
			public bool				m_bCancelRequested;
			public bool				m_bControlBoxExists;
			public bool				m_bHeadingExists;
			public bool				m_bBreakdownExists;
			public bool				m_bSummaryExists;
			public bool				m_bOKButtonExists;

			public int				m_iNumBitmapBorders;
			public int				m_iNumBitmaps;
			public int				m_iNumBitmapLabels;

			public Rectangle		m_xInnerRect;
			public Rectangle		m_xBackgroundRect;
			public int				m_iSummaryFontSize;
			public bool				m_bWorkoutSet;
		}
#endregion

#endregion


	}
}
