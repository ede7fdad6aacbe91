/*
 * Holds an in-memory list of magic squares and persists it to a binary file with UTF-16 strings.
 * SaveToFile writes a type marker string and then the block produced by SaveToStreamInt: a version
 * int, a count, each square's own data, and a trailing int marker. LoadFromFile checks the type
 * marker before handing the reader to LoadFromStreamInt, which reads the same layout in the same
 * order and appends each square to the list. GetRandomSquareIndex picks uniformly among the stored
 * squares of one order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

//===============================================================

namespace BrainTrainer
{
    //===============================================================
    // This encapsulates a database of magic squares

    internal class Tiger_Magic_Square_DB
    {
        //===============================================================
        // Constructor

        public Tiger_Magic_Square_DB()
        {
            // The capacity of 16 only presizes the list; it grows as squares are added.
            m_hlxDB = new List<Tiger_Magic_Square>(16);
        }

        //===============================================================
        // Open

        public void LoadFromFile(string hFileName)
        {
            // Use binary reader on open file stream

            BinaryReader hReader = new BinaryReader(File.Open(hFileName, FileMode.Open, FileAccess.Read), Encoding.Unicode);

            // all ok?

            if (hReader != null)
            {
                // read type marker

                string hFileType;
                // Must match the marker SaveToFile writes exactly, since String.Compare here is
                // case-sensitive.
                string hRequested = "TIGER_BRAIN_TRAINER_FILE";

                // ReadString reads a length prefix and then characters in the reader's Unicode
                // encoding, so the file must have been written with the same encoding.
                hFileType = hReader.ReadString();

                // Check for correct type of file

                if (String.Compare(hRequested, hFileType) == 0)
                    LoadFromStreamInt(hReader);
                else
                    throw (new Tiger_Generic_Exception("Unrecognised file type"));
            }
            else
                throw (new Tiger_Generic_Exception("Could not open file"));

            hReader.Close();
        }

        //===============================================================
        // Save

        public void SaveToFile(string hFileName)
        {
            // Use binary writer on open file stream

            BinaryWriter hWriter = new BinaryWriter(File.Open(hFileName, FileMode.Create), Encoding.Unicode);

            // Write type marker

            string hMarker = "TIGER_BRAIN_TRAINER_FILE";

            // Written before the versioned block so LoadFromFile can reject other files before
            // reading any counts.
            hWriter.Write(hMarker);

            // Write out state

            SaveToStreamInt(hWriter);
            hWriter.Close();
        }

        //===============================================================
        // Load from a stream

        public void LoadFromStreamInt(BinaryReader hStream)
        {
            // version of serialization

            int iVersion=hStream.ReadInt32();

            // versions

            if (iVersion==0)
            {
                // Read count

                int iCount = hStream.ReadInt32();

                // process squares

                for (int iIndex=0; iIndex<iCount; iIndex++)
                {
                    Tiger_Magic_Square hSquare = new Tiger_Magic_Square();
                    // Each square reads its own fields from the current position, so squares must
                    // be read back in the order they were written.
                    hSquare.LoadFromStreamInt(hStream);
                    // Loaded squares are appended after any already in the list rather than
                    // replacing them.
                    m_hlxDB.Add(hSquare);
                }
            }	
            else
                throw (new Tiger_Generic_Exception("Error - unrecognised version"));

            // check marker

            int iMarker=hStream.ReadInt32();
	    }

        //===============================================================
        // Save to a stream

        public void SaveToStreamInt(BinaryWriter hStream)
        {
            // Version=0;

            int iVersion = 0;
            // Version 0 is the only value LoadFromStreamInt accepts; any other value makes it
            // throw.
            hStream.Write(iVersion);

            // Write count

            int iCount = m_hlxDB.Count;
            hStream.Write(iCount);

            // Process squares

            for (int iIndex=0; iIndex<iCount; iIndex++)
            {
                m_hlxDB[iIndex].SaveToStreamInt(hStream);
            }

            // Write marker

            int iMarker = 107241271;
            // Closing int after the squares; LoadFromStreamInt reads it last, so the reader ends
            // past the whole block.
            hStream.Write(iMarker);
        }

        //===============================================================
        // Add a square

        public void AddMagicSquare(Tiger_Magic_Square hSquare)
        {
            m_hlxDB.Add(hSquare);
        }

        //===============================================================
        // Retrieve

        public Tiger_Magic_Square GetSquare(int iIndex)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Length-1.
            return(m_hlxDB[iIndex]);
        }

        //===============================================================
        // Get the index of a random square of the given order

        public int GetRandomSquareIndex(int iOrder)
        {
            // count them

            int iCount=0;

            for (int iIndex=0; iIndex<m_hlxDB.Count; iIndex++)
            {
                if (m_hlxDB[iIndex].Order==iOrder)
                    iCount++;
            }

            // Random number

            System.Random hRandom=new System.Random();
            // Next(0, iCount) returns a value from 0 to iCount-1; with iCount 0 it returns 0, and
            // the search below then finds no match.
            int iRandom=hRandom.Next(0,iCount);

            // Find it

            int iCount2=0;
            int iResult=-1;

            for (int iIndex=0; iIndex<m_hlxDB.Count; iIndex++)
            {    
                if (m_hlxDB[iIndex].Order==iOrder)
                {
                    // Worked case: orders 3,4,3,5,3 with iOrder 3 give iCount 3; if iRandom is 1,
                    // the second order-3 square is found at index 2, and 2 is returned.
                    if (iCount2==iRandom)
                    {
                        iResult=iIndex;
                        break;
                    }
                    iCount2++;    
                }
            }
        
            // Returns -1 when no square of the given order exists; passing that to GetSquare would
            // throw.
            return(iResult);
        }

        //===============================================================
        // Get count

        public int Length
        {
            get
            {
                int iCount=m_hlxDB.Count;
                return(iCount);
            }
        }

        //===============================================================
        // Class fields

        protected List<Tiger_Magic_Square> m_hlxDB;

        //===============================================================
    }

    //===============================================================
}
