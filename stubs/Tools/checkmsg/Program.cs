// Stand-in for the checkmsg helper program: prints its arguments and exits 0.
using System;

namespace checkmsg
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("checkmsg arguments: " + string.Join(" ", args));
            return 0;
        }
    }
}
