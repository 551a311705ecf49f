using System;
using System.IO;
using System.IO.Ports;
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
                using (var model = LogFileModelFactory.Create(path))
                {
                    Assert.IsType<RollingLogFileModel>(model);
                    int before = model.LineCount;
                    for (int i = 2; i <= 5; i++)
                    {
                        File.WriteAllText(Path.Combine(folder, "app.00" + i + ".log"), "d\n");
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
    }
}
