// Stand-in for the factory test system that loads the plug-in: it hands its one argument to
// AME_Function, as the host does, and prints the reply.
using System;

namespace ConvertAudioLogToKazam.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(new ConvertAudioLogToKazam().AME_Function(args[0]));
        }
    }
}
