// Tiger_Sound_System: plays Data_US/Sounds/<member name>.wav for a TIGER_SOUND_TYPE, without blocking the game.
// Mono with no sound device does not fail: its player spins a thread at full speed for ever. So Initialise first plays
// a silent file on a background thread; sound is switched on only when that returns, and any later failure turns it off.
using System;
using System.Collections.Generic;
using System.Media;
using System.Threading;

namespace BrainTrainer
{
    public enum TIGER_SOUND_TYPE
    {
        TIGER_SOUND_TYPE_NONE = 0,

        // Shared: buttons, cards, welcome
        Tiger_Sound_WELCOME,
        TST_CLICK,
        TST_SELECT,
        TST_RELEASE,
        TIGER_SOUND_TYPE_SELECTION,
        TIGER_SOUND_TYPE_WRONG,
        TIGER_SOUND_TYPE_ERROR,

        // Memory Cards, Memory Words, Wordsearch
        FINISHED,
        GAVE_UP,
        FINISH_QUIZ,
        FAIL_QUIZ,
        FAILURE_GAME,
        SOUND_TAP,
        SOUND_CORRECT,
        SOUND_COMPLETE,

        // Nominoes, Magic squares, Tiles
        SOUND_PIECE_CLICK,
        SOUND_PIECE_CORRECT,
        SOUND_PUZZLE_COMPLETE,
        SOUND_PUZZLE_OVER,
        SOUND_REQUIRED_FILL,
        SOUND_REQUIRED_CLEAR,
        SET_CLICK,
        SET_CLICK2,
        SET_GAMEOVER,
        SET_GIVE_UP,

        // Animals
        SOUND_WRONGANSWER,
        OSTRICH01,
        PARROT01,
        RHINO01,
        TREE_FROG_01,

        // Anagrams, Codewords, N-Puzzle, Calculation
        TIGER_SOUND_BUZZER,
        TIGER_SOUND_OH_ONE_FOR_SURE,
        TIGER_SOUND_CLICK,
        TIGER_SOUND_CORRECT,
        TIGER_SOUND_WRONG,
        TIGER_SOUND_SUCCESS,
        TIGER_SOUND_FAILURE,
        TIGER_SOUND_ERROR_READY,
        TIGER_SOUND_STAGE3_COMPLETE,
        TIGER_SOUND_CRASH,
        TIGER_SOUND_STAGE_UNFOLD,

        // Cows
        TIGER_SOUND_COWS_MOO,
        TIGER_SOUND_COWS_RETRY,
        TIGER_SOUND_COWS_OMNOM,
        TIGER_SOUND_COWS_COMPLETE_BLOCK,

        // Tilt maze
        TIGER_SOUND_TYPE_FAILURE,
        TIGER_SOUND_TYPE_VICTORY,
        TIGER_SOUND_TYPE_TILT_MAZE_TILT_5,
        TIGER_SOUND_TYPE_TILT_MAZE_TILT_6,
        TIGER_SOUND_TYPE_TILT_MAZE_TILT_7,
        TIGER_SOUND_TYPE_TILT_MAZE_TILT_8,
        TIGER_SOUND_TYPE_TILT_MAZE_TILT_9,
        TIGER_SOUND_TYPE_TILT_MAZE_TILT_10,
    }

    public static class Tiger_Sound_System
    {
        private const int kiPROBE_TIMEOUT_MS = 2000;

        private static volatile bool s_bSoundOn = false;
        private static Dictionary<TIGER_SOUND_TYPE, SoundPlayer> s_hxPlayers = new Dictionary<TIGER_SOUND_TYPE, SoundPlayer>();

        public static void Initialise()
        {
            s_bSoundOn = false;

            Thread hProbe = new Thread(ProbeDevice);
            hProbe.IsBackground = true;
            hProbe.Start();
        }

        public static void Shutdown()
        {
            s_bSoundOn = false;

            foreach (SoundPlayer hPlayer in s_hxPlayers.Values)
            {
                hPlayer.Stop();
            }
            s_hxPlayers.Clear();
        }

        public static void PlayOnce(TIGER_SOUND_TYPE eSound)
        {
            if (!s_bSoundOn || eSound == TIGER_SOUND_TYPE.TIGER_SOUND_TYPE_NONE)
                return;

            try
            {
                SoundPlayer hPlayer;
                if (!s_hxPlayers.TryGetValue(eSound, out hPlayer))
                {
                    // Kept, so that the player lives while it plays.
                    hPlayer = new SoundPlayer(Tiger_IO.AppendDataPath("Sounds\\" + eSound.ToString() + ".wav"));
                    hPlayer.Load();
                    s_hxPlayers[eSound] = hPlayer;
                }
                hPlayer.Play();
            }
            catch (Exception)
            {
                s_bSoundOn = false;
            }
        }

        // Plays the silent file; sound goes on only if that finishes in time.
        private static void ProbeDevice()
        {
            try
            {
                SoundPlayer hPlayer = new SoundPlayer(Tiger_IO.AppendDataPath("Sounds\\Silence.wav"));
                hPlayer.Load();

                bool bPlayed = false;
                Thread hPlay = new Thread(() => { try { hPlayer.PlaySync(); bPlayed = true; } catch (Exception) { } });
                hPlay.IsBackground = true;
                hPlay.Start();

                if (hPlay.Join(kiPROBE_TIMEOUT_MS) && bPlayed)
                {
                    s_bSoundOn = true;
                }
                else
                {
                    // Stop ends the endless playing loop of a player with no device.
                    hPlayer.Stop();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
