/*
 * Sends each request over a new local named-pipe connection that is opened and closed within a
 * single call. Sync writes the request, reads until the server closes the pipe, and succeeds only
 * if the whole reply equals "Succeeded". Async succeeds once the request has been written and
 * drained. Any exception returns false, with its message placed in the response.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Asfalis.Model.ExecutorService
{
    public class NamedPipeConnector : IConnector
    {
        private const int _defaultConnectionTimeoutSec = 60;
        private const string _responseToken = "Succeeded";

        private readonly string _pipeName;
        private readonly int _connectionTimeoutMil;

        private NamedPipeConnector(string name, int connectionTimeoutSec)
        {
            _pipeName = name;
            // Stored in milliseconds for NamedPipeClientStream.Connect.
            _connectionTimeoutMil = connectionTimeoutSec * 1000;
        }

        public static NamedPipeConnector Create(string name, int connectionTimeoutSec)
        {
            // Returns null for an empty name, so callers must handle a missing connector.
            if (string.IsNullOrEmpty(name)) { return null; }
            // A negative timeout falls back to 60 seconds; zero is kept as it is.
            if (connectionTimeoutSec < 0) { connectionTimeoutSec = _defaultConnectionTimeoutSec; }

            return new NamedPipeConnector(name, connectionTimeoutSec);
        }

        public bool Sync(string request, out string response)
        {
            return Send(request, true, out response);
        }

        public bool Async(string request)
        {
            string response;
            return Send(request, false, out response);
        }

        private bool Send(string request, bool sync, out string response)
        {
            response = "";
            NamedPipeClientStream pipe = null;

            try
            {
                // "." targets the local machine. The pipe is opened for both directions so that a
                // reply can be read on the same connection.
                pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut);
                var sd = new StreamWriter(pipe);
                // Blocks for up to the timeout. A TimeoutException is caught below, and its
                // message becomes the response.
                pipe.Connect(_connectionTimeoutMil);
                sd.Write(request);
                sd.Flush();
                try { pipe.WaitForPipeDrain(); } catch (PlatformNotSupportedException) { } // not on Unix sockets (Mono): the written request stays readable after Close
                if (sync)
                {
                    var sr = new StreamReader(pipe);
                    // ReadToEnd returns only when the server closes its end. The match is exact,
                    // so a reply with a trailing newline counts as failure.
                    response = sr.ReadToEnd();
                    if (response == _responseToken)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception text replaces any partial response, and the proxy passes it on to
                // its caller.
                response = ex.Message;
                return false;
            }
            finally
            {
                if (null != pipe)
                {
                    pipe.Close();
                }
            }

            // Reached only on the Async path, where success means the write completed without an
            // exception.
            return true;
        }
    }
}
