namespace BrainTrainer
{
    using System;
    using System.IO;
    using MSWindows = System.Windows.Forms;
    using WinDrawing = System.Drawing;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    

    /// <seealso cref="BrainTrainer.Tiger_Game"/>
    class Tiger_Game_Anagrams : Tiger_Game
    {
        /// <summary>
        /// The three Markov chains are never built by Initialise or BuildMarkov. They are only set
        /// to null, or rebuilt when a version 0 save is loaded.
        /// </summary>
        protected Tiger_Markov m_hMarkovStart;
        protected Tiger_Markov m_hMarkovMiddle;
        protected Tiger_Markov m_hMarkovEnd;

        protected System.Random  m_hRNG;
        /// <summary>
        /// Nothing here fills this list; it is only carried through save and load as it stands.
        /// </summary>
        protected List<string>  m_hlxFullList;
        protected List<string>  m_hlxAnagramList;
        protected List<string>  m_hlxBonusWords;
        protected List<string>  m_hlxBonusQuestions;
        /// <summary>
        /// Parallel with m_haxAnswers: index i holds the scrambled form of answer i. Stage s owns
        /// indices s*NumWordsPerStage up to (s+1)*NumWordsPerStage-1.
        /// </summary>
        protected string[]  m_haxAnagrams;
        protected string[]  m_haxAnswers;
        /// <summary>
        /// One entry per stage. It is null when no bonus word can be built from that stage's
        /// letters.
        /// </summary>
        protected string[]  m_haxBonusWords;
        /// <summary>
        /// One entry per stage, null under the same condition as m_haxBonusWords.
        /// </summary>
        protected int[][]    m_haaiBonusIndices;
        /// <summary>
        /// NumStages * NumWordsPerStage; for example, 3 stages of 4 words gives 12.
        /// </summary>
        protected int       m_iNumAnagrams;
    
        /// <summary>
        /// Initializes a new instance of the <see cref="Tiger_Game_Anagrams"/> class.
        /// </summary>
        public Tiger_Game_Anagrams()
		{
            m_eType = TIGER_GAME_TYPE.GAME_ANAGRAMS;
        }

        /// <summary>
        /// Initialises the engine.
        /// </summary>
        public override void  Initialise()
        {
 	        base.Initialise();

            // Get our save settings.
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Cannot retrieve game options");
            }

            // Make the rng.
            m_hRNG = new System.Random();

            // Build the list of anagram words.
            BuildAnagramList();

            // Make the anagrams.
            m_iNumAnagrams = hOptions.Anagrams.NumStages * hOptions.Anagrams.NumWordsPerStage;
            // Order matters. The RNG must exist first, and m_iNumAnagrams sizes the arrays here.
            // MakeBonuses reads the anagrams and both bonus lists that this call fills.
            MakeAnagrams();

            // Make the bonuses.
            MakeBonuses();
        }

        /// <summary>
        /// Starts the game itself. Essentially is about to be shown, should show particular animated title cards etc.
        /// </summary>
        public override void  StartGame()
        {
        }

        /// <summary>
        /// Shuts down the engine, the interface is about to close.
        /// </summary>
        public override void  Shutdown()
        {
        }

        /// <summary>
        /// Saves the game to a stream.
        /// </summary>
        /// <param name="hStream"> The stream to save the game to.</param>
        /// <param name="hWriter"> The binary writer to write into the stream.</param>
        /// <param name="hFormatter"> The formatter to use.</param>
        /// <returns> true if saving was successful, false is something didn't save.</returns>
        public override bool  SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
        {
	        // Base data is written first, and LoadFromStream reads it back in the same order.
	        bool bRet = base.SaveToStream(hStream, hWriter, hFormatter);

            // Version number
            int iBlockVer = 1;
            // Version 1 layout is the object only, with no Markov blocks after it. The Markov
            // flags are still stored inside the object.
            hWriter.Write(iBlockVer);
            {
                // The same SaveData_V0 layout serves both version 0 and version 1.
                SaveData_V0 hSave = new();

                hSave.m_bMarkovEndExists = (m_hMarkovEnd != null ? true : false);
                hSave.m_bMarkovMiddleExists = (m_hMarkovMiddle != null ? true : false);
                hSave.m_bMarkovStartExists = (m_hMarkovStart != null ? true : false);

                hSave.m_haaiBonusIndices = m_haaiBonusIndices;
                hSave.m_haxAnagrams = m_haxAnagrams;
                hSave.m_haxAnswers = m_haxAnswers;
                hSave.m_haxBonusWords = m_haxBonusWords;
                hSave.m_hlxAnagramList = m_hlxAnagramList;
                hSave.m_hlxBonusWords = m_hlxBonusWords;
                hSave.m_hlxFullList = m_hlxFullList;
                hSave.m_hRNG = m_hRNG;
                hSave.m_iNumAnagrams = m_iNumAnagrams;

                // Serialise everything else.
                hFormatter.Serialize(hStream, hSave);
            }

            // End of block marker.
            int iBlockEnd = 870627035;
            // LoadFromStream compares against this exact value, so both constants must stay equal.
            hWriter.Write(iBlockEnd);
            return bRet;
        }

