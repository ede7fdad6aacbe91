// A player's profile: the history of the games he has played (kept in Profile.tpf by Tiger_Profile_System).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    /// <summary>
    /// Keeps one player's score history and writes it as an int version (0), the history's own
    /// data, then a fixed end marker; LoadFromStream reads the same three parts in that order.
    /// </summary>
    class Tiger_Profile : Tiger_Saveable_No_Serialization
    {
        protected Tiger_Score_History m_hScoreHistory;

        public Tiger_Profile()
        {
            m_hScoreHistory = new Tiger_Score_History();
        }

        /// <summary>
        /// Passes the record straight to the current history object, which LoadFromStream may later
        /// replace with a new one.
        /// </summary>
        public void Record(Tiger_Score_Record hRecord)
        {
            m_hScoreHistory.Record(hRecord);
        }

        public Tiger_Score_History ScoreHistory
        {
            get { return m_hScoreHistory; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveToStream(BinaryWriter hWriter)
        {
            // Any exception, or a false from the history, gives false; bytes already written stay
            // in the stream.
            try
            {
                int iVersion = 0;
                hWriter.Write(iVersion);

                if (!m_hScoreHistory.SaveToStream(hWriter))
                {
                    return false;
                }

                int iEndMarker = 1347571782;
                hWriter.Write(iEndMarker);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool LoadFromStream(BinaryReader hReader)
        {
            try
            {
                int iVersion = hReader.ReadInt32();
                if (iVersion != 0)
                {
                    return false;
                }

                // Reads into a fresh history and assigns it only after it loads, so a failed
                // history load keeps the existing one.
                Tiger_Score_History hHistory = new Tiger_Score_History();
                if (!hHistory.LoadFromStream(hReader))
                {
                    return false;
                }
                m_hScoreHistory = hHistory;

                // The end marker must match the value SaveToStream writes, which shows the reader
                // stopped where the writer did.
                int iEndMarker = hReader.ReadInt32();
                if (iEndMarker != 1347571782)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
