/*
 * Drives one Nextion display on its own background thread. Each pass checks whether the template
 * or mapping file changed on disk, sleeps to hold the configured delay, then either puts the
 * screen to sleep or wakes it and runs the template. A changed file or a failing template run sets
 * HasError, which ends the loop; Dispose sets Exit and then disposes the template and the display.
 * EndedEvent marks a finished pass and RestartEvent is signalled by Restart.
 */
using JernejK.NextionNET.Driver;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    internal class NextionWorker : IDisposable
    {
        INextionDisplayEx nextion;
        int count;

        public NextionWorker(INextionDisplayEx Nextion, INextionTemplateParserBase Template, NextionDisplaySettings displaySettings)
        {
            // File times are taken at start; a file missing now keeps DateTime.MinValue, so if it
            // appears later it counts as changed.
            if (File.Exists(Template.TemplateFile))
                LastTemplateCheck = File.GetLastWriteTime(Template.TemplateFile);
            if (File.Exists(Template.MappingFile))
                LastMappingCheck = File.GetLastWriteTime(Template.MappingFile);

            StopWatch = new Stopwatch();
            this.Template = Template;
            this.nextion = Nextion;
            this.DisplaySettings = displaySettings;
            WorkerThread = new Thread(() =>
            {

                StopWatch.Start();
                // The loop ends on Exit or on the first error, and the thread then finishes.
                while (!Exit && !HasError)
                {
                    if (Exit)
                        return;
                    RestartEvent.Reset();
                    EndedEvent.Reset();

                    try
                    {
                        CheckChanges();
                        // The floor of 5 ms keeps a Delay of 0 from spinning; with Delay 20 and 8
                        // ms spent since the last restart, the thread sleeps 12 ms.
                        var timeToWait = TimeSpan.FromMilliseconds(Math.Max(5, DisplaySettings.Delay)) - StopWatch.Elapsed;
                        // Copied every pass so LED changes in settings take effect without a
                        // restart.
                        Template.LedCount = DisplaySettings.RGBLeds;
                        Template.LedStart = DisplaySettings.RGBLedsStart;
                        if (timeToWait > TimeSpan.Zero)
                            Thread.Sleep(timeToWait);
                        // Only on every 61st pass, since the post-increment compares the old count
                        // with 60; the value is passes per second from the last single pass, so a
                        // 20 ms pass gives 50.
                        if (count++ == 60)
                        {
                            DisplaySettings.EffectiveLatency = 1000.0 / StopWatch.Elapsed.TotalMilliseconds;
                            count = 0;
                        }
                        StopWatch.Restart();
                    }
                    catch(TemplateChangedException)
                    {
                        Logging.Current.Info($"Nextion template changed");
                        Task.Delay(1000);
                        HasError = true;
                    }
                    catch
                    {
                    }
                    // Skipped after an error so the template does not run again before the loop
                    // ends.
                    if (!HasError)
                    {
                        try
                        {
                            // With this option on and no game running, the screen sleeps and the
                            // template is not executed.
                            if (DisplaySettings.PowerOffScreenWhenNotInGame)
                            {
                                if (PluginManager.Instance.LastData.GameRunning)
                                {
                                    nextion.SetSleepMode(false);
                                    Template.Execute();
                                }
                                else
                                    nextion.SetSleepMode(true);

                            }
                            else
                            {
                                nextion.SetSleepMode(false);
                                Template.Execute();
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.Current.Debug(e);
                            Task.Delay(1000);
                            HasError = true;
                        }
                    }
                    EndedEvent.Set();
                }
            })
            {
                Name = "NextionWorkerThread",
                Priority = ThreadPriority.AboveNormal,
                IsBackground = true,
            };
            WorkerThread.Start();
        }

        private void CheckChanges()
        {
            // Checks the files at most once a second; LastTemplateCheckDate starts at
            // DateTime.MinValue, so the first pass checks at once.
            if ((DateTime.Now - LastTemplateCheckDate).TotalSeconds > 1)
            {
                // Throwing here leaves LastTemplateCheckDate unchanged, and the worker loop treats
                // it as an error.
                if (File.Exists(Template.TemplateFile) && File.GetLastWriteTime(Template.TemplateFile) > LastTemplateCheck)
                    throw new TemplateChangedException();
                if (File.Exists(Template.MappingFile) && File.GetLastWriteTime(Template.MappingFile) > LastMappingCheck)
                    throw new TemplateChangedException();
                LastTemplateCheckDate = DateTime.Now;
            }
        }

        DateTime LastTemplateCheck;
        DateTime LastMappingCheck;
        DateTime LastTemplateCheckDate;
        /// <summary>
        /// Read by the worker loop before each pass, so setting it stops the thread at its next
        /// check.
        /// </summary>
        public bool Exit;
        public ManualResetEvent RestartEvent = new ManualResetEvent(false);
        public Thread WorkerThread;
        public ManualResetEvent EndedEvent = new ManualResetEvent(false);

        public void Restart()
        {
            RestartEvent.Set();
        }

        /// <summary>
        /// Each step has its own try so one failing dispose does not skip the others; Exit is set
        /// before the template and display are disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Exit = true;
                Restart();
            }
            catch { }
            try
            {
                Template.Dispose();
            }
            catch { }
            try
            {
                nextion.Dispose();
            }
            catch { }
        }

        public bool HasError { get; private set; }
        public INextionTemplateParserBase Template { get; private set; }
        public Stopwatch StopWatch { get; private set; }
        public NextionDisplaySettings DisplaySettings { get; private set; }
    }
}
