/*
 * Registers the memory-words game type in its constructor; its initialise, start and shutdown
 * overrides have empty bodies.
 */
namespace BrainTrainer
{
    class Tiger_Game_Memory_Words : Tiger_Game
    {
        public Tiger_Game_Memory_Words()
        {
            m_eType = TIGER_GAME_TYPE.TIGER_GAME_TYPE__MEMORY_WORDS;
        }

        public override void Initialise()
        {

        }

        public override void StartGame()
        {

        }

        public override void Shutdown()
        {

        }
    }
}
