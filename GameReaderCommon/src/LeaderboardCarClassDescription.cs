/*
 * Adds car model names and opponents to a car class description; PropertyChanged adds change
 * notification, and Opponents is kept out of JSON.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.Collections.Generic;

namespace GameReaderCommon
{
    [AddINotifyPropertyChangedInterface]
    public class LeaderboardCarClassDescription : CarClassDescription
    {
        public List<string> CarModels { get; internal set; } = new List<string>();

        [Newtonsoft.Json.JsonIgnore]
        public List<Opponent> Opponents { get; internal set; } = new List<Opponent>();
    }
}
