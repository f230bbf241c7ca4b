// Stand-in for AsfalisSettingUtil.exe, the maker's setting tool that AsfalisProc's Preference command starts for
// shortcuts: it records its arguments, appending them as one line to AsfalisSettingUtil.log beside the program.
using System;
using System.IO;

class Program
{
    static void Main(string[] args)
    {
        var line = string.Join(" ", args);
        File.AppendAllText(Path.ChangeExtension(typeof(Program).Assembly.Location, ".log"), line + Environment.NewLine);
        Console.WriteLine("AsfalisSettingUtil " + line);
    }
}
