// Holds the one set of game options (per-game difficulty pages, stage counter) and the one set of layout options.
namespace BrainTrainer
{
    static class Game_Data_System
    {
        static Tiger_Game_Options s_hGameOptions = null;
        static Tiger_Layout_Options s_hLayoutOptions = null;

        public static void Initialise()
        {
            s_hGameOptions = new Tiger_Game_Options();
            s_hLayoutOptions = new Tiger_Layout_Options();
        }

        public static Tiger_Game_Options GetGameOptions()
        {
            return s_hGameOptions;
        }

        public static Tiger_Layout_Options GetLayoutOptions()
        {
            return s_hLayoutOptions;
        }
    }
}
