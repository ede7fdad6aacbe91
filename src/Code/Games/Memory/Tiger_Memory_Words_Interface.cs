/*
 * Runs a word memory game: nouns read from a data file are flashed one at a time, then the player
 * drags alphabetically ordered word buttons onto numbered slots in the order the words appeared.
 * Initialise loads and shuffles the words, lays out the board, side panels and a button array,
 * then calls StartRound. HandleTimer advances NextWord through the intro until the state becomes
 * PLAY. OnNotifyCapture judges each drop and calls FinishStage or FailStage, which start a timed
 * colour fade in Render. A left click then sets m_bValidated, which the stage queries need.
 * SaveToStream and LoadFromStream must write and read the same fields in the same order.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;


using System.Xml.Serialization;
using System.IO;

namespace BrainTrainer
{
	class Tiger_Memory_Words_Interface : Tiger_Interface
	{

		/// <summary>
		/// Game passed to Initialise or LoadFromStream, cast to the memory-words game type.
		/// </summary>
		protected Tiger_Game_Memory_Words m_hGame = null;

		/// <summary>
		/// Box that shows the current word during the intro; NextWord replaces its text.
		/// </summary>
		protected Interface_Element_Dynamic_Text m_hWordDisplay = null;
		/// <summary>
		/// Borderless text shown instead of the word while m_iWord is still negative.
		/// </summary>
		protected Interface_Element_Dynamic_Text m_hGetReady = null;

		protected Bitmap m_hBackground = null;
		protected Image m_hTick = null;
		protected Image m_hCross = null;

		/// <summary>
		/// Saved and restored with the rest of the state; no other member here reads it.
		/// </summary>
		protected int m_iWordsRef = 0;
		protected int m_iWordDisplayRef = 0;
		protected int m_iStatusDisplayRef = 0;
		/// <summary>
		/// Count of words dropped on their correct slot in the current round; StartRound and
		/// NextRound reset it to zero.
		/// </summary>
		protected int m_iCorrect = 0;
		/// <summary>
		/// Index into m_hlxWords of the word on show. StartRound sets it to -3, so the first two
		/// NextWord calls give -2 and -1 and show the get-ready text.
		/// </summary>
		protected int m_iWord = 0;

		/// <summary>
		/// The words picked for this game, in the order they are flashed; a word's index here is
		/// the number of the slot it belongs in.
		/// </summary>
		protected List<String> m_hlxWords = null;

		/// <summary>
		/// Holds 2 × MaxWords buttons: the first half are draggable word buttons, the second half
		/// are the numbered slots they are dropped on.
		/// </summary>
		protected Interface_Element_Button[] m_haxButtons = null;

		/// <summary>
		/// For each word button, the index in m_hlxWords of its word, so the correct slot for word
		/// button i is m_haiButtonOrder[i].
		/// </summary>
		protected int[] m_haiButtonOrder = null;
		/// <summary>
		/// One mark per slot: 0 is empty, 1 gets a tick and 2 gets a cross in Render.
		/// </summary>
		protected int[] m_haiWordsCorrect = null;

		protected TIGER_MEMORY_WORDS_STATE m_eState = TIGER_MEMORY_WORDS_STATE.NONE;

		public Tiger_Memory_Words_Interface()
		{
		}

		public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
		{
			base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			if (hOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get layout options");
			}
			m_hGame = (Tiger_Game_Memory_Words)hCurrentGame;

			m_iCorrect = 0;
			m_bFailed = false;
			m_bFinished = false;

			// The score's piece count is the largest word count any stage can ask for.
			m_hScore.Pieces = hGameOptions.MemoryWords.MaxWords;

			// Extract data.

			List<String> hlxWords = new List<String>(16);

			// Reads one word per non-empty line from a Unicode text file. Any exception is
			// swallowed, leaving the list with whatever lines were read before it.
			try
			{
				using (StreamReader hStream = new StreamReader((Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("nouns_edit.txt"))), System.Text.Encoding.Unicode))
				{
					String strLine = hStream.ReadLine();
					while (strLine != null)
					{
						if (strLine.Length > 0)
						{
							hlxWords.Add(strLine);
						}
						strLine = hStream.ReadLine();
					}
				}
			}
			catch (Exception)
			{
			}

			// Get graphics.

			m_hTick = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TICK);
			m_hCross = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.CROSS);

			// The selection below takes the first MaxWords shuffled indices, so the file must have
			// supplied at least that many words.
			int iMaxRequired = hGameOptions.MemoryWords.MaxWords;
			int iMaxAvailable = hlxWords.Count;

			m_hlxWords = new List<String>(iMaxRequired);

			// Builds the identity permutation 0..n-1 and then swaps each slot with a randomly
			// chosen slot, giving a shuffled order of word indices.
			int[] aiRand = new int[iMaxAvailable];
			for (int iRand = 0; iRand < iMaxAvailable; ++iRand)
			{
				aiRand[iRand] = iRand;
			}

			Random hRand = new Random();
			for (int iRand = 0; iRand < iMaxAvailable; ++iRand)
			{
				int iShuffle = hRand.Next(0, iMaxAvailable);

				int iTemp = aiRand[iRand];
				aiRand[iRand] = aiRand[iShuffle];
				aiRand[iShuffle] = iTemp;
			}

			for (int iWord = 0; iWord < iMaxRequired; ++iWord)
			{
				m_hlxWords.Add(hlxWords[aiRand[iWord]]);
			}

			// Place background.

			int iOuter = hOptions.MinMargin;
			// The same minimum margin is used on every side of the client area.
			int iInner = hOptions.MinMargin;

			int iMinWidth = hDisplay.ClientRect.Width - iOuter * 2;
			int iMinHeight = hDisplay.ClientRect.Height - iInner * 2;

			// The puzzle area is a square whose side is the smaller of the two board dimensions.
			// The leftover width on the right holds the info and help panels.
			int iMin = ( iMinWidth < iMinHeight ) ? iMinWidth : iMinHeight;

			m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + iOuter, hDisplay.ClientRect.Top + iInner, iMinWidth, iMinHeight);
			m_xPuzzleRect = new Rectangle(m_xBoardRect.X, m_xBoardRect.Y, iMin, iMin);

			Color hCol1 = hOptions.BoardColour;
			m_hPlayArea = new Interface_Element_Box(m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.BOARD, hCol1);

			int iMargin = m_hPlayArea.GetMargin();
			// Inner rectangle inside the board border. The gradient background is built to this
			// size and drawn into it each frame.
			m_xIntRect = new Rectangle(m_xPuzzleRect.Left + iMargin, m_xPuzzleRect.Top + iMargin, m_xPuzzleRect.Width + 1 - iMargin * 2, m_xPuzzleRect.Height + 1 - iMargin * 2);

			Color hCol2 = hOptions.GradientCol2;
			Color hCol = hOptions.GradientCol1;
			m_hBackground = Tiger_Graphics.MakeGradient(m_xIntRect.Width, m_xIntRect.Height, hCol, hCol2);

			// Place right options list.

			Size hRightSize = m_xBoardRect.Size;
			Size hListSize = m_xBoardRect.Size;
			Size hPuzzleSize = m_xPuzzleRect.Size;

			// The right panel starts one outer margin past the square puzzle and takes the rest of
			// the board width.
			Rectangle hRightRect = new Rectangle(m_xPuzzleRect.Right + iOuter, m_xPuzzleRect.Top, hListSize.Width - (hPuzzleSize.Width + iOuter), hRightSize.Height);

			hCol = hOptions.BoardColour;

			Size hSize = hRightRect.Size;
			Size hChildSize = hRightRect.Size;
			m_hInfoList = new Interface_Element_Dynamic_Text(hRightRect.X, hRightRect.Y, hChildSize.Width, hSize.Height, hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.BOARD, hCol, 1);

			// Panel text is 5% of the board width; for example, a board 800 wide gives size 40.
			int iTextSize = m_xBoardRect.Width * 50 / 1000;

			hCol = hOptions.BoardFontColour;
			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.STAGE), hOptions.InterfaceFontName, hCol, iTextSize, 80, 18, 0);
			hCol = hOptions.BoardFontColour;
			m_iStageRef = m_hInfoList.AddText(String.Format("{0}/{1}", hGameOptions.Stage, hGameOptions.MemoryWords.NumStages), hOptions.InterfaceFontName, hCol, iTextSize, 80, 18, 1);

			hCol = hOptions.BorderColour;
			m_hInfoList.AddSectionBoundary(hOptions.BorderThickness, hCol);

			hCol = hOptions.BoardFontColour;
			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.PERCENT_COMPLETE), hOptions.InterfaceFontName, hCol, iTextSize, 80, 18, 0);
			hCol = hOptions.BoardFontColour;
			// Shows the share of stages already completed: stage 3 of 10 gives (3-1)*100/10 = 20%.
			m_iPercentRef = m_hInfoList.AddText(String.Format("{0}%", ((hGameOptions.Stage - 1) * 100 / hGameOptions.MemoryWords.NumStages)), hOptions.InterfaceFontName, hCol, iTextSize, 80, 18, 1);

			m_hInfoList.SizeElements(hGraphics);

			Rectangle hInfoBound = m_hInfoList.Bounds;

			// The info panel is cut down to its measured text height. The help panel fills the
			// height below it, after one outer margin.
			Rectangle hTopRect = new Rectangle(hRightRect.Left, hRightRect.Top, hRightRect.Width, hInfoBound.Height);
			Rectangle hBottomRect = new Rectangle(hRightRect.Left, hTopRect.Bottom + iOuter, hRightRect.Width, m_xBoardRect.Height - (hTopRect.Height + iOuter));

			hCol = hOptions.BoardColour;
			m_hHelpList = new Interface_Element_Dynamic_Text(hBottomRect.X, hBottomRect.Y, hBottomRect.Width, hBottomRect.Height, hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.BOARD, hCol, 1);
			hCol = hOptions.BoardFontColour;
			m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.HELP_MEMORY_WORDS), hOptions.InterfaceFontName, hCol, iTextSize, 80, 18, 0);
			m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.SOUND_ON), hOptions.InterfaceFontName, hCol, iTextSize, 80, 10, 1);
			m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.MUSIC_ON), hOptions.InterfaceFontName, hCol, iTextSize, 80, 10, 1);

			m_hHelpList.SizeElements(hGraphics);

			Rectangle hHelpBound = m_hHelpList.Bounds;
			
			// The give-up button is created with ID 100, the value OnButtonToggle checks for.
			CreateGiveUpButton(hGraphics, 100, hHelpBound, m_xBoardRect.Width * 50 / 1000);

			int iTextSize2 = m_xBoardRect.Width * 100 / 1000;

			hCol = hOptions.BoardColour;
			// A centred box half the puzzle width, in the lower half of the puzzle. The
			// placeholder text is replaced by NextWord before this box is ever drawn.
			m_hWordDisplay = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 4, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width / 2, m_xPuzzleRect.Height / 2, hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.BOARD, hCol, 2);

			hCol2 = hOptions.BoardFontColour;
			m_iWordDisplayRef = m_hWordDisplay.AddText("MMMMMMMMMM", hOptions.BoardFontName, hCol2, iTextSize2, 90, 18, 0);

			hCol = hOptions.Transparent;
			m_hGetReady = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width, m_xPuzzleRect.Height / 2, hOptions.MinMargin / 3, TIGER_SURROUND_STYLE.NONE, hCol, 2);

			hCol2 = hOptions.BoardFontColour;
			m_hGetReady.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.GET_READY), hOptions.BoardFontName, hCol2, iTextSize2, 90, 18, 0);

			int iTextSize3 = m_xBoardRect.Width * 20 / 1000;

			hCol = hOptions.BoardColour;
			// The status box appears over the faded board after a finish or failure; FinishStage
			// and FailStage change its first text element.
			m_hStatusDisplay = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, hOptions.MinMargin / 2, TIGER_SURROUND_STYLE.BOARD, hCol, 2);

			hCol2 = hOptions.BoardFontColour;
			m_iStatusDisplayRef = m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.SOLVE_PUZZLE), hOptions.InterfaceFontName, hCol2, iTextSize2, 90, 18, 0);

			hCol2 = hOptions.BoardFontColour;
			m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.HELP_MEMORY_WORDS2), hOptions.InterfaceFontName, hCol2, iTextSize3, 90, 18, 1);

			int iCardMargin = m_hPlayArea.GetMargin();
			int iCardButtonSize = iTextSize;

			Rectangle hArea = m_hPlayArea.Bounds;

			int iButtonWidth = 0;
			int iButtonHeight = 0;
			int iButtonWidths = 0;
			int iButtonHeights = 0;
			int iHorizCards = 0;
			int iVertCards = 0;
			int iSize;

			// Tries font sizes from the panel text size down to 8. At each size it measures the
			// widest and tallest word and counts how many equal-sized buttons fit in the upper
			// half of the play area, stopping at the first size whose grid holds all MaxWords
			// words. For example, a 600-wide area with margin 10, spacing 6 and 100-wide words
			// fits (600-20-6)/106 = 5 across. If no size fits, the loop ends with iSize at 7 and
			// the measurements from size 8.
			for (iSize = iCardButtonSize; iSize >= 8; --iSize)
			{
				Color hButtonCol1 = hOptions.BoardColour;
				Color hButtonCol2 = hOptions.BoardColour;
				Color hButtonFontCol = hOptions.BoardFontColour;
				Tiger_Button_Options hButtonTextOptions = new Tiger_Button_Options(null, null, hOptions.BoardFontName, hButtonFontCol, 8, iSize, 90, true, 0, 0, 0, 0, 0, (uint)(TIGER_ALIGN.MIN_X | TIGER_ALIGN.MIN_Y), 0, TIGER_BUTTON_STYLE.P_RAISED, TIGER_BUTTON_STYLE.P_RAISED, TIGER_BUTTON_STYLE.P_LOWERED, true, false, true, false, hButtonCol2, hButtonCol1);

				iButtonWidth = 0;
				iButtonHeight = 0;

				for (int iWord = 0; iWord < iMaxRequired; ++iWord)
				{
					hButtonTextOptions.m_hText = m_hlxWords[iWord];
					Size hButtonTextSize = Interface_Element_Button.MeasureSpace(hButtonTextOptions, hGraphics);

					if (hButtonTextSize.Width > iButtonWidth)
					{
						iButtonWidth = hButtonTextSize.Width;
					}
					if (hButtonTextSize.Height > iButtonHeight)
					{
						iButtonHeight = hButtonTextSize.Height;
					}
				}

				iButtonWidths = iButtonWidth + hOptions.CardSpaceMargin;
				iButtonHeights = iButtonHeight + hOptions.CardSpaceMargin;

				iHorizCards = (hArea.Width - iCardMargin * 2 - hOptions.CardSpaceMargin) / iButtonWidths;
				iVertCards = (hArea.Height / 2 - iCardMargin * 2 - hOptions.CardSpaceMargin) / iButtonHeights;

				if (iHorizCards * iVertCards >= iMaxRequired)
				{
					break;
				}
			}

			Color hCol20 = hOptions.MemoryWordsLoweredCol;
			Color hCol3 = hOptions.MemoryWordsRaisedCol;
			Color hCol4 = hOptions.BoardFontColour;
			// Word buttons use the fixed size measured above, so every word button has the same
			// width and height.
			Tiger_Button_Options hButtonOptions = new Tiger_Button_Options(null, null, hOptions.BoardFontName, hCol4, 8, iSize, 90, false, 0, 0, iButtonWidth, iButtonHeight, 0, (uint)(TIGER_ALIGN.MIN_X | TIGER_ALIGN.MIN_Y), 0, TIGER_BUTTON_STYLE.P_LOWERED, TIGER_BUTTON_STYLE.P_RAISED, TIGER_BUTTON_STYLE.P_RAISED, true, false, true, false, hCol3, hCol20);

			// The word buttons are laid out alphabetically. aiRand is reused to map each sorted
			// position back to the word's display index, so screen order gives no hint of the
			// order the words were shown in.
			String[] strlxWords = m_hlxWords.ToArray();
			Array.Sort(strlxWords);

			for (int iLoop = 0; iLoop < iMaxRequired; ++iLoop )
			{
				aiRand[iLoop] = m_hlxWords.IndexOf(strlxWords[iLoop]);
			}

			// Centres the grid by splitting the unused width and height equally. With the example
			// above, 574 - 5*106 = 44 gives a left pad of 22.
			int iXPad = (hArea.Width - iCardMargin * 2 - hOptions.CardSpaceMargin - iHorizCards * iButtonWidths) / 2;
			int iYPad = (hArea.Height / 2 - iCardMargin * 2 - hOptions.CardSpaceMargin - iVertCards * iButtonHeights) / 2;

			m_haxButtons = new Interface_Element_Button[iMaxRequired * 2];
			m_haiButtonOrder = new int[iMaxRequired];
			for (int iLoop = 0 ; iLoop < iMaxRequired ; ++iLoop)
			{
				// Fills the grid row by row; iHorizCards columns per row.
				int iX = iLoop % iHorizCards;
				int iY = iLoop / iHorizCards;

				hButtonOptions.m_hText = m_hlxWords[aiRand[iLoop]];
				hButtonOptions.m_iPosX = iX * iButtonWidths + iXPad + iCardMargin + hArea.Left + hOptions.CardSpaceMargin;
				hButtonOptions.m_iPosY = iY * iButtonHeights + iYPad + iCardMargin + hArea.Top + hOptions.CardSpaceMargin;
				hButtonOptions.m_iButtonID = iLoop;
				// Records the word's display index, which is also the slot it must be dropped on.
				m_haiButtonOrder[iLoop] = aiRand[iLoop];
				m_haxButtons[iLoop] = new Interface_Element_Button(hButtonOptions, this);
			}

			// iBound is the bottom edge of the word grid. The slot grid starts as far below the
			// play area's vertical midpoint as the word grid ends above it, mirroring the two
			// grids about the middle.
			int iBound = ((iMaxRequired - 1) / iHorizCards + 1) * iButtonHeights + iYPad + iCardMargin + hArea.Top + hOptions.CardSpaceMargin;
			int iPadding = ( hArea.Bottom + hArea.Top ) / 2 - iBound;

			int iOldTop = ( hArea.Bottom + hArea.Top ) / 2 + iPadding;

			// The slot buttons reuse the word button options but are flat, fixed in place and
			// share one slot colour.
			hButtonOptions.m_eRaised = TIGER_BUTTON_STYLE.NONE;
			Color hCol10 = hOptions.MemoryWordsSlotCol;
			hButtonOptions.m_xColourLowered = hCol10;
			Color hCol11 = hOptions.MemoryWordsSlotCol;
			hButtonOptions.m_xColourRaised = hCol11;
			hButtonOptions.m_bMoveable = false;

			m_haiWordsCorrect = new int[iMaxRequired];
			for (int iLoop = iMaxRequired ; iLoop < iMaxRequired * 2 ; ++iLoop)
			{
				int iX = (iLoop - iMaxRequired) % iHorizCards;
				int iY = (iLoop - iMaxRequired) / iHorizCards;

				// Slots are labelled 1 to MaxWords; slot ID MaxWords + k stands for the (k+1)th
				// word shown.
				hButtonOptions.m_hText = String.Format("{0}", iLoop - iMaxRequired + 1);
				hButtonOptions.m_iPosX = iX * iButtonWidths + iXPad + iCardMargin + hArea.Left + hOptions.CardSpaceMargin;
				hButtonOptions.m_iPosY = iY * iButtonHeights + iOldTop;
				hButtonOptions.m_iButtonID = iLoop;

				m_haxButtons[iLoop] = new Interface_Element_Button(hButtonOptions, this);

				m_haiWordsCorrect[iLoop - iMaxRequired] = 0;
			}

			StartRound();
		}

		public override void NextRound(DisplayData hDisplay, Graphics hGraphics)
		{
			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			// Refreshes the stage and completed-percent text for the new stage before the round
			// restarts.
			m_hInfoList.SetTextForElement(String.Format("{0}/{1}", hGameOptions.Stage, hGameOptions.MemoryWords.NumStages), m_iStageRef);
			m_hInfoList.SetTextForElement(String.Format("{0}%", ((hGameOptions.Stage - 1) * 100 / hGameOptions.MemoryWords.NumStages)), m_iPercentRef);

			for (int iButton = 0; iButton < m_haxButtons.Length; ++iButton)
			{
				// Puts every button back to the state it was built with, returning dragged words
				// to their grid places and re-enabling the slots.
				m_haxButtons[iButton].ResetFromOptions();
			}

			for (int iWord = 0; iWord < m_haiWordsCorrect.Length; ++iWord)
			{
				m_haiWordsCorrect[iWord] = 0;
			}
			m_iCorrect = 0;

			m_bFinished = false;
			m_bFailed = false;

			Rectangle xInvalidRect = m_hPlayArea.Bounds;
			OnInvalidateArea(xInvalidRect);

			StartRound();
		}

		public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
		{
			// The base class only draws during the intro and play states.
			if (m_eState == TIGER_MEMORY_WORDS_STATE.PLAY || m_eState == TIGER_MEMORY_WORDS_STATE.INTRO)
			{
				base.Render(hArgs, hDisplay);
			}

			Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
			if (hOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get layout options");
			}

			m_hPlayArea.Render(hArgs);
			m_hInfoList.Render(hArgs);
			m_hHelpList.Render(hArgs);

			hArgs.Graphics.DrawImage(m_hBackground, m_xIntRect);

			int iCardMargin = m_hPlayArea.GetMargin();

			Rectangle hArea = m_hPlayArea.Bounds;

			Rectangle hIntArea = new Rectangle(hArea.Left + iCardMargin, hArea.Top + iCardMargin, hArea.Width - iCardMargin * 2, hArea.Height - iCardMargin * 2);

			if (m_eState == TIGER_MEMORY_WORDS_STATE.INTRO)
			{
				// A negative m_iWord means the round is still in its get-ready lead-in.
				if (m_iWord >= 0)
				{
					m_hWordDisplay.Render(hArgs);
				}
				else
				{
					m_hGetReady.Render(hArgs);
				}
			}
			else if (m_eState == TIGER_MEMORY_WORDS_STATE.PLAY)
			{
				// Clips drawing to the area inside the board border so dragged buttons can't paint
				// over the frame. The saved clip is restored after the marks are drawn.
				Region hRegion = hArgs.Graphics.Clip;
				hArgs.Graphics.SetClip(hIntArea);

				Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
				if (hGameOptions == null)
				{
					throw new Tiger_Generic_Exception("Could not get game options");
				}

				int iHalfButtons = m_haxButtons.Length / 2;
				// Number of words in the current stage: (Stage-1)*WordsToAdd + MinWords. Only that
				// many slots are drawn, although every word button is drawn.
				int iTempVal = (hGameOptions.Stage - 1) * hGameOptions.MemoryWords.WordsToAdd + hGameOptions.MemoryWords.MinWords;

				for (int iLoop = iHalfButtons; iLoop < iHalfButtons + iTempVal; ++iLoop)
				{
					m_haxButtons[iLoop].Render(hArgs);
				}

				// Uncaptured word buttons are drawn first and any captured (dragged) button last,
				// so the dragged word stays on top.
				for (int iLoop = 0; iLoop < iHalfButtons; ++iLoop)
				{
					if (!m_haxButtons[iLoop].Captured)
					{
						m_haxButtons[iLoop].Render(hArgs);
					}
				}

				for (int iLoop = 0; iLoop < iHalfButtons; ++iLoop)
				{
					if (m_haxButtons[iLoop].Captured)
					{
						m_haxButtons[iLoop].Render(hArgs);
					}
				}

				for (int iLoop = iHalfButtons; iLoop < iHalfButtons + iTempVal; ++iLoop)
				{
					Rectangle hButtonRect = m_haxButtons[iLoop].Bounds;
					// The tick or cross is a square of the slot's smaller dimension, placed three
					// quarters across and a quarter down the slot.
					int iX = hButtonRect.Left + hButtonRect.Width * 3 / 4;
					int iY = hButtonRect.Top + hButtonRect.Height / 4;
					int iR1 = hButtonRect.Height;
					int iR3 = hButtonRect.Width;
					int iRad = (iR1 < iR3) ? iR1 : iR3;
					
					if (m_haiWordsCorrect[iLoop - iHalfButtons] == 1)
					{
						hArgs.Graphics.DrawImage(m_hTick, iX, iY, iRad, iRad);
					}
					else if (m_haiWordsCorrect[iLoop - iHalfButtons] == 2)
					{
						hArgs.Graphics.DrawImage(m_hCross, iX, iY, iRad, iRad);
					}
				}

				hArgs.Graphics.Clip = hRegion;
			}

			if (m_bFinished || m_bFailed)
			{
				int iR2 = 160;
				int iR4 = 0;

				// Maps the elapsed time onto 0..256 over two seconds. It then applies the curve
				// t*t*(768-2t)>>16, which is 3t²-2t³ scaled to 256, twice for a softer ease. At
				// t=128 it gives 128; at t=64 it gives 40.
				int iT = m_iTimer * 256 / 2000;
				if (iT > 256)
				{
					iT = 256;
				}

				iT = iT * iT * (768 - iT * 2);
				iT = iT >> 16;
				iT = iT * iT * (768 - iT * 2);
				iT = iT >> 16;

				// Blends alpha from 0 to 160 by the eased value, then adds it into the top byte of
				// the configured blend colour.
				int iD = (iR4 * (256 - iT) + iR2 * iT) / 256;

				uint uiCol = m_bFinished ? hOptions.SuccessBlend : hOptions.FailureBlend;
				Color hCol = Color.FromArgb((int)uiCol + (iD << 24));

				SolidBrush hBrush = new SolidBrush(hCol);
				hArgs.Graphics.FillRectangle(hBrush, hIntArea);

				// The status text appears only once the two-second fade is complete.
				if (m_iTimer > 2000)
				{
					m_hStatusDisplay.Render(hArgs);
				}
			}
		}

		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
			if (m_eState == TIGER_MEMORY_WORDS_STATE.PLAY || m_eState == TIGER_MEMORY_WORDS_STATE.INTRO)
			{
				// The give-up button gets the first chance at the event while the round is still
				// undecided.
				if ((!m_bFinished && !m_bFailed) && (m_hGiveUpInt != null && m_hGiveUpInt.HandleMouse(eType, hArgs)))
				{
					return true;
				}
			}

			if (m_eState == TIGER_MEMORY_WORDS_STATE.PLAY && !m_bFailed && !m_bFinished)
			{
				// A captured button is offered the event first so a drag keeps following the mouse
				// even over other buttons.
				for (int iButton = 0; iButton < m_haxButtons.Length; ++iButton)
				{
					if (m_haxButtons[iButton].Captured && m_haxButtons[iButton].HandleMouse(eType, hArgs))
					{
						return true;
					}
				}
				for (int iButton = 0; iButton < m_haxButtons.Length; ++iButton)
				{
					if (m_haxButtons[iButton].HandleMouse(eType, hArgs))
					{
						return true;
					}
				}
			}
			else if (m_bFinished && !m_bValidated)
			{
				if (eType == MOUSE_EVENT_TYPE.PRESS)
				{
					if (hArgs.Button == MouseButtons.Left)
					{
						m_bValidated = true;
					}
				}
			}
			else if (m_bFailed && !m_bValidated)
			{
				if (eType == MOUSE_EVENT_TYPE.PRESS)
				{
					if (hArgs.Button == MouseButtons.Left)
					{
						m_bValidated = true;
					}
				}
			}

			return false;
		}

		public override void HandleTimer(int iInterval)
		{
			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			// After a finish or failure the timer keeps the fade going and redraws the board every
			// tick.
			if (m_bFinished || m_bFailed)
			{
				m_iTimer += iInterval;
				Rectangle xOldRect = m_hPlayArea.Bounds;
				OnInvalidateArea(xOldRect);
			}
			else if (m_eState == TIGER_MEMORY_WORDS_STATE.INTRO)
			{
				m_iTimer += iInterval;

				// During the intro, each word stays up for TimePerWord seconds before NextWord
				// moves on.
				if (m_iTimer >= hGameOptions.MemoryWords.TimePerWord * 1000)
				{
					m_iTimer = 0;
					NextWord();
				}
			}
		}

		public override bool IsStageIntroNeeded()
		{
			return false;
		}

		/// <summary>
		/// Fields written by SaveToStream and read back by LoadFromStream. The two existence flags
		/// and the button count tell the loader which element records follow.
		/// </summary>
		[Serializable]
		private class SaveData_V0
		{
			public bool m_bWordDisplayExists;
			public bool m_bGetReadyExists;
			public int m_iNumButtons;
			public int m_iWordsRef;
			public int m_iWordDisplayRef;
			public int m_iStatusDisplayRef;
			public int m_iCorrect;
			public int m_iWord;
			public List<String> m_hlxWords;
			public int[] m_haiButtonOrder;
			public int[] m_haiWordsCorrect;
			public TIGER_MEMORY_WORDS_STATE m_eState;
		}

		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			// The write order is the base state, version, this record, the three images, the
			// get-ready and word-display elements if present, each button, and a closing marker.
			// LoadFromStream reads in the same order.
			bool bRet = base.SaveToStream (hStream, hWriter, hFormatter);

			const int iVersion = 0; // version
			hWriter.Write(iVersion);

			SaveData_V0 hOut = new SaveData_V0();

			hOut.m_bGetReadyExists = (m_hGetReady == null) ? false : true;
			hOut.m_bWordDisplayExists = (m_hWordDisplay == null) ? false : true;
			hOut.m_eState = m_eState;
			hOut.m_haiButtonOrder = m_haiButtonOrder;
			hOut.m_haiWordsCorrect = m_haiWordsCorrect;
			hOut.m_hlxWords = m_hlxWords;
			hOut.m_iCorrect = m_iCorrect;
			hOut.m_iNumButtons = (m_haxButtons == null) ? 0 : m_haxButtons.Length;
			hOut.m_iStatusDisplayRef = m_iStatusDisplayRef;
			hOut.m_iWord = m_iWord;
			hOut.m_iWordDisplayRef = m_iWordDisplayRef;
			hOut.m_iWordsRef = m_iWordsRef;

			hFormatter.Serialize(hStream, hOut);

			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hCross, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hTick, hStream, hWriter, hFormatter);

			if (m_hGetReady != null)
			{
				if (!m_hGetReady.SaveToStream(hStream, hWriter, hFormatter))
				{
					bRet = false;
				}
			}
			if (m_hWordDisplay != null)
			{
				if (!m_hWordDisplay.SaveToStream(hStream, hWriter, hFormatter))
				{
					bRet = false;
				}
			}

			for(int iLoop=0 ; iLoop < hOut.m_iNumButtons ; ++iLoop)
			{
				if (!m_haxButtons[iLoop].SaveToStream(hStream, hWriter, hFormatter))
				{
					bRet = false;
				}
			}

			// Closing marker written after all data; LoadFromStream compares it with the same
			// constant to detect a misaligned stream.
			const int iVal = 1029972427;

			hWriter.Write(iVal);

			return bRet;
		}

		public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bRet = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

			int iVersion = hReader.ReadInt32(); // version
			// For an unknown version nothing of this class is read, but the closing marker is
			// still read below and the call returns false.
			if (iVersion != 0)
			{
				bRet = false;
			}
			else
			{
				SaveData_V0 hIn = (SaveData_V0)hFormatter.Deserialize(hStream);

				m_eState = hIn.m_eState;
				m_haiButtonOrder = hIn.m_haiButtonOrder;
				m_haiWordsCorrect = hIn.m_haiWordsCorrect;
				m_hlxWords = hIn.m_hlxWords;
				m_iCorrect = hIn.m_iCorrect;
				m_iStatusDisplayRef = hIn.m_iStatusDisplayRef;
				m_iWord = hIn.m_iWord;
				m_iWordDisplayRef = hIn.m_iWordDisplayRef;
				m_iWordsRef = hIn.m_iWordsRef;

				m_hBackground = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hCross = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hTick = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);

				m_hGetReady = null;
				m_hWordDisplay = null;
				// Elements are rebuilt empty and then filled from the stream, in the order they
				// were saved.
				m_haxButtons = null;

				if (hIn.m_bGetReadyExists)
				{
					m_hGetReady = new Interface_Element_Dynamic_Text();
					if (!m_hGetReady.LoadFromStream(this, hStream, hReader, hFormatter))
					{
						bRet = false;
					}
				}
				if (hIn.m_bWordDisplayExists)
				{
					m_hWordDisplay = new Interface_Element_Dynamic_Text();
					if (!m_hWordDisplay.LoadFromStream(this, hStream, hReader, hFormatter))
					{
						bRet = false;
					}
				}

				if (hIn.m_iNumButtons > 0)
				{
					m_haxButtons = new Interface_Element_Button[hIn.m_iNumButtons];

					for (int iLoop = 0; iLoop < hIn.m_iNumButtons; ++iLoop)
					{
						m_haxButtons[iLoop] = new Interface_Element_Button();
						if (!m_haxButtons[iLoop].LoadFromStream(this, hStream, hReader, hFormatter))
						{
							bRet = false;
						}
					}
				}
			}

			m_hGame = (Tiger_Game_Memory_Words)hCurrentGame;

			int iVal = hReader.ReadInt32();

			if (iVal != 1029972427)
			{
				bRet = false;
			}

			return bRet;
		}

		public override bool IsStageFinished()
		{
			// A stage counts as finished only after success, two seconds of fade and a player
			// click.
			return ((m_bFinished == true) && (m_iTimer >= 2000) && (m_bValidated == true)) ? true : false;
		}

		public override bool IsFailed()
		{
			return ((m_bFailed == true) && (m_iTimer >= 2000) && (m_bValidated == true)) ? true : false;
		}

		public override bool AllStagesFinished()
		{
			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}
			// True only when the stage just played used the maximum word count and every word was
			// placed correctly.
			return (hGameOptions.MemoryWords.MaxWords == m_iCorrect);
		}

		public override bool IsFinished()
		{
			return ((IsStageFinished() == true) && (AllStagesFinished() == true)) ? true : false;
		}

		public override void GiveUp()
		{
			// Ignored once the round is already decided, so the fail sound and status change
			// happen once.
			if (m_bFinished == false && m_bFailed == false)
			{
				FailStage();
			}
		}

		public void FinishStage()
		{
			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}
			m_iTimer = 0;
			m_bFinished = true;
			Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.FINISH_QUIZ);

			// On the largest stage the completed percent uses the current stage, for example 10 of
			// 10 gives 100%, and the info panel is redrawn.
			if (hGameOptions.MemoryWords.MaxWords == m_iCorrect)
			{
				m_hInfoList.SetTextForElement(String.Format("{0}%", (hGameOptions.Stage * 100 / hGameOptions.MemoryWords.NumStages)), m_iPercentRef);

				m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.FINISHED), m_iStatusDisplayRef);

				Rectangle xInvalidRect = m_hInfoList.Bounds;
				OnInvalidateArea(xInvalidRect);
			}
			else
			{
				m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.SOLVE_PUZZLE), m_iStatusDisplayRef);
			}
		}

		public void FailStage()
		{
			m_iTimer = 0;
			m_bFailed = true;

			Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.FAIL_QUIZ);

			m_hStatusDisplay.SetTextForElement(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.FAILED), m_iStatusDisplayRef);
		}

		public override void OnNotifyCapture(int iButtonID, bool bCapture)
		{
			// Acts only when a word button is released; IDs below the slot range are word buttons.
			if (bCapture == false)
			{
				if (iButtonID < m_haiButtonOrder.Length)
				{
					int iVal = m_haiButtonOrder[iButtonID];
					Point hPoint = m_haxButtons[iButtonID].GetPosition();
					Size hSize = m_haxButtons[iButtonID].GetSize();

					// The drop is judged by the centre of the released button.
					hPoint.X += (hSize.Width / 2);
					hPoint.Y += (hSize.Height / 2);

					Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
					if (hGameOptions == null)
					{
						throw new Tiger_Generic_Exception("Could not get game options");
					}

					int iHalfButtons = m_haxButtons.Length / 2;
					int iTempVal = (hGameOptions.Stage - 1) * hGameOptions.MemoryWords.WordsToAdd + hGameOptions.MemoryWords.MinWords;

					// Only enabled slots of the current stage are tested, so each slot accepts a
					// single word.
					for (int iLoop = iHalfButtons; iLoop < iHalfButtons + iTempVal; ++iLoop)
					{
						if (m_haxButtons[iLoop].Enabled)
						{
							Rectangle hRect = m_haxButtons[iLoop].Bounds;
							if (hRect.Contains(hPoint))
							{
								Point hPoint2 = m_haxButtons[iLoop].GetPosition();

								// Correct when the slot's position equals the word's display
								// index. For example, the third word shown belongs in slot ID half
								// + 2, labelled 3.
								if (iVal == iLoop - iHalfButtons)
								{
									m_haiWordsCorrect[iLoop - iHalfButtons] = 1;
									++m_iCorrect;

									// Moves holds the highest correct count reached in any round.
									if (m_hScore.Moves < m_iCorrect)
									{
										m_hScore.Moves = m_iCorrect;
									}

									if (m_iCorrect == iTempVal)
									{
										FinishStage();
									}
								}
								else
								{
									m_haiWordsCorrect[iLoop - iHalfButtons] = 2;
									// One wrong drop ends the round at once.
									FailStage();
								}

								// The dropped word is locked flat, the slot is disabled, and the
								// word snaps to the slot's position, whether it was right or
								// wrong.
								m_haxButtons[iButtonID].Raised = false;
								m_haxButtons[iButtonID].Moveable = false;

								m_haxButtons[iLoop].Enabled = false;

								m_haxButtons[iButtonID].SetPosition(hPoint2.X, hPoint2.Y);

								Rectangle xInvalidRect = m_hPlayArea.Bounds;
								OnInvalidateArea(xInvalidRect);
							}
						}
					}
				}
			}
		}

		public override void OnInvalidateArea(Rectangle xArea)
		{
			m_hForm.Invalidate(xArea);
		}

		public override void OnButtonToggle(int iButtonID, bool bRaised)
		{
			// ID 100 is the give-up button created in Initialise.
			if (iButtonID == 100)
			{
				// Give up button.
				GiveUp();
			}
		}

		protected void StartRound()
		{
			m_eState = TIGER_MEMORY_WORDS_STATE.INTRO;
			m_iTimer = 0;
			m_iWord = -3;
			m_iCorrect = 0;

			// NextWord runs before the flags are cleared; it only reads game options and m_iWord.
			NextWord();

			m_bFailed = false;
			m_bFinished = false;
			m_bValidated = false;
		}
		
		protected void NextWord()
		{
			Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();
			if (hGameOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			// Once the last word of the stage has been shown, the next tick switches to PLAY. For
			// example, with 3 words the switch happens when m_iWord is 2, since 2+1 == 3.
			// Otherwise the index advances and a non-negative index puts that word into the
			// display.
			if (m_iWord + 1 == (hGameOptions.Stage - 1) * hGameOptions.MemoryWords.WordsToAdd + hGameOptions.MemoryWords.MinWords)
			{
				m_eState = TIGER_MEMORY_WORDS_STATE.PLAY;
				OnInvalidateArea(m_xPuzzleRect);
			}
			else
			{
				++m_iWord;

				if (m_iWord >= 0)
				{
					m_hWordDisplay.SetTextForElement(m_hlxWords[m_iWord], m_iWordDisplayRef);
				}
				OnInvalidateArea(m_xPuzzleRect);
			}
		}
	}
}
