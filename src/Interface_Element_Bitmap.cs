/*
 * Draws one image scaled into a rectangle on a form and saves or restores its placement. The
 * element keeps a position, a size, a visibility flag and the image. Render draws the image into
 * that rectangle only when the element is enabled, and HandleMouse hit-tests the same rectangle.
 * SaveToStream writes a version number, a serialized snapshot of the plain fields, the image
 * through the shared Tiger_Handle_Saver, then an end tag. LoadFromStream must read these back in
 * exactly that order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrainTrainer
{
    class Interface_Element_Bitmap : Interface_Element
    {
        protected Image m_hBitmap;
        protected Int32 m_iPosX;
        protected Int32 m_iPosY;
        protected Int32 m_iSizeX;
        protected Int32 m_iSizeY;
        protected bool m_bEnabled;

        public Interface_Element_Bitmap(Image hBitmap, Int32 iPosX, Int32 iPosY, Int32 iSizeX, Int32 iSizeY, bool bEnabled)
        {
            m_hBitmap = hBitmap;
            m_iPosX = iPosX;
            m_iPosY = iPosY;
            m_iSizeX = iSizeX;
            m_iSizeY = iSizeY;
            m_bEnabled = bEnabled;
        }

        /// <summary>
        /// Leaves every field at its default, including a null image and the disabled state, so the
        /// instance is only usable after LoadFromStream fills it.
        /// </summary>
        public Interface_Element_Bitmap()
        {
        }

        /// <summary>
        /// Holds the plain fields that pass through the formatter; the image is stored separately
        /// by the handle saver, so it is absent here.
        /// </summary>
        [Serializable]
        class SaveData_V0
        {
            public Int32 m_iPosX;
            public Int32 m_iPosY;
            public Int32 m_iSizeX;
            public Int32 m_iSizeY;
            public bool m_bEnabled;
        };

        public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bResult = true;

            const Int32 iVersion = 0;
            hWriter.Write(iVersion);

            SaveData_V0 setData = new SaveData_V0();
            setData.m_bEnabled = this.m_bEnabled;
            setData.m_iPosX = this.m_iPosX;
            setData.m_iPosY = this.m_iPosY;
            setData.m_iSizeX = this.m_iSizeX;
            setData.m_iSizeY = this.m_iSizeY;

            hFormatter.Serialize(hStream, setData);
            Tiger_Handle_Saver hSaver = Tiger_Handle_Saver.Instance;
            // The image is cast to ISerializable and stored through the shared saver after the
            // snapshot, so loading must fetch it at the same position in the stream.
            hSaver.SaveSerializableHandle((System.Runtime.Serialization.ISerializable)m_hBitmap, hStream, hWriter, hFormatter);

            // Fixed sentinel that LoadFromStream reads back and compares; the constant there must
            // stay equal to this one.
            const Int32 iEndTag = 1585996407;
            hWriter.Write(iEndTag);

            return bResult;
        }

        public override bool LoadFromStream(Tiger_Interface hInterface, System.IO.Stream hStream, System.IO.BinaryReader hReader, System.Runtime.Serialization.IFormatter hFormatter)
        {
            bool bResult = true;

            Int32 iVersion = hReader.ReadInt32();

            // Any version other than 0 fails the load and leaves the fields as they were, but the
            // end tag is still read below.
            if (iVersion != 0)
            {
                bResult = false;
            }
            else
            {
                SaveData_V0 setData = (SaveData_V0)hFormatter.Deserialize(hStream);
                this.m_bEnabled = setData.m_bEnabled;
                this.m_iPosX = setData.m_iPosX;
                this.m_iPosY = setData.m_iPosY;
                this.m_iSizeX = setData.m_iSizeX;
                this.m_iSizeY = setData.m_iSizeY;
                this.m_hBitmap = (System.Drawing.Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
            }

            const Int32 iEndTag = 1585996407;

            Int32 iReadEndTag = hReader.ReadInt32();
            if (iReadEndTag != iEndTag)
            {
                bResult = false;
            }

            return bResult;
        }

        public override void Render(PaintEventArgs hArgs)
        {
            if (m_bEnabled)
            {
                hArgs.Graphics.DrawImage(m_hBitmap, m_iPosX, m_iPosY, m_iSizeX, m_iSizeY);
            }
        }

        public override void SetPosition(Int32 iX, Int32 iY)
        {
            m_iPosX = iX;
            m_iPosY = iY;
        }

        public override void SetSize(Int32 iX, Int32 iY)
        {
            m_iSizeX = iX;
            m_iSizeY = iY;
        }

        public override Size GetSize()
        {
            Size hSize = new Size(m_iSizeX, m_iSizeY);
            return (hSize);
        }

        public override Point GetPosition()
        {
            Point hPos = new Point(m_iPosX, m_iPosY);
            return (hPos);
        }

        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            // Rectangle.Contains includes the left and top edges and excludes the right and
            // bottom, so with position 10 and width 20, X values 10 to 29 hit. The event type is
            // ignored and no state changes; the result only tells the caller whether the pointer
            // is over the image.
            Rectangle hRecBounds = new Rectangle(m_iPosX, m_iPosY, m_iSizeX, m_iSizeY);

            return (hRecBounds.Contains(hArgs.X, hArgs.Y));
        }

        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }

        public Image Image
        {
            get
            {
                return (m_hBitmap);
            }
        }
    }
}
