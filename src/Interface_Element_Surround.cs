/*
 * Draws a rectangular frame inside m_xRect in one of two styles chosen by TIGER_SURROUND_STYLE.
 * The three-band style draws three nested bands, each a third of SurroundThickness wide, in three
 * layout colours. The plain style draws BorderThickness nested one-pixel rectangles in
 * BorderColour. GetSpaceUsage reports the pixels a style uses on each axis, and GetMargin passes
 * the style to Interface_Element_Box. Persistence follows the shared verifier, snapshot and
 * sentinel framing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing.Drawing2D;

namespace BrainTrainer
{
    class Interface_Element_Surround : Interface_Element
    {
#region Member Variables

        /// <summary>
        /// Outer bounds of the frame. Every style draws inward from this rectangle.
        /// </summary>
        protected Rectangle     m_xRect;
        protected TIGER_SURROUND_STYLE m_eStyle;

#endregion
#region Member Functions

        public Interface_Element_Surround(Rectangle xRect, TIGER_SURROUND_STYLE eStyle)
        {
            m_xRect = xRect;
            m_eStyle = eStyle;
        }

        public Interface_Element_Surround(int iPosX, int iPosY, int iSizeX, int iSizeY, TIGER_SURROUND_STYLE eStyle)
        {
            Rectangle xRect = new Rectangle(iPosX, iPosY, iSizeX, iSizeY);
            m_xRect = xRect;
            m_eStyle = eStyle;
        }

        public Interface_Element_Surround()
        {
            //m_xRect unspecified
            //m_eStyle unspecified
        }
        //-------------------------------------------------------------------
        [System.Serializable]
        class SaveData_V0
        {
            /// <summary>
            /// Holds the rectangle and style for the IFormatter. Rectangle is a struct, so it is
            /// stored by value.
            /// </summary>
            public Rectangle    m_xRect;
            public TIGER_SURROUND_STYLE  m_eStyle;
        }

        /// <summary>
        /// Writes verifier 0, then the snapshot, then the sentinel. This always returns true.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccess = true;

            int iSentinal;
            int iVerify = 0;

            hWriter.Write(iVerify);      //Write verifier BEFORE data

            SaveData_V0 xData = new SaveData_V0();
            xData.m_eStyle = m_eStyle;
            xData.m_xRect = m_xRect;

            hFormatter.Serialize(hStream, xData);

            iSentinal = 821891793;
            hWriter.Write(iSentinal);    //Write sentinel AFTER data

            return bSuccess;
        }
        //-------------------------------------------------------------------
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream  hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = true;

            SaveData_V0 xData;

            // The snapshot is deserialized only when the verifier is 0. The sentinel is checked in
            // every case, and either mismatch returns false.
            int     iVerify = hReader.ReadInt32();

            if(iVerify != 0)
            {
                bSuccess = false;
            }
            else
            {
                //----------
                xData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_eStyle = xData.m_eStyle;
                m_xRect = xData.m_xRect;
            }

#region Sentinel Check

            int     iSentinal = hReader.ReadInt32();

            if(iSentinal != 821891793)
            {
                bSuccess = false;
            }
#endregion Sentinel Check

            return bSuccess;
        }
        //-------------------------------------------------------------------
        public Rectangle Bounds
        {
            get
            {
                // Rectangle is a value type, so callers get a copy and cannot change m_xRect
                // through it.
                Rectangle xR = m_xRect;
                return xR;
            }
        }
        //-------------------------------------------------------------------
        public override void Render(PaintEventArgs hArgs)
        {
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //-----------
            switch(m_eStyle)
            {
            // Any style value without a case throws, so a new style needs a case here and in
            // GetSpaceUsage.
            default:
                throw(new Tiger_Generic_Exception("Unrecognised Surround Style"));
            //---------
            case TIGER_SURROUND_STYLE.TIG_SURROUND_2OUT_1IN:
            {
                // width = outside 
                //      - 2/3 outside
                //      - 2/3 inside
                //      = inside - 4/3 outside
                //
                // outside thickness = iThickness / 3
                //
                //
                //---------
                SmoothingMode   eMode = hArgs.Graphics.SmoothingMode;
                hArgs.Graphics.SmoothingMode =  SmoothingMode.AntiAlias;
                // The check keeps the three band widths whole numbers of pixels.
                if(xOpt.SurroundThickness % 3 != 0)
                {
                    throw(new Tiger_Generic_Exception("SurroundThickness in Layout must be a multiple of 3"));
                }
                float   fX = m_xRect.Left;
                float   fY = m_xRect.Top;
                float   fThick = xOpt.SurroundThickness;
                // A GDI+ pen is centred on its path, so each rectangle is inset by half the pen
                // width to keep the stroke inside its band. For example, a thickness of 9 gives
                // 3-pixel bands and a 1.5-pixel inset.
                float   fLine = fThick / 6.0f;
                float   fThickLine = fThick / 3;
                float   fW = m_xRect.Size.Width;
                float   fH = m_xRect.Size.Height;

                // Innermost band, in SurroundColour2, is offset two band widths plus the half-pen
                // inset. The extra 1 subtracted from the size is there because DrawRectangle
                // covers width+1 pixels.
                hArgs.Graphics.DrawRectangle(new Pen(xOpt.SurroundColour2, fThickLine), fX + fThick*0.666667f + fLine, fY + fThick*0.666667f + fLine, fW - (fThick*1.33333f + 2*fLine + 1), fH - (fThick*1.33333f + 2*fLine + 1));

                // Middle band, in SurroundColour3, is offset one band width.
                hArgs.Graphics.DrawRectangle(new Pen(xOpt.SurroundColour3, fThickLine), fX + fThick*0.333333f + fLine, fY + fThick*0.333333f + fLine, fW - (fThick*0.66667f + 2*fLine + 1), fH - (fThick*0.66667f + 2*fLine + 1));

                // Outer band, in SurroundColour1, sits against the rectangle's edge.
                hArgs.Graphics.DrawRectangle(new Pen(xOpt.SurroundColour1, fThickLine), fX + fLine, fY + fLine, fW - (2*fLine + 1), fH - (2*fLine + 1));

                hArgs.Graphics.SmoothingMode =  eMode;
                } break;
            //---------
            case TIGER_SURROUND_STYLE.TIG_SURROUND_RECTANGLE:
            {
                //---------
                SmoothingMode   eMode = hArgs.Graphics.SmoothingMode;
                hArgs.Graphics.SmoothingMode =  SmoothingMode.HighQuality;
                // Each pass draws a one-pixel rectangle one pixel further in. For example, a
                // BorderThickness of 3 fills the outer three pixels of m_xRect.
                for(int iI = 0; iI < xOpt.BorderThickness; ++iI)
                {
                    hArgs.Graphics.DrawRectangle(new Pen(xOpt.BorderColour), m_xRect.Left + iI, m_xRect.Top + iI, m_xRect.Size.Width - (2*iI + 1), m_xRect.Size.Height - (2*iI + 1));
                }
                hArgs.Graphics.SmoothingMode =  eMode;
                } break;
            }
        }
        //-------------------------------------------------------------------
        public override void SetPosition(int iX, int iY)
        {
            // Moves the frame and keeps its size.
            Rectangle   xR = new Rectangle(iX, iY, m_xRect.Width, m_xRect.Height);
            m_xRect = xR;
        }
        //-------------------------------------------------------------------
        public override void SetSize(int iX, int iY)
        {
            // Resizes the frame from the fixed top-left corner.
            Rectangle   xR = new Rectangle(m_xRect.Left, m_xRect.Top, iX, iY);
            m_xRect = xR;
        }
        //-------------------------------------------------------------------
        public override Size GetSize()
        {
            Size    xR = m_xRect.Size;
            return(xR);
        }
        //-------------------------------------------------------------------
        public static Size GetSpaceUsage(TIGER_SURROUND_STYLE eStyle)
        {
            // Returns twice the style's thickness on both axes, which accounts for the frame on
            // both opposite sides. For example, a SurroundThickness of 9 reserves 18 by 18.
            int     iSpace;
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //----------
            iSpace = 0;
            switch(eStyle)
            {
            case TIGER_SURROUND_STYLE.TIG_SURROUND_2OUT_1IN:
                {
                iSpace = xOpt.SurroundThickness * 2; 
                } break;
            //--------
            case TIGER_SURROUND_STYLE.TIG_SURROUND_RECTANGLE:
                {
                iSpace = xOpt.BorderThickness * 2; 
                } break;
            //---------
            default:
                throw(new Tiger_Generic_Exception("Unrecognised Surround Style"));
            //---------
            }
            
            Size    xOut = new Size(iSpace, iSpace);
            return(xOut);
        }
        //-------------------------------------------------------------------
        public int  GetMargin()
        {
            // The margin is looked up from the style alone, so it does not depend on this frame's
            // rectangle.
            int     iMargin = Interface_Element_Box.GetMargin(m_eStyle);
            return(iMargin);
        }
        //-------------------------------------------------------------------
#endregion

    }
}