        /// <summary>
        /// Loads the game from a stream.
        /// </summary>
        /// <param name="hStream"> The stream to persist the game from.</param>
        /// <param name="hReader"> The binary reader to read from the stream.</param>
        /// <param name="hFormatter"> The formatter to deserialize with.</param>
        /// <returns> true if loading was successful, false is something didn't load.</returns>
        public override bool  LoadFromStream(Stream hStream, BinaryReader hReader, IFormatter hFormatter)
        {
	        // Later steps only ever set the result to false, never back to true.
	        bool bRet = base.LoadFromStream(hStream, hReader, hFormatter);

            // Block version.
            int iBlockVer = hReader.ReadInt32();
            // Version 0 is the object followed by Markov blocks in end, middle, start order, each
            // present only when its flag is set. Version 1 is the object alone.
            switch (iBlockVer)
            {
                case 0:
                    {
                        // Has Markov.
                        SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);

                        m_haaiBonusIndices = hSave.m_haaiBonusIndices;
                        m_haxAnagrams = hSave.m_haxAnagrams;
                        m_haxAnswers = hSave.m_haxAnswers;
                        m_haxBonusWords = hSave.m_haxBonusWords;
                        m_hlxAnagramList = hSave.m_hlxAnagramList;  
                        m_hlxBonusWords = hSave.m_hlxBonusWords;
                        m_hlxFullList = hSave.m_hlxFullList;
                        m_hRNG = hSave.m_hRNG;
                        m_iNumAnagrams = hSave.m_iNumAnagrams;

                        // Cleared first so that no chain from an earlier game survives when its
                        // flag is false.
                        m_hMarkovEnd = null;
                        m_hMarkovMiddle = null;
                        m_hMarkovStart = null;
                        if (hSave.m_bMarkovEndExists)
                        {
                            m_hMarkovEnd = new Tiger_Markov();
                            if (!m_hMarkovEnd.LoadFromStream(hStream, hReader, hFormatter))
                            {
                                // A failed chain is recorded, but reading continues through the
                                // remaining blocks and the end marker check.
                                bRet = false;
                            }
                        }
                        if (hSave.m_bMarkovMiddleExists)
                        {
                            m_hMarkovMiddle = new Tiger_Markov();
                            if (!m_hMarkovMiddle.LoadFromStream(hStream, hReader, hFormatter))
                            {
                                bRet = false;
                            }
                        }
                        if (hSave.m_bMarkovStartExists)
                        {
                            m_hMarkovStart = new Tiger_Markov();
                            if (!m_hMarkovStart.LoadFromStream(hStream, hReader, hFormatter))
                            {
                                bRet = false;
                            }
                        }
                    }
                    break;
                case 1:
                    {
                        SaveData_V0 hSave = (SaveData_V0)hFormatter.Deserialize(hStream);

                        m_haaiBonusIndices = hSave.m_haaiBonusIndices;
                        m_haxAnagrams = hSave.m_haxAnagrams;
                        m_haxAnswers = hSave.m_haxAnswers;
                        m_haxBonusWords = hSave.m_haxBonusWords;
                        m_hlxAnagramList = hSave.m_hlxAnagramList;  
                        m_hlxBonusWords = hSave.m_hlxBonusWords;
                        m_hlxFullList = hSave.m_hlxFullList;
                        m_hRNG = hSave.m_hRNG;
                        m_iNumAnagrams = hSave.m_iNumAnagrams;

                        // Version 1 never carries chains, so all three stay null.
                        m_hMarkovEnd = null;
                        m_hMarkovMiddle = null;
                        m_hMarkovStart = null;
                    }
                    break;
                default:
                    // An unknown version deserializes nothing, so the end marker below is read
                    // from the payload position.
                    bRet = false;
                break;
            }

