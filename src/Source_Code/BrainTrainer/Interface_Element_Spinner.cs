/*
 * Animates bitmaps that drift and spin across a rectangle of a form, and replaces each one once it
 * has left the rectangle and is moving away from it. The constructor shuffles an order of bitmap
 * indices, works out a bounding radius for each bitmap and places every element at random.
 * HandleTimer then moves and turns the elements by the elapsed time and re-spawns those that have
 * left. Render draws each element rotated about its own centre, clipped to the rectangle.
 * SaveToStream and LoadFromStream write and read the same state in the same order, between a
 * leading version number and a trailing marker.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BrainTrainer
{
	internal class Interface_Element_Spinner : Interface_Element
	{
		protected int m_iPosX ;
		protected int m_iPosY ;
		protected int m_iSizeX ;
		protected int m_iSizeY ;
		protected int m_iNumElements ;
		protected float m_fMinSpeed ;
		protected float m_fMaxSpeed ;
		protected float m_fMinRotation ;
		protected float m_fMaxRotation ;
		/// <summary>
		/// A single generator serves shuffling and every spawn, and it is saved and restored with
		/// the other state.
		/// </summary>
		protected Random m_hRNG ;
		/// <summary>
		/// Next slot of m_haiShuffleTable to hand out; it wraps modulo the bitmap count, so bitmaps
		/// are issued in one repeating shuffled cycle.
		/// </summary>
		protected int m_iIndexPos ;
		protected int [] m_haiShuffleTable ;
		/// <summary>
		/// Per element, an index into m_haxBitmaps and m_haiRadii.
		/// </summary>
		protected int [] m_haiBitmapIndices ;
		protected Image [] m_haxBitmaps ;
		/// <summary>
		/// Per element, the centre of its bitmap in pixels; velocities are in pixels per second
		/// because HandleTimer scales them by seconds.
		/// </summary>
		protected PointF [] m_haxPositions ;
		protected PointF [] m_haxVelocities ;
		protected float [] m_hafRotationSpeeds ;
		/// <summary>
		/// Per element, angles in degrees as taken by Matrix.RotateAt, with speeds in degrees per
		/// second.
		/// </summary>
		protected float [] m_hafRotations ;
		/// <summary>
		/// Indexed by bitmap, not by element.
		/// </summary>
		protected int [] m_haiRadii ;

		public Interface_Element_Spinner(int iPosX, int iPosY, int iSizeX, int iSizeY, int iNumElements, Image [] haxBitmaps, float fMinSpeed, float fMaxSpeed, float fMinRotation, float fMaxRotation)
		{
			m_iPosX = iPosX ;
			m_iPosY = iPosY ;
			m_iSizeX = iSizeX ;
			m_iSizeY = iSizeY ;
			m_iNumElements = iNumElements ;
			m_fMinSpeed = fMinSpeed ;
			m_fMaxSpeed = fMaxSpeed ;
			m_fMinRotation = fMinRotation ;
			m_fMaxRotation = fMaxRotation ;

			m_hRNG = new Random() ;
			m_haxBitmaps = haxBitmaps ;
			m_haiBitmapIndices = new int[iNumElements] ;
			m_haxPositions = new PointF[iNumElements] ;
			m_haxVelocities = new PointF[iNumElements] ;
			m_hafRotations = new float[iNumElements] ;
			m_hafRotationSpeeds = new float[iNumElements] ;
			// Radii and the shuffle table are sized by the bitmap count, and the other arrays by
			// the element count.
			m_haiRadii = new int[m_haxBitmaps.Length] ;
			m_haiShuffleTable = new int[m_haxBitmaps.Length] ;
			int iCtr ;
			for (iCtr = 0 ; iCtr < m_haxBitmaps.Length ; ++iCtr)
			{
				m_haiShuffleTable[iCtr] = iCtr ;
			}
			// Each slot is swapped with a random slot anywhere in the table, so the table stays a
			// permutation of 0 to count-1.
			for (iCtr = 0 ; iCtr < m_haxBitmaps.Length ; ++iCtr)
			{
				int iIndex = m_hRNG.Next(0, m_haxBitmaps.Length) ;
				int iTemp = m_haiShuffleTable[iCtr] ;
				m_haiShuffleTable[iCtr] = m_haiShuffleTable[iIndex] ;
				m_haiShuffleTable[iIndex] = iTemp ;
			}
			m_iIndexPos = 0 ;

			for (iCtr = 0 ; iCtr < m_haxBitmaps.Length ; ++iCtr)
			{
				int iBitmapSizeX = m_haxBitmaps[iCtr].Width ;
				int iBitmapSizeY = m_haxBitmaps[iCtr].Height ;
				// Half the diagonal of the bitmap plus a margin, so a rotated bitmap stays inside
				// this radius. For 30x40, sqrt(31*31+41*41) is about 51.4, plus 2.5 gives 53.9,
				// truncated to 53, and integer halving gives 26.
				m_haiRadii[iCtr] = (int)(Math.Sqrt((iBitmapSizeX+1)*(iBitmapSizeX+1) + (iBitmapSizeY+1)*(iBitmapSizeY+1)) + 2.0 + 0.5)/2 ;
			}

			// SpawnElement takes indices modulo the bitmap count, so at least one bitmap is needed
			// whenever elements are requested.
			for (iCtr = 0 ; iCtr < m_iNumElements ; ++iCtr)
			{
				SpawnElement(iCtr, true) ;
			}
		}

		/// <summary>
		/// Leaves every field unset, and only LoadFromStream fills them, so Render and HandleTimer
		/// need a successful load first.
		/// </summary>
		public Interface_Element_Spinner()
		{
		}


		////////////////////////////////////////////////////////////////////////
		//	Function:	SaveToStream()
		//	Purpose:
		//		Save this object to a stream.
		//	Parameters:
		//		hStream				--	(R)One big-ass stream.
		//		hWriter				--	(R)How to write it to the stream.
		//		hFormatter			--	(R)Smarter way to write it to the stream.
		//	Returns:
		//		TRUE if successful.
		/////////////////////////////////////////////////////////////////////////
		public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
		{
			bool bRet = true ;
			// Version tag. LoadFromStream accepts only 0 and reads nothing else from the stream
			// when the tag differs.
			hWriter.Write(0) ;

			// Arrays go into the save object by reference and are written out by the formatter
			// call below.
			SaveData_V0 saxSaveData = new SaveData_V0() ;
			saxSaveData.m_fMaxRotation = m_fMaxRotation ;
			saxSaveData.m_fMaxSpeed = m_fMaxSpeed ;
			saxSaveData.m_fMinRotation = m_fMinRotation ;
			saxSaveData.m_fMinSpeed = m_fMinSpeed ;
			saxSaveData.m_hafRotations = m_hafRotations ;
			saxSaveData.m_hafRotationSpeeds = m_hafRotationSpeeds ;
			saxSaveData.m_haiBitmapIndices = m_haiBitmapIndices ;
			saxSaveData.m_haiRadii = m_haiRadii ;
			saxSaveData.m_haiShuffleTable = m_haiShuffleTable ;
			saxSaveData.m_haxPositions = m_haxPositions ;
			saxSaveData.m_haxVelocities = m_haxVelocities ;
			saxSaveData.m_hRNG = m_hRNG ;
			saxSaveData.m_iIndexPos = m_iIndexPos ;
			saxSaveData.m_iNumElements = m_iNumElements ;
			saxSaveData.m_iPosX = m_iPosX ;
			saxSaveData.m_iPosY = m_iPosY ;
			saxSaveData.m_iSizeX = m_iSizeX ;
			saxSaveData.m_iSizeY = m_iSizeY ;
			hFormatter.Serialize(hStream, saxSaveData) ;

			//	Save array of handles.
			Tiger_Handle_Saver.Instance.SaveSerializableHandleArray(m_haxBitmaps, hStream, hWriter, hFormatter) ;
			
			// End marker, which LoadFromStream compares against the same constant.
			hWriter.Write(1674036205) ;
			/////////////////////////////////////////////////////////////////////////////////////
			//	Nothing should ever need to be below here!
			/////////////////////////////////////////////////////////////////////////////////////

			return bRet ;
		}

		////////////////////////////////////////////////////////////////////////
		//	Function:	LoadFromStream()
		//	Purpose:
		//		Load this object from a stream.
		//	Parameters:
		//		hInterface			--	(R)Interface that we gave the save handle.
		//		hStream				--	(R)Stream that contains the data.
		//		hReader				--	(R)Way to read the stream data.
		//		hFormatter			--	(R)Way to format the stream.
		//	Returns:
		//		TRUE if successful.
		/////////////////////////////////////////////////////////////////////////
		public override bool LoadFromStream(Tiger_Interface hInterface, System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
		{
			bool bRet = true ;

			// On a wrong version the data block is not read, yet the end marker is still read from
			// the stream.
			int iReadPos = hReader.ReadInt32() ;
			if (iReadPos != 0)
			{
				//  Fail.
				bRet = false ;
			}
			else
			{
				SaveData_V0 saxSaveData = (SaveData_V0)hFormatter.Deserialize(hStream) ;

				m_fMaxRotation = saxSaveData.m_fMaxRotation ;
				m_fMaxSpeed = saxSaveData.m_fMaxSpeed ;
				m_fMinRotation = saxSaveData.m_fMinRotation ;
				m_fMinSpeed = saxSaveData.m_fMinSpeed ;
				m_hafRotations = saxSaveData.m_hafRotations ;
				m_hafRotationSpeeds = saxSaveData.m_hafRotationSpeeds ;
				m_haiBitmapIndices = saxSaveData.m_haiBitmapIndices ;
				m_haiRadii = saxSaveData.m_haiRadii ;
				m_haiShuffleTable = saxSaveData.m_haiShuffleTable ;
				m_haxPositions = saxSaveData.m_haxPositions ;
				m_haxVelocities = saxSaveData.m_haxVelocities ;
				m_hRNG = saxSaveData.m_hRNG ;
				m_iIndexPos = saxSaveData.m_iIndexPos ;
				m_iNumElements = saxSaveData.m_iNumElements ;
				m_iPosX = saxSaveData.m_iPosX ;
				m_iPosY = saxSaveData.m_iPosY ;
				m_iSizeX = saxSaveData.m_iSizeX ;
				m_iSizeY = saxSaveData.m_iSizeY ;

				//	Load array of handles.
				Image [] haxBitmaps ;
				// The handle saver first gives the array length and then fills an array of that
				// size.
				haxBitmaps = new Image[Tiger_Handle_Saver.Instance.LoadSerializableHandleArrayLength(hStream, hReader, hFormatter)] ;
				m_haxBitmaps = (Image [])Tiger_Handle_Saver.Instance.LoadSerializableHandleArray(haxBitmaps, hStream, hReader, hFormatter) ;
			}

			// A mismatched marker makes the result false, but fields already assigned above keep
			// their loaded values.
			int iReadEndPos = hReader.ReadInt32() ;
			if (iReadEndPos != 1674036205)
			{
				//  Fail.
				bRet = false ;
			}

			/////////////////////////////////////////////////////////////////////////////////////
			//	Nothing should ever need to be below here!
			/////////////////////////////////////////////////////////////////////////////////////
			return bRet ;
		}

		public override void Render(PaintEventArgs hArgs)
		{
			// The caller's clip is saved here and put back after drawing, so only this element's
			// rectangle is limited.
			Region hRegion = hArgs.Graphics.Clip ;
			Rectangle rectRect = new Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY) ;
			hArgs.Graphics.SetClip(rectRect) ;

			hArgs.Graphics.PageUnit = GraphicsUnit.Pixel ;
			hArgs.Graphics.PageScale = 1.0f ;

			for (int iCtr = 0 ; iCtr < m_iNumElements ; ++iCtr)
			{
				int iBitmapIndex = m_haiBitmapIndices[iCtr] ;
				// Half sizes let the image be drawn centred on the element's position.
				int iSizeX = m_haxBitmaps[iBitmapIndex].Width/2 ;
				int iSizeY = m_haxBitmaps[iBitmapIndex].Height/2 ;
				float fPosX = m_haxPositions[iCtr].X ;
				float fPosY = m_haxPositions[iCtr].Y ;

				// The rotation matrix replaces the current transform rather than combining with
				// it; the saved matrix is put back after each draw.
				System.Drawing.Drawing2D.Matrix hMatrix = hArgs.Graphics.Transform ;
				System.Drawing.Drawing2D.Matrix rotateMatrix = new System.Drawing.Drawing2D.Matrix() ;
				rotateMatrix.RotateAt(m_hafRotations[iCtr], m_haxPositions[iCtr]) ;

				hArgs.Graphics.Transform = rotateMatrix ;
				hArgs.Graphics.DrawImage(m_haxBitmaps[iBitmapIndex], fPosX-iSizeX, fPosY-iSizeY, iSizeX*2.0f, iSizeY*2.0f) ;
				hArgs.Graphics.Transform = hMatrix ;
			}

			hArgs.Graphics.Clip = hRegion ;
		}

		public void HandleTimer(int iInterval)
		{
			// Centre of the area, using integer halving of the size.
			float fCenterX = (float)(m_iPosX + m_iSizeX/2) ;
			float fCenterY = (float)(m_iPosY + m_iSizeY/2) ;

			for (int iCtr = 0 ; iCtr < m_iNumElements ; ++iCtr)
			{
				// Converts milliseconds to seconds: 50 ms gives 0.05, so a velocity of 100 moves
				// an element by 5 pixels.
				float fPercent = (float)((float)iInterval * 0.001f) ;
				m_haxPositions[iCtr].X = (float)(m_haxPositions[iCtr].X + (double)m_haxVelocities[iCtr].X*fPercent) ;
				m_haxPositions[iCtr].Y = (float)(m_haxPositions[iCtr].Y + (double)m_haxVelocities[iCtr].Y*fPercent) ;
				m_hafRotations[iCtr] = (float)(m_hafRotations[iCtr] + (double)m_hafRotationSpeeds[iCtr]*fPercent) ;

				int iRadii = m_haiRadii[m_haiBitmapIndices[iCtr]] ;

				Rectangle r1 = new Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY) ;
				// Bounding square of the element, built from its bitmap's radius.
				Rectangle r2 = new Rectangle((int)m_haxPositions[iCtr].X-iRadii, (int)m_haxPositions[iCtr].Y-iRadii, (iRadii*2), (iRadii*2)) ;

				// An element is re-spawned only when its square is wholly outside and the dot
				// product of its offset from the centre and its velocity is non-negative, meaning
				// it is not heading back in. For example, an element left of the area (dx<0)
				// moving left (vx<0) gives a positive product.
				if (!r1.IntersectsWith(r2))
				{
					PointF ptNormal = new PointF((float)((double)m_haxPositions[iCtr].X - fCenterX), (float)((double)m_haxPositions[iCtr].Y - fCenterY)) ;
					//	Dot product.
					if (ptNormal.X*m_haxVelocities[iCtr].X + ptNormal.Y*m_haxVelocities[iCtr].Y >= 0.0)
					{
						SpawnElement(iCtr, false) ;
					}
				}
			}
		}

		/// <summary>
		/// Ignored: position and size are fixed by the constructor or by a load.
		/// </summary>
		public override void SetPosition(int iX, int iY)
		{
		}

		public override void SetSize(int iX, int iY)
		{
		}

		/// <summary>
		/// Always zero, whatever area the element covers.
		/// </summary>
		public override System.Drawing.Size GetSize()
		{
			Size ptRet = new Size(0, 0) ;
			return ptRet ;
		}

		public override System.Drawing.Point GetPosition()
		{
			Point ptRet = new Point(0, 0) ;
			return ptRet ;
		}

		protected void SpawnElement(int iElement, bool bRandomPos)
		{
			// Takes the next bitmap from the shuffled cycle.
			m_haiBitmapIndices[iElement] = m_haiShuffleTable[m_iIndexPos] ;
			int iBitmapIndex = m_haiBitmapIndices[iElement] ;
			m_iIndexPos = (m_iIndexPos + 1) % m_haxBitmaps.Length ;

			int iRadii = m_haiRadii[iBitmapIndex] ;

			// Direction is a uniform angle in radians, and speed is uniform between the minimum
			// and maximum.
			double iTheta = m_hRNG.NextDouble()*Math.PI*2.0f ;
			double fSpeed = m_hRNG.NextDouble() * ((double)m_fMaxSpeed - m_fMinSpeed) + m_fMinSpeed ;
			m_haxVelocities[iElement] = new PointF((float)(Math.Cos(iTheta)*fSpeed), (float)(Math.Sin(iTheta)*fSpeed)) ;

			if (bRandomPos)
			{
				// Random point in the area grown by one radius on every side, so an element may
				// start partly outside.
				m_haxPositions[iElement] = new PointF((float)(m_hRNG.NextDouble()*(m_iSizeX + iRadii*2) + (m_iPosX-iRadii)), (float)(m_hRNG.NextDouble()*(m_iSizeY + iRadii*2) + (m_iPosY-iRadii))) ;
			}
			else
			{
				PointF ptVel = m_haxVelocities[iElement] ;
				// Picks one of the two edges the velocity points away from, numbered as in the
				// switch below (0 left, 1 top, 2 right, 3 bottom). For example, moving right and
				// down starts on the left or top edge.
				int iCorner = 0 ;
				if (ptVel.X > 0 && ptVel.Y > 0)
				{
					if (m_hRNG.Next(0, 2) == 0)
					{
						iCorner = 1 ;
					}
					else
					{
						iCorner = 0 ;
					}
				}
				else  if (ptVel.X <= 0 && ptVel.Y > 0)
				{
					if (m_hRNG.Next(0, 2) == 0)
					{
						iCorner = 1 ;
					}
					else
					{
						iCorner = 2 ;
					}
				}
				else  if (ptVel.X <= 0 && ptVel.Y <= 0)
				{
					if (m_hRNG.Next(0, 2) == 0)
					{
						iCorner = 3 ;
					}
					else
					{
						iCorner = 2 ;
					}
				}
				else
				{
					if (m_hRNG.Next(0, 2) == 0)
					{
						iCorner = 3 ;
					}
					else
					{
						iCorner = 0 ;
					}
				}

				int iPosX = 0 ;
				int iPosY = 0 ;

				switch (iCorner)
				{
					case 0:
						// Placed two radii beyond the edge so its bounding square lies fully
						// outside, at a random point along the edge; Random.Next excludes its
						// upper bound.
						iPosX = m_iPosX-iRadii*2 ;
						iPosY = m_hRNG.Next(m_iPosY, m_iPosY+m_iSizeY) ;
						break ;
					case 1:
						iPosX = m_hRNG.Next(m_iPosX, m_iPosX+m_iSizeX) ;
						iPosY = m_iPosY-iRadii*2 ;
						break ;
					case 2:
						iPosX = m_iPosX+m_iSizeX+iRadii*2 ;
						iPosY = m_hRNG.Next(m_iPosY, m_iPosY+m_iSizeY) ;
						break ;
					case 3:
						iPosX = m_hRNG.Next(m_iPosX, m_iPosX+m_iSizeX) ;
						iPosY = m_iPosY+m_iSizeY+iRadii*2 ;
						break ;
				}

				m_haxPositions[iElement] = new PointF((float)iPosX , (float)iPosY) ;
			}
			// Random starting angle in [0, 360) degrees, and a spin speed between the minimum and
			// maximum rotation.
			m_hafRotations[iElement] = (float)(m_hRNG.NextDouble()*360.0f) ;
			m_hafRotationSpeeds[iElement] = (float)(m_hRNG.NextDouble()*(m_fMaxRotation - m_fMinRotation)) + m_fMinRotation ;
		}

		/// <summary>
		/// Holds every field except the bitmaps, which go through the handle saver; save and load
		/// copy the same set in matching order.
		/// </summary>
		[Serializable]
		private class SaveData_V0
		{
			public Int32		m_iPosX ;
			public Int32		m_iPosY ;
			public Int32		m_iSizeX ;
			public Int32		m_iSizeY ;
			public Int32		m_iNumElements ;
			public Single		m_fMinSpeed ;
			public Single		m_fMaxSpeed ;
			public Single		m_fMinRotation ;
			public Single		m_fMaxRotation ;
			public Random		m_hRNG ;
			public Int32		m_iIndexPos ;
			public Int32 []		m_haiShuffleTable ;
			public Int32 []		m_haiBitmapIndices ;
			public PointF [] 	m_haxPositions ;
			public PointF []	m_haxVelocities ;
			public Single []	m_hafRotationSpeeds ;
			public Single []	m_hafRotations ;
			public Int32 []		m_haiRadii ;
		} ;
	}
}
