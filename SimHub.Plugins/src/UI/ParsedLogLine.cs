/*
 * A bindable model of one log line, split into timestamp, delta, command and data, plus read/write
 * flags and a selection flag. Each setter raises PropertyChanged only when the value actually
 * changes, comparing strings ordinally, so assigning the same value twice notifies nothing. Parse
 * builds an instance from raw text by scanning up to three bracketed groups in order, and whatever
 * follows them becomes Data. RawLine can be set only by the class itself, and IsSelected only from
 * inside the assembly.
 */
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.UI
{
    public class ParsedLogLine : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Parts that are not found while parsing stay "" instead of null.
        /// </summary>
        private string timestamp = "";
        public string Timestamp
        {
            get => timestamp;
            set
            {
                if (string.Equals(timestamp, value, StringComparison.Ordinal))
                {
                    return;
                }
                timestamp = value;
                OnPropertyChanged(nameof(Timestamp));
            }
        }

        private string delta = "";
        public string Delta
        {
            get => delta;
            set
            {
                if (string.Equals(delta, value, StringComparison.Ordinal))
                {
                    return;
                }
                delta = value;
                OnPropertyChanged(nameof(Delta));
            }
        }

        private string command = "";
        public string Command
        {
            get => command;
            set
            {
                if (string.Equals(command, value, StringComparison.Ordinal))
                {
                    return;
                }
                command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        private string data = "";
        public string Data
        {
            get => data;
            set
            {
                if (string.Equals(data, value, StringComparison.Ordinal))
                {
                    return;
                }
                data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// Has no initializer, so it stays null until Parse sets it.
        /// </summary>
        private string rawLine;
        public string RawLine
        {
            get => rawLine;
            private set
            {
                if (string.Equals(rawLine, value, StringComparison.Ordinal))
                {
                    return;
                }
                rawLine = value;
                OnPropertyChanged(nameof(RawLine));
            }
        }

        /// <summary>
        /// -1 means no index has been assigned.
        /// </summary>
        private int lineIndex = -1;
        public int LineIndex
        {
            get => lineIndex;
            set
            {
                if (lineIndex == value)
                {
                    return;
                }
                lineIndex = value;
                OnPropertyChanged(nameof(LineIndex));
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            internal set
            {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private bool isRead;
        public bool IsRead
        {
            get => isRead;
            set
            {
                if (isRead == value)
                {
                    return;
                }
                isRead = value;
                OnPropertyChanged(nameof(IsRead));
            }
        }

        private bool isWrite;
        public bool IsWrite
        {
            get => isWrite;
            set
            {
                if (isWrite == value)
                {
                    return;
                }
                isWrite = value;
                OnPropertyChanged(nameof(IsWrite));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        // Human-readable preview of the line.
        public override string ToString()
        {
            // Parts are joined by single spaces, so an empty part leaves a double space. For
            // example, "[10:00]", "", "W" and "x" give "[10:00]  W x".
            return Timestamp + " " + Delta + " " + Command + " " + Data;
        }

        // Splits a raw "[timestamp][delta][command]data" line into its parts.
        public static ParsedLogLine Parse(int lineIndex, string rawLine)
        {
            var line = new ParsedLogLine();
            // Set before the try block, so the raw text is kept even if parsing throws.
            line.RawLine = rawLine;
            line.LineIndex = lineIndex;
            try
            {
                int pos = 0;
                for (int i = 0; i < 3; i++)
                {
                    // Each search starts after the previous ']', so the groups are read left to
                    // right. A missing '[' or a '[' with no closing ']' ends the scan, and the
                    // later parts stay "".
                    int start = rawLine.IndexOf('[', pos);
                    if (start < 0)
                    {
                        break;
                    }
                    int end = rawLine.IndexOf(']', start + 1);
                    if (end < 0)
                    {
                        break;
                    }
                    // The slice keeps both brackets, so Timestamp and Delta are stored with their
                    // brackets.
                    var content = rawLine.Substring(start, end - start + 1);
                    switch (i)
                    {
                        case 0:
                            line.Timestamp = content;
                            break;
                        case 1:
                            line.Delta = content;
                            break;
                        case 2:
                            // Only the command loses its brackets, so "[WRITE]" becomes "WRITE".
                            line.Command = content.Trim('[', ']');
                            break;
                    }
                    pos = end + 1;
                }
                // The ?. together with == true turns a null result into false.
                line.IsRead = line.Command?.ContainsInvariantIgnoreCase("read") == true;
                line.IsWrite = line.Command?.ContainsInvariantIgnoreCase("write") == true;
                // Example: "[12:00:01][+5ms][READ] 01 02" gives Timestamp "[12:00:01]", Delta
                // "[+5ms]", Command "READ" and Data "01 02". With no brackets, pos stays 0 and the
                // whole line becomes Data. A line that ends on ']' leaves Data as "".
                if (pos < rawLine.Length)
                {
                    line.Data = rawLine.Substring(pos).TrimStart();
                }
            }
            catch
            {
                // Any exception, such as one from a null rawLine, puts the raw input into Data.
                // Parts set before the failure keep their values.
                line.Data = rawLine;
            }
            return line;
        }
    }
}
