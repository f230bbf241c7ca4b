// Stand-in for a CAD program (a host system, not rebuilt here): it records the file it was asked to open,
// appending its arguments as one line to cad.log beside the program, and prints them.
using System;
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        var line = string.Join(" ", args);
        File.AppendAllText(Path.ChangeExtension(typeof(Program).Assembly.Location, ".log"), line + Environment.NewLine);
        Console.WriteLine("cad: open " + line);
    }
}
