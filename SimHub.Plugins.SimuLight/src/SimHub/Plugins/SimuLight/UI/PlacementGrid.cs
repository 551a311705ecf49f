/*
 * Holds snap-grid settings, 20 columns by 10 rows by default; Show is true only while Active and a
 * drag has set MouseDown.
 */
namespace SimHub.Plugins.SimuLight.UI
{
    using PropertyChanged;

    [AddINotifyPropertyChangedInterface]
    public class PlacementGrid
    {
        public bool Active { get; set; } = true;

        [Newtonsoft.Json.JsonIgnore]
        public bool MouseDown { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool Show => this.Active && this.MouseDown;

        public int Columns { get; set; } = 20;

        public int Rows { get; set; } = 10;
    }
}
