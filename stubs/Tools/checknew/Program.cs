// Stand-in for the checknew helper program: prints its arguments and exits 0.
using System;

namespace checknew
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("checknew arguments: " + string.Join(" ", args));
            return 0;
        }
    }
}