            // Read in every case, so a version 0 or 1 block always consumes the marker that
            // SaveToStream wrote.
            int iBlockEnd = hReader.ReadInt32();
            if (iBlockEnd != 870627035)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
		/// Returns the anagram at a given index.
		/// </summary>
		/// <param name="iIndex"> Index into the anagrams list of the given stage.</param>
        /// <returns> The anagram at the given index.</returns>
        public string  GetAnagram(int iIndex)
        {
	        // Valid indices run from 0 to m_iNumAnagrams-1. Any other index throws
	        // IndexOutOfRangeException.
	        return (m_haxAnagrams[iIndex]);
        }

        /// <summary>
		/// Returns the answer at the given index.
		/// </summary>
		/// <param name="iIndex"> Index of the anagrams.</param>
		/// <returns> The requested answer word.</returns>
        public string  GetAnswer(int iIndex)
        {
	        return (m_haxAnswers[iIndex]);
        }
    
        /// <summary>
        /// Returns the answer for the bonus round.
        /// </summary>
        /// <param name="iRound"> The round to retreive.</param>
        /// <returns> The bonus word for the round.</returns>
        public string  GetBonusAnswer(int iRound)
        {
	        // Returns null for a stage where no bonus word fit.
	        return (m_haxBonusWords[iRound]);
        }

        /// <summary>
        /// Gets the indices for the bonus round.
        /// </summary>
        /// <param name="iRound"> The round to retreive.</param>
        /// <returns> The indices for the given round.</returns>
        public int[] GetBonusIndices(int iRound)
        {
	        // Null when the bonus word is null. Otherwise each entry is a position in the stage's
	        // concatenated anagram letters.
	        return (m_haaiBonusIndices[iRound]);
        }

        /// <summary>
        /// Creates the bonus rounds.
        /// </summary>
        protected void  MakeBonuses()
        {
	        // Get our save settings.
	        Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
	        if (hOptions == null)
	        {
		        throw new Tiger_Generic_Exception("Cannot retrieve game options");
	        }

	        // Both arrays hold one slot per stage, and MakeBonus fills slot iRound.
	        m_haxBonusWords = new string [hOptions.Anagrams.NumStages];
	        m_haaiBonusIndices = new int[hOptions.Anagrams.NumStages][];
        
	        // Run through the words listed in this round, find a word for this
	        // round.
	        for (int iRound = 0; iRound < hOptions.Anagrams.NumStages; ++iRound)
	        {
		        MakeBonus(iRound);
	        }
        }

