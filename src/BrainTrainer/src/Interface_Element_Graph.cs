/*
 * Draws a line graph of integer data series inside a framed box, with a heading, axis captions,
 * auto-scaled numeric or time grid labels and optional smoothed trendlines. SetData stores the
 * series, finds the largest value, picks a grid spacing that gives at most eight intervals and
 * precomputes trend points. SetLabels stores the captions, and Render lays out every part from
 * measured text sizes and scales each series onto the grid. Colours, fonts and thicknesses come
 * from the layout options at construction, and the save/load pair writes and reads them along with
 * the data. SetData must run before Render, which iterates the series array and divides by the
 * grid spacing that SetData sets.
 */
namespace BrainTrainer
{
	using System;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Windows.Forms;
	using System.IO;
	using System.Runtime.Serialization;

	/// <summary>
	/// Extends the box element: Render draws the background image first, then the base box, then
	/// the graph on top.
	/// </summary>
	internal class Interface_Element_Graph : Interface_Element_Box
	{
		#region Interface Methods

		/// <summary>
		/// Leaves every field at its default, so state has to come from LoadFromStream or from
		/// SetData and SetLabels before Render can draw anything.
		/// </summary>
		public Interface_Element_Graph()
		{			
			
		}

		// Colours, thicknesses and font from the layout options; hBackground is drawn inside the surround
		public Interface_Element_Graph(int iPosX, int iPosY, int iSizeX, int iSizeY, TIGER_SURROUND_STYLE eStyle, Color xBackColour, Image hBackground, int iFontSize, int iLabelFontSize, int iAxisMargin)
			: base(iPosX, iPosY, iSizeX, iSizeY, eStyle, xBackColour)
		{
			// The layout options supply the palettes, thicknesses and label font; a null result
			// aborts construction with an exception instead of leaving the graph half set up.
			Tiger_Layout_Options hOptions = Game_Data_System.GetLayoutOptions();
			if (hOptions == null)
			{
				throw new Tiger_Generic_Exception("Layout options invalid");
			}

			// Bounds are kept here as well as in the base box so that Render can inset them by the
			// margin and so that they survive save/load.
			m_xBounds = new Rectangle(iPosX, iPosY, iSizeX, iSizeY);
			m_hBackground = hBackground;
			m_haxDataColours = hOptions.GraphDataColours;
			m_haxTrendlineColours = hOptions.GraphTrendColours;
			m_xGraphBackCol = hOptions.GraphTransCol;
			m_hLabelFont = hOptions.LabelFontName;
			m_xLabelCol = hOptions.BoardFontColour;
			m_iFontSize = iFontSize;
			m_iLabelFontSize = iLabelFontSize;
			m_iAxisMargin = iAxisMargin;
			// Auto grid starts on; it makes Render build, measure and draw the numbered grid
			// lines.
			m_bAutoGrid = true;
			m_iAxisThickness = hOptions.GraphAxisThickness;
			m_iGridThickness = hOptions.GraphGridThickness;
			m_iDataThickness = hOptions.GraphLineThickness;
			m_xAxisCol = hOptions.GraphAxisCol;
			m_xGridCol = hOptions.GraphGridCol;
		}
		#endregion

        #region Save/Load State

        /// <summary>
        /// Snapshot of every graph field as one serialisable record; a field added here needs
        /// matching copies in both SaveToStream and LoadFromStream.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public Rectangle m_xBounds;
            public String m_hHeading;
            public String m_hYAxis;
            public String m_hXAxis;
            public int[][] m_haaiDataSeries;
            public int[][] m_haaiTrendPoints;
            public int[][] m_haaiTrendPointsX;
            public Color[] m_haxDataColours;
            public Color[] m_haxTrendlineColours;
            public String[] m_haxDataLabels;
            public Color m_xGraphBackCol;
            public String m_hLabelFont;
            public Color m_xLabelCol;
            public int m_iFontSize;
            public int m_iLabelFontSize;
            public int m_iAxisMargin;
            public bool m_bAutoGrid;
            public int m_iAxisThickness;
            public int m_iGridThickness;
            public int m_iDataThickness;
            public Color m_xAxisCol;
            public Color m_xGridCol;
            public bool m_bTrendline;
            public bool m_bTimeData;
            public int m_iMaxData;
            public int m_iGridSpacing;

            public SaveData_V0()
            {
            }
        }

