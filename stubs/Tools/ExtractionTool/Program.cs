// Stand-in for the CD ripping tool: prints its arguments and reports that there is no CD drive.
using System;

namespace ExtractionTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("ExtractionTool arguments: " + string.Join(" ", args));
            Console.WriteLine("ripping tool stand-in: no CD drive");
            return 0;
        }
    }
}