        /// <summary>
        /// Creates the anagram for a round.
        /// </summary>
        /// <param name="iRound"> The round number.</param>
        protected void  MakeBonus(int iRound)
        {
	        // Get our save settings.
	        Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
	        if (hOptions == null)
	        {
		        throw new Tiger_Generic_Exception("Cannot retrieve game options");
	        }

	        // Stage iRound covers anagram indices iRound*w to iRound*w+w-1. With w=4, round 2
	        // covers 8 to 11.
	        int iWordsPerStage = hOptions.Anagrams.NumWordsPerStage;

	        // First: Join the words together that we will constrain to
	        int iStart = iRound * iWordsPerStage;

	        // Determine strlen.
	        int iSourceStrlen = 0;
	        for (int iI = iStart; iI < (iStart + iWordsPerStage); ++iI)
	        {
		        // Requires every anagram in the stage to be non-null, as MakeAnagrams leaves them.
		        iSourceStrlen = iSourceStrlen + m_haxAnagrams[iI].Length ;
	        }

	        // Copy the words out.
	        char[] cSource = new char[iSourceStrlen];
	        int iCopyPos = 0;
	        for (int iI = iStart; iI < (iStart + iWordsPerStage); ++iI)
	        {
		        // Find the get of the word.
		        char[] strSrcTemp = m_haxAnagrams[iI].ToCharArray();
                Array.Copy(strSrcTemp, 0, cSource, iCopyPos, strSrcTemp.Length);

		        // Move the pointer on.
		        iCopyPos += strSrcTemp.Length;
	        }

	        // 64 is only an initial capacity.
	        List<int> hIndexList= new (64);

	        // Run through the anagram for this round, find all possibles.
	        char[] strtest = new char[iSourceStrlen];
	        for (int iW = 0; iW < m_hlxBonusWords.Count; ++iW)
	        {
		        // Re-copy the source to a safe string version.
		        Array.Copy(cSource, strtest, iSourceStrlen);

		        char[] strTargetWord = m_hlxBonusWords[iW].ToCharArray();

		        // Only the first iRemainingStrlen letters are still free, and a used letter is
		        // overwritten by the last free one. For source "tcaodg" and word "cat": 'c' at 1
		        // gives "tgaod", 'a' at 2 gives "tgdo", 't' at 0 gives "ogd", so it matches.
		        int iRemainingStrlen = iSourceStrlen;

		        // Each source letter can be used once, so repeated letters in the word need
		        // repeats in the source. An empty word always matches.
		        bool bMatch = true;

		        // Run through the letters of this target, see if we can
		        // find a match in the string of the source.
		        for (int iC = 0; iC < strTargetWord.Length; ++iC)
		        {
                    // Locate the target character.
                    int iTargetIndex = Array.IndexOf(strtest, strTargetWord[iC], 0, iRemainingStrlen);
    
			        // If we didnt find it, then we have a no-match
			        // scenario and we can break for this target and
			        // go to the next target word.
			        if (iTargetIndex < 0)
			        {
				        bMatch = false;
				        break;
			        }
    
			        // This character is 'used', so we reduce it's size
			        // by shifting the letters..
			        --iRemainingStrlen;

                    // Put the 'used' character at the end of the string.
                    // (swap the end character with the 'used').
                    strtest[iTargetIndex] = strtest[iRemainingStrlen];
		        }

		        // Was there a complete match?
		        if (bMatch)
		        {
			        // Record the target index.
			        hIndexList.Add(iW);
		        }
	        }

	        // Were there no matches found?
	        if (hIndexList.Count == 0)
	        {
		        // Can't find any matches, we'll have "nothing", ie nothing is the bonus word.
		        m_haxBonusWords[iRound] = null;

		        // No target indexes.
		        m_haaiBonusIndices[iRound] = null;
	        }
	        else
	        {
		        // Randomly select an index from the possibles list found of suitable targets.
		        int iChosenIndex = hIndexList[m_hRNG.Next(0, hIndexList.Count)];
                // Chosen uniformly among all matching candidates.
                m_haxBonusWords[iRound] = m_hlxBonusWords[iChosenIndex];
                // The letters to place come from m_hlxBonusQuestions at the same index, a list
                // filled in step with m_hlxBonusWords.
                char[] cTargetWord = m_hlxBonusQuestions[iChosenIndex].ToCharArray();

		        int[] iaTargetIndices = new int[m_haxBonusWords[iRound].Length];


		        // Source positions 0 to n-1, visited in shuffled order; -1 marks a position
		        // already assigned.
		        int[] iaIndexTest = new int[iSourceStrlen];
                for (int i = 0; i < iSourceStrlen; ++i)
                {
                    iaIndexTest[i] = i;
                }

                // Shuffle the list, ensures we get a random order of locations
                // to match the bonus targets. Ensures that if say X/A is in the
                // anagram 3 times for example, we'll get different X/As possible
                // for every playthrough.
                for (int iTest = 0; iTest < iSourceStrlen; ++iTest)
                {
                    // The swap partner can be any position, including the current one.
                    int iSecond = m_hRNG.Next(0, iSourceStrlen);
                    int iTmp = iaIndexTest[iTest];
                    iaIndexTest[iTest] = iaIndexTest[iSecond];
                    iaIndexTest[iSecond] = iTmp;
                }

                // Run through the anagram.
                for (int iPoss = 0; iPoss < cTargetWord.Length; ++iPoss)
		        {
			        // Run through the current target to see if we are needing some of it.
			        for (int iPart = 0; iPart < iSourceStrlen; ++iPart)
	                {
                        int iTest = iaIndexTest[iPart];
                        if (iTest == -1)
                        {
                            continue;
                        }

				        // Find this specific character.
				        if (cSource[iTest] == cTargetWord[iPoss])
				        {
					        // Record the index.
					        iaTargetIndices[iPoss] = iTest;
					        // Marking the position used stops one source letter from being
					        // assigned to two target letters.
					        iaIndexTest[iPart] = -1;
				        }
			            else
				        {
					        // This answer is incorrect, we need to find an
					        // alternative for this answer.
					        continue;
				        }

					    // We've resolved this character, move onto the next wanted character.
					    break;
			        }
	            }

		        // Record the list of indices for this word that we need to tick of as found
		        // when the bonus word is solved.
		        m_haaiBonusIndices[iRound] = iaTargetIndices;
	        }
        }

