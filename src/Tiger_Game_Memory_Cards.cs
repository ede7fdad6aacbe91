using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    /// <summary>
    /// Memory card game
    /// </summary>
    /// <remarks>
    /// intially scramble indices, test if indices are in order, at each click
    /// test for equal indices and that item has not been clicked already
    /// </remarks>
    class Tiger_Game_Memory_Cards : Tiger_Game
    {

        protected List<Int32> m_hliIndices; //Indices which are required to be in the right order
        protected List<bool>  m_hlbChosen; //booleans to say if item has already been selected, prevent clicking multiple times
        protected Int32 m_iNumChosen;  //total number of elements which have been flipped.
        protected Int32 m_iMinFlips; //minimum number of flips to be able to finish
        protected Int32 m_iMinMemSize; //Max number of stored facs we need to remember to play optimally.
        protected Int32 m_iPercentCompleted; //Feedback
        protected Int32 m_iCardsTurned; //Feedback for average number of turns.
        protected Int32 m_iLastIndex; //Index of last successful match

        public Tiger_Game_Memory_Cards()
        {
            m_eType = TIGER_GAME_TYPE.MEMORY ;
        }

        /// <summary>
        /// create the random indices, and calc min and max number of flips min. max mem
        /// </summary>
        public override void Initialise()
        {
            base.Initialise ();

            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if( hOptions == null )
            {
                throw( new Tiger_Generic_Exception( "Cannot retrieve game options" ) );
            }

            // The card count comes from the current options and should be even, since each pair id
            // iCard / 2 appears exactly twice. For 20 cards the ids are 0 to 9.
            Int32 iNumCards = hOptions.MemoryCards.Count ;
            m_hliIndices = new List<Int32>( iNumCards );

            for( Int32 iCard =0; iCard < iNumCards; iCard ++ )
            {
                //will be ordered in pairs = 3,3,5,5,2,2,6,6 etc
                m_hliIndices.Add( iCard/2 );
            }

            //first generate random indices
            Random hRng = new Random();
            
            // Each position swaps with a random one, so the order changes but every id still
            // appears exactly twice.
            for( Int32 iCard =0; iCard < iNumCards; iCard ++ )
            {
                //swap one card with a random one
                Int32 iRandomIndex = hRng.Next(0,iNumCards) ;
                Int32 piTemp = m_hliIndices[ iRandomIndex ];
                m_hliIndices[ iRandomIndex ] = m_hliIndices[ iCard ];
                m_hliIndices[ iCard ] = piTemp;
            }

            // Must run after the shuffle, since it walks m_hliIndices in table order.
            CalculateMinFlips();

            m_iNumChosen = 0;
            // Parallel to m_hliIndices: one flag per card position, set once its pair is matched.
            m_hlbChosen = new List<bool>( iNumCards );
            //All false to begin with.
            for( Int32 iCard =0; iCard < iNumCards; iCard ++ )
            {
                m_hlbChosen.Add( false );
            }

        }

        public override void StartGame()
        {
            //Start the game off in normal mode.
            Finished = false;
            Started = true;
            // Chosen flags and the shuffled order stay as Initialise left them; only the counters
            // reset.
            m_iNumChosen = 0;
            m_iPercentCompleted = 0;
            m_iCardsTurned = 0;
        }

        public override void Shutdown()
        {
            Finished = false;
            Started = false;
            m_iNumChosen = 0;
            m_iPercentCompleted = 0;
            m_iCardsTurned = 0;
        }

        //This shouldn't be called
        public override void HandleTimer(Int32 iInterval) 
        { 

        }

        #region load save funcitons

        [return: MarshalAs( UnmanagedType.U1 )]
        public override bool SaveToStream( Stream hStream,
                                          BinaryWriter hWriter,
                                          IFormatter hFormatter )
        {
            //first save base class.
            base.SaveToStream( hStream, hWriter, hFormatter );
            
            //This is version 0.
            hWriter.Write( (Int32)0 );
            
            //first write the regular settings
            SaveData_V0 pSettings = new SaveData_V0();
            //simply copy the data members to the save data type
            pSettings.m_hlbChosen = m_hlbChosen;
            pSettings.m_hliIndices = m_hliIndices;
            pSettings.m_iCardsTurned = m_iCardsTurned;
            pSettings.m_iLastIndex = m_iLastIndex;
            pSettings.m_iMinFlips = m_iMinFlips;
            pSettings.m_iMinMemSize = m_iMinMemSize;
            pSettings.m_iNumChosen = m_iNumChosen ;
            pSettings.m_iPercentCompleted = m_iPercentCompleted;
            
            //serialise save data type
            hFormatter.Serialize( hStream, pSettings );
                    
            //end tag
            Int32 iTag = 346976681;
            hWriter.Write( iTag );
            
            return( true );
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public override bool LoadFromStream( Stream hStream,
                                             BinaryReader hReader,
                                             IFormatter hFormatter )
        {
            //first load base class.
            bool bSuccess = base.LoadFromStream( hStream, hReader, hFormatter );

            //We only have version0 so no check needed.
            Int32 iVersion = hReader.ReadInt32();

            // Only version 0 exists. Anything else fails the load, and the end tag is still
            // checked.
            if( iVersion != 0 )
            {
                bSuccess = false;
            }
            else
            {
                //the rest is standard. 
                SaveData_V0 pSettings =
                    (SaveData_V0)hFormatter
                                    .Deserialize( hStream );
                //Load back into all of these params
                m_hlbChosen = pSettings.m_hlbChosen;
                // The lists come from the stream and replace the ones Initialise built.
                m_hliIndices = pSettings.m_hliIndices;
                m_iCardsTurned = pSettings.m_iCardsTurned;
                m_iLastIndex = pSettings.m_iLastIndex;
                m_iMinFlips = pSettings.m_iMinFlips;
                m_iMinMemSize = pSettings.m_iMinMemSize;
                m_iNumChosen = pSettings.m_iNumChosen;
                m_iPercentCompleted = pSettings.m_iPercentCompleted;
            }

            //Now just ensure end Int32 tag is correct.
            //There for padding, but also good for error checking
            Int32 iEndTag = hReader.ReadInt32();
            // Must match the value SaveToStream writes.
            if( iEndTag != 346976681 )
            {
                bSuccess = false;
            }

            return( bSuccess );
        }

        //This is the first version
        [Serializable]
        private class SaveData_V0
        {//Copy of the simple members for serialisation
            public List<Int32> m_hliIndices;
            public List<bool> m_hlbChosen;
            public Int32 m_iNumChosen;
            public Int32 m_iMinFlips;
            public Int32 m_iMinMemSize;
            public Int32 m_iPercentCompleted;
            public Int32 m_iCardsTurned;
            public Int32 m_iLastIndex;

        }

        #endregion


        /// <summary>
        /// Select two menu items and determine the best feedback
        /// </summary>
        public TIGER_CHOICE_FEEDBACK Choose( Int32 iSel1, Int32 iSel2 )
        {                       
            //first test if already chosen
            if( ( m_hlbChosen[ iSel1 ] == true && m_hlbChosen[ iSel2 ] == true ) || iSel1 == iSel2 )
            {
                // Picking the same card twice, or two cards already matched, counts as a duplicate
                // and adds nothing to CardsTurned.
                return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_DUPLICATE );
            }
            
            m_iCardsTurned += 2;

            //Test if same
            if( m_hliIndices[ iSel1 ] != m_hliIndices[ iSel2 ] )
            {
                // A mismatch still counts both cards as turned but marks nothing.
                return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INCORRECT );
            }

            //Mark both the above as cards completed
            m_hlbChosen[ iSel1 ] = true;
            m_hlbChosen[ iSel2 ] = true ;
            
            m_iNumChosen += 2;
            // Stores the pair id of the last match, not a card position.
            m_iLastIndex =  m_hliIndices[ iSel1 ] ;
            //finished?
            if( m_iNumChosen == m_hliIndices.Count )
            {
                // Reached only when every card is matched, which needs the even card count so
                // m_iNumChosen can equal Count exactly.
                Finished = true;
            }
            // Integer percent, e.g. 2 of 30 cards gives 6.
            m_iPercentCompleted = ( m_iNumChosen * 100 ) / m_hliIndices.Count; 
                    
            return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_CORRECT );
        }

        //Test if the item at the given index has already been chosen.
        //used to display a blank for items already chosen.
        [return: MarshalAs( UnmanagedType.U1 )]
        public bool IsChosen( Int32 iIndex )
        {
            // The position must lie within the card list or ArgumentOutOfRangeException is thrown.
            return( m_hlbChosen[ iIndex ] );
        }

        /// <summary>
        /// Returns the live list, so changes by the caller change the game.
        /// </summary>
        public List<Int32> GetIndices(  )
        {
            //for now we need this for testing and writing to the html
            return( m_hliIndices );
        }

        //Accessors
        public Int32 MinFlips { get{ return( m_iMinFlips); } }
        public Int32 MinMemSize{ get{ return( m_iMinMemSize); } }
        public Int32 PercentCompleted { get{ return( m_iPercentCompleted); } }
        public Int32 CardsTurned { get{ return( m_iCardsTurned ); } }
        public Int32 LastIndex { get{ return( m_iLastIndex ); } }
        #region internal functions
        //Calculate the minimum number of flips required to complete the game
        //this is easier to do manually instead of relying on CPU time.
        protected void CalculateMinFlips()
        {
            // Walks the cards in table order as a player who remembers every card seen. The cache
            // holds pair ids seen once and not yet matched, and its peak size becomes MinMemSize.
            // For ids 0,0,1,1 this gives 8 flips and a peak of 1.
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if( hOptions == null )
            {
                throw( new Tiger_Generic_Exception( "Cannot retrieve game options" ) );
            }

            Int32 iNumItems = hOptions.MemoryCards.Count;
            //cache of items in thier so far remembered
            LinkedList<Int32> hCache = new LinkedList<Int32>();
            
            Int32 iMaxCacheSize = 0;
            Int32 iFlips = 0;
            // A value of -1 means the next card is the first of a turn. Any other value is the id
            // turned first in the current turn.
            Int32 iLastItem = -1;
            //cycle through each item
            for( Int32 iItem = 0; iItem < iNumItems; iItem ++ )
            {
                iFlips ++;//which card are we flipping
                Int32 iItemValue = m_hliIndices[iItem] ;
                //Sort out if we have just added this card
                if( iLastItem != -1 )
                {
                    
                    //handle case where we remove item from cache, making it empty
                    if( hCache.Contains( iItemValue ) )
                    {//We found the match lets empty cache
                        // The second card of a turn matched a remembered id, including the card
                        // just turned first; two extra flips are counted.
                        hCache.Remove( iItemValue );
                        iFlips += 2;//second new tile and another for the matching card
                    }
                    else
                    {
                        //Handle case where we have just added this item then flipped the 
                        //next one, which is the same
                        if( iLastItem != iItemValue )
                        {
                            hCache.AddLast( iItemValue );
                        }
                    }

                    // The turn is over, so the next card starts a new turn.
                    iLastItem = -1;
                }
                else 
                {   //handle case where item in the cache is flipped, can remove this item since it eliminates pair
                    // The first card of a turn has a partner already remembered, so one more flip
                    // turns that partner.
                    if( hCache.Contains( iItemValue ) ) 
                    {
                        hCache.Remove( iItemValue );
                        iFlips ++;
                    }
                    else
                    {
                        //else we need to add this item to the cache 
                        //and keep track of the next item in case we can eliminate another pair
                        iLastItem = iItemValue;
                        hCache.AddLast( iItemValue );
                    }
                }

                if( hCache.Count > iMaxCacheSize ) iMaxCacheSize = hCache.Count;
            }

            m_iMinFlips = iFlips;
            m_iMinMemSize = iMaxCacheSize ;

        }

        #endregion
   
    }
}
