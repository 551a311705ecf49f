/*
 * Hosts a service either in the current process or in a child helper process, linked over a named
 * pipe whose name is a fresh GUID for each proxy. The constructor sets up the pipe server, then
 * either launches the child executable or creates the client locally, and blocks in WaitForClient
 * until the client connects. Service hands out the server itself as TService and refuses once the
 * child has exited, while the Exited event keeps processExited current. Dispose kills a
 * still-running child and disposes the client and the server.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using NamedPipeWrapper;
using static SimHub.Logging;

namespace SimHub.BitmapDisplay.Core
{
    public class RemoteClassProxy<TPipeServer, TService, TClient>
        where TPipeServer : PipeServerBase, TService
        where TService : IRemoteProcessService, IRemoteLoggingService
        where TClient : class, IPipeClient, new()
    {
        private TClient client;
        private readonly string pipename;
        private Process process;
        private bool processExited = false;
        private TPipeServer server;

        public RemoteClassProxy(bool external, bool X64)
        {
            pipename = Guid.NewGuid().ToString();
            server = Activator.CreateInstance(typeof(TPipeServer)) as TPipeServer;
            // The first callback reports the peer as alive, always when in-process and otherwise
            // until the child's Exited event fires; the second detaches the child and kills it if
            // it has not exited within 5000 ms.
            server.Init(pipename,
                () => external ? !processExited : true,
                ()  => {
                    if (external)
                    {
                        var oldp = process;
                        process = null;
                         if (oldp is { } && !oldp.WaitForExit(5000))
                             oldp.Kill();
                    }
                });
            if (external)
            {
                CreateProcess(typeof(TClient), pipename, X64);
            }
            else if (client is null)
            {
                client = new TClient();
                client.Init(pipename);
            }
            // The child is killed and released before the exception is rethrown, so the caller
            // still sees the original failure.
            try
            {
                server.WaitForClient();
            }
            catch
            {
                // Timeout or anything, make sure everything is clean
                process?.Kill();
                process?.Dispose();
                process = null;
                processExited = false;
                throw;
            }
        }

        public int ProcessId => process?.Id ?? 0;

        public TService Service
        {
            get
            {
                // Once the child has exited, its exit code travels in the exception instead of a
                // server with no peer being returned.
                if (process is { } && processExited)
                    throw new RemoteClassProxyException($"Remote {typeof(TService).Name} process lost (Exit code :{process.ExitCode})")
                    {
                        ExitCode = process.ExitCode,
                    };
                
                return server;
            }
        }

        public void Dispose()
        {
            if (!processExited)
            { 
                Logging.Current.Info($"Closing {typeof(TService).Name} remote process");
                try
                {
                    process?.Kill();
                    process?.Dispose();
                }
                catch
                {
                }
            }

            process = null;
            client?.Dispose();
            client = default;
            server?.Dispose();
            server = default;
        }

        private void CreateProcess(Type t, string pipename, bool x64)
        {
            Logging.Current.Info($"Starting {typeof(TService).Name} remote process");
            var p = new Process();
            p.StartInfo = new ProcessStartInfo
            {
                FileName = x64 ? "SimHub.SubProcess.X64.exe" : "SimHub.SubProcess.X86.exe",
                Arguments = $"\"{t.AssemblyQualifiedName}\" \"{pipename}\" \"{Debugger.IsAttached}\"",
            };

            processExited = false;
            // Without EnableRaisingEvents the Exited handler never runs, so processExited would
            // stay false.
            p.EnableRaisingEvents = true;
            p.Exited += (_, __) => { processExited = true;};
            p.Start();
            process = p;
        }
    }
}
