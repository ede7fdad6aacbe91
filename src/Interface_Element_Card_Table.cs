namespace BrainTrainer
{
	using System;
	using System.Collections.Generic; //List Class
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;
	using System.Windows.Forms;
    using System.IO;
	
	/// <summary>
	/// A grid of cards inside a lightbox. Clicking face-down cards picks a pair, which is passed to
	/// the interface's Choose, and the result decides whether the pair stays up.
	/// </summary>
	class Interface_Element_Card_Table : Interface_Element
	{
        // Constructor
		public Interface_Element_Card_Table(System.Int32 iPosX, System.Int32 iPosY, System.Int32 iSizeX, System.Int32 iSizeY,
			System.Int32 iColumns, System.Int32 iRows,
			Image hFace, Image hBack, List<String> hlxStrings,
			List<int> hliIndices, [MarshalAs(UnmanagedType.U1)] Boolean bFaceUp,
			Tiger_Memory_Card_Interface hInterface, Color xTableColour,
			System.Drawing.Graphics hGraphics)
		{
			//Make the card table with string cards
			Construct (iPosX, iPosY, iSizeX, iSizeY, iColumns, iRows, hFace,
			           hBack, null, hlxStrings, hliIndices, bFaceUp, hInterface,
			           xTableColour, hGraphics);
		}

		public Interface_Element_Card_Table(System.Int32 iPosX, System.Int32 iPosY, System.Int32 iSizeX, System.Int32 iSizeY,
			System.Int32 iColumns, System.Int32 iRows,
			Image hFace, Image hBack, List <Image> hlxImages,
			List <int> hliIndices, [MarshalAs(UnmanagedType.U1)] Boolean bFaceUp,
			Tiger_Memory_Card_Interface hInterface, Color xTableColour)
		{
			//Make the card table with image cards
			Construct (iPosX, iPosY, iSizeX, iSizeY, iColumns, iRows, hFace,
			           hBack, hlxImages, null, hliIndices, bFaceUp, hInterface,
			           xTableColour, null);
		}

        // Constructor
		public Interface_Element_Card_Table() {}

        // Save the element to the stream
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            // Define variables
            bool bReturn = true;
            // The stream layout is version 0, SaveData_V0, the box if m_bBoxExists, m_iNumCards
            // cards, then the end marker. LoadFromStream reads in the same order.
            int iIndex;

            // Write version number
            hWriter.Write(0);

            // Make an internal data storage structure
            SaveData_V0 hSaveData = new SaveData_V0();

            // Set the internal data
            hSaveData.m_bBoxExists = m_hBox != null;
            hSaveData.m_bUpTimerActive = m_bUpTimerActive;
            hSaveData.m_iColumns = m_iColumns;
            hSaveData.m_iImageSizeX = m_iImageSizeX;
            hSaveData.m_iImageSizeY = m_iImageSizeY;
            if (m_hlxCards != null)
            {
                hSaveData.m_iNumCards = m_hlxCards.Count;
            }
            else
            {
                // -1 marks a null card list, distinct from an empty one (0). The card loop below
                // writes nothing for it, and load leaves m_hlxCards null.
                hSaveData.m_iNumCards = -1;
            }
            hSaveData.m_iPosX = m_iPosX;
            hSaveData.m_iPosY = m_iPosY;
            hSaveData.m_iPrimarySelection = m_iPrimarySelection;
            hSaveData.m_iRows = m_iRows;
            hSaveData.m_iSecondarySelection = m_iSecondarySelection;
            hSaveData.m_iSizeX = m_iSizeX;
            hSaveData.m_iSizeY = m_iSizeY;
            hSaveData.m_iUpTimer = m_iUpTimer;

            // Write the internal data
            hFormatter.Serialize(hStream, hSaveData);

            // Write the data box
            if (m_hBox != null)
            {
                // Serialise the lightbox
                if (m_hBox.SaveToStream(hStream, hWriter, hFormatter) == false)
                {
                    bReturn = false;
                }
            }

            // Write the cards
            for (iIndex = 0; iIndex < hSaveData.m_iNumCards; iIndex++)
            {
                if (m_hlxCards[iIndex].SaveToStream(hStream, hWriter, hFormatter) == false)
                {
                    bReturn = false;
                }
            }

            // Write an end of data marker
            hWriter.Write(s_iSerialisationEndMarker);

            return bReturn;
        }

        // Load in the external links
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            // Define variables
            bool bReturn = true;

            // Read the version number
            int iVersion = hReader.ReadInt32();
            if (iVersion != 0)
            {
                //We can't handle file versions differing from our own
                bReturn = false;
            }
            else
            {
                // Get the data from the stream
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                // Set the member variables
                m_bUpTimerActive = hSaveData.m_bUpTimerActive;
                m_iColumns = hSaveData.m_iColumns;
                m_iImageSizeX = hSaveData.m_iImageSizeX;
                m_iImageSizeY = hSaveData.m_iImageSizeY;
                m_iPosX = hSaveData.m_iPosX;
                m_iPosY = hSaveData.m_iPosY;
                m_iPrimarySelection = hSaveData.m_iPrimarySelection;
                m_iRows = hSaveData.m_iRows;
                m_iSecondarySelection = hSaveData.m_iSecondarySelection;
                m_iSizeX = hSaveData.m_iSizeX;
                m_iSizeY = hSaveData.m_iSizeY;
                m_iUpTimer = hSaveData.m_iUpTimer;
                // Both are cleared first so that an absent box or card list in the stream leaves
                // null rather than what the table held before.
                m_hBox = null;
                m_hlxCards = null;

                // Load in teh data box
                if (hSaveData.m_bBoxExists == true)
                {
                    // Create the box
                    m_hBox = new Interface_Element_Box();

                    // Load the box
                    if (m_hBox.LoadFromStream(hInterface, hStream, hReader, hFormatter) == false)
                    {
                        bReturn = false;
                    }
                }

                // Create the cards
                if (hSaveData.m_iNumCards >= 0)
                {
                    // Create the list
                    m_hlxCards = new List<Interface_Element_Card>(hSaveData.m_iNumCards);

                    // Loop the cards
                    for (int iCard = 0; iCard < hSaveData.m_iNumCards; iCard++)
                    {
                        // Create the card
                        Interface_Element_Card hCard = new Interface_Element_Card();

                        // Load the card
                        if (hCard.LoadFromStream(hInterface, hStream, hReader, hFormatter) == true)
                        {
                            // Add it to the collection
                            m_hlxCards.Add(hCard);
                        }
                        else
                        {
                            // A card that fails to load is not added, so the list may hold fewer
                            // than m_iNumCards cards. Reading carries on with the next card.
                            bReturn = false;
                        }
                    }
                }
            }

            // Update the choose function
            m_heChooseEvent += new Tiger_Word_Search_Choose(((Tiger_Memory_Card_Interface)hInterface).Choose);
            
            // Update the invalidate event
            m_heInvalidateEvent += new Tiger_Invalidate_Area(((Tiger_Memory_Card_Interface)hInterface).OnInvalidateArea);
            
            // Check for a valid end of data marker
            int iEndToken = hReader.ReadInt32();
            if (iEndToken != s_iSerialisationEndMarker)
            {
                bReturn = false;
            }

            return bReturn;
        }

		/// <summary>
		/// Expects m_hBox and m_hlxCards to be set, as Construct does, and layout options to be
		/// available.
		/// </summary>
		override public void Render(PaintEventArgs hArgs)
		{
			System.Int32 iIndex;
			//Render the lightbox
			m_hBox.Render(hArgs);
			//Temp for card shadows
			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			if(hLayout==null)
			{
                throw new Tiger_Generic_Exception("Layout options invalid");
			}
			// All shadows are drawn in a loop of their own before any card, so no shadow is
			// painted over a neighbouring card.
			SolidBrush hBrush = new SolidBrush(hLayout.CardShadowColour);

			//Loop through the cards rendering the shadows
			for (iIndex = 0; iIndex < m_hlxCards.Count; iIndex = iIndex+1)
			{
				Point xPos = m_hlxCards[iIndex].GetPosition();
				Size xCardSize = m_hlxCards[iIndex].GetSize();
				
				// The shadow is the card rectangle offset 3 pixels right and down.
				Rectangle xShadowRect = new Rectangle(xPos.X + 3,xPos.Y + 3, xCardSize.Width, xCardSize.Height);
				hArgs.Graphics.FillRectangle(hBrush, xShadowRect);
			}
			
			for (iIndex = 0; iIndex < m_hlxCards.Count; iIndex = iIndex + 1)
			{
				//Render each of the cards
				m_hlxCards[iIndex].Render(hArgs);
			}
			
		}

        // Update surrounding data sizes
        override public void SetSize(int iX, int iY)
		{
            // Define variables
            Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
            if (hLayout == null)
            {
                throw new Tiger_Generic_Exception("Layout options invalid");
            }

            // Get useful stuff from the layout options
            int iSurround = hLayout.SurroundThickness;
            int iBorder = hLayout.BorderThickness;
            int iMargin = hLayout.CardSpaceMargin;

            // Get inter card spacing based on table size
            double dMargin = (double)iMargin * (float)Math.Sqrt((double)(iX * iY / (m_iColumns * m_iRows))) / 100.0;
            int iMarginAsInteger = (int)dMargin;

			// Now define sizes
            int iCardSizeX = (iX - ((iSurround + iBorder) * 2 + (iMarginAsInteger * (m_iColumns + 1)))) / m_iColumns;
            int iCardSizeY = (iY - ((iSurround + iBorder) * 2 + (iMarginAsInteger * (m_iRows + 1)))) / m_iRows;

			// Keep the face image's aspect ratio by shrinking the dimension that is too large. A
			// 100x140 face gives 180*140 > 176*100, so X=176*100/140=125. The stored image sizes
			// must be non-zero.
			if(iCardSizeX * m_iImageSizeY > iCardSizeY * m_iImageSizeX)
			{
				iCardSizeX = iCardSizeY * m_iImageSizeX/ m_iImageSizeY;
			}
			else
			{
				iCardSizeY = iCardSizeX * m_iImageSizeY/ m_iImageSizeX;
			}
			// The leftover space is shared evenly between the gaps. Unlike Construct, horizontal
			// and vertical spacing are not equalised here, e.g. (800-(30+500))/5=54 and
			// (600-(30+528))/4=10.
			int iHSpacing = (iX-((iSurround+iBorder)*2+m_iColumns*iCardSizeX))/(m_iColumns+1);
			int iVSpacing = (iY-((iSurround+iBorder)*2+m_iRows*iCardSizeY))/(m_iRows+1);

			// Set the new bounds
            m_iSizeX = (iSurround + iBorder) * 2 + (m_iColumns * iCardSizeX) + ((m_iColumns + 1) * iHSpacing);
            m_iSizeY = (iSurround + iBorder) * 2 + (m_iRows * iCardSizeY) + ((m_iRows + 1) * iVSpacing);

            // Set the encompasing box size
            m_hBox.SetSize(m_iSizeX, m_iSizeY);

            // Loop through resizing and placing the cards
			for (int iIndex = 0; iIndex < m_hlxCards.Count; iIndex ++)
			{
				m_hlxCards[iIndex].SetSize(iCardSizeX, iCardSizeY);
				// Cards are row-major, with index%columns as the column and index/columns as the
				// row. This matches the order in which Construct created them.
				m_hlxCards[iIndex].SetPosition(m_iPosX + iSurround + iBorder + iHSpacing + (iIndex % m_iColumns) * (iCardSizeX + iHSpacing),
				                               m_iPosY + iSurround + iBorder + iVSpacing + (iIndex / m_iColumns) * (iCardSizeY + iVSpacing));
			}
		}

        // Position sub-elements
        override public void SetPosition(int iX, int iY)
		{
            // Cards are moved by the delta rather than laid out again, so their sizes and spacing
            // stay as the last layout left them.
            int iDeltaX = iX - m_iPosX;
            int iDeltaY = iY - m_iPosY;

            //Reset our position
            m_iPosX += iDeltaX;
            m_iPosY += iDeltaY;

            //Set the position on our data box
            m_hBox.SetPosition(iX, iY);
			//Now place the cards in position
			for (int i= 0; i < m_hlxCards.Count; i++)
			{
				Point xCurrentPos = m_hlxCards[i].GetPosition();
				m_hlxCards[i].SetPosition(xCurrentPos.X + iDeltaX, xCurrentPos.Y + iDeltaY);
			}
		}

        // Get boundary size.
        override public Size GetSize()
		{
            // Define variables
			Size xSize = new Size(m_iSizeX, m_iSizeY);
			return (xSize);
		}


        // Mouse event handler
        [return: MarshalAs(UnmanagedType.U1)]
        override public Boolean HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
		{
            // Define variables
            int iIndex;
            // Only a left-button press acts. The method returns false in every case.
            if ((eType == MOUSE_EVENT_TYPE.MOUSE_DOWN) && (hArgs.Button == MouseButtons.Left))
            {
                TIGER_CHOICE_FEEDBACK iResult;
                // Convert point to a Point type
                Point hMousePosition = hArgs.Location;
                Rectangle xClientRect = new Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY);
                if (xClientRect.Contains(hMousePosition))
                {
                    // Loop through the cards
                    for (iIndex = 0; iIndex < m_hlxCards.Count; iIndex++)
                    {
                        // Check for face up children
                        if ((m_hlxCards[iIndex].FaceUp == false) && (m_hlxCards[iIndex].HandleMouse(eType, hArgs) == true))
                        {
                            //If the timer is active and this card isn't part of the active couple
                            //then set the time to a timeout value;
                            if (m_bUpTimerActive == true)
                            {
                                // While a shown pair is waiting, clicking one of its own cards is
                                // ignored.
                                if ((iIndex == m_iPrimarySelection) || (iIndex == m_iSecondarySelection))
                                {
                                    continue;
                                }

                                //No effect if neither are facedown
                                DisableUpTimer();
                            }

                            //Select up to 2 cards, the primary is the first card
                            //A selection of 2 cards where the contents match (or not as required by the rules) will
                            //flip the cards face down and make them not selectable
                            if (m_iPrimarySelection == -1)
                            {
                                m_iPrimarySelection = iIndex;

                                //Turn the primary card face up
                                SetCardFaceUp(iIndex, true);

                                //Play Select sound
                                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_SELECTION);
                            }
                            else
                            {
                                m_iSecondarySelection = iIndex;
                                //make the choice and wait for feedback
                                iResult = raise_m_heChooseEvent(m_iPrimarySelection, iIndex);

                                //Turn the second card up
                                SetCardFaceUp(iIndex, true);
                                
                                // WAIT keeps both cards up and both selections set until
                                // NotifyTimer runs out or another card is clicked. Any other
                                // result clears the selections but leaves both cards face up.
                                if (iResult == TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_WAIT)
                                {
                                    //If a timed delay is provided then set the timer so that the pare
                                    //will timeout after a little while. 
                                    m_bUpTimerActive = true;
                                    m_iUpTimer = 0;

                                    //Play Select sound
                                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_SELECTION);
                                }
                                else
                                {
                                    //Otherwise do as the pair are being reported to imply
                                    m_iPrimarySelection = -1;
                                    m_iSecondarySelection = -1;

                                    //Play Wrong sound
                                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_WRONG);
                                }
                            }
                        }
                    }
                }//Check to see if the mouse is in the table region, or if it's within a card therein
            }

            //Default in whatever case
            return (false);
		}

        // Get margin
        public int GetMargin()
		{
			// Delegates to the box, so this requires m_hBox to be set.
			return (m_hBox.GetMargin());
		}

        // Get bounds
        public Rectangle GetBounds()
		{
			Rectangle hRect;
			// These are the box's bounds, not the table's own position and size fields.
			hRect = m_hBox.Bounds;
			return (hRect);
		}

       //Control exposed

        // Get the up state of a single card
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsCardFaceUp(Int32 iIndex)
		{
			return (m_hlxCards[iIndex].FaceUp);
		}

        // Set the face up status of a single card
        public void SetCardFaceUp(Int32 iIndex, [MarshalAs(UnmanagedType.U1)] Boolean bValue)
		{
			//Set the value if it's different
			if (m_hlxCards[iIndex].FaceUp != bValue)
			{
				// Invalidation is raised only on an actual change, so repeated calls with the same
				// value do not repaint.
				m_hlxCards[iIndex].FaceUp = bValue;
				//Invalidate the rectangle
				Point xCurrentPos = m_hlxCards[iIndex].GetPosition();
				Size xCurrentSize = m_hlxCards[iIndex].GetSize();

				Rectangle xUpdateRect;
				xUpdateRect = new Rectangle(xCurrentPos.X,xCurrentPos.Y,xCurrentSize.Width,xCurrentSize.Height);

				raise_m_heInvalidateEvent(xUpdateRect);
			}
		}

        // Timer notification
        public void NotifyTimer()
		{
            if (m_bUpTimerActive == true)
            {
                // Advance the timer
                m_iUpTimer++;
                // The pair is turned down after 30 calls while the timer is active; real time
                // depends on how often the caller ticks.
                if (m_iUpTimer >= 30)
                {
                    DisableUpTimer();
                }
            }
		}

        // Disable the up timer
        public void DisableUpTimer()
		{
            // Reset the timer state
            m_bUpTimerActive = false;
			m_iUpTimer = 0;

			//First Turn the lost cards face down as is their nature
            //Which card(s) are lost is the responsibility of the
            //system notifier. This is vunerable eg cards can get flipped
            //Despite this failure the system should remain stable.

			SetCardFaceUp(m_iPrimarySelection, false);

			SetCardFaceUp(m_iSecondarySelection, false);

			m_iPrimarySelection = -1;
			m_iSecondarySelection = -1;
		}

        // Detect whether the puzzle is solved game state query interface
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsFinished()
		{
			// Finished means every card is face up, and an empty table counts as finished.
			for( int iIndex=0; iIndex < m_hlxCards.Count; iIndex = iIndex + 1 )
			{
				if (m_hlxCards[iIndex].FaceUp == false)
				{
					return (false);
				}
			}

			return (true);
		}
		
		#region data

		//End of data marker written after the serialised table
		private const System.Int32 s_iSerialisationEndMarker = 473846451;

		//Storage for the cards
	 	protected List <Interface_Element_Card> m_hlxCards;
		
	//Reference to the surround box
		protected new Interface_Element_Box m_hBox;

	//Store our bounds to enable positioning and sizing of the card aray
		protected System.Int32 m_iPosX;
		protected System.Int32 m_iPosY;
		protected System.Int32 m_iSizeX;
		protected System.Int32 m_iSizeY;
		
	//Store the number of columns and rows
		protected System.Int32 m_iColumns;
		protected System.Int32 m_iRows;

     //Stored visible image size
		protected System.Int32 m_iImageSizeX;
		protected System.Int32 m_iImageSizeY;
		
	//Store the currently selected card
		protected System.Int32 m_iPrimarySelection;
		protected System.Int32 m_iSecondarySelection;
		protected System.Int32 m_iUpTimer;
		protected Boolean m_bUpTimerActive;
		
	//Choice event
		protected event Tiger_Word_Search_Choose m_heChooseEvent
		{
			// The synchronized add and remove lock the instance so that concurrent subscriptions
			// do not lose a delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]    add
			{
			    this.m_hChooseHandlers = ((Tiger_Word_Search_Choose)(System.Delegate.Combine(this.m_hChooseHandlers, value)));
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]    remove
			{
			    this.m_hChooseHandlers = ((Tiger_Word_Search_Choose)(System.Delegate.Remove(this.m_hChooseHandlers, value)));
			}
		}
		private Tiger_Word_Search_Choose m_hChooseHandlers;
		[System.Runtime.CompilerServices.SpecialName()]
		protected TIGER_CHOICE_FEEDBACK raise_m_heChooseEvent(System.Int32 value0, System.Int32 value1)
		{
			// The handler field is read once into a local so that a removal between the null check
			// and the call cannot make it null.
			Tiger_Word_Search_Choose afterValue = this.m_hChooseHandlers;
			if ((afterValue != null))
			{
			    return afterValue(value0, value1);
			}
			else
			{
			    // With no subscriber, every pair counts as correct.
			    return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_CORRECT;
			}
		}
		
	//Invalidate event
		protected event Tiger_Invalidate_Area m_heInvalidateEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]    add
			{
			    this.m_hInvalidateHandlers = ((Tiger_Invalidate_Area)(System.Delegate.Combine(this.m_hInvalidateHandlers, value)));
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]    remove
			{
			    this.m_hInvalidateHandlers = ((Tiger_Invalidate_Area)(System.Delegate.Remove(this.m_hInvalidateHandlers, value)));
			}
		}
		private Tiger_Invalidate_Area m_hInvalidateHandlers;
		[System.Runtime.CompilerServices.SpecialName()]
		protected void raise_m_heInvalidateEvent(System.Drawing.Rectangle value0)
		{
			Tiger_Invalidate_Area afterValue = this.m_hInvalidateHandlers;
			if ((afterValue != null))
			{
			    afterValue(value0);
			}
		}
		
		#endregion
		
		/// <summary>
		/// Exactly one of hlxImages and hlxStrings is used, with images taking precedence.
		/// hliIndices needs at least rows*columns entries, each a valid index into that content
		/// list. hGraphics is only used for string cards.
		/// </summary>
		protected void Construct(System.Int32 iPosX, System.Int32 iPosY, System.Int32 iSizeX, System.Int32 iSizeY,
		    System.Int32 iColumns, System.Int32 iRows,
		
		Image hFace, Image hBack, List <Image> hlxImages, List<String> hlxStrings,
		List <Int32> hliIndices, [MarshalAs(UnmanagedType.U1)] Boolean bFaceUp,
		Tiger_Memory_Card_Interface hInterface, Color xTableColour,
		System.Drawing.Graphics hGraphics)
		{
			m_iPosX = iPosX;
			m_iPosY = iPosY;
			m_iColumns =iColumns;
			m_iRows = iRows;
			int iIndex;
			int iRow;
			int iColumn;
			int iFont;
			Tiger_Layout_Options hLayout = Game_Data_System.GetLayoutOptions();
			if(hLayout==null)
			{
                throw new Tiger_Generic_Exception("Layout options invalid");
			}
			if(hFace==null)
			{
                throw new Tiger_Generic_Exception("Cards must have a face");
			}
            // Define useful layout stuff
            int iSurround = hLayout.SurroundThickness;
            int iBorder = hLayout.BorderThickness;
            int iMargin = hLayout.CardSpaceMargin;

			//Sizes
			//Get total margin
            int iTotalMargin = (iSurround + iBorder) * 2;

			// Get inter card spacing based on table size
			double dMargin = (double)iMargin * (float)Math.Sqrt((double)(iSizeX * iSizeY / (m_iColumns * m_iRows))) / 100.0;
            int iMarginAsInteger = (int)dMargin;

			// Now define sizes
			int iCardSizeX = (iSizeX - (iTotalMargin + (iMarginAsInteger * (iColumns + 1)))) / iColumns;
			int iCardSizeY = (iSizeY - (iTotalMargin + (iMarginAsInteger * (iRows + 1)))) / iRows;

			
				// The face size is kept so that SetSize can preserve the aspect ratio later
				// without the image.
				m_iImageSizeX = hFace.Size.Width;
				m_iImageSizeY =hFace.Size.Height;
			if(iCardSizeX * hFace.Size.Height > iCardSizeY * hFace.Size.Width)
			{
				iCardSizeX = iCardSizeY * hFace.Size.Width/ hFace.Size.Height;
			}
			else
			{
				iCardSizeY = iCardSizeX * hFace.Size.Height/ hFace.Size.Width;
			}
			int iHSpacing = (iSizeX-(iTotalMargin+iColumns*iCardSizeX))/(iColumns+1);
			int iVSpacing = (iSizeY-(iTotalMargin+iRows*iCardSizeY))/(iRows+1);
			
			//Reduce these two to the same value as the lesser of the two
			if(iHSpacing > iVSpacing)
			{
				iHSpacing = iVSpacing;
			}
			else
			{
				iVSpacing = iHSpacing;
			}
			
			//Reset outside layout card sizes
			m_iSizeX = iTotalMargin + ((iColumns * iCardSizeX) + (iColumns + 1) * iHSpacing);
			m_iSizeY = iTotalMargin + ((iRows * iCardSizeY) + (iRows + 1) * iVSpacing);

			//Create the box
            m_hBox = new Interface_Element_Box(iPosX, iPosY, m_iSizeX, m_iSizeY, TIGER_SURROUND_STYLE.TIGER_SURROUND_LIGHTBOX, xTableColour);
			//Create our cards
			m_hlxCards = new List <Interface_Element_Card> (hliIndices.Count);
			//Loop through and make the same number of cards as given
			int iCardIndex = 40;
			int iCardAdvancePos;
			int iCardAdvancePos2;
			//Start the first row inside the surround
            iCardAdvancePos2 = iPosY + iTotalMargin / 2 + iVSpacing;
			for( iRow = 0; iRow < iRows; iRow = iRow + 1)
			{
				//Start each row at the left hand side inside the surround
                iCardAdvancePos = iPosX + iTotalMargin / 2 + iHSpacing;
				for( iColumn =0; iColumn < iColumns; iColumn = iColumn+1)
				{
					if(hlxImages!=null)
					{
					// A card's content comes from hliIndices at its grid position, so repeating an
					// index puts the same content on several cards.
					m_hlxCards.Add (new Interface_Element_Card(hBack, hFace, hlxImages[hliIndices[iRow*iColumns+iColumn]], iCardAdvancePos,iCardAdvancePos2, iCardSizeX, iCardSizeY, false));
					}
					else
					{
						m_hlxCards.Add (new Interface_Element_Card(hBack, hFace, hlxStrings[hliIndices[iRow*iColumns+iColumn]], iCardIndex, 18, iCardAdvancePos,iCardAdvancePos2, iCardSizeX, iCardSizeY, false, hGraphics));
					}
					//Calculate the horizontal advance to the next card
                    iCardAdvancePos += iCardSizeX+iHSpacing;
				}
				//Advance the row by a card height and a margin
				iCardAdvancePos2 += (iCardSizeY + iVSpacing);
			}
			if(hlxStrings!=null)
			{
				//Check the sizes and find biggest that fits
				iFont = 40;
				for(iIndex = 0; iIndex < iRows *iColumns; iIndex++)
				{
					if(m_hlxCards[iIndex].GetFontSize() < iFont)
					{
						iFont = m_hlxCards[iIndex].GetFontSize();
					}
				}
				//Apply to all cards
				for(iIndex = 0; iIndex < iRows *iColumns; iIndex++)
				{
					m_hlxCards[iIndex].SetFontSize(iFont,hGraphics);
				}
			}
			
			
			//Initialise state
			m_iPrimarySelection = -1;
            m_iSecondarySelection = -1;
			m_iUpTimer = 0;
			m_bUpTimerActive = false;
			
			//Set Event handling
			m_heChooseEvent += new Tiger_Word_Search_Choose(hInterface.Choose);
			m_heInvalidateEvent += new Tiger_Invalidate_Area(hInterface.OnInvalidateArea);
		}

        #region C3::ManagedOnly

        // Serialisation format for this object
        [Serializable()]
        private class SaveData_V0
        {
            /// <summary>
            /// The formatter stores this as the version 0 layout. Changing its fields changes how
            /// older streams deserialize, so a new layout needs a new class and version number.
            /// </summary>
            public System.Int32 m_iNumCards = 0;
            public Boolean m_bBoxExists = false;
            public System.Int32 m_iPosX = 0;
            public System.Int32 m_iPosY = 0;
            public System.Int32 m_iSizeX = 0;
            public System.Int32 m_iSizeY = 0;
            public System.Int32 m_iColumns = 0;
            public System.Int32 m_iRows = 0;
            public System.Int32 m_iImageSizeX = 0;
            public System.Int32 m_iImageSizeY = 0;
            public System.Int32 m_iPrimarySelection = 0;
            public System.Int32 m_iSecondarySelection = 0;
            public System.Int32 m_iUpTimer = 0;
            public Boolean m_bUpTimerActive = false;
        }

        #endregion
    }
}
