/*
 * Declares attributes carrying exposure metadata: a replacement name, an alias with an IsFqdn flag
 * defaulting to false, and a DoNotExpose marker with no data. Events is a plain set of settable
 * flags for lap, session, game-state and pit changes.
 */
using System;

namespace GameReaderCommon
{
    public class ExposeNameAttribute : Attribute
    {
        private string _name;

        public ExposeNameAttribute(string name)
        {
            _name = name;
        }

        public string Name => _name;
    }

    public class ExposeAliasAttribute : Attribute
    {
        private string _alias;

        public ExposeAliasAttribute(string alias, bool isFqdn = false)
        {
            _alias = alias;
            IsFqdn = isFqdn;
        }

        public string Alias => _alias;

        public bool IsFqdn { get; private set; }
    }



    public class DoNotExposeAttribute : Attribute
    {
    }

    public class Events
    {
        public bool IsNewLap { get; set; }
        public bool IsPreviousLapTest { get; set; }
        public bool SessionRestarted { get; set; }
        public bool GameStopped { get; set; }
        public bool GameStarted { get; set; }
        public bool PitChanged { get; set; }
    }
}
