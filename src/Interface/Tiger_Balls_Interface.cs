// The Balls screen. Balls is offered nowhere; this only lets CreateGame make the game: it draws the balls of
// Tiger_Game_Balls moving on a square board and finishes when that game's time is up.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrainTrainer
{
    /// <summary>
    /// Shows Tiger_Game_Balls. Each timer tick advances the game by the elapsed seconds and
    /// repaints a centred square board, on which every ball is drawn as a disc coloured by its
    /// type. Mouse input is ignored, and the screen finishes when the game reports it has. Giving
    /// up marks the score and sets the failed flag.
    /// </summary>
    class Tiger_Balls_Interface : Tiger_Interface
    {
        protected Tiger_Game_Balls m_hGame;

        public Tiger_Balls_Interface()
        {
        }

        public override void Initialise(Tiger_Game hCurrentGame, MainForm hForm, DisplayData hDisplay, Graphics hGraphics)
        {
            // The base call sets up the form link and the score record used by GiveUp.
            base.Initialise(hCurrentGame, hForm, hDisplay, hGraphics);

            m_hGame = (Tiger_Game_Balls)hCurrentGame;

            // the balls live on [-1,1] x [-1,1] (aspect ratio 1)
            Rectangle xClient = hDisplay.ClientRect;
            // The largest square that fits with 20 pixels to spare, centred: a 1000 x 700 area
            // gives 680 at (160, 10).
            int iSize = Math.Min(xClient.Width, xClient.Height) - 20;
            m_xBoardRect = new Rectangle(xClient.Left + ( xClient.Width - iSize ) / 2, xClient.Top + ( xClient.Height - iSize ) / 2, iSize, iSize);
        }

        public override void Render(PaintEventArgs hArgs, DisplayData hDisplay)
        {
            base.Render(hArgs, hDisplay);

            Tiger_Layout_Options xLayoutOptions = Game_Data_System.GetLayoutOptions();
            if (xLayoutOptions == null)
            {
                throw new Tiger_Generic_Exception("Could not get layout options");
            }

            hArgs.Graphics.FillRectangle(new SolidBrush(xLayoutOptions.BoardColour), m_xBoardRect);

            // The clip is saved and restored so that balls near the edge are cut at the board
            // while later drawing is not.
            Region hClip = hArgs.Graphics.Clip;
            hArgs.Graphics.SetClip(m_xBoardRect);

            Color[] axColours = xLayoutOptions.BallColours;
            // The radius is a fortieth of the board width: 17 pixels on a 680 board.
            int iRadius = m_xBoardRect.Width / 40;
            foreach (Tiger_Ball_Data hBall in m_hGame.BallData)
            {
                // Maps -1..1 onto the board width: x = 0 lands 340 pixels in on a 680 board.
                int iX = m_xBoardRect.Left + (int)( ( hBall.Position.X + 1.0f ) * m_xBoardRect.Width / 2 );
                int iY = m_xBoardRect.Top + (int)( ( hBall.Position.Y + 1.0f ) * m_xBoardRect.Height / 2 );
                // The type number wraps round the colour list, so extra types reuse colours.
                hArgs.Graphics.FillEllipse(new SolidBrush(axColours[hBall.TypeNumber % axColours.Length]), iX - iRadius, iY - iRadius, iRadius * 2, iRadius * 2);
            }

            hArgs.Graphics.Clip = hClip;
        }

        public override bool HandleMouse(MOUSE_EVENT_TYPE eType, MouseEventArgs hArgs)
        {
            return false;
        }

        public override void HandleTimer(int iInterval)
        {
            // The interval arrives in milliseconds and the game steps in seconds.
            m_hGame.Update(iInterval / 1000.0f);
            // Only the board area is repainted.
            m_hForm.Invalidate(m_xBoardRect);
        }

        public override bool IsFinished()
        {
            return m_hGame.Finished;
        }

        public override bool IsFailed()
        {
            return m_bFailed;
        }

        public override void GiveUp()
        {
            // Records the gave-up value in place of an error count, and the failed flag makes
            // IsFailed true.
            m_hScore.Errors = Tiger_Score_Record.c_iGaveUp;
            m_bFailed = true;
        }
    }
}
