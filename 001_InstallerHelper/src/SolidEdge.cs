/*
 * Identifies a file type by comparing the first nine bytes of a file with a fixed signature.
 */
using System.Collections.Generic;
using System.IO;

namespace InstallerHelper
{
    public static class SolidEdge
    {
        public static bool IsSolidEdgeFile(string filePath)
        {
            var fileHeaderPattern = new List<byte>() { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0x00 };
            return HasFileHeader(filePath, fileHeaderPattern);
        }

        private static bool HasFileHeader(string filePath, IList<byte> fileHeaderPattern)
        {
            using (var reader = File.OpenRead(filePath))
            {
                var buffer = new byte[fileHeaderPattern.Count];
                // When the file is shorter than the pattern, the unread positions stay zero and
                // are compared as zeros. Errors from opening the file reach the caller.
                reader.Read(buffer, 0, buffer.Length);

                for (var i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] != fileHeaderPattern[i])
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
