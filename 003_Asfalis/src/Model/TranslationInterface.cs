using System;

namespace Asfalis.Model
{
    /// <summary>
    /// Translation interface
    /// </summary>
    public class TranslationInterface
    {
        /// <summary>
        /// Input file path
        /// </summary>
        public string InputFilePath { get; set; }
        /// <summary>
        /// Output file path
        /// </summary>
        public string OutputFilePath { get; set; }
        /// <summary>
        /// Parameter file path
        /// </summary>
        public string AsfalisParameterFile { get; set; }
        /// <summary>
        /// Result file path
        /// </summary>
        public string OutputResultPath { get; set; }
        /// <summary>
        /// Progress file path
        /// </summary>
        public string ProgressFilePath { get; set; }
        /// <summary>
        /// Writer CAD ID
        /// </summary>
        public string WriterCadId { get; set; } = "100";
        /// <summary>
        /// Reader CAD ID
        /// </summary>
        public string ReaderCadId { get; set; } = "100";
        /// <summary>
        /// Writer CAD version
        /// </summary>
        public string WriterCadVersion { get; set; } = "any";
        /// <summary>
        /// Reader CAD version
        /// </summary>
        public string ReaderCadVersion { get; set; } = "any";
        /// <summary>
        /// File type component name (variable of -f option)
        /// </summary>
        public string ComponentModule { get; set; }
        /// <summary>
        /// File type component index
        /// </summary>
        public int FileTypeIndex { get; set; } = -1;
        /// <summary>
        /// Environment variable specified when executing asfalis took.exe
        /// </summary>
        public string EnvironmentVariables { get; set; }
    }
}
