/*
 * Starts the game, runs it until it exits, then disposes it.
 */
namespace Rainbow
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (Core game = new Core())
            {
                game.Run();
            }
        }
    }
}
