/*
 * Tracks progress in a jigsaw stage as a count of placed pieces against a piece total read from
 * the game options. Place advances the count, and Finished and PercentComplete report on it.
 * SaveToStream and LoadFromStream write and read the two counts after the base game's data, framed
 * by a version number and a fixed end marker.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    internal class Tiger_Game_Jigsaw : Tiger_Game
    {
        public Tiger_Game_Jigsaw()
        {
            m_eType = TIGER_GAME_TYPE.TIGER_GAME_TYPE__JIGSAW;
        }

        public override void Initialise()
        {
            base.Initialise();

            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();

            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Cannot retrieve game options");
            }
            else
            {
                m_iPieces = hOptions.Jigsaw.Count;
                m_iPiecesPlaced = 0;
            }
        } // Initialise

        public override void StartGame()
        {
            // Starting clears progress but keeps the piece total set by Initialise.
            m_iPiecesPlaced = 0;
        }

        public override void Shutdown()
        {
            m_iPiecesPlaced = 0;
            m_iPieces = 0;
        }

        public override void HandleTimer(int iInterval)
        {
        } // HandleTimer

        [Serializable]
        class SaveData_V0
        {
            public int m_iPieces;
            public int m_iPiecesPlaced;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Writes in this order: the base data, a version int of 0, the serialized counts, then
            // the end marker. LoadFromStream must read in exactly the same order.
            base.SaveToStream(hStream, hWriter, hFormatter);

            const int iTestVersion = 0;
            hWriter.Write(iTestVersion);

            SaveData_V0 hSaveData = new SaveData_V0();
            hSaveData.m_iPieces = m_iPieces;
            hSaveData.m_iPiecesPlaced = m_iPiecesPlaced;
            hFormatter.Serialize(hStream, hSaveData);

            const int iTigerFileFormatGameEndMarker = 619200173;
            hWriter.Write(iTigerFileFormatGameEndMarker);

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            // The base result is kept, and a version or end-marker mismatch turns it false. The
            // end marker is read whether or not the version matched.
            bool bSuccess = base.LoadFromStream(hStream, hReader, hFormatter);

            const int iTestVersion = 0;
            int iVersion = hReader.ReadInt32();
            if (iVersion != iTestVersion)
            {
                bSuccess = false;
            }
            else
            {
                SaveData_V0 hSaveData = (SaveData_V0)hFormatter.Deserialize(hStream);

                m_iPieces = hSaveData.m_iPieces;
                m_iPiecesPlaced = hSaveData.m_iPiecesPlaced;
            }

            const int iExpectedEndMarker = 619200173;
            int iActualEndMarker = hReader.ReadInt32();
            if (iActualEndMarker != iExpectedEndMarker)
            {
                bSuccess = false;
            }

            return (bSuccess);
        }

        /// <summary>
        /// Feedback from the current selection. 
        /// </summary>
        public TIGER_CHOICE_FEEDBACK Place(int iPiece)
        {
            // The piece number is not checked; each call counts one more piece. COMPLETE is
            // returned only on the call that makes the count equal the total, e.g. the 12th of 12.
            ++m_iPiecesPlaced;
            if (m_iPiecesPlaced == m_iPieces)
            {
                return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_COMPLETE;
            }
            else
            {
                return TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_GOOD;
            }
        }

        public override bool Finished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // A zero total, as after Shutdown or before Initialise, never counts as finished
                // even though zero pieces are placed.
                if ((m_iPieces != 0) && (m_iPieces == m_iPiecesPlaced))
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
        }

        public int PercentComplete
        {
            get
            {
                // Gives an integer percentage rounded down, e.g. 7 of 12 gives 700 / 12 = 58.
                // Pieces must be nonzero or the division throws.
                return ((m_iPiecesPlaced * 100) / m_iPieces);
            }
        }

        public int PiecesPlaced
        {
            get
            {
                return (m_iPiecesPlaced);
            }
        }

        public int Pieces
        {
            get
            {
                return (m_iPieces);
            }
        }

        protected int m_iPieces;
        protected int m_iPiecesPlaced;
    } // Tiger_Game_Jigsaw
} // BrainTrainer
