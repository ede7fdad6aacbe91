/*
 * Generates a stage's set of calculation puzzles from the game options and writes them to, or
 * reads them from, a stream. Initialise builds NumAnswersPerStage calculations, passing true as
 * the fifth argument only for the first iNumPositive of them, and then shuffles the array.
 * SaveToStream and LoadFromStream must keep the same order: base data, an int version, the
 * serialized count, each calculation, then an end-marker int. NextRound regenerates the whole set
 * by calling Initialise again.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace BrainTrainer
{
	class Tiger_Game_Calculation : Tiger_Game
	{
		protected Tiger_Calculation[] m_haxCalculations;
		protected int m_iNumCalculations;
		

		public int NumCalculations
		{
			get
			{
				return m_iNumCalculations;
			}
		}

		public Tiger_Game_Calculation()
		{
			m_eType = TIGER_GAME_TYPE.CALCULATION;
		}

		override public void Initialise()
		{
			int iAnswer;
			int i, j;
			Random hRand = new Random();

			base.Initialise();

			Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
			if (hOptions == null)
			{
				throw new Tiger_Generic_Exception("Could not get game options");
			}

			int iNumCalculations = hOptions.Calculation.NumAnswersPerStage;
			// Integer division truncates, so 10 calculations at 35 percent gives 350 / 100 = 3.
			int iNumPositive = iNumCalculations * hOptions.Calculation.PercentPositive / 100;

			m_haxCalculations = new Tiger_Calculation[iNumCalculations];

			for (i = 0; i < iNumCalculations; i++)
			{
				m_haxCalculations[i] = new Tiger_Calculation();

				// Each failed attempt retries with a fresh random answer size from 1 to
				// MaxAnswerSize inclusive; Stage - 1 turns the stage into a zero-based index for
				// the term counts.
				while (
					m_haxCalculations[i].Initialise(
						hOptions.Calculation.MaxTermSize,
						hOptions.Calculation.MaxTermSizeForMult,
						hRand.Next(1, hOptions.Calculation.MaxAnswerSize + 1),
						i < iNumPositive ? true : false,
						hOptions.Calculation.GetNumLHSTerms(hOptions.Stage - 1),
						hOptions.Calculation.GetNumRHSTerms(hOptions.Stage - 1),
						hRand) == false)
				{
					// Keep going
				};
			}

			// Randomise the list
			for (i = 0; i < iNumCalculations; i++)
			{
				// Each slot swaps with any slot, itself included, so the true-flagged calculations
				// are no longer grouped at the front.
				j = hRand.Next(0, iNumCalculations);
				Tiger_Calculation tmp = m_haxCalculations[i];
				m_haxCalculations[i] = m_haxCalculations[j];
				m_haxCalculations[j] = tmp;
			}

			// The count is set only after the array is fully built.
			m_iNumCalculations = iNumCalculations;
		}

		override public void StartGame()
		{
		}

		override public void Shutdown()
		{
		}

		override public bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			int i;
			bool bRetVal;

			bRetVal = base.SaveToStream(hStream, hWriter, hFormatter);

			// Write the version number
			const int iVersion = 0;
			hWriter.Write(iVersion);

			{
				Tiger_Game_Calculation.SaveData_V0 hData = new Tiger_Game_Calculation.SaveData_V0();
				hData.m_iNumCalculations = m_iNumCalculations;

				hFormatter.Serialize(hStream, hData);
			}

			for (i = 0; i < m_iNumCalculations; i++)
			{
				if (m_haxCalculations[i].SaveToStream(hStream, hWriter, hFormatter) == false)
				{
					bRetVal = false;
				}
			}

			{
				// Write the end marker
				const int g_iTigerNumberGameEndMarker = 1216538347;
				hWriter.Write(g_iTigerNumberGameEndMarker);
			}

			return bRetVal;
		}

		override public bool LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			int i;
			bool bRetVal;

			bRetVal = base.LoadFromStream(hStream, hReader, hFormatter);

			int iVersion = hReader.ReadInt32();
			// An unknown version skips the count and the calculations but still reads the end
			// marker.
			if (iVersion != 0)
			{
				bRetVal = false;
			}
			else
			{
				Tiger_Game_Calculation.SaveData_V0 hData =
					(Tiger_Game_Calculation.SaveData_V0)
					hFormatter.Deserialize(hStream);

				m_iNumCalculations = hData.m_iNumCalculations;

				m_haxCalculations = new Tiger_Calculation[m_iNumCalculations];

				for (i = 0; i < m_iNumCalculations; i++)
				{
					m_haxCalculations[i] = new Tiger_Calculation();

					if (m_haxCalculations[i].LoadFromStream(hStream, hReader, hFormatter)
						== false)
					{
						bRetVal = false;
					}
				}
			}

			// Check the end marker
			{
				const int g_iTigerNumberGameEndMarker = 1216538347;
				// A mismatch here makes the load return false even when every earlier step worked.
				int j = hReader.ReadInt32();
				if (j != g_iTigerNumberGameEndMarker)
				{
					bRetVal = false;
				}
			}

			return bRetVal;
		}

		override public void NextRound()
		{
			// Regenerate the data
			this.Initialise();
		}

		//
		// Accessors
		//

		public Tiger_Calculation GetCalculation(int iIndex)
		{
			// Valid indices run from 0 to NumCalculations - 1.
			return m_haxCalculations[iIndex];
		}

		//
		// Save data
		//
		[Serializable()]
		class SaveData_V0
		{
			public int m_iNumCalculations;
		};

	};

}
