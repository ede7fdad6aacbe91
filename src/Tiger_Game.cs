using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    /// <summary>
    /// Base class for all games
    /// Each game should be constructed with a TIGER_GAME_TYPE
    /// </summary>
    abstract class Tiger_Game : Tiger_Saveable
    {
        //Type of game
        protected TIGER_GAME_TYPE m_eType = (TIGER_GAME_TYPE)( -1 );
        //Has game finished?
        protected bool m_bFinished = false;
        //Has game started?
        protected bool m_bStarted = false;
        //Current Stage of game
        protected int m_iStage;

        //Called to load the dictionary in the game (if required)
        //and prepare the size of the game grid
        //preprocess any data
        public virtual void Initialise() { }
        //Start the game
        public abstract void StartGame();
        //Shut down the game
        public abstract void Shutdown();
        //Start a new round
        public virtual void NextRound() { }
        //Handle interval for any timers
        public virtual void HandleTimer( int iInterval ) {}

        //Creator
        public Tiger_Game()
        {
        }

        /// <summary>
        /// Perform serialisation and save to file
        /// </summary>
        [return: MarshalAs( UnmanagedType.U1 )]
        public virtual bool SaveToStream( Stream hStream,
                                          BinaryWriter hWriter,
                                          IFormatter hFormatter )
        { //This is version 0.
            // The version number must come before the payload, because LoadFromStream reads it
            // first to decide whether to deserialise.
            hWriter.Write( (Int32)0 );
            //first write the regular settings
            SaveData_V0 pSettings = new SaveData_V0();
            //simply copy the data members to the save data type
            pSettings.m_bFinished = m_bFinished;
            pSettings.m_bStarted = m_bStarted;
            pSettings.m_eType = m_eType;
            pSettings.m_iStage = m_iStage;
            //serialise save data type
            hFormatter.Serialize( hStream, pSettings );
            // The end tag goes after the serialised payload. LoadFromStream compares it with the
            // same literal, so both values must change together.
            Int32 iTag = 467542616;
            hWriter.Write( iTag );

            return true;
        }
        /// <summary>
        /// Load data from file
        /// </summary>
        /// <remarks>
        /// if this function returns false it only indicates a minor error eg
        /// no save tags found. If any read or file errors occur then File_Exceptions
        /// </remarks>
        [return: MarshalAs( UnmanagedType.U1 )]
        public virtual bool LoadFromStream( Stream hStream,
                                             BinaryReader hReader,
                                             IFormatter hFormatter )
        {
            bool bSuccess = true;
            //We only have version0 so no check needed.
            Int32 iVersion = hReader.ReadInt32();

            // For an unknown version the payload is not deserialised, the members keep their
            // current values and the result is false. The next Int32 is still read as the end tag.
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
                m_bFinished = pSettings.m_bFinished;
                m_bStarted = pSettings.m_bStarted;
                m_eType = pSettings.m_eType;
                m_iStage = pSettings.m_iStage ;
            }

            //Now just ensure end Int32 tag is correct.
            //There for padding, but also good for error checking
            Int32 iEndTag = hReader.ReadInt32();
            // A wrong end tag only makes the result false. It does not throw, and the values
            // already copied from the payload stay in place.
            if( iEndTag != 467542616 )
            {
                bSuccess = false;
            }

            return( bSuccess );
        }

        //Set/get TYPE
        public TIGER_GAME_TYPE Type
        {
            get
            {
                return( m_eType ); 
            }
            set
            { 
                m_eType = value; 
            }
        }

        //Set/Get Finished
        public virtual bool Finished
        {
            //Test if the game has finished
            [return: MarshalAs( UnmanagedType.U1 )]
            get{ return( m_bFinished ); }
            // A bool is marshalled as one byte here, matching the getter's return.
            [param: MarshalAs( UnmanagedType.U1 )]
            set{ m_bFinished = value; }
        }

        //Is the game started i.e. the player has made their first move
        public  bool Started
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get{ return( m_bStarted ); }
            [param: MarshalAs( UnmanagedType.U1 )]
            set{ m_bStarted = value; }
        }

        //return the current stage of the game
        public virtual Int32 Stage 
        { 
            get{ return( m_iStage );} 
        }
       

        //function to retrieve the value of the x coord to shift for a given direction
        static public Int32 GetDiffXForDirection( TIGER_GRID_DIRECTION eDirection )
        {
            switch( eDirection )
            {
                // X grows to the right and Y grows downwards. For example, DOWNLEFT gives (-1, 1)
                // and UPRIGHT gives (1, -1).
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_UPLEFT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_LEFT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_DOWNLEFT:
                    return( -1 );
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_UP:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_DOWN:
                    return( 0 );
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_UPRIGHT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_DOWNRIGHT:
                    return( 1 );
                // Any value outside the eight named directions throws, including integers cast to
                // the enum.
                default:
                    throw( new Tiger_Generic_Exception( "Unrecognised direction" ) );
            }
        }

        //function to retrieve the value of the y coord to shift for a given direction
        static public Int32 GetDiffYForDirection( TIGER_GRID_DIRECTION eDirection )
        {
            switch( eDirection )
            {
                // This must stay consistent with GetDiffXForDirection, so that each direction
                // moves exactly one cell on each axis it names.
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_RIGHT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_LEFT:
                    return( 0 );
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_DOWN:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_DOWNRIGHT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_DOWNLEFT:
                    return( 1 );
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_UP:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_UPLEFT:
                case TIGER_GRID_DIRECTION.TIGER_GRID_DIRECTION_UPRIGHT:
                    return( -1 );
                default:
                    throw( new Tiger_Generic_Exception( "Unrecognised direction" ) );
            }
        }


        //This is the first version
        [Serializable]
        private class SaveData_V0
        {//Copy of the simple members for serialisation
            /// <summary>
            /// These fields form the formatter's stored layout. Renaming or removing one changes
            /// what older saves hold, so a layout change calls for a new version number.
            /// </summary>
            public TIGER_GAME_TYPE m_eType;
            public Int32 m_iStage;
            //Has game finished?
            public bool m_bFinished;
            //Has game started?
            public bool m_bStarted;
        }
    }
}
