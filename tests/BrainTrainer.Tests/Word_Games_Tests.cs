// The word games through their own classes: Wordsearch (Choose on a grid its builder made), Anagrams (Initialise on
// the shipped anagrams.txt and bonus_anagrams.txt) and Codewords (a shipped grid filled, encoded and decoded).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BrainTrainer.Tests
{
    public class Word_Games_Tests
    {
        public Word_Games_Tests()
        {
            if (!Tiger_Game_System.Initialised)
            {
                Tiger_Game_System.Initialise();
            }
            // Resets the options with no workout level, so each fact starts from the same game
            // data whatever an earlier fact changed.
            Game_Data_System.GetGameOptions().ResetData(TIGER_WORKOUT_LEVEL.Tiger_Workout_NONE);
        }

        static string Sorted(string s)
        {
            // Orders the letters so that anagrams compare equal: "race" and "care" both give
            // "acer".
            return new string(s.OrderBy(c => c).ToArray());
        }

        // First and last cell of a list entry in the grid, in any of the eight directions (null if absent)
        static int[] Find(Tiger_Word_Net hNet, string sEntry)
        {
            // Only letters are matched, because the grid holds no spaces, dots or hyphens: "Da
            // Vinci" is searched as "DAVINCI".
            string sLetters = new string(sEntry.Where(c => c != ' ' && c != '.' && c != '-').ToArray()).ToUpper();
            int iSize = hNet.SizeX;
            // Tries each cell as a start with all nine (dx, dy) pairs. The standing-still pair is
            // rejected after the walk.
            for (int iStart = 0; iStart < iSize * hNet.SizeY; iStart++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        // Turns the cell index into a position: with a size of 15, index 32 gives
                        // x 2 and y 2.
                        int x = iStart % iSize, y = iStart / iSize, i = 0;
                        // Walks while the position stays inside the grid and each grid letter,
                        // upper-cased, matches the next letter of the entry.
                        for (; i < sLetters.Length && x >= 0 && x < iSize && y >= 0 && y < hNet.SizeY
                               && char.ToUpper(hNet.GetElement(x + y * iSize)) == sLetters[i]; i++, x += dx, y += dy) { }
                        // A full match with dx and dy both 0 would only mean one cell repeated, so
                        // that pair is never accepted.
                        if (i == sLetters.Length && (dx != 0 || dy != 0))
                        {
                            // The walk stops one step past the last letter, so the end cell is one
                            // step back. Starting at (2, 2) with direction (1, 0) and 5 letters,
                            // the walk ends at x 7 and the end is x 6.
                            return new int[] { iStart, (x - dx) + (y - dy) * iSize };
                        }
                    }
                }
            }
            return null;
        }

        [Fact]
        public void Wordsearch_Choose_OnABuiltGrid()
        {
            Tiger_Game_Wordsearch hGame = new Tiger_Game_Wordsearch();
            hGame.Initialise();     // one of the four shipped lists, in a 15 x 15 grid
            List<string> hList = hGame.WordList;
            Assert.True(hList.Count > 1);
            // Every list word must be placed somewhere in the grid, or the null check below fails.
            List<int[]> hPlaces = hList.Select(s => Find(hGame.Net, s)).ToList();
            Assert.DoesNotContain(null, hPlaces);

            // a word whose letters read backwards are no list word
            int iWord = hList.FindIndex(s => !hList.Contains(new string(s.Reverse().ToArray())));
            int[] aiPlace = hPlaces[iWord];
            int iSize = hGame.Net.SizeX;

            // Cell 0 to index 2 * size + 1 is (0, 0) to (1, 2), a slope of two, which lies on none
            // of the eight lines.
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INVALID_DIR, hGame.Choose(0, 2 * iSize + 1));   // not straight
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INVALID_DIR, hGame.Choose(0, 1));               // two letters
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_INCORRECT, hGame.Choose(aiPlace[1], aiPlace[0])); // backwards
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_CORRECT, hGame.Choose(aiPlace[0], aiPlace[1]));
            // A correct choice reports the word's index in the list.
            Assert.Equal(iWord, hGame.LastChoiceIndex);
            Assert.Equal(TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_DUPLICATE, hGame.Choose(aiPlace[0], aiPlace[1]));

            // Starts at 1 for the word found above. Each remaining word adds one, and the choice
            // that brings the count to the list size must return GAME_FINISHED: with 10 words that
            // is the ninth pick in this loop.
            int iFound = 1;
            for (int i = 0; i < hList.Count; i++)
            {
                if (i != iWord)
                {
                    Assert.False(hGame.Finished);
                    Assert.Equal(++iFound == hList.Count ? TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_GAME_FINISHED : TIGER_CHOICE_FEEDBACK.TIGER_CHOICE_CORRECT,
                                 hGame.Choose(hPlaces[i][0], hPlaces[i][1]));
                }
            }
            Assert.True(hGame.Finished);
            // All words found gives 100 percent.
            Assert.Equal(100, hGame.PercentCompleted);
        }

        [Fact]
        public void Wordsearch_NamesWithSpacesAndHyphens_PutOnlyLettersIntoTheGrid()
        {
            Tiger_Dictionary hDict = new Tiger_Dictionary(16);
            hDict.AddWord("Da Vinci", false);
            hDict.AddWord("Toulouse-Lautrec", false);
            hDict.AddWord("El Greco", false);
            for (int i = 0; i < hDict.NumWords; i++)
            {
                // Stored words hold no NUL characters, even for names with spaces and hyphens.
                Assert.DoesNotContain('\0', hDict.GetWord(i, true));
            }

            Tiger_Word_Net hNet = Tiger_Word_Net.CreateGrid(15, 15);
            hNet.Clear();
            hNet.FillGridFromDictionary(hDict, 100, 8);
            // Cells left empty after placing the words are filled from a Markov model built on the
            // same dictionary, which is why every cell must then be a letter.
            hNet.CompleteFromMarkovModel(hDict.BuildMarkovModel());
            for (int i = 0; i < 15 * 15; i++)
            {
                Assert.True(char.IsLetter(hNet.GetElement(i)));
            }
            // The names come back upper-cased with their spaces and hyphens. They are in
            // alphabetical order, not in the order they were added.
            Assert.Equal(new List<string> { "DA VINCI", "EL GRECO", "TOULOUSE-LAUTREC" }, hNet.GetWordList(hDict, 8, 3));
        }

        [Fact]
        public void Wordsearch_WordRunningUpRight_IsRingedNotStruckThrough()
        {
            // the ring round a found word from a lower-left letter to an upper-right one leaves the letters clear
            using (Bitmap hBitmap = new Bitmap(100, 100))
            using (Graphics hGraphics = Graphics.FromImage(hBitmap))
            {
                // A lozenge drawn from the lower-left point (20, 80) to the upper-right point (80,
                // 20) on a transparent bitmap.
                new Interface_Element_Lozenge(20, 80, 80, 20, 32).Render(new PaintEventArgs(hGraphics, new Rectangle(0, 0, 100, 100)));
                // The centre (50, 50) lies on the line between the ends, where the letters are,
                // and stays fully transparent.
                Assert.Equal(0, hBitmap.GetPixel(50, 50).A);
                // (59, 59) lies about 12.7 pixels from that line, on the ring itself, so it is
                // drawn.
                Assert.NotEqual(0, hBitmap.GetPixel(59, 59).A);
            }
        }

        [Fact]
        public void Anagrams_Initialise_OnTheShippedFiles()
        {
            Tiger_Game_Anagrams hGame = new Tiger_Game_Anagrams();
            hGame.Initialise();
            Tiger_Game_Data_Anagrams hData = Game_Data_System.GetGameOptions().Anagrams;
            // Only the first tab-separated field of each line in anagrams.txt is taken as a
            // shipped answer.
            HashSet<string> hShipped = new HashSet<string>(File.ReadAllLines(Tiger_IO.AppendDataPath("anagrams.txt"))
                                                               .Select(s => s.Split('\t')[0]));

            // One answer for each word of each stage: stages times words per stage.
            int iWords = hData.NumStages * hData.NumWordsPerStage;
            List<string> hAnswers = Enumerable.Range(0, iWords).Select(i => hGame.GetAnswer(i)).ToList();
            Assert.Equal(iWords, hAnswers.Distinct().Count());
            for (int i = 0; i < iWords; i++)
            {
                Assert.Contains(hAnswers[i], hShipped);
                Assert.Equal(Sorted(hAnswers[i]), Sorted(hGame.GetAnagram(i)));
                // Each anagram has the same letters as its answer but a different order.
                Assert.NotEqual(hAnswers[i], hGame.GetAnagram(i));
            }

            for (int iStage = 0; iStage < hData.NumStages; iStage++)
            {
                // every shipped answer holds a bonus word, so each stage has one, made of its tiles
                string sBonus = hGame.GetBonusAnswer(iStage);
                int[] aiIndices = hGame.GetBonusIndices(iStage);
                // The stage's tiles are its anagrams joined in order. With 4 words per stage,
                // stage 1 uses word indices 4 to 7.
                string sTiles = string.Concat(Enumerable.Range(iStage * hData.NumWordsPerStage, hData.NumWordsPerStage)
                                                        .Select(i => hGame.GetAnagram(i)));
                Assert.NotNull(sBonus);
                Assert.True(sBonus.Length <= 9);
                // As many distinct indices as bonus letters: no tile is used twice.
                Assert.Equal(sBonus.Length, aiIndices.Distinct().Count());
                Assert.Equal(Sorted(sBonus), Sorted(new string(aiIndices.Select(i => sTiles[i]).ToArray())));
            }
        }

        [Theory]
        [InlineData(TIGER_WORKOUT_LEVEL.TWLV_BEGINNER, 13)]
        [InlineData(TIGER_WORKOUT_LEVEL.TWLV_NONE, 15)]
        public void Codewords_FillsAndEncodesAShippedGrid_AndChecksAGuessedLetter(TIGER_WORKOUT_LEVEL eLevel, int iSize)
        {
            // The workout level decides the grid size: 13 for beginner and 15 for none, as the
            // theory's cases assert.
            Game_Data_System.GetGameOptions().ResetData(eLevel);
            Tiger_Game_Codewords hGame = new Tiger_Game_Codewords();
            hGame.Initialise();
            Tiger_Crossword_Grid hGrid = hGame.GetPlayGrid();
            Tiger_Crossword_List_Manager hList = new Tiger_Crossword_List_Manager();

            Assert.Equal(iSize, hGrid.SizeX);
            Assert.Equal(iSize, hGrid.SizeY);
            Assert.Equal(26, hGrid.NumCodes);
            for (int i = 0; i < hGrid.NumClues; i++)
            {
                Tiger_Crossword_Constraint hEntry = hGrid.GetClueConstraint(i);
                Assert.True(hEntry.Completed);
                // Every completed entry matches at least one word known to the list manager.
                Assert.NotEqual(0, hList.SatisfyConstraint(hEntry, new Tiger_Crossword_IndexList()).Count);
            }

            // Letter cells are those whose content is not '\0'.
            List<int> hCells = Enumerable.Range(0, iSize * iSize).Where(i => hGrid.GetCell(i % iSize, i / iSize) != '\0').ToList();
            char sLetter = hGrid.GetCell(hCells[0] % iSize, hCells[0] / iSize);
            int iCode = hGrid.GetEncodedCell(hCells[0] % iSize, hCells[0] / iSize);
            // The guess is B when the true letter is A and A otherwise, so it is always wrong.
            Assert.True(hGrid.SetDecode(iCode, sLetter == 'A' ? 'B' : 'A'));
            Assert.False(hGrid.IsCodeCorrect(iCode));
            Assert.True(hGrid.SetDecode(iCode, sLetter));
            Assert.True(hGrid.IsCodeCorrect(iCode));
            // One right code is not enough to finish the grid.
            Assert.False(hGrid.IsFinished());

            foreach (int i in hCells)
            {
                // Decodes every letter cell correctly. Cells that share a code just set the same
                // letter again.
                hGrid.SetDecode(hGrid.GetEncodedCell(i % iSize, i / iSize), hGrid.GetCell(i % iSize, i / iSize));
            }
            Assert.True(hGrid.IsFinished());
            Assert.Equal(100, hGrid.PercentComplete());
        }

        [Fact]
        public void Codewords_Fill_ChecksTheEntriesThatCrossingsComplete()
        {
            // every cell of a full 4 x 4 grid is crossed: the last entries are completed by their crossings
            Tiger_Crossword_Grid hGrid = Tiger_Crossword_Grid.Parse("[4x4]11111111", new Random());
            Tiger_Crossword_List_Manager hList = new Tiger_Crossword_List_Manager();

            // 16 cells cannot hold all 26 letters, so the fill fails; but it finishes, with every entry a word
            Assert.False(hGrid.Fill(hList, new Tiger_Crossword_IndexList()));
            // A full 4 x 4 grid gives four across entries and four down entries: eight in all.
            Assert.Equal(8, hGrid.NumClues);
            for (int i = 0; i < hGrid.NumClues; i++)
            {
                Tiger_Crossword_Constraint hEntry = hGrid.GetClueConstraint(i);
                Assert.True(hEntry.Completed);
                Assert.NotEqual(0, hList.SatisfyConstraint(hEntry, new Tiger_Crossword_IndexList()).Count);
            }
        }
    }
}
