/*
 * Transport contract: Sync returns the response, while Async reports only delivery.
 */
namespace Asfalis.Model.ExecutorService
{
    public interface IConnector
    {
        bool Sync(string request, out string response);
        bool Async(string request);
    }
}
