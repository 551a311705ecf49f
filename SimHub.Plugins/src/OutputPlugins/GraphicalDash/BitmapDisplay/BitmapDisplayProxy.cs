/*
 * Connects a display service to its client over a named pipe whose name is a fresh GUID. The
 * client runs either in a separate x86 subprocess or in this process, and the constructor blocks
 * until it connects. Frame pixels travel through a named memory-mapped file. AllocateMMF creates
 * it and exposes its name through MMFname, and SetMMFContent copies raw bytes into it. Service
 * hands out the pipe server but throws once an external process has died. Dispose tears down the
 * process, client, server and mapping in that order.
 */
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    public class BitmapDisplayProxyException : Exception
    {
        public BitmapDisplayProxyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Carries the dead subprocess's exit code when Service throws.
        /// </summary>
        public int ExitCode { get; set; }
    }

    internal class Native
    {
        /// <summary>
        /// Raw C runtime memcpy, used to copy frame bytes straight into the mapped view.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
    }

    public class BitmapDisplayProxy<T> where T : IBitmapDisplayService
    {
        private MemoryMappedViewAccessor accessor;

        private PipeBitmapDisplayClient<T> client;

        private MemoryMappedFile mmf;

        private string pipename;

        /// <summary>
        /// Address of the mapped view. It is acquired in AllocateMMF and reset to null by CloseMMF.
        /// </summary>
        private unsafe byte* pointer;

        private Process  process;

        /// <summary>
        /// Set from the process Exited event, which can fire on another thread.
        /// </summary>
        private bool     processExited;

        private PipeBitmapDisplayServer server;
        
        public unsafe BitmapDisplayProxy(bool external = true, string name = null)
        {
            pipename = Guid.NewGuid().ToString();
            pointer  = null;
            Name        = name;

            if (server == null)
            {
                server = new PipeBitmapDisplayServer();
                // The first callback reports the link as alive in in-process mode, or while the
                // external process has not exited.
                server.Init(pipename, () => !external || !processExited,
                    () =>
                    {
                        if (external) return;
                        Process p = process;
                        process = null;
                        p?.WaitForExit(5000);
                        if (p == null) return;
                        p.Kill();
                    });
            }

            // External mode launches the subprocess on the pipe name. Otherwise a client is
            // created here and attached to the same pipe.
            if (external) CreateProcess(typeof(PipeBitmapDisplayClient<T>), pipename);
            else
            {
                
                client = client ?? new PipeBitmapDisplayClient<T>();
                client.Init(pipename);

            }

            try
            {

                // Blocks until the client connects. On failure, any launched process is killed and
                // released before the exception is rethrown.
                server.WaitForClient();

            }
            catch
            {
                process?.Kill();
                process?.Dispose();
                process = null;
                processExited = false;
                throw;
            }
        }

        public string MMFname { get; private set; }

        public string Name { get; }

        public int ProcessId => process?.Id ?? 0;

        public IBitmapDisplayService Service
        {
            get
            {
                // An in-process proxy has no process, so it always returns the server.
                if (process != null && processExited) // only if separated process is dead
                    throw new BitmapDisplayProxyException($"Remote USB Display process lost (Exit code :{process.ExitCode})")
                    {
                        ExitCode = process.ExitCode
                    };
                return server;
            }
        }

        public unsafe  void AllocateMMF(int size)
        {
            CloseMMF();
            // Every allocation gets a new name, so after a resize the client must be given the new
            // MMFname.
            MMFname   = "SimHubDashBuffer" + Guid.NewGuid().ToString();

            mmf       = MemoryMappedFile.CreateOrOpen(MMFname, size, MemoryMappedFileAccess.ReadWrite);
            // This side only writes into the view.
            accessor  = mmf.CreateViewAccessor(0, size, MemoryMappedFileAccess.Write);
            // AcquirePointer takes a reference on the view handle. CloseMMF balances it with
            // ReleasePointer before disposing.
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
        }

        public void Dispose()
        {
            // An already exited process is not killed again.
            if (!processExited)
            {
                Logging.Current.Info($"Closing {Name} remote USB display process");
                try
                {
                    // we provide an immediate shutdown of process here
                    process?.Kill();
                    process?.Dispose();
                }
                catch { }
            }
            
            process = null;

            client?.Dispose();
            client = null;

            server?.Dispose();
            server = null;

            CloseMMF();
        }

        /// <summary>
        /// Yields zero before AllocateMMF or after CloseMMF.
        /// </summary>
        public unsafe IntPtr GetMMFPointer() => (IntPtr) pointer;

        /// <summary>
        /// Copies exactly length bytes with no bounds check, so the caller must keep it within the
        /// size passed to AllocateMMF.
        /// </summary>
        public unsafe  void SetMMFContent(IntPtr source, int length)
        {
            Native.memcpy((IntPtr) pointer, source, (UIntPtr) (ulong) length);
        }

        private unsafe void CloseMMF()
        {
            // Cleared first so GetMMFPointer cannot hand out the address of a view being released.
            pointer = null;

            accessor?.SafeMemoryMappedViewHandle.ReleasePointer();

            accessor?.Dispose();

            mmf?.Dispose();
        }

        private void CreateProcess(Type t, string pipename)
        {
            Logging.Current.Info($"Starting {Name} remote USB display process");

            Process p = new Process();
            // Passes the quoted client type name, the pipe name and whether a debugger is
            // attached.
            p.StartInfo      = new ProcessStartInfo("SimHub.SubProcess.X86.exe", $"\"{t.AssemblyQualifiedName}\" \"{pipename}\" \"{Debugger.IsAttached}\"");
            processExited    = false;
            // Without this, the Exited handler never runs and processExited stays false.
            p.EnableRaisingEvents = true;
            p.Exited += (_, __) => processExited = true;
            p.Start();

            // The process is recorded only after Start returns without throwing.
            process = p;
        }
    }
}
