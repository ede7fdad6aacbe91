using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
/// <summary>
/// Board element made of a background box, the full image centred on it, and one moveable piece per
/// image. Piece index i belongs to grid cell (i % Jigsaw.SizeX, i / Jigsaw.SizeX).
/// </summary>
internal class Interface_Element_Jigsaw: Interface_Element
{
	/// <summary>
	/// Expects haPieceImages and haCentres to have the same length and the same piece order. Throws
	/// if the game or layout options are missing.
	/// </summary>
	public Interface_Element_Jigsaw(int iPosX, int iPosY, int iSizeX, int iSizeY, 
		int iPieceSizeX, int iPieceSizeY, Image hFullImage, Image[] haPieceImages,Point[] haCentres,Tiger_Jigsaw_Interface hInterface)
	{
		m_haCentres = haCentres;
		
		m_iPosX = iPosX;
		m_iPosY = iPosY;
		m_iSizeX = iSizeX;
		m_iSizeY = iSizeY;

		Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();

		// check that params are valid
		if (hOptions == null)
			throw new Tiger_Generic_Exception("Game options invalid");
		
		// init with layout from layout manager not constants
		Tiger_Layout_Options hLayOut = Game_Data_System.GetLayoutOptions();

		// check that params are valid
		if (hLayOut == null)
			throw new Tiger_Generic_Exception("Layout options invalid");

		int iTotalThickness = hLayOut.BorderThickness+hLayOut.SurroundThickness;

		// create background box
		m_hBox = new Interface_Element_Box(iPosX, iPosY, iSizeX, iSizeY, TIGER_SURROUND_STYLE.TIGER_SURROUND_3D,hLayOut.BoardColour);
		
		// remove positions where there will be pieces and border
		int iArea = (iSizeX-iTotalThickness*2)*(iSizeY-iTotalThickness*2);

		// work out full image dimensions ... keep ratio and try to use 50% board area
		int iImageArea = hFullImage.Size.Width*hFullImage.Size.Height;

		float fImageScaler = 1.0f;
		bool bNeedToScale =  false;
		int iTemp = 50;
		int iFullImageSizeX, iFullImageSizeY;
		
		m_iPieceSizeX = iPieceSizeX;
		m_iPieceSizeY = iPieceSizeY;


		// Keeps the image at its own size only if it covers under half the inner board area. For
		// example, a 200x200 image (40000) against a 400x300 inner area (120000): 4000000/50 =
		// 80000 < 120000, so no scaling.
		if ((iImageArea*100/iTemp) < iArea)
		{
			iFullImageSizeX = hFullImage.Size.Width;
			iFullImageSizeY = hFullImage.Size.Height;


		}
		else
		{
			// The scale factor sets the image area to half the inner board area. For example, a
			// 400x400 image on 120000 gives sqrt(120000*50/(160000*100)) = 0.61, so 244x244, which
			// trims to 240 when Jigsaw.SizeX is 5.
			bNeedToScale = true;
			// need to scale
			fImageScaler = (float)Math.Sqrt(((float)(iArea*iTemp)/(float)(iImageArea*100)));

			iFullImageSizeX = (int)((float)hFullImage.Size.Width*fImageScaler);
			iFullImageSizeY = (int)((float)hFullImage.Size.Height*fImageScaler);


			// check if we need to fix to make round nos of pieces
			iFullImageSizeX = iFullImageSizeX-(iFullImageSizeX%hOptions.Jigsaw.SizeX);
			// Trims each side down to a multiple of the grid count so every column and row gets
			// the same whole number of pixels.
			iFullImageSizeY = iFullImageSizeY-(iFullImageSizeY%hOptions.Jigsaw.SizeY);

			// need to scale the piece size too, or positions get all over the place
			m_iPieceSizeX = iPieceSizeX*iFullImageSizeX/hFullImage.Size.Width;
			// Piece sizes are scaled by the trimmed width and height. Integer division truncates,
			// so cell centres in DropPiece use these values rather than the original sizes.
			m_iPieceSizeY = iPieceSizeY*iFullImageSizeY/hFullImage.Size.Height;

			// update scaler after adjustments
			fImageScaler = (float)((float)iFullImageSizeX/(float)hFullImage.Size.Width);
		}

		// create full image
		int iFullImageX = iPosX+iSizeX/2-iFullImageSizeX/2;
		int iFullImageY = iPosY+iSizeY/2-iFullImageSizeY/2;
		m_hFullImage = new Interface_Element_Bitmap(hFullImage,iFullImageX, iFullImageY, 
			iFullImageSizeX, iFullImageSizeY,true);

		// create pieces
		m_haPieces = new Interface_Element_Moveable_Bitmap[haPieceImages.Length];

		// create random generator
		Random hRandom = new System.Random();


		// correct background area
		int iBackLeft = m_hFullImage.GetPosition().X;
		int iBackTop = m_hFullImage.GetPosition().Y;
		int iBackRight = iBackLeft+m_hFullImage.GetSize().Width;
		int iBackBottom = iBackTop+m_hFullImage.GetSize().Height;

		for(int i1=0;i1<haPieceImages.Length;i1++)
		{
			int iPositionX,iPositionY;

			// get original piece image size
			int iOldPieceSizeX = haPieceImages[i1].Size.Width;
			int iOldPieceSizeY = haPieceImages[i1].Size.Height;

			int iOldPieceCentreX = haCentres[i1].X;
			int iOldPieceCentreY = haCentres[i1].Y;

			// scale it if neccessary
			if (bNeedToScale)
			{
				// Piece size and centre use the same factor as the full image, so a snapped piece
				// lines up with the scaled picture.
				iOldPieceSizeX = (int)(fImageScaler*(float)iOldPieceSizeX);
				iOldPieceSizeY = (int)(fImageScaler*(float)iOldPieceSizeY);
				iOldPieceCentreX = (int)(fImageScaler*(float)iOldPieceCentreX);
				iOldPieceCentreY = (int)(fImageScaler*(float)iOldPieceCentreY);

			}

			// work out piece size
			int iPieceWidth = iOldPieceSizeX+iTotalThickness;
			int iPieceHeight = iOldPieceSizeY+iTotalThickness;

			// restrict back grid
			if (iPosX+iTotalThickness+iPieceWidth > iBackLeft)
				iBackLeft = iPosX+iTotalThickness+iPieceWidth;
			if (iPosY+iTotalThickness+iPieceHeight > iBackTop)
				iBackTop = iPosY+iTotalThickness+iPieceHeight;
			if ((iPosX+iSizeX-(iTotalThickness+iPieceWidth)) < iBackRight)
				iBackRight = (iPosX+iSizeX-(iTotalThickness+iPieceWidth));
			if ((iPosY+iSizeY-(iTotalThickness+iPieceHeight)) < iBackBottom)
				iBackBottom = (iPosY+iSizeY-(iTotalThickness+iPieceHeight));

			// get random position
			iPositionX = hRandom.Next(iPosX+iTotalThickness,iPosX+iSizeX-iTotalThickness-iOldPieceSizeX);
			iPositionY = hRandom.Next(iPosY+iTotalThickness,iPosY+iSizeY-iTotalThickness-iOldPieceSizeY);

			// check that box isn't in the middle 50 per cent where the puzzle should be
			if (iPositionX+iOldPieceSizeX > iBackLeft && iPositionY+iOldPieceSizeY>iBackTop &&
				iPositionX < iBackRight && iPositionY < iBackBottom)
			{
				// A piece that overlaps the keep-out area is redrawn with a new random position
				// under the same index.
				i1--;
				continue;
			}

			// get random rotation
			int iRotation = hRandom.Next(0,4)*90;
		
			// create piece
			m_haPieces[i1] = new Interface_Element_Moveable_Bitmap(haPieceImages[i1], iPositionX, iPositionY, 
				iOldPieceSizeX, iOldPieceSizeY,iOldPieceCentreX,
				iOldPieceCentreY, iRotation,true, true, true,hInterface,i1);
			

		}

		// create and initialise render order list
		m_haiRenderOrder = new int[haPieceImages.Length];
		// Render order starts as piece index order. The last entry is drawn on top and hit-tested
		// first.
		for(int i1=0;i1<haPieceImages.Length;i1++)
		{
			m_haiRenderOrder[i1] = i1;
		}

		// bind events
		m_heInvalidateEvent+=new Tiger_Invalidate(hInterface.Invalidate);
		m_heInvalidateAreaEvent+=new Tiger_Invalidate_Area(hInterface.InvalidateArea);
		m_heNotifyCapture+=new Tiger_Notify_Capture(hInterface.NotifyCapture);
		m_hePlace+=new Tiger_Jigsaw_Place(hInterface.Place);
		
	}

