namespace MinigameMarathon
{
    static class Program
    {
        public static Game1 game;

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main(string[] args)
        {
            game = new Game1();
            game.Run();
        }
    }
}