        /// <summary>
        /// Builds the list of anagrams.
        /// </summary>
        protected void  MakeAnagrams()
        {
	        // New slots are null, so the duplicate check below sees only answers already picked.
	        m_haxAnagrams = new string [m_iNumAnagrams];
	        m_haxAnswers = new string [m_iNumAnagrams];

	        for (int iI = 0; iI < m_iNumAnagrams; ++iI)
	        {
		        m_haxAnswers[iI] = null;
		        m_haxAnagrams[iI] = null;
	        }

	        // The file is read twice, once to count the usable lines and once to fill an array of
	        // exactly that size.
	        StreamReader hStreamInput = new StreamReader(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("anagrams.txt")));
            string hLine = hStreamInput.ReadLine();

	        // Determine how many anagrams we have available to us.
            char[] cSep = {'\t'};
	        int iNumAnagramSets = 0;
            while (hLine != null)
            {
                hLine.Trim(cSep);
		        string[] pStrings = hLine.Split(cSep);
		        // Both passes must use this same test, or pContent's size and fill count disagree.
		        // A line needs at least three tab fields.
		        if (pStrings.Length > 2)
		        {
			        ++iNumAnagramSets;
		        }

                hLine = hStreamInput.ReadLine();
	        }
	        hStreamInput.Close();

            // Read all anagrams now.
	        string[][] pContent = new string[iNumAnagramSets][];
	        int iCurrentAnagram = 0;

