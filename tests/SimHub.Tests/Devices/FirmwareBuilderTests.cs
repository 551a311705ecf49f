using System;
using System.Drawing;
using System.IO;
using LanleLio.StandardDriver;
using SimHub.Plugins.Devices.StandardFirmwareBuilder;
using Xunit;

namespace SimHub.Tests.Devices
{
    public class FirmwareBuilderTests
    {
        private static string Generate(StandardFirmwareSettings settings)
        {
            // The builder copies the sketch template from the program folder, then writes the options header into the copy.
            Directory.CreateDirectory(@"_Addons\Arduino\ProMicroSimhubStandardDriver");
            File.WriteAllText(Path.Combine(@"_Addons\Arduino\ProMicroSimhubStandardDriver", "ProMicroSimhubStandardDriver.ino"), "// sketch");
            var target = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N"));
            var builder = new FimwareBuilder(target, settings);
            builder.Generate();
            Assert.True(File.Exists(Path.Combine(target, "ProMicroSimhubStandardDriver", "ProMicroSimhubStandardDriver.ino")));
            // The checks below look for exact define lines in this header text.
            return File.ReadAllText(Path.Combine(target, "ProMicroSimhubStandardDriver", "externaldefines.h"));
        }

        [Fact]
        public void TheGeneratedHeaderHoldsTheChosenLedOptions()
        {
            // The quotes in the name must come out escaped in the header's C string.
            var settings = new StandardFirmwareSettings { DEVICE_BRAND = "Acme", DEVICE_NAME = "Wheel \"R\"", DEVICE_DISCOVERY = StandardDiscovery.MAIN_LEDS, LedStripCount = 2, UseLedsMap = true };
            settings.LedStripsEx[0].LedCount = 3;
            settings.LedStripsEx[1].LedCount = 1;
            settings.LedStripsEx[1].DataPin = 9;
            // 4 = 3 LEDs on strip 1 + 1 on strip 2. LED index 2 is the button, so the layout reads
            // L0,L1,B2,L3.
            settings.LedsTotalCount = 4;
            settings.LedsUsageEx[2].Role = LedPostionRole.Button;
            settings.LedsUsageEx[2].IsDefaultColor = true;
            settings.LedsUsageEx[2].DefaultColor = Color.FromArgb(0, 0, 255);

            var header = Generate(settings);

            // The trailing NewLine makes sure the value is exactly MAIN_LEDS, not a longer name
            // starting with it.
            Assert.Contains("#define DEVICE_TYPE MAIN_LEDS" + Environment.NewLine, header);
            Assert.Contains("#define DEVICE_NAME \"Wheel \\\"R\\\"\"", header);
            Assert.Contains("#define STRIP1_RGBLEDCOUNT 3", header);
            Assert.Contains("#define STRIP2_DATAPIN 9", header);
            // Unused strips up to STRIP4 are still written, with 0 LEDs.
            Assert.Contains("#define STRIP4_RGBLEDCOUNT 0", header);
            Assert.Contains("#define LEDS_LAYOUT \"L0,L1,B2,L3\"", header);
            Assert.Contains("#define DEFAULT_BUTTONS_COLORS \"#0000FF\"", header);
            // A LED device writes no fan controller.
            Assert.Contains("#define FANS_CONTROLLER NONE", header);
        }

        [Fact]
        public void StripsPastTheStripCountOfALoadedProfileAreWrittenWithoutLeds()
        {
            // LedStripCount 1 with two strips listed: the second is written with 0 LEDs despite
            // its LedCount 5.
            var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<StandardFirmwareSettings>(
                "{\"DEVICE_DISCOVERY\":\"MAIN_LEDS\",\"LedStripCount\":1,\"LedStrips\":[{\"LedCount\":3,\"DataPin\":6},{\"LedCount\":5,\"DataPin\":7}]}");

            var header = Generate(settings);

            Assert.Contains("#define STRIP1_RGBLEDCOUNT 3", header);
            Assert.Contains("#define STRIP2_RGBLEDCOUNT 0", header);
        }

        [Fact]
        public void FansAreWrittenOnlyForTheStandAloneFanBoard()
        {
            var settings = new StandardFirmwareSettings { DEVICE_DISCOVERY = StandardDiscovery.BOARD_STAND_ALONE_FAN, PWMFansCount = 2 };

            var header = Generate(settings);

            Assert.Contains("#define FANS_CONTROLLER PWM", header);
            Assert.Contains("#define PWMFANS_COUNT 2", header);
            // Fan O2 is within the count of 2 and gets pin 10. O3 is past the count and gets -1.
            Assert.Contains("#define PWMFANS_PIN_O2 10", header);
            Assert.Contains("#define PWMFANS_PIN_O3 -1", header);
            // The fan board writes no LED strip.
            Assert.Contains("#define STRIP1_RGBLEDCOUNT 0", header);
        }
    }
}