	/// <summary>
	/// Used only before LoadFromStream, which fills every field and binds the events.
	/// </summary>
	public Interface_Element_Jigsaw()
	{
	}


	// save to stream
	public override bool SaveToStream(Stream hStream,BinaryWriter hWriter,IFormatter hFormatter)
	{
		// save pieces

		// this chunk is V0 - should never need to change otherwise old saves won't work
		hWriter.Write(0);
		// The stream layout is marker 0, the serialized V0 data, then the box, the full image and
		// each piece, then the end marker. LoadFromStream reads these in exactly this order.
		SaveData_V0 hData = new SaveData_V0();

		hData.m_bBoxExists = (m_hBox!=null) ? true:false;
		hData.m_bFullImageExists = (m_hFullImage!=null) ? true:false;
		hData.m_haCentres = m_haCentres;
		hData.m_haiRenderOrder = m_haiRenderOrder;
		// With no pieces the count is 0, and loading then leaves the piece array null.
		hData.m_iNumPieces = (m_haPieces!=null)?m_haPieces.Length:0;
		hData.m_iPieceSizeX = m_iPieceSizeX;
		hData.m_iPieceSizeY = m_iPieceSizeY;
		hData.m_iPosX = m_iPosX;
		hData.m_iPosY = m_iPosY;
		hData.m_iSizeX = m_iSizeX;
		hData.m_iSizeY = m_iSizeY;
		hFormatter.Serialize(hStream,hData);

		// this chunk is version dependant
		bool bResult = true;
		// save each piece
		if (m_hBox!=null && !m_hBox.SaveToStream(hStream,hWriter,hFormatter))
			bResult = false;
		if (m_hFullImage!=null && !m_hFullImage.SaveToStream(hStream,hWriter,hFormatter))
			bResult = false;
		for(int i1=0;i1<hData.m_iNumPieces;i1++)
		{
			if (!m_haPieces[i1].SaveToStream(hStream,hWriter,hFormatter))
				bResult = false;
		}
		// LoadFromStream fails unless it reads this same value after all child elements.
		hWriter.Write(1698098376);
		return bResult;
	}

