/*
 * Maps template entries onto a board's pin labels: each pin gets a usage text and a group number,
 * and entries whose pin is already taken are flagged. Update first clears every entry's Conflict
 * and then visits the board's pins in numeric order. For each pin it tries enabled "pin" entries
 * whose Value names that pin first, and then the predefined pin maps built by
 * GetPredefinedPinList. The first claimant wins the pin and each later one gets a conflict
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace TemplateFiller.PinoutControls
{
    public static class BoardExtensions
    {
        /// <summary>
        /// Predefined pin map of one active entry for this board, from pin name to usage text. The
        /// entry is kept so a losing claim can be reported on it.
        /// </summary>
        private class PredefinedPins
        {
            public string Group;
            public Dictionary<string, string> Pins { get; internal set; }
            public TemplateEntry Entry { get; internal set; }
        }

        /// <summary>
        /// Every key of board.PinsControls must parse as an int, or the ordering below throws.
        /// </summary>
        public static void Update(this IBoard board, List<TemplateEntry> data)
        {
            // reset all previous conflicts
            data.Where(i => i != null).ToList().ForEach(i => i.Conflict = null);

            // For a new group, the factory passed to GetOrAdd yields groupId.Count, the number of
            // groups seen so far, so all pins of one group share a number.
            Dictionary<string, int> groupId = new Dictionary<string, int>();
            // This is a deferred LINQ query, so it is re-run with new PredefinedPins objects on
            // every pass of the pin loop.
            var predefinedPinsList = GetPredefinedPinList(board, data);

            // Numeric order sets which group is met first and so its number. With plain string
            // order, pin "10" would come before pin "2".
            foreach (var pin in board.PinsControls.OrderBy(i => int.Parse(i.Key)))
            {
                // Candidates keep the order of the data list, so the earliest enabled entry for
                // this pin wins it.
                IEnumerable<TemplateEntry> assignedEntries = data.Where(i => i != null && i.Type.StartsWith("pin") && i.Value == pin.Key && i.IsEnabled);
                bool assigned = false;
                {


                    foreach (var assignedEntry in assignedEntries)
                    {
                        if (!assigned)
                        {
                            // assign pin to group
                            assigned = true;
                            int groupNumber = groupId.GetOrAdd(assignedEntry.Group, () => groupId.Count, false);
                            // A type such as "pin;SDA" shows the text after the first semicolon,
                            // here "SDA", instead of the entry name.
                            if (assignedEntry.Type.Contains(";"))
                            {
                                pin.Value.Usage = assignedEntry.Type.Split(';')[1];
                            }
                            else
                            {
                                pin.Value.Usage = assignedEntry.Name;
                            }
                            assignedEntry.Conflict = null;
                            pin.Value.GroupNumber = groupNumber;
                        }
                        else
                        {
                            // pin conflict
                            assignedEntry.Conflict = $"Pin already in use for {pin.Value.Usage}";
                        }
                    }

                    // Predefined maps come after the entries above, so an entry naming this pin
                    // takes precedence; a losing predefined claim marks its own Entry.
                    foreach (var predefinedPins in predefinedPinsList)
                    {

                        foreach (var predefPin in predefinedPins.Pins)
                            if (predefPin.Key == pin.Key)
                            {
                                if (!assigned)
                                {
                                    // assign pin to group
                                    int groupNumber = groupId.GetOrAdd(predefinedPins.Group, () => groupId.Count, false);
                                    pin.Value.GroupNumber = groupNumber;
                                    assigned = true;
                                    pin.Value.Usage = predefPin.Value;
                                }
                                else
                                {
                                    // pin conflict
                                    predefinedPins.Entry.Conflict = $"Pin already in use for {pin.Value.Usage}";
                                }
                            }

                    }
                }

                // Clears usage on pins no one claimed, so a released pin stops showing its old
                // usage; GroupNumber is left as it was.
                if (!assigned)
                {
                    pin.Value.Usage = null;
                }
            }
        }

        /// <summary>
        /// For each active entry with a map for this board, uses the map keyed by board.Code if
        /// present, else the one keyed by board.Family. A Leonardo entry with both "leonardo" and
        /// "micro" keys uses "leonardo".
        /// </summary>
        private static IEnumerable<PredefinedPins> GetPredefinedPinList(IBoard board, List<TemplateEntry> data)
        {
            return from i in data
                   where i != null && i.Active && (i.PinList.ContainsKey(board.Code) || i.PinList.ContainsKey(board.Family))
                   select i.PinList.ContainsKey(board.Code)
                       ? new PredefinedPins() { Group = i.Group, Pins = i.PinList[board.Code], Entry = i }
                       : new PredefinedPins() { Group = i.Group, Pins = i.PinList[board.Family], Entry = i };
        }
    }
}
