// Tiger_Text_System with the shipped Data_US/Tiger_Text.txt: every value read has a text, format texts take their arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BrainTrainer.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each fact, so the constructor loads the text file before
    /// every fact.
    /// </summary>
    public class Text_System_Tests
    {
        public Text_System_Tests()
        {
            Tiger_Text_System.Initialise(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data_US", "Tiger_Text.txt"));
        }

        [Fact]
        public void Every_Value_The_Callers_Read_Has_A_Text()
        {
            // Every member, and every slot of the blocks that the callers reach by adding to a member.
            List<int> hliValues = Enum.GetValues(typeof(TIGER_TEXT_TYPE)).Cast<int>().ToList();
            // Used as the number of games, which sizes every per-game block below.
            int iGames = (int)TIGER_GAME_TYPE.TGT_MAX;
            // Callers reach these texts by adding an offset to a base member. GameName in
            // Start_Tests, for example, adds the game type to TIGER_TEXT_GAME_NAME_0.
            AddBlock(hliValues, TIGER_TEXT_TYPE.TIGER_TEXT_GAME_TYPE_0, 4);
            AddBlock(hliValues, TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0, iGames);
            AddBlock(hliValues, TIGER_TEXT_TYPE.TTT_WORDSEARCH_DESC, iGames);
            AddBlock(hliValues, TIGER_TEXT_TYPE.WS_INFO, iGames);
            AddBlock(hliValues, TIGER_TEXT_TYPE.WS_INST, iGames);
            AddBlock(hliValues, TIGER_TEXT_TYPE.TTT_GTSPACER1, 4);
            AddBlock(hliValues, TIGER_TEXT_TYPE.TEXT_WORKOUT_LEVEL_EASY, 3);

            // Distinct drops values that a block shares with named members. A text that starts
            // with "<" is counted as missing.
            string[] aszMissing = hliValues.Distinct()
                .Select(i => Tiger_Text_System.GetText((TIGER_TEXT_TYPE)i))
                .Where(sz => sz.StartsWith("<"))
                .ToArray();

            Assert.Empty(aszMissing);
        }

        [Fact]
        public void Format_Texts_Take_Their_Callers_Arguments()
        {
            CheckFormat(TIGER_TEXT_TYPE.WS_STAGE, 3);
            CheckFormat(TIGER_TEXT_TYPE.TIGER_TEXT_PENALTY, 30);
            CheckFormat(TIGER_TEXT_TYPE.TIGER_TEXT_TYPE_30_SECONDS_HAVE_BEEN_ADDED_TO_THE_TIMER, 30);
            CheckFormat(TIGER_TEXT_TYPE.COWS_INFO1, 143, 7);
            CheckFormat(TIGER_TEXT_TYPE.COWS_INFO2, 7);
            CheckFormat(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_1, 7);
            CheckFormat(TIGER_TEXT_TYPE.TIGER_COWS_INSTRUCTIONS, 7);
            // The second argument is itself a formatted text, so COWS_INFO1's result must fit
            // inside TIGER_COWS_TEXT_2.
            CheckFormat(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_2, "(9 x 15) + 8", string.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.COWS_INFO1), 143, 7));
            CheckFormat(TIGER_TEXT_TYPE.TIGER_COWS_TEXT_3, 7, "63", "= 7 x 9");
            CheckFormat(TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY, Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TIGER_TEXT_WORKOUT_SUMMARY_GOOD));
            CheckFormat(TIGER_TEXT_TYPE.TEXT_OPTIONS_SIZE_FORMAT, 4, 6);
            CheckFormat(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_TOTAL, 1234);
            CheckFormat(TIGER_TEXT_TYPE.TIGER_TEXT_SCORE_HISTORY_SUMMARY, 99999, 100);
        }

        /// <summary>
        /// Appends base through base + count - 1: a base of 10 with a count of 4 adds 10, 11, 12
        /// and 13.
        /// </summary>
        private static void AddBlock(List<int> hliValues, TIGER_TEXT_TYPE eBase, int iCount)
        {
            for (int i = 0; i < iCount; i++)
                hliValues.Add((int)eBase + i);
        }

        // The text formats without error and shows every argument.
        private static void CheckFormat(TIGER_TEXT_TYPE eText, params object[] axArgs)
        {
            // string.Format throws FormatException when the text names an argument index the
            // caller does not pass.
            string szText = string.Format(Tiger_Text_System.GetText(eText), axArgs);

            // Catches the other way round: a text that leaves out one of the arguments it is
            // given.
            foreach (object x in axArgs)
                Assert.Contains(x.ToString(), szText);
        }
    }
}
