/*
 * Draws and drives a sliding-tile picture puzzle: a recessed box, a bordered square holding the
 * full picture, one bitmap per tile, and optional number labels drawn over the tiles. The order
 * array gives the tile number in each grid cell, with 0 for the empty cell, and SetPiecePositions
 * turns each cell index into a row and column inside the picture square. A left click on a tile
 * raises the choose event with that tile's number, and a TCF_GOOD reply marks the puzzle finished,
 * enables the full picture and disables every tile and label. Saving writes a version int, a
 * serialized summary, each child element in a fixed order and a footer int, and loading reads them
 * back in that same order.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace BrainTrainer
{
	internal class Interface_Element_NPuzzle
		: Interface_Element
	{
		/// <summary>
		/// Builds the board from a picture, its tile bitmaps and a starting order. The order is
		/// copied, so later changes to the caller's array do not move tiles. SetSize runs only
		/// after the box, full image and pieces exist, because it lays out all three.
		/// </summary>
		public Interface_Element_NPuzzle(int iPosX, int iPosY, int iSizeX, int iSizeY, System.Drawing.Image hFullImage, 
				System.Drawing.Image[] haxPieces, int[] haiOrder, Tiger_NPuzzle_Interface hInterface)
		{
			m_iPosX = iPosX;
			m_iPosY = iPosY;
			m_iSizeX = iSizeX;
			m_iSizeY = iSizeY;
			m_iFontSize = 0;

			m_bFinished = false;

			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			if (hLayout == null)
				throw new Tiger_Generic_Exception("Layout options invalid");

			m_haiOrder = new int[haiOrder.Length];
			haiOrder.CopyTo(m_haiOrder, 0);

			m_hFullImage = new Interface_Element_Bitmap(hFullImage, 0, 0, 100, 100, false);
			System.Drawing.Color hColour = hLayout.BoardColour;
			m_hBox = new Interface_Element_Box(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY, TIGER_SURROUND_STYLE.TSS_RECESSED, hColour);

			// One cell is the empty cell, so there is one tile fewer than cells; for example, a
			// 16-entry order gives 15 tiles. haxPieces must hold at least that many images.
			m_haxPieces = new Interface_Element_Bitmap[haiOrder.Length - 1];
			for (int iPiece = 0; iPiece < haiOrder.Length - 1; iPiece ++)
			{
				m_haxPieces[iPiece] = new Interface_Element_Bitmap(haxPieces[iPiece], 0, 0, 100, 100, true);
			}
			// The position and size given to the bitmaps above are overwritten here through
			// SetImagePosition and SetPiecePositions.
			SetSize(m_iSizeX, m_iSizeY);

			m_heChooseEvent += new Tiger_NPuzzle_Choose(hInterface.Choose);
			m_heInvalidateEvent += new Tiger_Invalidate(hInterface.Invalidate);
		}

		/// <summary>
		/// Leaves every field at its default. Render, SetPosition and SetSize need m_hBox,
		/// m_hFullImage and m_haxPieces set first, for example by LoadFromStream.
		/// </summary>
		public Interface_Element_NPuzzle()
		{
		}

 		/// <summary>
 		/// Serialized summary that tells the loader which child elements follow in the stream and
 		/// how many tiles and labels to read.
 		/// </summary>
 		[Serializable()]
 		private class SaveData_V0
 		{
 			public bool m_bFullImageExists;
 			public int m_iNumPieces;
 			public int m_iNumText;
 			public bool m_bBoxExists;
 			public int[] m_haiOrder;
 			public int m_iPosX, m_iPosY, m_iSizeX, m_iSizeY;
			public int m_iFontSize;
			public bool m_bFinished;

 			public SaveData_V0()
 			{
 			}
 		}

        /// <summary>
        /// A failed child save only clears the result. Writing goes on, so the footer is still
        /// written and the layout stays what LoadFromStream expects.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            const int iFOOTER_SIG = 829642568;

            bool bSuccess = true;

            hWriter.Write(0);   // version - for future expansion

            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_bBoxExists = (m_hBox != null) ? true : false;
			hSaveData.m_bFinished = m_bFinished;
            hSaveData.m_bFullImageExists = (m_hFullImage != null) ? true : false;
            hSaveData.m_haiOrder = m_haiOrder;
			hSaveData.m_iFontSize = m_iFontSize;
            hSaveData.m_iNumPieces = (m_haxPieces != null) ? m_haxPieces.Length : 0;
            hSaveData.m_iNumText = (m_haxText != null) ? m_haxText.Length : 0;

			hSaveData.m_iPosX = m_iPosX;
			hSaveData.m_iPosY = m_iPosY;
			hSaveData.m_iSizeX = m_iSizeX;
			hSaveData.m_iSizeY = m_iSizeY;
			
			hFormatter.Serialize(hStream, hSaveData);

            if ((m_hBox != null) &&
                !m_hBox.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }
			
            if ((m_hFullImage != null) &&
                !m_hFullImage.SaveToStream(hStream, hWriter, hFormatter))
            {
                bSuccess = false;
            }

			// The count is 0 when m_haxPieces is null, so the loop does not index a null array;
			// the same holds for the labels below.
			for (int iPiece = 0; iPiece < hSaveData.m_iNumPieces; iPiece ++)
			{
				if (!m_haxPieces[iPiece].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
			}

			for (int iText = 0; iText < hSaveData.m_iNumText; iText ++)
			{
				if (!m_haxText[iText].SaveToStream(hStream, hWriter, hFormatter))
                {
                    bSuccess = false;
                }
			}

            hWriter.Write(iFOOTER_SIG);

            return bSuccess;
        }

        /// <summary>
        /// Reads back the layout written by SaveToStream. If the version is not 0, nothing else is
        /// read, but the events are still wired and the next int is still checked as the footer.
        /// </summary>
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = true;

            int iVersion = hReader.ReadInt32();
            if (iVersion != 0)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hSaveData = (SaveData_V0) hFormatter.Deserialize(hStream);

				m_bFinished = hSaveData.m_bFinished;
				m_haiOrder = hSaveData.m_haiOrder;
				m_iFontSize = hSaveData.m_iFontSize;
				m_iPosX = hSaveData.m_iPosX;
				m_iPosY = hSaveData.m_iPosY;
				m_iSizeX = hSaveData.m_iSizeX;
				m_iSizeY = hSaveData.m_iSizeY;

				// Children are cleared first, so any element the stream marks as absent ends up
				// null rather than keeping an earlier value.
				m_hBox = null;
				m_hFullImage = null;
				m_haxPieces = null;
				m_haxText = null;

                if (hSaveData.m_bBoxExists)
                {
					m_hBox = new Interface_Element_Box();
                    if (!m_hBox.LoadFromStream(hInterface, hStream, hReader, hFormatter))
                    {
                        bSuccess = false;
                    }
                }

                if (hSaveData.m_bFullImageExists)
                {
					m_hFullImage = new Interface_Element_Bitmap();
                    if (!m_hFullImage.LoadFromStream(hInterface, hStream, hReader, hFormatter))
                    {
                        bSuccess = false;
                    }
                }

                if (hSaveData.m_iNumPieces > 0)
                {
                    m_haxPieces = new Interface_Element_Bitmap[hSaveData.m_iNumPieces];

                    for (int iPiece = 0; iPiece < hSaveData.m_iNumPieces; iPiece ++)
                    {
						m_haxPieces[iPiece] = new Interface_Element_Bitmap();
                        if (!m_haxPieces[iPiece].LoadFromStream(hInterface, hStream, hReader, hFormatter))
                        {
                            bSuccess = false;
                        }
                    }
                }

                if (hSaveData.m_iNumText > 0)
                {
                    m_haxText = new Interface_Element_Text[hSaveData.m_iNumText];

                    for (int iText = 0; iText < hSaveData.m_iNumText; iText ++)
                    {
						m_haxText[iText] = new Interface_Element_Text();
                        if (!m_haxText[iText].LoadFromStream(hInterface, hStream, hReader, hFormatter))
                        {
                            bSuccess = false;
                        }
                    }
                }
            }

            // The cast throws if hInterface is not a Tiger_NPuzzle_Interface.
            m_heChooseEvent += new Tiger_NPuzzle_Choose(((Tiger_NPuzzle_Interface) hInterface).Choose);
            m_heInvalidateEvent += new Tiger_Invalidate(((Tiger_NPuzzle_Interface) hInterface).Invalidate);

			const int iFOOTER_SIG = 829642568;

			int iFooter = hReader.ReadInt32();
            if (iFooter != iFOOTER_SIG)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

		/// <summary>
		/// Paints from back to front: the box, a border rectangle, a background fill, the full
		/// picture, the tiles, and last the labels so they sit on top of the tiles. For example, a
		/// picture at (50,60) of size 300 with a border thickness of 4 gives a border rectangle of
		/// (46,56,308,308).
		/// </summary>
		public override void Render(System.Windows.Forms.PaintEventArgs hArgs)
		{
			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			if (hLayout == null)
				throw new Tiger_Generic_Exception("Layout options invalid");

			m_hBox.Render(hArgs);

			int iMargin = hLayout.NPuzzleBorderThickness;

			Point hPosition = m_hFullImage.GetPosition();
			Size hSize = m_hFullImage.GetSize();
			Rectangle hBorderRect = new Rectangle(hPosition.X - iMargin, hPosition.Y - iMargin, hSize.Width + iMargin * 2, hSize.Height + iMargin * 2);
			Color hBorderColour = hLayout.NPuzzleBorderColour;
			hArgs.Graphics.FillRectangle(new SolidBrush(hBorderColour), hBorderRect);

			Rectangle hBackgroundRect = new Rectangle(hPosition.X, hPosition.Y, hSize.Width, hSize.Height);
			Color hBackgroundColour = hLayout.NPuzzleBackgroundColour;
			hArgs.Graphics.FillRectangle(new SolidBrush(hBackgroundColour), hBackgroundRect);

			m_hFullImage.Render(hArgs);

			for (int iPiece = 0; iPiece < m_haxPieces.Length; iPiece ++)
			{
				m_haxPieces[iPiece].Render(hArgs);
			}

			if (m_haxText != null)
			{
				for (int iText = 0; iText < m_haxText.Length; iText ++)
				{
					m_haxText[iText].Render(hArgs);
				}
			}
		}

		/// <summary>
		/// The picture is placed before the tiles because SetPiecePositions reads its new position.
		/// </summary>
		public override void SetPosition(int iX, int iY)
		{
			m_iPosX = iX;
			m_iPosY = iY;

			SetImagePosition();

			m_hBox.SetPosition(iX, iY);

			SetPiecePositions();
		}

		public override void SetSize(int iX, int iY)
		{
			m_iSizeX = iX;
			m_iSizeY = iY;

			SetImagePosition();

			m_hBox.SetSize(iX, iY);

			SetPiecePositions();
		}

		public override System.Drawing.Size GetSize()
		{
			Size hSize = new Size(m_iSizeX, m_iSizeY);
			return hSize;
		}

		public override System.Drawing.Point GetPosition()
		{
			Point hPoint = new Point(m_iPosX, m_iPosY);
			return hPoint;
		}

		/// <summary>
		/// The first tile that accepts the click is reported as index plus one, because tile
		/// numbers start at 1 and 0 marks the empty cell. Once a tile takes the click this returns
		/// true, whatever the handler replies.
		/// </summary>
		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, System.Windows.Forms.MouseEventArgs hArgs)
		{
			if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_TYPE_BUTTON_DOWN && hArgs.Button == System.Windows.Forms.MouseButtons.Left)
			{
				for (int iPiece = 0; iPiece < m_haxPieces.Length; iPiece ++)
				{
					if (m_haxPieces[iPiece].HandleMouse(eType, hArgs))
					{
						if (raise_m_heChooseEvent(iPiece + 1) == TIGER_CHOICE_FEEDBACK.TCF_GOOD)
						{
							m_bFinished = true;

							m_hFullImage.Enabled = true;
							
							for (int iDisable = 0; iDisable < m_haxPieces.Length; iDisable ++)
							{
								m_haxPieces[iDisable].Enabled = false;
							}

							if (m_haxText != null)
							{
								for (int iText = 0; iText < m_haxText.Length; iText ++)
								{
									m_haxText[iText].Enabled = false;
								}
							}

							raise_m_heInvalidateEvent();
						}

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Builds two labels per tile. The first is offset one pixel and drawn in the font colour
		/// as a shadow, and the second is drawn on top in the board colour. Label positions come
		/// from the current tile positions.
		/// </summary>
		public void SizeText(int iFontSize)
		{
			Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
			if (hOptions == null)
				throw new Tiger_Generic_Exception("Game options invalid");

			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			if (hLayout == null)
				throw new Tiger_Generic_Exception("Layout options invalid");

			Size hSize = m_hFullImage.GetSize();

			// NPuzzleNumberMargin is taken as a percentage of one tile's width; for example, 10
			// with a 400-pixel picture and a size of 4 gives 10*400/400 = 10 pixels.
			int iNumberMargin = hLayout.NPuzzleNumberMargin * hSize.Width / (hOptions.NPuzzle.Size * 100);
			m_haxText = new Interface_Element_Text[(m_haiOrder.Length - 1) * 2];
			for (int iText = 0; iText < m_haxText.Length; iText += 2)
			{
				Point hPosition = m_haxPieces[iText / 2].GetPosition();
				hPosition.X += iNumberMargin;
				hPosition.Y += iNumberMargin;

				// The test is on the label count, which is twice the tile count, so with 5 or more
				// tiles the numbers are zero-padded; a 3×3 board shows 01 to 08.
				if (m_haxText.Length > 9)
				{
					m_haxText[iText] = new Interface_Element_Text(String.Format("{0:D2}", (iText / 2) + 1), hLayout.LabelFontName, hLayout.BoardFontColour, hPosition.X + 1, hPosition.Y + 1, iFontSize, 9, false);
					m_haxText[iText + 1] = new Interface_Element_Text(String.Format("{0:D2}", (iText / 2) + 1), hLayout.LabelFontName, hLayout.BoardColour, hPosition.X, hPosition.Y, iFontSize, 9, false);
				}
				else
				{
					m_haxText[iText] = new Interface_Element_Text(String.Format("{0:D1}", (iText / 2) + 1), hLayout.LabelFontName, hLayout.BoardFontColour, hPosition.X + 1, hPosition.Y + 1, iFontSize, 9, false);
					m_haxText[iText + 1] = new Interface_Element_Text(String.Format("{0:D1}", (iText / 2) + 1), hLayout.LabelFontName, hLayout.BoardColour, hPosition.X, hPosition.Y, iFontSize, 9, false);
				}
			}

			// Kept so SetOrder can rebuild the labels at the new tile positions.
			m_iFontSize = iFontSize;
		}

		/// <summary>
		/// Copies into the existing order array, so the incoming array must not be longer than
		/// m_haiOrder or CopyTo throws. Labels are rebuilt only if SizeText has run before.
		/// </summary>
		public void SetOrder(int[] haiCurrentOrder)
		{
			haiCurrentOrder.CopyTo(m_haiOrder, 0);
			SetPiecePositions();

			if (m_iFontSize != 0)
			{
				SizeText(m_iFontSize);
			}

			raise_m_heInvalidateEvent();
		}

		public int GetMargin()
		{
			int iMargin = m_hBox.GetMargin();
			return iMargin;
		}

		public Rectangle GetBounds()
		{
			Rectangle hRect = m_hBox.Bounds;
			return hRect;
		}

		/// <summary>
		/// The division is exact because SetImagePosition rounds the picture width down to a
		/// multiple of the grid size.
		/// </summary>
		public int PieceSize
		{
			get
			{
				Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
				if (hOptions == null)
					throw new Tiger_Generic_Exception("Game options invalid");

				int iPieceSize;
				Size hImageSize = m_hFullImage.GetSize();
				iPieceSize = hImageSize.Width / hOptions.NPuzzle.Size;
				return iPieceSize;
			}
		}

		protected void SetImagePosition()
		{
			int iImageSize;

			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			if (hLayout == null)
				throw new Tiger_Generic_Exception("Layout options invalid");

			Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
			if (hOptions == null)
				throw new Tiger_Generic_Exception("Game options invalid");

			// Total inset from the box edge to the picture: the surround, the border and the
			// puzzle's own margin.
			int iNPuzzleMargin = hLayout.SurroundThickness + hLayout.BorderThickness + hLayout.NPuzzleMargin;

			// Capped at the image size, then rounded down to a multiple of NPuzzle.Size.
			iImageSize = m_iSizeX - iNPuzzleMargin * 2;
			if (iImageSize > m_hFullImage.Image.Size.Width)
				iImageSize = m_hFullImage.Image.Size.Width;
			iImageSize = (iImageSize / hOptions.NPuzzle.Size) * hOptions.NPuzzle.Size;

			// The square picture is centred in the box on both axes. For example, a width of 400,
			// an inset of 20 and a size of 7 give 360, then 357, so the picture is placed
			// (400-357)/2 = 21 pixels from the left edge.
			int iImageX = ((m_iSizeX - iImageSize) / 2 )+ m_iPosX;
			int iImageY = ((m_iSizeY - iImageSize) / 2 ) + m_iPosY;

			m_hFullImage.SetSize(iImageSize, iImageSize);
			m_hFullImage.SetPosition(iImageX, iImageY);
		}

		/// <summary>
		/// Cell index iOrder maps to column iOrder % Size and row iOrder / Size. For example, with
		/// size 3, order[5] = 2 puts tile 2 (array index 1) in column 2, row 1. The empty cell (0)
		/// is skipped.
		/// </summary>
		protected void SetPiecePositions()
		{
			Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
			if (hOptions == null)
				throw new Tiger_Generic_Exception("Game options invalid");

			int iSize = hOptions.NPuzzle.Size;

			Point hImagePos = m_hFullImage.GetPosition();
			int iImageOffsetX = hImagePos.X;
			int iImageOffsetY = hImagePos.Y;
			Size hImageSize = m_hFullImage.GetSize();
			int iImgSizeX = hImageSize.Width / iSize;
			hImageSize = m_hFullImage.GetSize();
			int iImgSizeY = hImageSize.Height / iSize;

			for (int iOrder = 0; iOrder < m_haiOrder.Length; iOrder ++)
			{
				int iPiece = m_haiOrder[iOrder];
				if (iPiece != 0)
				{
					int iX = (iOrder % iSize) * iImgSizeX + iImageOffsetX;
					int iY = (iOrder / iSize) * iImgSizeY + iImageOffsetY;
					m_haxPieces[iPiece - 1].SetPosition(iX, iY);
					m_haxPieces[iPiece - 1].SetSize(iImgSizeX, iImgSizeY);
				}
			}
		}

		/// <summary>
		/// The delegate is copied to a local before the null check, so a handler removed between
		/// the check and the call cannot cause a null call. With no handlers it returns the enum's
		/// default, and with several handlers the last one's reply is returned.
		/// </summary>
		protected TIGER_CHOICE_FEEDBACK raise_m_heChooseEvent(int iChoice)
		{
			Tiger_NPuzzle_Choose heHandler = m_heChooseEvent;
			if (heHandler != null)
				return heHandler(iChoice);
			return default(TIGER_CHOICE_FEEDBACK);
		}

		protected void raise_m_heInvalidateEvent()
		{
			Tiger_Invalidate heHandler = m_heInvalidateEvent;
			if (heHandler != null)
				heHandler();
		}


		protected event Tiger_NPuzzle_Choose m_heChooseEvent;
		protected event Tiger_Invalidate m_heInvalidateEvent;
		/// <summary>
		/// Full picture; it is enabled when the puzzle is solved, and its position and size bound
		/// every tile.
		/// </summary>
		protected Interface_Element_Bitmap m_hFullImage;
		/// <summary>
		/// Indexed by tile number minus one.
		/// </summary>
		protected Interface_Element_Bitmap[] m_haxPieces;
		/// <summary>
		/// Shadow and face label pairs, two per tile; null until SizeText runs.
		/// </summary>
		protected Interface_Element_Text[] m_haxText;
		protected Interface_Element_Box m_hBox;
		/// <summary>
		/// Tile number for each grid cell, with 0 for the empty cell.
		/// </summary>
		protected int[] m_haiOrder;
		protected int m_iPosX, m_iPosY, m_iSizeX, m_iSizeY;
		/// <summary>
		/// Zero means SizeText has not been called.
		/// </summary>
		protected int m_iFontSize;
		protected bool m_bFinished;
	}
}
