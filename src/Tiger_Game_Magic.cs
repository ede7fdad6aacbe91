/*
 * Runs a magic-square puzzle game: it loads a database of squares, picks a not-yet-used square of
 * the size set for a puzzle, scrambles it and builds a puzzle from it, then lets callers read and
 * set cells and check for completion. Saving writes the base state, a version number, a serialized
 * record of the used flags, the current square and a closing marker, and loading reads them back
 * in that order. Initialise must run before MakePuzzle, since it creates the database and the
 * flags.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
	class Tiger_Game_Magic : Tiger_Game
	{
		protected Tiger_Magic_Square_DB m_hDB;
		protected Tiger_Magic_Square	m_hMagic;
		protected bool[]				m_habUsed;

		[Serializable]
		private class SaveData_V0
		{
			public bool[]	m_habUsed;
			public bool		m_bDBExists;
			public bool		m_bMagicExists;
		};

		public Tiger_Game_Magic()
		{
			m_eType = TIGER_GAME_TYPE.Magic;
		}

		public override void Initialise()
		{ 
			m_hDB = new Tiger_Magic_Square_DB();
			m_hDB.LoadFromFile(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("Magic.tms")));
			// Holds one flag per database square, marking squares already handed out so that
			// MakePuzzle does not give them again.
			m_habUsed = new bool[m_hDB.Length];
			for(int i=0; i < m_habUsed.Length; i++)
			{
				m_habUsed[i] = false;
			}

			MakePuzzle(0);
		}

		public override void StartGame()
		{ 
		}

		public override void Shutdown()
		{ 
		}

		public override bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter) 
		{ 
			bool bResult;
			bResult = base.SaveToStream(hStream, hWriter, hFormatter);
			hWriter.Write((int)0); //Save Data Version

			SaveData_V0		hSaveData;
			hSaveData = new SaveData_V0();
			// The database is not saved; loading rebuilds it from the file through Initialise.
			hSaveData.m_bDBExists = false;
			hSaveData.m_bMagicExists = (m_hMagic != null)?true:false;
			hSaveData.m_habUsed = m_habUsed;
			hFormatter.Serialize(hStream, hSaveData);

			if(m_hMagic != null)
			{
				if(!m_hMagic.SaveToStreamInt(hWriter))
				{
					bResult = false;
				}
			}

			// This closing marker must match the constant that LoadFromStream checks, or the load
			// reports failure.
			hWriter.Write(int.Parse("259ba481",System.Globalization.NumberStyles.HexNumber));
			return bResult;
		}

		public override bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter) 
		{ 
			bool bResult;
			bResult = base.LoadFromStream(hStream, hReader, hFormatter);
			
			int iDataVersion;
			iDataVersion = hReader.ReadInt32();
			if(iDataVersion == 0)
			{
				// Initialise reloads the database and creates m_hMagic, which LoadFromStreamInt
				// then fills; the fresh used flags are replaced by the saved ones.
				Initialise();

				SaveData_V0		hLoadData;
				hLoadData = (SaveData_V0)hFormatter.Deserialize(hStream);
				m_habUsed = hLoadData.m_habUsed;
				if(hLoadData.m_bMagicExists)
				{
					if(!m_hMagic.LoadFromStreamInt(hReader))
					{
						bResult = false;
					}
				}
			}
			else
			{
				bResult = false;
			}

			// The marker is read even when the data version was not recognised.
			int	iFileVersion;
			iFileVersion = hReader.ReadInt32();
			const int iValidFileVersion = 0x259ba481;
			if(iFileVersion != iValidFileVersion)
			{
				bResult = false;
			}

			return bResult; 
		}

		public void MakePuzzle(int iPuzzle)
		{ 
			int iSquareIndex;

			Tiger_Game_Options	hOptions;
			hOptions = Game_Data_System.GetGameOptions();
			if(hOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}
			int	iSize;
			iSize = hOptions.Magic.GetSizeForPuzzle(iPuzzle);

			// Keeps drawing random indices of the chosen size until it gets one whose used flag is
			// clear.
			do 
			{
				iSquareIndex = m_hDB.GetRandomSquareIndex(iSize);
			}
			while(m_habUsed[iSquareIndex]);

			m_habUsed[iSquareIndex] = true;
			m_hMagic = m_hDB.GetSquare(iSquareIndex);

			m_hMagic.RotateFlipOffsetRandom();
			m_hMagic.GeneratePuzzle();

			m_bFinished = false;
		}

		public int GetGridSquare(int iSquare)
		{ 
			int iResult;
			iResult = m_hMagic.GetPuzzleSquare(iSquare);
			return iResult;
		}
		
		public int GetSolutionSquare(int iSquare)
		{ 
			int iResult;
			iResult = m_hMagic.GetSolutionSquare(iSquare);
			return iResult;
		}

		public void SetGridSquare(int iSquare, int iValue)
		{ 
			m_hMagic.SetPuzzleSquare(iSquare, iValue);
		}

		/// <summary>
		/// Once set, m_bFinished stays true until MakePuzzle clears it.
		/// </summary>
		public bool TestForFinish()
		{
			if(m_hMagic.IsFinished())
			{
				m_bFinished = true;
			}
			return m_bFinished;
		}

		public int Sum
		{
			get {return m_hMagic.RowSum;}
		}

		public int Order
		{
			get {return m_hMagic.Order;}
		}
		public int Size
		{
			get {return m_hMagic.Size;}
		}

	}
}
