using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace BrainTrainer
{
    class Tiger_Scrolling_List_Element
    {
        private const int DebugHeader = 128073663;

        #if UNITY
        #else
        [Serializable]
        class SaveData_V0
        {
            public Color m_xFontColour;
            public int m_iFontSizeMin;
            public int m_iFontSizeMax;
            public int m_iImageSizeX;
            public int m_iImageSizeY;
            [MarshalAs(UnmanagedType.U1)] public bool m_bBold;
            public int m_iLastFontSize;
            public int m_iLastTotalSizeX;
            public int m_iLastTotalSizeY;
            public int m_iLastRenderSizeX;
            public int m_iLastRenderSizeY;
        }
        #endif // UNITY

        public Tiger_Scrolling_List_Element(Image hImage, int iImageSizeX, int iImageSizeY)
        {
            m_hString = null;
            m_hFontName = null;
            m_hImage = hImage;
            m_iFontSizeMin = -1;
            m_iFontSizeMax = -1;
            m_iImageSizeX = iImageSizeX;
            m_iImageSizeY = iImageSizeY;

            m_iLastFontSize = -1;
            m_iLastTotalSizeX = -1;
            m_iLastTotalSizeY = -1;
            m_iLastRenderSizeX = -1;
            m_iLastRenderSizeY = -1;
        }
        public Tiger_Scrolling_List_Element(string hString, string hFontName, int iFontSizeMin, int iFontSizeMax, Color xFontColour, [MarshalAs(UnmanagedType.U1)] bool bBold)
        {
            m_hString = hString;
            m_hFontName = hFontName;
            m_xFontColour = xFontColour;
            m_hImage = null;
            m_iFontSizeMin = iFontSizeMin;
            m_iFontSizeMax = iFontSizeMax;
            m_iImageSizeX = -1;
            m_iImageSizeY = -1;
            m_bBold = bBold;

            m_iLastFontSize = -1;
            m_iLastTotalSizeX = -1;
            m_iLastTotalSizeY = -1;
            m_iLastRenderSizeX = -1;
            m_iLastRenderSizeY = -1;
        }
        public Tiger_Scrolling_List_Element()
        {
        }

        #if UNITY
        #else
        [return: MarshalAs(UnmanagedType.U1)] public bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            hWriter.Write((int)0);

            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_bBold = m_bBold;
            hSaveData.m_iFontSizeMax = m_iFontSizeMax;
            hSaveData.m_iFontSizeMin = m_iFontSizeMin;
            hSaveData.m_iImageSizeX = m_iImageSizeX;
            hSaveData.m_iImageSizeY = m_iImageSizeY;
            hSaveData.m_iLastFontSize = m_iLastFontSize;
            hSaveData.m_iLastRenderSizeX = m_iLastRenderSizeX;
            hSaveData.m_iLastRenderSizeY = m_iLastRenderSizeY;
            hSaveData.m_iLastTotalSizeX = m_iLastTotalSizeX;
            hSaveData.m_iLastTotalSizeY = m_iLastTotalSizeY;
            hSaveData.m_xFontColour = m_xFontColour;
            hFormatter.Serialize(hStream, hSaveData);

            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hFontName, hStream, hWriter, hFormatter);
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hImage, hStream, hWriter, hFormatter);
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hString, hStream, hWriter, hFormatter);

            hWriter.Write(DebugHeader);

            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)] public bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = true;
            int iVersion = (int)hReader.ReadInt32();
			switch (iVersion)
			{
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        m_bBold = hSaveData.m_bBold;
                        m_iFontSizeMax = hSaveData.m_iFontSizeMax;
                        m_iFontSizeMin = hSaveData.m_iFontSizeMin;
                        m_iImageSizeX = hSaveData.m_iImageSizeX;
                        m_iImageSizeY = hSaveData.m_iImageSizeY;
                        m_iLastFontSize = hSaveData.m_iLastFontSize;
                        m_iLastRenderSizeX = hSaveData.m_iLastRenderSizeX;
                        m_iLastRenderSizeY = hSaveData.m_iLastRenderSizeY;
                        m_iLastTotalSizeX = hSaveData.m_iLastTotalSizeX;
                        m_iLastTotalSizeY = hSaveData.m_iLastTotalSizeY;
                        m_xFontColour = hSaveData.m_xFontColour;

                        m_hFontName = (string)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
                        m_hImage = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
                        m_hString = (string)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
                    }
                    break;
                default:
                    bSuccess = false; // Unrecognised version!
                    break;
            }

            int iSaveDebugHeader = hReader.ReadInt32();
            if (iSaveDebugHeader != DebugHeader)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
        #endif // UNITY

        public void SizeItems(Graphics hGraphics, Rectangle xBoundingRect)
        {
            int iBoundSizeX = xBoundingRect.Width;
            int iBoundSizeY = xBoundingRect.Height;

            if (iBoundSizeX != m_iLastTotalSizeX ||
                iBoundSizeY != m_iLastTotalSizeY)
            {
                m_iLastTotalSizeX = iBoundSizeX;
                m_iLastTotalSizeY = iBoundSizeY;

                if (m_hString != null)
                {
                    m_iLastFontSize = Interface_Element_Text.GetFontSizeToFitBounds(m_hString, m_hFontName, xBoundingRect.Width, xBoundingRect.Height, m_iFontSizeMax, m_iFontSizeMin, true, hGraphics, m_bBold);
                }
                else
                {
                    int iLimitedBoundSizeX = (iBoundSizeX > m_iImageSizeX) ? m_iImageSizeX : iBoundSizeX;
                    int iLimitedBoundSizeY = (iBoundSizeY > m_iImageSizeY) ? m_iImageSizeY : iBoundSizeY;

                    int iScaleToMatchX = (m_iImageSizeX * iLimitedBoundSizeY) / m_iImageSizeY;
                    int iScaleToMatchY = (m_iImageSizeY * iLimitedBoundSizeX) / m_iImageSizeX;

                    m_iLastRenderSizeX  = (iLimitedBoundSizeX < iScaleToMatchX) ? iLimitedBoundSizeX : iScaleToMatchX;
                    m_iLastRenderSizeY = (iLimitedBoundSizeY < iScaleToMatchY) ? iLimitedBoundSizeY : iScaleToMatchY;
                }
            }
        }

        public void Render(Graphics hGraphics, int iPosX, int iPosY, int iFontSize)
        {
            if (m_hString != null)
            {
                Font hFont;
                FontStyle eStyle;
                var ePreviousMode = hGraphics.TextRenderingHint;
                // Undo anti-aliasing at the smaller sizes, to make the text more readable
                System.Drawing.Text.TextRenderingHint eRenderModeSwitch = 
                    (iFontSize < 80) ? 
                        System.Drawing.Text.TextRenderingHint.ClearTypeGridFit :
                        System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                hGraphics.TextRenderingHint = eRenderModeSwitch;
                // Fonts can be bold
                eStyle = (m_bBold) ? FontStyle.Bold : FontStyle.Regular; 
                hFont = new Font(m_hFontName, iFontSize, eStyle, GraphicsUnit.Pixel);
                hGraphics.DrawString(m_hString, hFont, new SolidBrush(m_xFontColour), iPosX, iPosY, StringFormat.GenericTypographic);
                hGraphics.TextRenderingHint = ePreviousMode;
            }
        }
        public void Render(Graphics hGraphics, Rectangle xBoundingRect, uint uAlign)
        {
            int iBoundSizeX = xBoundingRect.Width;
            int iBoundSizeY = xBoundingRect.Height;

            if (m_hString != null)
            {
                Size hTextSize = Interface_Element_Text.MeasureSpaceExact(m_hString, m_hFontName, m_iLastFontSize, hGraphics, m_bBold);
                m_iLastRenderSizeX = hTextSize.Width;
                m_iLastRenderSizeY = hTextSize.Height;
            }

            int iRenderX;
			if ((uAlign & (uint)TIGER_ALIGN.MIN_X) > 0)
			{
				iRenderX = xBoundingRect.Left;
			}
			else if ((uAlign & (uint)TIGER_ALIGN.CENTER_X) > 0)
			{
				iRenderX = xBoundingRect.Left + ((iBoundSizeX - m_iLastRenderSizeX) / 2);
			}
			else
			{
				iRenderX = xBoundingRect.Right - m_iLastRenderSizeX;
			}

			int iRenderY;
			if ((uAlign & (uint)TIGER_ALIGN.MIN_Y) > 0)
			{
				iRenderY = xBoundingRect.Top;
			}
			else if ((uAlign & (uint)TIGER_ALIGN.CENTER_Y) > 0)
			{
				iRenderY = xBoundingRect.Top + ((iBoundSizeY - m_iLastRenderSizeY) / 2);
			}
			else
			{
				iRenderY = xBoundingRect.Bottom - m_iLastRenderSizeY;
			}

			if (m_hString != null)
            {
                Font hFont;
                FontStyle eStyle;
                var ePreviousMode = hGraphics.TextRenderingHint;
                // Undo anti-aliasing at the smaller sizes, to make the text more readable
                System.Drawing.Text.TextRenderingHint eRenderModeSwitch =
                    (m_iLastFontSize < 80) ?
                        System.Drawing.Text.TextRenderingHint.ClearTypeGridFit :
                        System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                hGraphics.TextRenderingHint = eRenderModeSwitch;
                // Fonts can be bold
                eStyle = (m_bBold) ? FontStyle.Bold : FontStyle.Regular;
                hFont = new Font(m_hFontName, m_iLastFontSize, eStyle, GraphicsUnit.Pixel);
                hGraphics.DrawString(m_hString, hFont, new SolidBrush(m_xFontColour), iRenderX, iRenderY, StringFormat.GenericTypographic);
                hGraphics.TextRenderingHint = ePreviousMode;
            }
            else
            {
                hGraphics.DrawImage(m_hImage, iRenderX, iRenderY, m_iLastRenderSizeX, m_iLastRenderSizeY);
            }
        }

        public Size CalculateSize(Graphics hGraphics, int iFontSize)
        {
            if (m_hString != null)
            {
                return Interface_Element_Text.MeasureSpace(m_hString, m_hFontName, iFontSize, hGraphics, m_bBold);
            }
            else
            {
                return new Size(0, 0);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)] public bool IsText()
        {
            return m_hString != null;
        }

        public int LastFontSize  { get { return m_iLastFontSize; } set { m_iLastFontSize = value; } }
        public int LastRenderSizeX { get { return m_iLastRenderSizeX; } set { m_iLastRenderSizeX = value; } }
        public int LastRenderSizeY { get { return m_iLastRenderSizeY; } set { m_iLastRenderSizeY = value; } }
        public int FontSizeMax { get { return m_iFontSizeMax; } }
        public int FontSizeMin { get { return m_iFontSizeMin; } }

        protected string m_hString;
        protected string m_hFontName;
        protected Color m_xFontColour;
        protected Image m_hImage;
        protected int m_iFontSizeMin;
        protected int m_iFontSizeMax;
        protected int m_iImageSizeX;
        protected int m_iImageSizeY;
        [MarshalAs(UnmanagedType.U1)] protected bool m_bBold;

        protected int m_iLastFontSize;
        protected int m_iLastTotalSizeX;
        protected int m_iLastTotalSizeY;
        protected int m_iLastRenderSizeX;
        protected int m_iLastRenderSizeY;
    }
}
