/*
 * Decides which page a Nextion display shows and keeps it in step with touches, hotspots,
 * registered actions and game events. Input handlers only record a request in ChangePageAction or
 * enqueue a timed static screen. Execute applies that request under lock(this) and picks the page
 * by priority: first a page whose condition binding is positive, then the head of the static
 * queue, then the navigation page. It then switches the display if needed, updates components and
 * LEDs, and resumes refresh. SetDisplay must run before Execute, and CreateActions after Pages is
 * available. ForceRefresh counts pending full redraws, raised by page changes and display page
 * events.
 */
using JernejK.NextionNET.Driver;
using NextionCommon.HMI;
using NextionCommon.Mapping;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimHub.Plugins.DataPlugins.RGBDriver;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public abstract class NextionTemplateParserBase<PageType> : TemplateParserBase<NextionMappingGroup>, INextionTemplateParserBase
        where PageType : NextionPageWrap
    {
        /// <summary>
        /// Pending navigation request: 0 none, 1 next, 2 previous, 3 back, 4 go to gotopage. It is
        /// set by actions and touch handlers, then consumed and reset by Execute.
        /// </summary>
        internal int ChangePageAction = 0;
        /// <summary>
        /// Target for request 4. It is null when "goto:" names an unknown page, in which case
        /// GetCurrentPage later falls back to the first page.
        /// </summary>
        internal PageType gotopage = null;

        /// <summary>
        /// Count of pending forced redraws. Each Execute consumes at most one, so three increments
        /// give three consecutive full updates.
        /// </summary>
        protected int ForceRefresh = 0;
        protected INextionDisplayEx Nextion;

        /// <summary>
        /// Name of the page drawn by the last successful Execute; a differing name marks a page
        /// switch.
        /// </summary>
        protected String lastRenderedPage = "";

        PageType lastConditionPage = null;
        /// <summary>
        /// Tick count of the last handled touch. Both touch handlers ignore releases within 100 ms
        /// of it.
        /// </summary>
        long lastXYEvent = 0;

        /// <summary>
        /// Pages reached through normal navigation, newest on top. Execute pushes a page only when
        /// it differs from the top, and BackPage pops two entries to return to the previous page.
        /// </summary>
        Stack<PageType> PageHistory = new Stack<PageType>();

        /// <summary>
        /// Temporarily shown screens in FIFO order. Only the head is shown, and it is dropped once
        /// its delay has elapsed since it was first displayed.
        /// </summary>
        Queue<StaticQueueItem<PageType>> StaticQueue = new Queue<StaticQueueItem<PageType>>();
        private DateTime lastpagechange;
        /// <summary>
        /// Time of the last accepted next/previous action. It is used to ignore repeats arriving
        /// within ControlsDebouncing milliseconds.
        /// </summary>
        private DateTime lastPageChange;

        /// <summary>
        /// Page id most recently requested from the display, or -1. A page event carrying this id
        /// is treated as the echo of our own switch rather than a change made on the display.
        /// </summary>
        public int ExpectedPageId { get; set; } = -1;

        public NextionTemplateParserBase(PluginManager manager, int NextionIndex, bool debug, String templateFile, String mappingFile, int controlsDebouncing, RGBLedsDriver leddriver) : base(manager)
        {
            this.NextionIndex = NextionIndex;
            Debug = debug;
            // The subscription made here is removed by Dispose.
            manager.EventTriggered += Manager_EventTriggered;
            TemplateFile = templateFile;
            MappingFile = mappingFile;
            ControlsDebouncing = controlsDebouncing;
            Leddriver = leddriver;
        }

        public bool Debug { get; set; }

        /// <summary>
        /// Rebuilt from Pages on every access, so changes to the pages' flags are picked up
        /// immediately.
        /// </summary>
        public List<PageType> IdlePages { get => Pages.Where(i => i.IdIdle).ToList(); }
        public int LedCount { get; set; }
        public int LedStart { get; set; }
        public string MappingFile { get; }
        public int ControlsDebouncing { get; private set; }
        public RGBLedsDriver Leddriver { get; }

        protected abstract IList<PageType> Pages { get; }
        public List<PageType> RunningPages { get => Pages.Where(i => i.IsInGame).ToList(); }
        public string TemplateFile { get; }
        protected int NextionIndex { get; private set; }
        PageType CurrentPage { get; set; }
        PageType CurrentShownPage { get; set; }

        /// <summary>
        /// Returns idle pages when no game is running and in-game pages otherwise; NextPage and
        /// PreviousPage use it only to check whether any page fits the mode.
        /// </summary>
        public List<PageType> CurrentModePages(PluginManager manager)
        {
            if (!manager.LastData.GameRunning)
                return IdlePages;
            else
                return RunningPages;
        }

        public void Dispose()
        {
            PluginManager.EventTriggered -= Manager_EventTriggered;
        }

        public void Execute()
        {
            lock (this)
            {
                if(ChangePageAction > 0)
                    lastpagechange = DateTime.Now;

                // Requests recorded by input handlers are applied here, at most one per Execute.
                if (ChangePageAction == 1)
                {
                    NextPage();
                }
                else if (ChangePageAction == 2)
                {
                    PreviousPage();
                }
                else if (ChangePageAction == 3)
                {
                    BackPage();
                }
                else if (ChangePageAction == 4)
                {
                    GotoPage();
                }

                // After any request, the request is cleared and a full redraw is scheduled so the
                // new page is drawn completely.
                if (ChangePageAction > 0)
                {
                    ChangePageAction = 0;
                    ForceRefresh++;
                }

 

                PageType page = default(PageType);

                // Outside debug mode, refresh is stopped before updates and restarted by
                // StartRefresh further down.
                if(!Debug)
                    Nextion.StopRefresh();

                // Only the navigation page is pushed to PageHistory, so conditional and static
                // screens never become Back targets.
                page = GetConditionScreen();

                if (page == null)
                    page = GetStaticScreen();

                if (page == null)
                {
                    page = GetCurrentPage();

                    if (PageHistory.Count == 0 || PageHistory.Peek() != page)
                        PageHistory.Push(page);
                }
                 

                bool forceUpdate = false;

                // The display switches only when the page name differs from the last rendered one
                // and its Nextion id differs too. Two wrappers sharing one Nextion page therefore
                // swap content without a page reload.
                if (lastRenderedPage != page.Name)
                {
                    if (CurrentShownPage?.NextionId != page.NextionId)
                        ChangeStaticPage(page.NextionId);
                }

                CurrentShownPage = page;

                // Consumes one pending forced redraw per call.
                if (ForceRefresh > 0)
                {
                    Interlocked.Decrement(ref ForceRefresh);
                    forceUpdate = true;
                }

                // On a page change or forced redraw, the touch mode is set: XY coordinates when
                // the page has hotspots, so Disp_TouchXYEvent can hit-test them, otherwise
                // component touch events.
                if (lastRenderedPage != page.Name || forceUpdate)
                {
                    var checkHotspots = page.GetHotSpots();
                    if(checkHotspots.Count > 0)
                        Nextion.TouchMode = JernejK.NextionNET.Driver.TouchMode.Xy;
                    else 
                        Nextion.TouchMode = JernejK.NextionNET.Driver.TouchMode.On;
                }

                UpdateComponents(page, forceUpdate);

                if (LedCount > 0)
                    Nextion.SetLeds(LedCount,Leddriver.GetResult(System.Drawing.Color.Black));

                Nextion.StartRefresh();
 

                // Throwing here leaves lastRenderedPage unchanged, so the next successful Execute
                // treats the page as new again.
                if(!Nextion.IsConnected) {
                    throw new Exception("Nextion unavailable");
                }

                // In debug mode each frame is followed by a 100 ms pause.
                if(Debug) {
                    Task.Delay(100).Wait();
                }

                lastRenderedPage = page.Name;
            }
        }



        /// <summary>
        /// Returns the action name bound to a component click on a page, or null for none; used by
        /// Disp_TouchEvent.
        /// </summary>
        protected abstract String GetClickAction(string pageName, string compName);
        /// <summary>
        /// Sends the page's component values to the display. forceRender is true when a full redraw
        /// is pending.
        /// </summary>
        protected abstract void UpdateComponents(PageType page, bool forceRender);

        /// <summary>
        /// Must be called before Execute, which uses Nextion without a null check. Subscribes the
        /// page, touch and XY-touch events of the display.
        /// </summary>
        public void SetDisplay(INextionDisplayEx disp)
        {
            disp.PageEvent += Disp_PageEvent;
            disp.TouchEvent += Disp_TouchEvent;
            disp.TouchXYEvent += Disp_TouchXYEvent;
            Nextion = disp;
        }

        /// <summary>
        /// While static screens are queued, Back only clears them. Otherwise, with at least two
        /// history entries, it drops the top (the current page) and makes the one below current.
        /// Example: history A,B,C with C on top pops C and B and sets CurrentPage=B; the next
        /// Execute pushes B again, giving A,B.
        /// </summary>
        internal void BackPage()
        {
            try
            {
                lock (this)
                {
                    if (Pages != null)
                    {
                        if (StaticQueue.Count > 0)
                        {
                            StaticQueue.Clear();
                            return;
                        }
                        else
                        {
                            if (PageHistory.Count >= 2)
                            {
                                PageHistory.Pop();
                                var currentPage = PageHistory.Pop();
                                CurrentPage = currentPage;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Logging.Current.Warn(ex); }
        }

        /// <summary>
        /// Re-requesting the page at the head of the queue adds no duplicate; if it is already
        /// shown, its timer restarts. Peek returns the head, so duplicates are only detected
        /// against the screen first in line. A firstDisplay of -1 marks an item not yet shown.
        /// </summary>
        internal void EnqueueStaticScreen(PageType page, int delay)
        {
            lock (StaticQueue)
            {
                if (StaticQueue.Count > 0)
                {
                    var last = StaticQueue.Peek();

                    if (last.page == page)
                    {
                        if (last.firstDisplay != -1)
                        {
                            last.firstDisplay = Environment.TickCount;
                        }
                        return;
                    }
                }

                StaticQueue.Enqueue(new StaticQueueItem<PageType>() { delay = delay, page = page });
            }
        }

        /// <summary>
        /// A queued static screen absorbs the press (see DequeueStaticQueue). Otherwise it steps
        /// forward through Pages, wrapping around, until a page IsAllowed for the current game
        /// state. Example: with 4 pages and current index 3, it tries index 0 next. If CurrentPage
        /// is not in Pages, IndexOf gives -1 and the search starts at index 0.
        /// </summary>
        internal void NextPage()
        {
            try
            {
                lock (this)
                {
                    if (Pages != null)
                    {
                        var gameRunning = PluginManager.LastData.GameRunning;
                        if (DequeueStaticQueue()) return;
                        else if (CurrentModePages(PluginManager).Count == 0) return;
                        else
                        {
                            var idx = Pages.IndexOf(CurrentPage);
                            do
                            {
                                idx = (idx + 1) % Pages.Count();
                            }while(!Pages[idx].IsAllowed(gameRunning));

                            CurrentPage = Pages[idx];
                        }
                    }
                }
            }
            catch (Exception ex) { Logging.Current.Warn(ex); }
        }

        /// <summary>
        /// Mirrors NextPage but steps backwards, wrapping from 0 to the last index. If CurrentPage
        /// is absent, idx goes -1 to -2, wraps, and the search starts at the last page.
        /// </summary>
        internal void PreviousPage()
        {
            try
            {
                lock (this)
                {
                    if (Pages != null)
                    {
                        var gameRunning = PluginManager.LastData.GameRunning;
                        if (DequeueStaticQueue()) return ;
                        else if (CurrentModePages(PluginManager).Count == 0) return ;
                        else
                        {
                            var idx = Pages.IndexOf(CurrentPage);

                            do
                            {
                                idx--;
                                if (idx < 0)
                                    idx = Pages.Count() - 1;
                            }
                            while (!Pages[idx].IsAllowed(gameRunning));

                            CurrentPage = Pages[idx];
                        }
                    }
                }
            }
            catch (Exception ex) { Logging.Current.Warn(ex); }
        }

        /// <summary>
        /// Switches the display at once and marks the page as shown, but leaves CurrentPage
        /// untouched. A null page is ignored.
        /// </summary>
        internal void SetCurrentPage(PageType page)
        {
            try
            {
                if (page != null)
                {
                    ChangeStaticPage(page.NextionId);
                    CurrentShownPage = page;
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Warn("Could not change current page", ex);
            }
        }

        /// <summary>
        /// Clears this display's actions, then registers next/previous actions and, for each page,
        /// 1 s and 3 s static-display actions and a goto action. Names carry the display index, for
        /// example nextion0_NextPage or nextion0_GotoScreen_ followed by the page name.
        /// </summary>
        protected void CreateActions()
        {
            PluginManager.ClearActions(typeof(NextionTemplateParser), "nextion" + NextionIndex);

            PluginManager.AddAction("nextion" + NextionIndex.ToString() + "_NextPage", typeof(NextionTemplateParser), (a, b) => {
                    // Example: with ControlsDebouncing 200, a second press 150 ms after an
                    // accepted one is ignored and does not reset the timer.
                    if ((DateTime.Now - lastPageChange).TotalMilliseconds > ControlsDebouncing)
                    {
                        lastPageChange = DateTime.Now;
                        ChangePageAction = 1;
                    }
                }
            );

            PluginManager.AddAction("nextion" + NextionIndex.ToString() + "_PreviousPage", typeof(NextionTemplateParser), (a, b) => {                
                if((DateTime.Now - lastPageChange).TotalMilliseconds > ControlsDebouncing) { 
                    lastPageChange = DateTime.Now;
                    ChangePageAction = 2;
                }
            } 
            );

            foreach (var item in Pages)
            {
                // Each lambda captures its own item, since a foreach variable is fresh per
                // iteration in C# 5 and later.
                PluginManager.AddAction("nextion" + NextionIndex.ToString() + "_DisplayScreenFor1s_" + item.Name, typeof(NextionTemplateParser), (a, b) => EnqueueStaticScreen(item, 1000));
                PluginManager.AddAction("nextion" + NextionIndex.ToString() + "_DisplayScreenFor3s_" + item.Name, typeof(NextionTemplateParser), (a, b) => EnqueueStaticScreen(item, 3000));
                PluginManager.AddAction("nextion" + NextionIndex.ToString() + "_GotoScreen_" + item.Name, typeof(NextionTemplateParser), (a, b) => { gotopage = item; ChangePageAction = 4; });
            }
        }

        /// <summary>
        /// ExpectedPageId is set before SetPage so the resulting page event from the display is
        /// recognized as our own.
        /// </summary>
        void ChangeStaticPage(int id)
        {
            lock (this)
            {
                ExpectedPageId = id;
                Nextion.SetPage(id.ToString());
            }
        }

        /// <summary>
        /// Does not remove the item. It sets the head's start time to 0, so the next
        /// GetStaticScreen finds it expired once the tick count exceeds its delay. Returns true
        /// when a screen was queued, which makes Next/Previous consume the press. The unlocked
        /// count check is only a fast path, repeated under the lock.
        /// </summary>
        private bool DequeueStaticQueue()
        {
            if (StaticQueue.Count > 0)
            {
                lock (StaticQueue)
                {
                    if (StaticQueue.Count > 0)
                    {
                        StaticQueue.Peek().firstDisplay = 0L;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An event matching ExpectedPageId is the echo of our SetPage and just clears the
        /// expectation. Any other id that differs from the shown page means the display changed
        /// page on its own: the matching page becomes current, static screens are discarded and
        /// Execute runs immediately. In every case a forced redraw is scheduled.
        /// </summary>
        void Disp_PageEvent(object sender, int pageId)
        {
            if (pageId != ExpectedPageId)
            {
                if(Pages.Count > 0 && CurrentShownPage.NextionId != pageId)
                {
                    lock (this)
                    {
                        PageType page = Pages.FirstOrDefault(i => i.NextionId == pageId);
                        if (page != null)
                        {
                            lock (StaticQueue)
                            {
                                StaticQueue.Clear();
                            }

                            CurrentShownPage = page;
                            CurrentPage = page;

                            Execute();
                        }
                    }
                }
            }
            else
            {
                ExpectedPageId = -1;
            }

            Interlocked.Increment(ref ForceRefresh);
        }

        /// <summary>
        /// Only releases on the page currently shown and on a known component are handled, with the
        /// same 100 ms debounce as XY touches. The component's click action runs under the lock,
        /// and an input named nextion&lt;index&gt;_&lt;page&gt;.&lt;component&gt; is raised on a
        /// separate task, outside the lock.
        /// </summary>
        void Disp_TouchEvent(object sender, TouchEventArgs args)
        {
            var page = CurrentShownPage;

            if (page != null && page.NextionId == args.PageId)
            {
                var compName = page.GetComponentName(args.ControlIndex);

                if (compName != null && !args.Press)
                {
                    lock (this)
                    {
                        if (lastXYEvent + 100 > Environment.TickCount)
                        {
                            Logging.Current.Info(compName + " Debounced (skipped)");
                            return;
                        }

                        Logging.Current.Info(compName + " Pressed");
                        var actionName = GetClickAction(page.Name, compName);
                        if (actionName != null) ExecuteAction(actionName);

                        Task.Factory.StartNew(() =>
                        {

                            this.PluginManager.TriggerInput("nextion" + NextionIndex.ToString() + "_" + page.Name + "." + compName, typeof(NextionPlugin), PressType.ShortPress);
                        });
                        lastXYEvent = Environment.TickCount;
                    }
                }
            }
        }

        /// <summary>
        /// Hotspots are tested from last to first, so later entries win where they overlap. Edges
        /// include left/top and exclude right/bottom: X=10, W=20 covers 10 to 29. The first hotspot
        /// whose action ExecuteAction recognizes starts the 100 ms debounce; unrecognized actions
        /// fall through to hotspots further down the list.
        /// </summary>
        void Disp_TouchXYEvent(object sender, TouchEventXYArgs args)
        {
            if (args.Press) return;

            lock (this)
            {
                if (lastXYEvent + 100 > Environment.TickCount)
                    return;

                var page = CurrentShownPage;
                if (page == null)
                    return;
                var hs = page.GetHotSpots();
                for (var i = hs.Count - 1; i >= 0; i--)
                {
                    var h = hs[i];

                    if (args.X >= h.X && args.X < h.X + h.W
                        && args.Y >= h.Y && args.Y < h.Y + h.H)
                    {

                        var action = h.Action;

                        if (ExecuteAction(action))
                        {
                            lastXYEvent = Environment.TickCount;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Built-in names are matched case-insensitively, while "goto:&lt;page&gt;" compares page
        /// names exactly. A bare "goto:" falls through to the generated-action lookup. Returns
        /// whether the action was recognized; navigation actions only set ChangePageAction for the
        /// next Execute.
        /// </summary>
        bool ExecuteAction(string action)
        {
            lock (this)
            {
                if (string.Equals(action, "nextpage", StringComparison.OrdinalIgnoreCase))
                {
                    ChangePageAction = 1;
                    return true;
                }
                else if (string.Equals(action, "previouspage", StringComparison.OrdinalIgnoreCase))
                {
                    ChangePageAction = 2;
                    return true;
                }
                else if (string.Equals(action, "back", StringComparison.OrdinalIgnoreCase))
                {
                    ChangePageAction = 3;
                    return true;
                }
                else if (action.StartsWith("goto:") && !action.EndsWith(":"))
                {
                    gotopage = Pages.FirstOrDefault(i => i.Name.Equals(action.Substring(5)));

                    ChangePageAction = 4;
                    return true;
                }
                else
                {
                    if (this.PluginManager.GeneratedActions.ContainsKey(action))
                    {
                        this.PluginManager.TriggerAction(action);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the first page, in Pages order, with any condition binding evaluating above 0 (0
        /// is the fallback value), or returns null.
        /// </summary>
        PageType GetConditionScreen()
        {
            PageType newPage = default(PageType);
            newPage = Pages.FirstOrDefault(i => i.GetConditionToPageBindings().Any(j => ParseValueOrDefault(j, 0) > 0));
            
            if (newPage != null)
            {
                if (lastConditionPage == null || lastConditionPage.NextionId != newPage.NextionId)
                {
                    return newPage;
                }
                lastConditionPage = newPage;
            }
            else
            {
                lastConditionPage = default(PageType);
            }

            return newPage;
        }

        /// <summary>
        /// Defaults CurrentPage to the first page. If that page does not suit the game state
        /// (in-game while running, idle otherwise) and is not IsSkip, it moves to the first page of
        /// the right mode when one exists; otherwise the page is kept.
        /// </summary>
        PageType GetCurrentPage()
        {
            if (CurrentPage == null) CurrentPage = Pages.FirstOrDefault();
            PageType page = CurrentPage ?? Pages.FirstOrDefault();


            if (PluginManager.LastData.GameRunning)
            {
                if(!page.IsInGame && !page.IsSkip)
                {
                    var nPage = RunningPages.FirstOrDefault();
                    if (nPage != null)
                        CurrentPage = nPage;
                }

            }
            else if (!PluginManager.LastData.GameRunning && !page.IdIdle && !page.IsSkip)
            {
                var nPage = IdlePages.FirstOrDefault();
                if (nPage != null)
                    CurrentPage = nPage;
            }
    
            return CurrentPage;
        }

        /// <summary>
        /// Starts the head's timer on first display and discards the head once firstDisplay + delay
        /// has passed, then recurses to check the next item. Example: delay 3000 shown at tick
        /// 10000 stays until the tick passes 13000. The recursion re-enters the lock, which Monitor
        /// allows on the same thread.
        /// </summary>
        PageType GetStaticScreen()
        {
            PageType newPage = default(PageType);

            if (StaticQueue.Count > 0)
            {
                lock (StaticQueue)
                {
                    if (StaticQueue.Count > 0)
                    {
                        StaticQueueItem<PageType> topStaticscreen = StaticQueue.Peek();

                        if (topStaticscreen.firstDisplay == -1)
                        {
                            topStaticscreen.firstDisplay = Environment.TickCount;
                        }

                        if (topStaticscreen.firstDisplay + topStaticscreen.delay < Environment.TickCount)
                        {
                            StaticQueue.Dequeue();
                            return GetStaticScreen();
                        }
                        else
                            newPage = topStaticscreen.page;
                    }
                }
            }

            return newPage;
        }


        /// <summary>
        /// Drops static screens, makes gotopage current and switches the display at once. A null
        /// gotopage leaves the display as is, and GetCurrentPage then falls back to the first page.
        /// </summary>
        private void GotoPage()
        {
            StaticQueue.Clear();
            CurrentPage = gotopage;
            SetCurrentPage(CurrentPage);
        }

        /// <summary>
        /// Each page binding whose event name matches case-insensitively enqueues that page as a
        /// static screen for the binding's Duration. A null name never matches, and exceptions are
        /// discarded.
        /// </summary>
        private void Manager_EventTriggered(PluginManager source, string eventname)
        {
            try
            {
                if (Pages != null)
                {
                    foreach (var item in Pages)
                    {
                        foreach (var binding in item.GetEventToPageBindings())
                        {
                            if ((binding.EventName ?? "").Equals(eventname, StringComparison.InvariantCultureIgnoreCase))
                            {
                                EnqueueStaticScreen(item, binding.Duration);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
