using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;

namespace BrainTrainer
{
    class Interface_Element_Scrolling_List : Interface_Element_Box
    {
        private const int DebugHeader = 313462206;

        #if UNITY
        #else
        [Serializable]
        class SaveData_V0
        {
            public int m_iNumList;
            public int m_iScrollMin;
            public int m_iScrollMax;
            public int m_iScrollPos;
            public int m_iScrollSize;
            public int m_iPercentMarginX;
            public int m_iPercentMarginY;
            [MarshalAs(UnmanagedType.U1)] public bool m_bRenderBackground;

            public uint m_uAlign;
        }
        #endif // UNITY

        public Interface_Element_Scrolling_List(int iPosX, int iPosY, int iSizeX, int iSizeY, TIGER_SURROUND_STYLE eStyle, Color xBackColour,
            int iScrollSize, int iScrollMin, int iScrollMax, int iPercentMarginX, int iPercentMarginY, 
            [MarshalAs(UnmanagedType.U1)] bool bRenderBackground, uint uAlign) :
            base (iPosX, iPosY, iSizeX, iSizeY, eStyle, xBackColour)
        {
            m_iScrollMin = iScrollMin;
            m_iScrollMax = iScrollMax;
            m_iScrollPos = iScrollMin;
            m_iScrollSize = iScrollSize;
            m_iPercentMarginX = iPercentMarginX;
            m_iPercentMarginY = iPercentMarginY;
            m_bRenderBackground = bRenderBackground;
            m_uAlign = uAlign;

            m_hList = new List<Tiger_Scrolling_List_Element>(16);
        }
        public Interface_Element_Scrolling_List()
        {
        }

        #if UNITY
        #else
        [return: MarshalAs(UnmanagedType.U1)] public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSuccess = base.SaveToStream(hStream, hWriter, hFormatter);

            hWriter.Write((int)0);

            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_bRenderBackground = m_bRenderBackground;
            hSaveData.m_iNumList = (m_hList != null) ? m_hList.Count : -1;
            hSaveData.m_iPercentMarginX = m_iPercentMarginX;
            hSaveData.m_iPercentMarginY = m_iPercentMarginY;
            hSaveData.m_iScrollMax = m_iScrollMax;
            hSaveData.m_iScrollMin = m_iScrollMin;
            hSaveData.m_iScrollPos = m_iScrollPos;
            hSaveData.m_iScrollSize = m_iScrollSize;
            hSaveData.m_uAlign = m_uAlign;
            hFormatter.Serialize(hStream, hSaveData);

            if (m_hList != null)
            {
                for (int i = 0; i < m_hList.Count; ++i)
                {
                    if (!m_hList[i].SaveToStream(hStream, hWriter, hFormatter))
                    {
                        bSuccess = false;
                    }
                }
            }

            hWriter.Write(DebugHeader);

