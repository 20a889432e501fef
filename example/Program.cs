using System;
using System.IO;
using System.Text;

namespace PngPlacement.Example
{
    /// <summary>
    /// The start program: run it in the game folder with a command file, or type commands on
    /// standard input. See README.md for the commands.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Session session = new Session(Console.Out);
            using (TextReader input = args.Length > 0 ? new StreamReader(args[0], Encoding.UTF8) : new StreamReader(Console.OpenStandardInput(), Encoding.UTF8))
                session.RunScript(input);
            return 0;
        }
    }
}
