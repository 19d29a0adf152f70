/*
 * Starts the game by creating GameMain, running it, and disposing it on exit.
 */
namespace Figment1
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (GameMain game = new GameMain())
            {
                game.Run();
            }
        }
    }
}
