/*
 * Runs one tilt-maze round. Initialise reads the stage size from the game options, keeps the best
 * of ten generated mazes and places the player on its start node. Move asks the maze where a tilt
 * leads and stores the result as column and row, and CheckForFinish compares that position with
 * the end node. SaveToStream and LoadFromStream first handle the base game's state, then a header
 * int, the position with a maze-present flag, the maze itself and a trailing int, in that order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace BrainTrainer
{
    class Tiger_Game_Tilt_Maze : Tiger_Game
    {
        protected Tiger_Tilt_Maze m_hMaze;
        /// <summary>
        /// Player cell as column and row; Pos folds them back into the node index x + y * SizeX
        /// that the maze works in.
        /// </summary>
        protected int m_iPosX, m_iPosY;

        public Tiger_Game_Tilt_Maze()
        {
            m_eType = TIGER_GAME_TYPE.TG_TILT_MAZE;
        }

        public override void Initialise()
        {
            base.Initialise();
            Finished = false;

            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
                throw new Tiger_Generic_Exception("Cannot retrieve game options");

            int i;
            // Stage is counted from 1 in the options, so stage 1 reads entry 0 of the size table;
            // the maze is square.
            int iSize = hOptions.TiltMaze.GetStageSize(hOptions.Stage - 1);
            float fCurLogBF, fMaxLogBF = -1.0f;
            m_hMaze = null;
            // Ten random mazes are generated and the one with the highest CalculateLogBF is kept;
            // the comparison is strict, so the earliest of equal scores wins.
            for(i = 0; i < 10; ++i)
            {
                Tiger_Tilt_Maze hMaze = new Tiger_Tilt_Maze();
                hMaze.Initialise(iSize, iSize);
                fCurLogBF = hMaze.CalculateLogBF();

                if (fCurLogBF > fMaxLogBF)
                {
                    fMaxLogBF = fCurLogBF;
                    m_hMaze = hMaze;
                }
            }

            // StartNode is a flat index; with SizeX 8, node 19 gives column 3, row 2.
            m_iPosX = m_hMaze.StartNode % m_hMaze.SizeX;
            m_iPosY = m_hMaze.StartNode / m_hMaze.SizeX;
        }

        public override void StartGame()
        {
        }

        public override void Shutdown()
        {
        }

        public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
            bool bRes = base.SaveToStream(hStream, hWriter, hFormatter);

            // The leading zero and the trailing constant frame this block; LoadFromStream checks
            // both and reports false if either differs.
            int onstart = 0;
            hWriter.Write(onstart);

            SaveData_V0 saveData = new SaveData_V0();
            saveData.m_bMazeExists = (m_hMaze != null) ? true : false;
            saveData.m_iPosX = m_iPosX;
            saveData.m_iPosY = m_iPosY;
            hFormatter.Serialize(hStream, saveData);
            
            // The maze is written only when present, after the flag, so the loader knows from the
            // flag whether to read it.
            if (m_hMaze != null && m_hMaze.SaveToStream(hStream, hWriter, hFormatter) == false)
                bRes = false;

            int onend = 652934715; //Tilt Maze Save Magic Number
            hWriter.Write(onend);

            return bRes;
        }

        public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
            bool bRes = base.LoadFromStream(hStream, hReader, hFormatter);

            int onstart = hReader.ReadInt32();
            if (onstart != 0)
                bRes = false;
            else
            {
                SaveData_V0 saveData = (SaveData_V0)hFormatter.Deserialize(hStream);
                m_iPosX = saveData.m_iPosX;
                m_iPosY = saveData.m_iPosY;

                if(saveData.m_bMazeExists == true)
                {
                    m_hMaze = new Tiger_Tilt_Maze();
                    if (m_hMaze.LoadFromStream(hStream, hReader, hFormatter) == false)
                        bRes = false;
                }
            }

            // The trailer is read even after a bad header, so the result is false but both framing
            // ints have been consumed.
            int onend = hReader.ReadInt32();
            if (onend != 652934715)
                bRes = false;

            return bRes;
        }

        /// <summary>
        /// Reports arrival at EndNode once: the first call there sets Finished and returns true,
        /// later calls while still there return false, and leaving the end clears Finished so a
        /// return counts again.
        /// </summary>
        public bool CheckForFinish()
        {
            if(m_hMaze.EndNode == Pos)
            {
                if(Finished == false)
                {
                    Finished = true;
                    return true;
                }
            }
            else
                Finished = false;

            return false;
        }

        /// <summary>
        /// A new round regenerates the maze and resets the position through Initialise.
        /// </summary>
        public override void NextRound()
        {
            Initialise();
        }

        /// <summary>
        /// MoveFrom yields the node reached from the current one, and the result is split back into
        /// column and row; the return is false when the tilt left the player in place.
        /// </summary>
        public bool Move(TIGER_GRID_DIRECTION eDir)
        {
            int iOldPos = Pos;
            int iNewPos = m_hMaze.MoveFrom(iOldPos, eDir);
            m_iPosX = iNewPos % m_hMaze.SizeX;
            m_iPosY = iNewPos / m_hMaze.SizeX;

            // Returns true if we have actually moved from our current position
            return (iOldPos != iNewPos) ? true : false;
        }

        public void ResetMaze()
        {
            m_iPosX = m_hMaze.StartNode % m_hMaze.SizeX;
            m_iPosY = m_hMaze.StartNode / m_hMaze.SizeY;
            Finished = false;
        }

        public Tiger_Tilt_Maze Maze { get { return m_hMaze; } }
        public int PosX { get { return m_iPosX; } }
        public int PosY { get { return m_iPosY; } }
        public int Pos { get { return m_iPosX + m_iPosY * m_hMaze.SizeX; } }


        [System.Serializable]
        class SaveData_V0
        {
            public bool m_bMazeExists;
            public int m_iPosX, m_iPosY;
        }
    }
}
