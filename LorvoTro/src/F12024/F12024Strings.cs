/*
 * Turns numeric team and track ids from the packets into display text through two static lookups.
 * GetTeamName and GetTrackName use fixed tables. Any id not in a table becomes "Unknown [id]"
 * instead of failing, so callers always get a string. The one exception is track id -1, which
 * gives null. The manager uses these for car model, opponent car names and the track name.
 */
using LorvoTro.F12024.Packets;

namespace LorvoTro.F12024
{
    /// <summary>
    /// Only holds static lookups and keeps no state, so it can be called from any point in the data
    /// path.
    /// </summary>
    public class F12024Strings
    {
/*
AI - 255
Mercedes - 0
Ferrari -1
Red Bull - 2
Williams - 3
Aston Martin - 4
Alpine - 5
RB - 6
Haas - 7
Kick Sauber - 8
McLaren - 9

Mercedes 2019 - 41
Red Bull 2019 - 42
Ferrari 2019 - 43
Renault 2019 - 44

Mercedes 2020 - 63
Red Bull 2020 - 64
Ferrari 2020 - 65
Renault 2020 - 66

Mercedes 2021 - 85
Red Bull 2021 - 86
Ferrari 2021 - 87
Renault 2021 - 88

Mercedes 2022 - 104
Red Bull 2022 - 105
Ferrari 2022 - 106
Renault 2022 - 107

Renault 2023 - 108
Renault 2024 - 109 (Alpine)
McLaren 2024 - 113
Mercedes 2025 - 125
*/
        public static string GetTeamName(int m_teamID) => m_teamID switch
        {
             255 => "AI",
               0 => "Mercedes",
               1 => "Ferrari",
               2 => "Red Bull",
               3 => "Williams",
               4 => "Aston Martin",
               5 => "Alpine",
               6 => "RB",
               7 => "Haas",
               8 => "Kick Sauber",
               9 => "McLaren",

              41 => "Mercedes 2019",
              42 => "Red Bull 2019",
              43 => "Ferrari 2019",
              44 => "Renault 2019",

              63 => "Mercedes 2020",
              64 => "Red Bull 2020",
              65 => "Ferrari 2020",
              66 => "Renault 2020",

              85 => "Mercedes 2021", 
              86 => "Red Bull 2021",   
              87 => "Ferrari 2021",
              88 => "Renault 2021",

             104 => "Mercedes 2022", 
             105 => "Red Bull 2022",  
             106 => "Ferrari 2022",
             107 => "Renault 2022",
             108 => "Renault 2023",
             109 => "Alpine 2024",
             113 => "McLaren 2024",

             125 => "Mercedes 2025",

            _ => $"Unknown [{m_teamID}]"
        };


        /// <summary>
        /// The returned name does not depend on the type argument. Ids 32 to 39 and anything above
        /// 44 fall to the default text; for example, 35 gives "Unknown [35]".
        /// </summary>
        public static string GetTrackName(int m_trackId, TrackNameType type = TrackNameType.English)
        {
            switch (m_trackId)
            {
                // -1 gives null rather than "Unknown [-1]", so callers can tell a missing track
                // from an unlisted one.
                case  -1: return null;
                case 0: return "Melbourne";
                case 1: return "Paul Ricard";
                case 2: return "Shanghai";
                case 3: return "Sakhir (Bahrain)";
                case 4: return "Catalunya";
                case 5: return "Monaco";
                case 6: return "Montreal";
                case 7: return "Silverstone";
                case 8: return "Hockenheim";
                case 9: return "Hungaroring";
                case 10: return "Spa";
                case 11: return "Monza";
                case 12: return "Singapore";
                case 13: return "Suzuka";
                case 14: return "Abu Dhabi";
                case 15: return "Texas";
                case 16: return "Brazil";
                case 17: return "Austria";
                case 18: return "Sochi";
                case 19: return "Mexico";
                case 20: return "Baku (Azerbaijan)";
                case 21: return "Sakhir Short";
                case 22: return "Silverstone Short";
                case 23: return "Texas Short";
                case 24: return "Suzuka Short";
                case 25: return "Hanoi";
                case 26: return "Zandvoort";
                case 27: return "Imola";
                case 28: return "Portimão";
                case 29: return "Jeddah";
                case 30: return "Miami";
                case 31: return "Las Vegas";
                case 40: return "Austria 2020";
                case 41: return "Zandvoort 2020";
                case 42: return "Le Castellet 2020";
                case 43: return "Hockenheim 2020";
                case 44: return "Sakhir 2020";

                // The id stays inside the text so unlisted tracks can still be told apart on
                // screen.
                default: return $"Unknown [{m_trackId}]";
            }
        }
    }
}
