// The display geometry the form hands to every screen (the drawable client area).
using System;
using System.Drawing;

namespace BrainTrainer
{
    [Serializable]
    public class DisplayData
    {
        protected Rectangle m_xClientRect;

        public Rectangle ClientRect
        {
            get { return m_xClientRect; }
            set { m_xClientRect = value; }
        }

        // C++/CLI operator== and operator=, called by name (WordGridInterface.SetDisplayData).
        public bool op_Equality(DisplayData hOther)
        {
            return m_xClientRect == hOther.m_xClientRect;
        }

        public void op_Assign(DisplayData hOther)
        {
            m_xClientRect = hOther.m_xClientRect;
        }
    }
}
