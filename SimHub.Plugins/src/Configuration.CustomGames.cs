// Written for SimHub.Plugins: puts the user's custom games and the external sims into Games at start and
// keeps the external sims in step with their manifests; nothing did.
using SimHub.Plugins.CustomGames;
using SimHub.Plugins.ExternalSims.Runtime;
using System;
using System.Linq;

namespace SimHub.Plugins
{
    public static partial class Configuration
    {
        /// <summary>
        /// Watches the external sims' manifests once LoadCustomAndExternalGames ran.
        /// </summary>
        public static ExternalSimManifestPollObserver ExternalSimsObserver { get; private set; }

        /// <summary>
        /// Adds the custom games of PluginsData\CustomGames.json and the external sims to Games; later manifest
        /// changes update, add or remove the external sims (on the UI thread when there is one).
        /// </summary>
        public static void LoadCustomAndExternalGames()
        {
            foreach (var game in CustomSupportedGameManager.LoadCustomGames())
                Games.Add(game);
            ExternalSimsObserver = new ExternalSimManifestPollObserver();
            foreach (var manifest in ExternalSimsObserver.Manifests)
                Games.Add(new ExternalSupportedSimManager(manifest));
            ExternalSimManifestPollObserver.ManifestsChanged += (s, e) =>
            {
                Action apply = () =>
                {
                    foreach (var manifest in e.ChangedManifests)
                    {
                        if (Games.OfType<ExternalSupportedSimManager>().FirstOrDefault(g => g.Manifest.UniqueId == manifest.UniqueId) is { } known)
                            known.SetManifest(manifest);
                        else
                            Games.Add(new ExternalSupportedSimManager(manifest));
                    }
                    foreach (var gone in Games.OfType<ExternalSupportedSimManager>().Where(g => e.RemovedUniqueIds.Contains(g.Manifest.UniqueId)).ToList())
                        Games.Remove(gone);
                };
                var dispatcher = System.Windows.Application.Current?.Dispatcher;
                if (dispatcher != null) dispatcher.Invoke(apply); else apply();
            };
            ExternalSimsObserver.Start();
        }
    }
}
