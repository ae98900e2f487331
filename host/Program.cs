using System;

namespace PixCraft.Host
{
    /// <summary>
    /// The start: plays Unity's part. Reads one command a line from standard input (see Game.Run). Without
    /// commands it chooses the world named by the first argument (default "My World"), runs until the world
    /// has loaded, shows the screen and exits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var game = new Game(args.Length > 0 ? args[0] : "My World");
            game.Start();
            bool any = false;
            if (Console.IsInputRedirected)
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    any = true;
                    if (!game.Run(line))
                    {
                        return 0;
                    }
                }
            }
            if (!any)
            {
                game.Run("wait");
                game.Run("show");
            }
            game.Run("quit");
            return 0;
        }
    }
}
