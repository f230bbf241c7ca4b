using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elysium.ComponentLib
{
    /// <summary>
    /// Remove a file automatically.
    /// </summary>
    public sealed class AutoRemoveFile : IDisposable
    {
        private List<string> _filePathList;
        private bool _conditionToRemove = true;

        /// <summary>
        /// Constractor with a file path to remove and a condition value.
        /// </summary>
        /// <param name="filePath">The file path to remove.</param>
        /// <param name="conditionToRemove">The condition to remove it.</param>
        public AutoRemoveFile(string filePath, bool conditionToRemove)
        {
            _filePathList = new List<string>()
                {
                    filePath
                };
            _conditionToRemove = conditionToRemove;
        }

        /// <summary>
        /// Constractor with a list of file paths to remove and a condition value.
        /// </summary>
        /// <param name="filePathList">The list of file paths to remove.</param>
        /// <param name="conditionToRemove">The condition to remove them.</param>
        public AutoRemoveFile(List<string> filePathList, bool conditionToRemove)
        {
            // The caller's list is kept, not copied, so changes made to it before Dispose change
            // what gets deleted.
            _filePathList = filePathList;
            _conditionToRemove = conditionToRemove;
        }

        /// <summary>
        /// Remove the file picked on a constractor or its parent folder if the condition is true.
        /// </summary>
        public void Dispose()
        {
            // When the condition is false, Dispose does nothing and every file stays.
            if (_conditionToRemove)
            {
                try
                {
                    // The folder comes from the first path only. An empty list makes First()
                    // throw, and the catch swallows it, so nothing is removed.
                    string folderPath = Path.GetDirectoryName(_filePathList.First());
                    // Deleting a path that does not exist does not throw. Any other failure skips
                    // the rest of the files and the folder delete.
                    _filePathList.ForEach(File.Delete);
                    // This recursive delete also removes every other file and subfolder under the
                    // first file's folder, not just the listed files.
                    Directory.Delete(folderPath, true);
                }
                catch
                {
                }
            }
        }
    }
}
