using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
  /// <summary>
  /// Creates a grid with word-search presentation.
  /// Also handles mouse interaction with the user.
  /// </summary>
  class Interface_Element_Word_Search : Interface_Element
  {
    /// <summary>
    /// Field layout of this class is the saved form of version 0. Changing or reordering fields
    /// breaks reading of existing saves, so a new layout should get its own class and version
    /// number.
    /// </summary>
    [Serializable()]
    class SaveData_V0
    {
      public bool m_bGridExists;
      public bool m_bSurroundExists;
      public bool m_bBorderExists;
      /// <summary>
      /// Count of lozenge elements written after the child elements, or -1 when the lozenge list
      /// was null. The loader relies on -1 to leave the list null.
      /// </summary>
      public int m_iNumLozengesREF;
      public List<int[]> m_hlaiLozengeCoords;
      /// <summary>
      /// Kept apart from the lozenge element count. It is the number of entries in the coordinate
      /// list that lozenges are rebuilt from.
      /// </summary>
      public int m_iNumLozenges;
      public int m_iPrimarySelection;
      public int m_iSecondarySelection;
      public bool m_bDown;
    }

    /// <summary>
    /// List of Lozenge coords
    /// </summary>
    protected List<int[]> m_hlaiLozengeCoords;
    /// <summary>
    /// Number of Lozenges
    /// </summary>
    protected int m_iNumLozenges;
    /// <summary>
    /// Displays the internal grid
    /// </summary>
    protected Interface_Element_Char_Grid m_hGrid;
    /// <summary>
    /// Displays the surround
    /// </summary>
    protected Interface_Element_Surround m_hSurround;
    /// <summary>
    /// Displays the grid (internal, border), between the grid and the surround
    /// </summary>
    protected Interface_Element_Surround m_hBorder;

    /// <summary>
    /// List of Lozenges
    /// </summary>
    protected List<Interface_Element_Lozenge> m_hlxLozenges;
    /// <summary>
    /// The first coordinate of the grid that was clicked. Set to -1 when inactive
    /// </summary>
    protected int m_iPrimarySelection;
    /// <summary>
    /// The current coordinate of the grid that the mouse is over, if it's a potential candidate.
    /// </summary>
    protected int m_iSecondarySelection;
    /// <summary>
    /// Is the mouse down?
    /// </summary>
    protected bool m_bDown;

    /// <summary>
    /// Raised when the user chooses a pair of squares
    /// </summary>
    protected event Tiger_Word_Search_Choose m_heChooseEvent;
    /// <summary>
    /// Raised when this element needs redrawing
    /// </summary>
    protected event Tiger_Invalidate m_heInvalidateEvent;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="iSpaceX">Horizontal space</param>
    /// <param name="iSpaceY">Vertical space</param>
    /// <param name="iPosX">Horizontal position</param>
    /// <param name="iPosY">Vertical position</param>
    /// <param name="iSizeX">Horizontal squares</param>
    /// <param name="iSizeY">Vertical squares</param>
    /// <param name="hasChars">The squares themselves</param>
    /// <param name="hInterface">The interface to send callbacks to</param>
    public Interface_Element_Word_Search(int iSpaceX,int iSpaceY,int iPosX,int iPosY,int iSizeX,int iSizeY,char[] hasChars,WordGridInterface hInterface)
    {
      int iMarg, iMarg2, iMarg3;
      Size hTempSurround;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SHADOW);
      // Half of each surround style's width is used as a margin on each side. For example, a
      // shadow width of 10 and a dash width of 6 give iMarg3 = 5, iMarg2 = 3 and iMarg = 8, so the
      // grid gets 16 pixels less space on each axis.
      iMarg3 = hTempSurround.Width / 2;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SQUARE_DASH);
      iMarg2 = hTempSurround.Width / 2;

      iMarg = iMarg2 + iMarg3;
      m_hGrid = Interface_Element_Char_Grid.CreateToSize(
        iSpaceX - (iMarg * 2),
        iSpaceY - (iMarg * 2),
        iPosX + iMarg,
        iPosY + iMarg,
        iSizeX,
        iSizeY,
        true,
        hasChars
      );

      // The surround and border are sized from the grid's actual size, not from the space offered,
      // so they fit the grid that CreateToSize produced.
      Size hGridSize = m_hGrid.GetSize();
      m_hSurround = new Interface_Element_Surround(
        iPosX,
        iPosY,
        hGridSize.Width + (iMarg * 2),
        hGridSize.Height + (iMarg * 2),
        TIGER_SURROUND_STYLE.STYLE_SHADOW
      );

      // The border sits inside the shadow by iMarg3, leaving iMarg2 between it and the grid on
      // every side.
      m_hBorder = new Interface_Element_Surround(
        iPosX + iMarg3,
        iPosY + iMarg3,
        hGridSize.Width + (iMarg2 * 2),
        hGridSize.Height + (iMarg2 * 2),
        TIGER_SURROUND_STYLE.STYLE_SQUARE_DASH
      );

      m_hlxLozenges = new List<Interface_Element_Lozenge>(32);
      m_hlaiLozengeCoords = new List<int[]>(32);
      m_iNumLozenges = 0;
      m_bDown = false;

      // -1 means no square is selected.
      m_iPrimarySelection = -1;
      m_iSecondarySelection = -1;

      m_heChooseEvent += new Tiger_Word_Search_Choose(hInterface.Choose);
      m_heInvalidateEvent += new Tiger_Invalidate(hInterface.Invalidate);
    }

    /// <summary>
    /// Constructor. For serialisation use only.
    /// </summary>
    public Interface_Element_Word_Search()
      : base()
    {}

    /// <summary>
    /// Write a version of this class that can be restored later.
    /// </summary>
    /// <param name="hStream">Stream that we're saving to</param>
    /// <param name="hWriter">Binary writer that the stream is wrapped with. It's faster if you don't use this.</param>
    /// <param name="hFormatter">Serialisation formatter to use. It's also faster to use your own, I think.</param>
    /// <returns>True if we saved ok, false if something went wrong.</returns>
    public override bool SaveToStream(Stream hStream,BinaryWriter hWriter,IFormatter hFormatter)
    {
      bool bReturn = true;
      int i;
      int iTemp;

      SaveData_V0 hSave;

      // Version number read first by LoadFromStream. It must match the version handled there.
      hWriter.Write(0);
      hSave = new SaveData_V0();
      {
        hSave.m_bBorderExists = (m_hBorder != null) ? true : false;
        hSave.m_bDown = m_bDown;
        hSave.m_bGridExists = (m_hGrid != null) ? true : false;
        hSave.m_bSurroundExists = (m_hSurround != null) ? true : false;
        // The coordinate list itself is handed to the formatter, so the lozenges can be rebuilt
        // from squares rather than pixels.
        hSave.m_hlaiLozengeCoords = m_hlaiLozengeCoords;
        hSave.m_iNumLozenges = m_iNumLozenges;
        hSave.m_iNumLozengesREF = (m_hlxLozenges != null) ? (int)m_hlxLozenges.Count : -1;
        hSave.m_iPrimarySelection = m_iPrimarySelection;
        hSave.m_iSecondarySelection = m_iSecondarySelection;
      }
      hFormatter.Serialize(
        hStream,
        hSave
      );

      // Children are written in the order border, grid, surround, then lozenges. LoadFromStream
      // reads them back in this same order.
      if (m_hBorder != null)
      {
        if (!m_hBorder.SaveToStream(hStream,hWriter,hFormatter)) 
        {
          bReturn = false;
        }
      }

      if (m_hGrid != null)
      {
        if (!m_hGrid.SaveToStream(hStream,hWriter,hFormatter)) 
        {
          bReturn = false;
        }
      }

      if (m_hSurround != null)
      {
        if (!m_hSurround.SaveToStream(hStream,hWriter,hFormatter)) 
        {
          bReturn = false;
        }
      }

      // Loops over the saved count so that the number of lozenges written matches the number the
      // loader will read.
      for (i = 0; i < hSave.m_iNumLozengesREF; ++i) 
      {
        if (!m_hlxLozenges[i].SaveToStream(hStream,hWriter,hFormatter)) 
        {
          bReturn = false;
        }
      }

      // Trailing marker. LoadFromStream compares against this exact value to detect a stream that
      // was read out of step.
      iTemp =	1507655802;
      hWriter.Write(iTemp);
      return(bReturn);
    }
    /// <summary>
    /// Load a version of this class that was saved earlier.
    /// </summary>
    /// <param name="hInterface">The interface object that this is being loaded into</param>
    /// <param name="hStream">Stream that we're loading from</param>
    /// <param name="hReader">Binary reader that the stream is wrapped with. It's faster if you don't use this.</param>
    /// <param name="hFormatter">Serialisation formatter to use. It's also faster to use your own, I think.</param>
    /// <returns>True if we loaded ok, false if something went wrong.</returns>
    public override bool LoadFromStream(Tiger_Interface hInterface,Stream hStream,BinaryReader hReader,IFormatter hFormatter)
    {
      bool bReturn = true;
      int i;
      int iTemp;

      {
        // Save data version
        iTemp = hReader.ReadInt32();
        if (iTemp == 0)
        {
          SaveData_V0 hSave;

          hSave = (SaveData_V0)hFormatter.Deserialize(hStream);
          {
            m_bDown = hSave.m_bDown;
            m_hlaiLozengeCoords = hSave.m_hlaiLozengeCoords;
            m_iNumLozenges = hSave.m_iNumLozenges;
            m_iPrimarySelection = hSave.m_iPrimarySelection;
            m_iSecondarySelection = hSave.m_iSecondarySelection;

            // Children are cleared first so that any marked absent in the save stay null.
            m_hBorder = null;
            m_hGrid = null;
            m_hSurround = null;
            m_hlxLozenges = null;

            if (hSave.m_bBorderExists) 
            {
              m_hBorder = new Interface_Element_Surround();
              if (!m_hBorder.LoadFromStream(hInterface,hStream,hReader,hFormatter)) 
              {
                bReturn = false;
              }
            }
            if (hSave.m_bGridExists) 
            {
              m_hGrid = new Interface_Element_Char_Grid();
              if (!m_hGrid.LoadFromStream(hInterface,hStream,hReader,hFormatter)) 
              {
                bReturn = false;
              }
            }
            if (hSave.m_bSurroundExists) 
            {
              m_hSurround = new Interface_Element_Surround();
              if (!m_hSurround.LoadFromStream(hInterface,hStream,hReader,hFormatter)) 
              {
                bReturn = false;
              }
            }
            if (hSave.m_iNumLozengesREF >= 0)
            {
              m_hlxLozenges = new List<Interface_Element_Lozenge>(hSave.m_iNumLozengesREF);
              for (i = 0; i < hSave.m_iNumLozengesREF; ++i) 
              {
                Interface_Element_Lozenge hEl;

                hEl = new Interface_Element_Lozenge();
                // A lozenge that fails to load is not added, so the list can end up shorter than
                // the saved count.
                if (hEl.LoadFromStream(hInterface,hStream,hReader,hFormatter))
                {
                  m_hlxLozenges.Add(
                    hEl
                  );
                }
                else
                {
                  bReturn = false;
                }
              }
            }
          }
        }
        else
        {
          bReturn = false;
        }
      }

      // Handlers are not part of the saved data, so they are attached here. hInterface must be a
      // WordGridInterface or the cast throws.
      m_heChooseEvent += new Tiger_Word_Search_Choose(((WordGridInterface)hInterface).Choose);
      m_heInvalidateEvent += new Tiger_Invalidate(((WordGridInterface)hInterface).Invalidate);

      // Save data check
      iTemp = hReader.ReadInt32();
      if (iTemp != 1507655802)
      {
        bReturn = false;
      }
      return(bReturn);
    }

    /// <summary>
    /// Get information on the size of things external to the grid.
    /// </summary>
    /// <returns>Combined margin of the surround and the border</returns>
    public int GetMargin() 
    {
      // Requires the surround and border to exist. Both are null after loading a save that lacked
      // them.
      int iReturn = m_hSurround.GetMargin() + m_hBorder.GetMargin();
      return(iReturn);
    }

    /// <summary>
    /// External access to the rectangle occupied by this object
    /// </summary>
    /// <returns>Bounds of the surround</returns>
    public Rectangle GetBounds()
    {
      Rectangle hReturn = m_hSurround.Bounds;
      return(hReturn);
    }

    /// <summary>
    /// Draw only
    /// </summary>
    /// <param name="hArgs">Event arguments for the redraw event</param>
    public override void Render(PaintEventArgs hArgs)
    {
      int i;

      // Later calls paint over earlier ones, so lozenges are drawn on top of the letters and the
      // surrounds are drawn underneath.
      m_hSurround.Render(hArgs);
      m_hBorder.Render(hArgs);
      m_hGrid.Render(hArgs);
      for (i = 0;i < m_hlxLozenges.Count;++i)
      {
        m_hlxLozenges[i].Render(hArgs);
      }
    }
    /// <summary>
    /// External position-setting
    /// </summary>
    /// <param name="iX">Horizontal position to set</param>
    /// <param name="iY">Vertical position to set</param>
    public override void SetPosition(int iX,int iY)
    {
      int iTotalMarg, iMarg1, iMarg2;

      Size hTempSurround;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SHADOW);
      // Uses the same half-width margins as the constructor, so the children keep their offsets
      // relative to each other.
      iMarg1 = hTempSurround.Width / 2;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SQUARE_DASH);
      iMarg2 = hTempSurround.Width / 2;

      iTotalMarg = iMarg2 + iMarg1;

      {
        m_hSurround.SetPosition(
          iX,
          iY
        );
        m_hBorder.SetPosition(
          iX + iMarg1,
          iY + iMarg1
        );
        m_hGrid.SetPosition(
          iX + iTotalMarg,
          iY + iTotalMarg
        );
      }
      // Lozenges hold pixel positions, so they have to be rebuilt whenever the grid moves or
      // resizes.
      RecreateLozenges();
    }
    /// <summary>
    /// External size-setting
    /// </summary>
    /// <param name="iX">Horizontal size to set</param>
    /// <param name="iY">Vertical size to set</param>
    public override void SetSize(int iX,int iY)
    {
      int iTotalMarg, iMarg1, iMarg2;
      int iX1, iY1;

      Size hGridSize;
      Size hTempSurround;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SHADOW);
      // Full widths here stand for the half-width margin on both sides used in the constructor.
      iMarg1 = hTempSurround.Width;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SQUARE_DASH);
      iMarg2 = hTempSurround.Width;

      iTotalMarg = iMarg2 + iMarg1;

      iX1 = iX - iTotalMarg;
      iY1 = iY - iTotalMarg;
      m_hGrid.SetSize(
        iX1,
        iY1
      );
      // The grid may not use all the space it was given, so the outer parts are sized from its
      // actual size.
      hGridSize = m_hGrid.GetSize();
      m_hSurround.SetSize(
        hGridSize.Width + iTotalMarg,
        hGridSize.Height + iTotalMarg
      );
      m_hBorder.SetSize(
        hGridSize.Width + iMarg2,
        hGridSize.Height + iMarg2
      );
      RecreateLozenges();
    }
    /// <summary>
    /// External size-getting
    /// </summary>
    /// <returns>Size of this element</returns>
    public override Size GetSize()
    {
      int iTotalMarg, iMarg1, iMarg2;
      Size hReturn;

      Size hGridSize;
      Size hTempSurround;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SHADOW);
      iMarg1 = hTempSurround.Width;

      hTempSurround = Interface_Element_Surround.GetSpaceUsage(TIGER_SURROUND_STYLE.STYLE_SQUARE_DASH);
      iMarg2 = hTempSurround.Width;

      iTotalMarg = iMarg2 + iMarg1;

      hGridSize = m_hGrid.GetSize();
      hReturn = new Size(
        hGridSize.Width + iTotalMarg,
        hGridSize.Height + iTotalMarg
      );
      return(hReturn);
    }
    /// <summary>
    /// External mouse interaction
    /// </summary>
    /// <param name="eType">type of mouse movement</param>
    /// <param name="hArgs">Arguments for the event</param>
    /// <returns>true if we handled it; false if we ignored it</returns>
    public override bool HandleMouse(MOUSE_EVENT_TYPE eType,MouseEventArgs hArgs)
    {
      bool bReturn;

      switch (eType)
      {
      case MOUSE_EVENT_TYPE.EVENT_DOWN:
        {
          if (
            (hArgs.Button == System.Windows.Forms.MouseButtons.Left) &&
            TestLocation(hArgs.X,hArgs.Y)
          )
          {
            int iNewPos;
            iNewPos = CalculateSelection(hArgs.X,hArgs.Y);
            if (m_bDown)
            {
              // Clicking the first square again cancels the selection.
              if (iNewPos == m_iPrimarySelection) 
              {
                // Cancel
                m_bDown = false;
                {
                  m_hGrid.SetSelection(-1,-1);
                }
                Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_TAP);
              }
              else
              {
                // A click on a square that is not in line with the first one is ignored, and the
                // selection stays open.
                if ((iNewPos >= 0) && TestSecondary(iNewPos))
                {
                  TIGER_CHOICE_FEEDBACK eResult;

                  eResult = RaiseChooseEvent(m_iPrimarySelection,iNewPos);
                  switch (eResult)
                  {
                  case TIGER_CHOICE_FEEDBACK.FEEDBACK_NULL :
                    // Nothing happens
                    break;
                  case TIGER_CHOICE_FEEDBACK.FEEDBACK_RIGHT:
                    {
                      AddAnswer(m_iPrimarySelection,iNewPos,false);
                      Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_CORRECT);
                    }
                    break;
                  case TIGER_CHOICE_FEEDBACK.FEEDBACK_COMPLETE:
                    {
                      AddAnswer(m_iPrimarySelection,iNewPos,false);
                      Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_COMPLETE);
                    }
                    break;
                  case TIGER_CHOICE_FEEDBACK.FEEDBACK_WRONG:
                    // Non-fatal feedback
                    {
                      // A wrong answer passes bError, so no lozenge is added and only a tap sound
                      // is played.
                      AddAnswer(m_iPrimarySelection,iNewPos,true);
                      Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_TAP);
                    }
                    break;
                  }

                  // Cancel
                  m_bDown = false;
                  m_hGrid.SetSelection(-1,-1);
                }
              }
            }
            else
            {
              m_bDown = true;
              m_iPrimarySelection = CalculateSelection(hArgs.X,hArgs.Y);
              m_iSecondarySelection = m_iPrimarySelection;
              m_hGrid.SetSelection(
                m_iPrimarySelection,
                m_iSecondarySelection
              );
              Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_TAP);
            }

            RaiseInvalidateEvent();
            bReturn = true;
          }
          else
          {
            bReturn = false;
          }
        }
        break;

      case MOUSE_EVENT_TYPE.EVENT_RIGHTDOWN:
        {
          if (
            (hArgs.Button == System.Windows.Forms.MouseButtons.Right) &&
            TestLocation(hArgs.X,hArgs.Y)
          )
          {
            if (m_bDown)
            {
              // Cancel
              m_bDown = false;
              m_hGrid.SetSelection(-1,-1);
              RaiseInvalidateEvent();
              Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.SOUND_TAP);
            }
            // The click is reported as handled over the grid even when there was no selection to
            // cancel.
            bReturn = true;
          }
          else
          {
            bReturn = false;
          }
        }
        break;

      case MOUSE_EVENT_TYPE.EVENT_MOVE:
        {
          if (
            m_bDown &&
            TestLocation(hArgs.X,hArgs.Y)
          )
          {
            int iSel;
            iSel = CalculateSelection(hArgs.X,hArgs.Y);
            // Redraws only when the hovered square changes and lies in line with the first square.
            // This avoids an invalidate on every pixel of movement.
            if (TestSecondary(iSel) && (m_iSecondarySelection != iSel)) 
            {
              m_iSecondarySelection = iSel;
              m_hGrid.SetSelection(
                m_iPrimarySelection,
                m_iSecondarySelection
              );
              RaiseInvalidateEvent();
            }
            bReturn = true;
          }
          else
          {
            bReturn = false;
          }
        }
        break;

      default:
        bReturn = false;
        break;
      }
      return(bReturn);
    }

    /// <summary>
    /// Is the given point over a square of the grid?
    /// </summary>
    /// <param name="iX">Mouse X</param>
    /// <param name="iY">Mouse Y</param>
    /// <returns>true if the point is over a square</returns>
    protected bool TestLocation(int iX,int iY)
    {
      bool bReturn;

      if (CalculateSelection(iX,iY) >= 0)
      {
        bReturn = true;
      }
      else
      {
        bReturn = false;
      }
      return(bReturn);
    }

    /// <summary>
    /// Stops the mouse straying too far from a row, column, or diagonal
    /// </summary>
    /// <param name="iSel">Square that the mouse is over</param>
    /// <returns>true if we're ok, false if we're not</returns>
    protected bool TestSecondary(int iSel)
    {
      bool bReturn;
      if (iSel >= 0)
      {
        Point hPoint1;
        Point hPoint2;
        int iX, iY;

        // Works on pixel offsets between square positions. Example: (40,20) to (100,80) gives 60
        // and 60, which is diagonal and accepted. (40,20) to (100,50) gives 60 and 30, which is
        // rejected. Equal pixel offsets match a square diagonal only when cells are as wide as
        // they are tall. The first square itself gives 0 and 0, which is accepted.
        hPoint1 = m_hGrid.GetPixelCoord(m_iPrimarySelection);
        hPoint2 = m_hGrid.GetPixelCoord(iSel);

        iX = hPoint2.X - hPoint1.X;
        iY = hPoint2.Y - hPoint1.Y;
        if (iX < 0)
        {
          iX = -iX;
        }
        if (iY < 0)
        {
          iY = -iY;
        }
        if (((iX == 0) || (iY == 0)) || (iX == iY))
        {
          bReturn = true;
        }
        else
        {
          bReturn = false;
        }
      }
      else
      {
        bReturn = false;
      }
      return(bReturn);
    }

    /// <summary>
    /// Calculate which square is selected
    /// </summary>
    /// <param name="iX">Mouse X</param>
    /// <param name="iY">Mouse Y</param>
    /// <returns>Coordinate of the square</returns>
    protected int CalculateSelection(int iX,int iY)
    {
      int iReturn;

      iReturn = m_hGrid.GetCellCoord(iX,iY);
      return(iReturn);
    }

    /// <summary>
    /// The user has provided an answer
    /// </summary>
    /// <param name="iSel1">First selected square</param>
    /// <param name="iSel2">Second selected square</param>
    /// <param name="bError">Was the answer wrong?</param>
    protected void AddAnswer(int iSel1,int iSel2,bool bError)
    {
      if (!bError) 
      {
        // The new pair is written at index m_iNumLozenges. This relies on m_iNumLozenges always
        // equalling m_hlaiLozengeCoords.Count.
        m_hlaiLozengeCoords.Add(new int[2]);
        {
          m_hlaiLozengeCoords[m_iNumLozenges][0] = iSel1;
          m_hlaiLozengeCoords[m_iNumLozenges][1] = iSel2;
        }
        AddLozenge(m_hlaiLozengeCoords[m_iNumLozenges]);
        ++m_iNumLozenges;
        RaiseInvalidateEvent();
      }
    }

    /// <summary>
    /// The size or position of this object has changed
    /// Our current lozenges do not correspond, so delete and respawn them all
    /// </summary>
    protected void RecreateLozenges()
    {
      int i;

      // Rebuilt from stored square pairs, because old lozenges carry pixel positions from the
      // previous layout.
      m_hlxLozenges.Clear();
      for (i = 0;i < m_iNumLozenges;++i)
      {
        AddLozenge(m_hlaiLozengeCoords[i]);
      }
    }
    /// <summary>
    /// Create a new lozenge between two squares
    /// </summary>
    /// <param name="haiCoords">Two squares</param>
    protected void AddLozenge(int[] haiCoords)
    {
      Tiger_Layout_Options hLayout;
      float fSize;
      Point hStart;
      Point hEnd;

      hLayout = Game_Data_System.GetLayoutOptions();
      if (hLayout == null)
      {
        throw new Tiger_Generic_Exception("Layout options invalid");
      }

      // Outline size is a percentage of the cell width. For example, 80 percent of a 30-pixel cell
      // gives 24.
      fSize = (hLayout.BoardWordOutlineSizePc * m_hGrid.CellSizeX) * 0.01f;
      // Both squares must be valid grid coordinates, since they are turned into pixel positions
      // here.
      hStart = m_hGrid.GetPixelCoord(haiCoords[0]);
      hEnd = m_hGrid.GetPixelCoord(haiCoords[1]);

      m_hlxLozenges.Add(
        new Interface_Element_Lozenge(hStart.X,hStart.Y,hEnd.X,hEnd.Y,fSize)
      );
    }

    /// <summary>
    /// Pass a choice on to the listeners
    /// </summary>
    /// <param name="iSel1">First selected square</param>
    /// <param name="iSel2">Second selected square</param>
    /// <returns>Feedback from the listeners, or no feedback if there are none</returns>
    protected TIGER_CHOICE_FEEDBACK RaiseChooseEvent(int iSel1,int iSel2)
    {
      // The delegate is copied first so that an unsubscribe between the null check and the call
      // cannot leave it null. With several subscribers, a multicast delegate returns the last
      // one's result.
      Tiger_Word_Search_Choose hHandler = m_heChooseEvent;
      TIGER_CHOICE_FEEDBACK eReturn;

      if (hHandler != null)
      {
        eReturn = hHandler(iSel1,iSel2);
      }
      else
      {
        eReturn = TIGER_CHOICE_FEEDBACK.FEEDBACK_NULL;
      }
      return(eReturn);
    }

    /// <summary>
    /// Ask the listeners to redraw
    /// </summary>
    protected void RaiseInvalidateEvent()
    {
      // The delegate is copied first for the same reason as in RaiseChooseEvent.
      Tiger_Invalidate hHandler = m_heInvalidateEvent;

      if (hHandler != null)
      {
        hHandler();
      }
    }
  }
}
