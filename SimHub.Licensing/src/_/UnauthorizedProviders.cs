/*
 * Keeps a list of provider strings compared case-insensitively. The list starts with a built-in
 * set and is extended once by a list downloaded in the background. The singleton's constructor
 * starts the download, WaitLoaded lets a caller block up to a timeout, and
 * UnauthorizedProviderEvents is raised once the downloaded entries are added. The list is locked
 * because the download thread appends to it while other threads read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SimHub.Licensing;

namespace 맨;

internal class UnauthorizedProviders
{
    private static readonly UnauthorizedProviders instance = new UnauthorizedProviders();

    private Task? loadTask;

    private List<string> providers = new List<string>
    {
        a.l.릓(), a.l.맓(), a.l.릪(), a.l.릝(), a.l.릌(), a.l.릠(), a.l.릋(), a.l.맠(), a.l.맙(), a.l.맻(),
        a.l.맵(), a.l.맬(), a.l.맚(), a.l.맸(), a.l.맔(), a.l.먃(), a.l.릫(), a.l.릔(), a.l.맘(), a.l.먇(),
        a.l.맂(), a.l.릎(), a.l.맃(), a.l.맏(), a.l.릟(), a.l.맯(), a.l.맕(), a.l.맱(), a.l.맒(), a.l.릩(),
        a.l.맹(), a.l.막(), a.l.맼(), a.l.맗(), a.l.릚(), a.l.맇()
    };

    internal static UnauthorizedProviders Instance => instance;

    private UnauthorizedProviders()
    {
        StartLoading();
    }

    internal void WaitLoaded(int timeout)
    {
        // Returns when the download finishes or the timeout passes, whichever comes first. The
        // download is not cancelled.
        loadTask?.Wait(timeout);
    }

    private void StartLoading()
    {
        loadTask = Task.Run(Load);
    }

    internal bool Contains(string link)
    {
        lock (providers)
        {
            // Both sides are lowercased, so a null link never matches a non-null entry.
            return providers.Any((string l) => l.ToLower() == link?.ToLower());
        }
    }

    private void Load()
    {
        try
        {
            ActivationClient.TimeoutWebClient webClient = new ActivationClient.TimeoutWebClient();
            webClient.Timeout = 30000;
            // The current time is appended, so the URL changes on each call. The body is split on
            // two separators, and empty entries are dropped.
            string[] value = webClient.DownloadString(a.l.맑() + DateTime.Now).Split(new string[2]
            {
                a.l.맥(),
                a.l.림()
            }, StringSplitOptions.RemoveEmptyEntries);
            lock (providers)
            {
                providers.AddRange(value);
            }
            // The event is raised only after a successful download. On any failure the built-in
            // list stays as it is and no event is raised.
            UnauthorizedProviderEvents.Instance.Raise();
        }
        catch { }
    }
}