            return bSuccess;
        }
        [return: MarshalAs(UnmanagedType.U1)] public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bSuccess = base.LoadFromStream(hInterface, hStream, hReader, hFormatter);
            int iVersion = (int)hReader.ReadInt32();
			switch (iVersion)
			{
                case 0:
                    {
                        SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                        m_bRenderBackground = hSaveData.m_bRenderBackground;
                        m_iPercentMarginX = hSaveData.m_iPercentMarginX;
                        m_iPercentMarginY = hSaveData.m_iPercentMarginY;
                        m_iScrollMax = hSaveData.m_iScrollMax;
                        m_iScrollMin = hSaveData.m_iScrollMin;
                        m_iScrollPos = hSaveData.m_iScrollPos;
                        m_iScrollSize = hSaveData.m_iScrollSize;
                        m_uAlign = hSaveData.m_uAlign;
                        m_hList = null;
                        if (hSaveData.m_iNumList >= 0)
                        {
                            m_hList = new List<Tiger_Scrolling_List_Element>(hSaveData.m_iNumList);
                            for (int i = 0; i < hSaveData.m_iNumList; ++i)
                            {
                                Tiger_Scrolling_List_Element hElement = new Tiger_Scrolling_List_Element();
                                if (hElement.LoadFromStream(hInterface, hStream, hReader, hFormatter))
                                {
                                    m_hList.Add(hElement);
                                }
                                else
								{
                                    bSuccess = false;
								}

                            }
                        }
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

        #if UNITY
        #else
        public override void Render(PaintEventArgs hArgs)
        {
            if (m_bRenderBackground)
            {
                base.Render(hArgs);
            }

            int iExportableMargin = GetMargin();
            int iBoundSizeX = m_iSizeX - (iExportableMargin * 2);
            int iBoundSizeY = m_iSizeY - (iExportableMargin * 2);
            int iBoundItemSizeY = (iBoundSizeY / m_iScrollSize);
            int iBoundItemSizeX = (m_iPercentMarginX * iBoundSizeX) / 100;
            int iBoundItemSizeY2 = (m_iPercentMarginY * iBoundItemSizeY) / 100;

            int iContentStartY = m_iPosY + iExportableMargin + ((iBoundItemSizeY - iBoundItemSizeY2) / 2);
            int iContentStartX = m_iPosX + iExportableMargin + ((iBoundSizeX - iBoundItemSizeX) / 2);

            int iSmallestFontSize = 100000;
            int iSmallestImageX = 100000;
            int iSmallestImageY = 100000;
            for (int i = 0; i < m_hList.Count; ++i)
            {
                Rectangle xRectangle = new Rectangle(0, 0, iBoundItemSizeX, iBoundItemSizeY2);
                m_hList[i].SizeItems(hArgs.Graphics, xRectangle);
                if (m_hList[i].IsText())
                {
                    if (m_hList[i].LastFontSize < iSmallestFontSize)
					{
						iSmallestFontSize = m_hList[i].LastFontSize;
					}
                }
                else
                {
                    if (m_hList[i].LastRenderSizeX < iSmallestImageX)
					{
						iSmallestImageX = m_hList[i].LastRenderSizeX;
					}
					if (m_hList[i].LastRenderSizeY < iSmallestImageY)
					{
						iSmallestImageY = m_hList[i].LastRenderSizeY;
					}
                }
            }
            for (int i = 0; i < m_hList.Count; ++i)
			{
				if (m_hList[i].IsText())
				{
					m_hList[i].LastFontSize = iSmallestFontSize;
				}
				else
				{
					m_hList[i].LastRenderSizeX = iSmallestImageX;
					m_hList[i].LastRenderSizeY = iSmallestImageY;
				}
            }

            for (int i = m_iScrollPos, j=0; i < (m_iScrollPos + m_iScrollSize) && i < (m_iScrollMax + m_iScrollSize); ++i, ++j)
            {
                if (i >= 0 && i < m_hList.Count)
                {
                    Rectangle xRectangle = new Rectangle(iContentStartX, iContentStartY + (j * iBoundItemSizeY), iBoundItemSizeX, iBoundItemSizeY2);
                    m_hList[i].Render(hArgs.Graphics, xRectangle, m_uAlign);
                }
            }
        }
        #endif // UNITY

        public void AutoSetScrollSize(Graphics hGraphics)
        {
            int iLastFontSizeMin = -1;
            for (int i = 1; i < 100; ++i)
            {
                int iExportableMargin = GetMargin();
                int iBoundSizeX = m_iSizeX - (iExportableMargin * 2);
                int iBoundSizeY = m_iSizeY - (iExportableMargin * 2);
                int iBoundItemSizeY = (iBoundSizeY / i);
                int iBoundItemSizeX = (m_iPercentMarginX * iBoundSizeX) / 100;
                int iBoundItemSizeY2 = (m_iPercentMarginY * iBoundItemSizeY) / 100;

                int iSmallestFontSize = 100000;
                int iSmallestImageX = 100000;
                int iSmallestImageY = 100000;
                for (int j = 0; j < m_hList.Count; ++j)
                {
                    Rectangle xRectangle = new Rectangle(0, 0, iBoundItemSizeX, iBoundItemSizeY2);
                    m_hList[j].SizeItems(hGraphics, xRectangle);
                    if (m_hList[j].IsText())
                    {
                        if (m_hList[j].LastFontSize < iSmallestFontSize)
                        {
                            iSmallestFontSize = m_hList[j].LastFontSize;
                        }
                    }
                    else
                    {
                        if (m_hList[j].LastRenderSizeX < iSmallestImageX)
                        {
                            iSmallestImageX = m_hList[j].LastRenderSizeX;
                        }
                        if (m_hList[j].LastRenderSizeY < iSmallestImageY)
                        {
                            iSmallestImageY = m_hList[j].LastRenderSizeY;
                        }
                    }
                }
                if (iSmallestFontSize != iLastFontSizeMin)
				{
                    if (i != 1)
					{
                        m_iScrollSize = i;
                        break;
					}
                    else
					{
                        iLastFontSizeMin = iSmallestFontSize;
					}
				}
            }

            m_iScrollPos = -m_iScrollSize;
            m_iScrollMax = m_hList.Count - m_iScrollSize;
            m_iScrollMin = -m_iScrollSize;
        }

        public void AddText(string hString, string hFontName, int iFontSizeMin, int iFontSizeMax, Color xFontColour)
        {
            m_hList.Add(new Tiger_Scrolling_List_Element(hString, hFontName, iFontSizeMin, iFontSizeMax, xFontColour, false));
            ++m_iScrollMax;
        }
        public void AddImage(Image hImage, int iImageSizeX, int iImageSizeY)
        {
            m_hList.Add(new Tiger_Scrolling_List_Element(hImage, iImageSizeX, iImageSizeY));
            ++m_iScrollMax;
        }
        public void ScrollDown()
        {
            if (m_iScrollPos < m_iScrollMax)
            {
                ++m_iScrollPos;
            }
        }
        public void ScrollUp()
        {
            if (m_iScrollPos > m_iScrollMin)
            {
                --m_iScrollPos;
            }
        }

        public int ScrollMin { set { m_iScrollMin = value; } get { return m_iScrollMin; } }
        public int ScrollMax { set { m_iScrollMax = value; } get { return m_iScrollMax; } }
        public int ScrollPos { set { m_iScrollPos = value; } get { return m_iScrollPos; } }
        public int ScrollSize { set { m_iScrollSize = value; } get { return m_iScrollSize; } }

        protected int m_iScrollMin;
        protected int m_iScrollMax;
        protected int m_iScrollPos;
        protected int m_iScrollSize;
        protected int m_iPercentMarginX;
        protected int m_iPercentMarginY;
        [MarshalAs(UnmanagedType.U1)] protected bool m_bRenderBackground;

        protected uint m_uAlign;

        protected List<Tiger_Scrolling_List_Element> m_hList;
    }
}
