/*
 * Shows a time read from each game data update as short time text, and subclasses supply that time
 * through GetTime. UpdateData formats the time. It falls back to EmptyTimeText when there is no
 * time, or to an error text when formatting throws. It assigns Text only if the result differs,
 * then passes on to the base update. In design or edit mode, owner changes and time format changes
 * fill Text with a fixed sample time.
 */
using System;
using System.Windows;
using GameReaderCommon;
using Newtonsoft.Json;
using MahApps.Metro.IconPacks;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System.ComponentModel;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Controls;
using Application = System.Windows.Application;
using System.Windows.Threading;
using TaltaZa.Extensions;
using System.IO;
using TaltaZa;
using System.IO.Packaging;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base
{
    public abstract class ShortTimeTextBase : TextItem, IBuiltIn
    {
        private string sai = "-.---";

        [Browsable(false)]
        public abstract string Category { get; }

        [Browsable(false)]
        public override string ComponentTypeName { get; }

        public string EmptyTimeText
        {
            get
            {
                return sai;
            }
            set
            {
                // The ordinal comparison skips the change notification when the same text is set
                // again.
                if (string.Equals(sai, value, StringComparison.Ordinal)) return;
                sai = value;
                OnPropertyChanged(() => EmptyTimeText);
            }
        }

        public ShortTimeTextBase()
        {
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Text is hidden from the property grid and from JSON because UpdateData rewrites it on
        /// every update.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public override string Text
        {
            get
            {
                return base.Text;
            }
        }

        public void OnTimeFormatChanged()
        {
            UpddatePreview();
        }

        public override void OnOwnerChanged()
        {
            UpddatePreview();
        }

        private void UpddatePreview()
        {
            if (IsDesignMode || IsEditMode)
            {
                try
                {
                    // Formats a fixed sample of 86.56447 seconds with 3 decimals, so the chosen
                    // format can be seen without live data.
                    Text = TimeSpan.FromSeconds(86.56447).ToShortTime(3);
                }
                catch
                {
                    Text = "Format Error";
                }
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction)
        {
            string str = "0";
            try
            {
                TimeSpan? time = GetTime(data.NewData);
                if (time != null)
                {
                    str = time.Value.ToShortTime(3);
                }
                else
                {
                    str = EmptyTimeText;
                }
            }
            catch
            {
                str = "Format error";
            }

            // Comparing first avoids reassigning Text when the formatted value has not changed.
            if (Text != str)
            {
                Text = str;
            }
            base.UpdateData(data, postAction);
        }
        /// <summary>
        /// A null result makes UpdateData show EmptyTimeText instead of a formatted time.
        /// </summary>
        public abstract TimeSpan? GetTime(StatusDataBase newdata);
        public override void SetDesignerDefaults()
        {
            base.TextMask = "";
        }
    }
}
