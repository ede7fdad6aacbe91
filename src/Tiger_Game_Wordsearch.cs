using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;


namespace BrainTrainer
{
    /// <summary>
    /// Word search round: a letter grid built from one randomly chosen word list, the words hidden
    /// in it, and the words found so far.
    /// </summary>
    class Tiger_Game_Wordsearch :Tiger_Game
    {
        //words which will be found the users (and computer) give up.
        protected System.Collections.Generic.List<string> m_hWordList;
        //words players have found
        protected System.Collections.Generic.List<string> m_hWordsFound;
        //grid containing letters
        protected string m_hPattern;
        //heading of the wordlist category
        protected string m_hHeading;
        //internal data for constructing and filling the net
        protected Tiger_Word_Net m_hNet;
        protected Tiger_Dictionary m_hDict;
        //mainly for data for feedback on the last word selection
        protected int m_iLastChoiceIndex;
        protected int m_iPercentCompleted;

        /// <summary>
        /// Constructor
        /// </summary>
        public Tiger_Game_Wordsearch()
        {
            m_eType = TIGER_GAME_TYPE.TGT_WORDSEARCH;
            m_iLastChoiceIndex = -1;
        }

        //Called to load the dictionary in the game (if required)
        //and prepare the size of the game grid
        //preprocess any data
        public override void Initialise()
        {
            base.Initialise();
            //First of all we open and prepare the dictionary
            //Use the first suitable dictionary
            string[] aszPaths = new string[] {
                Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("mathematicians.txt")),
                Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("philosophers.txt")),
                Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("composers.txt")),
                Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("painters.txt"))
            };

            // One of the four lists is picked at random each round. If the file does not exist,
            // the word lists keep their previous values, null on first use.
            Random pGen = new Random();
            const Int32 c_BitsPerChar = 8;
            try
            {
                //choose file at random from the available ones
                String szDictionaryPath = aszPaths[pGen.Next(0, aszPaths.Length)];
                //open the file
                Tiger_Data_File dictionaryFile = new Tiger_Data_File( szDictionaryPath );
                m_hDict = new Tiger_Dictionary(16);

                if (dictionaryFile.Exists)
                {
                    //Open the words and add them to dictionary
                    Int32 iNumWords = dictionaryFile.NumDataEntries;

                    for (Int32 iListEntry = 0; iListEntry < iNumWords; iListEntry++)
                    {
                        // Only field 0 of each entry is used, and entries whose field 0 is null
                        // are skipped.
                        String szWord = dictionaryFile.GetDataEntry( iListEntry ).GetField( 0 );

                        if ( szWord != null )
                        {
                            //Special characters are filtered out.
                            m_hDict.AddWord( szWord, false );
                        }

                    }

                    //Save the words heading- this is used as the instructions
                    m_hHeading = dictionaryFile.GetHeader().GetTagValue
                        (
                        TIGER_FILE_TAG_TYPE.TIGER_FILETAG_HEADING
                        ).ToUpper() ;
                    //get the list of unique letter frequencies in this dictionary
                    Tiger_Markov pPicture = m_hDict.BuildMarkovModel();
                    
                    //prepare grid from dictionary
                    m_hNet = Tiger_Word_Net.CreateGrid( Game_Data_System.GetGameOptions().Wordsearch.SizeX, 
                                                        Game_Data_System.GetGameOptions().Wordsearch.SizeY );
                    //start with a clear network
                    m_hNet.Clear();

                    m_hNet.FillGridFromDictionary( m_hDict , 100, 3 + 5 );
                    //always 3 so we get all combinations o find
                    m_hNet.CompleteFromMarkovModel( pPicture );
                    //retrieve the list of words which will be in the grid
                    m_hWordList = m_hNet.GetWordList( m_hDict, c_BitsPerChar, 3 );

                    //allocate the list of words found
                    m_hWordsFound = new List<string>( m_hWordList.Count );
                }
            }
            catch( Tiger_Generic_Exception pGenEx )
            {
                // Failures go to the error handler instead of propagating, so Initialise returns
                // with whatever fields were set before the failure.
                Tiger_Error_Handler.HandleException( pGenEx );
            }
            catch (System.Exception pEx)
            {
                Tiger_Error_Handler.HandleException( pEx );
            }
            // Progress is reset whether or not a grid was built.
            m_iPercentCompleted = 0;
        }
        
        //Start the game
        public override void StartGame()
        {
            //Start the game off in normal mode.
            Finished = false;
            Started = true;
        }

        //Shut down the game
        public override void Shutdown()
        {
            // After Shutdown the net and both lists are null, so Choose and CheckForFinish need a
            // new Initialise first.
            m_hNet = null;
            m_hDict = null;
            //clean up our internal copies of the lists
            m_hWordList = null;
            m_hWordsFound = null;
            Finished = false;
            Started = false;
        }

        //This shouldn't be called
        public override void HandleTimer(Int32 iInterval) { }

        #region load/save functions
        /// <summary>
        /// Save to stream
        /// </summary>
        [return: MarshalAs( UnmanagedType.U1 )]
        public override bool SaveToStream( Stream hStream,
                                          BinaryWriter hWriter,
                                          IFormatter hFormatter )
        {
            //first save base class.
            bool bSuccess = base.SaveToStream( hStream, hWriter, hFormatter );

            //This is version 0.
            hWriter.Write( (Int32)0 );
            
            //first write the regular settings
            SaveData_V0 pSettings = new SaveData_V0();
            //simply copy the data members to the save data type
            pSettings.m_hHeading = m_hHeading;
            pSettings.m_hPattern = m_hPattern;
            pSettings.m_hWordList = m_hWordList;
            pSettings.m_hWordsFound = m_hWordsFound;
            pSettings.m_iLastChoiceIndex = m_iLastChoiceIndex;
            pSettings.m_iPercentCompleted = m_iPercentCompleted;
            //We cannot have the classes within this save data
            //as they are not serializable, but not absolutely necessary
            pSettings.m_bDictionaryExists = null != m_hDict;
            // Only presence flags are serialized for the net and dictionary. Their contents follow
            // through their own SaveToStream, net first and then dictionary, and LoadFromStream
            // reads them in that order.
            pSettings.m_bWordNetExists = null != m_hNet;

            
            //serialise save data type
            hFormatter.Serialize( hStream, pSettings );

            //Now save the netstring derivative
            if( null != m_hNet )
            {
                // A failure is recorded but writing continues, so the dictionary and end tag still
                // follow.
                if( !m_hNet.SaveToStream( hStream, hWriter, hFormatter ) )
                {
                    bSuccess = false;
                }
            }
            if( null != m_hDict )
            {
                if( !m_hDict.SaveToStream( hStream, hWriter, hFormatter ) )
                {
                    bSuccess = false;
                }
            }
            //end tag
            Int32 iTag = 807612848;
            // Must equal the constant checked in LoadFromStream.
            hWriter.Write( iTag );
            
            return( bSuccess );
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public override bool LoadFromStream( Stream hStream,
                                             BinaryReader hReader,
                                             IFormatter hFormatter )
        {
            //first load base class.
            bool bSuccess = base.LoadFromStream( hStream, hReader, hFormatter );
            //We only have version0 so no check needed. For completeness
            Int32 iVersion = hReader.ReadInt32();

            // On a version mismatch the settings are not read; the next Int32 is still taken as
            // the end tag.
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
                //Copy the data members
                m_hHeading = pSettings.m_hHeading;
                m_hPattern = pSettings.m_hPattern;
                // Lists are taken as deserialized and are null if they were null when saved.
                m_hWordList = pSettings.m_hWordList;
                m_hWordsFound = pSettings.m_hWordsFound;
                m_iLastChoiceIndex = pSettings.m_iLastChoiceIndex;
                m_iPercentCompleted = pSettings.m_iPercentCompleted;

                if (pSettings.m_bWordNetExists)
                {
                    // A fresh net is built and then filled from the stream. The flag decides
                    // whether net data is present to read.
                    m_hNet = new Tiger_Word_Net();
                    if( !m_hNet.LoadFromStream( hStream, hReader, hFormatter ) )
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    m_hNet = null ;
                }
                if( pSettings.m_bDictionaryExists )
                {
                    // Read after the net, matching the order in which SaveToStream writes them.
                    m_hDict = new Tiger_Dictionary();
                    if( !m_hDict.LoadFromStream( hStream, hReader, hFormatter ) )
                    {
                        bSuccess = false;
                    }
                }
                else
                {
                    m_hDict =  null;
                }

                
            }

            //Now just ensure end Int32 tag is correct.
            //There for padding, but also good for error checking
            Int32 iEndTag = hReader.ReadInt32();
            if( iEndTag != 807612848 )
            {
                bSuccess = false;
            }

            return( bSuccess );
        }


        //This is the first version
        [Serializable]
        private class SaveData_V0
        {//Copy of the simple members for serialisation
            /// <summary>
            /// BinaryFormatter stores these fields by name, so renaming or removing one stops
            /// earlier saves from loading.
            /// </summary>
            public System.Collections.Generic.List<string> m_hWordList;
            public System.Collections.Generic.List<string> m_hWordsFound;
            //the grid
            public string m_hPattern;
            //heading of the wordlist category
            public string m_hHeading;
            public Int32 m_iLastChoiceIndex;
            public Int32 m_iPercentCompleted;
            public bool m_bWordNetExists;
            public bool m_bDictionaryExists;
        }

        #endregion
        
        //Accessors
        //read only
        public Tiger_Word_Net Net { get { return( m_hNet ); } }
        public System.Collections.Generic.List<string> WordList
        { 
            get {return( m_hWordList );} 
        }
        public string Heading 
        { 
            get{ return( m_hHeading ); } 
        }

        public Int32 LastChoiceIndex { get { return( m_iLastChoiceIndex ); } }
        public Int32 PercentCompleted { get { return( m_iPercentCompleted ); } }

        /// <summary>
        /// Choose a selection
        /// </summary>
        public TIGER_CHOICE_FEEDBACK Choose( Int32 iSel1, Int32 iSel2 )
        {
            Int32 iGridSizeX = Net.SizeX;
           
            //remove inconsequential directions such as 1,3
            Int32 iWordX = iSel1 % iGridSizeX;
            Int32 iWordY = iSel1 / iGridSizeX;

            Int32 dx, dy;

            Int32 iEndX = iSel2 % iGridSizeX;
            Int32 iEndY = iSel2 / iGridSizeX;

            dx = iEndX - iWordX;//Diff in x
            dy = iEndY - iWordY;//Diff in y
            //unit vectors
            Int32 ux = (dx == 0 ) ? 0 : ( dx < 0 ? - 1 : 1 );
            Int32 uy = (dy == 0 ) ? 0 : ( dy < 0 ? - 1 : 1 );

            if( dx < 0 ) dx *= -1;
            if( dy < 0 ) dy *= -1;
            // must either be the same or one or two dirs diff.
            TIGER_CHOICE_FEEDBACK eOut;
            // Both offsets non-zero and unequal means the line is not a straight 8-way line.
            if( ( dx != 0 ) && ( dy != 0 ) && ( dx != dy ) )
            {
                eOut = TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INVALID_DIR ;
            }
            else
            {
                //use Bressenham calculate eight connected line
                Int32 x = iWordX;
                Int32 y = iWordY;

                // One span is zero or both are equal, so the larger span plus one counts every
                // cell from start to end inclusive.
                Int32 iLetters = 1 + (( dx > dy )? dx : dy );

                // Two-cell and single-cell selections also report INVALID_DIR rather than
                // INCORRECT.
                if ( iLetters < 3 )
                {
                    eOut = TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INVALID_DIR ;
                }
                else
                {
                    char[] hCharBuff = new char[ iLetters ];

                    for( Int32 iLetter = 0; iLetter < iLetters; x+=ux, y+=uy, iLetter++ )
                    {
                        hCharBuff[ iLetter ] = Net.GetElement( x + (y * iGridSizeX) );
                        Debug.Assert( Net.GetElement(x+(y*iGridSizeX)) == hCharBuff[iLetter] );
                    }
                    //The word is in the array we can now check with the hashtable
                    String hxWord = new String( hCharBuff, 0, iLetters );
                    // StringMatch compares against m_hPattern, so it is set just for the FindAll
                    // and cleared afterwards.
                    m_hPattern = hxWord;
                    //test if the word is a member of the words
                    List<String> hCheck = m_hWordList.FindAll( StringMatch );
                    m_hPattern = null;
                    //Word doesnt exist

                    if ( hCheck == null || hCheck.Count == 0  )
                    {
                        return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INCORRECT );
                    }
                    else
                    {
                        //Now test if we have already found it or not
                        m_hPattern = hxWord;
                        List<String> hlxAlreadyFound = m_hWordsFound.FindAll( StringMatch );
                        m_hPattern = null;
                        //Stop counting after max words to find. 
                        if( hlxAlreadyFound != null &&
                            hlxAlreadyFound.Count == hCheck.Count )
                        {
                            return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_DUPLICATE );
                        }
                        else
                        {
                            //Yes we have found a new word
                            m_hWordsFound.Add( hxWord );
                            //Feed back which word we have selected for any visual aids
                            m_iLastChoiceIndex = GetIndex( 0, hxWord );
                            //Have we finished the game this round?
                            CheckForFinish();

                            if( m_bFinished )
                            {
                                return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_GAME_FINISHED );
                            }
                            else
                            {
                                return( TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_CORRECT );
                            }
                        }
                    }
                }
            }

            return( eOut );
        }

      
        //Search for string match
        [return: MarshalAs( UnmanagedType.U1 )]
        public bool StringMatch( string hxTerm )
        {
            // Used as a List predicate against m_hPattern. A null entry never matches.
            if( hxTerm == null ) return( false );
            //reduced length string
            
            char[] hInput = hxTerm.ToCharArray();
            char[] hFiltered = new char[ hInput.Length ];
            Int32 iCharIndex = 0;
            for( Int32 iChar = 0; iChar < hInput.Length; iChar++ )
            {

                // Spaces, dots and hyphens in the list entry are skipped; the selected grid text
                // is compared as it is.
                if( hInput[ iChar ] != ' ' && hInput[ iChar ] != '.' && hInput[ iChar ]!= '-' )
                {
                    hFiltered[ iCharIndex ] = hInput[ iChar ];
                    iCharIndex++;
                }
            
            }

            String hFilteredString = new String( hFiltered );

            // The comparison ignores case under the current culture.
            StringComparer hCompare = StringComparer.Create( System.Globalization.CultureInfo.CurrentCulture, true );

            if( hCompare.Compare( hFilteredString, m_hPattern ) == 0 ) 
            { 
                return( true ); 
            }
            else 
            { 
                return( false ); 
            }
        }

        //Find a string in the words list returning the index
        //return -1 if not present
        public Int32 GetIndex( Int32 iStartIndex, string hxTerm )
        {
           //set the pattern
           m_hPattern = hxTerm;
           Int32 iIndex = m_hWordList.FindIndex( iStartIndex, StringMatch );
           m_hPattern = null;
           return( iIndex );
        }

        /// <summary>
        /// Called after each word is found to update progress and test if game finished
        /// </summary>
        protected void CheckForFinish()
        {
            // Because duplicates are only added up to their count in the list, equal counts mean
            // every listed entry has been found.
            if( m_hWordList.Count == m_hWordsFound.Count )
            {
                m_bFinished = true;
            }
            else
            {
                m_bFinished = false;
            }
            //update percent
            m_iPercentCompleted = ( m_hWordsFound.Count * 100 ) / m_hWordList.Count;
        }
        
    }
}
