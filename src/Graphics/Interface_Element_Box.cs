/*
 * Draws a rectangular panel made of an optional inset frame, an optional raised frame and a solid
 * background fill inside them, chosen by a TIGER_SURROUND_STYLE. The style constructor builds the
 * child Interface_Element_Surround objects. Render, SetPosition and SetSize then forward to
 * whichever children exist, so the style decides which children later calls expect. Frame
 * thicknesses come from the shared layout options returned by Game_Data_System.GetLayoutOptions,
 * and every method that reads them throws if they are null. SaveToStream and LoadFromStream share
 * one fixed sequence: a version number, a formatter record, the children and a closing marker.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
    class Interface_Element_Box : Interface_Element
    {
        // ------------------------------------------------------------
        // Constructors/Destructors

        public Interface_Element_Box(
            int iPosX, 
            int iPosY, 
            int iSizeX, 
            int iSizeY,
            TIGER_SURROUND_STYLE eStyle,
            Color xBackColour )
        {
            // Remember the parameters
            m_iPosX = iPosX;
            // The style is kept as well as the children because Render, SetPosition, SetSize and
            // GetMargin all branch on it later.
            m_iPosY = iPosY;
            m_iSizeX = iSizeX;
            m_iSizeY = iSizeY;
            m_eStyle = eStyle;
            m_xBackColour = xBackColour;

            // Create the elements
            if (eStyle == TIGER_SURROUND_STYLE.IN_AND_OUT)
            {
                // IN_AND_OUT nests an OUT frame inside an IN frame. The inner frame is shifted by
                // half the IN frame's space usage and shrunk by all of it, so it is inset by half
                // on each side. For example, a usage of 4x4 on a 100x40 box at (10,10) gives an
                // inner frame of 96x36 at (12,12).
                Size hSize = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.IN);
                m_hSurround = new Interface_Element_Surround(
                    m_iPosX, m_iPosY, m_iSizeX, m_iSizeY,
                    TIGER_SURROUND_STYLE.IN );
                m_hBorder = new Interface_Element_Surround(
                    m_iPosX+hSize.Width/2, m_iPosY+hSize.Height/2, m_iSizeX-hSize.Width, m_iSizeY-hSize.Height,
                    TIGER_SURROUND_STYLE.OUT );
            }
            else
            if (eStyle == TIGER_SURROUND_STYLE.IN)
            {
               m_hSurround = new Interface_Element_Surround(
                    m_iPosX, m_iPosY, m_iSizeX, m_iSizeY,
                    TIGER_SURROUND_STYLE.IN );
            }
            else
            if (eStyle == TIGER_SURROUND_STYLE.OUT)
            {
                // Any other style creates no child, and Render then draws only the background
                // fill.
                m_hBorder = new Interface_Element_Surround(
                    m_iPosX, m_iPosY, m_iSizeX, m_iSizeY,
                    TIGER_SURROUND_STYLE.OUT );
            }
        }

        /// <summary>
        /// Leaves every field at its default so LoadFromStream can fill them from a stream.
        /// </summary>
        public Interface_Element_Box()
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
            // The version int goes through the writer while the record goes through the formatter
            // straight to hStream. The bytes only come out in the right order if the writer wraps
            // that same stream.
            hWriter.Write(iVersion);
            SaveData_V0 hSave = new SaveData_V0();
            // These flags tell LoadFromStream which children follow the record, so each existing
            // child must be written below in the same order.
            hSave.m_bBorderExists = m_hBorder!=null ? true : false;
            hSave.m_bSurroundExists = m_hSurround!=null ? true : false;
            hSave.m_eStyle = m_eStyle;
            hSave.m_iPosX = m_iPosX;
            hSave.m_iPosY = m_iPosY;
            hSave.m_iSizeX = m_iSizeX;
            hSave.m_iSizeY = m_iSizeY;
            hSave.m_xBackColour = m_xBackColour;
            hFormatter.Serialize(hStream, hSave);

            // Save all the objects invoved
            bool bResult = true;
            // The border is written before the surround, and LoadFromStream reads them back in
            // that order. A failing child makes the result false, but the other child and the
            // marker are still written.
            if ((m_hBorder!=null) && !m_hBorder.SaveToStream( hStream, hWriter, hFormatter ))
            {
                bResult = false;
            }
            if ((m_hSurround!=null) && !m_hSurround.SaveToStream( hStream, hWriter, hFormatter ))
            {
                bResult = false;
            }

            // Test Marker
            int iTestMarker0 = 1087545724;
            // The fixed marker after the children lets LoadFromStream check that it consumed
            // exactly what was written here.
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
                m_eStyle = hSave.m_eStyle;
                m_iPosX = hSave.m_iPosX;
                m_iPosY = hSave.m_iPosY;
                m_iSizeX = hSave.m_iSizeX;
                m_iSizeY = hSave.m_iSizeY;
                m_xBackColour = hSave.m_xBackColour;

                // Load all the objects involved
                if (hSave.m_bBorderExists)
                { 
                    // A fresh empty surround is filled from the stream for each flag that is set.
                    // A child that the record marks absent is not cleared and keeps whatever this
                    // object already held.
                    m_hBorder = new Interface_Element_Surround();
                    if (!m_hBorder.LoadFromStream( hInterface, hStream, hReader, hFormatter ))
                    {
                        bResult = false;
                    }
                }
                if (hSave.m_bSurroundExists)
                {
                    m_hSurround = new Interface_Element_Surround();
                    if (!m_hSurround.LoadFromStream( hInterface, hStream, hReader, hFormatter ))
                    {
                        bResult = false;
                    }
                }
            }

            // Test marker
            int iTestMarker0 = hReader.ReadInt32();
            // A mismatch means the stream position no longer lines up with what SaveToStream
            // wrote, so the load is reported as failed.
            if (iTestMarker0 != 1087545724)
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
            // Get layout options
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            // Compute margin
            int iMargin = 0;
            // The margin is the total frame thickness on one side. For example, with
            // SurroundThickness 2 and BorderThickness 3, IN_AND_OUT gives 5, and a 100x40 box at
            // (10,10) is filled at (15,15) with size 90x30.
            if (m_eStyle == TIGER_SURROUND_STYLE.IN_AND_OUT)
            {
                iMargin = hOptions.SurroundThickness+hOptions.BorderThickness;
            }
            else
            if (m_eStyle == TIGER_SURROUND_STYLE.IN)
            {
                iMargin = hOptions.SurroundThickness;
            }
            else
            if (m_eStyle == TIGER_SURROUND_STYLE.OUT)
            {
                iMargin = hOptions.BorderThickness;
            }

            // Render the box
            if (m_hSurround != null)
            {
                // The surround is drawn first and the border over it. The fill comes last so it
                // covers the inside of both frames.
                m_hSurround.Render(hArgs);
            }
            if (m_hBorder != null)
            {
                m_hBorder.Render(hArgs);
            }
            // This is the same rectangle that InnerBounds returns.
            hArgs.Graphics.FillRectangle( 
                new SolidBrush(m_xBackColour),
                m_iPosX+iMargin, m_iPosY+iMargin,
                m_iSizeX-iMargin*2, m_iSizeY-iMargin*2);
        }

        // ------------------------------------------------------------
        // Position/size routines

        // Set position
        public override void SetPosition(int iX, int iY)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            // The calls below assume the children for m_eStyle exist, as the style constructor or
            // a load with matching flags makes them; a missing one throws NullReferenceException.
            m_iPosX = iX;
            m_iPosY = iY;
            // In IN_AND_OUT the inner border is offset by SurroundThickness from the layout
            // options. The constructor instead offsets it by half of GetSpaceUsage.
            if (m_eStyle == TIGER_SURROUND_STYLE.IN_AND_OUT)
            {
                m_hSurround.SetPosition(iX, iY);
                m_hBorder.SetPosition(iX+hOptions.SurroundThickness, iY+hOptions.SurroundThickness);
            }
            else
            if (m_eStyle == TIGER_SURROUND_STYLE.IN)
            {
                m_hSurround.SetPosition(iX, iY);
            }
            else
            if (m_eStyle == TIGER_SURROUND_STYLE.OUT)
            {
                m_hBorder.SetPosition(iX, iY);
            }
        }

        // Set size
        public override void SetSize(int iX, int iY)
        {
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            m_iSizeX = iX;
            m_iSizeY = iY;
            if (m_eStyle == TIGER_SURROUND_STYLE.IN_AND_OUT)
            {
                // The inner border loses SurroundThickness on each side. For example, a thickness
                // of 2 on a 100x40 box sizes it to 96x36.
                int iMargin = hOptions.SurroundThickness*2;
                m_hSurround.SetSize(iX, iY);
                m_hBorder.SetSize(iX-iMargin, iY-iMargin);
            }
            else
            if (m_eStyle == TIGER_SURROUND_STYLE.IN)
            {
                m_hSurround.SetSize(iX, iY);
            }
            else
            if (m_eStyle == TIGER_SURROUND_STYLE.OUT)
            {
                m_hBorder.SetSize(iX, iY);
            }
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
        // Static methods

        // Get border thickness
        public static int GetMargin(TIGER_SURROUND_STYLE eStyle)
        {
            // Static so callers can reserve room for a frame before any box exists. It uses the
            // same per-style sums as Render, and any other style gives 0.
            Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception(
                    "Layout options invalid");
            }

            int iMargin;
            if (eStyle == TIGER_SURROUND_STYLE.IN_AND_OUT)
            {
                iMargin = hOptions.SurroundThickness+hOptions.BorderThickness;
            }
            else
            if (eStyle == TIGER_SURROUND_STYLE.IN)
            {
                iMargin = hOptions.SurroundThickness;
            }
            else
            if (eStyle == TIGER_SURROUND_STYLE.OUT)
            {
                iMargin = hOptions.BorderThickness;
            }
            else
            {
                iMargin = 0;
            }
            return iMargin;
        }
        /// <summary>
        /// Uses this box's own style, so it agrees with the inset Render applies to the fill.
        /// </summary>
        public int GetMargin()
        {
            return GetMargin(m_eStyle);
        }

        // Bounds
        public Rectangle Bounds
        {
            get
            {
                Rectangle rc = new Rectangle(
                    m_iPosX, m_iPosY, m_iSizeX, m_iSizeY );
                return rc;
            }
        }

        // Inner bounds
        public Rectangle InnerBounds
        {
            get
            {
                // Shrinks Bounds by the margin on every side. For example, a margin of 5 on
                // (10,10,100,40) gives (15,15,90,30).
                int iMargin = GetMargin();
                Rectangle rc = new Rectangle(
                    m_iPosX+iMargin, m_iPosY+iMargin,
                    m_iSizeX-iMargin*2, m_iSizeY-iMargin*2 );
                return rc;
            }
        }

        // ------------------------------------------------------------
        // Protected data

        // Size and position
        protected int m_iPosX;
        protected int m_iPosY;
        protected int m_iSizeX;
        protected int m_iSizeY;

        // Style
        protected TIGER_SURROUND_STYLE m_eStyle;
        /// <summary>
        /// Colour of the fill drawn inside the frames.
        /// </summary>
        protected Color m_xBackColour;

        // The elements
        protected Interface_Element_Surround m_hSurround;
        /// <summary>
        /// Frame built with the OUT style. In IN_AND_OUT it sits inside the surround; for OUT alone
        /// it covers the full box.
        /// </summary>
        protected Interface_Element_Surround m_hBorder;

        // Save data
        [Serializable]
        private class SaveData_V0 
        {
            /// <summary>
            /// Read back only after a leading version of 0, with the formatter rebuilding it by
            /// type. Its fields are therefore the whole version 0 record.
            /// </summary>
            public bool m_bSurroundExists;
            public bool m_bBorderExists;

            public int m_iPosX;
            public int m_iPosY;
            public int m_iSizeX;
            public int m_iSizeY;
            public TIGER_SURROUND_STYLE m_eStyle;
            public Color m_xBackColour;
        }
    }
}
