/*
 * Fetches one snapshot of every listed OctoPrint endpoint. The constructor calls Reader.Read for
 * each result type in turn, with the same server and API key, and keeps each parsed result in a
 * property that only the constructor sets. An HTTP error response gives a result with Error set,
 * but any other failure escapes the constructor, so no partial snapshot is ever returned.
 */
using SimHub.Plugins.DataPlugins.OctoPrint.Connection;
using SimHub.Plugins.DataPlugins.OctoPrint.Files;
using SimHub.Plugins.DataPlugins.OctoPrint.Job;
using SimHub.Plugins.DataPlugins.OctoPrint.Logs;
using SimHub.Plugins.DataPlugins.OctoPrint.Printer;
using SimHub.Plugins.DataPlugins.OctoPrint.Settings;
using SimHub.Plugins.DataPlugins.OctoPrint.State;
using SimHub.Plugins.DataPlugins.OctoPrint.TimeLapse;
using SimHub.Plugins.DataPlugins.OctoPrint.Users;
using SimHub.Plugins.DataPlugins.OctoPrint.Version;

namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    public class Everything
    {
        public Everything(string server, string apiKey)
        {
            // The requests run one after another and each blocks with Reader's 2-second timeout,
            // so one slow server delays the whole snapshot.
            Connection = Reader<Connection.Result>.Read(server, apiKey);
            Files = Reader<Files.Result>.Read(server, apiKey);
            Job = Reader<Job.Result>.Read(server, apiKey);
            Logs = Reader<Logs.Result>.Read(server, apiKey);
            Printer = Reader<Printer.Result>.Read(server, apiKey);
            Settings = Reader<Settings.Result>.Read(server, apiKey);
            TimeLapse = Reader<TimeLapse.Result>.Read(server, apiKey);
            Users = Reader<Users.Result>.Read(server, apiKey);
            Version = Reader<Version.Result>.Read(server, apiKey);

        }

        public Connection.Result Connection { get; private set; }

        public Files.Result Files { get; private set; }

        public Job.Result Job { get; private set; }

        public Logs.Result Logs { get; private set; }

        public Printer.Result Printer { get; private set; }

        public Settings.Result Settings { get; private set; }

        public TimeLapse.Result TimeLapse { get; private set; }

        public Users.Result Users { get; private set; }

        public Version.Result Version { get; private set; }
    }
}
