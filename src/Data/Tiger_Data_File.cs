/*
 * Loads a UTF-16, tab-separated text file into one header and a list of entries. The constructor
 * passes lines to Tiger_Data_File_Header.ParseLine until it reports the start of the list. Each
 * later line becomes a Tiger_Data_File_Entry, built with the header's difficulty column. All state
 * is set in the constructor and only read afterwards.
 */
namespace BrainTrainer
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    class Tiger_Data_File
    {
        protected bool m_bExists;
        protected Tiger_Data_File_Header m_hxHeader;
        protected List<Tiger_Data_File_Entry> m_hlxEntries;


        public Tiger_Data_File(string hxPath)
        {
            m_bExists = false;
            m_hxHeader = null;
            m_hlxEntries = null;
            // Any open or read failure lands in the empty catch and leaves Exists false, with the
            // header and list holding whatever was parsed so far.
            try
            {
                using (System.IO.StreamReader hxSR = new System.IO.StreamReader(hxPath, new UnicodeEncoding()))
                {
                    m_hxHeader = new Tiger_Data_File_Header();
                    m_hlxEntries = new List<Tiger_Data_File_Entry>(16);


                    string hxLine = hxSR.ReadLine();
                    while (hxLine!=null)
                    {
                        // ParseLine returns false only for the StartList line, which is consumed
                        // here. Without that tag the whole file is read as header and no entries
                        // are loaded.
                        if (!m_hxHeader.ParseLine(hxLine))
                        {
                            break;
                        }
                        hxLine = hxSR.ReadLine();
                    }

                    string hxContent = hxSR.ReadLine();
                    while (hxContent != null)
                    {
                        Tiger_Data_File_Entry hxEntry = new Tiger_Data_File_Entry(m_hxHeader.Difficulty, hxContent);

                        // Lines whose fields are all commented out, and lines with a blank first
                        // field, are skipped.
                        if (!hxEntry.IsEmpty() && hxEntry.GetField(0)!=null && hxEntry.GetField(0).CompareTo("") != 0)
                        {
                            m_hlxEntries.Add(hxEntry);
                        }

                        hxContent = hxSR.ReadLine();
                    }

                    m_bExists = true;

                }
            }
            catch (Exception)
            { }
        }

        public Tiger_Data_File_Entry GetDataEntry(int iIndex)
        {
            if (m_hlxEntries == null)
            {
                return null;
            }

            return m_hlxEntries[iIndex];
        }

        public Tiger_Data_File_Header GetHeader()
        {
            return m_hxHeader;
        }

        public bool Exists
        {
            get
            {
                return m_bExists;
            }
        }

        public int NumDataEntries
        {
            get
            {
                if (m_hlxEntries == null)
                {
                    return 0;
                }

                return m_hlxEntries.Count;
            }
        }
    }
}