	// load from stream, also remember to bind events!
	public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, 
		BinaryReader hReader, IFormatter hFormatter)
	{
		bool bResult = true;
		int iNextMarker;

		// load from start marker, version control diff save types
		int iMarker = hReader.ReadInt32();
		// Only marker 0 is understood. Any other marker reads nothing further before the end
		// marker and reports failure.
		switch(iMarker)
		{
			case 0:
				{
					SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
					m_haCentres = hData.m_haCentres;
					m_haiRenderOrder = hData.m_haiRenderOrder;
					m_iPieceSizeX = hData.m_iPieceSizeX;
					m_iPieceSizeY = hData.m_iPieceSizeY;
					m_iPosX = hData.m_iPosX;
					m_iPosY = hData.m_iPosY;
					m_iSizeX = hData.m_iSizeX;
					m_iSizeY = hData.m_iSizeY;

					m_hBox = null;
					m_hFullImage = null;
					m_haPieces = null;
					if (hData.m_bBoxExists)
					{
						m_hBox = new Interface_Element_Box();
						if (!m_hBox.LoadFromStream(hInterface,hStream,hReader,hFormatter))
							bResult = false;
					}

					if (hData.m_bFullImageExists)
					{
						m_hFullImage = new Interface_Element_Bitmap();
						if (!m_hFullImage.LoadFromStream(hInterface,hStream,hReader,hFormatter))
							bResult = false;
					}
					
					if (hData.m_iNumPieces>0)
					{
						m_haPieces = new Interface_Element_Moveable_Bitmap[hData.m_iNumPieces];
						for(int i1=0;i1<hData.m_iNumPieces;i1++)
						{
							m_haPieces[i1] = new Interface_Element_Moveable_Bitmap();
							if (!m_haPieces[i1].LoadFromStream(hInterface,hStream,hReader,hFormatter))
								bResult = false;
						}

					}
					break;
				}
			default:
			{
				// unknown save type
				bResult = false;
				break;
			}
		}

		// bind events
		m_heInvalidateEvent+=new Tiger_Invalidate(((Tiger_Jigsaw_Interface)hInterface).Invalidate);
		m_heInvalidateAreaEvent+=new Tiger_Invalidate_Area(((Tiger_Jigsaw_Interface)hInterface).InvalidateArea);
		m_heNotifyCapture+=new Tiger_Notify_Capture(((Tiger_Jigsaw_Interface)hInterface).NotifyCapture);
		m_hePlace+=new Tiger_Jigsaw_Place(((Tiger_Jigsaw_Interface)hInterface).Place);

		iNextMarker = hReader.ReadInt32();
		if (iNextMarker!= 1698098376)
			bResult = false;

		return bResult;
	}
	
	// pre-condition: hArgs must be valid
	public override void Render(PaintEventArgs hArgs)
	{
		// init with layout from layout manager not constants
		Tiger_Layout_Options hLayOut = Game_Data_System.GetLayoutOptions();

		// check that params are valid
		if (hLayOut == null)
			throw new Tiger_Generic_Exception("Layout options invalid");


		// Requires the box, full image and pieces to exist, as after construction or a successful
		// load.
		Point hStartPos = m_hFullImage.GetPosition();
		Size hFullSize = m_hFullImage.GetSize();

		// draw border around final image
		Rectangle hFullArea = new Rectangle(hStartPos.X,hStartPos.Y,hFullSize.Width,
			hFullSize.Height);

		// draw background
		m_hBox.Render(hArgs);


		// Extends the image rectangle by the border thickness on every side.
		Rectangle hFullBorderArea = new Rectangle(hStartPos.X-hLayOut.NPuzzleBorderThickness,
			hStartPos.Y-hLayOut.NPuzzleBorderThickness,
			hFullSize.Width+hLayOut.NPuzzleBorderThickness*2,
			hFullSize.Height+hLayOut.NPuzzleBorderThickness*2);

		// N puzzle border colour from manager
		Color hColour = hLayOut.NPuzzleBorderColour;
		hArgs.Graphics.FillRectangle(new SolidBrush(hColour),hFullBorderArea);

		// draw image
		m_hFullImage.Render(hArgs);

		// create grid
		int iValue = hLayOut.SurroundThickness+hLayOut.BorderThickness;

		Rectangle hBack = m_hBox.Bounds;
		Rectangle hGridRectangle = new Rectangle(hBack.X+iValue,hBack.Y+iValue,
			hBack.Width-iValue*2,hBack.Height-iValue*2);
		

		// faded out image
		// use fade colour from layout manager
		hColour = hLayOut.JigsawFadeColour;
		// Drawn over the image, so the picture shows faded beneath placed pieces.
		hArgs.Graphics.FillRectangle(new SolidBrush(hColour),hFullArea);


		// save clip
		Region hClip = hArgs.Graphics.Clip;

		hArgs.Graphics.SetClip(hGridRectangle,CombineMode.Replace);

		// need to draw in this order to get correct ordering
		for(int i1=0;i1<m_haPieces.Length;i1++)
		{
			// draw pieces
			if (m_haPieces[i1].Captured || m_haPieces[i1].Moveable)
				continue;
			m_haPieces[i1].Render(hArgs);
		}

		for(int i1=0;i1<m_haPieces.Length;i1++)
		{
			// check that it was in the grid
			int iPiece = m_haiRenderOrder[i1];
			if (m_haPieces[iPiece].Captured)
				continue;
			if (m_haPieces[iPiece].Moveable)
				m_haPieces[iPiece].Render(hArgs);
		
		}

		for(int i1=0;i1<m_haPieces.Length;i1++)
		{
			// draw captured piece last
			if (m_haPieces[i1].Captured)
				m_haPieces[i1].Render(hArgs);
		}

		// restore original clip
		hArgs.Graphics.SetClip(hClip,CombineMode.Replace);
		
	}

	public override void SetPosition(int iX, int iY)
	{
	}
	public override void SetSize(int iX, int iY)
	{
	}

	public override Size GetSize()
	{
		return new Size(m_iSizeX,m_iSizeY);
	}

	public override Point GetPosition()
	{
		return new Point(m_iPosX, m_iPosY);
	}

	public Rectangle GetBounds()
	{
		return m_hBox.Bounds;
	}

	public int GetMargin()
	{
		return m_hBox.GetMargin();
	}

	// handle mouse down/move/up etc, returns true if redraw is needed
	public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
	{
		Tiger_Layout_Options hLayOut = Game_Data_System.GetLayoutOptions();

		// check that params are valid
		if (hLayOut == null)
			throw new Tiger_Generic_Exception("Layout options invalid");

		// work out bounds for grid
		int iValue = hLayOut.SurroundThickness+hLayOut.BorderThickness;

		Rectangle hBack = m_hBox.Bounds;
		Rectangle hGridRectangle = new Rectangle(hBack.X+iValue,hBack.Y+iValue,
			hBack.Width-iValue*2,hBack.Height-iValue*2);

		// check if this is within the grid
		if (!hGridRectangle.Contains(hArgs.X,hArgs.Y))
			return false;

		// check if piece currently captured
		for(int i1=0;i1<m_haPieces.Length;i1++)
		{
			// A captured piece receives every event exclusively, and only the first one found is
			// handled.
			if (m_haPieces[i1].Captured)
			{
				// need to invalidate area before and after the piece handle mouse

				// remember old position
				Rectangle hOldPos = m_haPieces[i1].GetBounds();

				// handle mouse event
				bool bResult = m_haPieces[i1].HandleMouse(eType,hArgs);

				// if piece was released, see if it's correct one
				if (!m_haPieces[i1].Captured)
				{

					// remember where it was captured
					Rectangle hPutPosition = m_haPieces[i1].GetBounds();

					// notify it was released - piece is no longer captured
					raise_m_heNotifyCapture(0,false);
					// try to drop it
					DropPiece(i1);

					// only invalidate if it is not moveable (if it is, we'll redraw all at the end)
					if (!m_haPieces[i1].Moveable)
						raise_m_heInvalidateAreaEvent(hPutPosition);

				}

				if (bResult)
				{
					// get new position
					Rectangle hNewPos = m_haPieces[i1].GetBounds();

					// invalidate the old area
					raise_m_heInvalidateAreaEvent(hOldPos);
					// invalidate the new area
					raise_m_heInvalidateAreaEvent(hNewPos);
					
				}
				return bResult;
			}
		}

		// otherwise, search it in order of the ones drawn last first
		for(int i1=m_haPieces.Length-1;i1>=0;i1--)
		{
			// get correct piece - first is most over the top so take
			// it's border. Also we know which is the moveable one
			int iPiece = m_haiRenderOrder[i1];
			
			// remember old position
			Rectangle hOldPos = m_haPieces[iPiece].GetBounds();

			// check if piece in this area, only if moveable
			if (m_haPieces[iPiece].Moveable&& m_haPieces[iPiece].HandleMouse(eType,hArgs))
			{
				// check if capture has been applied
				// notify it was captured if a new capture occured
				if (m_haPieces[iPiece].Captured==true)
					raise_m_heNotifyCapture(0,true);

				// remember new position
				Rectangle hNewPos = m_haPieces[iPiece].GetBounds();

				// invalidate the "under piece" area
				raise_m_heInvalidateAreaEvent(hOldPos);
				// invalidate the "over the piece" area
				raise_m_heInvalidateAreaEvent(hNewPos);
					
				return true;
			}
		}

		return false;
	}

	// used after exit/stop/pause to remove capture status from pieces
	public void UnCapture()
	{
		for(int i1=0;i1<m_haPieces.Length;i1++)
		{
			if (m_haPieces[i1].Captured)
			{
				m_haPieces[i1].Captured = false;
				raise_m_heNotifyCapture(0,false);
			}
		}
	}

	// called to check and maybe drop piece
	protected void DropPiece(int iPiece)
	{
		int i1;

		// find piece in render list
		int iNum = m_haPieces.Length;
		for(i1 = 0;i1<iNum;i1++)
		{
			if (m_haiRenderOrder[i1] == iPiece)
			{
				break;
			}
		}

		// move down one all for one at top of pile
		for(i1++;i1<iNum;i1++)
		{
			m_haiRenderOrder[i1-1] = m_haiRenderOrder[i1];
		}

		// put at top of pile
		m_haiRenderOrder[iNum-1] = iPiece;

		// if it is rotated, no chance of dropping in right place
		if (m_haPieces[iPiece].Rotation!= 0)
			return;

		// work out range for dropping into position
		int iDelta = (m_iPieceSizeX+m_iPieceSizeY)/7;
		if (iDelta < 10)
			iDelta=10;

		Tiger_Game_Options hGame = Game_Data_System.GetGameOptions();
		// check that params are valid
		if (hGame == null)
			throw new Tiger_Generic_Exception("Game options invalid");


		// find piece position
		Point hPiecePosition = m_haPieces[iPiece].GetPosition();
		// Position plus the piece's centre offset gives the point compared with the cell centre.
		Point hPieceOffset = m_haPieces[iPiece].Centre;
		hPiecePosition.X+=hPieceOffset.X;
		hPiecePosition.Y+=hPieceOffset.Y;

		// find where it should go
		int iX = iPiece%hGame.Jigsaw.SizeX;
		int iY = iPiece/hGame.Jigsaw.SizeX;
		Point hCentrePosition = m_hFullImage.GetPosition();

		Point hFinalGridPosition = m_hFullImage.GetPosition();
		// The centre of cell (iX, iY). With a 60-pixel piece width and iX = 2, X is the image left
		// plus 5*60/2 = 150.
		Point hFinalCentrePosition = new Point(hFinalGridPosition.X+(iX*2+1)*m_iPieceSizeX/2,
			hCentrePosition.Y+(iY*2+1)*m_iPieceSizeY/2);
		
		// check if in right place
		int iDeltaX = hPiecePosition.X-hFinalCentrePosition.X;
		int iDeltaY = hPiecePosition.Y-hFinalCentrePosition.Y;

		// Distance is truncated to whole pixels and must be strictly below the tolerance.
		int iDistance = (int)Math.Sqrt(iDeltaX*iDeltaX+iDeltaY*iDeltaY);

		
		
		// check within range
		if (iDistance < iDelta)
		{
			((Interface_Element_Bitmap)m_haPieces[iPiece]).SetPosition(hFinalCentrePosition.X-hPieceOffset.X,
				hFinalCentrePosition.Y-hPieceOffset.Y);

			// remove moveable status
			m_haPieces[iPiece].Moveable = false;

			// notify that place was made
			raise_m_hePlace(iPiece);
		}
		else
		{
			Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_ERROR);
		}

		
		return;
	}

	// invalidate event
	protected event Tiger_Invalidate m_heInvalidateEvent;
	protected void raise_m_heInvalidateEvent()
	{
		if (m_heInvalidateEvent != null)
		{
			m_heInvalidateEvent();
		}
	}

	// invalidate part event
	protected event Tiger_Invalidate_Area m_heInvalidateAreaEvent;
	protected void raise_m_heInvalidateAreaEvent(Rectangle value0)
	{
		if ( m_heInvalidateAreaEvent != null ) m_heInvalidateAreaEvent(value0);
	}

	// event is raised when a piece is grabbed, iType is cookie
	// given during bind
	protected event Tiger_Notify_Capture m_heNotifyCapture;
	protected void raise_m_heNotifyCapture(int value0 , bool value1)
	{
		if ( m_heNotifyCapture != null ) m_heNotifyCapture(value0, value1);
	}

	// event is raised when correct place is found
	protected event Tiger_Jigsaw_Place m_hePlace;
	protected TIGER_CHOICE_FEEDBACK raise_m_hePlace(int value0)
	{
		// With no handler bound, the result is TIGER_CHOICE_FEEDBACK_NORMAL.
		if ( m_hePlace != null ) return m_hePlace(value0);
		return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_NORMAL;
	}
//**********************************************************************************************************
//**********************************************************************************************************
//**********************************************************************************************************
	// elements
	protected Interface_Element_Bitmap m_hFullImage;
	protected Interface_Element_Moveable_Bitmap[] m_haPieces;
	protected Interface_Element_Box m_hBox;
	// positions
	protected int[] m_haiRenderOrder;

	protected Point[] m_haCentres;

	protected int m_iPosX, m_iPosY, m_iSizeX, m_iSizeY;
	protected int m_iPieceSizeX, m_iPieceSizeY;

	#region Serialisation class

	/// <summary>
	/// What this class holds is what the formatter writes for marker 0. Existing saves need it to
	/// keep loading, so any new layout needs a new marker.
	/// </summary>
	[Serializable]
	class SaveData_V0
	{
		public bool m_bFullImageExists;
		public int m_iNumPieces;
		public bool m_bBoxExists;
		public int[] m_haiRenderOrder;
		public Point[] m_haCentres;
		public int m_iPosX, m_iPosY, m_iSizeX, m_iSizeY;
		public int m_iPieceSizeX, m_iPieceSizeY;
		// Constructors
		public SaveData_V0()
		{}
	}
	#endregion

}
}