		/// <summary>
		/// Stream layout is base element state, an int version, the serialised SaveData_V0, the
		/// background image handle and then a fixed int marker; LoadFromStream must consume them in
		/// exactly this order.
		/// </summary>
		public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, IFormatter hFormatter)
		{		
			bool bRet=base.SaveToStream(hStream,hWriter,hFormatter);		

			// Save version
			const int VERSION = 0;		
			// The version lets LoadFromStream choose how to read the record that follows it.
			hWriter.Write((int)VERSION);

			// Save latest version			
			{
				SaveData_V0 hData=new SaveData_V0();

				hData.m_bAutoGrid=m_bAutoGrid;
				hData.m_bTimeData=m_bTimeData;
				hData.m_bTrendline=m_bTrendline;				
				hData.m_haaiDataSeries=m_haaiDataSeries;
				hData.m_haaiTrendPoints=m_haaiTrendPoints;
				hData.m_haaiTrendPointsX=m_haaiTrendPointsX;
				hData.m_haxDataColours=m_haxDataColours;
				hData.m_haxDataLabels=m_haxDataLabels;
				hData.m_haxTrendlineColours=m_haxTrendlineColours;
				hData.m_hHeading=m_hHeading;				
				hData.m_hLabelFont=m_hLabelFont;
				hData.m_hXAxis=m_hXAxis;				
				hData.m_hYAxis=m_hYAxis;
				hData.m_iAxisMargin=m_iAxisMargin;
				hData.m_iAxisThickness=m_iAxisThickness;
				hData.m_iDataThickness=m_iDataThickness;
				hData.m_iFontSize=m_iFontSize;				
				hData.m_iGridSpacing=m_iGridSpacing;
				hData.m_iGridThickness=m_iGridThickness;
				hData.m_iLabelFontSize=m_iLabelFontSize;			
				hData.m_iMaxData=m_iMaxData;
                hData.m_xAxisCol = m_xAxisCol;
                hData.m_xBounds = m_xBounds;
                hData.m_xGraphBackCol = m_xGraphBackCol;
                hData.m_xGridCol = m_xGridCol;
                hData.m_xLabelCol = m_xLabelCol;                

				// Serialise
				hFormatter.Serialize(hStream,hData);
			}

			// Save background
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground,hStream,hWriter,hFormatter);

			// Mark post of state - for error checking
			const int MARK = 0x040ea0e6; // 67831910
			// The marker is written last so that the loader can check it has consumed exactly what
			// was written; the same constant appears in LoadFromStream.
			hWriter.Write(MARK);

			// The result reflects only the base save; writing the graph's own data never changes
			// it.
			return(bRet);
		}

		public override bool LoadFromStream(Tiger_Interface hInterface, System.IO.Stream hStream, System.IO.BinaryReader hReader, IFormatter hFormatter)
		{
			bool bRet=base.LoadFromStream(hInterface,hStream,hReader,hFormatter);		

			// Read version
			int iVersion=hReader.ReadInt32();
			// Only version 0 is understood; any other value makes the method report false.
			switch(iVersion)
			{
				case 0:
				{
					// Deserialise
					SaveData_V0 hData=(SaveData_V0)hFormatter.Deserialize(hStream);
					
					// Set post-serialisation state..
					m_bAutoGrid=hData.m_bAutoGrid;				
					m_bTimeData=hData.m_bTimeData;
					m_bTrendline=hData.m_bTrendline;				
					m_haaiDataSeries=hData.m_haaiDataSeries;				
					m_haaiTrendPoints=hData.m_haaiTrendPoints;
					m_haaiTrendPointsX=hData.m_haaiTrendPointsX;
					m_haxDataColours=hData.m_haxDataColours;				
					m_haxDataLabels=hData.m_haxDataLabels;				
					m_haxTrendlineColours=hData.m_haxTrendlineColours;
					m_hHeading=hData.m_hHeading;				
					m_hLabelFont=hData.m_hLabelFont;				
					m_hXAxis=hData.m_hXAxis;				
					m_hYAxis=hData.m_hYAxis;				
					m_iAxisMargin=hData.m_iAxisMargin;				
					m_iAxisThickness=hData.m_iAxisThickness;				
					m_iDataThickness=hData.m_iDataThickness;				
					m_iFontSize=hData.m_iFontSize;				
					m_iGridSpacing=hData.m_iGridSpacing;
					m_iGridThickness=hData.m_iGridThickness;
					m_iLabelFontSize=hData.m_iLabelFontSize;									
					m_iMaxData=hData.m_iMaxData;

                    m_xAxisCol=hData.m_xAxisCol;
                    m_xBounds=hData.m_xBounds;
                    m_xGraphBackCol=hData.m_xGraphBackCol;
                    m_xGridCol=hData.m_xGridCol;
                    m_xLabelCol=hData.m_xLabelCol;

					// Load background
					m_hBackground=(Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream,hReader,hFormatter);
					break;
				}				
				default:
				{
					// Unsupported version!
					bRet=false;
					break;
				}
			};

			const int MARK=0x040ea0e6; // 67831910			
			// Reads the trailing marker; a mismatch means the reader is out of step, and false is
			// returned whatever happened earlier.
			if(MARK!=hReader.ReadInt32())
			{
				return(false);
			}
			return(bRet);
		}
		#endregion

		#region Graph Methods

        protected Rectangle m_xBounds;

		protected Image m_hBackground;
		protected String m_hHeading;
		protected String m_hYAxis;
		protected String m_hXAxis;
		/// <summary>
		/// One int array per series; a null entry is skipped by the max search, the trendline pass
		/// and drawing.
		/// </summary>
		protected int[][] m_haaiDataSeries;
		/// <summary>
		/// Smoothed y values per series, null where the series has two or fewer samples.
		/// </summary>
		protected int[][] m_haaiTrendPoints;
		/// <summary>
		/// Data index of each trend point, so trend points share the x scale of the samples.
		/// </summary>
		protected int[][] m_haaiTrendPointsX;
		/// <summary>
		/// Indexed by series number modulo its length, so a short palette repeats.
		/// </summary>
		protected Color[] m_haxDataColours;
		protected Color[] m_haxTrendlineColours;
		protected String[] m_haxDataLabels;
        protected Color m_xGraphBackCol;
        
        protected String m_hLabelFont;
        protected Color m_xLabelCol;
        protected int m_iFontSize;
        protected int m_iLabelFontSize;
        protected int m_iAxisMargin;

        protected bool m_bAutoGrid;
        protected int m_iAxisThickness;
        protected int m_iGridThickness;
        protected int m_iDataThickness;
        protected Color m_xAxisCol;
        protected Color m_xGridCol;
        protected bool m_bTrendline;
        protected bool m_bTimeData;
        
        /// <summary>
        /// Largest value over all series, set by SetData and rounded up to the grid in Render.
        /// </summary>
        protected int m_iMaxData;
        /// <summary>
        /// Data units per grid interval, chosen by SetData; Render divides by it.
        /// </summary>
        protected int m_iGridSpacing;

		/// <summary>
		/// Stores the series and flags, then derives the maximum, the grid spacing and the trend
		/// points in that order, because the spacing depends on the maximum.
		/// </summary>
		public void SetData(int[][] haaiDataSeries, String[] haxDataLabels, bool bTrendline, bool bTimeData )
		{
            m_bTimeData = bTimeData;
			m_bTrendline=bTrendline;			
			m_haaiDataSeries=haaiDataSeries;						
			m_haxDataLabels=haxDataLabels;						

			// Find max value
			int iMax =- 1;
			for(int iSeries = 0; iSeries < m_haaiDataSeries.Length; ++iSeries)
			{								
				if(m_haaiDataSeries[iSeries] != null)
				{
					for(int iData=0;iData<m_haaiDataSeries[iSeries].Length;++iData)
					{
						if(m_haaiDataSeries[iSeries][iData]>iMax)
						{
							iMax=m_haaiDataSeries[iSeries][iData];
						}
					}
				}
			}
			// The search starts at -1, so when no sample exceeds -1 (for example when every series
			// is null or empty) m_iMaxData keeps its previous value.
			if(iMax != -1)
			{
				m_iMaxData=iMax;
			}

			// Find max grid spacing
			const int STEP=8;
			int iStep=1;
			int[] iaSteps={1,2,5,10,15,30};
            const int iStep2 = 10;
            int[] iaSteps2 = { 1, 2, 5 };
            int[] iaSteps3;
            // The spacing is the first candidate, in increasing order, whose eight intervals reach
            // the maximum; if no candidate fits, it stays -1.
            m_iGridSpacing = -1;
            if (bTimeData)
            {
                iaSteps3 = iaSteps;
                // For time data there are four rounds of the multipliers 1, 2, 5, 10, 15 and 30,
                // with the step growing 1, 60, 3600, 216000. For example, a maximum of 100 gives
                // 15×8=120 ≥ 100, so the spacing is 15 seconds. A maximum of 1000 fails all six
                // seconds candidates, since 30×8=240; in the next round 60 and 120 give 480 and
                // 960, which also fail, and 300×8=2400 fits.
                int iUpper1 = 4;
                int iUpper2 = 60;
                iStep = 1;
                for (int iJ = 0; iJ < iUpper1; ++iJ)
                {
                    int iMaxSpacing = -1;
                    for (int iC = 0; iC < iaSteps3.Length; ++iC)
                    {
                        int iSpace = iStep * iaSteps3[iC];
                        if (iSpace * STEP >= m_iMaxData)
                        {
                            iMaxSpacing = iSpace;
                            break;
                        }
                    }
                    if (iMaxSpacing != -1)
                    {
                        m_iGridSpacing = iMaxSpacing;
                        break;
                    }
                    iStep *= iUpper2;
                }
            }
            else
            {
                iaSteps3 = iaSteps2;
                // For plain numbers there are eight rounds of 1, 2 and 5 times a power of ten from
                // 1 up to 10^7. For example, a maximum of 37 tries 8, then 16, then 40 ≥ 37, so
                // the spacing is 5; a maximum of 0 gives a spacing of 1.
                int iUpper1 = 8;
                int iUpper2 = iStep2;
                iStep = 1;
                for (int iJ = 0; iJ < iUpper1; ++iJ)
                {
                    int iMaxSpacing = -1;
                    for (int iC = 0; iC < iaSteps3.Length; ++iC)
                    {
                        int iSpace = iStep * iaSteps3[iC];
                        if (iSpace * STEP >= m_iMaxData)
                        {
                            iMaxSpacing = iSpace;
                            break;
                        }
                    }
                    if (iMaxSpacing != -1)
                    {
                        m_iGridSpacing = iMaxSpacing;
                        break;
                    }
                    iStep *= iUpper2;
                }
            }
			// For each series with more than two samples, weighted averages are taken at up to
			// three evenly spaced indices, plus the last index when the spacing does not land on
			// it.
			if(m_bTrendline)
			{
				m_haaiTrendPoints=new int[m_haaiDataSeries.Length][];
                m_haaiTrendPointsX = new int[m_haaiDataSeries.Length][];
				for(int iSeries = 0; iSeries < m_haaiDataSeries.Length; ++iSeries)
				{
					if(m_haaiDataSeries[iSeries] == null || m_haaiDataSeries[iSeries].Length <= 2)
					{
						m_haaiTrendPoints[iSeries]=null;
						continue;
					}

					int iSmoothing=4;
					int iDataPoints=m_haaiDataSeries[iSeries].Length;
					// The first guess is one trend point every four samples. Fewer than five
					// samples gives a length of 1, which is forced to 2 with the spacing stretched
					// to the whole range: for n=4 the spacing becomes 3 and the points are 0 and
					// 3.
					int iTrendLength = (iDataPoints - 1) / iSmoothing + 1;
					if(iTrendLength<2)
					{
						iTrendLength=2;
						iSmoothing = (iDataPoints - 1) / (iTrendLength - 1);
					}
					// Longer series are capped at three spaced points: for n=13 the spacing is
					// 12/3+1=5 and the length 12/5+1=3, giving points 0, 5 and 10.
					if(iTrendLength>3)
					{
						iSmoothing=((iDataPoints-1)/3)+1;
						iTrendLength=(iDataPoints-1)/iSmoothing+1;
					}

					int iAdd=0;
					// An extra slot is reserved when the last index is not a multiple of the
					// spacing. For n=13, 12%5=2 adds index 12, making four points; for n=9 the
					// spacing is 4, 8%4=0, and the points are just 0, 4 and 8.
					if(((iDataPoints-1)%iSmoothing)!=0)
					{
						iAdd=1;
					}
				
					m_haaiTrendPoints[iSeries]=new int[iTrendLength+iAdd];					
                    m_haaiTrendPointsX[iSeries] = new int[iTrendLength + iAdd];					
					// The window reaches one spacing on each side of a trend point, so
					// neighbouring windows overlap; the guard keeps the spacing from being zero.
					int iOverlap=iSmoothing;
					if(iOverlap==0)
					{
						iOverlap=1;
					}
					int iWinLength=iOverlap*2+1;

					// Precalculate falloff array
					double[] dWeights=new double[iWinLength];
					// Weights fall from 1 at the centre to 0 at the window edges as cos² of
					// distance/overlap: with an overlap of 4, distances 0 to 4 give 1, 0.854, 0.5,
					// 0.146 and 0.
					for(int iI=0;iI<iWinLength;++iI)
					{
						double dX;
						double dW;

						if(iI<=iOverlap)
						{
							dX=((double)iOverlap-(double)iI)/(double)iOverlap;
						}
						else
						{
							dX=((double)iI-(double)iOverlap)/(double)iOverlap;
						}

						if(dX>1.0)
						{
							dX=1.0;
						}

                        dW = Math.Cos(Math.PI * dX / 2);

						dW=dW*dW;
						dWeights[iI]=dW;
					}
				
					// Calculate average points
					int iX=0;
					// Centres run 0, overlap, 2×overlap and so on until the planned count is
					// reached. Samples outside the series are skipped and the sum is divided by
					// the weights actually used, so end points are not pulled toward zero; results
					// are truncated to int.
					for(int iTrendPoint=0;(iTrendPoint<(iDataPoints))&&(iX<iTrendLength);iTrendPoint+=iOverlap)
					{
						double dAverage=0;
						double dTotal=0.0;
						for(int iAvPoint=-iOverlap;iAvPoint<=iOverlap;++iAvPoint)
						{
							int iActualPoint=iTrendPoint+iAvPoint;
							if(iActualPoint<0 || iActualPoint>=iDataPoints)
							{
								continue;
							}							
							dTotal+=dWeights[iAvPoint+iOverlap];
							dAverage+=(double)m_haaiDataSeries[iSeries][iActualPoint]*(dWeights[iAvPoint+iOverlap]);
						}
						m_haaiTrendPoints[iSeries][iX]=(int)(dAverage/dTotal);
						m_haaiTrendPointsX[iSeries][iX]=iTrendPoint;
						++iX;
					}

					// Last point - must add a point at end if average doesnt happen to coincide with last point
					if(iAdd!=0)
					{	
						// The same weighted average, centred on the final sample, whose right half
						// falls outside the series and is skipped.
						int iTrendPoint=iDataPoints-1;
						double dAverage=0;
						double dTotal=0;
						for(int iAvPoint=-iOverlap;iAvPoint<=iOverlap;++iAvPoint)
						{
							int iActualPoint=iTrendPoint+iAvPoint;
							if(iActualPoint<0 || iActualPoint>=iDataPoints)
							{
								continue;
							}							
							dTotal+=dWeights[iAvPoint+iOverlap];
							dAverage+=(double)m_haaiDataSeries[iSeries][iActualPoint]*(dWeights[iAvPoint+iOverlap]);							
						}
						
						m_haaiTrendPoints[iSeries][iX]=(int)(dAverage/dTotal);
						m_haaiTrendPointsX[iSeries][iX]=iTrendPoint;
						++iX;
					}				
				}
			}
		}

		/// <summary>
		/// Stores the heading and axis captions; a null caption is not drawn and gets no space in
		/// Render's layout.
		/// </summary>
		public void SetLabels(String hHeading, String hYAxis, String hXAxis)
		{
			m_hHeading=hHeading;
			m_hYAxis=hYAxis;
			m_hXAxis=hXAxis;
		}

		/// <summary>
		/// Draws the background image, then the base box, then the layout from text measurements,
		/// the graph fill, the captions, the arrowed axes, the numbered grid, the data polylines
		/// and the trend curves.
		/// </summary>
		public override void Render(PaintEventArgs hArgs)
		{
			// The inner area is inset by the base margin on every side, with one extra pixel of
			// height.
			Rectangle xHostBounds = new Rectangle(m_xBounds.Left + GetMargin(), m_xBounds.Top + GetMargin(), m_xBounds.Width - (GetMargin() * 2), m_xBounds.Height - (GetMargin() * 2) + 1);

			// Render background			
			if(m_hBackground != null)
			{
				hArgs.Graphics.DrawImage(m_hBackground,xHostBounds);
			}		
            
			base.Render(hArgs);

			// Measure labels
			Size xTitleSize = new Size(0, 0);
            Size xYAxisSize = new Size(0, 0);
            Size xXAxisSize = new Size(0, 0);
            if (m_hHeading != null)
            {
                xTitleSize = Interface_Element_Text.MeasureSpace(m_hHeading, m_hLabelFont, m_iFontSize, hArgs.Graphics);
            }
            if (m_hYAxis != null)
            {
                xYAxisSize = Interface_Element_Text.MeasureSpace(m_hYAxis, m_hLabelFont, m_iFontSize, hArgs.Graphics);
            }
            if (m_hXAxis != null)
            {
                xXAxisSize = Interface_Element_Text.MeasureSpace(m_hXAxis, m_hLabelFont, m_iFontSize, hArgs.Graphics);
            }

            // Rounds the maximum up to the next multiple of the spacing: 37 with a spacing of 5
            // becomes 40, giving 8 intervals; 40 stays 40.
            int iMaxDataRounded;
            if (m_iMaxData % m_iGridSpacing == 0)
            {
                iMaxDataRounded = m_iMaxData;
            }
            else
            {
                iMaxDataRounded = (m_iMaxData / m_iGridSpacing + 1) * m_iGridSpacing;
            }

			int iMaxDataPoints=iMaxDataRounded/m_iGridSpacing;

			// Calc size of axis numbers in case any are bigger than others.
			String[] xaAxisNums=null;
			int iMaxNumWidth=0;
			int iMaxNumHeight=0;
			if(m_bAutoGrid)
			{
				// One label per grid line, including zero; all of them are measured first so that
				// the left column fits the widest.
				xaAxisNums=new string[iMaxDataPoints + 1];
				int iMax=iMaxDataPoints*m_iGridSpacing;
				for (int i = 0; i <= iMaxDataPoints; ++i)
				{
					if(m_bTimeData)
					{
						int iNum = i * m_iGridSpacing;
						// The time format depends on the top axis value in seconds: under 60 it is
						// two-digit seconds with "s"; under 3600 it is minutes:seconds, so 120
						// shows as "2:00"; otherwise it is hh:mm:ss with hours wrapping at 99.
						if (iMax < 60)
						{
						    xaAxisNums[i] = String.Format("{0:D2}s", iNum);
						}
						else if (iMax < 360)
						{
							xaAxisNums[i] = String.Format("{0:D}:{1:D2}", iNum / 60, iNum % 60);
						}
						else if (iMax<3600)
						{
							xaAxisNums[i] = String.Format("{0:D}:{1:D2}", iNum / 60, iNum % 60);
						}					
						else
						{
							xaAxisNums[i] = String.Format("{0:D2}:{1:D2}:{2:D2}", (iNum / 3600) % 99, (iNum / 60) % 60, iNum % 60);
						}
					}
					else
					{
						xaAxisNums[i] = String.Format("{0}", m_iGridSpacing * i);
					}
			
					Size xSize = Interface_Element_Text.MeasureSpace(xaAxisNums[i], m_hLabelFont, m_iLabelFontSize, hArgs.Graphics);
					if(iMaxNumWidth<xSize.Width)
					{
						iMaxNumWidth=xSize.Width;
					}
					if(iMaxNumHeight<xSize.Height)
					{
						iMaxNumHeight=xSize.Height;
					}
				}				
			}

            // With no numbers, as when auto grid is off, the number column takes no width;
            // otherwise it is the widest number plus one margin.
            int iAxisY = m_iAxisMargin + iMaxNumWidth;

            if (iMaxNumWidth == 0)
            {
                iAxisY = 0;
            }
            else
            {
                iAxisY = m_iAxisMargin + iMaxNumWidth;
            }
			// Find axis from title and margins
            int iLeft = xHostBounds.Left +xYAxisSize.Width+ m_iAxisMargin * 2+ iAxisY;
            int iTop = xHostBounds.Top + xTitleSize.Height + m_iAxisMargin * 2;
            int iBottom = xHostBounds.Bottom - (xXAxisSize.Height + m_iAxisMargin * 2);

            // The left edge clears the Y caption, two margins and the number column. The top sits
            // below the title and two margins, the bottom above the X caption and two margins, and
            // the right edge one margin inside the inner area.
            Rectangle xGraphRect = new Rectangle(iLeft, iTop, xHostBounds.Right - (iLeft + m_iAxisMargin), iBottom - iTop);

			// Draw graph background bounds
			hArgs.Graphics.FillRectangle(new SolidBrush(m_xGraphBackCol),xGraphRect);

            TextRenderingHint xRenderHint = hArgs.Graphics.TextRenderingHint;
            TextRenderingHint xRenderHintSmall;
			// ClearType is used below a font size of 80 pixels and grid-fitted anti-aliasing above
			// that; the caller's hint is restored at the end.
			if(m_iFontSize<80)
			{			
				xRenderHintSmall=TextRenderingHint.ClearTypeGridFit;
			}
			else
			{
				xRenderHintSmall=TextRenderingHint.AntiAliasGridFit;
			}
            hArgs.Graphics.TextRenderingHint = xRenderHintSmall;

			// Draw Axis labels
			Font xFont=new Font(m_hLabelFont,m_iFontSize,GraphicsUnit.Pixel);			
			SolidBrush xBrush=new SolidBrush(m_xLabelCol);
			if(m_hHeading!=null)
			{
                // The heading is centred one margin below the top; the Y caption sits at the left,
                // centred vertically, and the X caption is centred at the bottom.
                hArgs.Graphics.DrawString(m_hHeading, xFont, xBrush, xHostBounds.Left + (xHostBounds.Width - xTitleSize.Width) / 2, xHostBounds.Top + m_iAxisMargin);
			}
			if(m_hYAxis!=null)
			{
                hArgs.Graphics.DrawString(m_hYAxis, xFont, xBrush, xHostBounds.Left + m_iAxisMargin, xHostBounds.Top + (xHostBounds.Height - xYAxisSize.Height) / 2);
			}
			if(m_hXAxis!=null)
			{
                hArgs.Graphics.DrawString(m_hXAxis, xFont, xBrush, xHostBounds.Left + (xHostBounds.Width - xXAxisSize.Width) / 2, xHostBounds.Bottom - (xXAxisSize.Height + m_iAxisMargin));
			}
		
			// Draw axis
			Pen xPen=new Pen(m_xAxisCol,m_iAxisThickness);
            // The Y axis runs from bottom to top, and two half-margin strokes form an arrowhead at
            // its top; the X axis below gets its arrowhead at the right end.
            hArgs.Graphics.DrawLine(xPen, xGraphRect.Left, xGraphRect.Bottom, xGraphRect.Left, xGraphRect.Top);
            hArgs.Graphics.DrawLine(xPen, xGraphRect.Left, xGraphRect.Top, xGraphRect.Left - m_iAxisMargin / 2, xGraphRect.Top + m_iAxisMargin / 2);
            hArgs.Graphics.DrawLine(xPen, xGraphRect.Left, xGraphRect.Top, xGraphRect.Left + m_iAxisMargin / 2, xGraphRect.Top + m_iAxisMargin / 2);

            hArgs.Graphics.DrawLine(xPen, xGraphRect.Left, xGraphRect.Bottom, xGraphRect.Right, xGraphRect.Bottom);
            hArgs.Graphics.DrawLine(xPen, xGraphRect.Right, xGraphRect.Bottom, xGraphRect.Right - m_iAxisMargin / 2, xGraphRect.Bottom - m_iAxisMargin / 2);
            hArgs.Graphics.DrawLine(xPen, xGraphRect.Right, xGraphRect.Bottom, xGraphRect.Right - m_iAxisMargin / 2, xGraphRect.Bottom + m_iAxisMargin / 2);

            // Interval height is 2H/(2×intervals+1), which is H over intervals plus a half,
            // leaving half an interval above the top line: H=340 with 8 intervals gives 680/17=40
            // px.
            int iGridWidth = (xGraphRect.Height * 2) / (iMaxDataPoints * 2 + 1);			

			// Draw grid and axis labels
			if(m_bAutoGrid)
			{
				Pen xGridPen = new Pen(m_xGridCol,m_iGridThickness);
				Font xNumFont=new Font(m_hLabelFont,m_iLabelFontSize,GraphicsUnit.Pixel);
				for (int i = 0; i <= iMaxDataPoints; ++i)
				{
					int iY = xGraphRect.Bottom - iGridWidth * i;

					// Draw axis labels
					Size xSize = Interface_Element_Text.MeasureSpace(xaAxisNums[i],m_hLabelFont,m_iLabelFontSize,hArgs.Graphics);
                    // Each number is right-aligned one margin left of the axis and centred
                    // vertically on its grid line.
                    hArgs.Graphics.DrawString(xaAxisNums[i], xNumFont, xBrush, xGraphRect.Left - (m_iAxisMargin + xSize.Width), iY - xSize.Height / 2);
					
					// Draw grid lines
					if(i!=0)
					{
                        // The line at zero is skipped because the X axis is already drawn there.
                        hArgs.Graphics.DrawLine(xGridPen, xGraphRect.Left, iY, xGraphRect.Right, iY);
					}
				}
			}
			// Pixels per data unit: 40 px over a spacing of 5 gives 8, so a value of 37 plots 296
			// px above the bottom.
			float iDataScale=((float)iGridWidth)/m_iGridSpacing;

            System.Drawing.Drawing2D.SmoothingMode xOldSmoothing = hArgs.Graphics.SmoothingMode;
            // High-quality smoothing applies only to the data and trend lines; the previous mode
            // is restored after the loop.
            hArgs.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			// Draw data lines
			for(int iSeries = 0; iSeries < m_haaiDataSeries.Length; ++iSeries)
			{
				// Draw series
				if(m_haaiDataSeries[iSeries] != null && m_haaiDataSeries[iSeries].Length>0)
				{
					// The colour is picked by series index modulo the palette length.
					Pen xSeriesPen = new Pen(m_haxDataColours[iSeries % m_haxDataColours.Length],m_iDataThickness);

					int iDataPoints=m_haaiDataSeries[iSeries].Length;
					// A single sample has no horizontal extent, so it is drawn as a level line
					// across the whole graph.
					if(iDataPoints==1)
					{
						int iY = xGraphRect.Bottom - (int)(m_haaiDataSeries[iSeries][0] * iDataScale);
                        hArgs.Graphics.DrawLine(xSeriesPen, xGraphRect.Left, iY, xGraphRect.Right, iY);
					}
					else
					{
						// Samples are spread evenly from the left edge to the right edge: 5
						// samples on 200 px land every 50 px.
						float fXScale=((float)xGraphRect.Width/(iDataPoints-1));

						Point[] xaPoints=new Point[iDataPoints];
						for (int i = 0; i < iDataPoints; ++i)
						{
							int iX=xGraphRect.Left+(int)(fXScale*i);
							int iY = xGraphRect.Bottom - (int)(m_haaiDataSeries[iSeries][i] * iDataScale);
							Point xPoint=new Point(iX,iY);
							xaPoints[i]=xPoint;
						}
                        hArgs.Graphics.DrawLines(xSeriesPen, xaPoints);
					}
				}

				// Trend x positions use the per-sample scale with the stored data indices, so each
				// trend point sits above the sample it is centred on.
				if(m_bTrendline && m_haaiTrendPoints[iSeries]!=null)
				{
					Pen xTrendlinePen = new Pen(m_haxTrendlineColours[iSeries % m_haxTrendlineColours.Length],m_iDataThickness);
					int iDataPoints=m_haaiDataSeries[iSeries].Length;
					int iTrendPoints=m_haaiTrendPoints[iSeries].Length;
					float fXScale=((float)xGraphRect.Width/(iDataPoints-1));
					Point[] xaPoints=new Point[iTrendPoints];
					for (int i = 0; i < iTrendPoints; ++i)
					{
						int iX=xGraphRect.Left+(int)(fXScale*m_haaiTrendPointsX[iSeries][i]);
						int iY = xGraphRect.Bottom - (int)(m_haaiTrendPoints[iSeries][i] * iDataScale);
						Point xPoint=new Point(iX,iY);
						xaPoints[i]=xPoint;
					}
					// Two points are joined with a straight segment; three or four are passed
					// through DrawCurve as a smooth curve.
					if(xaPoints.Length==2)
					{
                        hArgs.Graphics.DrawLines(xTrendlinePen, xaPoints);
					}
					else
					{
                        hArgs.Graphics.DrawCurve(xTrendlinePen, xaPoints);
					}
				}
			}
            hArgs.Graphics.SmoothingMode = xOldSmoothing;

			// Restore render hint
            hArgs.Graphics.TextRenderingHint = xRenderHint;
		}

		/// <summary>
		/// Always reports zero size, whatever the bounds.
		/// </summary>
		public override Size GetSize()
		{
			return new Size(0,0);			
		}

		#endregion
	}
}
