/*
 * Conversion and shutdown operations that the application calls on the executor.
 */
namespace Asfalis.Model.ExecutorService
{
    public interface IExecutorService
    {
        bool Convert(string command, string inputFilePath, out string message);
        bool Terminate();
    }
}
