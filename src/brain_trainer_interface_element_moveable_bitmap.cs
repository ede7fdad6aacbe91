using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
	/// <summary>
	/// Summary description for Interface_Element_Moveable_Bitmap.
	/// </summary>
	internal class Interface_Element_Moveable_Bitmap : Interface_Element_Bitmap
	{	
		// ***	m_bEnabled is used for visibility, since it has no other meaning

		protected int m_iID;
		/// <summary>
		/// The rotation point, as an offset from m_iPosX/m_iPosY in screen pixels rather than image
		/// pixels.
		/// </summary>
		protected int m_iCentreX, m_iCentreY;
		protected int m_iRotation;
		protected bool m_bMoveable;
		protected bool m_bCaptured;
		protected bool m_bRotatable;
		protected event Tiger_Notify_Capture m_heNotifyCaptureEvent;
		protected event Tiger_Notify_Rotate m_heNotifyRotateEvent;
		
		public Interface_Element_Moveable_Bitmap(
			Image	hBitmap,
			int iPosX,
			int iPosY,
			int iSizeX,
			int iSizeY,
			int iCentreX,
			int iCentreY,
			int iRotation,
			[MarshalAs(UnmanagedType.U1)] bool bEnabled,
			[MarshalAs(UnmanagedType.U1)] bool bMoveable,
			[MarshalAs(UnmanagedType.U1)] bool bRotatable,
			Tiger_Interface	hInterface,
			int iID)
			: base(hBitmap, iPosX, iPosY, iSizeX, iSizeY, bEnabled)
		{
			m_iCentreX = iCentreX;
			m_iCentreY = iCentreY;
			m_iRotation = iRotation;
			m_bMoveable = bMoveable;
			m_bCaptured = false;
			m_bRotatable = bRotatable;
			if (hInterface != null)
			{
				m_heNotifyCaptureEvent += new Tiger_Notify_Capture(hInterface.OnNotifyCapture);
				m_heNotifyRotateEvent += new Tiger_Notify_Rotate(hInterface.OnNotifyRotate);
			}
			m_iID = iID;
		}

		/// <summary>
		/// No capture or rotate handlers are attached here; LoadFromStream attaches them when given
		/// an interface.
		/// </summary>
		public Interface_Element_Moveable_Bitmap()
			: base()
		{
		}

		/// <summary>
		/// Version 0 record for this level only. m_bCaptured is persisted too, so a loaded element
		/// can start out captured.
		/// </summary>
		[Serializable]
		private class SaveData_V0
		{
			public int m_iID;
			public int m_iCentreX, m_iCentreY;
			public int m_iRotation;
			public bool m_bMoveable;
			public bool m_bCaptured;
			public bool m_bRotatable;
		};
		
		/// <summary>
		/// The object is serialized using the given formatter
		/// </summary>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			bool bReturn = true;

			// The base record is written first, and LoadFromStream reads the base first as well.
			// The two orders must stay matched.
			bReturn &= base.SaveToStream(hStream, hWriter, hFormatter);

			/*
			 * Element code version
			*/
			hWriter.Write((int)0);

			SaveData_V0 xData = new SaveData_V0();

			xData.m_bCaptured = m_bCaptured;
			xData.m_bMoveable = m_bMoveable;
			xData.m_bRotatable = m_bRotatable;
			xData.m_iCentreX = m_iCentreX;
			xData.m_iCentreY = m_iCentreY;
			xData.m_iID = m_iID;
			xData.m_iRotation = m_iRotation;
			hFormatter.Serialize(hStream, xData);
			//Marker
			int iMarker = (int)0x45D254CF;
			hWriter.Write(iMarker);

			return bReturn;
		}

		/// <summary>
		/// The object is serialized using the given formatter
		/// </summary>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bReturn = true;

			bReturn &= base.LoadFromStream(hInterface, hStream, hReader, hFormatter);

			/*
		     * Element code version
		     */
			int iVersion = hReader.ReadInt32();
			if (iVersion == (int)0)
			{
				SaveData_V0 xData = (SaveData_V0)hFormatter.Deserialize(hStream);

				m_bCaptured = xData.m_bCaptured;
				m_bMoveable = xData.m_bMoveable;
				m_bRotatable = xData.m_bRotatable;
				m_iCentreX = xData.m_iCentreX;
				m_iCentreY = xData.m_iCentreY;
				m_iID = xData.m_iID;
				m_iRotation = xData.m_iRotation;
			}
			else
			{
				bReturn = false;
			}

			// Each call adds the handlers again. An object loaded more than once, or constructed
			// with a non-null interface and then loaded, notifies hInterface once per
			// subscription.
			if (hInterface != null)
			{
				m_heNotifyCaptureEvent += new Tiger_Notify_Capture(hInterface.OnNotifyCapture);
				m_heNotifyRotateEvent += new Tiger_Notify_Rotate(hInterface.OnNotifyRotate);
			}
			

			int iMarker = hReader.ReadInt32();
			if(iMarker!= (int)0x45D254CF)
			{
				bReturn = false;
			}

			return bReturn;
		}

		/// <summary>
		/// Renders itself to the screen
		/// </summary>
		public override void Render(PaintEventArgs hArgs)
		{
			if (m_bEnabled)
			{
				// remember the matrix
				System.Drawing.Drawing2D.Matrix SavedMatrix = hArgs.Graphics.Transform;
				// rotate from the point about the "origin"
				System.Drawing.Drawing2D.Matrix mtxTransform = new System.Drawing.Drawing2D.Matrix();
				// The pivot here is half a pixel up and left of the one used by HandleMouse,
				// GetBounds and SetPositionRotated.
				PointF pfOrigin = new PointF(m_iPosX+m_iCentreX-0.5f,m_iPosY+m_iCentreY-0.5f);
				mtxTransform.RotateAt((float)m_iRotation,pfOrigin);
				// The transform is replaced, not multiplied, so any transform already on the
				// Graphics is ignored while drawing. It is restored below.
				hArgs.Graphics.Transform = mtxTransform;
				// draw
				hArgs.Graphics.DrawImage(this.m_hBitmap,m_iPosX,m_iPosY,m_iSizeX,m_iSizeY);
				// restore the matrix
				hArgs.Graphics.Transform = SavedMatrix;
			}
		}

		/// <summary>
		/// Handles a mouse event
		/// </summary>
		/// <param name="eType">The type of mouse event</param>
		/// <param name="hArgs">The mouse arguments</param>
		/// <returns>True if handled</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
			// While captured, every mouse event moves the element so that its rotation point sits
			// under the cursor. For example, a cursor at (100,80) with centre (16,16) gives a
			// position of (84,64). All events are consumed.
			if (m_bCaptured)
			{
				m_iPosX = hArgs.X - m_iCentreX;
				m_iPosY = hArgs.Y - m_iCentreY;
				// release the capture?
				if ((eType == MOUSE_EVENT_TYPE.MOUSE_CLICK_DOWN) && (hArgs.Button == System.Windows.Forms.MouseButtons.Left))
				{
					m_bCaptured = false;
					// raise an event
					raise_m_heNotifyCaptureEvent(m_iID,false);
					
				}
				// rotate?
				else if((eType == MOUSE_EVENT_TYPE.MOUSE_CLICK_DOWN) && (hArgs.Button == System.Windows.Forms.MouseButtons.Right))
				{
					UpdateRotation();
				}
				return true;
			}
			else if (m_bMoveable)
			{
				// check for the left mouse button
				bool bLeft = hArgs.Button == System.Windows.Forms.MouseButtons.Left;
				// check for the right mouse button
				bool bRight = hArgs.Button == System.Windows.Forms.MouseButtons.Right;
				if (eType == MOUSE_EVENT_TYPE.MOUSE_CLICK_DOWN)
				{	
					if (bLeft || bRight)
					{
						// calculate the position of the mouse cursor relative to the origin of the bitmap
						Point kDiff = new Point(hArgs.X - (m_iPosX+m_iCentreX),hArgs.Y - (m_iPosY+m_iCentreY));
						// rotate the point
						System.Drawing.Drawing2D.Matrix mtxTransform = new System.Drawing.Drawing2D.Matrix();
						// The inverse rotation brings the cursor into the unrotated bitmap frame
						// so that an axis-aligned rectangle test works. TransformPoints on Point[]
						// rounds the result to integers.
						mtxTransform.Rotate((float)-m_iRotation);
						Point[] pTest = new Point[] {kDiff};
						mtxTransform.TransformPoints(pTest);
						// restore origin
						pTest[0].X += m_iPosX+m_iCentreX;
						pTest[0].Y += m_iPosY+m_iCentreY;
						// check for collision
						Rectangle rBound = new Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY);
						// check in the bounding bitmap first, for speed
						if (rBound.Contains(pTest[0]))
						{
							// is the mouse over an opaque pixel in the image?
							Bitmap kBitmap = (Bitmap)m_hBitmap;
							// Maps display pixels to image pixels. With m_iSizeX 64, an image
							// width of 32 and an offset of 10, the image column is 5. A zero size
							// never reaches this, because Contains fails on an empty rectangle.
							// The cast above throws if m_hBitmap is not a Bitmap.
							Size kImageSize = m_hBitmap.Size;
							int iImageX = (pTest[0].X - m_iPosX) * kImageSize.Width / m_iSizeX;
							int iImageY = (pTest[0].Y - m_iPosY) * kImageSize.Height / m_iSizeY;
							Color kPixel = kBitmap.GetPixel(iImageX,iImageY);
							// Only non-transparent pixels capture. Clicks on transparent areas
							// return false so they pass to other elements.
							if (kPixel.A != 0)
							{
								m_bCaptured = true;
								if(bRight)
								{
									// on a right-button capture, do a "shift" as well
									UpdateRotation();
								}
								// raise an event
								raise_m_heNotifyCaptureEvent(m_iID,true);
								return true;
							}
						}
					}
				}
			}
			else
			{
				// check for the left mouse button
				bool bLeft = hArgs.Button == System.Windows.Forms.MouseButtons.Left;
				// check for the right mouse button
				bool bRight = hArgs.Button == System.Windows.Forms.MouseButtons.Right;
				// A non-moveable element consumes clicks inside its rotated rectangle without any
				// capture and without checking pixels.
				if (eType == MOUSE_EVENT_TYPE.MOUSE_CLICK_DOWN)
				{	
					if (bLeft || bRight)
					{
						// calculate the position of the mouse cursor relative to the origin of the bitmap
						Point kDiff = new Point(hArgs.X - (m_iPosX+m_iCentreX),hArgs.Y - (m_iPosY+m_iCentreY));
						// rotate the point
						System.Drawing.Drawing2D.Matrix mtxTransform = new System.Drawing.Drawing2D.Matrix();
						mtxTransform.Rotate((float)-m_iRotation);
						Point[] pTest = new Point[] {kDiff};
						mtxTransform.TransformPoints(pTest);
						// restore origin
						pTest[0].X += m_iPosX+m_iCentreX;
						pTest[0].Y += m_iPosY+m_iCentreY;
						// check for collision
						Rectangle rBound = new Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY);
						// check in the bounding bitmap first, for speed
						if (rBound.Contains(pTest[0]))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Moves the element by a relative amount
		/// </summary>
		/// <param name="iDiffX">The change in X</param>
		/// <param name="iDiffY">The change in Y</param>
		public void Move(
			int iDiffX,
			int iDiffY)
		{
			m_iPosX += iDiffX;
			m_iPosY += iDiffY;
		}

		/// <summary>
		/// Returns the size of the controll in pixels
		/// </summary>
		/// <returns></returns>
		public override Size GetSize()
		{
			// GetSize and GetPosition report the rotated bounding box, not m_iSizeX/m_iSizeY or
			// m_iPosX/m_iPosY.
			Rectangle rBound = GetBounds();
			return new Size(rBound.Size.Width,rBound.Size.Height);
		}

		/// <summary>
		/// Returns the drawing origin
		/// </summary>
		/// <returns></returns>
		public override Point GetPosition()
		{
			Rectangle rBound = GetBounds();
			return new Point(rBound.X, rBound.Y);
		}

		/// <summary>
		/// Returns the bounding box
		/// </summary>
		/// <returns></returns>
		public Rectangle GetBounds()
		{
			// lsit the corners
			Point[] pCorner = new Point[4] {new Point(m_iPosX,m_iPosY),new Point(m_iPosX+m_iSizeX,m_iPosY),new Point(m_iPosX+m_iSizeX,m_iPosY+m_iSizeY),new Point(m_iPosX,m_iPosY+m_iSizeY)};
			// rotate the corners about the rotation point
			int iMinX, iMinY, iMaxX, iMaxY, i;
			// For example, position (0,0), size (40,20), centre (10,10) and rotation 90 turn the
			// corners into (20,0), (20,40), (0,40) and (0,0), giving bounds (0,0,20,40).
			System.Drawing.Drawing2D.Matrix mtxTransform = new System.Drawing.Drawing2D.Matrix();
			PointF pfOrigin = new PointF(m_iPosX+m_iCentreX,m_iPosY+m_iCentreY);
			mtxTransform.RotateAt((float)m_iRotation,pfOrigin);
			mtxTransform.TransformPoints(pCorner);
			// initialise the bounds to the origin
			iMinX = iMaxX = m_iPosX+m_iCentreX;
			iMinY = iMaxY = m_iPosY+m_iCentreY;
			// extend the bounding box by the corners
			for (i=0; i<4; i++)
			{
				if (pCorner[i].X < iMinX)
				{
					iMinX = pCorner[i].X;
				}
				if (pCorner[i].X > iMaxX)
				{
					iMaxX = pCorner[i].X;
				}
				if (pCorner[i].Y < iMinY)
				{
					iMinY = pCorner[i].Y;
				}
				if (pCorner[i].Y > iMaxY)
				{
					iMaxY = pCorner[i].Y;
				}
			}
			// return the bound
			return new Rectangle(iMinX,iMinY,iMaxX-iMinX,iMaxY-iMinY);
		}

		/// <summary>
		/// Positions the bounding box of the control
		/// </summary>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		public void SetPositionRotated(int iX, int iY)
		{
			System.Drawing.Drawing2D.Matrix mtxTransform = new System.Drawing.Drawing2D.Matrix();
			// Places the rotated image of the unrotated top-left corner at (iX, iY). The pivot
			// moves with the position, so a single Move shifts that corner by exactly the
			// difference.
			Point[] pPoint = new Point[1] {new Point(m_iPosX,m_iPosY)};
			PointF pfRotation = new PointF(m_iPosX+m_iCentreX,m_iPosY+m_iCentreY);
			mtxTransform.RotateAt((float)m_iRotation,pfRotation);
			mtxTransform.TransformPoints(pPoint);
			// move the left edge
			Move(iX - (pPoint[0].X),iY - (pPoint[0].Y));
		}

		/// <summary>
		/// Loses capture of this bitmap (if it has it).
		/// </summary>
		public void UnCapture()
		{
			// The event is raised only when the capture state actually changes.
			if (m_bCaptured)
			{
				m_bCaptured = false;
				// raise an event
				raise_m_heNotifyCaptureEvent(m_iID,false);
			}
		}

		/// <summary>
		/// The rotation of the bitmap in degrees about its centre
		/// </summary>
		public int Rotation
		{
			set
			{
				// Neither normalised to 0..359 nor announced by an event.
				m_iRotation = value;
			}
			get
			{
				return m_iRotation;
			}
		}
		/// <summary>
		/// Get / set whether the element is moveable by clicking
		/// </summary>
		public bool Moveable
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_bMoveable = value;
				// if the element no longer moveable, remove capture if previously set
				if (!m_bMoveable)
				{
					// Capture is cleared without raising the capture event, unlike UnCapture.
					m_bCaptured = false;
				}
			}
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_bMoveable;
			}
		}
		/// <summary>
		/// Set / get the captured property of the element.
		/// WARNING:  Setting the captured property to true may cause this element to unexpectedly move, if mouse
		/// events are still being registered.  This is common behaviour in the standard WIN32 windowing environmnet.
		/// </summary>
		public bool Captured
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// No capture event is raised here.
				m_bCaptured = value;
			}
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_bCaptured;
			}
		}
		/// <summary>
		/// Whether the element is rotatable by clicking
		/// </summary>
		public bool Rotatable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_bRotatable;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_bRotatable = value;
			}
		}

		public int PosX
		{
			get
			{
				return m_iPosX;
			}
		}

		public int PosY
		{
			get
			{
				return m_iPosY;
			}
		}

		/// <summary>
		/// Returns the position of the rotation point.
		/// </summary>
		public Point Centre
		{
			get
			{
				return new Point(m_iCentreX,m_iCentreY);
			}
		}

		#region Protected members

		/// <summary>
		/// Handles rotating the element
		/// </summary>
		protected void UpdateRotation()
		{
			if (m_bRotatable)
			{
				// rotate 90 degrees clockwise
				m_iRotation += 90;
				// Only one wrap step is applied. A value of 800 set through Rotation becomes 890
				// and then 530.
				if (m_iRotation < 0)
				{
					m_iRotation += 360;
				}
				else if (m_iRotation >= 360)
				{
					m_iRotation -= 360;
				}
				// raise an event
				raise_m_heNotifyRotateEvent(m_iID,m_iRotation);
			}
		}

		/// <summary>
		/// Notifies the listeners of a change in capture
		/// </summary>
		protected void raise_m_heNotifyCaptureEvent(int iID, [MarshalAs(UnmanagedType.U1)] bool bCaptured)
		{
			// Copying to a local keeps the delegate from turning null between the check and the
			// call if a handler is removed meanwhile.
			Tiger_Notify_Capture hHandler = m_heNotifyCaptureEvent;
			if (hHandler != null)
			{
				hHandler(iID, bCaptured);
			}
		}

		/// <summary>
		/// Notifies the listeners of a change in rotation
		/// </summary>
		protected void raise_m_heNotifyRotateEvent(int iID, int iRotation)
		{
			Tiger_Notify_Rotate hHandler = m_heNotifyRotateEvent;
			if (hHandler != null)
			{
				hHandler(iID, iRotation);
			}
		}

		#endregion
	}
}
