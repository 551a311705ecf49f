/*
 * Tests for the log models, which keep a line count and can read any line by index while files
 * change on disk. LogFileModel follows one file and drops its oldest lines once past a limit,
 * raising LinesDiscarded. RollingLogFileModel spans a log and its numbered siblings, adding and
 * dropping them as they appear or vanish. The tests write files and then poll, because the models
 * catch up on their own threads.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace SimHub.Tests.SimHubSystem
{
    public class LogFileModelTests
    {
        [Fact]
        public void ARollingLogIsCountedWhileItsFilesComeAndGo()
        {
            var folder = Path.Combine(Path.GetTempPath(), "LogFileModelTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "app.log");
            File.WriteAllText(path, "a\nb\n");
            File.WriteAllText(Path.Combine(folder, "app.001.log"), "c\n");
            try
            {
                // The factory picks the rolling model because a numbered sibling sits next to
                // app.log.
                using (var model = LogFileModelFactory.Create(path))
                {
                    Assert.IsType<RollingLogFileModel>(model);
                    // The baseline already counts app.log and app.001.log together, so later
                    // asserts are relative to it.
                    int before = model.LineCount;
                    for (int i = 2; i <= 5; i++)
                    {
                        // Each "d\n" file counts as two lines: "d" and the empty line after it.
                        File.WriteAllText(Path.Combine(folder, "app.00" + i + ".log"), "d\n");
                        // The delete happens after three files have been added, so the count can
                        // reach at most before + 8 and never drop below before.
                        if (i == 4)
                            File.Delete(Path.Combine(folder, "app.001.log"));
                        // The watcher adds and drops the files once a second while this thread reads.
                        var until = DateTime.UtcNow.AddMilliseconds(1300);
                        while (DateTime.UtcNow < until)
                            Assert.InRange(model.LineCount, before, before + 8);
                    }
                    // Four files of two lines each came, and one of two lines went.
                    Assert.Equal(before + 6, model.LineCount);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TrimmingTheOldestLinesRaisesLinesDiscarded()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "a\nb\n");
            try
            {
                int discarded = 0;
                // The limit of four lines applies to line offsets, and the trailing empty line
                // counts as one.
                using (var model = new LogFileModel(path, 4))
                {
                    model.LinesDiscarded += n => discarded += n;
                    // Six offsets against a limit of four: the two oldest lines go.
                    File.AppendAllText(path, "c\nd\ne\n");
                    var until = DateTime.UtcNow.AddSeconds(2);
                    while (discarded < 2 && DateTime.UtcNow < until)
                        Thread.Sleep(20);
                    Assert.Equal(2, discarded);
                    // "a" and "b" were dropped, so index 0 now reads the first appended line.
                    Assert.Equal("c", model.ReadLine(0));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ARolledFileThatComesLaterTakesItsPlaceInNameOrder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "LogFileModelTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "app.001.log"), "a\n");
            File.WriteAllText(Path.Combine(folder, "app.003.log"), "c\n");
            try
            {
                // app.log itself is never written here; the model works only from its numbered
                // siblings.
                using (var model = new RollingLogFileModel(Path.Combine(folder, "app.log")))
                {
                    File.WriteAllText(Path.Combine(folder, "app.002.log"), "b\n");
                    var until = DateTime.UtcNow.AddSeconds(3);
                    // Six lines are three files of two lines each, so app.002.log has been taken
                    // in.
                    while (model.LineCount < 6 && DateTime.UtcNow < until)
                        Thread.Sleep(20);
                    // Each file holds a line and the empty one after its last '\n'.
                    Assert.Equal("b", model.ReadLine(2));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
