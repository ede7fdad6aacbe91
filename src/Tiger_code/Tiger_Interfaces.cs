/*
 * Declares the shared callback delegates, a grid placement struct, two save and load contracts and
 * an exception category enum used across the puzzle code. The choice delegates return a
 * TIGER_CHOICE_FEEDBACK value for the chosen index, while the toggle, notify and invalidate
 * delegates return nothing. The two saveable interfaces differ only in whether the raw Stream and
 * an IFormatter are passed alongside the binary reader or writer.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

//=====================================================================

namespace BrainTrainer
{
    //=====================================================================

    internal delegate void Tiger_Button_Toggle(int iButtonID,bool bRaised);
    /// <summary>
    /// Callback given the index of a chosen jigsaw piece, which answers with feedback on that
    /// choice.
    /// </summary>
    internal delegate TIGER_CHOICE_FEEDBACK Tiger_Jigsaw_Place(int iPiece);
    internal delegate TIGER_CHOICE_FEEDBACK Tiger_NPuzzle_Choose(int iTile);
    internal delegate void Tiger_Notify_Capture(int iButtonID, bool bCapture);
    internal delegate void Tiger_Notify_Rotate(int iButtonID, int iRotation);
    /// <summary>
    /// Unlike the other choice callbacks, a word search choice is identified by a pair of indices
    /// rather than one.
    /// </summary>
    internal delegate TIGER_CHOICE_FEEDBACK Tiger_Word_Search_Choose(int iPrimary, int iSecondary);

    //=====================================================================

    internal delegate void Tiger_Invalidate();

    //===============================================================

    internal delegate void Tiger_Invalidate_Area(Rectangle xArea);

    //=====================================================================
    // Structures
    //=====================================================================

    internal struct Tiger_Grid_Place
    {
        public int              m_iPlace;
        public TIGER_GRID_DIRECTION  m_eDirection;
    };

    //=====================================================================

    internal interface Tiger_Saveable
    {
        /// <summary>
        /// Both methods report their outcome as a bool, so a caller can test success without
        /// catching an exception.
        /// </summary>
        bool                    SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter);
        bool                    LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter);
    }

    /// <summary>
    /// For types whose state is written field by field with a reader or writer alone, with no
    /// formatter or stream.
    /// </summary>
    internal interface Tiger_Saveable_No_Serialization
    {
        bool                    SaveToStream(BinaryWriter hWriter);
        bool                    LoadFromStream(BinaryReader hReader);
    }

    //=====================================================================
    // Exception

    internal enum TIGER_EXCEPTION_TYPE
    {
        /// <summary>
        /// GENERIC and USER are the only categories, with explicit values 0 and 1.
        /// </summary>
        GENERIC=            0,
        USER=               1,
    }
  
    //=======================================================
}
