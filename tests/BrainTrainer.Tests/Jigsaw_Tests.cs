// Jigsaw: the board (Interface_Element_Jigsaw) and the game (Tiger_Game_Jigsaw) as Tiger_Jigsaw_Interface joins them:
// the interface cuts the picture and owns the board, and a piece dropped in its cell reaches the game through it.
// Needs a display (xvfb-run): the interface lives in the main window.
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Jigsaw_Tests
    {
        // The board as the interface builds it, with its pieces and cells in reach.
        class Test_Board : Interface_Element_Jigsaw
        {
            public Test_Board(Image hPicture, int iSizeX, int iSizeY, Tiger_Jigsaw_Interface hInterface)
                : this(hPicture, iSizeX, iSizeY, Tiger_Jigsaw_Interface.CutPieces(hPicture, iSizeX, iSizeY, out Point[] axCentres), axCentres, hInterface)
            {
            }

            Test_Board(Image hPicture, int iSizeX, int iSizeY, Image[] ahPieces, Point[] axCentres, Tiger_Jigsaw_Interface hInterface)
                : base(10, 10, 680, 680, hPicture.Width / iSizeX, hPicture.Height / iSizeY, hPicture, ahPieces, axCentres, hInterface)
            {
                // Kept to turn a piece index into a column and row.
                m_iSizeXCells = iSizeX;
            }

            readonly int m_iSizeXCells;

            public int NumPieces => m_haPieces.Length;

            public Interface_Element_Moveable_Bitmap Piece(int i) => m_haPieces[i];

            public Point CellCentre(int i)
            {
                Point xOrigin = m_hFullImage.GetPosition();
                // The cell's column is i % width and its row is i / width. The centre sits (2c +
                // 1) half-pieces in. With 80-pixel pieces and 4 columns, cell 5 is column 1, at
                // origin + 120.
                return new Point(xOrigin.X + ( ( i % m_iSizeXCells ) * 2 + 1 ) * m_iPieceSizeX / 2,
                                 xOrigin.Y + ( ( i / m_iSizeXCells ) * 2 + 1 ) * m_iPieceSizeY / 2);
            }

            // Holds piece i upright, turns it iTurns quarter turns with the right button and drops it at xAt.
            public bool Drop(int i, Point xAt, int iTurns)
            {
                // Set upright first, so iTurns counts from 0 whatever an earlier drop left.
                Piece(i).Rotation = 0;
                Piece(i).Captured = true;
                for (int k = 0; k < iTurns; ++k)
                {
                    // Each right press turns the held piece a quarter; one press gives 90.
                    HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, new MouseEventArgs(MouseButtons.Right, 1, xAt.X, xAt.Y, 0));
                }
                HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, new MouseEventArgs(MouseButtons.Left, 1, xAt.X, xAt.Y, 0));
                // A piece placed in its cell stops being moveable, so this reports whether it was
                // placed.
                return !Piece(i).Moveable;
            }
        }

        readonly Tiger_Game_Jigsaw m_hGame;
        readonly Tiger_Jigsaw_Interface m_hInterface;
        readonly Test_Board m_hBoard;

        public Jigsaw_Tests()
        {
            if (!Tiger_Game_System.Initialised)
            {
                Tiger_Game_System.Initialise();
            }
            MainForm hForm = Start_Tests.NewForm();
            DisplayData hDisplay = new DisplayData();
            hDisplay.ClientRect = hForm.ClientRectangle;

            m_hGame = new Tiger_Game_Jigsaw();
            m_hGame.Initialise();
            m_hInterface = new Tiger_Jigsaw_Interface();
            using (Graphics hGraphics = hForm.CreateGraphics())
            {
                m_hInterface.Initialise(m_hGame, hForm, hDisplay, hGraphics);
            }

            Tiger_Game_Data_Jigsaw hSize = Game_Data_System.GetGameOptions().Jigsaw;
            // The test's own board over square image 0, cut to the game's jigsaw size. The
            // interface passes its drops on to the game.
            m_hBoard = new Test_Board(Tiger_Graphics.GetSquareImage(0), hSize.SizeX, hSize.SizeY, m_hInterface);
        }

        [Fact]
        public void EveryPieceDroppedInItsCell_FinishesTheGame()
        {
            for (int i = 0; i < m_hBoard.NumPieces; ++i)
            {
                Assert.False(m_hGame.Finished);
                Assert.True(m_hBoard.Drop(i, m_hBoard.CellCentre(i), 0));
            }

            Assert.True(m_hGame.Finished);
            Assert.Equal(100, m_hGame.PercentComplete);

            // the result shows for two seconds, then its button ends the game
            m_hInterface.HandleTimer(2001);
            Assert.False(m_hInterface.IsFinished());
            m_hInterface.OnButtonToggle(0, true);
            Assert.True(m_hInterface.IsFinished());
            Assert.False(m_hInterface.IsFailed());
        }

        [Fact]
        public void UnrotatedPieceInItsCell_IsPlacedAndCounted()
        {
            Assert.True(m_hBoard.Drop(5, m_hBoard.CellCentre(5), 0));
            Assert.Equal(1, m_hGame.PiecesPlaced);

            // it stays put: a click there no longer picks it up
            Assert.False(m_hBoard.Piece(5).Captured);
            Assert.False(m_hBoard.Piece(5).Moveable);
        }

        [Fact]
        public void RotatedPieceInItsCell_IsNotPlaced()
        {
            Assert.False(m_hBoard.Drop(5, m_hBoard.CellCentre(5), 1));
            Assert.Equal(90, m_hBoard.Piece(5).Rotation);
            Assert.Equal(0, m_hGame.PiecesPlaced);

            // a full turn brings it upright again
            Assert.True(m_hBoard.Drop(5, m_hBoard.CellCentre(5), 4));
            Assert.Equal(1, m_hGame.PiecesPlaced);
        }

        [Fact]
        public void PieceInAnotherCell_IsNotPlaced()
        {
            Assert.False(m_hBoard.Drop(5, m_hBoard.CellCentre(6), 0));
            Assert.True(m_hBoard.Piece(5).Moveable);
            Assert.Equal(0, m_hGame.PiecesPlaced);
        }

        [Fact]
        public void GivingUp_FailsTheGameAndMarksTheRecord()
        {
            // One piece is placed first, so the game is given up part-way.
            m_hBoard.Drop(0, m_hBoard.CellCentre(0), 0);
            m_hInterface.GiveUp();
            m_hInterface.HandleTimer(2001);
            // Once the result has shown, a click on the board ends the game.
            m_hInterface.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, new MouseEventArgs(MouseButtons.Left, 1, 300, 300, 0));

            Assert.True(m_hInterface.IsFailed());
            Assert.False(m_hInterface.IsFinished());
            Assert.Equal(Tiger_Score_Record.c_iGaveUp, m_hInterface.Score.Errors);
            Assert.Equal(m_hGame.Pieces, m_hInterface.Score.Pieces);
        }
    }
}
