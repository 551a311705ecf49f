/*
 * Turns two DRS flags from each game data update into the text colour, background colour and
 * blinking of a fixed label. UpdateData picks one of three colour sets kept in the per-state
 * properties. It writes the result through the inherited TextColor, BackgroundColor and
 * BlinkEnabled, which are hidden from the property grid so that only the per-state values are
 * edited. With no owner, or while the dash is designed or edited, the TextColor and
 * BackgroundColor getters return the not-available values instead. The not-available setters raise
 * change notifications for those two properties so the preview redraws.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using GameReaderCommon;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Fixed "DRS" label whose text colour, background and blinking follow three states: not
    /// available, available, and enabled.
    /// </summary>
    public class DRSStatusItem : TextItem, IBuiltIn
    {
        public string Category => "Engine";

        public override string ComponentTypeName => "DRS Status";

        /// <summary>
        /// Runs the base defaults first, then sets the fixed label text, centres it both ways and
        /// sets the width to 100, so these values win over anything the base sets.
        /// </summary>
        public override void SetDesignerDefaults()
        {
            base.SetDesignerDefaults();

            this.Text = "DRS";
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
            this.Width = 100;
        }

        /// <summary>
        /// Hidden from the property grid because UpdateData sets it from DRSAvailableBlinkEnabled
        /// or DRSEnabledBlinkEnabled, which are the flags a user edits.
        /// </summary>
        [Browsable(false)]
        public override bool BlinkEnabled => base.BlinkEnabled;

        /// <summary>
        /// Without an owner, or while designing or editing, the not-available colour is shown so
        /// the configured idle look can be previewed.
        /// </summary>
        [Browsable(false)]
        public override Color TextColor => (this.Owner == null || this.Owner.Editor.IsDesignMode || this.Owner.Editor.IsEditMode) ? this.DRSNotAvailableTextColor : base.TextColor;
        /// <summary>
        /// Follows the same rule as TextColor: with no owner, or in design or edit mode, the
        /// not-available background is shown; otherwise it is the value UpdateData stored.
        /// </summary>
        [Browsable(false)]
        public override Color BackgroundColor => (this.Owner == null || this.Owner.Editor.IsDesignMode || this.Owner.Editor.IsEditMode) ? this.DRSNotAvailableBackgroundColor : base.BackgroundColor;
        /// <summary>
        /// Starts from the not-available state. The enabled check runs after the available check,
        /// so when both flags are set the enabled colours and blink win.
        /// </summary>
        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            // The chosen state is held in locals so each property is touched at most once, after
            // both checks.
            var textColor = this.DRSNotAvailableTextColor;
            var backgroundColor = this.DRSNotAvailableBackgroundColor;
            var blinkEnabled = false;

            // With no game running or no data, the not-available state is kept and blinking is
            // off.
            if (data.GameRunning && data.NewData != null)
            {
                // The flags are numeric and any positive value counts as set; zero or a negative
                // value leaves the earlier choice in place.
                if (data.NewData.DRSAvailable > 0)
                {
                    textColor = this.DRSAvailableTextColor;
                    backgroundColor = this.DRSAvailableBackgroundColor;
                    blinkEnabled = this.DRSAvailableBlinkEnabled;
                }

                // With DRSAvailable 1 and DRSEnabled 1 the enabled colours replace the available
                // ones; with DRSAvailable 0 and DRSEnabled 1 the enabled state is still shown.
                if (data.NewData.DRSEnabled > 0)
                {
                    textColor = this.DRSEnabledTextColor;
                    backgroundColor = this.DRSEnabledBackgroundColor;
                    blinkEnabled = this.DRSEnabledBlinkEnabled;
                }
            }
            // Each property is assigned only when it differs, so an unchanged state raises no
            // change notifications each update.
            if (this.TextColor != textColor) { this.TextColor = textColor; }
            if (this.BlinkEnabled != blinkEnabled) { this.BlinkEnabled = blinkEnabled; }
            if (this.BackgroundColor != backgroundColor) { this.BackgroundColor = backgroundColor; }
        }

        /// <summary>
        /// Backing field for DRSNotAvailableTextColor, gray by default.
        /// </summary>
        private Color drsNA = Colors.Gray;
        [Category("DRS"), PropertyOrderAttribute(0), NoBinding]
        public Color DRSNotAvailableTextColor
        {
            get => this.drsNA;
            set
            {
                // Equal colours return early, so setting the same value raises no notifications
                // and triggers no redraw.
                if (Color.Equals(this.drsNA, value))
                {
                    return;
                }

                this.drsNA = value;
                // TextColor and BackgroundColor previews read this value, so both are raised to
                // redraw them at design time.
                this.RaisePropertyChanged((nameof(this.TextColor)));
                this.RaisePropertyChanged((nameof(this.BackgroundColor)));
                this.RaisePropertyChanged(nameof(this.DRSNotAvailableTextColor));
            }
        }

        /// <summary>
        /// Transparent by default, so no background is drawn in the not-available state unless one
        /// is chosen.
        /// </summary>
        private Color drsNAB = Colors.Transparent;
        [Category("DRS"), PropertyOrderAttribute(1), NoBinding]
        public Color DRSNotAvailableBackgroundColor
        {
            get => this.drsNAB;
            set
            {
                if (Color.Equals(this.drsNAB, value))
                {
                    return;
                }

                this.drsNAB = value;
                // The BackgroundColor preview depends on this value, so it is raised as well.
                this.RaisePropertyChanged((nameof(this.BackgroundColor)));
                this.RaisePropertyChanged(nameof(this.DRSNotAvailableBackgroundColor));
            }
        }

        /// <summary>
        /// Green by default for the available state.
        /// </summary>
        private Color drsa = Colors.Green;
        [Category("DRS"), PropertyOrderAttribute(10), NoBinding]
        public Color DRSAvailableTextColor
        {
            get => this.drsa;
            set
            {
                if (Color.Equals(this.drsa, value))
                {
                    return;
                }

                this.drsa = value;
                // Only its own name is raised, because the preview getters read just the
                // not-available values; the new colour reaches the label on the next UpdateData
                // call.
                this.RaisePropertyChanged(nameof(this.DRSAvailableTextColor));
            }
        }

        /// <summary>
        /// Off by default, so reaching the available state changes only colours unless blinking is
        /// switched on here.
        /// </summary>
        private bool blinka = false;
        [Category("DRS"), PropertyOrderAttribute(11), NoBinding]
        public bool DRSAvailableBlinkEnabled
        {
            get => this.blinka;
            set
            {
                if (this.blinka == value) { return; }
                this.blinka = value;
                this.RaisePropertyChanged(nameof(this.DRSAvailableBlinkEnabled));
            }
        }

        private Color drsab = Colors.Transparent;
        [Category("DRS"), PropertyOrderAttribute(12), NoBinding]
        public Color DRSAvailableBackgroundColor
        {
            get => this.drsab;
            set
            {
                if (Color.Equals(this.drsab, value))
                {
                    return;
                }

                this.drsab = value;
                this.RaisePropertyChanged(nameof(this.DRSAvailableBackgroundColor));
            }
        }

        /// <summary>
        /// Red by default for the enabled state, which takes priority over available.
        /// </summary>
        private Color drse = Colors.Red;
        [Category("DRS"), PropertyOrderAttribute(20), NoBinding]
        public Color DRSEnabledTextColor
        {
            get => this.drse;
            set
            {
                if (Color.Equals(this.drse, value))
                {
                    return;
                }

                this.drse = value;
                this.RaisePropertyChanged(nameof(this.DRSEnabledTextColor));
            }
        }

        /// <summary>
        /// Off by default; when set, the label blinks whenever DRSEnabled is positive during a
        /// running game.
        /// </summary>
        private bool blinke = false;
        [Category("DRS"), PropertyOrderAttribute(21), NoBinding]
        public bool DRSEnabledBlinkEnabled
        {
            get => this.blinke;
            set
            {
                if (this.blinke == value) { return; }
                this.blinke = value;
                this.RaisePropertyChanged(nameof(this.DRSEnabledBlinkEnabled));
            }
        }

        /// <summary>
        /// Transparent by default, like the other two backgrounds.
        /// </summary>
        private Color drseb = Colors.Transparent;

        [Category("DRS"), PropertyOrderAttribute(22), NoBinding]
        public Color DRSEnabledBackgroundColor
        {
            get => this.drseb;
            set
            {
                if (Color.Equals(this.drseb, value))
                {
                    return;
                }

                this.drseb = value;
                // Raises only its own name; the label picks up the new background on the next
                // UpdateData call.
                this.RaisePropertyChanged(nameof(this.DRSEnabledBackgroundColor));
            }
        }
    }
}
