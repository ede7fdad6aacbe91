// The co-ordination games through their own classes: N-Puzzle (shuffle, slides, the board's mouse), Nominoes (a piece
// dropped on the grid), Tiles (a finished board at every turn) and Tilt Maze (a maze rolled to its cross, and saved and loaded).
// Needs a display (xvfb-run): the N-Puzzle and Nominoes screens live in the main window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Coordination_Games_Tests
    {
        // The Nominoes screen with a drop as its piece raises it: turned, its bounds laid on a grid cell, let go.
        class Test_Nominoes_Interface : Tiger_Nominoes_Interface
        {
            /// <summary>
            /// Rotation is set before GetBounds, so the bounds are of the turned shape; the move
            /// then puts their top-left corner one pixel up and left of the cell's grid position,
            /// and OnNotifyCapture with false lets the piece go there.
            /// </summary>
            public void Drop(int iPiece, int iRotation, int iCell)
            {
                m_haxPieces[iPiece].Rotation = iRotation;
                Rectangle xBounds = m_haxPieces[iPiece].GetBounds();
                Point xCell = m_hGrid.GetPositionForIndex(iCell);
                m_haxPieces[iPiece].Move(xCell.X - 1 - xBounds.Left, xCell.Y - 1 - xBounds.Top);
                OnNotifyCapture(iPiece, false);
            }

            /// <summary>
            /// A piece counts as placed once the screen holds grid references for it, and as not
            /// placed while they are null.
            /// </summary>
            public bool Placed(int iPiece) => m_haaiGridRefs[iPiece] != null;
        }

        // The N-Puzzle screen with its board's inner rectangle in reach.
        class Test_NPuzzle_Interface : Tiger_NPuzzle_Interface
        {
            public Rectangle Board
            {
                get
                {
                    Rectangle xBounds = m_hPuzzle.GetBounds();
                    int iMargin = m_hPuzzle.GetMargin();
                    // The margin is taken off every side, so a 300-pixel board with a margin of 10
                    // gives a 280-pixel inner rectangle starting 10 pixels in.
                    return new Rectangle(xBounds.Left + iMargin, xBounds.Top + iMargin, xBounds.Width - iMargin * 2, xBounds.Height - iMargin * 2);
                }
            }
        }

        readonly MainForm m_hForm;
        readonly DisplayData m_hDisplay = new DisplayData();

        /// <summary>
        /// The game system is static and is set up only once for all tests. The options are reset
        /// to no workout level so each game is built at its own size, and each test gets a fresh
        /// main window whose client rectangle sizes the screens.
        /// </summary>
        public Coordination_Games_Tests()
        {
            if (!Tiger_Game_System.Initialised)
            {
                Tiger_Game_System.Initialise();
            }
            Game_Data_System.GetGameOptions().ResetData(TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE);
            m_hForm = Start_Tests.NewForm();
            m_hDisplay.ClientRect = m_hForm.ClientRectangle;
        }

        /// <summary>
        /// The size goes on the shared options before the game is built and initialised, so it also
        /// holds for any game built afterwards.
        /// </summary>
        static Tiger_Game_NPuzzle NewPuzzle(int iSize)
        {
            Game_Data_System.GetGameOptions().NPuzzle.SetSize(iSize, iSize);
            Tiger_Game_NPuzzle hGame = new Tiger_Game_NPuzzle();
            hGame.Initialise();
            return hGame;
        }

        [Fact]
        public void NPuzzle_Shuffle_IsSolvableAndNeverSolved()
        {
            // A solved 3x3 start came about once in 12 500 shuffles before the loop rejected it.
            foreach (int iSize in new[] { 3, 4, 5 })
            {
                for (int iRun = 0; iRun < ( iSize == 3 ? 100000 : 500 ); ++iRun)
                {
                    // Each run checks a fresh shuffle: the gap (0) must be last, every value must
                    // appear once, the inversions must be even, and the board must not already be
                    // solved.
                    int[] aiOrder = NewPuzzle(iSize).CurrentOrder;
                    int iLast = aiOrder.Length - 1;
                    bool[] abSeen = new bool[aiOrder.Length];
                    int iInversions = 0;
                    bool bSolved = true;
                    for (int i = 0; i < aiOrder.Length; ++i)
                    {
                        abSeen[aiOrder[i]] = true;
                        // Stopping before the last index leaves the gap out of the inversion
                        // count. With the gap bottom right, an even count is what makes the board
                        // solvable.
                        for (int j = i + 1; j < iLast; ++j)
                        {
                            iInversions += ( aiOrder[j] < aiOrder[i] ) ? 1 : 0;
                        }
                        // The board counts as solved only if every position before the last holds
                        // its index plus one, e.g. 1 at index 0 and 8 at index 7 on a 3x3 board.
                        bSolved &= ( i == iLast ) || ( aiOrder[i] == i + 1 );
                    }
                    Assert.Equal(0, aiOrder[iLast]);
                    Assert.DoesNotContain(false, abSeen);
                    Assert.Equal(0, iInversions % 2);
                    Assert.False(bSolved);
                }
            }
        }

        [Fact]
        public void NPuzzle_Choose_SlidesNextToTheGap_RefusesOthers_CompletesOnTheLast()
        {
            Tiger_Game_NPuzzle hGame = NewPuzzle(3);
            // This puts the gap at index 7, with tile 7 to its left and tile 8 to its right, so
            // the board is one or two slides from solved.
            Array.Copy(new[] { 1, 2, 3, 4, 5, 6, 7, 0, 8 }, hGame.CurrentOrder, 9);

            // Tile 1 sits in the top-left corner, away from the gap. There is no tile 9 on a 3x3
            // board.
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_BAD, hGame.Choose(1));
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_INVALID, hGame.Choose(9));

            // An ordinary slide: the screen redraws on it and the board does not end the puzzle on it.
            TIGER_CHOICE_FEEDBACK eSlide = hGame.Choose(7);
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_GOOD, eSlide);
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_CORRECT, eSlide);
            Assert.NotEqual(TIGER_CHOICE_FEEDBACK.TCF_GOOD, eSlide);
            // Tile 7 swaps with the gap, moving the gap from index 7 to index 6.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 0, 7, 8 }, hGame.CurrentOrder);
            Assert.False(hGame.Finished);

            // Tile 7 slides back to index 7, and then tile 8 fills index 7, which leaves the gap
            // in the last cell and every tile in place.
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_GOOD, hGame.Choose(7));
            TIGER_CHOICE_FEEDBACK eLast = hGame.Choose(8);
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_COMPLETE, eLast);
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_FEEDBACK_GAME_OVER, eLast);
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TCF_GOOD, eLast);
            Assert.True(hGame.Finished);
            Assert.Equal(8, hGame.CalculateNumberInPlace());
        }

        [Fact]
        public void NPuzzle_Board_SlidesOnAPressOnly()
        {
            Tiger_Game_NPuzzle hGame = NewPuzzle(3);
            Test_NPuzzle_Interface hScreen = new Test_NPuzzle_Interface();
            using (Graphics hGraphics = m_hForm.CreateGraphics())
            {
                hScreen.Initialise(hGame, m_hForm, m_hDisplay, hGraphics);
            }
            int[] aiStart = (int[])hGame.CurrentOrder.Clone();
            Rectangle xBoard = hScreen.Board;

            // A button let go, or held while moving, over any tile (the one left of the gap too) slides nothing.
            for (int y = xBoard.Top + 5; y < xBoard.Bottom; y += 20)
            {
                for (int x = xBoard.Left + 5; x < xBoard.Right; x += 20)
                {
                    hScreen.HandleMouse(MOUSE_EVENT_TYPE.MET_UP, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    hScreen.HandleMouse(MOUSE_EVENT_TYPE.EVENT_MOVE, new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
                }
            }
            Assert.Equal(aiStart, hGame.CurrentOrder);

            // A press on the tile left of the gap (bottom right at the start) slides it.
            hScreen.HandleMouse(MOUSE_EVENT_TYPE.MET_DOWN, new MouseEventArgs(MouseButtons.Left, 1, xBoard.Left + xBoard.Width * 3 / 6, xBoard.Top + xBoard.Height * 5 / 6, 0));
            Assert.Equal(0, hGame.CurrentOrder[7]);
            Assert.Equal(aiStart[7], hGame.CurrentOrder[8]);
            Assert.Equal(1, hScreen.Score.Moves);
        }

        [Fact]
        public void Nominoes_APieceDroppedOnFreeSquares_IsPlacedInItsTurnedShape()
        {
            Tiger_Game_Nominoes hGame = new Tiger_Game_Nominoes();
            hGame.Initialise();
            Test_Nominoes_Interface hScreen = new Test_Nominoes_Interface();
            using (Graphics hGraphics = m_hForm.CreateGraphics())
            {
                hScreen.Initialise(hGame, m_hForm, m_hDisplay, hGraphics);
            }
            // The pieces' orders must add up to 36, so together they exactly fill a 6x6 board.
            const int iSide = 6;
            int iCells = 0;
            for (int i = 0; i < hGame.NumNominoes; ++i)
            {
                iCells += hGame.GetPiece(i).Order;
            }
            Assert.Equal(iSide * iSide, iCells);

            // Piece 0 turned a quarter clockwise, laid on the top-left cell: it covers its turned shape there.
            hScreen.Drop(0, 90, 0);
            Assert.True(hScreen.Placed(0));
            Tiger_Nomino_Piece hTurned = hGame.GetPiece(0);
            Tiger_Nomino_Piece hUpright = new Tiger_Nomino_Piece(hTurned) { Rotation = 0 };
            for (int y = 0; y < iSide; ++y)
            {
                for (int x = 0; x < iSide; ++x)
                {
                    // A covered square (x, y) of the quarter-turned piece comes from column y, row
                    // SizeY-1-x of the upright piece. For a bar one wide and three tall, turned
                    // cell (0, 0) is the upright bottom cell.
                    bool bCovered = x < hTurned.SizeX && y < hTurned.SizeY && hUpright.GetPiece(y, hUpright.SizeY - 1 - x);
                    Assert.Equal(bCovered, hGame.GetGridSquare(x + y * iSide));
                }
            }

            // Piece 1 does not fit off the board's bottom-right corner, nor on a square piece 0 covers.
            hScreen.Drop(1, 0, iSide * iSide - 1);
            Assert.False(hScreen.Placed(1));
            Tiger_Nomino_Piece hOther = hGame.GetPiece(1);
            int iOverlapAt = -1;
            // This finds the first top-left cell where piece 1, unturned, stays on the board but
            // covers a square that piece 0 already holds. A cell that fits cleanly resets the
            // result to -1 so the search goes on.
            for (int iAt = 0; iAt < iSide * iSide && iOverlapAt < 0; ++iAt)
            {
                int iX = iAt % iSide, iY = iAt / iSide;
                bool bOnBoard = iX + hOther.SizeX <= iSide && iY + hOther.SizeY <= iSide;
                bool bOverlaps = false;
                for (int y = 0; bOnBoard && y < hOther.SizeY; ++y)
                {
                    for (int x = 0; x < hOther.SizeX; ++x)
                    {
                        bOverlaps |= hOther.GetPiece(x, y) && hGame.GetGridSquare(iX + x + ( iY + y ) * iSide);
                    }
                }
                iOverlapAt = bOverlaps ? iAt : -1;
            }
            Assert.True(iOverlapAt >= 0);
            hScreen.Drop(1, 0, iOverlapAt);
            Assert.False(hScreen.Placed(1));
            Assert.False(hGame.Finished);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void Tiles_SolvedBoardTurnedWhole_IsAccepted(int iTurns)
        {
            Tiger_Game_Tiles hGame = new Tiger_Game_Tiles();
            hGame.Initialise();
            int iSide = Game_Data_System.GetGameOptions().Tiles.SizeX;

            // Every tile goes where a quarter turn clockwise on screen (north is screen-down) takes its cell, turned as much.
            for (int i = 0; i < iSide * iSide; ++i)
            {
                // Each turn maps (x, y) to (side-1-y, x). On a 3x3 board, cell (0, 0) goes to (2,
                // 0), then (2, 2), then (0, 2).
                int x = i % iSide, y = i / iSide;
                for (int k = 0; k < iTurns; ++k)
                {
                    int iOldX = x;
                    x = iSide - 1 - y;
                    y = iOldX;
                }
                // Rotation here counts quarter turns, and each tile gets the same count as the
                // board. Grid then refers to the same tile objects as InitialGrid.
                hGame.InitialGrid[i].Rotation = iTurns;
                hGame.Grid[x + y * iSide] = hGame.InitialGrid[i];
            }
            hGame.CheckForFinish();
            Assert.True(hGame.Finished);

            // A corner tile turned on its own puts an inner edge on the border.
            hGame.Grid[0].Rotation = iTurns + 1;
            hGame.CheckForFinish();
            Assert.False(hGame.Finished);
        }

        [Fact]
        public void TiltMaze_RolledAlongItsShortestRoute_StopsOnTheCross()
        {
            Game_Data_System.GetGameOptions().TiltMaze.SetSize(8, 8);
            Tiger_Game_Tilt_Maze hGame = new Tiger_Game_Tilt_Maze();
            hGame.Initialise();
            Tiger_Tilt_Maze hMaze = hGame.Maze;
            Assert.Equal(8, hMaze.SizeX);
            Assert.Equal(hMaze.StartNode, hGame.Pos);

            // Breadth-first over the maze's own rolls, from the start to the cross.
            TIGER_GRID_DIRECTION[] aeTilts = { TIGER_GRID_DIRECTION.TGD_LEFT, TIGER_GRID_DIRECTION.TGD_UP, TIGER_GRID_DIRECTION.TGD_RIGHT, TIGER_GRID_DIRECTION.TGD_DOWN };
            // Each reached node maps to the node it was rolled from and the tilt used. The start's
            // entry (-1, invalid) marks it as seen so it is never queued again.
            Dictionary<int, KeyValuePair<int, TIGER_GRID_DIRECTION>> hlxCameFrom = new Dictionary<int, KeyValuePair<int, TIGER_GRID_DIRECTION>>();
            Queue<int> hliToVisit = new Queue<int>();
            hliToVisit.Enqueue(hMaze.StartNode);
            hlxCameFrom[hMaze.StartNode] = new KeyValuePair<int, TIGER_GRID_DIRECTION>(-1, TIGER_GRID_DIRECTION.ETGD_INVALID);
            while (hliToVisit.Count > 0 && !hlxCameFrom.ContainsKey(hMaze.EndNode))
            {
                int iPos = hliToVisit.Dequeue();
                foreach (TIGER_GRID_DIRECTION eTilt in aeTilts)
                {
                    // MoveFrom gives the node where the ball stops. A tilt into a wall gives back
                    // the same node, which is already seen and so is skipped.
                    int iNext = hMaze.MoveFrom(iPos, eTilt);
                    if (!hlxCameFrom.ContainsKey(iNext))
                    {
                        hlxCameFrom[iNext] = new KeyValuePair<int, TIGER_GRID_DIRECTION>(iPos, eTilt);
                        hliToVisit.Enqueue(iNext);
                    }
                }
            }
            List<TIGER_GRID_DIRECTION> hleRoute = new List<TIGER_GRID_DIRECTION>();
            // The walk goes back from the cross through the recorded nodes to the start. Inserting
            // at the front makes the route read from start to cross.
            for (int iPos = hMaze.EndNode; iPos != hMaze.StartNode; iPos = hlxCameFrom[iPos].Key)
            {
                hleRoute.Insert(0, hlxCameFrom[iPos].Value);
            }

            // The ball rolls to a wall, so the same tilt again does not move it; the cross is reached on the last roll only.
            Assert.True(hGame.Move(hleRoute[0]));
            int iAfterFirst = hGame.Pos;
            Assert.False(hGame.Move(hleRoute[0]));
            Assert.Equal(iAfterFirst, hGame.Pos);
            for (int i = 1; i < hleRoute.Count; ++i)
            {
                Assert.False(hGame.CheckForFinish());
                Assert.True(hGame.Move(hleRoute[i]));
            }
            Assert.True(hGame.CheckForFinish());
            Assert.True(hGame.Finished);
            Assert.Equal(hMaze.EndNode, hGame.Pos);
        }

        [Fact]
        public void TiltMaze_SavedAndLoadedIntoANewGame_KeepsItsRouteComplexity()
        {
            Game_Data_System.GetGameOptions().TiltMaze.SetSize(8, 8);
            Tiger_Game_Tilt_Maze hGame = new Tiger_Game_Tilt_Maze();
            hGame.Initialise();
            Tiger_Game_Tilt_Maze hLoaded = new Tiger_Game_Tilt_Maze();
            using (MemoryStream hStream = new MemoryStream())
            {
                // The same formatter writes and reads, and the stream is rewound between the two
                // so loading starts at the first saved byte.
                IFormatter hFormatter = Tiger_Random_Surrogate.CreateFormatter();
                Assert.True(hGame.SaveToStream(hStream, new BinaryWriter(hStream), hFormatter));
                hStream.Position = 0;
                Assert.True(hLoaded.LoadFromStream(hStream, new BinaryReader(hStream), hFormatter));
            }
            // The log branching factor is compared as a measure of the maze, so the loaded maze
            // must match the saved one in route complexity.
            Assert.Equal(hGame.Maze.CalculateLogBF(), hLoaded.Maze.CalculateLogBF());
        }
    }
}
