/*
 * Runs one falling-values mini game inside a Windows Forms board. NextRound lays out a square play
 * area and side panels and builds one elliptical button bitmap per game value; HandleTimer walks
 * background cows and drops the enabled buttons; HandleMouse judges clicks; Render paints whatever
 * the current COWS_STATE calls for. A value whose Answer is true must be clicked before it lands
 * and any other must be left to land, and either mistake enters the fail state, while resolving
 * every value ends the round through ProcessFinish. Cow and button coordinates are kept in
 * hundredths of a pixel, and cursor hide/show requests are queued as flags and carried out during
 * Render. SaveToStream and LoadFromStream write and read one fixed sequence of fields, images and
 * sub-elements, bracketed by a version number and a trailing tag.
 */
namespace BrainTrainer
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	/// <summary>
	/// Keeps all layout and animation state in fields, so HandleTimer, HandleMouse and Render,
	/// which are called separately, all see one shared picture; m_eState decides which of them does
	/// any work.
	/// </summary>
	class Tiger_Cows_Interface : Tiger_Interface
	{
		// m_hScore has max stages
		// m_hGame has completed rounds/stages

		private const int s_iSAVE_GAME_INTERFACE_VERSION_0 = 0;
		/// <summary>
		/// Written after every other piece of saved data and compared on load; a mismatch makes
		/// LoadFromStream return false, which catches a stream that was read out of step.
		/// </summary>
		private const int s_iMAGIC_NUMBERTAG = 200149148;
		 
		/// <summary>
		/// Same object as the game passed to Initialise or LoadFromStream, cast so the values,
		/// target and round/stage counters can be read.
		/// </summary>
		protected Tiger_Game_Cows m_hGame;
		protected Interface_Element_Capture_Grid m_hGrid;
		/// <summary>
		/// One button per game value, indexed like m_hGame.GetValue; Enabled means the button is
		/// falling and clickable, so a disabled one is either not yet released or already resolved.
		/// </summary>
		protected Interface_Element_Moveable_Bitmap []m_haxButtons;
		/// <summary>
		/// Background1 fills the interior every frame; Background2 fades in over it when the game
		/// is failed.
		/// </summary>
		protected Image m_hBackground1;
		protected Image m_hBackground2;
		protected Image m_hGoodCow;
		protected Image m_hBadCow;
		/// <summary>
		/// Horizontally flipped copies, used for cows whose direction is -1, which walk right.
		/// </summary>
		protected Image m_hGoodCowReverse;
		protected Image m_hBadCowReverse;
		/// <summary>
		/// Drawn centred on m_iMouseX/m_iMouseY in place of the system cursor while m_bCursorHidden
		/// is set.
		/// </summary>
		protected Image m_hCursor;
		/// <summary>
		/// One row per cow: offset above the interior bottom, size and direction, read through
		/// COWS_INDICES. Offset and size are in 1/1024ths of the interior width, so a size of 1024
		/// would make a cow as tall as the interior is wide.
		/// </summary>
		protected int [,]m_haaiCowPosSizeDir;
		/// <summary>
		/// Cow left edges in hundredths of a pixel, so a cow still moves when one tick's movement
		/// is under a pixel.
		/// </summary>
		protected int []m_haiCowXPos;
		/// <summary>
		/// Positive values are milliseconds the cow keeps walking; negative values are milliseconds
		/// it stands still before walking again.
		/// </summary>
		protected int []m_haiCowTimers;
		/// <summary>
		/// Button top edges in hundredths of a pixel; each bitmap is placed at this value divided
		/// by 100.
		/// </summary>
		protected int []m_haiButtonYPos;
		/// <summary>
		/// Row count of m_haaiCowPosSizeDir; every cow loop runs to this count, so it must match
		/// the table.
		/// </summary>
		protected int m_iNumCows;
		/// <summary>
		/// Index of the target value's text element in the info list.
		/// </summary>
		protected int m_iTargetRef;
		/// <summary>
		/// Raised by Show(true) and lowered by Show(false); starts at 1 because the system cursor
		/// is visible.
		/// </summary>
		protected int m_iShowCount;
		
		/// <summary>
		/// Indices returned by AddText on m_hFailure; the explanation index is the one whose text
		/// gets replaced with the reason for a failure.
		/// </summary>
		protected int m_iFailedHeaderRef;
		protected int m_iFailedExplanationRef;
		protected int m_iFailedClickRef;

		/// <summary>
		/// Indices returned by AddText on m_hInstructions.
		/// </summary>
		protected int m_iInstructionsHeaderRef;
		protected int m_iInstructionsExplanationRef;
		protected int m_iInstructionsClickRef;

		/// <summary>
		/// Milliseconds until the next button is released; it is reloaded from the stage's spawn
		/// rate each time it reaches zero or below.
		/// </summary>
		protected int m_iSpawnTimer;
		/// <summary>
		/// Milliseconds into the white wash between rounds: 0 to 1000 fades in, 1000 to 1500 holds,
		/// 1500 to 2500 fades out.
		/// </summary>
		protected int m_iTransitionTimer;
		/// <summary>
		/// Last pointer position, used to paint the custom cursor and to invalidate the spot it
		/// leaves.
		/// </summary>
		protected int m_iMouseX;
		protected int m_iMouseY;

		/// <summary>
		/// True while the system cursor is hidden and m_hCursor is drawn instead.
		/// </summary>
		protected bool m_bCursorHidden;
		/// <summary>
		/// Set by Show and cleared by Render, which makes the actual form cursor call at paint
		/// time.
		/// </summary>
		protected bool m_bRequestShowCursor;
		protected bool m_bRequestHideCursor;

		/// <summary>
		/// Values resolved correctly this round, whether clicked or let through; drives
		/// PercentOfStageCompleted.
		/// </summary>
		protected int m_iStageMoves;
		/// <summary>
		/// Index of the next button to release; buttons are released strictly in index order.
		/// </summary>
		protected int m_iCurrentSpawn;
		/// <summary>
		/// Highest button index resolved so far, or the index of the button that failed;
		/// ProcessFinish only looks for the round's end once this equals the last index.
		/// </summary>
		protected int m_iFailedSpawn;
		/// <summary>
		/// Current phase; HandleTimer, HandleMouse and Render each branch on it.
		/// </summary>
		protected COWS_STATE m_eState;
		
		/// <summary>
		/// All setup happens in Initialise or LoadFromStream.
		/// </summary>
		public Tiger_Cows_Interface()
		{
		}

		/// <summary>
		/// Prepares a fresh game: checks the options, sets the total step count, builds the first
		/// round through NextRound, then opens on the instructions panel.
		/// </summary>
		public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
		{
			// Do base class intialisation

			base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);
			// Cast before NextRound, which reads NumValues, Round, Stage and MultiplesTarget from
			// it.
			m_hGame = (Tiger_Game_Cows)hCurrentGame;
			m_iTransitionTimer = 0;
			m_bCursorHidden = false;
			m_bRequestShowCursor = false;
			m_bRequestHideCursor = false;
			m_iShowCount = 1; // Cursor is initially showing

			// Set up some stats from the game settings

			Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
			// Without options no layout or timing can be worked out, so initialisation stops here
			// with an exception.
			if(xGameOptions == (Tiger_Game_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}
			// Counted in rounds, e.g. 3 rounds per stage and 4 stages give 12, because
			// ProcessFinish raises StagesCompleted once per round.
			m_hScore.TotalStages = xGameOptions.Cows.NumRoundsPerStage * xGameOptions.Cows.NumStages;
			NextRound(hDisplay, hGraphics);
			// Set after NextRound so that whatever NextRound did to the state is overridden and
			// every new game starts with the instructions.
			m_eState = COWS_STATE.COWS_STATE_INSTRUCTIONS;
		}

		/// <summary>
		/// Rebuilds the whole round from the client rectangle and the options: a square play area
		/// at top left, an info panel and a help panel to its right, three message panels, fresh
		/// button bitmaps, fresh cow positions and cleared spawn counters.
		/// </summary>
		public override void NextRound(DisplayData hDisplay, Graphics hGraphics)
		{
			base.NextRound(hDisplay, hGraphics);

			Tiger_Layout_Options xLayoutOptions;

			xLayoutOptions = Game_Data_System.GetLayoutOptions();
			Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
			if(xGameOptions == (Tiger_Game_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			if(xLayoutOptions == (Tiger_Layout_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get layout options");
			}

			// Set up board dimensions

			m_iStageMoves = 0;
			// Cleared so a confirmation click from the previous round cannot satisfy IsFinished or
			// IsFailed.
			m_bValidated = false;

			// Set up the board

			int iBoardMarginX = (int)xLayoutOptions.MinMargin;
			int iBoardMarginY = (int)xLayoutOptions.MinMargin;

			// Main board

			int iMinDimension = (hDisplay.ClientRect.Width - iBoardMarginX * 2);
			if(iMinDimension > (hDisplay.ClientRect.Height - iBoardMarginY * 2))
			{
				iMinDimension = (hDisplay.ClientRect.Height - iBoardMarginY * 2);
			}

			m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iBoardMarginX, hDisplay.ClientRect.Top + iBoardMarginY, hDisplay.ClientRect.Width - iBoardMarginX * 2, hDisplay.ClientRect.Height - iBoardMarginY * 2);

			// Anchored at the board's top-left corner; the space to its right is left for the info
			// panels.
			m_xPuzzleRect = new Rectangle(m_xBoardRect.X, m_xBoardRect.Y, iMinDimension, iMinDimension);

			Color xPlayAreaColour = xLayoutOptions.BoardColour;
			m_hPlayArea = new Interface_Element_Box(m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, xPlayAreaColour);

			// Content inside of surround

			int iSurroundMargin = m_hPlayArea.GetMargin();
			// Interior inside the raised border; cows, buttons, fades and hit testing all work
			// within this rectangle.
			m_xIntRect = new Rectangle(m_xPuzzleRect.Left+iSurroundMargin, m_xPuzzleRect.Top+iSurroundMargin, m_xPuzzleRect.Width - iSurroundMargin*2, m_xPuzzleRect.Height - iSurroundMargin*2);

			// And where we will draw our info

			Rectangle xInfoListRect = new Rectangle(m_xPuzzleRect.Right + iBoardMarginX, m_xPuzzleRect.Top, m_xBoardRect.Size.Width - (m_xPuzzleRect.Size.Width + iBoardMarginX), m_xBoardRect.Size.Height);

			Color xListColour = xLayoutOptions.BoardColour;

			m_hInfoList = new Interface_Element_Dynamic_Text((int)xInfoListRect.X, (int)xInfoListRect.Y, (int)xInfoListRect.Size.Width, (int)xInfoListRect.Size.Height, xLayoutOptions.MinMargin/3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, xListColour, 1);

			// Work out our score details and set all of the text, getting the size of the text field

			int iInfoPointSize = 80;	// Note, will get recalculated inside of interface element

			// Size of individual text items
			int iTextSize = m_xBoardRect.Width * 50 / 1000;

			// Text size is 5 percent of the board width, so a 1000-pixel-wide board gives 50.
			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_HEADER_01), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 0);
			int iRounds = xGameOptions.Cows.NumRoundsPerStage * xGameOptions.Cows.NumStages;
			// Rounds finished before this one across all stages; e.g. Stage 1, Round 2 with 3
			// rounds per stage gives 5, so with 2 stages the panel shows 6/6.
			int iCompletedRounds = m_hGame.Round + m_hGame.Stage * xGameOptions.Cows.NumRoundsPerStage;
			m_iStageRef = m_hInfoList.AddText(String.Format("{0}/{1}", iCompletedRounds + 1, iRounds), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 1);

			// Boundary
			m_hInfoList.AddSectionBoundary((int)xLayoutOptions.BorderThickness, xLayoutOptions.BorderColour);

			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_HEADER_02), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 0);
			// Integer percentage of rounds already done; 5 of 6 gives 83%.
			m_iPercentRef = m_hInfoList.AddText(String.Format("{0}%", iCompletedRounds*100 / iRounds), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 1);

			m_hInfoList.AddSectionBoundary((int)xLayoutOptions.BorderThickness, xLayoutOptions.BorderColour);

			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_HEADER_03b), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 0);
			m_iTargetRef = m_hInfoList.AddText(String.Format("{0}", m_hGame.MultiplesTarget), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 1);

			// Sizing comes first because the help panel is placed below this panel's measured
			// height.
			m_hInfoList.SizeElements(hGraphics);

			// And now we can work out where the two subsequent panels go

			Rectangle xInfoListNetSize = m_hInfoList.Bounds;
			// The info panel's column is cut to its sized height, and the help panel fills the
			// rest of the column one margin below it.
			Rectangle xInfoHelpSubheading = new Rectangle(xInfoListRect.Left, xInfoListRect.Top, xInfoListRect.Width, xInfoListNetSize.Height);
			Rectangle xInfoHelpList = new Rectangle(xInfoListRect.Left, xInfoHelpSubheading.Bottom+iBoardMarginY, xInfoListRect.Width, m_xBoardRect.Height - (xInfoHelpSubheading.Height + iBoardMarginY));

			Color xHelpListColour = xLayoutOptions.BoardColour;
			m_hHelpList = new Interface_Element_Dynamic_Text((int)xInfoHelpList.X, (int)xInfoHelpList.Y, (int)xInfoHelpList.Size.Width, (int)xInfoHelpList.Size.Height, xLayoutOptions.MinMargin/3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, xHelpListColour, 1);

			m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_0), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 18, 0);
			m_hHelpList.AddText(String.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_1), m_hGame.MultiplesTarget), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iInfoPointSize, 10, 1);

			// And set up subelements for targets.

			int iSuccessPointSize = 90;

			Color xSuccessColour = xLayoutOptions.BoardColour;
			int iClickTextSize = m_xBoardRect.Width * 20 / 1000;
			
			// Success, failure and instruction panels share this box: three fifths of the play
			// area's width, centred horizontally, covering its lower half.
			m_hSuccess = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Size.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Size.Height / 2, m_xPuzzleRect.Size.Width * 3 / 5, m_xPuzzleRect.Size.Height / 2, xLayoutOptions.MinMargin/2, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, xSuccessColour, 2);

			m_iSuccessRef = m_hSuccess.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_SUCCESS), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iSuccessPointSize, 18, 0);
			m_hSuccess.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_CLICK_MOUSE), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iClickTextSize, iSuccessPointSize, 18, 1);

			int iTarget = m_hGame.MultiplesTarget;

			Color xFailureColour = xLayoutOptions.BoardColour;
			m_hFailure = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Size.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Size.Height / 2, m_xPuzzleRect.Size.Width * 3 / 5, m_xPuzzleRect.Size.Height / 2, xLayoutOptions.MinMargin/2, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, xFailureColour, 2);

			m_iFailedHeaderRef = m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_HEADER_08), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iSuccessPointSize, 18, 0);
			// Its index lets the failure paths replace this element's text with the reason for the
			// failure.
			m_iFailedExplanationRef = m_hFailure.AddText(String.Format("mmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm\nmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmmm\nmmmmmmmmmmmmmmmmmmmmmmmm"), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iSuccessPointSize, 18, 1);
			m_iFailedClickRef = m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_CLICK_MOUSE), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iClickTextSize, iSuccessPointSize, 18, 2);

			Color xInstructionsColour = xLayoutOptions.BoardColour;

			m_hInstructions = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Size.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Size.Height / 2, m_xPuzzleRect.Size.Width * 3 / 5, m_xPuzzleRect.Size.Height / 2, xLayoutOptions.MinMargin/2, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_RAISED, xInstructionsColour, 2);

			m_iInstructionsHeaderRef = m_hInstructions.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_INSTRUCTIONS), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iSuccessPointSize, 18, 0);
			m_iInstructionsExplanationRef = m_hInstructions.AddText(String.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_COWS_INSTRUCTIONS), iTarget), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iTextSize, iSuccessPointSize, 18, 1);
			m_iInstructionsClickRef = m_hInstructions.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_GENERIC_CLICK_MOUSE), xLayoutOptions.InterfaceFontName, xLayoutOptions.BoardFontColour, iClickTextSize, iSuccessPointSize, 18, 2);

			// Set up player graphic

			m_hBackground1 = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_GENERIC_BACKGROUND_01);
			m_hBackground2 = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_GENERIC_BACKGROUND_02);
			m_hGoodCow = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_COW);
			m_hBadCow = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_COW_02);
			// new Bitmap(Image) builds separate bitmaps, so the flips below leave m_hGoodCow and
			// m_hBadCow facing their original way.
			m_hGoodCowReverse = new Bitmap(Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_COW));
			m_hBadCowReverse = new Bitmap(Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_COW_02));
			m_hCursor = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_TARGET);
			m_hGoodCowReverse.RotateFlip(RotateFlipType.RotateNoneFlipX);
			m_hBadCowReverse.RotateFlip(RotateFlipType.RotateNoneFlipX);

			// initialise cows

			InitialiseCows();

			// set up buttons and their start positions

			InitialiseButtons(hGraphics);

			// Set up our drop times

			m_iSpawnTimer = 1000;
			// Spawn counters restart for the new round; HandleMouse clears them again and zeroes
			// the spawn timer when play begins.
			m_iCurrentSpawn = 0;
			m_iFailedSpawn = 0;

			// If we were around during a transition, we're no more

			if(m_eState == COWS_STATE.COWS_STATE_PULSING)
			{
				// A round that ended in PULSING resumes the transition as BETWEEN;
				// m_iTransitionTimer is kept, so HandleTimer carries on with the fade-out and then
				// shows the instructions.
				m_eState = COWS_STATE.COWS_STATE_BETWEEN;
				OnInvalidateArea(m_xIntRect);
			}
		}

		/// <summary>
		/// Restores the system cursor directly, since a pending request flag would only be honoured
		/// by a later Render.
		/// </summary>
		public override void OnExit()
		{
			m_hForm.ShowCursor();
		}

		/// <summary>
		/// Builds one elliptical button bitmap per game value, all the same size so the longest
		/// name fits, and parks each one just above the interior at a random x. The ellipse is
		/// sized so the corners of the widest and tallest text box touch its rim.
		/// </summary>
		public void InitialiseButtons(Graphics hGraphics)
		{
			Tiger_Layout_Options xLayoutOptions;

			xLayoutOptions = Game_Data_System.GetLayoutOptions();
			Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
			if(xGameOptions == (Tiger_Game_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			if(xLayoutOptions == (Tiger_Layout_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get layout options");
			}

			// Work out maximum size of button text

			m_haxButtons = new Interface_Element_Moveable_Bitmap[m_hGame.NumValues];

			// Set up bitmaps to represent our values

			int iMaxStringWidth = 0;
			int iMaxStringHeight = 0;

			// Font is 3 percent of the board width, in pixels.
			int iFontSize = m_xBoardRect.Width * 30 / 1000;
			int iCounter;

			for(iCounter = 0; iCounter < m_hGame.NumValues; iCounter++)
			{
				Size xTextSize = Interface_Element_Text.MeasureSpace(m_hGame.GetValue(iCounter).Name, xLayoutOptions.BoardFontName, iFontSize, hGraphics);

				if(xTextSize.Width > iMaxStringWidth) iMaxStringWidth = xTextSize.Width;
				if(xTextSize.Height > iMaxStringHeight) iMaxStringHeight = xTextSize.Height;
			}

			// Half the ellipse width: sqrt(2) times the text width makes an ellipse that passes
			// through the text box corners.
			float fMaxRadius = (float)(Math.Sqrt(2) * iMaxStringWidth) / 2.0f;

			// Work out width and height based on text area

			float fMulBy = (float)Math.Sqrt((iMaxStringHeight * iMaxStringHeight) / (4.0 * fMaxRadius * fMaxRadius - iMaxStringWidth * iMaxStringWidth));

			// Since 4r² - w² equals w², fMulBy is text height over text width, so fWidth is half
			// the ellipse height; e.g. 100x40 text gives r = 70.71, fMulBy = 0.4 and fWidth =
			// 28.28.
			float fWidth = fMaxRadius * fMulBy;
			float fHeight = fMaxRadius;

			// iWidth takes the horizontal half-size held in fHeight and iHeight the vertical one
			// held in fWidth; for 100x40 text that is 71 and 29, so the bitmap is 142x58.
			int iWidth = (int)Math.Ceiling(fHeight);
			int iHeight = (int)Math.Ceiling(fWidth);

			int iBitmapWidth = iWidth * 2;
			int iBitmapHeight = iHeight * 2;

			m_haiButtonYPos = new int[m_hGame.NumValues];

			// And double up
			
			for(iCounter = 0; iCounter < m_hGame.NumValues; iCounter++)
			{
				// 32-bit ARGB so the area outside the ellipse can stay transparent.
				Bitmap hBitmap = new Bitmap(iBitmapWidth, iBitmapHeight, PixelFormat.Format32bppArgb);
				Graphics hTempGraphics = Graphics.FromImage(hBitmap);

				// ARGB zero is fully transparent black; filling with it leaves every pixel clear
				// before the ellipse is drawn.
				Color xTransparent = Color.FromArgb(0);

				hTempGraphics.FillRectangle(new SolidBrush(xTransparent), 0, 0, iBitmapWidth, iBitmapHeight);
				hTempGraphics.SmoothingMode = SmoothingMode.AntiAlias;

				Color xBorderColour = xLayoutOptions.BoardColour;
				// Inset by 3 pixels with 7 taken off the size so the anti-aliased edge and the
				// outline stay inside the bitmap.
				hTempGraphics.FillEllipse(new SolidBrush(xBorderColour), 3, 3, iBitmapWidth-7, iBitmapHeight-7);

				// Draw black outlines

				Color xBlackLineColour = xLayoutOptions.ButtonBlacklineColour;
				hTempGraphics.DrawEllipse(new Pen(xBlackLineColour, 1), 3, 3, iBitmapWidth-7, iBitmapHeight-7);

				// Choose rendering type depending on font size

				if(iFontSize < 80)	// New boundary at smaller text as we're having issues
				{
					hTempGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				}
				else
				{
					hTempGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				}

				// Print text

				Size xTextSize = Interface_Element_Text.MeasureSpaceExact(m_hGame.GetValue(iCounter).Name, xLayoutOptions.BoardFontName, iFontSize, hGraphics);

				// Centres the exactly measured text in the bitmap; DrawString uses
				// GenericTypographic so the drawn text matches that tight measurement.
				int iTextX = iBitmapWidth/2 - xTextSize.Width/2;
				int iTextY = iBitmapHeight/2 - xTextSize.Height/2;

				Color xTextColour = xLayoutOptions.BoardFontColour;
				hTempGraphics.DrawString(m_hGame.GetValue(iCounter).Name, new Font(xLayoutOptions.BoardFontName, iFontSize, GraphicsUnit.Pixel), new SolidBrush(xTextColour), iTextX, iTextY, StringFormat.GenericTypographic);

				// OK, create an interface element

				// x must ensure button is totally within our display area

				int iMaxX = m_xIntRect.Left;
				// iMaxX holds the left limit and iMinX the last x at which the whole bitmap still
				// fits, so Random.Next needs the interior to be at least one button wide or it
				// throws.
				int iMinX = m_xIntRect.Right - iBitmapWidth;

				int iX = m_hRNG.Next(iMaxX, iMinX);
				// Starts one bitmap height above the interior's top so the button slides into
				// view.
				int iY = m_xIntRect.Top - iBitmapHeight;

				m_haxButtons[iCounter] = new Interface_Element_Moveable_Bitmap(hBitmap, iX, iY, iBitmapWidth, iBitmapHeight, iBitmapWidth/2, iBitmapHeight/2, 0, true, false, false, this, iCounter);
				m_haxButtons[iCounter].Enabled = false; // Turn them on as buttons die
				// Stored in hundredths like the cow positions.
				m_haiButtonYPos[iCounter] = iY * 100;
			}
		}

		/// <summary>
		/// Sets up four cows from a fixed table, each at a random x from fully off the left edge to
		/// the right edge and with a random timer from -4000 to 999, so some start walking at once
		/// and others wait up to four seconds.
		/// </summary>
		public void InitialiseCows()
		{
			m_iNumCows = 4;

			int [,]aiCows =
			{
				// Position from bottom (1024 is full height/width of playfield), Size 0-1024, Direction left/right = -1/1
				{295, 182, 1},
				{400, 100, -1},
				{440, 60, -1},
				{448, 48, 1},
			};

			m_haaiCowPosSizeDir = aiCows;
			m_haiCowXPos = new int[m_iNumCows];
			m_haiCowTimers = new int[m_iNumCows];

			for(int iCounter = 0; iCounter < m_iNumCows; iCounter++)
			{
				// Set x position to be within rect left -cowwidth right

				// Cow width world = size * cowwidth (cowheight * 0.625) * width / 1024

				int iCowWidth = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_hGoodCow.Width / m_hGoodCow.Height * m_xIntRect.Width / 1024;

				// Chosen between one cow width left of the interior and its right edge, then
				// stored in hundredths.
				m_haiCowXPos[iCounter] = (m_hRNG.Next((int)m_xIntRect.Left - iCowWidth, (int)m_xIntRect.Right))*100;
				m_haiCowTimers[iCounter] = m_hRNG.Next(-4000, 1000);
			}
		}

		/// <summary>
		/// Advances each cow by one tick. A cow alternates walking for 500 to 999 ms and standing
		/// for 4000 to 8999 ms, covering about its own width per second scaled by interior width /
		/// 1024, and once fully out it reappears on the far side and waits before walking in.
		/// </summary>
		public void UpdateCows(int iInterval)
		{
			// Update cow positions

			for(int iCounter = 0; iCounter < m_iNumCows; iCounter++)
			{
				// Only update position if off screen, if its timer is positive

				if(m_haiCowTimers[iCounter] < 0)
				{
					m_haiCowTimers[iCounter] += iInterval;

					// When the wait is over the cow gets a walk time of 500 to 999 ms.
					if(m_haiCowTimers[iCounter] >= 0)
					{
						m_haiCowTimers[iCounter] = m_hRNG.Next(500, 1000);
					}
				}
				else
				{
					// Decrement timer

					m_haiCowTimers[iCounter] -= iInterval;

					// Work out new position and dirty rect

					int iInitialX;
					int iNewX;

					int iWidth, iHeight;
					iWidth = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_hGoodCow.Width / m_hGoodCow.Height * m_xIntRect.Width / 1024;
					iHeight = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_xIntRect.Width / 1024;

					iInitialX = m_haiCowXPos[iCounter]/100;
					// Direction 1 subtracts, so those cows walk left and -1 cows walk right; e.g.
					// width 227, a 40 ms tick and an 800-wide interior give 100*9080/1000 = 908,
					// then 908*800/1024 = 709 hundredths, about 7 pixels.
					m_haiCowXPos[iCounter] -= m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_DIR] * 100 * (iWidth*iInterval) / 1000 * m_xIntRect.Width / 1024;
					iNewX = m_haiCowXPos[iCounter]/100;

					// The dirty rectangle spans both the old and new x so no trail is left behind.
					int iX1 = iInitialX<iNewX? iInitialX : iNewX;
					int iX2 = iInitialX>iNewX? iInitialX : iNewX;

					// Ground line: interior bottom minus the table offset, in 1/1024ths of the
					// interior width.
					int iY = m_xIntRect.Bottom - (m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_POS_Y] * m_xIntRect.Width / 1024);

					// A finished walk turns into a 4000 to 8999 ms stand, with a one in fifteen
					// chance of a moo.
					if(m_haiCowTimers[iCounter] < 0)
					{
						m_haiCowTimers[iCounter] = -m_hRNG.Next(4000, 9000);

						if(m_hRNG.Next(0, 15) == 0)
						{
							Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_COWS_MOO);
						}
					}

					// One pixel of margin on each side covers the edges; the rectangle extends
					// upward from iY because cows are drawn standing on iY.
					Rectangle xDirtyRect = new Rectangle(iX1-1, iY-(iHeight+1), iWidth + (iX2-iX1) + 2, iHeight+2);
					OnInvalidateArea(xDirtyRect);

					// After updating, check for leaving edge of area

					if(m_haiCowXPos[iCounter] < ((int)m_xIntRect.Left - iWidth) * 100 && m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_DIR] > 0)
					{
						// A left-walking cow fully past the left edge reappears just beyond the
						// right edge and waits before walking in; the next branch mirrors this for
						// right-walking cows.
						m_haiCowXPos[iCounter] = ((int)m_xIntRect.Right+1) * 100;
						m_haiCowTimers[iCounter] = -m_hRNG.Next(4000, 9000);
					}
					else if(m_haiCowXPos[iCounter] > (int)m_xIntRect.Right * 100 && m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_DIR] < 0)
					{
						m_haiCowXPos[iCounter] = ((int)m_xIntRect.Left - (iWidth+1)) * 100;
						m_haiCowTimers[iCounter] = -m_hRNG.Next(4000, 9000);
					}
				}
			}
		}

		/// <summary>
		/// Releases the next button when the spawn timer runs out and moves every enabled button
		/// down. A button that reaches the bottom fails the game if its Answer is true, or
		/// otherwise counts as correctly let through, and is switched off in both cases.
		/// </summary>
		public void UpdateButtons(int iInterval)
		{
			int iCounter;

			// First, find buttons that are turned off to turning them on

			Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
			if(xGameOptions == (Tiger_Game_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			// Update spawn position

			m_iSpawnTimer -= iInterval;
			
			if(m_iSpawnTimer <= 0)
			{
				// Spawn next item

				m_iSpawnTimer = xGameOptions.Cows.GetSpawnRate(m_hGame.Stage);

				// Once every button has been released, further timer expiries do nothing.
				if(m_iCurrentSpawn < (int)m_hGame.NumValues)
				{
					m_haxButtons[m_iCurrentSpawn].Enabled = true;
					m_iCurrentSpawn++;
				}

			}

			for(iCounter = 0; iCounter < m_hGame.NumValues; iCounter++)
			{
				// Each button falls the interior height in FallTime ms: e.g. height 600, a 40 ms
				// tick and FallTime 6000 give 600*100*40/6000 = 400 hundredths, 4 pixels per tick.
				if(m_haxButtons[iCounter].Enabled == true)
				{
					// Update bitmap position

					m_haiButtonYPos[iCounter] += ((int)m_xIntRect.Height * 100 * iInterval / xGameOptions.Cows.FallTime);

					// Get the bounds of the button

					if(m_haiButtonYPos[iCounter] >= ((int)m_xIntRect.Bottom - m_haxButtons[iCounter].GetSize().Height) * 100)
					{
						// Stop here and switch off interface element

						m_haiButtonYPos[iCounter] = ((int)m_xIntRect.Bottom - m_haxButtons[iCounter].GetSize().Height) * 100;

						// A value that needed clicking has landed, so the round fails with the
						// landed value's name and breakdown in the explanation.
						if(m_hGame.GetValue(iCounter).Answer == true)
						{
							// Do failure response

							Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_COWS_RETRY);
							// Zeroing m_iFailedTimer starts the failure fade and holds off the
							// confirmation click.
							m_iFailedSpawn = iCounter;
							m_iFailedTimer = 0;
							m_eState = COWS_STATE.COWS_STATE_FAIL;
							Show(true);

							int iMultiple = m_hGame.MultiplesTarget;
							Tiger_Cows_Record xRecord = m_hGame.GetValue(iCounter);
							m_hFailure.SetTextForElement(String.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_3), iMultiple, xRecord.Name, xRecord.Breakdown), m_iFailedExplanationRef);
							OnInvalidateArea(m_xIntRect);
						}
						else 
						{
							// A value rightly let through counts as a correct move; e.g. 3 of 8
							// gives 37 percent.
							m_iStageMoves++;
							// As we're counting upwards from 0
							m_hScore.PercentOfStageCompleted = m_iStageMoves * 100 / m_hGame.NumValues;

							// Gets points analysed later

							if(m_iFailedSpawn < iCounter)
							{
								// Kept at the highest resolved index, since a click can resolve a
								// later button before an earlier one lands.
								m_iFailedSpawn = iCounter;
							}
						}

						// Don't do anything below, just turn off

						m_haxButtons[iCounter].Enabled = false;
					}

					// Invalidate old pos

					Rectangle xDirtyRect = m_haxButtons[iCounter].GetBounds();
					// The old bounds are invalidated before the move and the new bounds after it,
					// so both the vacated and the newly covered areas are repainted.
					OnInvalidateArea(xDirtyRect);

					// Set new position

					Point xPos = m_haxButtons[iCounter].GetPosition();
					// x is fixed once the button is created; only y changes.
					m_haxButtons[iCounter].SetPosition(xPos.X, m_haiButtonYPos[iCounter] / 100);

					// And invalidate it

					Rectangle xDirtyRect2 = m_haxButtons[iCounter].GetBounds();
					OnInvalidateArea(xDirtyRect2);
				}
			}
		}

		/// <summary>
		/// Paints the board and, clipped to the interior, the scene for the current state: cows,
		/// buttons while they matter, the custom cursor, and one overlay for instructions, failure,
		/// the round transition or final success. The previous clip is put back at the end.
		/// </summary>
		public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
		{
			base.Render(hArgs, hDisplay);

			Tiger_Layout_Options xLayoutOptions = Game_Data_System.GetLayoutOptions();
			if(xLayoutOptions == (Tiger_Layout_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get layout options");
			}

			// See if we need to request cursor changes 

			if(m_bRequestShowCursor == true)
			{
				// Cursor calls are made here, at paint time, from flags set by Show; each flag is
				// cleared first so its call happens once.
				m_bRequestShowCursor = false;
				m_hForm.ShowCursor();
			}

			if(m_bRequestHideCursor == true)
			{
				m_bRequestHideCursor = false;
				m_hForm.HideCursor();
			}

			// Draw the general playfield

			m_hPlayArea.Render(hArgs);

			// Draw our list of outstanding options, showing first options as correct then showing done as
			// they're completed

			m_hInfoList.Render(hArgs);
			m_hHelpList.Render(hArgs);

			// Render interface area

			hArgs.Graphics.DrawImage(m_hBackground1, m_xIntRect);
			// Saved so the interior clip below can be undone before returning.
			Region xOldClip = hArgs.Graphics.Clip;
			hArgs.Graphics.SetClip(m_xIntRect);

			// In the fail states the cows are drawn later, under the fading overlay, instead of
			// here.
			if(m_eState != COWS_STATE.COWS_STATE_FAIL && m_eState != COWS_STATE.COWS_STATE_FAIL_FINISHED)
			{
				// Draw cows

				for(int iCounter = m_iNumCows-1; iCounter >= 0; iCounter--)
				{
					// Cows are drawn from the last row to the first, so the large, low cows in the
					// table's early rows paint over the small, far ones.
					int iWidth, iHeight, iX, iY;

					iWidth = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_hGoodCow.Width / m_hGoodCow.Height * m_xIntRect.Width / 1024;
					iHeight = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_xIntRect.Width / 1024;

					iX = m_haiCowXPos[iCounter] / 100;
					iY = m_xIntRect.Bottom - (m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_POS_Y] * m_xIntRect.Width / 1024);

					if(m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_DIR] == 1)
					{
						hArgs.Graphics.DrawImage(m_hGoodCow, iX, iY - iHeight, iWidth, iHeight);
					}
					else
					{
						hArgs.Graphics.DrawImage(m_hGoodCowReverse, iX, iY - iHeight, iWidth, iHeight);
					}
				}
			}

			// Draw buttons

			if(m_eState == COWS_STATE.COWS_STATE_NONE || m_eState == COWS_STATE.COWS_STATE_FAIL || m_eState == COWS_STATE.COWS_STATE_FAIL_FINISHED || (m_eState == COWS_STATE.COWS_STATE_BETWEEN && m_iTransitionTimer < 1000))
			{
				// Buttons show during play, in the fail states, and for the first second of the
				// transition while the white wash is still fading in; only enabled ones are drawn.
				for(int iCounter = 0; iCounter < m_hGame.NumValues; iCounter++)
				{
					// Draw element

					if(m_haxButtons[iCounter].Enabled == true)
					{
						m_haxButtons[iCounter].Render(hArgs);
					}
				}
			}

			// And finish with a nice graphic

			if(m_bCursorHidden)
			{
				// Centred on the last pointer position.
				hArgs.Graphics.DrawImage(m_hCursor, m_iMouseX - m_hCursor.Size.Width/2, m_iMouseY - m_hCursor.Size.Height/2, m_hCursor.Size.Width, m_hCursor.Size.Height);
			}

			// Draw pertinent messages
			// Instructions

			if(m_eState == COWS_STATE.COWS_STATE_INSTRUCTIONS)
			{
				m_hInstructions.Render(hArgs);
			}

			// Success & Failure

			if(m_eState == COWS_STATE.COWS_STATE_FAIL || m_eState == COWS_STATE.COWS_STATE_FAIL_FINISHED)
			{
				// The failure fade runs from 0 to 1 over the first 2000 ms.
				float fFadeTotal = ((float)m_iFailedTimer / 2000.0f);

				if(fFadeTotal > 1.0f) fFadeTotal = 1.0f;

				// 3 pieces of text
				// 0 whole time
				// 1 after some time
				// 2 when confirmable

				// Draw a screen wash over playfield and list

				fFadeTotal = (float)Math.Sqrt((double)fFadeTotal * (double)fFadeTotal * (3 - fFadeTotal*2));

				// After the square root of smoothstep, e.g. 0.5 becoming 0.707, the fade rises
				// fast and eases into full; it is clamped to 0..1 again.
				if(fFadeTotal < 0.0f) fFadeTotal = 0.0f;
				if(fFadeTotal > 1.0f) fFadeTotal = 1.0f;

				// Fade background

				ColorMatrix xMatrix = new ColorMatrix();
				xMatrix.Matrix00 = 1.0f;
				xMatrix.Matrix11 = 1.0f;
				xMatrix.Matrix22 = 1.0f;
				// Only alpha is scaled: Matrix33 multiplies each pixel's alpha by the fade, so
				// images drawn with xAttributes fade in over what is already there.
				xMatrix.Matrix33 = fFadeTotal;
				xMatrix.Matrix44 = 1.0f;

				ImageAttributes xAttributes = new ImageAttributes();
				xAttributes.SetColorMatrix(xMatrix);
				
				// Background2 appears over Background1 as the fade rises.
				hArgs.Graphics.DrawImage(m_hBackground2, m_xIntRect, 0, 0, m_hBackground2.Width, m_hBackground2.Height, GraphicsUnit.Pixel, xAttributes);

				for(int iCounter = m_iNumCows-1; iCounter >= 0; iCounter--)
				{
					int iWidth, iHeight, iX, iY;

					iWidth = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_hGoodCow.Width / m_hGoodCow.Height * m_xIntRect.Width / 1024;
					iHeight = m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_SIZE] * m_xIntRect.Width / 1024;

					iX = m_haiCowXPos[iCounter] / 100;
					iY = m_xIntRect.Bottom - (m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_POS_Y] * m_xIntRect.Width / 1024);

					// After initial blow rains puzzle graphic over each cow

					if(m_haaiCowPosSizeDir[iCounter, (int)COWS_INDICES.COWS_INDEX_DIR] == 1)
					{
						// Draw cow
						if(fFadeTotal < 0.99f)
						{
							// The plain cow stops being drawn once the overlay is nearly opaque,
							// leaving only the bad cow.
							hArgs.Graphics.DrawImage(m_hGoodCow, iX, iY - iHeight, iWidth, iHeight);
						}

						// Draw your cows

						Rectangle xBadCowRect = new Rectangle(iX, iY - iHeight, iWidth, iHeight);
						// The bad cow fades in over the same rectangle with the same alpha.
						hArgs.Graphics.DrawImage(m_hBadCow, xBadCowRect, 0, 0, m_hBadCow.Width, m_hBadCow.Height, GraphicsUnit.Pixel, xAttributes);
					}
					else
					{
						// Draw cow
						if(fFadeTotal < 0.99f)
						{
							hArgs.Graphics.DrawImage(m_hGoodCowReverse, iX, iY - iHeight, iWidth, iHeight);
						}

						// Draw your cows

						Rectangle xBadCowRect = new Rectangle(iX, iY - iHeight, iWidth, iHeight);
						// The flipped bitmap has the same size as m_hBadCow, so its width and
						// height serve as the source rectangle.
						hArgs.Graphics.DrawImage(m_hBadCowReverse, xBadCowRect, 0, 0, m_hBadCow.Width, m_hBadCow.Height, GraphicsUnit.Pixel, xAttributes);
					}
				}

				// Then draw message

				if(m_iFailedTimer >= 2000.0f)
				{
					// The failure panel appears once the 2000 ms fade is complete.
					if(m_hFailure != (Interface_Element_Dynamic_Text)null)
					{
						m_hFailure.Render(hArgs);
					}
				}
			}
			else if(m_eState == COWS_STATE.COWS_STATE_BETWEEN || m_eState == COWS_STATE.COWS_STATE_PULSING)
			{
				// Do sliding in and out of colouration

				// Fade in first 1000 millisecs
				float fFadeTotal;

				// Tent shape: e.g. t = 500 gives 0.5, t = 1200 gives 1, t = 2000 gives 0.5 and t =
				// 2500 gives 0.
				if(m_iTransitionTimer <= 1000)
				{
					fFadeTotal = (float)m_iTransitionTimer / 1000.0f;
				}
				else if(m_iTransitionTimer < 2000 - 500)
				{
					fFadeTotal = 1.0f;
				}
				else
				{
					fFadeTotal = (float)(2500 - m_iTransitionTimer) / 1000.0f;
				}

				fFadeTotal = (float)Math.Sqrt((double)fFadeTotal * (double)fFadeTotal * (3 - fFadeTotal*2));

				if(fFadeTotal < 0.0f) fFadeTotal = 0.0f;
				if(fFadeTotal > 1.0f) fFadeTotal = 1.0f;

				// Add to blend to make 0-255 range

				int iFade = (int)((fFadeTotal * 255.0f) + 0.5f);

				// Alpha shifted into the top byte over white; e.g. a raw fade of 0.5 becomes 0.707
				// after the curve, so iFade is 180 and the colour is 0xB4FFFFFF.
				Color xSuccessColour = Color.FromArgb((iFade << 24) + 0xffffff);
				hArgs.Graphics.FillRectangle(new SolidBrush(xSuccessColour), m_xIntRect);
			}
			else if(m_eState == COWS_STATE.COWS_STATE_FINISH)
			{
				// fade into pane

				float fFadeTotal = ((float)m_iFailedTimer / 2000.0f);

				if(fFadeTotal > 1.0f) fFadeTotal = 1.0f;

				// Plain smoothstep without the square root, so the success wash eases in more
				// gently: 0.5 stays 0.5.
				fFadeTotal = (float)((double)fFadeTotal * (double)fFadeTotal * (3.0 - (double)fFadeTotal*2.0));

				if(fFadeTotal < 0.0f) fFadeTotal = 0.0f;
				if(fFadeTotal > 1.0f) fFadeTotal = 1.0f;

				int iFade = (int)((fFadeTotal * 255.0f) + 0.5f);

				// Scaled by the alpha of the layout's fade colour, e.g. alpha 128 turns a full 255
				// into 128.
				iFade = iFade * xLayoutOptions.JigsawFadeColour.A / 255;

				// SuccessBlend supplies the colour part under that alpha.
				Color xSuccessColour = Color.FromArgb((iFade << 24) + (int)xLayoutOptions.SuccessBlend);
				hArgs.Graphics.FillRectangle(new SolidBrush(xSuccessColour), m_xIntRect);

				if(m_iFailedTimer >= 2000)
				{
					m_hSuccess.Render(hArgs);
				}
			}

			hArgs.Graphics.Clip = xOldClip;
		}

		/// <summary>
		/// Tracks the custom cursor, judges clicks on falling buttons, and turns button-up clicks
		/// inside the interior into state changes: starting play from the instructions, or
		/// confirming a finished or failed game. Returns true only for the click that starts play.
		/// </summary>
		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
			bool bSuccess = false;

			int iWidth = m_hCursor.Size.Width;
			int iHeight = m_hCursor.Size.Height;

			// Set up custom cursor

			if(m_bCursorHidden)
			{
				// Outside play, a hidden system cursor is shown again.
				if(m_eState != COWS_STATE.COWS_STATE_NONE)
				{
					Show(true);	// Show, we've been rudely moved outside during the game
				}

				// Both the old and the new cursor spots are repainted.
				Rectangle xDirtyRect2 = new Rectangle(m_iMouseX - iWidth/2, m_iMouseY - iHeight/2, iWidth, iHeight);
				OnInvalidateArea(xDirtyRect2);

				Rectangle xDirtyRect = new Rectangle(hArgs.X - iWidth/2, hArgs.Y - iHeight/2, iWidth, iHeight);
				OnInvalidateArea(xDirtyRect);

				m_iMouseX = hArgs.X;
				m_iMouseY = hArgs.Y;
			}

			// Handle buttons falling from the sky (or not)

			if(m_eState == COWS_STATE.COWS_STATE_NONE)
			{
				for(int iCounter = 0; iCounter < m_hGame.NumValues; iCounter++)
				{
					// The button's own HandleMouse decides whether this event hits it; only
					// enabled, falling buttons are tested.
					if(m_haxButtons[iCounter].Enabled == true && m_haxButtons[iCounter].HandleMouse(eType, hArgs))
					{
						// Clicking a value whose Answer is false fails the round.
						if(m_hGame.GetValue(iCounter).Answer == false)
						{
							// Fail
							Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_COWS_RETRY);
							m_iFailedSpawn = iCounter;
							m_iFailedTimer = 0;
							m_eState = COWS_STATE.COWS_STATE_FAIL;
							Show(true);

							Tiger_Cows_Record xRecord = m_hGame.GetValue(iCounter);
							m_hFailure.SetTextForElement(String.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_2), xRecord.Name, xRecord.Breakdown), m_iFailedExplanationRef);
							OnInvalidateArea(m_xIntRect);
						}
						else 
						{
							// A correct click removes the button, counts a move and lets
							// ProcessFinish end the round if nothing is left.
							Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_COWS_OMNOM);
							// Pass

							m_haxButtons[iCounter].Enabled = false;

							// Get points for each legit hit, but don't award if its a fail

							if(m_iFailedSpawn < iCounter)
							{
								m_iFailedSpawn = iCounter;
							}

							m_iStageMoves++;
							// As we're counting upwards from 0
							m_hScore.PercentOfStageCompleted = m_iStageMoves * 100 / m_hGame.NumValues;

							ProcessFinish();

							Rectangle xDirtyRect = m_haxButtons[iCounter].GetBounds();
							OnInvalidateArea(xDirtyRect);
						}
					}
				}
			}

			// Taken after the button handling, so a click that just failed or finished the round
			// reaches the branches below in its new state.
			bool bInside = m_xIntRect.Contains(hArgs.X, hArgs.Y);

			if(m_eState == COWS_STATE.COWS_STATE_INSTRUCTIONS)
			{
				if(eType == MOUSE_EVENT_TYPE.TIGER_MOUSE_BUTTON_UP && bInside)
				{
					// Starting play clears the spawn counters, and a zero spawn timer releases the
					// first button on the next tick.
					m_iCurrentSpawn = 0;
					m_iFailedSpawn = 0;
					m_iSpawnTimer = 0;  // No delay on spawn
					m_eState = COWS_STATE.COWS_STATE_NONE;
					// The whole play area is repainted to remove the instructions panel.
					Rectangle xDirtyRect = m_hPlayArea.Bounds;
					OnInvalidateArea(xDirtyRect);

					bSuccess = true;
				}
			}
			else if(m_eState == COWS_STATE.COWS_STATE_NONE)
			{
				// Handle showing cursor when outside of gameplay area

				if(bInside == true)
				{
					// Inside the interior during play the system cursor is hidden and the target
					// image follows the pointer.
					Show(false);
					Rectangle xDirtyRect2 = new Rectangle(m_iMouseX - iWidth/2, m_iMouseY - iHeight/2, iWidth, iHeight);
					OnInvalidateArea(xDirtyRect2);

					Rectangle xDirtyRect = new Rectangle(hArgs.X-iWidth/2, hArgs.Y-iHeight/2, iWidth, iHeight);
					OnInvalidateArea(xDirtyRect);
					m_iMouseX = hArgs.X;
					m_iMouseY = hArgs.Y;
				}
				else if(bInside == false && m_bCursorHidden)
				{
					// Leaving the interior brings the system cursor back.
					Show(true);
				}
			}
			else if(m_eState == COWS_STATE.COWS_STATE_FINISH || m_eState == COWS_STATE.COWS_STATE_FAIL || m_eState == COWS_STATE.COWS_STATE_FAIL_FINISHED)
			{
				// m_iFailedTimer is zero right after entering these states, so the click that
				// caused the failure or finish cannot also confirm it.
				if(m_iFailedTimer > 0 && eType == MOUSE_EVENT_TYPE.TIGER_MOUSE_BUTTON_UP && hArgs.Button == MouseButtons.Left && bInside)
				{
					m_bValidated = true;
				}
			}

			return bSuccess;
		}

		/// <summary>
		/// Drives time: during play it moves cows and buttons, in the end states it advances
		/// m_iFailedTimer, and between rounds it runs the transition. PULSING has no branch, so the
		/// transition waits there until NextRound turns it back into BETWEEN.
		/// </summary>
		public override void HandleTimer(int iInterval)
		{
			if(m_eState == COWS_STATE.COWS_STATE_NONE)
			{
				UpdateCows(iInterval);
				// UpdateButtons may fail the round, so ProcessFinish only runs if play is still
				// on; it catches a round whose last button was let through.
				UpdateButtons(iInterval);

				// Process finish needs to be called incase one slipped through
				if(m_eState == COWS_STATE.COWS_STATE_NONE) ProcessFinish();
			}
			else if(m_eState == COWS_STATE.COWS_STATE_FAIL || m_eState == COWS_STATE.COWS_STATE_FINISH || m_eState == COWS_STATE.COWS_STATE_FAIL_FINISHED)
			{
				// Increment failed timer
				m_iFailedTimer += iInterval;
				// Repainting every tick keeps the fades moving.
				OnInvalidateArea(m_xIntRect);
			}
			else if(m_eState == COWS_STATE.COWS_STATE_BETWEEN)
			{
				// Check for halfway

				int iPrevTransitionTimer = m_iTransitionTimer;

				m_iTransitionTimer += iInterval;
				OnInvalidateArea(m_xIntRect);

				// Crossing 1000 ms, when the wash is fully white, enters PULSING, which
				// IsStageFinished reports; reaching 2500 ms goes back to the instructions.
				if(iPrevTransitionTimer < 1000 && m_iTransitionTimer >= 1000)
				{
					m_eState = COWS_STATE.COWS_STATE_PULSING;
				}
				else if(m_iTransitionTimer >= 2500)
				{
					// Reactivate

					m_eState = COWS_STATE.COWS_STATE_INSTRUCTIONS;
				}
			}
		}

		/// <summary>
		/// Writes, in order, the base data, the version number, one serialized SaveData_V0, the
		/// seven images, the grid if present, each button, then the magic tag. LoadFromStream reads
		/// in exactly this order, so the two must change together. Returns false if the base or any
		/// sub-element fails to save.
		/// </summary>
		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			//Save present state

			bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

			int iCounter;

			// Save version tag, which is irrelevent here, but should be counted

			hWriter.Write(Tiger_Cows_Interface.s_iSAVE_GAME_INTERFACE_VERSION_0);

			// Save our data, first block saving handles

			SaveData_V0 hOutData = new SaveData_V0();

			// Count game data

			hOutData.m_bGridExists = (m_hGrid != (Interface_Element_Capture_Grid)null ? true : false);
			// The count tells LoadFromStream how many button records follow.
			hOutData.m_iNumButtons = (m_haxButtons != (Interface_Element_Moveable_Bitmap[])null ? m_haxButtons.Length : 0);

			// Initial state, save it and then write serializable handles

			hOutData.m_bCursorHidden = m_bCursorHidden;
			hOutData.m_bRequestHideCursor = m_bRequestHideCursor;
			hOutData.m_bRequestShowCursor = m_bRequestShowCursor;
			hOutData.m_eState = m_eState;
			hOutData.m_haaiCowPosSizeDir = m_haaiCowPosSizeDir;
			hOutData.m_haiButtonYPos = m_haiButtonYPos;
			hOutData.m_haiCowTimers = m_haiCowTimers;
			hOutData.m_haiCowXPos = m_haiCowXPos;
			hOutData.m_iCurrentSpawn = m_iCurrentSpawn;
			hOutData.m_iFailedClickRef = m_iFailedClickRef;
			hOutData.m_iFailedExplanationRef = m_iFailedExplanationRef;
			hOutData.m_iFailedHeaderRef = m_iFailedHeaderRef;
			hOutData.m_iFailedSpawn = m_iFailedSpawn;
			hOutData.m_iInstructionsClickRef = m_iInstructionsClickRef;
			hOutData.m_iInstructionsExplanationRef = m_iInstructionsExplanationRef;
			hOutData.m_iInstructionsHeaderRef = m_iInstructionsHeaderRef;
			hOutData.m_iMouseX = m_iMouseX;
			hOutData.m_iMouseY = m_iMouseY;
			hOutData.m_iNumCows = m_iNumCows;
			hOutData.m_iShowCount = m_iShowCount;
			hOutData.m_iSpawnTimer = m_iSpawnTimer;
			hOutData.m_iStageMoves = m_iStageMoves;
			hOutData.m_iTargetRef = m_iTargetRef;
			hOutData.m_iTransitionTimer = m_iTransitionTimer;

			hFormatter.Serialize(hStream, hOutData);

			// Save serializable handles

			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground1, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground2, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBadCow, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBadCowReverse, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hCursor, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hGoodCow, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hGoodCowReverse, hStream, hWriter, hFormatter);

			// Sub-elements

			if(m_hGrid != (Interface_Element_Capture_Grid)null)
			{
				if(m_hGrid.SaveToStream(hStream, hWriter, hFormatter) == false)
				{
					bSuccess = false;
				}
			}

			for(iCounter = 0; iCounter < hOutData.m_iNumButtons; iCounter++)
			{
				if(m_haxButtons[iCounter].SaveToStream(hStream, hWriter, hFormatter) == false)
				{
					bSuccess = false;
				}
			}

			int iMagicNumbertag = Tiger_Cows_Interface.s_iMAGIC_NUMBERTAG;

			hWriter.Write(iMagicNumbertag);	// Safety

			return bSuccess;
		}

		/// <summary>
		/// Restores what SaveToStream wrote, then rebinds the game. An unknown version makes the
		/// result false without reading the data block; the trailing tag is still read and checked.
		/// </summary>
		public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter) 
		{
			bool bSuccess = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

			int iCounter;

			// Read version tag

			int iVersionTag = hReader.ReadInt32();

			switch(iVersionTag)
			{
			case Tiger_Cows_Interface.s_iSAVE_GAME_INTERFACE_VERSION_0:
				// Load our data

				SaveData_V0 hInData = (SaveData_V0)hFormatter.Deserialize(hStream);

				// Reset interface

				m_bRequestHideCursor = hInData.m_bRequestHideCursor;
				m_bRequestShowCursor = hInData.m_bRequestShowCursor;
				m_eState = hInData.m_eState;
				m_haaiCowPosSizeDir = hInData.m_haaiCowPosSizeDir;
				m_haiButtonYPos = hInData.m_haiButtonYPos;
				m_haiCowTimers = hInData.m_haiCowTimers;
				m_haiCowXPos = hInData.m_haiCowXPos;
				m_iCurrentSpawn = hInData.m_iCurrentSpawn;
				m_iFailedClickRef = hInData.m_iFailedClickRef;
				m_iFailedExplanationRef = hInData.m_iFailedExplanationRef;
				m_iFailedHeaderRef = hInData.m_iFailedHeaderRef;
				m_iFailedSpawn = hInData.m_iFailedSpawn;
				m_iInstructionsClickRef = hInData.m_iInstructionsClickRef;
				m_iInstructionsExplanationRef = hInData.m_iInstructionsExplanationRef;
				m_iInstructionsHeaderRef = hInData.m_iInstructionsHeaderRef;
				m_iMouseX = hInData.m_iMouseX;
				m_iMouseY = hInData.m_iMouseY;
				m_iNumCows = hInData.m_iNumCows;
				m_iShowCount = hInData.m_iShowCount;
				m_iSpawnTimer = hInData.m_iSpawnTimer;
				m_iStageMoves = hInData.m_iStageMoves;
				m_iTargetRef = hInData.m_iTargetRef;
				m_iTransitionTimer = hInData.m_iTransitionTimer;

				// Load serializable handles

				m_hBackground1 = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hBackground2 = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hBadCow = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hBadCowReverse = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hCursor = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hGoodCow = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hGoodCowReverse = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

				// Cleared first so that a missing grid or zero buttons leave null, as when saved.
				m_hGrid = null;
				m_haxButtons = null;

				// Load our controls 

				if(hInData.m_bGridExists == true)
				{
					m_hGrid = new Interface_Element_Capture_Grid();

					if(m_hGrid.LoadFromStream(this, hStream, hReader, hFormatter) == false)
					{
						bSuccess = false;
					}
				}

				if(hInData.m_iNumButtons > 0)
				{
					m_haxButtons = new Interface_Element_Moveable_Bitmap[hInData.m_iNumButtons];

					for(iCounter = 0; iCounter < hInData.m_iNumButtons; iCounter++)
					{
						// Each button is created empty and fills itself from the stream, in saved
						// order.
						m_haxButtons[iCounter] = new Interface_Element_Moveable_Bitmap();

						if(m_haxButtons[iCounter].LoadFromStream(this, hStream, hReader, hFormatter) == false)
						{
							bSuccess = false;
						}
					}
				}

				// The cursor is forced visible and the saved show/hide requests are dropped, so a
				// load never starts with the system cursor hidden.
				m_hForm.ShowCursor();
				m_bCursorHidden = false;
				m_bRequestShowCursor = false;	// New, get rid of those as we don't want saved game alteration
				m_bRequestHideCursor = false;
				m_iShowCount = 1;
				break;
			default:
				bSuccess = false;
				break;
			}

			// Continue with base class initialisation

			m_hGame = (Tiger_Game_Cows)hCurrentGame;

			// Read last whatever the version; a mismatch makes the result false.
			int iMagicNumberTag = hReader.ReadInt32();

			if(iMagicNumberTag != Tiger_Cows_Interface.s_iMAGIC_NUMBERTAG)
			{
				bSuccess = false;	// Safety
			}

			return bSuccess;
		}

		/// <summary>
		/// Asks the form to repaint that rectangle; the painting happens later through Render.
		/// </summary>
		public override void OnInvalidateArea(Rectangle xArea)
		{
			m_hForm.Invalidate(xArea);
		}

		/// <summary>
		/// True only in PULSING, while the between-rounds wash is fully opaque.
		/// </summary>
		public override bool IsStageFinished()
		{
			return (m_eState == COWS_STATE.COWS_STATE_PULSING ? true : false);
		}

		/// <summary>
		/// The game counts as done only after the success fade has run past 2000 ms and a left
		/// click inside the interior has confirmed it.
		/// </summary>
		public override bool IsFinished()
		{
			return (m_eState == COWS_STATE.COWS_STATE_FINISH && m_iFailedTimer > 2000 && m_bValidated == true? true : false);
		}

		public override bool IsFailed()
		{
			// Both fail states count, under the same 2000 ms and confirmation rules.
			return ((m_eState == COWS_STATE.COWS_STATE_FAIL || m_eState == COWS_STATE.COWS_STATE_FAIL_FINISHED) && m_iFailedTimer > 2000 && m_bValidated == true ? true : false);
		}

		public override bool IsStageIntroNeeded()
		{
			return false;
		}

		/// <summary>
		/// Giving up works only before or during play; it goes to FAIL_FINISHED with an empty
		/// explanation, and the player still confirms with a click.
		/// </summary>
		public override void GiveUp()
		{
			if(m_eState == COWS_STATE.COWS_STATE_NONE || m_eState == COWS_STATE.COWS_STATE_INSTRUCTIONS)
			{
				// Fail, finish
				Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_COWS_RETRY);
				m_iFailedTimer = 0;
				m_eState = COWS_STATE.COWS_STATE_FAIL_FINISHED;
				Show(true);

				m_hFailure.SetTextForElement("", m_iFailedExplanationRef);
			}
		}

		/// <summary>
		/// Changes cursor visibility only on a real change, so repeated calls do nothing; the form
		/// call waits for the next Render.
		/// </summary>
		public void Show(bool bShow)
		{
			if(m_bCursorHidden == true && bShow == true)
			{
				m_iShowCount++;
				m_bRequestShowCursor = true;
				m_bCursorHidden = false;
			}
			else if(m_bCursorHidden == false && bShow == false)
			{
				m_iShowCount--;
				m_bRequestHideCursor = true;
				m_bCursorHidden = true;
			}
		}

		/// <summary>
		/// Ends the round once the last button has been resolved and none is still falling. The
		/// final round of the final stage goes to FINISH; any other round goes to BETWEEN with the
		/// transition timer at zero.
		/// </summary>
		public void ProcessFinish()
		{
			Tiger_Game_Options xGameOptions = Game_Data_System.GetGameOptions();
			if(xGameOptions == (Tiger_Game_Options)null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			// Buttons are released in index order, so reaching the last index means all have been
			// released; the loop then checks that none are still falling.
			if(m_iFailedSpawn == (m_hGame.NumValues - 1))
			{
				// Check if finished

				bool bFinished = true;

				for(int iCounter = 0; iCounter < m_hGame.NumValues; iCounter++)
				{
					if(m_haxButtons[iCounter].Enabled == true)
					{
						bFinished = false;
						break;
					}
				}

				if(bFinished)
				{
					// StagesCompleted rises once per round, matching TotalStages counted in rounds
					// in Initialise.
					m_hScore.PercentOfStageCompleted = 0;
					// Do the transition
					m_hScore.StagesCompleted++;

					Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_COWS_COMPLETE_BLOCK);

					// Stage and Round count from zero, so the last round has Stage NumStages-1 and
					// Round NumRoundsPerStage-1.
					if(m_hGame.Stage == xGameOptions.Cows.NumStages - 1 && m_hGame.Round == xGameOptions.Cows.NumRoundsPerStage - 1)
					{
						// That's all, finish
						m_iFailedTimer = 0;
						m_eState = COWS_STATE.COWS_STATE_FINISH;
						Show(true);
			
						OnInvalidateArea(m_xIntRect);
					}
					else
					{
						// Go to intermediate stage

						m_eState = COWS_STATE.COWS_STATE_BETWEEN;
						Show(true);	// In exact level of execution

						m_iTransitionTimer = 0;
			
						OnInvalidateArea(m_xIntRect);
					}
				}
			}
		}

		/// <summary>
		/// Holds the plain fields written by one Serialize call; the images and sub-elements follow
		/// it in the stream. m_bCursorHidden is saved, but LoadFromStream makes the cursor visible
		/// instead of reading it.
		/// </summary>
		[Serializable()]
		private class SaveData_V0
		{
			public bool m_bGridExists;						// Optional interface element
			public int m_iNumButtons;						// Number of captured elements
    
			public int [,]m_haaiCowPosSizeDir;
			public int []m_haiCowXPos;
			public int []m_haiCowTimers;
			public int []m_haiButtonYPos;
			public int m_iNumCows;
			public int m_iTargetRef;
			public int m_iShowCount;
		
			public int m_iFailedHeaderRef;
			public int m_iFailedExplanationRef;
			public int m_iFailedClickRef;

			public int m_iInstructionsHeaderRef;
			public int m_iInstructionsExplanationRef;
			public int m_iInstructionsClickRef;

			public int m_iSpawnTimer;
			public int m_iTransitionTimer;
			public int m_iMouseX;
			public int m_iMouseY;
			public bool m_bCursorHidden;
			public bool m_bRequestShowCursor;
			public bool m_bRequestHideCursor;
			public int m_iStageMoves;
			public int m_iCurrentSpawn;
			public int m_iFailedSpawn;
			public COWS_STATE m_eState;
		}
	}
}
