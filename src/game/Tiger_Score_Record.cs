// The result of one game as the screens fill it in (m_hScore), saved in the profile and the workout,
// and turned into a 0..100 score by CalculateWeightedScore.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    class Tiger_Score_Record : Tiger_Saveable_No_Serialization
    {
        // Errors at or above this value mean the player gave up.
        public const int c_iGaveUp = 1000000;

        // Seconds per piece within which a finished game earns the whole time bonus (by game type).
        protected static readonly int[] s_aiParSecondsPerPiece = new int[(int)TIGER_GAME_TYPE.COUNT]
        {
            2,      // Wordsearch: Pieces = letters in the grid
            4,      // Memory Cards: Pieces = cards
            12,     // N-Puzzle: Pieces = tiles
            8,      // Jigsaw
            8,      // Balls
            0,      // Memory Words (no time kept)
            12,     // Nominoes
            8,      // Tiles
            0,      // Anagrams (bonus rounds instead)
            3,      // Magic: Pieces = squares
            0,      // Cows (no time kept)
            6,      // Tilt Maze: Pieces = maze size
            0,      // Calculation (per answer, see below)
            0,      // Animals (sequence length instead)
            0,      // Codewords (fixed, see below)
        };

        protected TIGER_GAME_TYPE m_eGameType = TIGER_GAME_TYPE.TGT_NONE;
        protected TIGER_GAME_MODE m_eGameMode = TIGER_GAME_MODE.Tiger_Mode_NONE;
        protected DateTime m_xTimeStamp;

        protected int m_iPieces;
        protected int m_iMoves;
        protected int m_iErrors;
        protected int m_iTimeElapsed;
        protected int m_iTimeBonus;
        protected int m_iTotalStages;
        protected int m_iStagesCompleted;
        protected int m_iPercentOfStageCompleted;
        protected int m_iBonusesCompleted;
        protected int m_iScore;

        public Tiger_Score_Record()
        {
            m_xTimeStamp = DateTime.Now;
        }

        public Tiger_Score_Record(TIGER_GAME_TYPE eGameType, TIGER_GAME_MODE eGameMode)
        {
            m_eGameType = eGameType;
            m_eGameMode = eGameMode;
            m_xTimeStamp = DateTime.Now;
        }

        public Tiger_Score_Record(Tiger_Score_Record hOther)
        {
            m_eGameType = hOther.m_eGameType;
            m_eGameMode = hOther.m_eGameMode;
            m_xTimeStamp = hOther.m_xTimeStamp;
            Pieces = hOther.Pieces;
            Moves = hOther.Moves;
            Errors = hOther.Errors;
            TimeElapsed = hOther.TimeElapsed;
            TimeBonus = hOther.TimeBonus;
            TotalStages = hOther.TotalStages;
            StagesCompleted = hOther.StagesCompleted;
            PercentOfStageCompleted = hOther.PercentOfStageCompleted;
            BonusesCompleted = hOther.BonusesCompleted;
            Score = hOther.Score;
        }

        public int Pieces { get { return m_iPieces; } set { m_iPieces = value; } }
        public int Moves { get { return m_iMoves; } set { m_iMoves = value; } }
        public int Errors { get { return m_iErrors; } set { m_iErrors = value; } }
        public int TimeElapsed { get { return m_iTimeElapsed; } set { m_iTimeElapsed = value; } }
        public int TimeBonus { get { return m_iTimeBonus; } set { m_iTimeBonus = value; } }
        public int TotalStages { get { return m_iTotalStages; } set { m_iTotalStages = value; } }
        public int StagesCompleted { get { return m_iStagesCompleted; } set { m_iStagesCompleted = value; } }
        public int PercentOfStageCompleted { get { return m_iPercentOfStageCompleted; } set { m_iPercentOfStageCompleted = value; } }
        public int BonusesCompleted { get { return m_iBonusesCompleted; } set { m_iBonusesCompleted = value; } }
        public int Score { get { return m_iScore; } set { m_iScore = value; } }

        public TIGER_GAME_TYPE GameType { get { return m_eGameType; } }
        public TIGER_GAME_MODE GameMode { get { return m_eGameMode; } }

        public DateTime GetTimeStamp()
        {
            return m_xTimeStamp;
        }

        /// <summary>
        /// Score out of 100: up to 80 for the game (a finished game gets at least 50, an unfinished one at most 40,
        /// by how much of it was done), plus up to 20 bonus for a finished game (speed, or the game's own bonus).
        /// </summary>
        public Tiger_Score CalculateWeightedScore()
        {
            // Animals never finishes: the score is the longest sequence repeated.
            if (m_eGameType == TIGER_GAME_TYPE.TGT_ANIMALS)
            {
                return new Tiger_Score(Math.Min(100, Score * 10), 0, TIGER_SCORE_GAME_STATUS.Tiger_Score_COMPLETE);
            }

            bool bGaveUp = Errors >= c_iGaveUp;
            int iPercentDone;
            int iMistakes = bGaveUp ? 0 : Errors;

            switch (m_eGameType)
            {
                case TIGER_GAME_TYPE.TGT_ANAGRAMS:
                case TIGER_GAME_TYPE.TGT_COWSANDBULLS:
                case TIGER_GAME_TYPE.TGT_CALCULATION:
                    iPercentDone = TotalStages > 0 ? (StagesCompleted * 100 + PercentOfStageCompleted) / TotalStages : 0;
                    break;
                case TIGER_GAME_TYPE.TGT_MEMORYWORDS:
                    // Moves = most words placed correctly, out of Pieces
                    iPercentDone = Pieces > 0 ? Moves * 100 / Pieces : 0;
                    break;
                case TIGER_GAME_TYPE.TGT_MEMORYCARDS:
                    // A perfect game turns Pieces / 2 pairs; every pair more is a miss
                    iPercentDone = bGaveUp ? 0 : 100;
                    iMistakes = bGaveUp ? 0 : Math.Max(0, Moves - Pieces / 2) * 6 / Math.Max(1, Pieces / 2);
                    break;
                default:
                    iPercentDone = bGaveUp ? 0 : 100;
                    break;
            }

            if (bGaveUp || iPercentDone < 100)
            {
                return new Tiger_Score(Math.Max(0, Math.Min(iPercentDone, 100)) * 40 / 100, 0, TIGER_SCORE_GAME_STATUS.Tiger_Score_GAVE_UP);
            }

            int iBonus;
            switch (m_eGameType)
            {
                case TIGER_GAME_TYPE.TGT_ANAGRAMS:
                    iBonus = BonusesCompleted * 20 / TotalStages;
                    break;
                case TIGER_GAME_TYPE.TGT_CALCULATION:
                    iBonus = CalculateTimeBonus(Moves * 5);
                    break;
                case TIGER_GAME_TYPE.TGT_CODEWORDS:
                    iBonus = CalculateTimeBonus(600);
                    break;
                case TIGER_GAME_TYPE.TGT_MEMORYWORDS:
                case TIGER_GAME_TYPE.TGT_COWSANDBULLS:
                    iBonus = 20;
                    break;
                default:
                    iBonus = CalculateTimeBonus(Pieces * s_aiParSecondsPerPiece[(int)m_eGameType]);
                    break;
            }

            return new Tiger_Score(80 - Math.Min(30, iMistakes * 5), Math.Min(20, iBonus), TIGER_SCORE_GAME_STATUS.Tiger_Score_COMPLETE);
        }

        // 20 within the par time, falling to 0 at three times the par time.
        protected int CalculateTimeBonus(int iParSeconds)
        {
            if (iParSeconds <= 0 || TimeElapsed <= iParSeconds)
            {
                return 20;
            }
            return Math.Max(0, 20 - 10 * (TimeElapsed - iParSeconds) / iParSeconds);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SaveToStream(BinaryWriter hWriter)
        {
            try
            {
                int iVersion = 0;
                hWriter.Write(iVersion);

                hWriter.Write((int)m_eGameType);
                hWriter.Write((int)m_eGameMode);
                hWriter.Write(m_xTimeStamp.ToBinary());
                hWriter.Write(Pieces);
                hWriter.Write(Moves);
                hWriter.Write(Errors);
                hWriter.Write(TimeElapsed);
                hWriter.Write(TimeBonus);
                hWriter.Write(TotalStages);
                hWriter.Write(StagesCompleted);
                hWriter.Write(PercentOfStageCompleted);
                hWriter.Write(BonusesCompleted);
                hWriter.Write(Score);

                int iMarker = 1397909586;
                hWriter.Write(iMarker);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool LoadFromStream(BinaryReader hReader)
        {
            try
            {
                int iVersion = hReader.ReadInt32();
                if (iVersion != 0)
                {
                    return false;
                }

                m_eGameType = (TIGER_GAME_TYPE)hReader.ReadInt32();
                m_eGameMode = (TIGER_GAME_MODE)hReader.ReadInt32();
                m_xTimeStamp = DateTime.FromBinary(hReader.ReadInt64());
                Pieces = hReader.ReadInt32();
                Moves = hReader.ReadInt32();
                Errors = hReader.ReadInt32();
                TimeElapsed = hReader.ReadInt32();
                TimeBonus = hReader.ReadInt32();
                TotalStages = hReader.ReadInt32();
                StagesCompleted = hReader.ReadInt32();
                PercentOfStageCompleted = hReader.ReadInt32();
                BonusesCompleted = hReader.ReadInt32();
                Score = hReader.ReadInt32();

                int iMarker = hReader.ReadInt32();
                if (iMarker != 1397909586)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