	        hStreamInput = new StreamReader(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("anagrams.txt")));
            hLine = hStreamInput.ReadLine();
            while (hLine != null)
	        {
                hLine.Trim();
                string[] paStrings = hLine.Split(cSep);

		        if (paStrings.Length > 2)
		        {
			        // The last tab field is dropped. "cat\ttca\tact\tx" becomes
			        // {"cat","tca","act"}: the answer, then its scrambled forms.
			        pContent[iCurrentAnagram] = new string[paStrings.Length - 1];

			        for (int iI = 0; iI < paStrings.Length - 1; ++iI)
			        {
				        pContent[iCurrentAnagram][iI] = paStrings[iI];
			        }
		        
			        ++iCurrentAnagram;
		        }
            
                hLine = hStreamInput.ReadLine();
	        }
	        hStreamInput.Close();

	        // Using our rng, we'll pick from the list.
	        for (int iWord = 0; iWord < m_iNumAnagrams; ++iWord)
	        {
                int dRNG;

		        // Pick the word to load from.
		        while (true)
		        {
			        // Generate a word choice.
			        dRNG = m_hRNG.Next(0, pContent.Length);

			        // Rejects answers already picked so none repeats. This loop only exits while
			        // the file still has an unused answer, so it needs at least m_iNumAnagrams
			        // distinct answers.
			        int iFound = Array.IndexOf(m_haxAnswers, pContent[dRNG][0]);

			        // Stop once the word is not already in use.
			        if (iFound == -1)
			        {
				        break;
			        }
		        }

		        m_haxAnswers[iWord] = pContent[dRNG][0];
		        // The upper bound is exclusive, so this picks a scrambled form and never the
		        // answer at field 0.
		        m_haxAnagrams[iWord] = pContent[dRNG][m_hRNG.Next(1, pContent[dRNG].Length)];
	        }

	        // The bonus words lists.
	        m_hlxBonusWords = new(64);
	        // Gets exactly one entry per accepted line, alongside m_hlxBonusWords, keeping the two
	        // lists index-aligned.
	        m_hlxBonusQuestions = new(64);
	        hStreamInput = new StreamReader(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("bonus_anagrams.txt")));
            hLine = hStreamInput.ReadLine();
            while (hLine != null)
            {
		        hLine.Trim();
                string[] paStrings = hLine.Split(cSep);

		        if (paStrings.Length > 2)
		        {
			        m_hlxBonusWords.Add(paStrings[0]);
			        // Picks from fields 1 to Length-2, leaving out the last field as the anagram
			        // file does. A three-field line always yields field 1.
			        m_hlxBonusQuestions.Add(paStrings[m_hRNG.Next(1, paStrings.Length - 1)]);
		        }

                hLine = hStreamInput.ReadLine();
	        }
	        hStreamInput.Close();
        }

        /// <summary>
        /// Builds the markov chains for the anagram words.
        /// </summary>
        protected void BuildMarkov()
        {
        }
   
        /// <summary>
        /// Takes the sorted list of ascii words and makes available a list for playing with, that is a
        /// subset of the words.
        /// </summary>
        protected void  BuildAnagramList()
        {
            // Takes the first token of each anagrams.txt line.
            StreamReader hStreamAnagram = new StreamReader(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath("anagrams.txt")));

            m_hlxAnagramList = new(64);

            string hAnagramLine = hStreamAnagram.ReadLine();
            while (hAnagramLine != null)
            {
                // Internal split char.
                char[] chSplit = new char[0];

                // Split the string.
                string[] hA = hAnagramLine.Split(chSplit);
                // An empty separator array splits on whitespace, tabs included. Only words of four
                // or more letters are kept: "cats" yes, "cat" no. An empty line yields "" and is
                // skipped.
                if (hA[0].Length > 3)
                {
			        // Add the word to the list.
			        m_hlxAnagramList.Add(hA[0]);
                }
                hAnagramLine = hStreamAnagram.ReadLine();
	        }
        }

        protected int TestPermutations(char[] hasTarget, char[] hasSource, int iTargetChars, int iSourceChars, string hOriginal)
        {
	        int iRet =  0;

	        return iRet;
        }

        protected void PermuteWord(char[] hasTarget, char[] hasSource, int iTargetChars, int iSourceChars, List<string>hlxResult)
        {
        }

        /// <summary>
        /// The binary formatter stores these fields by name and type, so renaming or retyping one
        /// changes what older saves can be read into.
        /// </summary>
        [System.Serializable]
        private class SaveData_V0
        {
            /// <summary>
            /// Stores the random number generator.
            /// </summary>
            public System.Random m_hRNG;
            /// <summary>
            /// The complete list of words.
            /// </summary>
            public List<string> m_hlxFullList;
            /// <summary>
            /// The list of words that we're using as an anagram.
            /// </summary>
            public List<string> m_hlxAnagramList;
            /// <summary>
            /// The list of candidate bonus words.
            /// </summary>
            public List<string> m_hlxBonusWords;
            /// <summary>
            /// The anagram of each puzzle, grouped by stage.
            /// </summary>
            public string[] m_haxAnagrams;
            /// <summary>
            /// The answer of each puzzle.
            /// </summary>
            public string[] m_haxAnswers;
            /// <summary>
            /// The words used as answers to each bonus round.
            /// </summary>
            public string[] m_haxBonusWords;
            /// <summary>
            /// The indices of the letters that are needed to make the bonus word.
            /// </summary>
            public int[][] m_haaiBonusIndices;
            /// <summary>
            /// Matches the NumStages * NumWordsPerStage count from Initialise.
            /// </summary>
            public int m_iNumAnagrams;
            /// <summary>
            /// Stores if the Markov for the start exists.
            /// </summary>
            public bool m_bMarkovStartExists;
            /// <summary>
            /// Stores if the Markov for the middle exists.
            /// </summary>
            public bool m_bMarkovMiddleExists;
            /// <summary>
            /// Stores if the Markov for the end exists.
            /// </summary>
            public bool m_bMarkovEndExists;
        }
    };
}
