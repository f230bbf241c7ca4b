/*
 * Holds the success flag, message and service id of an on-memory reader run, plus its log file
 * names.
 */
namespace Asfalis.Model
{
    public class OnMemoryReaderResult
    {
        // For onmemory reader log
        public const string XmlLogFileName = "elybatch_log.xml";
        public const string TextLogFileName = "elybatch.log";

        public bool IsSucceeded { get; set; }
        public string Message { get; set; }
        public string ServiceId { get; set; }
    }
}
