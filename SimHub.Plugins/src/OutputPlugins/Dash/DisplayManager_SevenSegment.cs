/*
 * Drives seven-segment style text dashes by turning each module of a TextScreen into text with the
 * shared NCalc engine and writing it to the display slot at the module's position. When the screen
 * has a positive blink frequency, the shared ScreenBlinker is configured and started. Text is then
 * sent only in its on phase, and blanks are sent otherwise. In the two-screen path, a current
 * module with no parts borrows the first screen's module at the same index. Announcements
 * overwrite only the slots that have announce text. Dispose releases the engine built in the
 * constructor.
 */
using System;
using System.Windows;
using SerialDash;
using SimHub.Plugins.OutputPlugins.Dash.NCalcTemplating;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class DisplayManager_SevenSegment : DisplayManager<TextScreen>, IDisposable
    {
        public NCalcTemplateParser NCalcEngine { get; }

        public DisplayManager_SevenSegment(PluginManager manager) : base(manager)
        {
            NCalcEngine = new NCalcTemplateParser(manager);
        }

        protected override void DisplayScreen(PluginManager pluginManager, TextScreen firstscreen, TextScreen currentscreen, MultipleSerialDashController dash)
        {
            int index = 0;
            foreach (ScreenModule module in currentscreen.Modules)
            {                
                // Blink settings are applied inside the loop, so a screen with no modules never
                // starts the blinker.
                if (currentscreen.BlinkFrequency > 0)
                {
                    ScreenBlinker.BlinkTime = currentscreen.BlinkFrequency;
                    ScreenBlinker.Started = true;
                }
                
                if (module.ModuleParts.Count > 0)
                {
                    DisplayCore(pluginManager, currentscreen, dash, index, module);
                }
                else
                {
                    // Creating the list and padding it with empty modules changes the first screen
                    // object itself, so later calls find those slots already present.
                    firstscreen.Modules = firstscreen.Modules ?? new System.Collections.ObjectModel.ObservableCollection<ScreenModule>();
                    //first screen module may have fewer modules than the current screen
                    while (firstscreen.Modules.Count <= index)
                    {
                        //if module does not exist, add an empty one
                        firstscreen.Modules.Add(new ScreenModule());
                    }
                    DisplayCore(pluginManager, currentscreen, dash, index, firstscreen.Modules[index]);
                }
                index++;
            }
        }

        /// <summary>
        /// While blinking, text is generated only when Blink is true; otherwise the empty string is
        /// sent, which blanks that display so it alternates on and off. Without blinking, the text
        /// is regenerated on every call.
        /// </summary>
        private void DisplayCore(PluginManager pluginManager, TextScreen currentscreen, MultipleSerialDashController dash, int idx, ScreenModule module)
        {
            string txt = "";
            if (currentscreen.BlinkFrequency > 0)
            {
                if (ScreenBlinker.Blink)
                {
                    txt = TextGenerator.GetText(pluginManager, module.ModuleParts, NCalcEngine);
                }
            }
            else
            {
                txt = TextGenerator.GetText(pluginManager, module.ModuleParts, NCalcEngine);
            }
            dash.SetText(idx, txt);
        }

        protected override void DisplayScreen(PluginManager pluginManager, TextScreen screen, MultipleSerialDashController dash)
        {
            int index = 0;
            foreach (ScreenModule module in screen.Modules)
            {                
                if (screen.BlinkFrequency > 0)
                {
                    ScreenBlinker.BlinkTime = screen.BlinkFrequency;
                    ScreenBlinker.Started = true;
                }
                
                // A module with no parts is skipped and its display keeps its previous text, while
                // index still advances so positions line up.
                if (module.ModuleParts.Count > 0)
                {
                    string txt = "";
                    if (screen.BlinkFrequency > 0)
                    {
                        if (ScreenBlinker.Blink)
                        {
                            txt = TextGenerator.GetText(pluginManager, module.ModuleParts, NCalcEngine);
                        }
                    }
                    else
                    {
                        txt = TextGenerator.GetText(pluginManager, module.ModuleParts, NCalcEngine);
                    }

                    dash.SetText(index, txt);
                }

                index++;
            }
        }

        protected override void ShowAnnounce(MultipleSerialDashController dash, IAnnouncableDisplay screen)
        {
            var textScreen = screen as TextScreen;

            // Only modules with non-empty announce text are written; the other displays keep their
            // current text.
            for (int i = 0; i < textScreen.Modules.Count; i++)
            {
                if (!string.IsNullOrEmpty(textScreen.Modules[i].Announce.AnnounceText))
                {
                    dash.SetText(i, (textScreen.Modules[i]).Announce.AnnounceText ?? "");
                }
            }
        }

        /// <summary>
        /// Disposes the NCalc engine created in the constructor; the manager should not render
        /// after this.
        /// </summary>
        public void Dispose()
        {
            NCalcEngine.Dispose();
        }
    }
}
