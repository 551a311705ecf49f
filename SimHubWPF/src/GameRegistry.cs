/*
 * Registers the supported games as SupportedGameManager entries in the shared Configuration.Games
 * collection, all inside one startup method. Each entry pairs a code, a display name and a lazy
 * reader-type factory with launch settings, default UDP ports and, for some titles, a process
 * check that tells one game's executable apart from another's. Some entries get extra
 * SupportedGameManagerGameReader objects in their Readers collection before they are added, so one
 * game can offer several telemetry sources. A few install paths are read from the Steam library or
 * from the legacy disk searches while the list is built, and the process-check lambdas resolve a
 * running process's executable through GetMainModuleFilepath. Three nested discovery classes
 * supply the fields for three more entries through IGameManagerDiscovery, and the whole collection
 * is sorted by display name at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using ACSharedMemory;
using LorvoTro;
using LorvoTro.WRC23;
using GamePipeLib.Model.Steam;
using GameReaderCommon;
using GameReaderCommon.Launcher;
using GRallyReader;
using GSIReader.Condor;
using GSIReader.CSGO;
using GSIReader.Drift21;
using GSIReader.Dota2;
using GSIReader.EliteDangerous;
using GSIReader.EpicRollerCoasters;
using GSIReader.eXpanSIM;
using GSIReader.FarmingSimulator;
using GSIReader.Fernbus;
using GSIReader.FlightSimulator;
using GSIReader.ForzaMotorsport7;
using GSIReader.Furidashi;
using GSIReader.HydroSim;
using GSIReader.IL2;
using GSIReader.KartCraft.KartKraft;
using GSIReader.NascarHeat;
using GSIReader.NR2003;
using GSIReader.ProjectMotorRacing;
using GSIReader.WRC;
using GSIReader.Wreckfest2;
using GTReader;
using LFSReader;
using NoLimits2Reader;
using PCarsSharedMemory;
using PCarsSharedMemory.AMS2;
using PCarsSharedMemory.PC2;
using PCarsSharedMemory.PC2UDP;
using PibosoReader.Models.GPBikes;
using PibosoReader.Models.KRP;
using PibosoReader.Models.MXBikes;
using R3EReader;
using RfactorReader;
using RenbeLia;
using SimHub.Plugins;
using WarThunder;
using TaltaZa;
using TaltaZa.Extensions;
using XPlaneReader;
using ETS2Reader;

namespace SimHubWPF
{
    /// <summary>
    /// Builds the static list of supported games that the rest of the app reads from
    /// Configuration.Games. It only adds entries; it never removes or de-duplicates them.
    /// </summary>
    internal class GameRegistry
    {
        /// <summary>
        /// Call once at startup. A second call would add every game again. Some entries probe the
        /// disk and the Steam library while being built, so install paths are fixed at the time of
        /// the call.
        /// </summary>
        internal static void LoadReaders()
        {
            // The unnamed 93.75 fills the positional parameter that follows steamId. ACC below
            // passes the same value.
            Configuration.Games.Add(new SupportedGameManager(code: "AssettoCorsa", name: "Assetto Corsa", readerType: () => typeof(ACSharedMemory.ACManager), helpPath: "_Addons\\GamePlugins\\AssettoCorsa", defaultUdpPort: 0, defaultUdpForwardPort: 0, steamId: "244210", 93.75));
			// Receive port 33001 and forward port 33002 sit one apart, the same pattern that most
			// of the UDP pairs in this list follow. The reader type is resolved only when the
			// factory lambda is invoked, not while the list is built.
			Configuration.Games.Add(new SupportedGameManager(code: "KayakVR", name: "Kayak VR Mirage", readerType: () => typeof(GSIReader.KayakVR.KayakVRManager), helpPath: "_Addons\\GamePlugins\\KayakVRMirage", defaultUdpPort: 33001, defaultUdpForwardPort: 33002, steamId: "1683340", otherComments: "Basic telemetry, motion and wind support only"));
			// Passes no helpPath and no UDP ports, so those parameters take whatever defaults the
			// constructor declares. Its reader type comes from the same ACSharedMemory namespace
			// as the AssettoCorsa, AssettoCorsaEVO and ACC readers.
			Configuration.Games.Add(new SupportedGameManager(code: "AssettoCorsaRally", name: "Assetto Corsa Rally", readerType: () => typeof(ACSharedMemory.ACRManager), steamId: "3917090", otherComments: "Early Access | Basic dash, motion and haptics support / no timing or map support" ) );
            // Every argument is named, so helpPath can be left out while the ports and the Steam
            // settings are still set. Named arguments may come in any order as long as no
            // positional argument follows them. Receive is 7576 and forward is 7577.
            Configuration.Games.Add(new SupportedGameManager(code: "ProjectMotorRacing", name: "Project Motor Racing", readerType: () => typeof(GSIReader.ProjectMotorRacing.ProjectMotorRacingManager), defaultUdpPort: 7576, defaultUdpForwardPort: 7577, steamId: "299970", 
			    forceSteamStartup: true, otherComments: "Telemetry format may change with game updates. SimHub updates could be needed."));
			// gameFamily is passed explicitly here, so this entry is grouped with the flight
			// entries further down. No UDP ports are given, which leaves both at the constructor's
			// defaults.
			Configuration.Games.Add(new SupportedGameManager(code: "EliteDangerous", name: "Elite Dangerous Odyssey", readerType: () => typeof(GSIReader.EliteDangerous.EliteDangerousManager), steamId: "359320", forceSteamStartup: true, 
			    otherComments: "Only basic motion support. A huge thank you goes to Brennik, who constantly provides the updated pointer files required after each Elite Dangerous patch. Due to the weak nature of direct memory reading, this game support will be broken after each game update. Please read setup instructions for more details",
			    gameFamily: GameFamily.Flight));
            // {steamid} in each launch URL is replaced with the entry's Steam id. The keys
            // "default", "vr" and "othervr" name the options that are offered.
            Configuration.Games.Add(new SupportedGameManager(code: "AssettoCorsaEVO", name: "Assetto Corsa EVO", readerType: () => typeof(ACSharedMemory.ACEVOManager), steamId: "3058630", forceSteamStartup: true, 
				startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")},
				}, otherComments: "Early Access | Dash, motion and haptics support / no map or opponents support" ));
            // checkUDPConflicts is false here and on the spectator reader because both default to
            // port 9000. With the check on, the shared port would be reported as a conflict.
            Configuration.Games.Add(new SupportedGameManager(code: "AssettoCorsaCompetizione", name: "Assetto Corsa Competizione", readerType: () => typeof(ACSharedMemory.ACCManager), helpPath: "_Addons\\GamePlugins\\ACC", defaultUdpPort: 9000, defaultUdpForwardPort: 0, steamId: "805550", 93.75, 
				startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")},
				},
				checkUDPConflicts: false) { 
					// Extra readers go into the Readers collection initializer, so they exist
					// before the game is added to the list.
					Readers = { new SupportedGameManagerGameReader(){ SubCode="AssettoCorsaCompetizioneSpectator", ReaderName="Spectator",
                    TypeFactory=()  => typeof(ACCSpectatorManager),
                    HelpPath="_Addons\\GamePlugins\\ACC",
                    DefaultUdpPort=9000,
                    CheckUDPConflicts = false}
            } });
            // GetGame gives null when the game is not in the Steam library. The exe path is then
            // left null instead of being built from a missing folder.
            GamePipeLib.Model.Steam.ILocalSteamApplication trainSimulator = SteamRoot.Instance.GetGame("24010");
            // Path.Combine inserts the directory separator, so a GameDir of D:\Steam\app gives
            // D:\Steam\app\RailWorks64.exe. The conditional runs before Path.Combine, which would
            // throw ArgumentNullException if it were handed a null directory.
            Configuration.Games.Add(new SupportedGameManager(code: "TrainSimulator", name: "Train Simulator 21 (x64)", readerType: () => typeof(GSIReader.TrainSimulator.TrainSimulatorManager), steamId: "24010",
                additionalAppExePath: trainSimulator != null ? Path.Combine(trainSimulator.GameDir, "RailWorks64.exe") : null));
            // Its launch dictionary uses the same three keys as the ACC, EVO and PCars entries. A
            // dictionary collection initializer calls Add for each pair, so a repeated key would
            // throw ArgumentException while this method runs.
            Configuration.Games.Add(new SupportedGameManager(code: "Automobilista2", name: "Automobilista 2", readerType: () => typeof(Automobilista2Manager), helpPath: "_Addons\\GamePlugins\\Automobilista2", steamId: "1066890",
				startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")},
				}) {
                    // A collection initializer written without new calls Add on the Readers
                    // collection the constructor already created. The UDP reader is therefore
                    // appended after whatever the constructor put there, not put in its place.
                    Readers = {
                        new SupportedGameManagerGameReader(){ SubCode="Automobilista2UDP", ReaderName="UDP (experimental)",
                        TypeFactory=()  => typeof(Automobilista2UDPPManager),
                        HelpPath="_Addons\\GamePlugins\\Automobilista2UDP",
                        DefaultUdpPort=5606,
                        DefaultUdpForwardPort=5607}
                    }
            });
            // The primary reader receives on 5606 and forwards to 5607. The PCars2 and PCars3
            // entries give this same pair only to their UDP sub-readers, while their primary
            // readers pass 0 for both ports.
            Configuration.Games.Add(new SupportedGameManager(code: "PCars", name: "Project Cars", readerType: () => typeof(PCarsManager), helpPath: "_Addons\\GamePlugins\\ProjectCars", defaultUdpPort: 5606, defaultUdpForwardPort: 5607,
			    steamId: "234630", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")},
				}));
            // The primary reader passes 0 for both ports and labels itself through comments. The
            // UDP option is the extra reader below, which carries its own pair, 5606 and 5607.
            Configuration.Games.Add(new SupportedGameManager(code: "PCars2", name: "Project Cars 2",
                readerType: () => typeof(PCars2Manager),
                helpPath: "_Addons\\GamePlugins\\ProjectCars2",
                defaultUdpPort: 0,
                defaultUdpForwardPort: 0,
                steamId: "378860",
                startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")}
				},
                comments: "Shared Memory" ) {
                    // The sub-reader sets DefaultUdpPort and DefaultUdpForwardPort on itself
                    // instead of inheriting the game's zeros, because the ports are held per
                    // reader object. SubCode PCars2UDP differs both from the game code and from
                    // the PCars3UDP sub code.
                    Readers = { new SupportedGameManagerGameReader(){ SubCode="PCars2UDP", ReaderName="UDP (experimental)",
                    TypeFactory=()  => typeof(PCars2UDPManager),
                    HelpPath="_Addons\\GamePlugins\\ProjectCars2UDP",
                    DefaultUdpPort=5606,
                    DefaultUdpForwardPort=5607}
            } });
            // Same shape as PCars2: a shared-memory primary with zero ports and three launch
            // options, and a UDP sub-reader added in the initializer. Only the reader types, the
            // help folders and the Steam id differ.
            Configuration.Games.Add(new SupportedGameManager(code: "PCars3", name: "Project Cars 3",
                readerType: () => typeof(PCars3Manager),
                helpPath: "_Addons\\GamePlugins\\ProjectCars3",
                defaultUdpPort: 0, defaultUdpForwardPort: 0,
                steamId: "958400",
                startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")}
				},
                comments: "Shared Memory" ) {
                    // Mirrors the PCars2 sub-reader. It uses the same 5606/5607 pair but has its
                    // own SubCode, reader type and help folder, so the two entries stay apart even
                    // though their default ports are identical.
                    Readers = { new SupportedGameManagerGameReader(){ SubCode="PCars3UDP", ReaderName="UDP (experimental)",
                    TypeFactory=()  => typeof(PCars3UDPManager),
                    HelpPath="_Addons\\GamePlugins\\ProjectCars3UDP",
                    DefaultUdpPort=5606,
                    DefaultUdpForwardPort=5607}
            } });
            // IRacing has no Steam id, so both start options are plain targets. The Beta UI path
            // is looked up once, here, while the list is being built.
            Configuration.Games.Add(new SupportedGameManager(code: "IRacing", name: "IRacing", readerType: () => typeof(IRacingReader.IRacingManager),
				startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("IRacing Member Website", "http://members.iracing.com")},
                    {"Beta UI", new SteamStartupOption("Beta UI", GameSearchHelpersLegacy.GetIracingBetaUIPath())}
				}));
            // The Codemasters titles below all default to receive port 20777 and forward port
            // 20778, so their default settings are identical.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersDirt2", name: "Codemasters Dirt 2", readerType: () => typeof(CodemastersDirt2Manager), helpPath: "_Addons\\GamePlugins\\CodemastersDirt3", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "12840"));
            // CodemastersDirt2, CodemastersDirt3 and CodemastersDirtShowdown all point at the
            // CodemastersDirt3 help folder even though each has its own reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersDirt3", name: "Codemasters Dirt 3", readerType: () => typeof(CodemastersDirt3Manager), helpPath: "_Addons\\GamePlugins\\CodemastersDirt3", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "321040"));
            // Shares the CodemastersDirt3 help folder with the two entries above. None of these
            // three passes startupOptions.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersDirtShowdown", name: "Codemasters Dirt Showdown", readerType: () => typeof(CodemastersDirtShowdownManager), helpPath: "_Addons\\GamePlugins\\CodemastersDirt3", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "201700"));
            // From here the rally entries switch to the shared CodeMasters help folder, the same
            // folder used by the older F1 entries and the Grid entries further down.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersDirt4", name: "Codemasters Dirt 4", readerType: () => typeof(CodemastersDirt4Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "421020"));
            // Uses the same help folder and port pair as CodemastersDirt4, with its own reader
            // type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersDirtRally", name: "Codemasters Dirt Rally", readerType: () => typeof(CodemastersDirtRallyManager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "310560"));
            // The only entry in this rally group that passes startupOptions. The others leave that
            // parameter at its default.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersDirtRally2", name: "Codemasters Dirt Rally 2.0", readerType: () => typeof(CodemastersDirtRally2Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "690790", 
				startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")}
				}
				));
            // Receives on 22888 and forwards to 22889, not the 20777 pair used by the entries
            // around it. TDUSC on the next line uses the same pair.
            Configuration.Games.Add(new SupportedGameManager(code: "WRCGenerations", name: "WRC Generations", readerType: () => typeof(WRCGenerationsManager), helpPath: "_Addons\\GamePlugins\\WRCGenerations", defaultUdpPort: 22888, defaultUdpForwardPort: 22889, steamId: "1953520"));
            // Shares the 22888/22889 pair with WRCGenerations but has its own reader type, help
            // folder and Steam id. Two readers with the same default port can clash only if both
            // are set to listen at the same time.
            Configuration.Games.Add(new SupportedGameManager(code: "TDUSC", name: "Test Drive Unlimited Solar Crown", readerType: () => typeof(TDUSCManager), helpPath: "_Addons\\GamePlugins\\TDUSC", defaultUdpPort: 22888, defaultUdpForwardPort: 22889, steamId: "1249970"));
            // The F1 entries from F12017 to F12025 each name their own help folder. F12016 and the
            // older ones fall back to the shared CodeMasters folder.
            Configuration.Games.Add(new SupportedGameManager(code: "F12019", name: "Codemasters F1 2019", readerType: () => typeof(CodemastersF12019Manager), helpPath: "_Addons\\GamePlugins\\F12019", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "928600"));
            // Same 20777/20778 pair as every other F1 entry. Only the reader type, the help folder
            // and the Steam id change.
            Configuration.Games.Add(new SupportedGameManager(code: "F12021", name: "Codemasters F1 2021", readerType: () => typeof(CodemastersF12021Manager), helpPath: "_Addons\\GamePlugins\\F12021", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "1134570"));
            // Two launch options only: this dictionary has no othervr key, unlike the three-option
            // entries above.
            Configuration.Games.Add(new SupportedGameManager(code: "F12022", name: "Codemasters F1 22", readerType: () => typeof(CodemastersF12022Manager), helpPath: "_Addons\\GamePlugins\\F122", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "1692250", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				}));
            // Adds epicLauncherStartupUrl next to the two Steam launch options. The string is
            // passed to the constructor as given.
            Configuration.Games.Add(new SupportedGameManager(code: "F12023", name: "Codemasters F1 23", readerType: () => typeof(CodemastersF12023Manager), helpPath: "_Addons\\GamePlugins\\F123", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "2108330", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				}, epicLauncherStartupUrl: "com.epicgames.launcher://apps/b7773a08a6fa41e3a0fbc4c1e51c95a4%3A637e1a7905964c99bcb596e969dd93e7%3Aeridanus?action=launch"));
            // Same layout as F12023: two Steam launch options plus an epicLauncherStartupUrl, with
            // its own reader type and help folder.
            Configuration.Games.Add(new SupportedGameManager(code: "F12024", name: "Codemasters F1 24", readerType: () => typeof(CodemastersF12024Manager), helpPath: "_Addons\\GamePlugins\\F124", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "2488620", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				}, epicLauncherStartupUrl: "com.epicgames.launcher://apps/edffc5fcc62140a7afd239d9e65df463%3A60bb20d2393a4efc8ed77f4803beaa64%3ABirnbrot?action=launch") );
            // The unnamed 20777, 20778 and "3059520" fill the positional slots after helpPath.
            // These are the default UDP port, the forward port and the Steam id, in the same order
            // as the named calls around it. Named arguments may only sit before positional ones
            // while they are in their own position.
            SupportedGameManager gameF12025 = new SupportedGameManager(code: "F12025", name: "Codemasters F1 25 (2026 Season pack)", readerType: () => typeof(CodemastersF12026Manager), helpPath: "_Addons\\GamePlugins\\F125_2026", 20777, 20778, "3059520", 
				startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				}, epicLauncherStartupUrl: "com.epicgames.launcher://apps/951a2095adea41729a180cb3bcba5dc1%3Af74e6a3fbd0744ab82a3767f09998905%3ADhaulagiri?action=launch") { LogoOverride = "3059520_SeasonPack" };
            // This relies on the constructor having already put the primary reader built from its
            // own arguments into Readers. If Readers were empty, seasonPackReader would be null
            // and the next line would throw.
            SupportedGameManagerGameReader seasonPackReader = gameF12025.Readers.FirstOrDefault();
            // The primary reader is given a new sub code so that the legacy reader below can take
            // "F12025", which matches the game code.
            seasonPackReader.SubCode = "F12026SeasonPack";
            // ReaderName is the label shown for this reader. It is changed only after the entry is
            // built, so the constructor's own naming applies until this point.
            seasonPackReader.ReaderName = "F1 25, 2026 Season Pack update and later";
            // ForceSubcode on the new reader together with IgnoreSubCode on the legacy one sets
            // how the two readers of this one game are told apart.
            seasonPackReader.ForceSubcode = true;
            // The legacy reader uses the same default ports, 20777 and 20778, as the season pack
            // reader. The game can only feed one of them at a time.
            gameF12025.Readers.Add(new SupportedGameManagerGameReader()
            {
                ReaderName="Legacy F1 2025 Telemetry format",
                TypeFactory=() => typeof(CodemastersF12025Manager),
                HelpPath="_Addons\\GamePlugins\\F125",
                SubCode="F12025",
                IgnoreSubCode=true,
                DefaultUdpPort=20777,
                DefaultUdpForwardPort=20778
            });
            // Added only after Readers holds both the renamed season-pack reader and the legacy
            // reader, so the entry goes into the list already in its final two-reader form.
            Configuration.Games.Add(gameF12025);
			// Uses its own F12020 help folder and the shared 20777/20778 pair, like F12019 and
			// F12021.
			Configuration.Games.Add(new SupportedGameManager(code: "F12020", name: "Codemasters F1 2020", readerType: () => typeof(CodemastersF12020Manager), helpPath: "_Addons\\GamePlugins\\F12020", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "1080110"));
            // Own F12018 help folder. It is the second-to-last F1 entry with a help folder of its
            // own.
            Configuration.Games.Add(new SupportedGameManager(code: "F12018", name: "Codemasters F1 2018", readerType: () => typeof(CodemastersF12018Manager), helpPath: "_Addons\\GamePlugins\\F12018", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "737800"));
            // The last F1 entry with a help folder of its own. Everything from F12016 down uses
            // CodeMasters.
            Configuration.Games.Add(new SupportedGameManager(code: "F12017", name: "Codemasters F1 2017", readerType: () => typeof(CodemastersF12017Manager), helpPath: "_Addons\\GamePlugins\\F12017", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "515220"));
            // F12016 through F12012 differ only in reader type and Steam id. Help folder and ports
            // are identical across all five.
            Configuration.Games.Add(new SupportedGameManager(code: "F12016", name: "Codemasters F1 2016", readerType: () => typeof(CodemastersF12016Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "391040"));
            Configuration.Games.Add(new SupportedGameManager(code: "F12015", name: "Codemasters F1 2015", readerType: () => typeof(CodemastersF12015Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "286570"));
            Configuration.Games.Add(new SupportedGameManager(code: "F12014", name: "Codemasters F1 2014", readerType: () => typeof(CodemastersF12014Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "226580"));
            Configuration.Games.Add(new SupportedGameManager(code: "F12013", name: "Codemasters F1 2013", readerType: () => typeof(CodemastersF12013Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "223670"));
            Configuration.Games.Add(new SupportedGameManager(code: "F12012", name: "Codemasters F1 2012", readerType: () => typeof(CodemastersF12012Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "208500"));
            // The Grid entries use the same 20777/20778 pair and CodeMasters help folder as the
            // older F1 entries.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersGrid2", name: "Codemasters Grid 2", readerType: () => typeof(CodemastersGrid2Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "44350"));
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersGridAutosport", name: "Codemasters Grid Autosport", readerType: () => typeof(CodemastersGridAutosportManager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "255220"));
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersGrid2019", name: "Codemasters Grid (2019)", readerType: () => typeof(CodemastersGrid2019Manager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "703860"));
            // The only Grid entry that passes epicLauncherStartupUrl. The other three give just a
            // Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "CodemastersGridLegends", name: "Codemasters Grid Legends", readerType: () => typeof(CodemastersGridLegendsManager), helpPath: "_Addons\\GamePlugins\\CodeMasters", defaultUdpPort: 20777, defaultUdpForwardPort: 20778, steamId: "1307710", epicLauncherStartupUrl: "com.epicgames.launcher://apps/4dbce3b6359541ae90e4fcb14c9d2164%3A0491780966f54b2ea0e86de918a5ed04%3Aliszt?action=launch"));
            // Passes gameFeatures: GameFeatures.DashOnly together with GameFamily.Flight. Entries
            // that omit gameFeatures take the constructor's default instead.
            Configuration.Games.Add(new SupportedGameManager(code: "FlightSimulator2020", name: "Microsoft Flight Simulator 2020", readerType: () => typeof(FlightSimulatorManager), steamId: "1250410", gameFeatures: GameFeatures.DashOnly, gameFamily: GameFamily.Flight));
            // Has its own reader type, FlightSimulatorManager24, but the same features and family
            // as the FlightSimulator2020 entry. Neither passes UDP ports or a help folder.
            Configuration.Games.Add(new SupportedGameManager(code: "FlightSimulator2024", name: "Microsoft Flight Simulator 24", readerType: () => typeof(FlightSimulatorManager24), steamId: "2537590", gameFeatures: GameFeatures.DashOnly, gameFamily: GameFamily.Flight));
            // The Steam install folder wins. The legacy search is used only when Steam does not
            // know the game. The result may still be null or blank, which the IsNullOrWhiteSpace
            // check below covers.
            string il2SteamPath = SteamRoot.Instance.GetGame("307960")?.GameDir ?? GameSearchHelpersLegacy.GetIL2GamePath();
            // The verification folder makes a process count as IL-2 only when it runs from this
            // folder. For this game the UDP port and the forward port have different bases: 24321
            // and 4321.
            Configuration.Games.Add(new SupportedGameManager(code: "IL2", name: "IL-2 Sturmovik", readerType: () => typeof(IL2Manager), helpPath: "_Addons\\GamePlugins\\IL2", defaultUdpPort: 24321, defaultUdpForwardPort: 4321, steamId: "307960", verificationProcessFolderName: il2SteamPath, additionalAppExePath: !string.IsNullOrWhiteSpace(il2SteamPath) ? Path.Combine(il2SteamPath, "bin\\game\\Il-2.exe") : null, gameFeatures: GameFeatures.DashOnly, gameFamily: GameFamily.Flight));
            // Receives on 26987 and passes 0 as the forward port. helpPath is written out as null,
            // as it is on the Trackmania and NASCAR entries further down.
            Configuration.Games.Add(new SupportedGameManager(
                code: "DCS",
                name: "DCS World",
                readerType: () => typeof(DCSManager),
				helpPath: null,
				defaultUdpPort: 26987,
                defaultUdpForwardPort:0,
                steamId: "223750",
                gameFeatures: GameFeatures.DashOnly,
                gameFamily: GameFamily.Flight,
                additionalVerificationProcessCheck:(p) => {
                    // Any failure, such as a process that has already exited or whose path cannot
                    // be read, is caught and treated as "not this game". Detection never throws.
                    try
                    {
                        // DCS counts as found only when Flight.dll sits beside the main
                        // executable. A null path skips the file test and returns false.
                        string pfad = GetMainModuleFilepath(p.Id);
                        // Path.GetDirectoryName drops the file name, so for a main module ending
                        // in \bin\app.exe the test looks for \bin\Flight.dll. File.Exists returns
                        // false rather than throwing when the file is absent.
                        if(pfad != null)
                            if(File.Exists(Path.Combine(Path.GetDirectoryName(pfad), "Flight.dll")))
                                return true;
                    }
                    catch
                    {
                    }
                    // Reached when the path is null, when Flight.dll is absent, or after an
                    // exception was caught above.
                    return false;
                }));
            // A null path leaves both the verification folder and the exe path null, instead of
            // combining with null.
            string condor3Path = GameSearchHelpersLegacy.GetCondor3GamePath();
            // The Condor3 and Condor2 entries share ports 55279 and 55278, with the forward port
            // below the receive port, and both launch condor.exe. The version test in each lambda
            // is what decides which entry a running process belongs to.
            Configuration.Games.Add(new SupportedGameManager(code: "Condor3", name: "Condor 3", readerType: () => typeof(Condor3Manager), helpPath: "_Addons\\GamePlugins\\Condor3",
                defaultUdpPort: 55279, defaultUdpForwardPort: 55278, verificationProcessFolderName: condor3Path, additionalAppExePath: condor3Path != null ? Path.Combine(condor3Path, "condor.exe") : null, gameFeatures: GameFeatures.DashOnly, gameFamily: GameFamily.Flight, additionalVerificationProcessCheck: (p) => {
                    // Worked split: a main module with product version 3.x gives ProductMajorPart
                    // 3, so this check returns true and the Condor2 check (<= 2) returns false.
                    // Version 2.x does the reverse, so one process matches at most one of the two
                    // entries.
                    try
                    {
                        // When the path is null or unreadable, GetVersionInfo throws. The catch
                        // below turns that into false.
                        return FileVersionInfo.GetVersionInfo(GetMainModuleFilepath(p.Id)).ProductMajorPart >= 3;
                    }
                    catch { }
                    // Reached only after an exception. A version below 3 returns false from the
                    // return statement above and never gets here.
                    return false;                    
                }));
            // Found by its own legacy search, separate from condor3Path. Either result may be
            // null, and each entry guards its own path.
            string condor2Path = GameSearchHelpersLegacy.GetCondor2GamePath();
            // Like Condor3, the exe path is combined only when condor2Path is not null. The
            // verification folder is passed as found, null included.
            Configuration.Games.Add(new SupportedGameManager(code: "Condor2", name: "Condor 2", readerType: () => typeof(Condor2Manager), helpPath: "_Addons\\GamePlugins\\Condor2",
                defaultUdpPort: 55279, defaultUdpForwardPort: 55278, verificationProcessFolderName: condor2Path, additionalAppExePath: condor2Path != null ? Path.Combine(condor2Path, "condor.exe") : null, gameFeatures: GameFeatures.DashOnly, gameFamily: GameFamily.Flight, additionalVerificationProcessCheck: (p) => {
                    // FileVersionInfo reports ProductMajorPart as 0 when the file carries no
                    // version resource, so such an executable passes this <= 2 test and fails the
                    // Condor3 one.
                    try
                    {
                        // Same failure path as Condor 3: any exception means the process is not
                        // Condor 2.
                        return FileVersionInfo.GetVersionInfo(GetMainModuleFilepath(p.Id)).ProductMajorPart <= 2;
                    }
                    catch { }
                    // GetVersionInfo throws for a missing file, so that case ends here as false
                    // instead of being read as version 0.
                    return false;
                }));
            // {udpport} in the start arguments is replaced with the chosen port.
            // askForUdpPortOnStart lets the user pick that port before launch.
            Configuration.Games.Add(new SupportedGameManager(code: "EpicRollerCoasters", "Epic Roller Coasters", readerType: () => typeof(EpicRollerCoastersManager), helpPath: "_Addons\\GamePlugins\\EpicRollerCoasters", defaultUdpPort: 7701, defaultUdpForwardPort: 7702, steamId: "787790", forceSteamStartup: false, additionalUdpStartArgs: " -telemetry network -port {udpport}", askForUdpPortOnStart: true));
			// ETS2 and ATS share the EuroTruckSimulator2 help folder and use the V2 reader types
			// from ETS2Reader. Neither sets UDP ports.
			Configuration.Games.Add(new SupportedGameManager(code: "ETS2", name: "Euro Truck Simulator 2", readerType: () => typeof(ETS2Reader.ETS2ManagerV2), helpPath: "_Addons\\GamePlugins\\EuroTruckSimulator2", steamId: "227300"));
            // Differs from the ETS2 entry only in code, name, reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "ATS", name: "American Truck Simulator", readerType: () => typeof(ETS2Reader.ATSManagerV2), helpPath: "_Addons\\GamePlugins\\EuroTruckSimulator2", steamId: "270880"));
            // Only code, name, reader type and steamId are given. Every other setting is the
            // constructor's default.
            Configuration.Games.Add(new SupportedGameManager(code: "RRRE", name: "RaceRoom Racing Experience", readerType: () => typeof(RREManager), steamId: "211500"));
            // This entry and the next three share the RFactor1 help folder, each with its own
            // reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "RFactor1", name: "RFactor", readerType: () => typeof(RFManager), helpPath: "_Addons\\GamePlugins\\RFactor1", steamId: "339790"));
            // Same help folder as RFactor1, with its own reader type.
            Configuration.Games.Add(new SupportedGameManager(code: "StockCarExtreme", name: "Stock Car Extreme", readerType: () => typeof(StockCarExtremeManager), helpPath: "_Addons\\GamePlugins\\RFactor1", steamId: "273840"));
            // Same RFactor1 help folder, with a separate reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "CopaPetrobrasDeMarcas", name: "Copa Petrobras de Marcas", readerType: () => typeof(CopaPetrobrasDeMarcasManager), helpPath: "_Addons\\GamePlugins\\RFactor1", steamId: "359800"));
            // Last of the four entries that use the RFactor1 help folder.
            Configuration.Games.Add(new SupportedGameManager(code: "FormulaTruck2013", name: "Formula Truck 2013", readerType: () => typeof(FormulaTruck2013Manager), helpPath: "_Addons\\GamePlugins\\RFactor1", steamId: "273750"));
            // LMU shares the RFactor 2 help folder but has no spectator reader.
            SupportedGameManager gameLMU = new SupportedGameManager(code: "LMU", name: "Le Mans Ultimate", readerType: () => typeof(LMUManager), helpPath: "_Addons\\GamePlugins\\RFactor2", steamId: "2399420", forceSteamStartup: true);
            // No extra readers are added to gameLMU, so it is added directly after construction.
            Configuration.Games.Add(gameLMU);
            // Has two launch options, Default and Steam VR. The comments text travels with the
            // primary reader, while the spectator option is added as a second reader below.
            SupportedGameManager gameRF2 = new SupportedGameManager(code: "RFactor2", name: "RFactor 2", readerType: () => typeof(RF2Manager), helpPath: "_Addons\\GamePlugins\\RFactor2", steamId: "365960", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				},
                comments: "No spectator");
            // The spectator reader is added to RFactor 2 before the game goes into the list. It
            // declares no UDP ports.
            gameRF2.Readers.Add(new SupportedGameManagerGameReader()
            {
                SubCode = "RFactor2Spectator",
                ReaderName = "Spectator",
                TypeFactory = () => typeof(RF2SpectatorManager),
                HelpPath = "_Addons\\GamePlugins\\RFactor2"
            });
            // Added only after the spectator reader, so the entry enters the list with both
            // readers present.
            Configuration.Games.Add(gameRF2);
            // Own help folder and Steam id, with no UDP ports or launch options.
            Configuration.Games.Add(new SupportedGameManager(code: "Automobilista", name: "Automobilista", readerType: () => typeof(AutomobilistaManager), helpPath: "_Addons\\GamePlugins\\Automobilista", steamId: "431600"));

            // RBR has no Steam id. Its exe path comes from the legacy disk search and may be null.
            SupportedGameManager gameRBR = new SupportedGameManager(code: "RBR", name: "Richard Burns Rally (SSE v1.02)", readerType: () => typeof(RBRManager), additionalAppExePath: GameSearchHelpersLegacy.GetRBRPath());
            // The NGP reader listens on 6776 and forwards to 6777, while the primary RBR reader
            // declares no port.
            gameRBR.Readers.Add(new SupportedGameManagerGameReader() { SubCode = "RBRNGP", ReaderName = "NGP UDP telemetry", TypeFactory = () => typeof(RBRNGPManager), DefaultUdpPort=6776, DefaultUdpForwardPort=6777, HelpPath="_Addons\\GamePlugins\\RBRNGP" });
            // Added after the NGP reader, so the entry offers both the primary reader and the UDP
            // reader.
            Configuration.Games.Add(gameRBR);

            // A minimal entry: only code, name, reader type and steamId.
            Configuration.Games.Add(new SupportedGameManager(code: "GRally", name: "GRally", readerType: () => typeof(GRallyManager), steamId: "605760"));
            // The revision in the display name and the one in otherComments are separate strings
            // and have to be changed together by hand if the supported revision changes.
            Configuration.Games.Add(new SupportedGameManager(code: "Drift21", name: "Drift21 (rev 22438)", readerType: () => typeof(Drift21Manager), steamId: "520950", otherComments: "WARNING : Experimental support exclusively compatible with Drift21 steam rev 22438 (22 June 2023)"));
            // No steamId is passed. It shares the WRC78910 help folder and the otherComments text
            // with the WRC10 entry.
            Configuration.Games.Add(new SupportedGameManager(code: "WRCX", name: "WRC 7/8/9 FIA World Rally Championship", readerType: () => typeof(WRCManager), helpPath: "_Addons\\GamePlugins\\WRC78910", otherComments: "WARNING : Extremely basic support (speed, gear, rpm), Overall good shakers support (suspension, slip, gear, lock)"));
            // The second argument is positional and follows the named code. C# accepts it because
            // code is in its own position, the same rule the F12025 call relies on. Only a receive
            // port, 29888, is given, so the forward port takes the constructor default.
            Configuration.Games.Add(new SupportedGameManager(code: "EAWRC23", "EA WRC", readerType: () => typeof(CodemastersWRC23Manager),
                    helpPath: "_Addons\\GamePlugins\\EAWRC23\\",
                defaultUdpPort: 29888,
                steamId: "1849250", 
                epicLauncherStartupUrl: "com.epicgames.launcher://apps/50b6612049324d0faf8642014139b082%3Add14c71ad4df44849044fc66232f492d%3Apluteum?action=launch" ));
            // Also mixes a named code with a positional name. It passes no UDP ports and shares
            // its help folder with WRCX.
            Configuration.Games.Add(new SupportedGameManager(code: "WRC10", "WRC 10 FIA World Rally Championship", readerType: () => typeof(WRC10Manager),
                helpPath: "_Addons\\GamePlugins\\WRC78910", 
                steamId: "1462810", 
				otherComments: "WARNING : Extremely basic support (speed, gear, rpm), Overall good shakers support (suspension, slip, gear, lock)",
				epicLauncherStartupUrl: "com.epicgames.launcher://apps/d4d0270b8219470ebfc720c18767aef9%3A9d5f7075a6b0415baf6d665d92f6f326%3Ade78d876e9044fe6ad069720cc035c95?action=launch"));
            // The legacy search result goes in unchanged, with no Path.Combine, so a null result
            // needs no guard here. Receive is 63392 and forward is 63393.
            Configuration.Games.Add(new SupportedGameManager(code: "LFS", name: "Live For Speed", readerType: () => typeof(LFSManager), helpPath: "_Addons\\GamePlugins\\LFS", defaultUdpPort: 63392, defaultUdpForwardPort: 63393, additionalAppExePath: GameSearchHelpersLegacy.GetLFSPath()));
            // The Outgauge reader uses 63392 and 63393, the same defaults as Live For Speed. The
            // primary reader uses 9999 and 10000.
            SupportedGameManager beamngSimuDrivePlugin = new SupportedGameManager("BeamNgDrive", "BeamNG Drive", () => typeof(BeamNgManagerExtra), helpPath: "_Addons\\GamePlugins\\BeamNgExtra", defaultUdpPort: 9999, defaultUdpForwardPort: 10000, steamId: "284160",
                 configurationInformation: "Warning : some mods such as BeamMP forcefully disable any other mods including ther SimHub telemetry mod, if you are in this situation you can use the Outgauge + motionsim mode.",
                 comments: "SH Telemetry mod");
            // The Outgauge reader points at the BeamNg help folder, while the primary reader uses
            // BeamNgExtra.
            beamngSimuDrivePlugin.Readers.Add(new SupportedGameManagerGameReader() { SubCode = "BeamNgOutgauge", ReaderName = "Outgauge + motionSim", TypeFactory = () => typeof(BeamNgManager), DefaultUdpPort = 63392, DefaultUdpForwardPort = 63393, HelpPath = "_Addons\\GamePlugins\\BeamNg" });
            // Added after the Outgauge reader, so both readers are present when the entry joins
            // the list.
            Configuration.Games.Add(beamngSimuDrivePlugin);
            // Only code, name, reader type and Steam id are set.
            Configuration.Games.Add(new SupportedGameManager(code: "SIMBINRACE07", name: "RenbeLia Race 07", readerType: () => typeof(RENBELIARace07Manager), steamId: "8600"));
            // volvoPath is used twice below: as the folder for process verification and as the
            // base of the exe path.
            string volvoPath = GameSearchHelpersLegacy.GetVolvoTheGamePath();
            // Volvo The Game is recognised by Volvo_Info.dll beside the running executable. Any
            // failure returns false.
            Configuration.Games.Add(new SupportedGameManager(code: "VolvoTheGame", name: "Volvo The Game", readerType: () => typeof(RENBELIAVolvoTheGameManager), verificationProcessFolderName: volvoPath, additionalAppExePath: volvoPath + "\\volvo.exe", additionalVerificationProcessCheck:(p) => {
                // The try covers the path lookup, GetDirectoryName and File.Exists, so an error in
                // any of them falls through to return false.
                try
                {
                    // When the path is null, the file test is skipped and the process is rejected.
                    string pfad = GetMainModuleFilepath(p.Id);
                    // For a main module ending in \game\volvo.exe, the test below looks for
                    // \game\Volvo_Info.dll.
                    if (pfad != null)
                        if (File.Exists(Path.Combine(Path.GetDirectoryName(pfad), "Volvo_Info.dll")))
                            return true;
                }
                catch
                {
                }
                // Reached for a null path, an absent Volvo_Info.dll, or a caught exception.
                return false;
            }));
            // Only code, name, reader type and Steam id are set.
            Configuration.Games.Add(new SupportedGameManager(code: "SIMBINRACEWTCC", name: "RenbeLia Race The WTCC Game", readerType: () => typeof(RENBELIARaceWTCCManager), steamId: "4230"));
            // The primary GTR 2 reader needs the Steam telemetry plugin. The shared memory reader
            // added below is the option for any game version.
            SupportedGameManager gameGTR2Plugin = new SupportedGameManager(code: "SIMBINGTR2", name: "RenbeLia GTR 2", readerType: () => typeof(SIMBINGTR2Manager), helpPath: "_Addons\\GamePlugins\\rfactor1", steamId: "8790", comments: "Telemetry plugin (Steam version only)");
            // The shared-memory reader uses the GTR2 help folder, while the primary points at
            // rfactor1. Neither declares UDP ports.
            gameGTR2Plugin.Readers.Add(new SupportedGameManagerGameReader() { SubCode = "SIMBINGTR2SharedMemory", ReaderName = "Basic game shared memory (Any game version)", TypeFactory = () => typeof(SIMBINGTR2ManagerLegacy), HelpPath = "_Addons\\GamePlugins\\GTR2" });
            // Added after the shared-memory reader, so both are offered for this game.
            Configuration.Games.Add(gameGTR2Plugin);

            // Only code, name, reader type and Steam id are set.
            Configuration.Games.Add(new SupportedGameManager(code: "SIMBINGTLEGENDS", name: "RenbeLia GT Legends", readerType: () => typeof(SIMBINGTLegendsManager), steamId: "44690"));
            SupportedGameManager grandTurismo7 = new SupportedGameManager(code: "GranTurismo7", name: "Gran Turismo 7", readerType: () => typeof(GT7LatestManager),
                defaultTargetIP: "255.255.255.255",
                defaultUdpPort: 33740,
                defaultUdpForwardPort: 33741,
                forceSteamStartup: true,
                customField: "Console IP",
                otherComments: "GT7 access requires you to open your firewall for ports 33739 and 33740 (UDP), console must be reachable on the same private network. Thanks to Teodrin for publishing the API details.",
                comments: "Latest Mode (C Format)",
				targetIPDescriptionComment: "Set your console IP here or use 255.255.255.255 for automatic discovery",
                configurationInformation:"The latest mode might break other applications not compliant with the latest telemetry format but provides better motion data and Kerbs haptics. After changing the mode the game needs to be restarted.");
            // The legacy reader repeats the target IP settings through properties because it does
            // not take them from the game's constructor. HasTargetIP must be true for the IP to be
            // used.
            grandTurismo7.Readers.Add(new SupportedGameManagerGameReader()
            {
                SubCode = "GranTurismo7Legacy",
                ReaderName = "Legacy Mode (A Format)",
                TypeFactory = () => typeof(GT7LatestManagerLegacy),
                HasTargetIP = true,
                DefaultUdpForwardPort = 33741,
                DefaultUdpPort = 33740,
                DefaultTargetIP = IPAddress.Parse("255.255.255.255"),
                TargetIPDescriptionComment = "Set your console IP here or use 255.255.255.255 for automatic discovery",
                Comments = "GT7 access requires you to open your firewall for ports 33739 and 33740 (UDP), console must be reachable on the same private network. Thanks to Teodrin for publishing the API details.",
                ConfigurationInformation = "The legacy mode might be needed for other applications not compliant with the latest telemetry. After changing the mode the game needs to be restarted."
            } );
            // Added once the legacy reader is in Readers, so both telemetry formats are offered
            // for one game.
            Configuration.Games.Add(grandTurismo7);

            // GT Sport has its own defaults, 33340 and 33341, distinct from GT7's 33740 and 33741.
            Configuration.Games.Add(new SupportedGameManager(code: "GranTurismoSport", name: "Gran Turismo Sport", readerType: () => typeof(GTSportManager), defaultUdpPort: 33340, defaultUdpForwardPort: 33341, forceSteamStartup: true, otherComments: "GT Sport access requires you to open your firewall for ports 33340 and 33339 (UDP), console must be reachable on the same private network. Thanks to Teodrin for publishing the API details.", defaultTargetIP: "255.255.255.255", customField: "Console IP", targetIPDescriptionComment: "Set your console IP here or use 255.255.255.255 for automatic discovery"));
            // Only code, name, reader type and Steam id are set.
            Configuration.Games.Add(new SupportedGameManager(code: "SIMBINGTR", name: "RenbeLia GTR", readerType: () => typeof(SIMBINGTRManager), steamId: "44600"));
            string kartingPath = GameSearchHelpersLegacy.GetBMWM3Path();
            // kartingPath holds the full exe path, so the verification folder is its directory.
            // The null guard keeps GetDirectoryName from being called on null.
            Configuration.Games.Add(new SupportedGameManager(code: "BMWM3CHALLENGE", name: "BMW M3 Challenge", readerType: () => typeof(BMWM3CHALLENGEManager), helpPath: "_Addons\\GamePlugins\\GTR2", additionalAppExePath: kartingPath, verificationProcessFolderName: kartingPath != null ? Path.GetDirectoryName(kartingPath) : null));
            // Sets steamId and three launch options but no help folder or UDP ports.
            Configuration.Games.Add(new SupportedGameManager(code: "KartRacingPro", name: "Kart Racing Pro", readerType: () => typeof(KRPManager),
                    steamId: "415600", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")},
				}));
            // gpbikesPath is used both as the verification folder and as the base of the exe path
            // in the next call.
            string gpbikesPath = GameSearchHelpersLegacy.GetGPBikePath();
            // GP Bikes is recognised by core.ini next to the executable.
            Configuration.Games.Add(new SupportedGameManager(code: "GPBikes", name: "GP Bikes", readerType: () => typeof(GPBikesManager), helpPath: "_Addons\\GamePlugins\\GPBikes", additionalAppExePath: gpbikesPath + "\\gpbikes.exe", verificationProcessFolderName: gpbikesPath, additionalVerificationProcessCheck:(p) => {
                // The try covers the path lookup, GetDirectoryName and File.Exists, so an error in
                // any of them ends as false.
                try
                {
                    // A null path rejects the process without touching the file system.
                    string pfad = GetMainModuleFilepath(p.Id);
                    // For a main module ending in \gpb\gpbikes.exe, the test below looks for
                    // \gpb\core.ini.
                    if (pfad != null)
                        if (File.Exists(Path.Combine(Path.GetDirectoryName(pfad), "core.ini")))
                            return true;
                }
                catch
                {
                }
                // Reached for a null path, an absent core.ini, or a caught exception.
                return false;
            }));
            // Found by its own legacy search and used below for both the exe path and the
            // verification folder.
            string mxbikesPath = GameSearchHelpersLegacy.GetMXBikePath();
            // Passes a verification folder but no additionalVerificationProcessCheck, unlike the
            // GPBikes entry above.
            Configuration.Games.Add(new SupportedGameManager(code: "MXBikes", name: "MX Bikes", readerType: () => typeof(MXBikesManager), helpPath: "_Addons\\GamePlugins\\MXBikes", additionalAppExePath: mxbikesPath + "\\mxbikes.exe", verificationProcessFolderName: mxbikesPath));

            // Forza titles listed with windowsStartAppId are launched through that Windows app id.
            // Those without a Steam id rely on it alone.
            Configuration.Games.Add(new SupportedGameManager(code: "FM7", name: "Forza Motorsport 7", readerType: () => typeof(GSIReader.ForzaMotorsport7.FM7Manager), helpPath: "_Addons\\GamePlugins\\FM7", defaultUdpPort: 8000, defaultUdpForwardPort: 8001, windowsStartAppId: "Microsoft.ApolloBaseGame_8wekyb3d8bbwe!forzamotorsport7"));
            // Receives on 8000 and forwards to 8001, the pair shared by the FM7, FH4, FH5, FH6 and
            // FM8 entries. This one gives both a Steam id and a windowsStartAppId.
            Configuration.Games.Add(new SupportedGameManager(code: "FH6", name: "Forza Horizon 6", readerType: () => typeof(GSIReader.ForzaMotorsport7.FH6Manager), helpPath: "_Addons\\GamePlugins\\FH6", defaultUdpPort: 8000, defaultUdpForwardPort: 8001, steamId: "2483190", windowsStartAppId: "Microsoft.P98579C318F1C_8wekyb3d8bbwe!ForzaHorizon6"));
            // Same port pair as the other titles in this group, with its own reader type, Steam id
            // and app id.
            Configuration.Games.Add(new SupportedGameManager(code: "FM8", name: "Forza Motorsport 8", readerType: () => typeof(GSIReader.ForzaMotorsport7.FM8Manager), helpPath: "_Addons\\GamePlugins\\FM8", defaultUdpPort: 8000, defaultUdpForwardPort: 8001, steamId: "2440510", windowsStartAppId: "Microsoft.ForzaMotorsport_8wekyb3d8bbwe!ReleaseFinal"));
            // Its reader type, FH4Manager, is reused by the FH5 entry below.
            Configuration.Games.Add(new SupportedGameManager(code: "FH4", name: "Forza Horizon 4", readerType: () => typeof(GSIReader.ForzaMotorsport7.FH4Manager), helpPath: "_Addons\\GamePlugins\\FH4", defaultUdpPort: 8000, defaultUdpForwardPort: 8001, steamId: "1293830", windowsStartAppId: "Microsoft.SunriseBaseGame_8wekyb3d8bbwe!SunriseReleaseFinal"));
            // Forza Horizon 5 uses the same reader type as Forza Horizon 4 but has its own help
            // folder.
            Configuration.Games.Add(new SupportedGameManager(code: "FH5", name: "Forza Horizon 5", readerType: () => typeof(GSIReader.ForzaMotorsport7.FH4Manager), helpPath: "_Addons\\GamePlugins\\FH5", defaultUdpPort: 8000, defaultUdpForwardPort: 8001, windowsStartAppId: "Microsoft.624F8B84B80_8wekyb3d8bbwe!Forzahorizon5"));
            // Receive is 7100 and forward is 7101. The limitation note is passed through
            // otherComments.
            Configuration.Games.Add(new SupportedGameManager(code: "MOTOGP18", name: "MotoGP 18", readerType: () => typeof(GSIReader.MotoGP18.MotoGP18Manager), defaultUdpPort: 7100, defaultUdpForwardPort: 7101, steamId: "775900", forceSteamStartup: true, otherComments: "Limitation | Offline only"));
            // Receive is 5000 and forward is 5001, and it has three launch options.
            // forceSteamStartup is set together with the Steam id.
            Configuration.Games.Add(new SupportedGameManager(code: "KartKraft", name: "KartKraft", readerType: () => typeof(GSIReader.KartCraft.KartKraft.KartKraftManager), helpPath: "_Addons\\GamePlugins\\KartKraft", defaultUdpPort: 5000, defaultUdpForwardPort: 5001, steamId: "406350", forceSteamStartup: true, otherComments: "Early Access | Basic Dash", startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")},
					{"othervr", new SteamStartupOption("Oculus VR", "steam://launch/{steamid}/othervr")},
				}));
            // Receive is 20782 and forward is 20783. The help folder FurisashiRDS is shared with
            // the RDSTheOfficialDriftVideoGame entry below.
            Configuration.Games.Add(new SupportedGameManager(code: "FURIDASHIDriftCyberSport", name: "FURIDASHI: Drift Cyber Sport", readerType: () => typeof(FuridashiManager), helpPath: "_Addons\\GamePlugins\\FurisashiRDS", defaultUdpPort: 20782, defaultUdpForwardPort: 20783, steamId: "658570", forceSteamStartup: true, startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				}, otherComments: "Speed / Gear / RPM and basic ShakeIt Feedback" ));
            // Only code, name and reader type are set. No Steam id, ports or help folder are
            // given.
            Configuration.Games.Add(new SupportedGameManager(code: "HydroSim", name: "HydroSim", readerType: () => typeof(HydroSimManager)));
            // RDS shares its ports (20782 and 20783) and its help folder with FURIDASHI. The
            // openvr_api.dll check below is what tells the RDS process apart.
            Configuration.Games.Add(new SupportedGameManager(code: "RDSTheOfficialDriftVideoGame", name: "RDS - The Official Drift Videogame", readerType: () => typeof(RDSTheOfficialDriftVideoGame), helpPath: "_Addons\\GamePlugins\\FurisashiRDS", defaultUdpPort: 20782, defaultUdpForwardPort: 20783, steamId: "934930", forceSteamStartup: true, startupOptions: new Dictionary<string, SteamStartupOption>(){
					{"default", new SteamStartupOption("Default", "steam://launch/{steamid}")},
					{"vr", new SteamStartupOption("Steam VR", "steam://launch/{steamid}/vr")}
				}, otherComments: "Speed / Gear / RPM and basic ShakeIt Feedback", additionalVerificationProcessCheck: (p) => {
                    // The try covers the path lookup, GetDirectoryName and File.Exists, so an
                    // error in any of them ends as false.
                    try
                    {
                        // A missing path or unreadable folder rejects the process.
                        string pfad = GetMainModuleFilepath(p.Id);
                        // For a main module ending in \rds\game.exe, the test below looks for
                        // \rds\openvr_api.dll.
                        if (pfad != null)
                            if(File.Exists(Path.Combine(Path.GetDirectoryName(pfad), "openvr_api.dll")))
                                return true;
                    }catch { }
                    // Reached for a null path, an absent openvr_api.dll, or a caught exception.
                    return false;
                }));
            // Both ports are 0 and askForUdpPortOnStart is false, yet additionalUdpStartArgs is
            // set. Its text has no {udpport} placeholder, unlike the EpicRollerCoasters arguments.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "NoLimits2",
                              name: "No Limits 2 Roller Coaster",
                              readerType: () => typeof(NoLimits2Manager),
                              helpPath: "_Addons\\GamePlugins\\NoLimits2",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              askForUdpPortOnStart: false,
                              forceSteamStartup: true,
                              steamId: "301320",
                              additionalUdpStartArgs : " --telemetry",
                              otherComments: "Basic support |  Dash : Speed | ShakeIt : Road Vibrations, Speed"
                              ));
            
            // No Steam id, exe path or help folder is given. Only the reader type is set beyond
            // code and name.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "Trackmania",
                              name: "Trackmania² Series",
                              readerType: () => typeof(Trackmania.TrackmaniaManager),
                              helpPath: null,
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0));
            // The exe path comes straight from the legacy search and is passed on unchanged, even
            // when it is null.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "TrackmaniaTurbo",
                              name: "Trackmania Turbo",
                              readerType: () => typeof(Trackmania.TrackmaniaTurboManager),
                              helpPath: null,
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              additionalAppExePath: GameSearchHelpersLegacy.GetTrackManiaTurboPath()));

            // NASCARHeat4, NASCARHeat5, the two TonyStewarts entries and SRXTheGame all receive on
            // 11080 with forward port 0 and no help folder. Each has its own reader type and Steam
            // id.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "NASCARHeat4",
                               name: "NASCAR Heat 4",
                               readerType: () => typeof(NascarHeat4Manager),
                               helpPath: null,
                               defaultUdpPort: 11080,
                               defaultUdpForwardPort: 0,
                               steamId: "1127980"));
            // Same 11080 setup as NASCARHeat4, with its own reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "NASCARHeat5",
                               name: "NASCAR Heat 5",
                               readerType: () => typeof(NascarHeat5Manager),
                               helpPath: null,
                               defaultUdpPort: 11080,
                               defaultUdpForwardPort: 0,
                               steamId: "1265860"));
            // Same 11080 setup, with its own reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                               code: "TonyStewartsAllAmericanRacing",
                               name: "Tony Stewart's All-American Racing",
                               readerType: () => typeof(TonyStewartsAllAmericanRacingManager),
                               helpPath: null,
                               defaultUdpPort: 11080,
                               defaultUdpForwardPort: 0,
                               steamId: "1367690"));
            // Same 11080 setup, with its own reader type and Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                               code: "TonyStewartsSprintCarRacing",
                               name: "Tony Stewart's Sprint Car Racing",
                               readerType: () => typeof(TonyStewartsSprintCarRacingManager),
                               helpPath: null,
                               defaultUdpPort: 11080,
                               defaultUdpForwardPort: 0,
                               steamId: "1240230"));
            // The last of the five 11080 entries. Its reader type is SRXTheGame.
            Configuration.Games.Add(new SupportedGameManager(
                               code: "SRXTheGame",
                               name: "SRX: The Game",
                               readerType: () => typeof(SRXTheGame),
                               helpPath: null,
                               defaultUdpPort: 11080,
                               defaultUdpForwardPort: 0,
                               steamId: "1542790"));

            // The three TML bus games share FernbusManager and differ only in name, help folder
            // and Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "FernbusSimulator",
                              name: "TML Fernbus Simulator",
                              readerType: () => typeof(FernbusManager),
                              helpPath: "_Addons\\GamePlugins\\FernbusSimulator",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "427100",
                              forceSteamStartup: true,
                              otherComments: "Experimental beta telemetry access"));

            // Same settings as FernbusSimulator except for code, name, help folder and Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "TouristBusSimulator",
                              name: "TML Tourist Bus Simulator",
                              readerType: () => typeof(FernbusManager),
                              helpPath: "_Addons\\GamePlugins\\TMLTouristBusSimulator",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "953580",
                              forceSteamStartup: true,
                              otherComments: "Experimental beta telemetry access"));

            // The third entry built on FernbusManager, again differing only in code, name, help
            // folder and Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "TMLTheBus",
                              name: "TML The Bus",
                              readerType: () => typeof(FernbusManager),
                              helpPath: "_Addons\\GamePlugins\\TMLTheBus",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "491540",
                              forceSteamStartup: true,
                              otherComments: "Experimental beta telemetry access"));

            // Only FarmingSimulator19 passes forceSteamStartup and the beta note. The 22 and 25
            // entries omit both.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "FarmingSimulator19",
                              name: "Farming Simulator 19",
                              readerType: () => typeof(FarmingSimulatorManager19Manager),
                              helpPath: "_Addons\\GamePlugins\\FarmingSimulator19",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "787860",
                              forceSteamStartup: true,
                              otherComments: "Experimental beta telemetry access"));

            // Has its own reader type and help folder, with zero ports and no forceSteamStartup.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "FarmingSimulator22",
                              name: "Farming Simulator 22",
                              readerType: () => typeof(FarmingSimulatorManager22Manager),
                              helpPath: "_Addons\\GamePlugins\\FarmingSimulator22",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "1248130"));

            // Same shape as FarmingSimulator22, with the version 25 reader type, help folder and
            // Steam id.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "FarmingSimulator25",
                              name: "Farming Simulator 25",
                              readerType: () => typeof(FarmingSimulatorManager25Manager),
                              helpPath: "_Addons\\GamePlugins\\FarmingSimulator25",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "2300320"));

            // The reader type is looked up by its assembly-qualified name each time the factory
            // runs. Type.GetType returns null when that type cannot be found, so nothing fails at
            // registration time.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "eXpanSIM",
                              name: "eXpanSIM",
                              readerType: () => Type.GetType("GSIReader.eXpanSIM.eXpanSIMManager, GSIReader"),
                              helpPath: "_Addons\\GamePlugins\\expansim",
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              steamId: "1743860"));

            // NR2003 has no Steam id and no UDP port. Its entry holds only the reader and notes
            // for the user.
            Configuration.Games.Add(new SupportedGameManager(
                              code: "NR2003",
                              name: "NASCAR Racing 2003 Season",
                              readerType: () => typeof(NR2003Manager),
                              defaultUdpPort: 0,
                              defaultUdpForwardPort: 0,
                              askForUdpPortOnStart: false,
                              forceSteamStartup: true,
                              otherComments: "NR2003 must be activated inside SimHub before starting the game\r\nBasic dash support due to limited realtime telemetry."
                              ));

            // Receive is 23123 and forward is 23124. No help folder is given.
            Configuration.Games.Add(new SupportedGameManager(code: "Wreckfest2", name: "Wreckfest 2", readerType: () => typeof(GSIReader.Wreckfest2.Wreckfest2Manager), defaultUdpPort: 23123, defaultUdpForwardPort: 23124, steamId: "1203190"));

            // War Thunder is accepted only when the exe's product name contains "War Thunder",
            // ignoring case.
            Configuration.Games.Add(new SupportedGameManager("WARTHUNDER", "War Thunder (Planes only)",
                () => typeof(WarThunderReader), steamId: "236390", forceSteamStartup: false, gameFamily: GameFamily.Flight, additionalVerificationProcessCheck: (p) =>
                {
                    // The try wraps both the path lookup and GetVersionInfo, so a missing or
                    // unreadable executable gives false.
                    try
                    {
                        // A null path makes GetVersionInfo throw, which is caught below.
                        string pfad = GetMainModuleFilepath(p.Id);
                        // ProductName comes from the file's version resource and can be null. The
                        // next line handles that case.
                        var product = FileVersionInfo.GetVersionInfo(pfad).ProductName;
                        // A missing product name gives false through the null-conditional and "??
                        // false".
                        return product?.Contains("War Thunder", StringComparison.InvariantCultureIgnoreCase) ?? false;
                    }
                    catch { }
                    // Reached only after an exception. A non-matching product name returns false
                    // above.
                    return false;
                }));
			// Same product-name test as War Thunder, matching "Aces of thunder" with case ignored.
			Configuration.Games.Add(new SupportedGameManager("AcesOfThunder", "Aces of Thunder (Planes only)",
				() => typeof(AcesOfThunderReader), steamId: "2754090", forceSteamStartup: false, gameFamily: GameFamily.Flight, additionalVerificationProcessCheck: (p) =>
			{
				// Same structure as the War Thunder check, with a different phrase.
				try
				{
					// Uses the same path helper as every other process check in this method.
					string pfad = GetMainModuleFilepath(p.Id);
					// Throws for a null or missing path. The catch below turns that into false.
					var product = FileVersionInfo.GetVersionInfo(pfad).ProductName;
					// A substring match, so any product name that contains the phrase in any
					// letter case passes.
					return product?.Contains("Aces of thunder", StringComparison.InvariantCultureIgnoreCase) ?? false;
				}
				catch { }
				// Reached only after an exception.
				return false;
			}));
			// Each X-Plane version gets its own finder. All three versions run as X-Plane.exe, so
			// the process check delegate from the finder is what separates them.
			GameFinder xplaneFinder = GameFinderBuilder.BuildGameFinder(GameSearchHelpers.GetXPlanePathSearchOptions(10));
			// Three values come from the finder: the exe path from GetDefaultStartupCommand and
			// the folder from GetMainPath, both read once here, and a process-check delegate from
			// ToProcessCheckDelegate that runs later for each candidate process.
			Configuration.Games.Add(new SupportedGameManager(code: "XPlane10", name: "X-Plane 10", readerType: () => typeof(XPlaneManager), additionalAppExePath: xplaneFinder.GetDefaultStartupCommand(), verificationProcessFolderName: xplaneFinder.GetMainPath(), additionalVerificationProcessCheck: xplaneFinder.ToProcessCheckDelegate(), verificationProcessAppName: "X-Plane.exe", gameFamily: GameFamily.Flight));
			// The second argument is passed on to the search options for version 11. Version 10 is
			// searched without one.
			GameFinder xplaneFinder10 = GameFinderBuilder.BuildGameFinder(GameSearchHelpers.GetXPlanePathSearchOptions(11, 269950));
			// Built from the version 11 search options, and its three values feed the XPlane11
			// entry in the same way as above.
			Configuration.Games.Add(new SupportedGameManager(code: "XPlane11", name: "X-Plane 11", readerType: () => typeof(XPlaneManager), additionalAppExePath: xplaneFinder10.GetDefaultStartupCommand(), verificationProcessFolderName: xplaneFinder10.GetMainPath(), additionalVerificationProcessCheck: xplaneFinder10.ToProcessCheckDelegate(), verificationProcessAppName: "X-Plane.exe", gameFamily: GameFamily.Flight));
            // Uses the version 12 search options with its own second argument.
            GameFinder xplaneFinder11 = GameFinderBuilder.BuildGameFinder(GameSearchHelpers.GetXPlanePathSearchOptions(12, 2014780));
            // Same wiring as the other two finder entries, but fed from the version 12 finder.
            Configuration.Games.Add(new SupportedGameManager(code: "XPlane12", name: "X-Plane 12", readerType: () => typeof(XPlaneManager), additionalAppExePath: xplaneFinder11.GetDefaultStartupCommand(), verificationProcessFolderName: xplaneFinder11.GetMainPath(), additionalVerificationProcessCheck: xplaneFinder11.ToProcessCheckDelegate(), verificationProcessAppName: "X-Plane.exe", gameFamily: GameFamily.Flight)); 

			// These games supply their entry fields through IGameManagerDiscovery and are added
			// with the same constructor as the rest. Their insertion order does not matter because
			// of the sort below.
			var otherGameDiscoveries = new List<IGameManagerDiscovery>() { new CSGOManagerDiscovery(), new Dota2ManagerDiscovery(), new OMSI2ManagerDiscovery() };
			// The discovery objects are created just for this loop and are not kept afterwards.
			foreach (var discovery in otherGameDiscoveries) {
				// Only the six interface fields are passed, so ports, launch options and process
				// checks stay at the constructor's defaults for these entries.
				Configuration.Games.Add(new SupportedGameManager(code: discovery.Code, name: discovery.Name, readerType: discovery.ReaderType, helpPath: discovery.HelpPath, steamId: discovery.SteamId, gameFamily: discovery.GameFamily));
			}
			// Sorting by display name runs after every Add, so the order of the Add calls above
			// has no effect on what the user sees. Any game added after this line would sit out of
			// order.
			Configuration.Games.SortObservable((i) => i.Name);
        }
		
        /// <summary>
        /// Returns the executable path for a process id. The verification checks above treat a null
        /// result or an exception as "not this game".
        /// </summary>
        private static string GetMainModuleFilepath(int processId)
        {
            // A single indirection, so every verification lambda above resolves a process's
            // executable in the same way.
            return ProcessInfos.GetProcessPath(processId);
        }
		
		/// <summary>
		/// Supplies the fields for a registry entry. Every getter returns a constant, and
		/// ReaderType returns a factory, not the type itself.
		/// </summary>
		public class CSGOManagerDiscovery : IGameManagerDiscovery {
			/// <summary>
			/// Each read of this getter returns a factory. typeof is evaluated only when the caller
			/// invokes it.
			/// </summary>
			public Func<Type> ReaderType { get { return () => typeof(CSGOManager); } }
			/// <summary>
			/// Passed to the constructor as steamId.
			/// </summary>
			public string SteamId { get => "730"; }
			/// <summary>
			/// Passed to the constructor as helpPath.
			/// </summary>
			public string HelpPath { get { return "_Addons\\GamePlugins\\csgo"; } }
			/// <summary>
			/// Used as the display name, so it decides where this entry lands after the final sort.
			/// </summary>
			public string Name { get { return "Counter-Strike 2"; } }
			/// <summary>
			/// Passed as the entry's code.
			/// </summary>
			public string Code { get { return "CSGO"; } }
			/// <summary>
			/// Returned as the entry's family and passed straight to the constructor's gameFamily
			/// parameter.
			/// </summary>
			public GameFamily GameFamily { get { return GameReaderCommon.GameFamily.Motorsports; } }			
		}
		
		/// <summary>
		/// Same shape as the discovery class above, with Dota 2's values.
		/// </summary>
		public class Dota2ManagerDiscovery : IGameManagerDiscovery {
			/// <summary>
			/// Returns a factory. The Dota2Manager type is produced only when the factory is
			/// invoked.
			/// </summary>
			public Func<Type> ReaderType { get { return () => typeof(Dota2Manager); } }
			/// <summary>
			/// Passed to the constructor as steamId.
			/// </summary>
			public string SteamId { get => "570"; }
			/// <summary>
			/// Passed to the constructor as helpPath.
			/// </summary>
			public string HelpPath { get { return "_Addons\\GamePlugins\\Dota2"; } }
			/// <summary>
			/// The display name, which decides where the entry sorts.
			/// </summary>
			public string Name { get { return "Dota 2"; } }
			/// <summary>
			/// Passed as the entry's code.
			/// </summary>
			public string Code { get { return "Dota2"; } }
			/// <summary>
			/// Passed straight to the constructor's gameFamily parameter.
			/// </summary>
			public GameFamily GameFamily { get { return GameReaderCommon.GameFamily.Motorsports; } }			
		}
		
		/// <summary>
		/// Same shape again for OMSI 2. "(Beta)" is part of the display name, so the entry sorts
		/// under that full text.
		/// </summary>
		public class OMSI2ManagerDiscovery : IGameManagerDiscovery {
			/// <summary>
			/// Resolves the reader by its assembly-qualified name when the factory runs.
			/// Type.GetType yields null if the type cannot be found, rather than failing while the
			/// list is built.
			/// </summary>
			public Func<Type> ReaderType { get { return () => Type.GetType("OmsiReader.OMSI2Manager, OmsiReader"); } }
			/// <summary>
			/// Passed to the constructor as steamId.
			/// </summary>
			public string SteamId { get => "252530"; }
			/// <summary>
			/// Passed to the constructor as helpPath.
			/// </summary>
			public string HelpPath { get { return "_Addons\\GamePlugins\\OMSI2"; } }
			/// <summary>
			/// The display name, which decides where the entry sorts.
			/// </summary>
			public string Name { get { return "OMSI 2 (Beta)"; } }
			/// <summary>
			/// Passed as the entry's code.
			/// </summary>
			public string Code { get { return "OMSI2"; } }
			/// <summary>
			/// Passed straight to the constructor's gameFamily parameter.
			/// </summary>
			public GameFamily GameFamily { get { return GameReaderCommon.GameFamily.Motorsports; } }			
			
		}
    }
}
