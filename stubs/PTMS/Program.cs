// Stand-in for the main program (PTMS.exe) that the updater starts once the staged files are
// copied; this project does not hold that program. It only says that it started, and where.
using System;

namespace PTMS
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("PTMS stand-in started in " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
