/*
 * Gives each car class a display color as an HTML hex string and keeps those answers in a lookup
 * cache. An explicit default color always wins. Otherwise an entry in AssignedColors with a
 * matching target is used, or a new one is made from the next color of a fixed rotating palette
 * and added to the collection. Any change to the collection, or a change notice from an entry,
 * throws the cache away, so later calls read the assignments again. TextColor separately picks
 * black or white text to suit a background color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace GameReaderCommon.GameSettings.Car
{
    public class ColorPalette
    {
        /// <summary>
        /// Counts the palette colors handed out so far; GetNextColor wraps it onto the list by
        /// modulo.
        /// </summary>
        private int assignedColorIndex = 0;

        private List<string> DefaultColorPalette = new List<string>()
        {
            "#56A2A1",
            "#CA2B30",
            "#F15F64",
            "#C65C88",
            "#FAF8C7",
            "#205697",
            "#3085C1",
            "#7BBF81",
            "#F3F078"
        };
        public System.Collections.ObjectModel.ObservableCollection<ColorAssignement> AssignedColors { get; } = new System.Collections.ObjectModel.ObservableCollection<ColorAssignement>();
    

        private Dictionary<string, string> PaletteLookup { get; set; } = new Dictionary<string, string>();
        
        public ColorPalette()
        {
            AssignedColors.CollectionChanged += AssignedColors_CollectionChanged;
        }

        private void AssignedColors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Dropping the cache here makes the next GetColor call rebuild from the current
            // assignments.
            ResetLookup();
            foreach (var item in AssignedColors)
            {
                // Removing the handler before adding it keeps exactly one subscription per entry,
                // even though this runs for every collection change and walks all entries each
                // time.
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ResetLookup();
        }

        private void ResetLookup()
        {
            PaletteLookup = new Dictionary<string, string>();
        }


        public string GetColor(string carclass, string defaultColor)
        {
            if (!String.IsNullOrEmpty(defaultColor))
                return defaultColor;

            // A null car class is keyed as the empty string, so null and "" share one cache entry
            // and one assignment.
            return PaletteLookup.GetOrAdd(carclass ?? "", () =>
            {
                ColorAssignement color = AssignedColors?.FirstOrDefault(i => i.Target == (carclass ?? ""));
                if (color == null)
                {
                    color = new ColorAssignement()
                    {
                        Color = (Color)ColorConverter.ConvertFromString(GetNextColor()),
                        Target = carclass ?? ""
                    };
                    // The add runs on the application dispatcher, and this call blocks until it
                    // completes. The add raises CollectionChanged, which resets PaletteLookup.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(
                    () =>
                    {
                        AssignedColors.Add(color);
                    }).Wait();
                }
                return System.Drawing.ColorTranslator.ToHtml(color.Color.ToDrawingColor());
            }, false);
        }

        private string GetNextColor()
        {
            assignedColorIndex++;
            // Increments first, then indexes with the previous value: the first call returns entry
            // 0, and the tenth call (index 10) returns entry 9 % 9 = 0, starting the rotation
            // again.
            return DefaultColorPalette[(assignedColorIndex - 1) % DefaultColorPalette.Count];
        }

        public static string TextColor(string colorstring)
        {
            if (colorstring == null)//Undefined
                return "#FFFFFF";
            Color color = (Color)ColorConverter.ConvertFromString(colorstring);
            // Weighted brightness from 0 to 1. White (255,255,255) gives 1.0, so the text is
            // black. Pure red (255,0,0) gives 0.299, so the text is white.
            double perive = ((0.299 * color.R) + (0.587 * color.G) + (0.114 * color.B)) / 255;
            if (perive > 0.5)
                return "#000000";
            return "#FFFFFF";
        }
    }
}
