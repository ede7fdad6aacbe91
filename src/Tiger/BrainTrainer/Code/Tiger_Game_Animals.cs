/*
 * Registers the animals game type in its constructor; its initialise, start and shutdown overrides
 * have empty bodies.
 */
namespace BrainTrainer
{
    class Tiger_Game_Animals : Tiger_Game
    {
        public Tiger_Game_Animals()
        {
            m_eType = TIGER_GAME_TYPE.TIGER_GAME_TYPE__ANIMALS;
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
