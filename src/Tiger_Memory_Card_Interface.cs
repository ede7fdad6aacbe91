/*
 * Runs one round of a memory-card pairs game. Initialise picks one of three image sets at random
 * and reads that set's tag file. It then chooses a distinct label for each pair and builds the
 * card table, a sorted list of the labels, a timer and percentage panel, and hidden completion and
 * failure panels. Choose passes each pick to the game, and when a pair is made it crosses out that
 * label and updates the percentage. Once the round is finished or abandoned, HandleTimer drives a
 * 2000 ms colour fade that Render draws, and a mouse-down must acknowledge the end. SaveToStream
 * and LoadFromStream write and read the version, record, child elements and sentinel in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;

namespace BrainTrainer
{
/////////////-------------------------------------------------------------------
/////////////-------------------------------------------------------------------
/////////////-------------------------------------------------------------------
///				Class: Tiger_Memory_Card_Interface
/////////////-------------------------------------------------------------------
/////////////-------------------------------------------------------------------
/////////////-------------------------------------------------------------------
	class Tiger_Memory_Card_Interface : Tiger_Interface
	{
//virtuals

		public Tiger_Memory_Card_Interface()
		: base()
		{
		}
		//*\\*****************\\*//
		public override void Initialise(
						Tiger_Game hCurrentGame,
						MainForm hForm,
						DisplayData hDisplay,
						Graphics hGraphics)
		//*\\*****************\\*//
		{
			String sString;
			int i;
			Image xImage;
			Random xRand = new Random();
			int iSet;
			List<Image> hlxImages;
			List<String> hlxAllLabels = new List<String>(8);

			base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

			Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();

			if (hOptions == null)
			{
				throw (new Tiger_Generic_Exception("Could not get game options"));
			}

			if (hLayout == null)
			{
				throw (new Tiger_Generic_Exception("Could not get layout options"));
			}

			// The cast throws if the game is not the memory-card kind, and the flags and timers
			// are reset so that a fresh Initialise starts a clean round.
			m_hGame = (Tiger_Game_Memory_Cards) hCurrentGame;
			m_bFinished = false;
			m_iFailedTimer = 0;
			m_iTimer = 0;
			// A new mouse-down after the round ends is needed before IsFinished or IsFailed can
			// report true.
			m_bValidated = false;

			//now select a set of cards at random
			iSet = xRand.Next(0, 3);

			//First get the tags
			try
			{
				// Random.Next(0, 3) gives 0 to 2, so this opens Set1 to Set3, and the file is
				// decoded as UTF-16 through UnicodeEncoding.
				using (StreamReader xTags = new StreamReader(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath(String.Format("Images\\Set{0}\\Tags.txt", iSet + 1))), new UnicodeEncoding()))
				{
					do
					{
						bool bFoundALetter = false;

						sString = xTags.ReadLine();

						if (sString == null)
						{
							break;
						}

						// Only lines holding at least one letter or digit are kept, so blank or
						// punctuation-only lines are skipped. The position in this filtered list
						// is also the index later passed to GetCardFromSet.
						for (i = 0; i < sString.Length; ++i)
						{
							if (Char.IsLetterOrDigit(sString[i]))
							{
								bFoundALetter = true;
								break;
							}
						}

						if (bFoundALetter)
						{
							hlxAllLabels.Add(sString);
						}
					}
					while (true);
				}
			}
			catch (Exception e)
			{
				//we don't mind if reading the tags fails
				if (e is IDisposable)
				{
					(e as IDisposable).Dispose();
				}

			}

			// The score counts cards, not pairs.
			m_hScore.Pieces = hOptions.MemoryCards.Count;

			Image xBackPattern, xBackUnknown;

			xBackPattern = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.CARD_PATTERN);
			xBackUnknown = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.CARD_UNKNOWN_BACK);

			hlxImages = new List<Image>(hOptions.MemoryCards.Count);
			int[] iLabelIndices;

			// One label is needed per pair, and integer division rounds odd counts down, so 9
			// cards give 4 labels.
			iLabelIndices = new int[hOptions.MemoryCards.Count / 2];

			//pick labels
			bool[] bUsed = new bool[hlxAllLabels.Count];

			for (i = 0; i < hlxAllLabels.Count; ++i)
			{
				bUsed[i] = false;
			}

			int iIndex;

			// Each pair starts at a random label and probes forward, wrapping, to the first unused
			// one. With 6 labels, a start of 4 and labels 4 and 5 taken, the loop moves 4→5→0 and
			// picks 0.
			for (i = 0; i < (hOptions.MemoryCards.Count / 2); ++i)
			{
				iIndex = xRand.Next(0, hlxAllLabels.Count);

				for (int j = 0; j < hlxAllLabels.Count; ++j)
				{
					if (bUsed[iIndex] == false)
					{
						break;
					}

					iIndex = (iIndex + 1) % hlxAllLabels.Count;
				}

				iLabelIndices[i] = iIndex;
				bUsed[iIndex] = true;
			}

			// The sorted copy is what the on-screen list shows. The unordered copy keeps pick
			// order so that a pair index from the game can be turned back into its label in
			// Choose.
			m_hlxLabels = new List<String>(hOptions.MemoryCards.Count / 2);
			m_hlxUnorderedLabels = new List<String>(hOptions.MemoryCards.Count / 2);

			for (i = 0; i < hOptions.MemoryCards.Count / 2; ++i)
			{
				m_hlxLabels.Add(hlxAllLabels[iLabelIndices[i]]);
				m_hlxUnorderedLabels.Add(hlxAllLabels[iLabelIndices[i]]);
			}

			m_hlxLabels.Sort();

			for (i = 0; i < hOptions.MemoryCards.Count / 2; ++i)
			{
				// The card image for pair i comes from the chosen set at the same filtered-label
				// index picked above.
				xImage = Tiger_Graphics.GetCardFromSet(iSet, iLabelIndices[i]);
				hlxImages.Add(xImage);
			}

			int iWidthMargin, iHeightMargin;

			iWidthMargin = hLayout.MinMargin;
			iHeightMargin = hLayout.MinMargin;

			int iListColumns;

			// Boards wider than 5 columns get a two-column label list.
			if (hOptions.MemoryCards.SizeX > 5)
			{
				iListColumns = 2;
			}
			else
			{
				iListColumns = 1;
			}

			Rectangle xRect = hDisplay.ClientRect;

			// The board area is the client rectangle inset by MinMargin on all four sides.
			m_xBoardRect = new Rectangle(xRect.Left + iWidthMargin, xRect.Top + iHeightMargin, xRect.Width - (iWidthMargin * 2), xRect.Height - (iHeightMargin * 2));

			Color cTableColor = hLayout.TableColour;

			//Create the card table now
			m_hCardTable = new Interface_Element_Card_Table(m_xBoardRect.Left, m_xBoardRect.Top, m_xBoardRect.Size.Width, m_xBoardRect.Size.Height, hOptions.MemoryCards.SizeX, hOptions.MemoryCards.SizeY, xBackPattern, xBackUnknown, hlxImages, m_hGame.GetIndices(), false, this, cTableColor);

			//Work out the puzzle size
			Point xPos = m_hCardTable.GetPosition();
			Size xSize = m_hCardTable.GetSize();
			int iMargin = m_hCardTable.GetMargin();
			// The table reports its own bounds, and the inner rectangle inset by the table margin
			// is the area the end-of-round colour covers and redraws.
			m_xPuzzleRect = m_hCardTable.GetBounds();

			m_xIntRect = new Rectangle(m_xPuzzleRect.Left + iMargin, m_xPuzzleRect.Top + iMargin, m_xPuzzleRect.Width - (iMargin * 2), m_xPuzzleRect.Height - (iMargin * 2));

			//Now do the string list
			Size xStringSize = new Size();
			int iStringWidth, iStringWidth2;

			// The starting list text width is 2.5% of the board width, so a 1000 px board starts
			// at 25.
			iStringWidth = m_xBoardRect.Width * 25 / 1000;

			xStringSize = Interface_Element_String_List.MeasureSizeForLayout(null, m_hlxLabels, hLayout.InterfaceFontName, hGraphics, iStringWidth, iListColumns, TIGER_SURROUND_STYLE.FULL);

			// The width is shrunk one step at a time, re-measuring each time, until the list plus
			// a margin leaves at least the table's width free on the board.
			while (m_xBoardRect.Width - (xStringSize.Width + iWidthMargin) < xSize.Width)
			{
				--iStringWidth;

				xStringSize = Interface_Element_String_List.MeasureSizeForLayout(null, m_hlxLabels, hLayout.InterfaceFontName, hGraphics, iStringWidth, iListColumns, TIGER_SURROUND_STYLE.FULL);
			}

			int iStringWidthInner;

			// The list gets all the width to the right of the table and a margin. Its height is
			// the measured height.
			iStringWidthInner = m_xBoardRect.Width - (xSize.Width + iWidthMargin);

			iStringWidth2 = iStringWidth * 2;

			Rectangle xListArea;

			xListArea = new Rectangle(m_xBoardRect.Right - iStringWidthInner, m_xBoardRect.Top, iStringWidthInner, xStringSize.Height);

			Color cBoardColor = hLayout.BoardColour;

			m_hStringList = new Interface_Element_String_List(null, m_hlxLabels, hLayout.InterfaceFontName, iStringWidth, iListColumns, xListArea.Left, xListArea.Top, xListArea.Width, xListArea.Height, TIGER_SURROUND_STYLE.FULL, cBoardColor);

			//Now do the info list
			Rectangle xInfoArea;

			// The info panel sits one margin below the list and fills the rest of the board
			// height.
			xInfoArea = new Rectangle(xListArea.Left, xListArea.Bottom + iHeightMargin, xListArea.Width, m_xBoardRect.Bottom - (xListArea.Bottom + iHeightMargin));

			Color cInfoColor = hLayout.BoardColour;

			m_hInfoList = new Interface_Element_Dynamic_Text(xInfoArea.Left, xInfoArea.Top, xInfoArea.Width, xInfoArea.Height, hLayout.MinMargin / 3, TIGER_SURROUND_STYLE.FULL, cInfoColor, 1);

			int iInfoHeight = 80;

			Color cTimeColour;

			cTimeColour = hLayout.BoardFontColour;

			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIME_UP), hLayout.InterfaceFontName, cTimeColour, iStringWidth2, iInfoHeight, 18, 0);

			cTimeColour = hLayout.BoardFontColour;

			// AddText returns a reference that HandleTimer later uses to replace the clock text in
			// place.
			m_iTimeRef = m_hInfoList.AddText("00:00:00", hLayout.InterfaceFontName, cTimeColour, iStringWidth2, iInfoHeight, 18, 1);

			Color cBorder;

			cBorder = hLayout.BorderColour;

			m_hInfoList.AddSectionBoundary(hLayout.BorderThickness, cBorder);

			Color cRenderColour;

			cRenderColour = hLayout.BoardFontColour;

			m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.PERCENT_COMPLETE), hLayout.InterfaceFontName, cRenderColour, iStringWidth2, iInfoHeight, 18, 0);

			cRenderColour = hLayout.BoardFontColour;

			// This reference lets Choose overwrite the percentage text.
			m_iPercentRef = m_hInfoList.AddText("0%", hLayout.InterfaceFontName, cRenderColour, iStringWidth2, iInfoHeight, 18, 1);

			//Create the completion message - this will be shown when the puzzle is complete
			int iStatusHeight = 90;
			int iMessageHeight;
			int iPercentWidth;

			// Message text width is 10% of the board width and the percentage text width is 2%, so
			// a 1000 px board gives 100 and 20.
			iMessageHeight = m_xBoardRect.Width * 100 / 1000;
			iPercentWidth = m_xBoardRect.Width * 20 / 1000;

			Color cMessage;
			cMessage = hLayout.BoardColour;

			// The panel starts one fifth in and is three fifths wide, so it is centred
			// horizontally, and it fills the lower half of the puzzle area.
			m_hStatusDisplay = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, (m_xPuzzleRect.Width * 3) / 5, m_xPuzzleRect.Height / 2, (hLayout.MinMargin / 2), TIGER_SURROUND_STYLE.FULL, cMessage, 2);

			Color cMessageColor = hLayout.BoardFontColour;
			m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.YOU_COMPLETED_MESSAGE), hLayout.InterfaceFontName, cMessageColor, iMessageHeight, iStatusHeight, 18, 0);

			Color cScore = hLayout.BoardFontColour;
			m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.PERCENT), hLayout.InterfaceFontName, cScore, iPercentWidth, iStatusHeight, 18, 1);

			Color cMessageRed = hLayout.BoardColour;

			// The failure panel uses the same rectangle as the success panel, and only one of the
			// two is drawn.
			m_hFailure = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, (m_xPuzzleRect.Width * 3) / 5, m_xPuzzleRect.Height / 2, (hLayout.MinMargin / 3), TIGER_SURROUND_STYLE.FULL, cMessageRed, 2);

			Color cMessageRedColour = hLayout.BoardFontColour;
			m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.YOU_FAILED_MESSAGE), hLayout.InterfaceFontName, cMessageRedColour, iMessageHeight, iStatusHeight, 16, 0);

			Color cMessageRedScore = hLayout.BoardFontColour;
			m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.PERCENT), hLayout.InterfaceFontName, cMessageRedScore, iPercentWidth, iStatusHeight, 18, 1);
		}

		//*\\*****************\\*//
		public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
		//*\\*****************\\*//
		{
			// Order matters: the overlay and messages below are painted last so that they sit on
			// top of the table and lists.
			base.Render(hArgs, hDisplay);

			m_hCardTable.Render(hArgs);

			m_hStringList.Render(hArgs);

			m_hInfoList.Render(hArgs);

			if (m_bFinished || m_bFailed)
			{
				Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();

				if (hLayout == null)
				{
					throw (new Tiger_Generic_Exception("Could not get layout options"));
				}

				uint uColor;

				int iBlendPercent, iStartPercent = 160;
				int iEndPercent = 0;
				int iBlendPercentX;

				// Elapsed fade time is scaled to 0–256 over 2000 ms and clamped, so the fade holds
				// once it is complete.
				iBlendPercentX = (m_iFailedTimer * 256) / 2000;

				if (iBlendPercentX > 256)
				{
					iBlendPercentX = 256;
				}

				// Each pass computes x²(768−2x)>>16, which is 256·(3t²−2t³) for t = x/256, a
				// smoothstep. Two passes ease harder at both ends, while 128 maps to 128 and 256
				// stays 256. The largest product, 256²·768, fits in an int.
				iBlendPercentX = (iBlendPercentX * iBlendPercentX) * (768 - iBlendPercentX * 2);

				iBlendPercentX >>= 16;

				iBlendPercentX = (iBlendPercentX * iBlendPercentX) * (768 - iBlendPercentX * 2);

				iBlendPercentX >>= 16;

				// Alpha runs from 0 up to 160. At 1000 ms the eased value is 128, giving (0·128 +
				// 160·128)/256 = 80.
				iBlendPercent = (iEndPercent * (256 - iBlendPercentX) + (iStartPercent * iBlendPercentX)) / 256;

				if (m_bFailed)
				{
					uColor = hLayout.FailureBlend;
				}
				else
				{
					uColor = hLayout.SuccessBlend;
				}

				// The computed alpha is shifted into the top byte and added to the layout blend
				// value to form the ARGB colour.
				Color xColor = Color.FromArgb((iBlendPercent << 24) + (int)uColor);

				// cover the game area with the colour.
				hArgs.Graphics.FillRectangle(new SolidBrush(xColor), m_xIntRect);

				// The message appears only once the full 2000 ms fade has run.
				if (m_iFailedTimer >= 2000)
				{
					if (m_bFinished)
					{
						m_hStatusDisplay.Render(hArgs);
					}
					else if (m_bFailed && m_hFailure != null)
					{
						m_hFailure.Render(hArgs);
					}
				}
			}
		}


		//*\\*****************\\*//
		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		//*\\*****************\\*//
		{
			bool bReturn;

			// After giving up, input no longer reaches the table, and only the first mouse-down is
			// consumed, as the acknowledgement.
			if (m_bFailed)
			{
				if (eType == MOUSE_EVENT_TYPE.MOUSE_DOWN && !m_bValidated)
				{
					m_bValidated = true;
					bReturn = true;
				}
				else
				{
					bReturn = false;
				}
			}
			else
			{
				bool bRet;

				bRet = m_hCardTable.HandleMouse(eType, hArgs);

				// Completion is checked after the table handles the event. The completing click
				// plays the sound and restarts the fade clock but does not acknowledge, so a later
				// mouse-down is needed.
				if (m_hCardTable.IsFinished())
				{
					if (!m_bFinished)
					{
						Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.FINISHED);
						m_bFinished = true;
						m_iFailedTimer = 0;
					}
					else
					{
						if (eType == MOUSE_EVENT_TYPE.MOUSE_DOWN && !m_bValidated)
						{
							m_bValidated = true;
						}
					}
				}

				bReturn = bRet;
			}
			return bReturn;
		}

		//*\\*****************\\*//
		public override void HandleTimer(int iInterval)
		//*\\*****************\\*//
		{
			if (m_hCardTable != null)
			{
				m_hCardTable.NotifyTimer();
			}

			// Once the round has ended the game clock stops, and each tick advances the fade and
			// repaints the overlay area.
			if (m_bFinished || m_bFailed)
			{
				m_iFailedTimer += iInterval;
				OnInvalidateArea(m_xIntRect);
			}
			else
			{
				int iOldSeconds, iSeconds;

				// Whole seconds are compared before and after adding the interval, so the display
				// and score change only on a second boundary. For example, 950 + 100 ms = 1050
				// moves from 0 to 1 and adds 1 second.
				iOldSeconds = m_iTimer / 1000;

				m_iTimer += iInterval;

				iSeconds = m_iTimer / 1000;

				if (iOldSeconds != iSeconds)
				{
					m_hScore.TimeElapsed += (iSeconds - iOldSeconds);

					// Hours are taken modulo 99 to keep two digits.
					String sString = String.Format("{0:D2}:{1:D2}:{2:D2}", (iSeconds / 3600 % 99), (iSeconds / 60 % 60), (iSeconds % 60));

					m_hInfoList.SetTextForElement(sString, m_iTimeRef);

					Rectangle rtArea;

					rtArea = m_hInfoList.Bounds;

					m_hForm.Invalidate(rtArea);
				}
			}
		}

		//*\\*****************\\*//
		public override bool IsFinished()
		//*\\*****************\\*//
		{
			int iTimeElapsed = m_iFailedTimer;

			bool bRet;

			// The check is strict, so exactly 2000 ms is not enough. A mouse-down made during the
			// fade can already have set the acknowledgement.
			if (m_bFinished && iTimeElapsed > 2000 && m_bValidated)
			{
				bRet = true;
			}
			else
			{
				bRet = false;
			}

			return bRet;
		}

		//*\\*****************\\*//
		public override bool IsFailed()
		//*\\*****************\\*//
		{
			int iTimeElapsed = m_iFailedTimer;

			bool bRet;

			if (m_bFailed && iTimeElapsed > 2000 && m_bValidated)
			{
				bRet = true;
			}
			else
			{
				bRet = false;
			}

			return bRet;
		}

		//*\\*****************\\*//
		public override void GiveUp()
		//*\\*****************\\*//
		{
			// Giving up after the round has ended does nothing, so the sound and error mark apply
			// once.
			if (!m_bFinished && !m_bFailed)
			{
				Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.GAVE_UP);

				m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
				m_iFailedTimer = 0;
				m_bFailed = true;
			}
		}

		//*\\*****************\\*//
		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		//*\\*****************\\*//
		{
			bool bRet = base.SaveToStream(hStream, hWriter, hFormatter);

			// The version number precedes the record, and LoadFromStream rejects anything other
			// than 0.
			hWriter.Write(0);

			SaveData_V0 hData = new SaveData_V0();

			// The flags tell the loader which child element streams follow the record.
			hData.m_bCardTableExists = (m_hCardTable != null ? true : false);
			hData.m_bStringListExists = (m_hStringList != null ? true : false);

			hData.m_hlxLabels = m_hlxLabels;
			hData.m_hlxUnorderedLabels = m_hlxUnorderedLabels;

			hData.m_iCardsRef = m_iCardsRef;

			hFormatter.Serialize(hStream, hData);

			if(m_hCardTable != null && !m_hCardTable.SaveToStream(hStream, hWriter, hFormatter))
			{
				bRet = false;
			}

			if(m_hStringList != null && !m_hStringList.SaveToStream(hStream, hWriter, hFormatter))
			{
				bRet = false;
			}

			// The sentinel is written after the children, and LoadFromStream checks it last to
			// confirm the whole block was consumed.
			hWriter.Write(1276574701);
			return bRet;
		}

		//*\\*****************\\*//
		public override bool LoadFromStream(Tiger_Game hCurrentGame, MainForm hForm, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		//*\\*****************\\*//
		{
			bool bRet = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);

			int iVersion = hReader.ReadInt32();

			if(iVersion != 0)
			{
				bRet = false;
			}
			else
			{
				// Reads must follow the save order exactly: record, then card table, then string
				// list.
				SaveData_V0 hData = (SaveData_V0) hFormatter.Deserialize(hStream);

				m_hlxLabels = hData.m_hlxLabels;
				m_hlxUnorderedLabels = hData.m_hlxUnorderedLabels;

				m_iCardsRef = hData.m_iCardsRef;

				m_hCardTable = null;
				m_hStringList = null;

				if (hData.m_bCardTableExists)
				{
					m_hCardTable = new Interface_Element_Card_Table();
					if (!m_hCardTable.LoadFromStream(this, hStream, hReader, hFormatter))
					{
						bRet = false;
					}
				}

				if (hData.m_bStringListExists)
				{
					m_hStringList = new Interface_Element_String_List();

					if(!m_hStringList.LoadFromStream(this, hStream, hReader, hFormatter))
					{
						bRet = false;
					}
				}
			}

			// The game reference is restored whether or not the version matched.
			m_hGame = (Tiger_Game_Memory_Cards) hCurrentGame;

			// The sentinel is read even after a version mismatch.
			int dwSentinel = hReader.ReadInt32();

			if(dwSentinel != 1276574701)
			{
				bRet = false;
			}

			return bRet;
		}


		//*\\*****************\\*//
		public override void OnInvalidateArea(Rectangle xRect)
		//*\\*****************\\*//
		{
			m_hForm.Invalidate(xRect);
		}


