/*
 * Launches an external batch script as a background executor process and forwards requests to it
 * through an IConnector. Create prepares the paths and log folder, then starts the process. Before
 * each request, Convert starts the process again if it is no longer running. Terminate sets a flag
 * that blocks every later Convert, sends a terminate request, waits up to the timeout, and kills
 * the process if it has not exited.
 */
using System.Diagnostics;
using System.IO;
using Asfalis.Properties;

namespace Asfalis.Model.ExecutorService
{
    class ExecutorServiceProxy : IExecutorService
    {
        private const string _startupFileName = "run_executor_service.bat";
        private const int _defaultTerminationTimeoutSec = 1;
        private const string _timeFormatString = "yyyyMMddHHmmssfff";
        private const string _logFileSuffix = "_run.log";

        private readonly IConnector _connector;
        private Process _process;

        private readonly string _serviceId;       
        private readonly string _batchPath;
        private readonly string _logOutputDir;
        private readonly string _customComponentDir;
        /// <summary>
        /// Stored in milliseconds for Process.WaitForExit: for example, 5 seconds becomes 5000.
        /// </summary>
        private readonly int _terminationTimeoutMil;

        /// <summary>
        /// Set by Terminate and never cleared, so this instance cannot be reused after Terminate.
        /// </summary>
        private bool _terminated;

        private bool IsProcessAlive
        {
            get { return _process != null && !_process.HasExited; }
        }

        private ExecutorServiceProxy(
            IConnector connector, 
            Process process,
            string serviceId,
            string batchPath,
            string logOutputDir,
            string customComponentDir,
            int terminationTimeoutSec
            )
        {
            _connector = connector;
            _process = process;
            _serviceId = serviceId;
            _batchPath = batchPath;
            _logOutputDir = logOutputDir;
            _customComponentDir = customComponentDir;
            _terminationTimeoutMil = terminationTimeoutSec * 1000;
            _terminated = false;
        }

        internal static ExecutorServiceProxy Create(
            IConnector connector,
            string serviceId,
            string binDir, 
            string logOutputDir, 
            string customComponentDir,
            int terminationTimeoutSec
            )
        {
            var batchPath = "";
            if (!string.IsNullOrEmpty(binDir))
            {
                batchPath = Path.Combine(binDir, _startupFileName);
            }

            // Service logs go to an ExecutorService subfolder, created here before any process
            // writes to it.
            var serviceLogDir = Path.Combine(logOutputDir, "ExecutorService");
            if (!Directory.Exists(serviceLogDir))
            {
                Directory.CreateDirectory(serviceLogDir);
            }
            // A negative timeout falls back to 1 second. Zero is kept, in which case Terminate
            // does not wait before killing.
            if (terminationTimeoutSec < 0) { terminationTimeoutSec = _defaultTerminationTimeoutSec; }

            var proxy = new ExecutorServiceProxy(connector, null, serviceId, batchPath, serviceLogDir, customComponentDir, terminationTimeoutSec);
            // The result of Start is ignored. A failed start only shows up later, when Convert
            // tries again and reports the message.
            proxy.Start();
            return proxy;
        }

        private bool Start()
        {
            if (IsProcessAlive) { return true; }

            // An empty binDir leaves _batchPath empty, so no process is ever started and each
            // Convert returns false.
            if (string.IsNullOrEmpty(_batchPath) || !File.Exists(_batchPath))
            {
                return false;
            }

            var info = new ProcessStartInfo
            {
                FileName = _batchPath,
                Arguments = CreateArguments(),
                CreateNoWindow = true,
                UseShellExecute = false
            };

            _process = Process.Start(info);
            // Also false if the process exits right after starting.
            return IsProcessAlive;
        }

        private string CreateArguments()
        {
            // The same 17-digit timestamp is passed as an argument and used in the log file name,
            // so each run's log file can be matched to its launch.
            var datetime = System.DateTime.Now.ToString(_timeFormatString);

            var logFilePath = Path.Combine(_logOutputDir, datetime + _logFileSuffix);
            // Arguments: service id, quoted log folder, timestamp, quoted custom component folder,
            // then redirections that append stdout and stderr to the timestamped log file.
            return $"{_serviceId} \"{_logOutputDir}\" {datetime} \"{_customComponentDir}\" 1>>\"{logFilePath}\" 2>>&1";
        }

        public bool Convert(string command, string inputFilePath, out string message)
        {
            message = "";
            // Checked first, so after Terminate the process is not started again.
            if (_terminated) { return false; }
            if (_connector == null) { return false; }
            if (!Start()) 
            { 
                message = Resource.MessageRubyProcessDoesNotExist;
                return false; 
            }

            // On return, message holds the raw response from the service, or an exception message
            // from the connector.
            return _connector.Sync(ExecutorServiceRequest.ConvertRequest(command, inputFilePath), out message);
        }

        public bool Terminate()
        {
            // Set before the liveness check, so Convert is refused even if the process was never
            // running.
            _terminated = true;

            if (!IsProcessAlive) { return true; }

            var isExited = false;
            if (_connector != null)
            {
                // The process is waited on only when the terminate request was delivered;
                // otherwise it is killed straight away.
                if (_connector.Async(ExecutorServiceRequest.TerminateRequest()))
                {
                    isExited = _process.WaitForExit(_terminationTimeoutMil);
                }                
            }

            if (!isExited)
            {
                try
                {
                    // Exceptions are swallowed, for example when the process exits between the
                    // check and the kill. The return value below then decides the outcome.
                    _process.Kill();
                }
                catch
                {
                }
            }

            return !IsProcessAlive;
        }
    }
}
