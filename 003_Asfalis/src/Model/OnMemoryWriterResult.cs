/*
 * Holds the path of the ENF output written by an on-memory writer.
 */
namespace Asfalis.Model
{
    public class OnMemoryWriterResult
    {
        public string OutputEnfPath { get; set; }
    }
}
