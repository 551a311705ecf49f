/*
 * Chooses what a dash shows on each update. The base is a rotating list of screens, filtered by
 * whether a game is running and tracked by one index for each case. A queue of timed static
 * screens overrides that list. Actions registered through the plugin manager move the indexes or
 * change the queue. ShowDisplay then renders through the abstract DisplayScreen and calls
 * ShowAnnounce when an announcable screen is new or still inside its announce window. A queued
 * screen's end time starts only when GetCurrentStaticDisplay first reads it at the head, so each
 * entry gets its full duration in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACToolsUtilities.UI;
using SerialDash;

namespace SimHub.Plugins.OutputPlugins.Dash;

public abstract class DisplayManager<T> where T : DisplayBase
{
    /// <summary>
    /// LastScreen is the screen last drawn from the rotating list, and LastScreenFirstDisplayed is
    /// the frame time when it first appeared there; together they decide whether its announce is
    /// repeated.
    /// </summary>
    protected T LastScreen;
    protected DateTime LastScreenFirstDisplayed;
    /// <summary>
    /// Same pair for the static queue, compared against wall-clock time rather than frame time.
    /// </summary>
    protected T LastStaticScreen;
    protected DateTime LastStaticScreenFirstDisplayed;
    /// <summary>
    /// 屏幕队列
    /// </summary>
    protected Queue<StaticDisplay<T>> _StaticScreens = new();
    protected PluginManager pluginManager;

    /// <summary>
    /// Neither index is kept in range here: Next and Previous may push it past the list or below
    /// zero, and DisplayScreen normalises it on the next render.
    /// </summary>
    protected int ScreenIndex;
    protected int ScreenIndexIdle;
    /// <summary>
    /// Every navigation sets Started back to false.
    /// </summary>
    protected Blinker ScreenBlinker = new();
    protected DateTime staticScreenEnd = DateTime.MinValue;

    public DisplayManager(PluginManager manager)
    {
        this.pluginManager = manager;
    }

    /// <summary>
    /// 获取当前静态屏幕
    /// </summary>
    protected T StaticDisplay => this.GetCurrentStaticDisplay();



    public void ClearStaticScreens()
    {
        this._StaticScreens.Clear();
    }

    /// <summary>
    /// 创建屏幕切换动作
    /// </summary>
    /// <param name="pluginManager"></param>
    /// <param name="displays"></param>
    /// <param name="prefix"></param>
    public void CreateActions(PluginManager pluginManager, IEnumerable<T> displays, string prefix)
    {
        pluginManager.AddAction<SerialDashPlugin>(prefix + "NextScreen", (m, actionname) => { this.NextDisplay(); });
        pluginManager.AddAction<SerialDashPlugin>(prefix + "PreviousScreen", (m, actionname) => { this.PreviousDisplay(); });
        pluginManager.AddAction<SerialDashPlugin>(prefix + "GoToFirstScreen", (m, actionname) => { this.GoToFirstDisplay(); });
        foreach (var screen in displays)
        {
            // The first and third callbacks pin this screen with GoToDisplay and the second lets
            // it go with ReleaseDisplay; each lambda captures its own loop variable, so every
            // action targets its own screen.
            pluginManager.AddAction<SerialDashPlugin>(prefix + "DisplayScreen_" + screen.ScreenName, false, (m, actionname) => { GoToDisplay(screen); }, (m, actionname) => { this.ReleaseDisplay(screen); }, (m, actionname) => { GoToDisplay(screen); });
            // The 1000 and 3000 here are milliseconds; ShowStaticDisplay turns them into seconds
            // for the queue.
            pluginManager.AddAction<SerialDashPlugin>(prefix + "DisplayScreenFor1s_" + screen.ScreenName, (m, actionname) => { this.ShowStaticDisplay(screen, 1000); });
            pluginManager.AddAction<SerialDashPlugin>(prefix + "DisplayScreenFor3s_" + screen.ScreenName, (m, actionname) => { this.ShowStaticDisplay(screen, 3000); });
        }
    }

    private void GoToScreen(T screen)
    {
    }

    /// <summary>
    /// 加入队列
    /// </summary>
    /// <param name="screen"></param>
    public void EnqueueStaticDisplay(T screen, double time)
    {
        // The lock covers both the head check and the enqueue.
        lock (this._StaticScreens)
        {
            // Only the head is compared: asking again for the screen already showing pushes its
            // end to now plus time instead of queueing a duplicate, while a match deeper in the
            // queue still gets a second entry.
            if (this._StaticScreens.Count > 0 && this._StaticScreens.Peek().Display == screen)
            {
                this._StaticScreens.Peek().DateEnd = DateTime.Now.AddSeconds(time);
            }
            else
            {
                // DateEnd of MinValue marks an entry whose timer has not started yet.
                this._StaticScreens.Enqueue(new() { Duration = time, DateEnd = DateTime.MinValue, Display = screen });
            }
        }
    }


    /// <summary>
    /// 获取当前显示的静态屏幕并处理过期
    /// </summary>
    /// <returns></returns>
    public T GetCurrentStaticDisplay()
    {
        if (this._StaticScreens.Count > 0)
        {
            var p = this._StaticScreens.Peek();
            // 已经到时间
            if (p.DateEnd != DateTime.MinValue && DateTime.Now > p.DateEnd)
            {
                this._StaticScreens.Dequeue();
            }
        }

        if (this._StaticScreens.Count > 0)
        {
            var p = this._StaticScreens.Peek();
            if (this._StaticScreens.Count > 0 && p.DateEnd == DateTime.MinValue)
            {
                // This starts the clock for a fresh head: with Duration 3 it ends 3 s after this
                // first read.
                p.DateEnd = DateTime.Now.AddSeconds(p.Duration);
            }
        }


        if (this._StaticScreens.Count > 0)
        {
            return this._StaticScreens.Peek().Display;
        }

        // Returning default means no static screen is active.
        return default;
    }

    /// <summary>
    /// 跳转到指定屏幕
    /// </summary>
    /// <param name="screen"></param>
    public void GoToDisplay(T screen, bool enqueue = true)
    {
        // Any queued screens are discarded and this one is queued for 999999 seconds (about 11.6
        // days), so it stays until something clears the queue.
        ClearStaticScreens();
        EnqueueStaticDisplay(screen, 999999);
        this.staticScreenEnd = DateTime.MaxValue;
        this.ScreenBlinker.Started = false;
    }

    /// <summary>
    /// 跳转到第一个屏幕
    /// </summary>
    public void GoToFirstDisplay()
    {
        this.ClearStaticScreens();
        this.ScreenBlinker.Started = false;
        // Only the index for the current game state is reset; the other keeps its position.
        if (this.pluginManager.Status.GameRunning)
        {
            this.ScreenIndex = 0;
        }
        else
        {
            this.ScreenIndexIdle = 0;
        }
    }

    public void NextDisplay()
    {
        // Reading StaticDisplay can expire or start the queue head. When a static screen is up,
        // Next only dismisses it and does not advance.
        if (this.StaticDisplay != null)
        {
            this.ClearStaticScreens();
            return;
        }

        this.ScreenBlinker.Started = false;
        if (this.pluginManager.Status.GameRunning)
        {
            this.ScreenIndex++;
        }
        else
        {
            this.ScreenIndexIdle++;
        }
    }

    public void PreviousDisplay()
    {
        if (this.StaticDisplay != null)
        {
            this.ClearStaticScreens();
            return;
        }
        this.ScreenBlinker.Started = false;
        if (this.pluginManager.Status.GameRunning)
        {
            // The index can go negative here; DisplayScreen clamps it to 0 rather than wrapping,
            // so from index 0 Previous shows screen 0 again.
            this.ScreenIndex--;
        }
        else
        {
            this.ScreenIndexIdle--;
        }
    }

    public void ReleaseDisplay(T display)
    {
        // Only the screen at the head of the queue is released; a request for any other screen
        // does nothing.
        if (this.StaticDisplay == display)
        {
            ClearStaticScreens();
            this.ScreenBlinker.Started = false;
        }
    }

    /// <summary>
    /// 显示屏幕并返回屏幕
    /// </summary>
    /// <param name="gameRunning"></param>
    /// <param name="displays"></param>
    /// <param name="announceTime"></param>
    /// <param name="dash"></param>
    public T ShowDisplay(bool gameRunning, IEnumerable<T> displays, double announceTime, MultipleSerialDashController dash)
    {
        T result = default;
        ///
        /// 正常游戏显示
        /// 
        if (gameRunning)
        {
            // The rotating list is rendered even when a static screen will take over below, so its
            // index stays normalised and its screens are drawn before the static one.
            var screens = displays.Where(i => i.GameRunningScreen).ToList();
            this.ScreenIndex = this.DisplayScreen(this.pluginManager, screens, this.ScreenIndex, announceTime, dash);
            // When the filtered list is empty, DisplayScreen returns the index unchanged and
            // result stays default.
            if (this.ScreenIndex >= 0 && this.ScreenIndex < screens.Count)
            {
                result = screens[this.ScreenIndex];
            }
        }
        else
        {
            var screens = displays.Where(i => i.GameNotRunningScreen).ToList();
            this.ScreenIndexIdle = this.DisplayScreen(this.pluginManager, screens, this.ScreenIndexIdle, announceTime, dash);
            if (this.ScreenIndexIdle >= 0 && this.ScreenIndexIdle < screens.Count)
            {
                result = screens[this.ScreenIndexIdle];
            }
        }

        ///
        /// 静态屏幕
        /// 
        var staticscreen = this.GetCurrentStaticDisplay();
        if (staticscreen != null)
        {
            this.DisplayScreen(this.pluginManager, staticscreen, dash);
            var needshowannounce = false;
            // 静态屏幕
            if (ReferenceEquals(LastStaticScreen, staticscreen))
            {
                // The announce repeats while the screen is within announceTime seconds of first
                // appearing: with announceTime 2, every call in the first 2 s shows it.
                if (this.LastStaticScreenFirstDisplayed > DateTime.Now.AddSeconds(-announceTime))
                {
                    needshowannounce = true;
                }
            }
            else
            {
                this.LastStaticScreenFirstDisplayed = DateTime.Now;
                this.LastStaticScreen = staticscreen;
                needshowannounce = true;
            }

            if (staticscreen is IAnnouncableDisplay && needshowannounce)
            {
                this.ShowAnnounce(dash, staticscreen as IAnnouncableDisplay);
            }

            result = staticscreen;
        }
        else
        {
            // Clearing this makes the next static screen, even the same one, count as new and
            // announce again.
            this.LastStaticScreen = default;
        }

        return result;
    }

    /// <summary>
    /// 显示静态屏幕
    /// </summary>
    /// <param name="screen"></param>
    /// <param name="milliseconds"></param>
    public void ShowStaticDisplay(T screen, int milliseconds)
    {
        // For example, 3000 ms becomes 3.0 s.
        EnqueueStaticDisplay(screen, milliseconds / 1000.0);
    }

    protected abstract void DisplayScreen(PluginManager pluginManager, T screen, MultipleSerialDashController dash);

    /// <summary>
    /// The first screen of the list is drawn before the current one, so when the current screen is
    /// the first it is drawn twice.
    /// </summary>
    protected virtual void DisplayScreen(PluginManager pluginManager, T firstscreen, T currentscreen, MultipleSerialDashController dash)
    {
        DisplayScreen(pluginManager, firstscreen, dash);
        DisplayScreen(pluginManager, currentscreen, dash);
    }

    /// <summary>
    /// Normalises the index by clamping negatives to 0 and then taking it modulo the count: with 3
    /// screens, index 4 becomes 1. It draws that screen, handles its announce, and returns the
    /// normalised index, or the index unchanged when the list is empty.
    /// </summary>
    int DisplayScreen(PluginManager pluginManager, IEnumerable<T> Display, int CurrentScreenIndex, double announceTime, MultipleSerialDashController dash)
    {
        var RunningScreens = Display.ToList();
        var result = CurrentScreenIndex;
        var NeedShowAnnounce = false;
        if (RunningScreens.Count > 0)
        {
            CurrentScreenIndex = Math.Max(0, CurrentScreenIndex);
            CurrentScreenIndex = CurrentScreenIndex % RunningScreens.Count;
            T screen = RunningScreens[CurrentScreenIndex];
            this.DisplayScreen(pluginManager, RunningScreens[0], screen, dash);
            if (ReferenceEquals(LastScreen, screen))
            {
                // This uses game frame time. When LastData is null the lifted comparison is false,
                // so the announce is not repeated.
                if (LastScreenFirstDisplayed > pluginManager.LastData?.FrameTime.AddSeconds(-announceTime))
                {
                    NeedShowAnnounce = true;
                }
            }
            else
            {
                // Falls back to wall-clock time when there is no frame data.
                this.LastScreenFirstDisplayed = pluginManager.LastData?.FrameTime ?? DateTime.Now;
                this.LastScreen = screen;
                NeedShowAnnounce = true;
            }

            if (screen is IAnnouncableDisplay && NeedShowAnnounce)
            {
                this.ShowAnnounce(dash, screen as IAnnouncableDisplay);
            }

            result = CurrentScreenIndex;
        }

        return result;
    }

    protected abstract void ShowAnnounce(MultipleSerialDashController dash, IAnnouncableDisplay screen);
}
