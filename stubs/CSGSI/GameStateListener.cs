// Stand-in for CSGSI's GameStateListener (outside library, not served): a small HTTP listener on a
// local port that takes the game's JSON posts and turns each into a GameState.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CSGSI
{
    public class GameStateListener : IDisposable
    {
        private HttpListener listener;
        private Thread thread;
        private volatile bool running;

        private int Port { get; }

        /// <summary>
        /// The last state posted, an empty one until the first post.
        /// </summary>
        public GameState CurrentGameState { get; private set; } = new GameState("");

        public event Action<GameState> NewGameState;

        public GameStateListener(int port)
        {
            Port = port;
        }

        /// <summary>
        /// Listens on localhost and 127.0.0.1 at the port; false when the port cannot be taken.
        /// </summary>
        public bool Start()
        {
            if (running) return true;
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add($"http://localhost:{Port}/");
                listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                listener.Start();
            }
            catch (Exception)
            {
                listener = null;
                return false;
            }
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "CSGSI listener" };
            thread.Start();
            return true;
        }

        private void Run()
        {
            while (running)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                context.Response.StatusCode = 200;
                context.Response.Close();

                GameState state;
                try
                {
                    state = new GameState(body);
                }
                catch (Exception)
                {
                    continue;
                }
                CurrentGameState = state;
                NewGameState?.Invoke(state);
            }
        }

        public void Stop()
        {
            running = false;
            try
            {
                listener?.Stop();
                listener?.Close();
            }
            catch (Exception)
            {
            }
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
