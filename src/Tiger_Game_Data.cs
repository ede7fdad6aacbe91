/*
 * Holds per-game settings objects and writes them to and reads them from a stream.
 * Tiger_Game_Data.Create picks the subclass for a game type and fills it through SetDefaults for a
 * workout level. Resizable games also publish a table of valid sizes and accept SetSize, and the
 * balls settings change themselves through NewStage. Saving and loading run the base block first,
 * then the subclass block. Each block is an int tag of 0, a formatter-serialized private
 * SaveData_V0 object and a fixed end constant, read back in the same order, and any tag or
 * end-constant mismatch makes the load report false.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    /// <summary>
    /// Pair of dimensions used in the valid-size tables; memory cards and jigsaw read both fields,
    /// while NPuzzle reads only m_iX because its table holds square sizes (3x3, 4x4, 5x5).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    struct Tiger_Game_Size
    {
        public int m_iX;
        public int m_iY;
        
        public Tiger_Game_Size(int iX, int iY)
        {
            m_iX = iX;
            m_iY = iY;
        }
    };
    
    /// <summary>
    /// Base for every game's settings, keeping the game type and the resizable flag; subclasses
    /// must supply SetDefaults, and those with extra fields append their own block after the base
    /// block in SaveToStream and LoadFromStream.
    /// </summary>
    abstract class Tiger_Game_Data : Tiger_Saveable
    {
        protected TIGER_GAME_TYPE m_eType;
        /// <summary>
        /// False unless a subclass constructor sets it; among the classes here only Memory_Cards,
        /// NPuzzle and Jigsaw set it to true.
        /// </summary>
        protected bool m_bSizeable;

        // Set to default values
        abstract public void SetDefaults(TIGER_WORKOUT_LEVEL eLevel);

        // ctor
        public Tiger_Game_Data(TIGER_GAME_TYPE eType)
        {
            m_eType = eType;
            m_bSizeable = false;
        }

        // Events
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Tag 0 matches the SaveData_V0 layout; LoadFromStream accepts only 0 and reports
            // failure for any other value.
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            // The fields are copied into a separate serializable object so that only these two
            // values, and not the rest of the instance, go through the formatter.
            hData.m_bSizeable = m_bSizeable;
            hData.m_eType = m_eType;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            // Closes the base block; LoadFromStream compares against the same literal, so the two
            // must change together, and each class uses its own constant so a read that lands in
            // the wrong block fails the check.
            const int iEndTag = 1467328634;
            hWriter.Write(iEndTag);
            // Always true here; failures while writing come out as exceptions from the writer or
            // formatter rather than as a false result.
            return true;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // Starts true and is only ever cleared, so one bad tag or end constant is enough to
            // report failure.
            bool bLoaded = true;
            int iTag = hReader.ReadInt32();
            // When the tag is not 0 the data object is not deserialized, so the fields keep their
            // current values and the following ReadInt32 takes whatever bytes come next as the end
            // constant.
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_bSizeable = hData.m_bSizeable;
                // The fields are assigned before the end constant is checked, so a load that later
                // returns false may still have changed them.
                m_eType = hData.m_eType;
            }
            else
            {
                bLoaded = false;
            }
            
            // The end constant is read even after a bad tag so that every path consumes the same
            // ints; after a false result the stream position need not line up with the next block.
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 1467328634)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        /// <summary>
        /// No-op by default, so calling it on a game that is not resizable (for example the word
        /// search) changes nothing.
        /// </summary>
        virtual public void SetSize(int iX, int iY)
        {
        }
        
        /// <summary>
        /// Returns null for games without a size table; callers must check for null, or check
        /// Sizeable, before indexing the result.
        /// </summary>
        virtual public Tiger_Game_Size[] GetValidSizes()
        {
            return null;
        }
        
        /// <summary>
        /// Does nothing by default; among the classes here only the balls settings override it.
        /// </summary>
        virtual public void NewStage(int iStage)
        {
        }
        
        // Accessors/Modifiers
        public TIGER_GAME_TYPE Type
        {
            get { return m_eType; }
        }
        public bool Sizeable
        {
            // MarshalAs U1 marshals the bool as a single byte when it crosses into native code.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_bSizeable; }
        }
        
        // Static
        public static Tiger_Game_Data Create(TIGER_GAME_TYPE eType, TIGER_WORKOUT_LEVEL eLevel)
        {
            Tiger_Game_Data hData = null;
            switch (eType)
            {
                case TIGER_GAME_TYPE.TIGER_GAME_WORDSEARCH:
                    hData = new Tiger_Game_Data_Wordsearch(eType);
                    hData.SetDefaults(eLevel);
                    break;
                
                case TIGER_GAME_TYPE.TIGER_GAME_MEMORY_CARDS:
                    hData = new Tiger_Game_Data_Memory_Cards(eType);
                    hData.SetDefaults(eLevel);
                    break;
                
                case TIGER_GAME_TYPE.TIGER_GAME_NPUZZLE:
                    hData = new Tiger_Game_Data_NPuzzle(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_JIGSAW:
                    hData = new Tiger_Game_Data_Jigsaw(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_BALLS:
                    hData = new Tiger_Game_Data_Balls(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_MEMORY_WORDS:
                    hData = new Tiger_Game_Data_Memory_Words(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_NOMINOES:
                    hData = new Tiger_Game_Data_Nominoes(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_TILES:
                    hData = new Tiger_Game_Data_Tiles(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_ANAGRAMS:
                    hData = new Tiger_Game_Data_Anagrams(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_MAGIC:
                    hData = new Tiger_Game_Data_Magic(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_COWS:
                    hData = new Tiger_Game_Data_Cows(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_TILT:
                    hData = new Tiger_Game_Data_Tilt_Maze(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_CALCULATION:
                    hData = new Tiger_Game_Data_Calculation(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_ANIMALS:
                    hData = new Tiger_Game_Data_Animals(eType);
                    hData.SetDefaults(eLevel);
                    break;

                case TIGER_GAME_TYPE.TIGER_GAME_CODEWORDS:
                    hData = new Tiger_Game_Data_Codewords(eType);
                    hData.SetDefaults(eLevel);
                    break;

                // Any game type without a case throws, so adding a new type needs a new case here
                // as well as its subclass.
                default:
                    throw new Tiger_Generic_Exception("Unrecognised game type, update this switch");
            }

            return hData;
        }
        
        /// <summary>
        /// Private nested holder for the serialized base fields; each subclass declares its own
        /// SaveData_V0, and each load casts the deserialized object to the matching nested type.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {
            public TIGER_GAME_TYPE m_eType;
            public bool m_bSizeable;
        }
    }
    
    /// <summary>
    /// Word search settings: a grid size that stays 15 by 15 for every level, is not flagged
    /// resizable and has no size table, so GetValidSizes returns null.
    /// </summary>
    class Tiger_Game_Data_Wordsearch : Tiger_Game_Data
    {
        protected int m_iSizeX;
        protected int m_iSizeY;

        public Tiger_Game_Data_Wordsearch(TIGER_GAME_TYPE eType)
        : base(eType)
        {
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // The base block is written first and its result is passed on; this block follows it
            // with its own tag, data and end constant.
            bool bSaved = base.SaveToStream(hStream, hWriter, hFormatter);
            
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            hData.m_iSizeX = m_iSizeX;
            hData.m_iSizeY = m_iSizeY;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            // The end constant differs from the base's, so a reader that confuses the two blocks
            // fails the check.
            const int iEndTag = 1766222521;
            hWriter.Write(iEndTag);
            
            return bSaved;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // The base block is read first so the stream is positioned at this class's tag; a base
            // failure leaves bLoaded false, but this block is still read.
            bool bLoaded = base.LoadFromStream(hStream, hReader, hFormatter);
            int iTag = hReader.ReadInt32();
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iSizeX = hData.m_iSizeX;
                m_iSizeY = hData.m_iSizeY;
            }
            else
            {
                bLoaded = false;
            }
            
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 1766222521)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        /// <summary>
        /// eLevel is ignored: every level gets the same 15 by 15 grid.
        /// </summary>
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iSizeX = 15;
            m_iSizeY = 15;
        }

        // Accessors/Modifiers
        public int SizeX
        {
            get { return m_iSizeX; }
            // The setters store any value without checking it.
            set { m_iSizeX = value; }
        }
        public int SizeY
        {
            get { return m_iSizeY; }
            set { m_iSizeY = value; }
        }
        
        [Serializable]
        private class SaveData_V0
        {
            public int m_iSizeX;
            public int m_iSizeY;
        }
    }
    
    /// <summary>
    /// Memory card settings: a resizable grid whose defaults come from a three-entry size table and
    /// whose Count is the number of cells.
    /// </summary>
    class Tiger_Game_Data_Memory_Cards : Tiger_Game_Data
    {
        protected int m_iSizeX;
        protected int m_iSizeY;

        public Tiger_Game_Data_Memory_Cards(TIGER_GAME_TYPE eType)
        : base(eType)
        {
            m_bSizeable = true;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSaved = base.SaveToStream(hStream, hWriter, hFormatter);
            
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            hData.m_iSizeX = m_iSizeX;
            hData.m_iSizeY = m_iSizeY;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            const int iEndTag = 1441670139;
            hWriter.Write(iEndTag);
            return bSaved;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bLoaded = base.LoadFromStream(hStream, hReader, hFormatter);
            int iTag = hReader.ReadInt32();
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iSizeX = hData.m_iSizeX;
                m_iSizeY = hData.m_iSizeY;
            }
            else
            {
                bLoaded = false;
            }
            
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 1441670139)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        /// <summary>
        /// Values are stored as given, without checking them against GetValidSizes.
        /// </summary>
        override public void SetSize(int iX, int iY)
        {
            m_iSizeX = iX;
            m_iSizeY = iY;
        }
        
        /// <summary>
        /// Levels map to table entries: EASY uses entry 0 (5x4, Count 20), MEDIUM entry 1 (6x5,
        /// Count 30), and any other level entry 2 (7x6, Count 42).
        /// </summary>
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            switch (eLevel)
            {
                case TIGER_WORKOUT_LEVEL.TIGER_WORKOUT_EASY:
                    m_iSizeX = GetValidSizes()[0].m_iX;
                    m_iSizeY = GetValidSizes()[0].m_iY;
                    break;
                    
                case TIGER_WORKOUT_LEVEL.TIGER_WORKOUT_MEDIUM:
                    m_iSizeX = GetValidSizes()[1].m_iX;
                    m_iSizeY = GetValidSizes()[1].m_iY;
                    break;
                    
                default:
                    m_iSizeX = GetValidSizes()[2].m_iX;
                    m_iSizeY = GetValidSizes()[2].m_iY;
                    break;
            }
        }
        
        override public Tiger_Game_Size[] GetValidSizes()
        {
            // Builds a new array on every call, so a caller may change the returned array without
            // affecting later calls; SetDefaults calls this twice per case.
            Tiger_Game_Size[] hSizes = new Tiger_Game_Size[3];
            hSizes[0] = new Tiger_Game_Size(5, 4);
            hSizes[1] = new Tiger_Game_Size(6, 5);
            hSizes[2] = new Tiger_Game_Size(7, 6);
            return hSizes;
        }

        // Accessors/Mutators
        public int SizeX
        {
            get { return m_iSizeX; }
            set { m_iSizeX = value; }
        }
        public int SizeY
        {
            get { return m_iSizeY; }
            set { m_iSizeY = value; }
        }
        public int Count
        {
            // Product of the two sides, for example 6 x 5 = 30 at the MEDIUM default.
            get { return m_iSizeX * m_iSizeY; }
        }

        [Serializable]
        private class SaveData_V0
        {
            public int m_iSizeX;
            public int m_iSizeY;
        }
    }

    /// <summary>
    /// NPuzzle settings: a single side length, because every entry in its size table is square.
    /// </summary>
    class Tiger_Game_Data_NPuzzle : Tiger_Game_Data
    {
        /// <summary>
        /// Side length of the square board, taken from m_iX of the chosen size.
        /// </summary>
        protected int m_iSize;

        public Tiger_Game_Data_NPuzzle(TIGER_GAME_TYPE eType)
        : base(eType)
        {
            m_bSizeable = true;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSaved = base.SaveToStream(hStream, hWriter, hFormatter);
            
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            hData.m_iSize = m_iSize;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            const int iEndTag = 1382335951;
            hWriter.Write(iEndTag);
            return bSaved;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bLoaded = base.LoadFromStream(hStream, hReader, hFormatter);
            int iTag = hReader.ReadInt32();
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iSize = hData.m_iSize;
            }
            else
            {
                bLoaded = false;
            }
            
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 1382335951)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        override public void SetSize(int iX, int iY)
        {
            // Only iX is used; iY is ignored because the board is square.
            m_iSize = iX;
        }
        
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            // EASY gives 3, MEDIUM gives 4, and any other level gives 5.
            switch (eLevel)
            {
                case TIGER_WORKOUT_LEVEL.TIGER_WORKOUT_EASY:
                    m_iSize = GetValidSizes()[0].m_iX;
                    break;
                    
                case TIGER_WORKOUT_LEVEL.TIGER_WORKOUT_MEDIUM:
                    m_iSize = GetValidSizes()[1].m_iX;
                    break;
                    
                default:
                    m_iSize = GetValidSizes()[2].m_iX;
                    break;
            }
        }
        
        override public Tiger_Game_Size[] GetValidSizes()
        {
            Tiger_Game_Size[] hSizes = new Tiger_Game_Size[3];
            hSizes[0] = new Tiger_Game_Size(3, 3);
            hSizes[1] = new Tiger_Game_Size(4, 4);
            hSizes[2] = new Tiger_Game_Size(5, 5);
            return hSizes;
        }

        // Accessors/Mutators
        public int Size
        {
            get { return m_iSize; }
            set { m_iSize = value; }
        }
        
        [Serializable]
        private class SaveData_V0
        {
            public int m_iSize;
        }
    }

    /// <summary>
    /// Jigsaw settings: a resizable grid with a four-entry size table and a Count of cells.
    /// </summary>
    class Tiger_Game_Data_Jigsaw : Tiger_Game_Data
    {
        protected int m_iSizeX;
        protected int m_iSizeY;

        public Tiger_Game_Data_Jigsaw(TIGER_GAME_TYPE eType)
        : base(eType)
        {
            m_bSizeable = true;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSaved = base.SaveToStream(hStream, hWriter, hFormatter);
            
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            hData.m_iSizeX = m_iSizeX;
            hData.m_iSizeY = m_iSizeY;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            const int iEndTag = 169192816;
            hWriter.Write(iEndTag);
            return bSaved;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bLoaded = base.LoadFromStream(hStream, hReader, hFormatter);
            int iTag = hReader.ReadInt32();
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iSizeX = hData.m_iSizeX;
                m_iSizeY = hData.m_iSizeY;
            }
            else
            {
                bLoaded = false;
            }
            
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 169192816)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        override public void SetSize(int iX, int iY)
        {
            m_iSizeX = iX;
            m_iSizeY = iY;
        }
        
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            // Levels start at entry 1: EASY is 6x6 (Count 36), MEDIUM is 7x7 (Count 49), and any
            // other level is 8x8 (Count 64); entry 0 (5x5) is listed as valid but no level picks
            // it as a default.
            switch (eLevel)
            {
                case TIGER_WORKOUT_LEVEL.TIGER_WORKOUT_EASY:
                    m_iSizeX = GetValidSizes()[1].m_iX;
                    m_iSizeY = GetValidSizes()[1].m_iY;
                    break;
                    
                case TIGER_WORKOUT_LEVEL.TIGER_WORKOUT_MEDIUM:
                    m_iSizeX = GetValidSizes()[2].m_iX;
                    m_iSizeY = GetValidSizes()[2].m_iY;
                    break;
                    
                default:
                    m_iSizeX = GetValidSizes()[3].m_iX;
                    m_iSizeY = GetValidSizes()[3].m_iY;
                    break;
            }
        }
        
        override public Tiger_Game_Size[] GetValidSizes()
        {
            // Four square sizes from 5x5 up to 8x8, each built fresh on every call.
            Tiger_Game_Size[] hSizes = new Tiger_Game_Size[4];
            hSizes[0] = new Tiger_Game_Size(5, 5);
            hSizes[1] = new Tiger_Game_Size(6, 6);
            hSizes[2] = new Tiger_Game_Size(7, 7);
            hSizes[3] = new Tiger_Game_Size(8, 8);
            return hSizes;
        }
        
        // Accessors/Mutators
        public int SizeX
        {
            get { return m_iSizeX; }
            set { m_iSizeX = value; }
        }
        public int SizeY
        {
            get { return m_iSizeY; }
            set { m_iSizeY = value; }
        }
        public int Count
        {
            get { return m_iSizeX * m_iSizeY; }
        }
        
        [Serializable]
        private class SaveData_V0
        {
            public int m_iSizeX;
            public int m_iSizeY;
        }
    }

    /// <summary>
    /// Ball game settings for timing, ball counts, speeds and mode; the class does not override
    /// SaveToStream or LoadFromStream, so only the base type and resizable flag reach the stream,
    /// and these fields get their values from SetDefaults or the setters.
    /// </summary>
    class Tiger_Game_Data_Balls : Tiger_Game_Data
    {
        protected int m_iTimePerStage;
        protected int m_iNumTypes;
        protected int m_iBallsPerType;
        /// <summary>
        /// MaxError, MaxStages, the speed fields, SpawnRate and Mode are only stored and returned
        /// here; nothing in these files reads them.
        /// </summary>
        protected int m_iMaxError;
        protected int m_iMaxStages;

        protected float m_fMaxSpeed;
        protected float m_fMinSpeed;
        protected float m_fSpawnRate;
        
        protected uint m_uBallMode;

        /// <summary>
        /// eLevel is ignored: every level starts with 3 types of 4 balls, 60 per stage, 6 stages,
        /// mode 1, speeds 0.05 to 0.2 and a spawn rate of 30.
        /// </summary>
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iTimePerStage = 60;
            m_iNumTypes = 3;
            m_iBallsPerType = 4;
            m_iMaxError = 30;
            m_iMaxStages = 6;
            m_uBallMode = 1;
            
            m_fMaxSpeed = 0.2f;
            m_fMinSpeed = 0.05f;
            m_fSpawnRate = 30.0f;
        }

        public override void NewStage(int iStage)
        {
            // Grows either the number of types or the balls per type, keeping types roughly three
            // quarters of the per-type count; iStage is not used. From the defaults: 3x4 gives 12
            // <= 12, so types become 4; then 16 <= 12 fails, so per type becomes 5; then 16 <= 15
            // fails, so 6; then 16 <= 18 holds, so types become 5. Count goes 12, 16, 20, 24, 30.
            if (m_iNumTypes * 4 <= m_iBallsPerType * 3)
            {
                m_iNumTypes++;
            }
            else
            {
                m_iBallsPerType++;
            }
        }
        
        public Tiger_Game_Data_Balls(TIGER_GAME_TYPE eType)
        : base(eType)
        {
        }
        
        // Accessors/Mutators
        public int TimePerStage
        {
            get { return m_iTimePerStage; }
            set { m_iTimePerStage = value; }
        }
        public int NumTypes
        {
            get { return m_iNumTypes; }
            set { m_iNumTypes = value; }
        }
        public int NumPerType
        {
            get { return m_iBallsPerType; }
            set { m_iBallsPerType = value; }
        }
        public int Count
        {
            // Total balls, the product of types and balls per type, for example 3 x 4 = 12 at the
            // defaults.
            get { return m_iNumTypes * m_iBallsPerType; }
        }
        
        public int MaxError
        {
            get { return m_iMaxError; }
            set { m_iMaxError = value; }
        }
        
        public int MaxStages
        {
            get { return m_iMaxStages; }
            set { m_iMaxStages = value; }
        }
        
        public float MaxSpeed
        {
            get { return m_fMaxSpeed; }
            set { m_fMaxSpeed = value; }
        }
        public float MinSpeed
        {
            get { return m_fMinSpeed; }
            set { m_fMinSpeed = value; }
        }
        public float SpawnRate
        {
            get { return m_fSpawnRate; }
            set { m_fSpawnRate = value; }
        }
        
        public uint Mode
        {
            get { return m_uBallMode; }
            set { m_uBallMode = value; }
        }
    }
    
    /// <summary>
    /// Word memory settings: time per word, and the minimum and maximum word counts with a step
    /// size, from which NumStages is derived.
    /// </summary>
    class Tiger_Game_Data_Memory_Words : Tiger_Game_Data
    {
        protected int m_iTimePerWord;
        protected int m_iMinWords;
        protected int m_iMaxWords;
        protected int m_iWordsToAdd;

        public Tiger_Game_Data_Memory_Words(TIGER_GAME_TYPE eType)
        : base(eType)
        {
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSaved = base.SaveToStream(hStream, hWriter, hFormatter);
            
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            // The save object's fields are listed in a different order from the class, which does
            // not matter because each is set by name.
            hData.m_iMaxWords = m_iMaxWords;
            hData.m_iMinWords = m_iMinWords;
            hData.m_iTimePerWord = m_iTimePerWord;
            hData.m_iWordsToAdd = m_iWordsToAdd;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            const int iEndTag = 314931707;
            hWriter.Write(iEndTag);
            return bSaved;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bLoaded = base.LoadFromStream(hStream, hReader, hFormatter);
            int iTag = hReader.ReadInt32();
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iMaxWords = hData.m_iMaxWords;
                m_iMinWords = hData.m_iMinWords;
                m_iTimePerWord = hData.m_iTimePerWord;
                m_iWordsToAdd = hData.m_iWordsToAdd;
            }
            else
            {
                bLoaded = false;
            }
            
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 314931707)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        /// <summary>
        /// eLevel is ignored: every level gets 1 per word, 3 to 30 words and steps of 3.
        /// </summary>
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iTimePerWord = 1;
            m_iMinWords = 3;
            m_iMaxWords = 30;
            m_iWordsToAdd = 3;
        }
        
        // Accessors/Mutators
        public int TimePerWord
        {
            get { return m_iTimePerWord; }
            set { m_iTimePerWord = value; }
        }
        public int MinWords
        {
            get { return m_iMinWords; }
            set { m_iMinWords = value; }
        }
        public int MaxWords
        {
            get { return m_iMaxWords; }
            set { m_iMaxWords = value; }
        }
        public int NumStages
        {
            // Integer division truncates, so with the defaults (30 - 3) / 3 + 1 = 10, while min 3,
            // max 10 and step 3 give 7 / 3 + 1 = 3; a WordsToAdd of 0 throws
            // DivideByZeroException.
            get { return ((m_iMaxWords - m_iMinWords) / m_iWordsToAdd) + 1; }
        }
        public int WordsToAdd
        {
            get { return m_iWordsToAdd; }
            set { m_iWordsToAdd = value; }
        }

        [Serializable]
        private class SaveData_V0
        {
            public int m_iTimePerWord;
            public int m_iMinWords;
            public int m_iMaxWords;
            public int m_iWordsToAdd;
        }
    }
    
    /// <summary>
    /// Nominoes settings: board size, largest piece size, and how many pieces there are of each
    /// size.
    /// </summary>
    class Tiger_Game_Data_Nominoes : Tiger_Game_Data
    {
        protected int m_iSizeX;
        protected int m_iSizeY;

        protected int m_iMaxPieceSize;
        /// <summary>
        /// Index i holds the number of pieces made of i + 1 squares; the array length is expected
        /// to equal m_iMaxPieceSize.
        /// </summary>
        protected int[] m_haiSizeCounts;

        public Tiger_Game_Data_Nominoes(TIGER_GAME_TYPE eType)
        : base(eType)
        {
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bSaved = base.SaveToStream(hStream, hWriter, hFormatter);
            
            const int iTag = 0;
            hWriter.Write(iTag);
            
            // Save data
            SaveData_V0 hData = new SaveData_V0();
            // Only the array reference goes into the save object; the formatter then writes its
            // elements, and loading replaces the field with the newly deserialized array.
            hData.m_haiSizeCounts = m_haiSizeCounts;
            hData.m_iMaxPieceSize = m_iMaxPieceSize;
            hData.m_iSizeX = m_iSizeX;
            hData.m_iSizeY = m_iSizeY;
            
            // Binary serialise
            hFormatter.Serialize(hStream, hData);
            
            const int iEndTag = 2147155369;
            hWriter.Write(iEndTag);
            return bSaved;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bLoaded = base.LoadFromStream(hStream, hReader, hFormatter);
            int iTag = hReader.ReadInt32();
            if (iTag == 0)
            {
                // Load data
                SaveData_V0 hData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_haiSizeCounts = hData.m_haiSizeCounts;
                m_iMaxPieceSize = hData.m_iMaxPieceSize;
                m_iSizeX = hData.m_iSizeX;
                m_iSizeY = hData.m_iSizeY;
            }
            else
            {
                bLoaded = false;
            }
            
            int iEndTest = hReader.ReadInt32();
            if (iEndTest != 2147155369)
            {
                bLoaded = false;
            }
            
            return bLoaded;
        }
        
        /// <summary>
        /// eLevel is ignored: every level gets a 6 by 6 board with pieces of up to 6 squares.
        /// </summary>
        public override void SetDefaults(TIGER_WORKOUT_LEVEL eLevel)
        {
            m_iSizeX = 6;
            m_iSizeY = 6;
            m_iMaxPieceSize = 6;
            
            // The array is sized from m_iMaxPieceSize, so the six assignments below rely on that
            // value being 6.
            m_haiSizeCounts = new int[m_iMaxPieceSize];
            // Sizes 1 to 3 get no pieces; there are 5 pieces of 4 squares, 2 of 5 and 1 of 6,
            // which is 8 pieces in all.
            m_haiSizeCounts[0] = 0;
            m_haiSizeCounts[1] = 0;
            m_haiSizeCounts[2] = 0;
            m_haiSizeCounts[3] = 5;
            m_haiSizeCounts[4] = 2;
            m_haiSizeCounts[5] = 1;
            
            // Summing count times size gives 5*4 + 2*5 + 1*6 = 36 squares, equal to the 6 x 6
            // board area.
            int iNumTiles = 0;
            for (int i = 0; i < m_iMaxPieceSize; ++i)
                iNumTiles += m_haiSizeCounts[i] * (i + 1);
        }
        
        // Accessors/Mutators
        public int GetSizeCounts(int iSize)
        {
            // iSize is 1-based: GetSizeCounts(4) reads index 3 and returns 5 with the defaults; 0
            // or a value above the array length throws IndexOutOfRangeException.
            return m_haiSizeCounts[iSize - 1];
        }
        public int[] SizeCountArray
        {
            // Returns the stored array itself, so changes a caller makes to it change these
            // settings.
            get { return m_haiSizeCounts; }
        }
        public int SizeX
        {
            get { return m_iSizeX; }
            set { m_iSizeX = value; }
        }
        public int SizeY
        {
            get { return m_iSizeY; }
            set { m_iSizeY = value; }
        }
        public int NumPieces
        {
            // Adds up every per-size count, giving 8 with the defaults; it loops to
            // m_iMaxPieceSize, so that value must not exceed the array length.
            get {
                int iCount = 0;
                for (int i = 0; i < m_iMaxPieceSize; ++i)
                    iCount += m_haiSizeCounts[i];
                return iCount;
            }
        }
        public int MaxPieceSize
        {
            get { return m_iMaxPieceSize; }
            // The setter changes only the number and leaves m_haiSizeCounts at its current length.
            set { m_iMaxPieceSize = value; }
        }
        
        [Serializable]
        private class SaveData_V0
        {
            public int m_iSizeX;
            public int m_iSizeY;
            public int m_iMaxPieceSize;
            public int[] m_haiSizeCounts;
        }
    }
}
