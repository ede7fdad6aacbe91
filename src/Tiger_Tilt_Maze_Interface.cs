/*
 * Runs one tilt-maze stage on screen. It lays out the maze, info, help and button panels from the
 * client rectangle, draws the maze walls once into a bitmap, and animates a ball between cells
 * when the arrow keys tilt the maze. A key press asks the game object to move; if the move
 * succeeds, the ball's start and end pixel positions are stored and the timer callback moves the
 * ball between them, checking for a finish when it arrives. One state field gates input and drives
 * the fades for the later-stage intro, completion and failure. The timer and the restart button
 * update the clock, restart count and score, and SaveToStream and LoadFromStream write and read
 * this state with a version tag and an end marker.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;


using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace BrainTrainer
{
	/// <summary>
	/// Screen logic for the tilt maze, built on the shared interface base.
	/// </summary>
	internal class Tiger_Tilt_Maze_Interface : Tiger_Interface
    {
        /// <summary>
        /// The restart button is created later by CreateButtons, so it stays null until then;
        /// HandleMouse and HandleTimer test for null before using it.
        /// </summary>
        public Tiger_Tilt_Maze_Interface()
        {
            m_hRestart = null;
        }

        public override void Initialise(
          Tiger_Game hCurrentGame,
          MainForm hForm,
          DisplayData hDisplay,
          Graphics hGraphics)
        {
            // The base must be set up first, because NextRound relies on members it provides, such
            // as the score and the form.
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);
            // The cast throws InvalidCastException if the game passed in is not a tilt maze game.
            m_hGame = (Tiger_Game_Tilt_Maze)hCurrentGame;
            // The layout is built straight away, so the screen can be drawn as soon as Initialise
            // returns.
            this.NextRound(hDisplay, hGraphics);
        }

        public override void NextRound(DisplayData hDisplay, Graphics hGraphics)
        {
            base.NextRound(hDisplay, hGraphics);
            Tiger_Game_Options gameOptions = Game_Data_System.GetGameOptions();
            Tiger_Layout_Options layoutOptions = Game_Data_System.GetLayoutOptions();
            if (gameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");
            if (layoutOptions == null)
                throw new Tiger_Generic_Exception("Could not get layout options");
            // Every per-round counter and flag is cleared, so nothing carries over from the
            // previous stage.
            m_iPenaltyTimer = 0;
            m_iFailedTimer = 0;
            m_iTimer = 0;
            m_hRestart = null;
            m_iNumMoves = 0;
            m_iRestarts = 0;
            m_eState = TILT_MAZE_STATE.TMS_NONE;
            m_bValidated = false;
            // Stage is used here as a 1-based number, so one is subtracted to index the stage
            // sizes; the result is the maze side length in cells.
            int stageSize = gameOptions.TiltMaze.GetStageSize(gameOptions.Stage - 1);
            m_hScore.Pieces = stageSize;
            int minMargin = layoutOptions.MinMargin;
            // The board is the client area less a margin on every side. For example, a 1000x700
            // client with a margin of 20 gives a 960x660 board.
            int boardWidth = hDisplay.ClientRect.Width - minMargin * 2;
            int boardHeight = hDisplay.ClientRect.Height - minMargin * 2;
            // The puzzle is a square whose side is the smaller board dimension, anchored at the
            // board's top-left; with the 960x660 board above, it is 660x660.
            int puzzleSize = boardWidth >= boardHeight ? boardHeight : boardWidth;
            m_xBoardRect = new Rectangle(hDisplay.ClientRect.Left + minMargin, hDisplay.ClientRect.Top + minMargin, boardWidth, boardHeight);
            m_xPuzzleRect = new Rectangle(m_xBoardRect.X, m_xBoardRect.Y, puzzleSize, puzzleSize);
            m_hPlayArea = new Interface_Element_Box(m_xPuzzleRect.Left, m_xPuzzleRect.Top, m_xPuzzleRect.Width, m_xPuzzleRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL, layoutOptions.BoardColour);
            int percent = 75;
            int margin = m_hPlayArea.GetMargin();
            // Only 75% of the box interior is given to the cells, which leaves room around the
            // maze. For example, a 660 square with a box margin of 10 has a 640x640 interior;
            // 409600 * 75 / 100 = 307200.
            int playArea = (m_xPuzzleRect.Width - margin * 2) * (m_xPuzzleRect.Height - margin * 2) * percent / 100;
            int cellArea = playArea / (stageSize * stageSize);
            // The area per cell is square-rooted and truncated to get the cell side. Continuing
            // the example with 8x8 cells: 307200 / 64 = 4800, and sqrt(4800) ≈ 69.28 gives 69.
            int cellSize = (int)Math.Sqrt(cellArea);
            m_iCellSizeX = cellSize;
            m_iCellSizeY = cellSize;
            m_iSizeX = stageSize;
            m_iSizeY = stageSize;
            // Two extra pixels allow a one-pixel border around the grid. With 69-pixel cells and 8
            // cells, the maze is 554 pixels wide, centred in the puzzle square.
            int iWidth = m_iCellSizeX * stageSize + 2;
            int iHeight = m_iCellSizeY * stageSize + 2;
            int x = m_xPuzzleRect.Left + m_xPuzzleRect.Width / 2 - iWidth / 2;
            int y = m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2 - iHeight / 2;
            // The Rectangle is one pixel narrower and shorter than the drawn extent;
            // CreateTiltMazeBitmap adds 3 back and Render draws one pixel up and to the left to
            // match.
            m_xMazeRect = new Rectangle(x, y, iWidth - 1, iHeight - 1);
            // This must come after m_xMazeRect and the cell sizes are set, because the bitmap's
            // size and wall positions come from them.
            this.CreateTiltMazeBitmap();
            m_hBallImage = Tiger_Graphics.GetBitmap(TIGER_IMAGE_TYPE.TIGER_IMAGE_TYPE_TILT_MAZE_BALL);
            int smallerCellSize = m_iCellSizeX < m_iCellSizeY ? m_iCellSizeX : m_iCellSizeY;
            // The ball is half the smaller cell side, so it fits inside any cell.
            this.m_iBallSize = smallerCellSize * 50 / 100;
            // SetBallPos needs the cell sizes and m_xMazeRect, which are set above.
            this.SetBallPos();
            // Info text size is 5% of the board width.
            int infoFontSize = m_xBoardRect.Width * 50 / 1000;
            // The info panel fills the board width left over to the right of the square puzzle,
            // with a margin between the two.
            Rectangle infoRect = new Rectangle(m_xPuzzleRect.Right + minMargin, m_xPuzzleRect.Top, m_xBoardRect.Width - (m_xPuzzleRect.Width + minMargin), m_xBoardRect.Height);
            m_hInfoList = new Interface_Element_Dynamic_Text(infoRect.X, infoRect.Y, infoRect.Width, infoRect.Height, layoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL, layoutOptions.BoardColour, 1U);
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_TIME), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, infoFontSize, 60, 18U, 0);
            // The returned reference is kept so HandleTimer and OnButtonToggle can rewrite the
            // time text later.
            m_iTimeRef = m_hInfoList.AddText("00:00:00", layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, infoFontSize, 60, 18U, 1);
            m_hInfoList.AddSectionBoundary(layoutOptions.BorderThickness, layoutOptions.BorderColour);
            m_hInfoList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_RESTARTS), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, infoFontSize, 60, 18U, 0);
            m_iRestartRef = m_hInfoList.AddText("0", layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, infoFontSize, 60, 18U, 1);
            // Sizing has to happen before Bounds is read below, because the help panel is placed
            // under the info list's measured height.
            m_hInfoList.SizeElements(hGraphics);
            Rectangle infoListRect = new Rectangle(infoRect.Left, infoRect.Top, infoRect.Width, m_hInfoList.Bounds.Height);
            // The help panel takes the rest of the board height below the info list.
            Rectangle helpRect = new Rectangle(infoRect.Left, infoListRect.Bottom + minMargin, infoRect.Width, m_xBoardRect.Height - (infoListRect.Height + minMargin));
            m_hHelpList = new Interface_Element_Dynamic_Text(helpRect.X, helpRect.Y, helpRect.Width, helpRect.Height, layoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL, layoutOptions.BoardColour, 1U);
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_USE_ARROW_KEYS_TO_TILT_THE_MAZE_TROUGH), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, infoFontSize, 80, 18U, 0);
            m_hHelpList.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_BETWEEN_SAME_COLOURED_NODES_TO_COMPLETE_THE_PUZZLE), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, infoFontSize, 80, 10U, 1);
            m_hHelpList.SizeElements(hGraphics);
            int textWidthPercent = 90;
            int messageFontSize = m_xBoardRect.Width * 100 / 1000;
            int secondsFontSize = m_xBoardRect.Width * 20 / 1000;
            // The completion panel and the failure panel below use the same rectangle: the middle
            // three-fifths of the puzzle's width, in its lower half. Render shows at most one of
            // them.
            m_hStatusDisplay = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, layoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL, layoutOptions.BoardColour, 2U);
            m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_TIME_TAKEN), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, messageFontSize, textWidthPercent, 16U, 0);
            m_hStatusDisplay.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_SECONDS), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, secondsFontSize, textWidthPercent, 18U, 1);
            m_hFailure = new Interface_Element_Dynamic_Text(m_xPuzzleRect.Left + m_xPuzzleRect.Width / 5, m_xPuzzleRect.Top + m_xPuzzleRect.Height / 2, m_xPuzzleRect.Width * 3 / 5, m_xPuzzleRect.Height / 2, layoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL, layoutOptions.BoardColour, 2U);
            m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_TIME_RAN_OUT), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, messageFontSize, textWidthPercent, 16U, 0);
            m_hFailure.AddText(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_SECONDS), layoutOptions.InterfaceFontName, layoutOptions.BoardFontColour, secondsFontSize, textWidthPercent, 18U, 1);
            // The penalty message spans the board's lower half with no surround and a transparent
            // background, so only its text shows when Render fades it in.
            m_hPenaltyList = new Interface_Element_Dynamic_Text(m_xBoardRect.Left + margin, m_xBoardRect.Top + m_xBoardRect.Height / 2, m_xBoardRect.Width - margin * 2, m_xBoardRect.Height / 2, layoutOptions.MinMargin / 3, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_NONE, layoutOptions.Transparent, 2U);
            // The 30 put into the message matches the 30 seconds that OnButtonToggle adds for a
            // restart. The reference is kept so Render can recolour this text as it fades.
            m_iPenaltyRef = m_hPenaltyList.AddText(string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_30_SECONDS_HAVE_BEEN_ADDED_TO_THE_TIMER), 30), layoutOptions.BoardFontName, layoutOptions.BoardFontColour, messageFontSize, textWidthPercent, 16U, 0);
            // The interior of the puzzle box is used both as the click area that confirms the end
            // screen and as the area covered by the coloured blend.
            m_xIntRect = new Rectangle(m_xPuzzleRect.Left + margin, m_xPuzzleRect.Top + margin, m_xPuzzleRect.Width - margin * 2, m_xPuzzleRect.Height - margin * 2);
            // The flag is cleared so CreateButtons builds new buttons for each round. It has to
            // run after the help list exists, because it places the button box under that list.
            m_bRestartButtonCreated = false;
            this.CreateButtons(hGraphics);
            // The first stage starts ready for input.
            if (gameOptions.Stage == 1)
            {
                m_eState = TILT_MAZE_STATE.TMS_WAITING;
            }
            else
            {
                // Later stages start in a brief intro state. HandleTimer counts the 2000 ms down
                // to zero and then switches to waiting, while Render's blend fades out with the
                // falling timer.
                m_eState = TILT_MAZE_STATE.TMS_FAILED_SEMI;
                m_iFailedTimer = 2000;
            }
        }

        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            // Drawing order sets what covers what: panels first, then the play box, the maze
            // bitmap and the ball, then the penalty text and any blend on top.
            m_hInfoList.Render(hArgs);
            m_hHelpList.Render(hArgs);
            m_hButtonBox.Render(hArgs);
            base.Render(hArgs, hDisplay);
            m_hRestart.Render(hArgs);
            m_hPlayArea.Render(hArgs);
            // The bitmap is drawn one pixel up and left, so its outer frame surrounds m_xMazeRect.
            hArgs.Graphics.DrawImage(m_hMazeBitmap, m_xMazeRect.Left - 1, m_xMazeRect.Top - 1);
            this.RenderBall(hArgs.Graphics);
           
            if (m_iPenaltyTimer > 0)
            {
                // The penalty text's alpha follows the remaining penalty time: 1000 ms gives alpha
                // 255 and 500 ms gives 127, so the dark red message fades out as HandleTimer
                // counts down.
                Color penaltyColour = Color.FromArgb(m_iPenaltyTimer * byte.MaxValue / 1000, 128, 0, 0);
                m_hPenaltyList.SetColourForElement(penaltyColour, m_iPenaltyRef);
                m_hPenaltyList.Render(hArgs);
            }
            // Only the completion, failure and intro states draw the blend overlay.
            if (m_eState != TILT_MAZE_STATE.TMS_COMPLETE && m_eState != TILT_MAZE_STATE.TMS_FAILED_SEMI && m_eState != TILT_MAZE_STATE.TMS_FAILED)
                return;
            Tiger_Layout_Options layoutOptions = Game_Data_System.GetLayoutOptions();
            if (layoutOptions == null)
                throw new Tiger_Generic_Exception("Could not get layout options");
            float fadeFraction;
            // The fade runs over 2000 ms. It rises in the completion and failure states, because
            // HandleTimer counts up there, and falls in the intro state.
            if (this.m_iFailedTimer <= 2000)
            {
                fadeFraction = this.m_iFailedTimer / 2000f;
            }
            else
            {
                fadeFraction = 1f;
            }
            // The curve is the square root of smoothstep, 3f²-2f³. For example, f = 0.5 gives 0.5,
            // whose square root is 0.707, so alpha = 180. The clamps below keep the result within
            // 0..1.
            float easedFade = (float)Math.Sqrt((double)fadeFraction * fadeFraction * (3.0 - fadeFraction * 2.0));
            if (easedFade < 0f) easedFade = 0f;
            if (easedFade > 1f) easedFade = 1f;
            int alpha = (int)((double)easedFade * byte.MaxValue + 0.5);
            // The alpha goes in the top byte, and the integer value of the layout's blend colour
            // supplies the remaining ARGB bits. The failure state switches to the failure blend.
            Color blendColour = Color.FromArgb((alpha << 24) + (int)layoutOptions.SuccessBlend);
            if (this.m_eState == TILT_MAZE_STATE.TMS_FAILED)
                blendColour = Color.FromArgb((alpha << 24) + (int)layoutOptions.FailureBlend);
            hArgs.Graphics.FillRectangle(new SolidBrush(blendColour), m_xIntRect);
            // In the intro state only the blend is drawn, with no message panel.
            if (m_eState == TILT_MAZE_STATE.TMS_COMPLETE)
                m_hStatusDisplay.Render(hArgs);
            else if (m_eState == TILT_MAZE_STATE.TMS_FAILED && m_hFailure != null)
                m_hFailure.Render(hArgs);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HandleMouse(
          MOUSE_EVENT_TYPE eType,
          MouseEventArgs hArgs)
        {
            // After completion or failure, only a left click inside the puzzle interior counts. It
            // sets the confirmation flag that IsFinished and IsFailed require.
            if (m_eState == TILT_MAZE_STATE.TMS_COMPLETE || m_eState == TILT_MAZE_STATE.TMS_FAILED)
            {
                if (eType == MOUSE_EVENT_TYPE.MOUSE_EVENT_TYPE_CLICK && m_xIntRect.Contains(hArgs.X, hArgs.Y) && hArgs.Button == MouseButtons.Left)
                    m_bValidated = true;
            }
            else
            {
                // While playing, the give-up button gets the event first; if it does not take it,
                // the restart button's answer is returned.
                if (this.m_hGiveUpInt != null && this.m_hGiveUpInt.HandleMouse(eType, hArgs))
                    return true;
                if (this.m_hRestart != null)
                    return this.m_hRestart.HandleMouse(eType, hArgs);
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HandleKey(KEY_EVENT_TYPE eType, KeyEventArgs hArgs)
        {
            // Keys are ignored while the ball is still animating, during the intro fade and once
            // the game is finished, so only one move can be in flight at a time.
            if (m_hGame.Finished || m_eState != TILT_MAZE_STATE.TMS_WAITING)
                return false;
            bool moved = false;
            switch (hArgs.KeyCode)
            {
                case Keys.Left:
                    moved = this.Move(TIGER_GRID_DIRECTION.TGD_LEFT);
                    break;
                case Keys.Up:
                    moved = this.Move(TIGER_GRID_DIRECTION.TGD_UP);
                    break;
                case Keys.Right:
                    moved = this.Move(TIGER_GRID_DIRECTION.TGD_RIGHT);
                    break;
                case Keys.Down:
                    moved = this.Move(TIGER_GRID_DIRECTION.TGD_DOWN);
                    break;
                // Keys other than the arrows are reported as not handled.
                default:
                    return false;
            }
            if (moved)
            {
                ++m_iNumMoves;
                // A move travels along one axis, so the larger absolute travel is the move's pixel
                // length.
                int travelX = m_iBallEndX - m_iBallStartX;
                int travelY = m_iBallEndY - m_iBallStartY;
                int absTravelX = travelX < 0 ? -travelX : travelX;
                int absTravelY = travelY < 0 ? -travelY : travelY;
                int largerTravel = absTravelX > absTravelY ? absTravelX : absTravelY;
                // Scaling by 1000/1500 gives the animation length in milliseconds, the same figure
                // UpdateBallPos computes, at 1.5 pixels per millisecond.
                int scaledDistance = largerTravel * 1000 / 1500;
                int[] tiltDistances = new int[6]
                {
          430,
          330,
          230,
          130,
          100,
          80
                };
                TIGER_SOUND_TYPE[] tiltSounds = new TIGER_SOUND_TYPE[6]
                {
          TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_TILT_MAZE_TILT_10,
          TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_TILT_MAZE_TILT_9,
          TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_TILT_MAZE_TILT_8,
          TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_TILT_MAZE_TILT_7,
          TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_TILT_MAZE_TILT_6,
          TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_TILT_MAZE_TILT_5
                };
                // The tilt sound whose reference length is closest to this move is picked. For
                // example, a 300-pixel move scales to 200, which is nearest to 230, so the third
                // sound plays. On a tie, the strict comparison keeps the earlier entry.
                TIGER_SOUND_TYPE closestSound = TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_NONE;
                int bestDifference = 1000000;
                for (int index = 0; index < tiltDistances.Length; ++index)
                {
                    int difference = tiltDistances[index] - scaledDistance;
                    int absDifference = difference < 0 ? -difference : difference;
                    if (absDifference < bestDifference)
                    {
                        bestDifference = absDifference;
                        closestSound = tiltSounds[index];
                    }
                }
                Tiger_Sound_System.PlayOnce(closestSound);
                OnInvalidateArea(m_hInfoList.Bounds);
            }
            // An arrow key counts as handled even when the maze did not let the ball move.
            return true;
        }

        public override void HandleTimer(int iInterval)
        {
            // The restart button is given timer ticks whenever it exists, in every state.
            if (m_hRestart != null)
                m_hRestart.HandleTimer(iInterval);
            if (m_iPenaltyTimer > 0)
            {
                // The penalty countdown stops at zero and repaints the penalty area on each tick,
                // which drives the fade in Render.
                m_iPenaltyTimer -= iInterval;
                if (m_iPenaltyTimer < 0)
                    m_iPenaltyTimer = 0;
                OnInvalidateArea(m_hPenaltyList.Bounds);
            }
            if (m_eState == TILT_MAZE_STATE.TMS_COMPLETE || m_eState == TILT_MAZE_STATE.TMS_FAILED)
            {
                // In the completion and failure states this timer keeps counting past 2000 ms
                // without limit. Repainting stops once the fade has finished, and IsStageFinished
                // and IsFailed wait until it is past 2000.
                m_iFailedTimer += iInterval;
                if (m_iFailedTimer <= 2000)
                    OnInvalidateArea(m_xIntRect);
            }
            else if (m_eState == TILT_MAZE_STATE.TMS_FAILED_SEMI)
            {
                // The intro countdown ends at zero and hands control to the player.
                m_iFailedTimer -= iInterval;
                if (m_iFailedTimer <= 0)
                {
                    m_eState = TILT_MAZE_STATE.TMS_WAITING;
                    m_iFailedTimer = 0;
                }
                OnInvalidateArea(m_xIntRect);
            }
            else
            {
                if (m_eState == TILT_MAZE_STATE.TMS_ANIMATING)
                    this.UpdateBallPos(iInterval);
                // Only whole seconds crossed are added to the score. For example, going from 999
                // ms to 1049 ms crosses from second 0 to second 1 and adds 1.
                int secondsBefore = m_iTimer / 1000;
                m_iTimer += iInterval;
                int secondsAfter = m_iTimer / 1000;
                if (secondsAfter == secondsBefore)
                    return;
                m_hScore.TimeElapsed = m_hScore.TimeElapsed + (secondsAfter - secondsBefore);
                // The clock shows hours, minutes and seconds; the hour count wraps at 99.
                m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", this.m_iTimer / 1000 / 3600 % 99, this.m_iTimer / 1000 / 60 % 60, this.m_iTimer / 1000 % 60), m_iTimeRef);
                OnInvalidateArea(m_hInfoList.Bounds);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            // Layout after the base data: version 0 as an int, the serialized snapshot, the ball
            // image, the maze bitmap, each child element that exists in a fixed order, then the
            // end marker. LoadFromStream reads the same sequence.
            bool success = base.SaveToStream(hStream, hWriter, hFormatter);
            hWriter.Write(0);
            SaveData_V0 saveDataV0 = new SaveData_V0();
            // The existence flags and piece count let LoadFromStream know which child elements
            // follow in the stream.
            saveDataV0.m_bButtonBoxExists = m_hButtonBox != null;
            saveDataV0.m_bGridExists = m_hGrid != null;
            saveDataV0.m_bPenaltyListExists = m_hPenaltyList != null;
            saveDataV0.m_bRestartExists = m_hRestart != null;
            saveDataV0.m_iNumPieces = m_haxPieces == null ? 0 : m_haxPieces.Length;
            saveDataV0.m_bRestartButtonCreated = m_bRestartButtonCreated;
            saveDataV0.m_eState = m_eState;
            saveDataV0.m_haiGridRefs = m_haiGridRefs;
            saveDataV0.m_haiRenderOrder = m_haiRenderOrder;
            saveDataV0.m_iBallEndX = m_iBallEndX;
            saveDataV0.m_iBallEndY = m_iBallEndY;
            saveDataV0.m_iBallMoveTimer = m_iBallMoveTimer;
            saveDataV0.m_iBallPosX = m_iBallPosX;
            saveDataV0.m_iBallPosY = m_iBallPosY;
            saveDataV0.m_iBallSize = m_iBallSize;
            saveDataV0.m_iBallStartX = m_iBallStartX;
            saveDataV0.m_iBallStartY = m_iBallStartY;
            saveDataV0.m_iCellSizeX = m_iCellSizeX;
            saveDataV0.m_iCellSizeY = m_iCellSizeY;
            saveDataV0.m_iNumMoves = m_iNumMoves;
            saveDataV0.m_iPenaltyRef = m_iPenaltyRef;
            saveDataV0.m_iPenaltyTimer = m_iPenaltyTimer;
            saveDataV0.m_iPiecesPlaced = m_iPiecesPlaced;
            saveDataV0.m_iRestartRef = m_iRestartRef;
            saveDataV0.m_iRestarts = m_iRestarts;
            saveDataV0.m_iSizeX = m_iSizeX;
            saveDataV0.m_iSizeY = m_iSizeY;
            saveDataV0.m_xMazeRect = m_xMazeRect;
            hFormatter.Serialize(hStream, saveDataV0);
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBallImage, hStream, hWriter, hFormatter);
            Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hMazeBitmap, hStream, hWriter, hFormatter);
            // A child that fails to save marks the result false, but writing carries on so the
            // stream keeps its full layout.
            if (m_hButtonBox != null && !m_hButtonBox.SaveToStream(hStream, hWriter, hFormatter))
                success = false;
            if (m_hGrid != null && !m_hGrid.SaveToStream(hStream, hWriter, hFormatter))
                success = false;
            if (m_hPenaltyList != null && !m_hPenaltyList.SaveToStream(hStream, hWriter, hFormatter))
                success = false;
            if (m_hRestart != null && !m_hRestart.SaveToStream(hStream, hWriter, hFormatter))
                success = false;
            for (int index = 0; index < saveDataV0.m_iNumPieces; ++index)
            {
                if (!m_haxPieces[index].SaveToStream(hStream, hWriter, hFormatter))
                    success = false;
            }
            // The end marker lets LoadFromStream check that it consumed exactly what was written.
            hWriter.Write(688607624);
            return success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool LoadFromStream(
          Tiger_Game hCurrentGame,
          MainForm hForm,
          Stream hStream,
          BinaryReader hReader,
          IFormatter hFormatter)
        {
            bool success = base.LoadFromStream(hCurrentGame, hForm, hStream, hReader, hFormatter);
            // Only version 0 is understood. Any other version skips the body and reports failure,
            // though the end marker is still read below.
            if (hReader.ReadInt32() == 0)
            {
                SaveData_V0 saveDataV0 = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_bRestartButtonCreated = saveDataV0.m_bRestartButtonCreated;
                m_eState = saveDataV0.m_eState;
                m_haiGridRefs = saveDataV0.m_haiGridRefs;
                m_haiRenderOrder = saveDataV0.m_haiRenderOrder;
                m_iBallEndX = saveDataV0.m_iBallEndX;
                m_iBallEndY = saveDataV0.m_iBallEndY;
                m_iBallMoveTimer = saveDataV0.m_iBallMoveTimer;
                m_iBallPosX = saveDataV0.m_iBallPosX;
                m_iBallPosY = saveDataV0.m_iBallPosY;
                m_iBallSize = saveDataV0.m_iBallSize;
                m_iBallStartX = saveDataV0.m_iBallStartX;
                m_iBallStartY = saveDataV0.m_iBallStartY;
                m_iCellSizeX = saveDataV0.m_iCellSizeX;
                m_iCellSizeY = saveDataV0.m_iCellSizeY;
                m_iNumMoves = saveDataV0.m_iNumMoves;
                m_iPenaltyRef = saveDataV0.m_iPenaltyRef;
                m_iPenaltyTimer = saveDataV0.m_iPenaltyTimer;
                m_iPiecesPlaced = saveDataV0.m_iPiecesPlaced;
                m_iRestartRef = saveDataV0.m_iRestartRef;
                m_iRestarts = saveDataV0.m_iRestarts;
                m_iSizeX = saveDataV0.m_iSizeX;
                m_iSizeY = saveDataV0.m_iSizeY;
                m_xMazeRect = saveDataV0.m_xMazeRect;
                m_hBallImage = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
                m_hMazeBitmap = (Bitmap)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
                // Child elements are cleared first, so any the stream does not contain stay null
                // instead of keeping objects from before the load.
                m_hButtonBox = null;
                m_hGrid = null;
                m_hPenaltyList = null;
                m_hRestart = null;
                m_haxPieces = null;
                // Children are rebuilt in the same order SaveToStream wrote them, and each is
                // created only when its saved flag or count says it was present.
                if (saveDataV0.m_bButtonBoxExists)
                {
                    m_hButtonBox = new Interface_Element_Box();
                    if (!m_hButtonBox.LoadFromStream(this, hStream, hReader, hFormatter))
                        success = false;
                }
                if (saveDataV0.m_bGridExists)
                {
                    m_hGrid = new Interface_Element_Capture_Grid();
                    if (!m_hGrid.LoadFromStream(this, hStream, hReader, hFormatter))
                        success = false;
                }
                if (saveDataV0.m_bPenaltyListExists)
                {
                    m_hPenaltyList = new Interface_Element_Dynamic_Text();
                    if (!m_hPenaltyList.LoadFromStream(this, hStream, hReader, hFormatter))
                        success = false;
                }
                if (saveDataV0.m_bRestartExists)
                {
                    m_hRestart = new Interface_Element_Button();
                    if (!m_hRestart.LoadFromStream(this, hStream, hReader, hFormatter))
                        success = false;
                }
                if (saveDataV0.m_iNumPieces > 0)
                {
                    m_haxPieces = new Interface_Element_Moveable_Bitmap[saveDataV0.m_iNumPieces];
                    for (int index = 0; index < saveDataV0.m_iNumPieces; ++index)
                    {
                        m_haxPieces[index] = new Interface_Element_Moveable_Bitmap();
                        if (!m_haxPieces[index].LoadFromStream(this, hStream, hReader, hFormatter))
                            success = false;
                    }
                }
            }
            else
                success = false;
            // The game reference is set whatever the version check found, so later calls always
            // see the game passed in.
            m_hGame = (Tiger_Game_Tilt_Maze)hCurrentGame;
            int endMarker = hReader.ReadInt32();
            // A missing or different end marker means the stream did not line up, so the load is
            // reported as failed.
            if (endMarker != 688607624)
                success = false;
            return success;
        }

        public override void OnInvalidateArea(Rectangle xArea)
        {
            // Repaint requests go to the form, which only redraws the given rectangle.
            m_hForm.Invalidate(xArea);
        }

        public override void OnButtonToggle(int iButtonID, [MarshalAs(UnmanagedType.U1)]bool bRaised)
        {
            switch (iButtonID)
            {
                // The restart button's ID is 0, from the options built in CreateButtons.
                case 0:
                    // A restart works only while playing, not during the intro or on the end
                    // screens.
                    if (m_eState != TILT_MAZE_STATE.TMS_WAITING && m_eState != TILT_MAZE_STATE.TMS_ANIMATING)
                        break;
                    // The maze is reset and the ball jumps to its new cell, which also cancels any
                    // move in progress.
                    m_hGame.ResetMaze();
                    this.SetBallPos();
                    // A restart costs 30 seconds on both the clock and the score. For example, a
                    // clock at 45,500 ms becomes 75,500 ms and shows 00:01:15.
                    m_iTimer += 30000;
                    m_hScore.TimeElapsed = m_hScore.TimeElapsed + 30;
                    ++m_iRestarts;
                    // One second of penalty display, which Render fades out.
                    m_iPenaltyTimer = 1000;
                    int elapsedSeconds = this.m_iTimer / 1000;
                    m_hInfoList.SetTextForElement(string.Format("{0}", m_iRestarts), m_iRestartRef);
                    m_hInfoList.SetTextForElement(string.Format("{0:D2}:{1:D2}:{2:D2}", elapsedSeconds / 3600 % 99, elapsedSeconds / 60 % 60, elapsedSeconds % 60), m_iTimeRef);
                    m_eState = TILT_MAZE_STATE.TMS_WAITING;
                    m_hForm.Invalidate();
                    break;
                // 100 is the give-up button's ID set in CreateButtons.
                case 100:
                    this.GiveUp();
                    break;
                default:
                    // Any other button ID is treated as an error.
                    throw new Tiger_Generic_Exception("Unrecognised button ID");
            }
        }

        public override void GiveUp()
        {
            // Giving up is only possible while playing, so it cannot replace a completion or
            // repeat a failure.
            if (m_eState != TILT_MAZE_STATE.TMS_WAITING && m_eState != TILT_MAZE_STATE.TMS_ANIMATING)
                return;
            Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_FAILURE);
            // The score is marked as given up, and the failure fade starts from zero in Render and
            // HandleTimer.
            m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
            m_iFailedTimer = 0;
            m_eState = TILT_MAZE_STATE.TMS_FAILED;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsStageFinished()
        {
            // A stage counts as finished only after the completion fade has run its full 2000 ms.
            return m_eState == TILT_MAZE_STATE.TMS_COMPLETE && m_iFailedTimer > 2000;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsFinished()
        {
            Tiger_Game_Options gameOptions = Game_Data_System.GetGameOptions();
            if (gameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");
            // The game ends only when the last stage is done and the player has clicked to confirm
            // the end screen.
            return this.IsStageFinished() && this.AllStagesFinished() && this.m_bValidated;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsFailed()
        {
            // Failure is reported only once the failure fade is complete and the player has
            // clicked to confirm it.
            return m_eState == TILT_MAZE_STATE.TMS_FAILED && this.m_iFailedTimer > 2000 && this.m_bValidated;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsStageIntroNeeded()
        {
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool AllStagesFinished()
        {
            Tiger_Game_Options gameOptions = Game_Data_System.GetGameOptions();
            if (gameOptions == null)
                throw new Tiger_Generic_Exception("Could not get game options");
            // Stage is the 1-based current stage, so the last stage is the one equal to NumStages.
            return gameOptions.Stage == gameOptions.TiltMaze.NumStages;
        }

        protected void CreateButtons(Graphics hGraphics)
        {
            // The flag keeps the buttons from being built twice in one round; NextRound clears it.
            if (this.m_bRestartButtonCreated)
                return;
            Tiger_Layout_Options layoutOptions = Game_Data_System.GetLayoutOptions();
            if (layoutOptions == null)
                throw new Tiger_Generic_Exception("Could not get layout options");
            Rectangle helpBounds = m_hHelpList.Bounds;
            // Buttons are 5% of the board width high. The box holds 3.5 button heights plus its
            // surround margins, which is enough for two buttons spaced 1.5 heights apart.
            int buttonHeight = m_xBoardRect.Width * 50 / 1000;
            int margin = Interface_Element_Box.GetMargin(TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL);
            int buttonBoxHeight = buttonHeight * 7 / 2 + margin * 2;
            Rectangle buttonBoxRect = new Rectangle(helpBounds.Left, helpBounds.Bottom + layoutOptions.MinMargin, helpBounds.Width, buttonBoxHeight);
            m_hButtonBox = new Interface_Element_Box(buttonBoxRect.Left, buttonBoxRect.Top, buttonBoxRect.Width, buttonBoxRect.Height, TIGER_SURROUND_STYLE.TIGER_SURROUND_STYLE_INNERBEVEL, layoutOptions.BoardColour);
            int buttonWidth = buttonBoxRect.Width * 8 / 10;
            // x is the box's horizontal centre and y is one button height below the box's inner
            // top.
            int x = buttonBoxRect.Left + buttonBoxRect.Width / 2;
            int y = buttonBoxRect.Top + margin + buttonHeight;
            Tiger_Button_Options hOpt = new Tiger_Button_Options(null, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_RESTART), layoutOptions.ButtonFontName, layoutOptions.BoardFontColour, 8, buttonHeight, 90, false, x, y, buttonWidth, buttonHeight, 0, 18U, 0, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_OUTERBEVEL, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_OUTERBEVEL, TIGER_BUTTON_STYLE.TIGER_BUTTON_STYLE_OUTERBEVEL, true, true, false, true, layoutOptions.ButtonDefaultColour, layoutOptions.ButtonSelectedColour);
            m_hRestart = new Interface_Element_Button(hOpt, this);
            // The give-up button reuses the restart options, changing only its vertical position,
            // text and button ID, so both buttons look alike.
            int giveUpY = y + buttonHeight * 3 / 2;
            hOpt.m_iPosY = giveUpY;
            hOpt.m_hText = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_GIVE_UP);
            hOpt.m_iButtonID = 100;
            m_hGiveUpInt = new Interface_Element_Button(hOpt, this);
            this.m_bRestartButtonCreated = true;
        }

        protected void SetBallPos()
        {
            // The game's position is a linear cell index. Column = pos % width and row = pos /
            // width, each mapped to its cell's pixel centre inside the one-pixel border. For
            // example, pos 10 with width 8 and 69-pixel cells gives column 2, so x = left + 138 +
            // 1 + 34.
            int pos = m_hGame.Pos;
            int width = m_hGame.Maze.SizeX;
            m_iBallPosX = pos % width * m_iCellSizeX + m_xMazeRect.Left + 1 + m_iCellSizeX / 2;
            m_iBallPosY = pos / width * m_iCellSizeY + m_xMazeRect.Top + 1 + m_iCellSizeY / 2;
        }

        protected void UpdateBallPos(int iInterval)
        {
            if (m_eState != TILT_MAZE_STATE.TMS_ANIMATING)
                return;
            m_iBallMoveTimer += iInterval;
            int travelX = m_iBallEndX - m_iBallStartX;
            // Each axis's duration is its travel at 1.5 pixels per millisecond. The longer axis
            // sets the move's length, since only one axis moves.
            int durationX = travelX * 1000 / 1500;
            if (durationX < 0)
                durationX = -durationX;
            int travelY = m_iBallEndY - m_iBallStartY;
            int durationY = travelY * 1000 / 1500;
            if (durationY < 0)
                durationY = -durationY;
            int moveDuration = durationX > durationY ? durationX : durationY;
            // A move with no pixel travel ends at once without a finish check.
            if (moveDuration == 0)
            {
                m_eState = TILT_MAZE_STATE.TMS_WAITING;
            }
            else
            {
                // Progress is in thousandths and capped at 1000, so the ball stops exactly on its
                // target. For example, 207 pixels takes 138 ms; at 69 ms progress is 500 and the
                // ball is halfway.
                int progress = m_iBallMoveTimer * 1000 / moveDuration;
                if (progress > 1000)
                    progress = 1000;
                int oldBallPosX = m_iBallPosX;
                int oldBallPosY = m_iBallPosY;
                m_iBallPosX = m_iBallStartX + travelX * progress / 1000;
                m_iBallPosY = m_iBallStartY + travelY * progress / 1000;
                // Both the old and the new ball squares are repainted, so no trace is left behind.
                Rectangle oldBallRect = new Rectangle(oldBallPosX - m_iBallSize / 2, oldBallPosY - m_iBallSize / 2, m_iBallSize, m_iBallSize);
                this.OnInvalidateArea(oldBallRect);
                Rectangle newBallRect = new Rectangle(m_iBallPosX - m_iBallSize / 2, m_iBallPosY - m_iBallSize / 2, m_iBallSize, m_iBallSize);
                this.OnInvalidateArea(newBallRect);
                if (progress != 1000)
                    return;
                // The finish check happens only when the ball has fully arrived, and success
                // starts the completion fade from zero.
                m_hGame.CheckForFinish();
                if (m_hGame.Finished)
                {
                    m_eState = TILT_MAZE_STATE.TMS_COMPLETE;
                    m_iFailedTimer = 0;
                    Tiger_Sound_System.PlayOnce(TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_VICTORY);
                }
                else
                    m_eState = TILT_MAZE_STATE.TMS_WAITING;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool Move(TIGER_GRID_DIRECTION eDir)
        {
            // The game decides whether the tilt is possible. When it is, SetBallPos is used to
            // work out the new target, and the current pixel position is then put back so the
            // animation starts from where the ball was drawn.
            if (m_hGame.Move(eDir))
            {
                m_iBallStartX = m_iBallPosX;
                m_iBallStartY = m_iBallPosY;
                this.SetBallPos();
                m_iBallEndX = m_iBallPosX;
                m_iBallEndY = m_iBallPosY;
                m_iBallPosX = m_iBallStartX;
                m_iBallPosY = m_iBallStartY;
                m_iBallMoveTimer = 0;
                // From here HandleKey ignores keys and HandleTimer animates the ball until it
                // arrives.
                m_eState = TILT_MAZE_STATE.TMS_ANIMATING;
                return true;
            }
            return false;
        }

        protected void RenderBall(Graphics hGraphics)
        {
            int endNode = m_hGame.Maze.EndNode;
            int width = m_hGame.Maze.SizeX;
            // The end node's pixel centre is worked out the same way as the ball's in SetBallPos.
            int endNodeX = endNode % width * m_iCellSizeX + m_xMazeRect.Left + 1 + m_iCellSizeX / 2;
            int endNodeY = endNode / width * m_iCellSizeY + m_xMazeRect.Top + 1 + m_iCellSizeY / 2;
            Color crossColour = Color.FromArgb(-16777216);
            // The ball image is scaled to m_iBallSize and centred on the ball position; the cross
            // marking the end node is then drawn over it.
            hGraphics.DrawImage(m_hBallImage, m_iBallPosX - m_iBallSize / 2, m_iBallPosY - m_iBallSize / 2, m_iBallSize, m_iBallSize);
            this.DrawCross(hGraphics, new Pen(crossColour), endNodeX, endNodeY, m_iBallSize);
        }

        protected void DrawCross(Graphics hGraphics, Pen hPen, int iPX, int iPY, int iSide)
        {
            // Each arm reaches side·√2/4 from the centre, rounded before the division. For
            // example, side 34 gives 48.08 + 0.5 = 48, and 48 / 4 = 12.
            int halfSize = (int)(iSide * Math.Sqrt(2.0) + 0.5) / 4;
            hGraphics.DrawLine(hPen, iPX - halfSize, iPY + halfSize, iPX + halfSize, iPY - halfSize);
            hGraphics.DrawLine(hPen, iPX - halfSize, iPY - halfSize, iPX + halfSize, iPY + halfSize);
        }

        protected void CreateTiltMazeBitmap()
        {
            Tiger_Layout_Options layoutOptions = Game_Data_System.GetLayoutOptions();
            if (layoutOptions == null)
                throw new Tiger_Generic_Exception("Could not get layout options");
            // The bitmap is 3 pixels larger than m_xMazeRect, which matches the grid plus its
            // border, drawn one pixel up and left in Render.
            int width = m_xMazeRect.Width + 3;
            int iHeight = this.m_xMazeRect.Height + 3;
            // The gradient background is painted first; the frame and walls are drawn onto it.
            m_hMazeBitmap = Tiger_Graphics.MakeGradient(width, iHeight, layoutOptions.GradientCol1, layoutOptions.GradientCol2);
            Graphics graphics = Graphics.FromImage(m_hMazeBitmap);
            graphics.DrawRectangle(new Pen(layoutOptions.TiltMazePaddleCol, layoutOptions.TiltMazePaddleTickness), new Rectangle(1, 1, width - 3 + 1, iHeight - 3 + 1));
            // Inner walls are half the frame thickness, rounded up. For example, a frame of 5
            // gives walls of 3.
            int wallThickness = (layoutOptions.TiltMazePaddleTickness + 1) / 2;
            Tiger_Tilt_Maze maze = m_hGame.Maze;
            int sizeX = maze.SizeX;
            int sizeY = maze.SizeY;
            for (int row = 0; row < sizeY; ++row)
            {
                for (int column = 0; column < sizeX; ++column)
                {
                    int cell = row * sizeX + column;
                    // Cell origins sit 2 pixels in, past the frame.
                    int cellLeft = column * m_iCellSizeX + 2;
                    int cellTop = row * m_iCellSizeY + 2;
                    // A wall is drawn on each side where moving from the cell in that direction
                    // leaves it in the same cell.
                    if (maze.MoveFrom(cell, TIGER_GRID_DIRECTION.TGD_LEFT) == cell)
                        graphics.DrawLine(new Pen(layoutOptions.TiltMazePaddleCol, wallThickness), cellLeft, cellTop, cellLeft, cellTop + m_iCellSizeY - 1);
                    if (maze.MoveFrom(cell, TIGER_GRID_DIRECTION.TGD_DOWN) == cell)
                        graphics.DrawLine(new Pen(layoutOptions.TiltMazePaddleCol, wallThickness), cellLeft, cellTop + m_iCellSizeY - 1, cellLeft + m_iCellSizeX - 1, cellTop + m_iCellSizeY - 1);
                    if (maze.MoveFrom(cell, TIGER_GRID_DIRECTION.TGD_RIGHT) == cell)
                        graphics.DrawLine(new Pen(layoutOptions.TiltMazePaddleCol, wallThickness), cellLeft + m_iCellSizeX - 1, cellTop, cellLeft + m_iCellSizeX - 1, cellTop + m_iCellSizeY - 1);
                    if (maze.MoveFrom(cell, TIGER_GRID_DIRECTION.TGD_UP) == cell)
                        graphics.DrawLine(new Pen(layoutOptions.TiltMazePaddleCol, wallThickness), cellLeft, cellTop, cellLeft + m_iCellSizeX - 1, cellTop);
                }
            }
        }

        /// <summary>
        /// The snapshot SaveToStream passes to the formatter. Its fields are what gets written, so
        /// renaming or removing one changes what LoadFromStream can read back from streams already
        /// saved.
        /// </summary>
        [Serializable]
        private class SaveData_V0
        {

            public SaveData_V0()
            {
            }
            /// <summary>
            /// Presence flags and a count that tell LoadFromStream which child elements follow the
            /// snapshot.
            /// </summary>
            public bool m_bPenaltyListExists;
            public bool m_bButtonBoxExists;
            public bool m_bGridExists;
            public bool m_bRestartExists;
            public int m_iNumPieces;
            public int[] m_haiGridRefs;
            public int[] m_haiRenderOrder;
            public Rectangle m_xMazeRect;
            public int m_iCellSizeX;
            public int m_iCellSizeY;
            public int m_iSizeX;
            public int m_iSizeY;
            public int m_iPenaltyTimer;
            public int m_iPiecesPlaced;
            public int m_iRestarts;
            public bool m_bRestartButtonCreated;
            public TILT_MAZE_STATE m_eState;
            public int m_iBallPosX;
            public int m_iBallPosY;
            public int m_iBallSize;
            public int m_iBallStartX;
            public int m_iBallStartY;
            public int m_iBallEndX;
            public int m_iBallEndY;
            public int m_iBallMoveTimer;
            public int m_iNumMoves;
            public int m_iPenaltyRef;
            public int m_iRestartRef;
        }
        #region Fields

        /// <summary>
        /// The typed game reference, set in Initialise and LoadFromStream, that supplies the maze,
        /// the ball cell and moves.
        /// </summary>
        protected Tiger_Game_Tilt_Maze m_hGame;
        protected Interface_Element_Dynamic_Text m_hPenaltyList;
        protected Interface_Element_Box m_hButtonBox;
        protected Bitmap m_hMazeBitmap;
        protected Image m_hBallImage;
        protected Interface_Element_Moveable_Bitmap[] m_haxPieces;
        protected Interface_Element_Capture_Grid m_hGrid;
        protected Interface_Element_Button m_hRestart;
        protected int[] m_haiGridRefs;
        protected int[] m_haiRenderOrder;
        /// <summary>
        /// Pixel rectangle of the maze grid. Ball positions, the end node cross and the bitmap size
        /// are all measured from it.
        /// </summary>
        protected Rectangle m_xMazeRect;
        protected int m_iCellSizeX;
        protected int m_iCellSizeY;
        protected int m_iSizeX;
        protected int m_iSizeY;
        /// <summary>
        /// Milliseconds left to show the restart penalty message; HandleTimer counts it down to
        /// zero.
        /// </summary>
        protected int m_iPenaltyTimer;
        protected int m_iPiecesPlaced;
        protected int m_iRestarts;
        /// <summary>
        /// Set by CreateButtons and cleared by NextRound, so buttons are built once per round.
        /// </summary>
        protected bool m_bRestartButtonCreated;
        /// <summary>
        /// Current phase. HandleKey, HandleMouse, HandleTimer, Render and the finish checks all
        /// branch on it.
        /// </summary>
        protected TILT_MAZE_STATE m_eState;
        /// <summary>
        /// Pixel centre where the ball is drawn now. While animating it moves from the start point
        /// to the end point.
        /// </summary>
        protected int m_iBallPosX;
        protected int m_iBallPosY;
        protected int m_iBallSize;
        /// <summary>
        /// Pixel centres at the start and end of the current move, set by Move and used by
        /// UpdateBallPos and HandleKey.
        /// </summary>
        protected int m_iBallStartX;
        protected int m_iBallStartY;
        protected int m_iBallEndX;
        protected int m_iBallEndY;
        /// <summary>
        /// Milliseconds since the current move began.
        /// </summary>
        protected int m_iBallMoveTimer;
        protected int m_iNumMoves;
        /// <summary>
        /// Text element references returned by AddText, kept for later recolouring or rewriting.
        /// </summary>
        protected int m_iPenaltyRef;
        protected int m_iRestartRef;

        #endregion
    }
}
