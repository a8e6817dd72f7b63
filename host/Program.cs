// The start: `dotnet run --project host -- SCRIPT` runs an input script against the game and prints the log.
using System;
using System.IO;

namespace GameHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project host -- SCRIPT");
                return 2;
            }
            var runner = new ScriptRunner(Console.Out);
            foreach (string line in File.ReadAllLines(args[0])) runner.Run(line);
            return 0;
        }
    }
}
