/*
 * Reads the header lines of a data file, each a tag name followed by a tab and a value, and stores
 * the value for each tag. Tags are matched case-insensitively against s_haxParserTags. A tag's
 * position in that array is the TIGER_FILE_TAG_TYPE number used to index m_haxValues. Difficulty
 * and NumFields values are parsed as integers into their own fields, and other values are kept as
 * lowercase strings. ParseLine is called once per line and returns false on the StartList tag to
 * end the header.
 */
namespace BrainTrainer
{
    using System;

    class Tiger_Data_File_Header
    {
        protected string[] m_haxValues;
        protected Int32 m_iNumFields;
        protected Int32 m_iDifficultyField;
        protected static string[] s_haxParserTags;

        public Tiger_Data_File_Header()
        {
            m_iNumFields = 0;
            m_iDifficultyField = -1;
            m_haxValues = new string[(int)TIGER_FILE_TAG_TYPE.TYPE_COUNT];
            for (int i = 0; i < (int)TIGER_FILE_TAG_TYPE.TYPE_COUNT; i++)
            {
                m_haxValues.SetValue(null, i);
            }
        }

        /// <summary>
        /// Returns true to keep reading on blank, commented, unknown or value-less lines; a tag
        /// without a value changes nothing.
        /// </summary>
        public bool ParseLine(string hxLine)
        {
            string[] haxFields = hxLine.Split(new char[] {'\t'});
            Int32 i;

            if (haxFields.Length == 0)
            {
                return true;     // this was really an empty line
            }

            string[] haxTrimmedFields = new string[haxFields.Length];
            
            for (int j = 0; j < haxFields.Length; j++)
            {
                if (!haxFields[j].StartsWith("//"))
                {
                    // Lowercasing here makes the tag match case-insensitive, but it also
                    // lowercases every stored value.
                    haxTrimmedFields.SetValue(haxFields[j].ToLower(), j);
                }
                else
                {
                    haxTrimmedFields.SetValue("", j);
                }
            }
            if (haxTrimmedFields[0].Length == 0)
            {
                return true;     // this was an empty line
            }

            for (i = 0; i < (int) TIGER_FILE_TAG_TYPE.TYPE_COUNT; i++ )
            {
                if (string.Compare(s_haxParserTags[i].ToLower(), haxTrimmedFields[0]) == 0)
                {
                    break;
                }
            }
            if (i == (int)TIGER_FILE_TAG_TYPE.TYPE_COUNT)
            {
                return true;     // this was a non-existent tag
            }
            if (i == (int)TIGER_FILE_TAG_TYPE.TYPE_STARTLIST)
            {
                return false;    // success - return false to end parse!
            }

            if (haxTrimmedFields.Length > 1)
            {
                if (i == (int)TIGER_FILE_TAG_TYPE.TYPE_DIFFICULTY)
                {
                    // A value that is not an integer keeps the earlier number, which is -1 by
                    // default for Difficulty and 0 for NumFields.
                    try
                    {
                        m_iDifficultyField = Convert.ToInt32(haxTrimmedFields[1]);
                    }
                    catch (Exception)
                    { }
                }
                else if (i == (int)TIGER_FILE_TAG_TYPE.TYPE_NUMFIELDS)
                {
                    try
                    {
                        m_iNumFields = Convert.ToInt32(haxTrimmedFields[1]);
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    m_haxValues.SetValue(haxTrimmedFields[1], i);
                }
            }
            return true;
        }

        public string GetTagValue(TIGER_FILE_TAG_TYPE eTag)
        {
            return m_haxValues[(int)eTag];
        }
        public int NumFields
        {
            get 
            {
                return m_iNumFields;
            }
        }
        public int Difficulty
        {
            get
            {
                return m_iDifficultyField;
            }
        }
        static Tiger_Data_File_Header()
        {
            // The order of these names must follow the TIGER_FILE_TAG_TYPE values, because
            // ParseLine uses a name's index as its tag number.
            s_haxParserTags = new string[] {
                "Class", "SubClass1", "SubClass2", "Question", "Answer", "Difficulty", "NumFields", "StartList"
            };
        }
    }
}
