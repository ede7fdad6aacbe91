/*
 * Shows a card element. Face down it draws a back bitmap. Face up it draws a face bitmap plus
 * either a centred, scaled-down picture or a caption on a square board-coloured panel. One
 * constructor builds a caption card and fits the font to the card width through CalculateFontSize.
 * The other builds a picture card, shrinking the picture to fit inside the layout margin and
 * remembering its offset from the card's corner. The FaceUp property, Render, the position and
 * size calls and HandleMouse forward to whichever child Interface_Element_Bitmap and
 * Interface_Element_Text objects exist. Saving and loading follow one fixed sequence of version,
 * record, children and closing marker.
 */
using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
    class Interface_Element_Card : Interface_Element
    {
        // ------------------------------------------------------------
        // Constructors/Destructors

        public Interface_Element_Card(
            Image hBack,
            Image hFace,
            string hString,
            int iFontSize,
            uint uTextAlign,
            int iPosX,
            int iPosY,
            int iSizeX,
            int iSizeY,
            [MarshalAs(UnmanagedType.U1)] bool bFaceUp,
            Graphics hGraphics )
        {
            // Store the parameters
            m_bFaceUp = bFaceUp;
            // Position and size are stored before anything else because CalculateFontSize below
            // reads m_iSizeX.
            m_iPosX = iPosX;
            m_iPosY = iPosY;
            m_iSizeX = iSizeX;
            m_iSizeY = iSizeY;
            // The requested size is kept as the maximum, and m_iFontSize later receives the fitted
            // value.
            m_iMaxFontSize = iFontSize;

            // Create the 'back' if given
            if (hBack != null)
            {
                // The back covers the whole card. Its last argument is the inverse of bFaceUp, the
                // same value the FaceUp setter later gives the back's Enabled.
                m_hBack = new Interface_Element_Bitmap(
                    hBack,
                    iPosX,
                    iPosY,
                    iSizeX,
                    iSizeY,
                    bFaceUp ? false : true);
            }

            // Create the 'face' if given
            if (hFace != null)
            {
                // The face also covers the whole card and gets bFaceUp itself, matching what
                // FaceUp later writes to its Enabled.
                m_hFace = new Interface_Element_Bitmap(
                    hFace,
                    iPosX,
                    iPosY,
                    iSizeX,
                    iSizeY,
                    bFaceUp ? true : false);
            }

            // Check consistency
            if (bFaceUp && (hFace==null))
            {
                // A face-up card must have a face and a face-down card must have a back, because
                // Render draws only that one. The bitmap that is not shown may be null.
                throw new Tiger_Generic_Exception(
                    "Cannot create card face up with no face");
            }
            if (!bFaceUp && (hBack==null))
            {
                throw new Tiger_Generic_Exception(
                    "Cannot create card face down with no back");
            }

            // Get the layout options
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }
                
            // Create the string above
            if (hString != null)
            {
                // Calculate the max font size that fits, and store it
                m_iFontSize = CalculateFontSize( iFontSize, hString, 
                    hGraphics );

                // Compute the text position
                int iTextPosX;
                // CENTRE_H wins when several flags are set, and anchors the text at the card's
                // horizontal centre. RIGHT anchors it at the left edge plus CardImageMargin, and
                // LEFT at the right edge minus it. With no horizontal flag the constructor throws.
                // SetTextPosition repeats this mapping, so the two must change together.
                if ((uTextAlign & (uint)TIGER_TEXT_ALIGN.CENTRE_H) != 0)
                {
                    iTextPosX = iPosX + iSizeX/2;
                }
                else
                if ((uTextAlign & (uint)TIGER_TEXT_ALIGN.RIGHT) != 0)
                {
                    iTextPosX = iPosX + hOptions.CardImageMargin;
                }
                else
                if ((uTextAlign & (uint)TIGER_TEXT_ALIGN.LEFT) != 0)
                {
                    iTextPosX = iPosX + iSizeX - hOptions.CardImageMargin;
                }
                else
                {
                    throw new Tiger_Generic_Exception(
                        "Unrecognised horizontal text option");
                }
                // The text is anchored at the vertical centre. For example, a card at y 20 with
                // height 100 gives 70.
                int iTextPosY = iPosY + iSizeY/2;

                // Get the font colour
                Color xFontColour = hOptions.BoardFontColour;

                // Create the text
                m_hText = new Interface_Element_Text(
                    hString,
                    hOptions.CardFontName,
                    xFontColour,
                    iTextPosX,
                    iTextPosY,
                    m_iFontSize,
                    uTextAlign,
                    false);

                // The caption follows the face, so it is disabled while the card is face down.
                m_hText.Enabled = bFaceUp;
            }
        }

        /// <summary>
        /// Builds a picture card. No text element is made, and m_iFontSize and m_iMaxFontSize stay
        /// 0.
        /// </summary>
        public Interface_Element_Card(
            Image hBack,
            Image hFace,
            Image hImage,
            int iPosX,
            int iPosY,
            int iSizeX,
            int iSizeY,
            [MarshalAs(UnmanagedType.U1)] bool bFaceUp)
        {
            // Store the parameters
            m_bFaceUp = bFaceUp;
            m_iPosX = iPosX;
            m_iPosY = iPosY;
            m_iSizeX = iSizeX;
            m_iSizeY = iSizeY;

            // Create the 'back' if given
            if (hBack != null)
            {
                m_hBack = new Interface_Element_Bitmap(
                    hBack,
                    iPosX,
                    iPosY,
                    iSizeX,
                    iSizeY,
                    bFaceUp ? false : true );
            }

            // Create the 'face' if given
            if (hFace != null)
            {
                m_hFace = new Interface_Element_Bitmap(
                    hFace,
                    iPosX,
                    iPosY,
                    iSizeX,
                    iSizeY,
                    bFaceUp ? true : false );
            }

            // Check consistency
            if (bFaceUp && (hFace==null))
            {
                throw new Tiger_Generic_Exception(
                    "Cannot create card face up with no face");
            }
            if (!bFaceUp && (hBack==null))
            {
                throw new Tiger_Generic_Exception(
                    "Cannot create card face down with no back");
            }

            // Get the layout options
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            // Create the image
            if (hImage != null)
            {
                // Calculate scaled-down image area
                Size xSize = hImage.Size;
                // The picture is shrunk to fit the card minus the margin on each side, keeping its
                // aspect ratio through integer division. For example, a 200x100 picture on a
                // 120x80 card with margin 10 has a limit of 100x60. The width check makes it
                // 100x50, the height check leaves it alone, and it is centred at offsets (10,15).
                int iMaxSizeX = iSizeX - hOptions.CardImageMargin*2;
                int iMaxSizeY = iSizeY - hOptions.CardImageMargin*2;
                if (xSize.Width > iMaxSizeX)
                {
                    xSize.Height = xSize.Height * iMaxSizeX / xSize.Width;
                    xSize.Width = iMaxSizeX;
                }
                // This second check can shrink a picture that is still too tall after the width
                // fit. A picture smaller than the limit is never enlarged.
                if (xSize.Height > iMaxSizeY)
                {
                    xSize.Width = xSize.Width * iMaxSizeY / xSize.Height;
                    xSize.Height = iMaxSizeY;
                }

                // Compute the image area position
                int iImagePosX = iPosX + (iSizeX-xSize.Width)/2;
                int iImagePosY = iPosY + (iSizeY-xSize.Height)/2;

                // Create the image
                m_hImage = new Interface_Element_Bitmap(hImage,
                    iImagePosX,
                    iImagePosY,
                    xSize.Width,
                    xSize.Height,
                    bFaceUp ? true : false );
                // The offsets from the card's corner are kept so that SetPosition can move the
                // picture along with the card.
                m_iOfsX = iImagePosX - iPosX;
                m_iOfsY = iImagePosY - iPosY;
            }
        }

        /// <summary>
        /// Leaves every field at its default so LoadFromStream can fill them from a stream.
        /// </summary>
        public Interface_Element_Card()
        {
        }

        // ------------------------------------------------------------
        // Serialization related methods

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(
            Stream hStream, 
            BinaryWriter hWriter, 
            IFormatter hFormatter )
        {
            // Fill in our save data
            int iVersion = 0;
            // The version int goes through the writer and the record through the formatter onto
            // hStream. The writer must therefore wrap that same stream for the sequence to line
            // up.
            hWriter.Write(iVersion);
            SaveData_V0 hSave = new SaveData_V0();
            // These flags tell LoadFromStream which of the four children follow the record.
            hSave.m_bBackExists = m_hBack!=null ? true : false;
            hSave.m_bFaceExists = m_hFace!=null ? true : false;
            hSave.m_bImageExists = m_hImage!=null ? true : false;
            hSave.m_bTextExists = m_hText!=null ? true : false;
            hSave.m_bFaceUp = m_bFaceUp;
            hSave.m_iPosX = m_iPosX;
            hSave.m_iPosY = m_iPosY;
            hSave.m_iSizeX = m_iSizeX;
            hSave.m_iSizeY = m_iSizeY;
            hSave.m_iFontSize = m_iFontSize;
            hSave.m_iMaxFontSize = m_iMaxFontSize;
            hSave.m_iOfsX = m_iOfsX;
            hSave.m_iOfsY = m_iOfsY;
            hFormatter.Serialize(hStream, hSave);

            // Save all the objects invoved
            bool bResult = true;
            // Children are written in the order back, face, image, text, and LoadFromStream reads
            // them in that same order. A failing child makes the result false, but the rest and
            // the marker are still written.
            if ((m_hBack!=null) && !m_hBack.SaveToStream( hStream, hWriter, hFormatter ))
            {
                bResult = false;
            }
            if ((m_hFace!=null) && !m_hFace.SaveToStream( hStream, hWriter, hFormatter ))
            {
                bResult = false;
            }
            if ((m_hImage!=null) && !m_hImage.SaveToStream( hStream, hWriter, hFormatter ))
            {
                bResult = false;
            }
            if ((m_hText!=null) && !m_hText.SaveToStream( hStream, hWriter, hFormatter ))
            {
                bResult = false;
            }

            // Test Marker
            int iTestMarker0 = 1411125319;
            // The fixed marker after the children lets LoadFromStream check that it consumed
            // exactly what was written.
            hWriter.Write(iTestMarker0);

            return bResult;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(
            Tiger_Interface hInterface, 
            Stream hStream, 
            BinaryReader hReader, 
            IFormatter hFormatter)
        {
            bool bResult = true;

            // Get the save data version
            int iVersion = hReader.ReadInt32();
            // An unknown version skips the record and the children, but the marker is still read
            // and the call returns false.
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                // Load the data
                SaveData_V0 hSave = 
                    (SaveData_V0)hFormatter.Deserialize(hStream);

                // Fill in our data
                m_bFaceUp = hSave.m_bFaceUp;
                m_iFontSize = hSave.m_iFontSize;
                m_iMaxFontSize = hSave.m_iMaxFontSize;
                m_iOfsX = hSave.m_iOfsX;
                m_iOfsY = hSave.m_iOfsY;
                m_iPosX = hSave.m_iPosX;
                m_iPosY = hSave.m_iPosY;
                m_iSizeX = hSave.m_iSizeX;
                m_iSizeY = hSave.m_iSizeY;

                // Delete our elements
                m_hBack = null;
                m_hFace = null;
                m_hImage = null;
                m_hText = null;

                // Load all the objects involved
                if (hSave.m_bBackExists)
                { 
                    // All four children were cleared just above, so one the record marks absent
                    // ends up null instead of keeping an earlier element. Each flagged child is
                    // created empty and filled from the stream.
                    m_hBack = new Interface_Element_Bitmap();
                    if (!m_hBack.LoadFromStream( hInterface, hStream, hReader, hFormatter ))
                    {
                        bResult = false;
                    }
                }
                if (hSave.m_bFaceExists)
                {
                    m_hFace = new Interface_Element_Bitmap();
                    if (!m_hFace.LoadFromStream( hInterface, hStream, hReader, hFormatter ))
                    {
                        bResult = false;
                    }
                }
                if (hSave.m_bImageExists)
                {
                    m_hImage = new Interface_Element_Bitmap();
                    if (!m_hImage.LoadFromStream( hInterface, hStream, hReader, hFormatter ))
                    {
                        bResult = false;
                    }
                }
                if (hSave.m_bTextExists)
                {
                    m_hText = new Interface_Element_Text();
                    if (!m_hText.LoadFromStream( hInterface, hStream, hReader, hFormatter ))
                    {
                        bResult = false;
                    }
                }
            }

            // Test marker
            int iTestMarker0 = hReader.ReadInt32();
            // A mismatch means the stream position no longer lines up with what SaveToStream
            // wrote, so the load is reported as failed.
            if (iTestMarker0 != 1411125319)
            {
                bResult = false;
            }
            return bResult;
        }

        // ------------------------------------------------------------
        // Render routine

        // Render
        public override void Render(PaintEventArgs hArgs)
        {
            // Render the bitmap
            if (m_bFaceUp)
            {
                // Render the face
                if (m_hFace != null)
                {
                    // The face is drawn first, then the picture, then the caption panel. Later
                    // draws therefore sit on top of earlier ones.
                    m_hFace.Render(hArgs);
                }

                // Render the image below
                if (m_hImage != null)
                {
                    m_hImage.Render(hArgs);

                    // Render a border around it
                    Point hImagePos = m_hImage.GetPosition();
                    Size hImageSize = m_hImage.GetSize();
                    // Draws a one-pixel opaque black outline exactly over the picture's current
                    // rectangle.
                    Color xBorderColour = Color.FromArgb(unchecked((int)0xff000000));
                    hArgs.Graphics.DrawRectangle(
                        new Pen(xBorderColour), 
                        hImagePos.X, hImagePos.Y, 
                        hImageSize.Width, hImageSize.Height );

                }

                // Render the string above
                if (m_hText != null)
                {
                    // Get the layout options
                    Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
                    if (hOptions == null)
                    {
                        throw new Tiger_Generic_Exception(
                            "Layout options invalid");
                    }

                    // Render a box behind it
                    int imin = m_iSizeX<m_iSizeY ? m_iSizeX : m_iSizeY;
                    // The panel is a square whose side is the card's shorter side minus the margin
                    // on both sides, centred on the card. For example, an 80x100 card at (0,0)
                    // with margin 5 gives a 70x70 panel at (5,15).
                    int iBoxSize = imin - hOptions.CardImageMargin*2;
                    int icx = m_iPosX + m_iSizeX/2;
                    int icy = m_iPosY + m_iSizeY/2;
                    int iBoxPosX = icx - iBoxSize/2;
                    int iBoxPosY = icy - iBoxSize/2;
                    Color xFillColour = hOptions.BoardColour;
                    hArgs.Graphics.FillRectangle(
                        new SolidBrush(xFillColour),
                        iBoxPosX, iBoxPosY, 
                        iBoxSize, iBoxSize );

                    // Render a border around it
                    Color xBorderColour = Color.FromArgb(unchecked((int)0xff000000));
                    hArgs.Graphics.DrawRectangle(
                        new Pen(xBorderColour), 
                        iBoxPosX, iBoxPosY, 
                        iBoxSize, iBoxSize );

                    // Render the text
                    m_hText.Render(hArgs);
                }
            }
            else
            {
                // Render the back
                if (m_hBack != null)
                {
                    // Face down, only the back is drawn. The face, picture and caption are skipped
                    // even if they exist.
                    m_hBack.Render(hArgs);
                }
            }
        }

        // ------------------------------------------------------------
        // Position/size routines

        // Set position
        public override void SetPosition(int iX, int iY)
        {
            m_iPosX = iX;
            m_iPosY = iY;
            if (m_hImage != null)
            {
                // The stored offsets keep the picture at the same place inside the card.
                m_hImage.SetPosition(iX + m_iOfsX, iY + m_iOfsY);
            }
            if (m_hText != null)
            {
                // SetTextPosition recomputes the anchor from the new card position and also
                // reapplies m_iFontSize.
                SetTextPosition();
            }
            if (m_hFace != null)
            {
                m_hFace.SetPosition(iX, iY);
            }
            if (m_hBack != null)
            {
                m_hBack.SetPosition(iX, iY);
            }
        }

        // Set size
        public override void SetSize(int iX, int iY)
        {
            m_iSizeX = iX;
            m_iSizeY = iY;

            // Get the layout options
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            // Resize the image
            if (m_hImage != null)
            {
                // Calculate scaled-down image area
                Size xSize = m_hImage.Image.Size;
                // Scaling starts from the bitmap element's Image size, not its current displayed
                // size, and applies the same fit as the picture constructor.
                int iMaxSizeX = m_iSizeX - hOptions.CardImageMargin*2;
                int iMaxSizeY = m_iSizeY - hOptions.CardImageMargin*2;
                if (xSize.Width > iMaxSizeX)
                {
                    xSize.Height = xSize.Height * iMaxSizeX / xSize.Width;
                    xSize.Width = iMaxSizeX;
                }
                if (xSize.Height > iMaxSizeY)
                {
                    xSize.Width = xSize.Width * iMaxSizeY / xSize.Height;
                    xSize.Height = iMaxSizeY;
                }

                // Set the image size
                m_hImage.SetSize(xSize.Width, xSize.Height);
                // Only the offsets are updated here; the picture is not moved. SetPosition applies
                // the new offsets.
                m_iOfsX = (m_iSizeX-xSize.Width)/2;
                m_iOfsY = (m_iSizeY-xSize.Height)/2;
            }
            if (m_hFace != null)
            {
                m_hFace.SetSize(iX, iY);
            }
            if (m_hBack != null)
            {
                m_hBack.SetSize(iX, iY);
            }
        }

        // Set font size
        public void SetFontSize(int iFontSize, Graphics hGraphics)
        {
            // Meant for caption cards, since m_hText is dereferenced with no null check. The new
            // maximum is fitted to the current card width, and the result is then applied through
            // SetTextPosition.
            m_iMaxFontSize = iFontSize;
            m_iFontSize = CalculateFontSize( iFontSize, m_hText.Text, hGraphics );
            SetTextPosition();
        }

        // Get font size
        public int GetFontSize()
        {
            // Returns the fitted size, which can be smaller than the maximum passed to SetFontSize
            // or the constructor.
            return m_iFontSize;
        }

        // Get size
        public override Size GetSize()
        {
            return new Size(m_iSizeX, m_iSizeY);
        }

        // Get position
        public override Point GetPosition()
        {
            return new Point(m_iPosX, m_iPosY);
        }

        // ------------------------------------------------------------
        // Mouse handling routine

        // Handle mouse event
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, 
            MouseEventArgs hArgs)
        {
            // Pass to children (front to back)
            if (m_hFace != null)
            {
                // Only the first existing child in the order face, back, image, text receives the
                // event, and its result is returned. FaceUp does not affect this order.
                return m_hFace.HandleMouse(eType, hArgs);
            }
            if (m_hBack != null)
            {
                return m_hBack.HandleMouse(eType, hArgs);
            }
            if (m_hImage != null)
            {
                return m_hImage.HandleMouse(eType, hArgs);
            }
            if (m_hText != null)
            {
                return m_hText.HandleMouse(eType, hArgs);
            }
            return false;
        }

        // ------------------------------------------------------------
        // Face up / face down property handling

        // Face up down
        public bool FaceUp
        {
            [return:MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_bFaceUp;
            }

            [param:MarshalAs(UnmanagedType.U1)]
            set
            {
                // Setting the current value does nothing. Both checks run before m_bFaceUp
                // changes, so a throw leaves the card unchanged.
                if (value != m_bFaceUp)
                {
                    // Check consistency
                    if (value && (m_hFace==null))
                    {
                        throw new Tiger_Generic_Exception(
                            "Cannot put card face up when card has no face");
                    }
                    if (!value && (m_hBack==null))
                    {
                        throw new Tiger_Generic_Exception(
                            "Cannot put card face down when card has no back");
                    }

                    // Update our face up/down state
                    m_bFaceUp = value;

                    // Update the contained elements
                    if (m_hFace != null)
                    {
                        // The face, picture and caption are enabled exactly when face up, and the
                        // back exactly when face down. This mirrors the values the constructors
                        // passed.
                        m_hFace.Enabled = m_bFaceUp;
                    }
                    if (m_hImage != null)
                    {
                        m_hImage.Enabled = m_bFaceUp;
                    }
                    if (m_hBack != null)
                    {
                        m_hBack.Enabled = m_bFaceUp ? false : true;
                    }
                    if (m_hText != null)
                    {
                        m_hText.Enabled = m_bFaceUp;
                    }
                }
            }
        }

        // ------------------------------------------------------------
        // Protected methods

        // Calculate font size to fit text within the card
        protected int CalculateFontSize(int iFontSize, string hString,
            Graphics hGraphics )
        {
            // Get layout options
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            // Calculate effective size
            int iEffectiveSizeX = m_iSizeX - hOptions.CardImageMargin*2;

            // Counts down from the requested size until MeasureSpace reports a width within the
            // card width minus the margin on both sides. There is no lower bound: the loop ends
            // only when a size fits. For example, with a request of 20, effective width 80 and
            // measured widths 95, 88 and 79, the result is 18.
            int iTrySize;
            for (iTrySize=iFontSize; ; --iTrySize)
            {
                // Test the size of the text at this size
                Size hTextSize = Interface_Element_Text.MeasureSpace(
                    hString, hOptions.CardFontName, iTrySize, hGraphics);

                // Check if it fits
                if (hTextSize.Width <= iEffectiveSizeX)
                {
                    break;
                }
            }
            return iTrySize;
        }

        // Set text position
        protected void SetTextPosition()
        {
            // Get layout options
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            // Calculate position
            int iTextPosX;
            // Uses the same alignment mapping as the caption constructor, recomputed from the
            // current position and size.
            if ((m_hText.TextAlign & (uint)TIGER_TEXT_ALIGN.CENTRE_H) != 0)
            {
                iTextPosX = m_iPosX + m_iSizeX/2;
            }
            else 
            if ((m_hText.TextAlign & (uint)TIGER_TEXT_ALIGN.RIGHT) != 0)
            {
                iTextPosX = m_iPosX + hOptions.CardImageMargin;
            }
            else 
            if ((m_hText.TextAlign & (uint)TIGER_TEXT_ALIGN.LEFT) != 0)
            {
                iTextPosX = m_iPosX + m_iSizeX - hOptions.CardImageMargin;
            }
            else
            {
                throw new Tiger_Generic_Exception(
                    "Unrecognised horizontal text option");
            }
            // After setting the anchor this also pushes m_iFontSize to the text. A new fitted size
            // therefore takes effect only through this call.
            int iTextPosY = m_iPosY + m_iSizeY/2;

            // Set the text position
            m_hText.SetPosition( iTextPosX, iTextPosY );

            // Set the font size
            m_hText.SetFontSize( m_iFontSize );
        }

        // ------------------------------------------------------------
        // Protected data

        // Card state
        protected bool m_bFaceUp;

        // Size and position
        protected int m_iPosX;
        protected int m_iPosY;
        protected int m_iSizeX;
        protected int m_iSizeY;
        protected int m_iFontSize;        // Effective font size
        protected int m_iMaxFontSize;     // Maximum font size
        protected int m_iOfsX;            // Image X position relative to card
        protected int m_iOfsY;            // Image Y position relative to card

        // The elements
        protected Interface_Element_Bitmap m_hBack;
        protected Interface_Element_Bitmap m_hFace;
        protected Interface_Element_Bitmap m_hImage;
        protected Interface_Element_Text m_hText;

        // Save data
        [Serializable]
        private class SaveData_V0 
        {
            /// <summary>
            /// Read back only after a leading version of 0, with the formatter rebuilding it by
            /// type. Its fields are therefore the whole version 0 record.
            /// </summary>
            public bool m_bBackExists;
            public bool m_bFaceExists;
            public bool m_bImageExists;
            public bool m_bTextExists;
            public bool m_bFaceUp;

            public int m_iPosX;
            public int m_iPosY;
            public int m_iSizeX;
            public int m_iSizeY;
            public int m_iFontSize;
            public int m_iMaxFontSize;
            public int m_iOfsX;
            public int m_iOfsY;
        }
    }
}
