/*
 * Process-wide singleton that builds the executor service once. Initialize creates a named-pipe
 * connector from the process id and timeout, then a proxy that immediately tries to start the
 * service process. ExecutorService stays null until Initialize has run.
 */
namespace Asfalis.Model.ExecutorService
{
    public sealed class ExecutorServiceFactory
    {
        private ExecutorServiceFactory()
        {
        }

        private static ExecutorServiceFactory _instance = new ExecutorServiceFactory();

        public static ExecutorServiceFactory Instance
        {
            get { return _instance; }
        }

        public IExecutorService ExecutorService { get; private set; }

        public void Initialize(string processUniqueId, string binDir, string logOutputDir, string customComponentDir, int connectionTimeoutSec = 60, int terminationTimeoutSec = 5)
        {
            // Only the first call has an effect; later calls with other arguments are ignored. An
            // empty processUniqueId makes the connector null, and the proxy is still created.
            if (ExecutorService == null)
            {
                var connector = NamedPipeConnector.Create(processUniqueId, connectionTimeoutSec);
                ExecutorService = ExecutorServiceProxy.Create(connector, processUniqueId, binDir, logOutputDir, customComponentDir, terminationTimeoutSec);
            }
        }
    }
}
