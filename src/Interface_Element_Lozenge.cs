/*
 * Draws a stadium-shaped outline around the segment between two fixed pixel points. Two lines run
 * parallel to the segment at a set distance on each side, and semicircular arcs centred on each
 * endpoint close the shape. That distance comes from m_fSize and the layout's
 * BoardWordOutlineSizePc. Render handles vertical, horizontal and the two 45-degree diagonal
 * directions separately. Position and size setters do nothing, so the geometry comes only from the
 * constructor or LoadFromStream. Persistence uses the same framing as the other elements: a
 * verifier int, a serialized snapshot and a sentinel int.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Drawing.Drawing2D;

namespace BrainTrainer
{
    class Interface_Element_Lozenge : Interface_Element   
    {
#region Member Variables

        /// <summary>
        /// Segment endpoints in pixels, in either order. Render reorders them before drawing.
        /// </summary>
        protected int   m_iPX1;
        protected int   m_iPY1;
        protected int   m_iPX2;
        protected int   m_iPY2;
        /// <summary>
        /// Scale factor for the outline radius. Render multiplies it by the layout percentage and
        /// 0.005.
        /// </summary>
        protected float m_fSize;
        /// <summary>
        /// Half of the square root of 2. It converts a perpendicular distance into equal x and y
        /// offsets for a 45-degree segment. It is saved with the geometry, so an instance built by
        /// the parameterless constructor gets it from LoadFromStream.
        /// </summary>
        float           m_fRoot2Over2;

#endregion
#region Member Functions
        //-------------------------------------------------------------------
        public Interface_Element_Lozenge(int iPX1, int iPY1, int iPX2, int iPY2, float fSize)
        {
            m_iPX1 = iPX1;
            m_iPY1 = iPY1;
            m_iPX2 = iPX2;
            m_iPY2 = iPY2;
            m_fSize = fSize;
            m_fRoot2Over2 = (float)(Math.Sqrt(2)*0.5);
        }

        public Interface_Element_Lozenge()
        {

        }
        //-------------------------------------------------------------------
        #region Save & Load Data
        [System.Serializable]
        class SaveData_V0
        {
            /// <summary>
            /// Copies every lozenge field, including the constant, for the IFormatter.
            /// </summary>
            public int      m_iPX1;
            public int      m_iPY1;
            public int      m_iPX2;
            public int      m_iPY2;
            public float    m_fSize;
            public float    m_fRoot2Over2;
        }

        /// <summary>
        /// Order written: verifier 0, snapshot, sentinel. This always returns true.
        /// </summary>
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccess = true;

            int iSentinal;
            int iVerify = 0;

            hWriter.Write(iVerify);      //Write verifier BEFORE data

            SaveData_V0 xData = new SaveData_V0();

            xData.m_fRoot2Over2 = m_fRoot2Over2;
            xData.m_fSize = m_fSize;
            xData.m_iPX1 = m_iPX1;
            xData.m_iPX2 = m_iPX2;
            xData.m_iPY1 = m_iPY1;
            xData.m_iPY2 = m_iPY2;

            hFormatter.Serialize(hStream, xData);

            iSentinal = 1945376098;

            hWriter.Write(iSentinal);    //Write sentinel AFTER data

            return bSuccess;
        }
        //-------------------------------------------------------------------
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream  hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = true;

            // Only a zero verifier restores the fields. The sentinel is read either way, and a
            // mismatch in either one returns false.
            int     iVerify = hReader.ReadInt32();

            SaveData_V0 xData;

            if(iVerify != 0)
            {
                bSuccess = false;
            }
            else
            {
                xData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_fRoot2Over2 = xData.m_fRoot2Over2;
                m_fSize = xData.m_fSize;
                m_iPX1 = xData.m_iPX1;
                m_iPX2 = xData.m_iPX2;
                m_iPY1 = xData.m_iPY1;
                m_iPY2 = xData.m_iPY2;
            }

            int     iSentinal = hReader.ReadInt32();

            if(iSentinal != 1945376098)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
        #endregion Save & Load Data
        //-------------------------------------------------------------------
        public override void Render(PaintEventArgs hArgs)
        {
            Tiger_Layout_Options    xOpt = Game_Data_System.GetLayoutOptions();
            if(xOpt == null)
            {
                throw(new Tiger_Generic_Exception("Layout options invalid"));
            }
            //-----------
            int     iOutlineThickness = xOpt.BoardWordOutlineSizePc;

            Pen     xPen = new Pen(xOpt.BoardWordColour, xOpt.BoardWordThickness);
            // Radius of the end caps and offset of the side lines. For example, m_fSize 40 with an
            // outline setting of 50 gives 40*50*0.005 = 10 pixels.
            float   fSizePixels = (float)(m_fSize * iOutlineThickness * 0.005f);

            int iPixelX1 = m_iPX1;
            int iPixelY1 = m_iPY1;
            int iPixelX2 = m_iPX2;
            int iPixelY2 = m_iPY2;

            // Normalising the endpoints means point 1 is always leftmost, or topmost on a vertical
            // segment. The arc angles below rely on this.
            if(iPixelX2 < iPixelX1 ||
                (iPixelX2 == iPixelX1 && iPixelY2 < iPixelY1))
            {
                //Swap, so that PixelX1 < PixelX2, OR ( PixelX1 == PixelX2 && PixelY1 < PixelY2 )
                iPixelX1 = m_iPX2;
                iPixelY1 = m_iPY2;
                iPixelX2 = m_iPX1;
                iPixelY2 = m_iPY1;
            }

            int iToRightX = iPixelX2 - iPixelX1;
            int iToRightY = iPixelY2 - iPixelY1;

            // With X1 <= X2, signX is never negative. signY > 0 means the segment runs down-right
            // in screen coordinates, where y grows downward.
            int signX;
            if(iToRightX == 0)  signX = 0;  else { signX = iToRightX < 0 ? -1 : 1; }
            int signY;
            if(iToRightY == 0)  signY = 0;  else { signY = iToRightY < 0 ? -1 : 1; }

            // The caller's smoothing mode is saved here and restored at the end, so later drawing
            // on the same Graphics is not left antialiased.
            SmoothingMode   xMode = hArgs.Graphics.SmoothingMode;
            hArgs.Graphics.SmoothingMode =  SmoothingMode.AntiAlias;
            // Vertical case: the side lines are offset left and right by the radius. GDI+ arc
            // angles run clockwise from +x, so the arc from 180 through 180 degrees caps the top,
            // and the arc from 0 caps the bottom.
            if(signX == 0)
            {
                hArgs.Graphics.DrawLine(xPen, iPixelX1 + fSizePixels, iPixelY1, iPixelX2 + fSizePixels, iPixelY2 + 1);
                hArgs.Graphics.DrawLine(xPen, iPixelX1 - fSizePixels, iPixelY1, iPixelX2 - fSizePixels, iPixelY2 + 1);

                RectangleF  xRectTL = new RectangleF(iPixelX1 - fSizePixels, iPixelY1 - fSizePixels, 2*fSizePixels, 2*fSizePixels);
                RectangleF  xRectBR = new RectangleF(iPixelX2 - fSizePixels, iPixelY2 - fSizePixels, 2*fSizePixels, 2*fSizePixels);
                hArgs.Graphics.DrawArc(xPen, xRectTL, 180, 180);
                hArgs.Graphics.DrawArc(xPen, xRectBR, 0, 180);
            }
            else if(signY == 0)
            {
                // Same value as fSizePixels. The side lines are offset up and down, and the arcs
                // starting at 90 and 270 cap the left and right ends.
                float   fOffsetY = (float)(m_fSize * iOutlineThickness * 0.005);
                hArgs.Graphics.DrawLine(xPen, iPixelX1, iPixelY1 - fOffsetY, iPixelX2 + 1, iPixelY2 - fOffsetY);
                hArgs.Graphics.DrawLine(xPen, iPixelX1, iPixelY1 + fOffsetY, iPixelX2 + 1, iPixelY2 + fOffsetY);

                RectangleF  xRectTopLeft = new RectangleF(iPixelX1 - fOffsetY, iPixelY1 - fOffsetY, 2*fOffsetY, 2*fOffsetY);
                RectangleF  xRectBotRight = new RectangleF(iPixelX2 - fOffsetY, iPixelY2 - fOffsetY, 2*fOffsetY, 2*fOffsetY);
                hArgs.Graphics.DrawArc(xPen, xRectTopLeft, 90, 180);
                hArgs.Graphics.DrawArc(xPen, xRectBotRight, 270, 180);
            }
            //----------------------
            //Diagonals
            //----------------------
            else if(signY > 0)
            {
                // Down-right diagonal: the radius perpendicular to a 45-degree line becomes equal
                // x and y offsets of radius*sqrt(2)/2, one pair on each side. Dividing back out
                // gives the full radius for the arcs, which start at 135 and 315 so each cap faces
                // away from the other end.
                float fBonusOffset = (float)(m_fSize * iOutlineThickness * 0.005*(m_fRoot2Over2));
                hArgs.Graphics.DrawLine(xPen, iPixelX1 + fBonusOffset, iPixelY1 - fBonusOffset, iPixelX2 + fBonusOffset, iPixelY2 - fBonusOffset);
                hArgs.Graphics.DrawLine(xPen, iPixelX1 - fBonusOffset, iPixelY1 + fBonusOffset, iPixelX2 - fBonusOffset, iPixelY2 + fBonusOffset);

                float fCurveOffset = (float)(fBonusOffset / m_fRoot2Over2);
                RectangleF  xRectTopLeft = new RectangleF(iPixelX1 - fCurveOffset, iPixelY1 - fCurveOffset, 2*fCurveOffset, 2*fCurveOffset);
                RectangleF  xRectBotRight = new RectangleF(iPixelX2 - fCurveOffset, iPixelY2 - fCurveOffset, 2*fCurveOffset, 2*fCurveOffset);
                hArgs.Graphics.DrawArc(xPen, xRectTopLeft, 135, 180);
                hArgs.Graphics.DrawArc(xPen, xRectBotRight, 315, 180);
            }
            else
            {
                // Up-right diagonal: the offsets are mirrored in y, and the caps start at 45 and
                // 225. Both diagonal branches assume a 45-degree segment.
                float fBonusOffset = (float)(m_fSize * iOutlineThickness * 0.005*(m_fRoot2Over2));
                hArgs.Graphics.DrawLine(xPen, iPixelX1 + fBonusOffset, iPixelY1 + fBonusOffset, iPixelX2 + fBonusOffset, iPixelY2 + fBonusOffset);
                hArgs.Graphics.DrawLine(xPen, iPixelX1 - fBonusOffset, iPixelY1 - fBonusOffset, iPixelX2 - fBonusOffset, iPixelY2 - fBonusOffset);

                float fCurveOffset = (float)(fBonusOffset / m_fRoot2Over2);
                RectangleF  xRectTopLeft = new RectangleF(iPixelX1 - fCurveOffset, iPixelY1 - fCurveOffset, 2*fCurveOffset, 2*fCurveOffset);
                RectangleF  xRectBotRight = new RectangleF(iPixelX2 - fCurveOffset, iPixelY2 - fCurveOffset, 2*fCurveOffset, 2*fCurveOffset);
                hArgs.Graphics.DrawArc(xPen, xRectTopLeft, 45, 180);
                hArgs.Graphics.DrawArc(xPen, xRectBotRight, 225, 180);
            }

                hArgs.Graphics.SmoothingMode =  xMode;
        }
        //-------------------------------------------------------------------
        public override void SetPosition(int iX, int iY)
        {
        }
        /// <summary>
        /// SetPosition and SetSize ignore their arguments.
        /// </summary>
        public override void SetSize(int iX, int iY)
        {
        }
        public override Size GetSize()
        {
            // Reports no extent, so layout code that sums GetSize reserves no space for the
            // lozenge.
            Size xOut = new Size(0, 0);
            return(xOut);
        }
#endregion

    }
}