//Functions

		//*\\*****************\\*//
		public TIGER_CHOICE_FEEDBACK Choose(int iPrimary, int iSecondary)
		//*\\*****************\\*//
		{
			int iMoves;
			// The game decides the outcome, and only MADE_PAIR changes the display here.
			TIGER_CHOICE_FEEDBACK eRet = m_hGame.Choose(iPrimary, iSecondary);

			if (eRet == TIGER_CHOICE_FEEDBACK.MADE_PAIR)
			{
				//cross out the list element
				//do it this way, because only one instance of a label can appear in the main list
				m_hStringList.SetCrossOut(m_hlxLabels.IndexOf(m_hlxUnorderedLabels[m_hGame.LastIndex]), true);

				Rectangle rtArea;

				rtArea = m_hStringList.Bounds;

				m_hForm.Invalidate(rtArea);

				//also update the percentage, until its finished
				String sString;

				sString = String.Format("{0:D}%", m_hGame.PercentCompleted);

				m_hInfoList.SetTextForElement(sString, m_iPercentRef);

				// The info panel's area is invalidated here only when the game reports 100%
				// complete.
				if (m_hGame.PercentCompleted == 100)
				{
					rtArea = m_hInfoList.Bounds;

					m_hForm.Invalidate(rtArea);
				}
			}

			// Every choice counts as a move, whether or not it makes a pair.
			iMoves = m_hScore.Moves;
			m_hScore.Moves = iMoves + 1;

			return eRet;
		}

//Sub-Classes

		[Serializable]
		private class SaveData_V0
		{
			/// <summary>
			/// The existence flags let the loader skip child elements that were null when saved.
			/// </summary>
			public bool m_bCardTableExists;
			public bool m_bStringListExists;

			public int m_iCardsRef;

			public List<string> m_hlxLabels;
			public List<string> m_hlxUnorderedLabels;
		}

//Members

		protected Tiger_Game_Memory_Cards m_hGame;
		/// <summary>
		/// Receives pointer input and reports completion. It is rebuilt from the stream on load.
		/// </summary>
		protected Interface_Element_Card_Table m_hCardTable;
		protected Interface_Element_String_List m_hStringList;
		/// <summary>
		/// This value is only carried through save and load.
		/// </summary>
		protected int m_iCardsRef;

		/// <summary>
		/// Sorted labels as shown in the list, and the index space for SetCrossOut.
		/// </summary>
		protected List<String> m_hlxLabels;
		/// <summary>
		/// Labels in pick order, indexed by the game's pair index.
		/// </summary>
		protected List<String> m_hlxUnorderedLabels;


////////////////////////
	}
////////////////////////
}
