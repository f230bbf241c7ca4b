// Stand-in for the Windows Script Host shell object (WshShell), which Windows provides as a COM class.
// Only what Common.CreateShortcut calls: CreateShortcut gives a shortcut that keeps its target and
// arguments, and Save writes it at its path as a Shell Link (.lnk) file.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object: makes shortcuts.
    /// </summary>
    public class WshShell : IWshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    /// <summary>
    /// A shortcut at a path; Save writes it.
    /// </summary>
    public class WshShortcut : IWshShortcut
    {
        private const int HasRelativePath = 0x08;
        private const int HasArguments = 0x20;
        private const int IsUnicode = 0x80;

        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }

        public string Arguments { get; set; }

        public string TargetPath { get; set; }

        /// <summary>
        /// Writes the Shell Link header, the target as its relative path, the arguments and the terminal block.
        /// </summary>
        public void Save()
        {
            using (var writer = new BinaryWriter(File.Create(FullName)))
            {
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(HasRelativePath | HasArguments | IsUnicode);
                writer.Write(new byte[36]); // file attributes, times, file size, icon index
                writer.Write(1); // show command: normal window
                writer.Write(new byte[12]); // hot key, reserved
                WriteString(writer, TargetPath);
                WriteString(writer, Arguments);
                writer.Write(0);
            }
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            text = text ?? "";
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
