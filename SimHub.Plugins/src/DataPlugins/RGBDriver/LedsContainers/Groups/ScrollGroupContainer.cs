/*
 * Effect group that rotates its content's LED colors one position every Delay milliseconds,
 * counted from EnabledSince. SetResultBase takes the frame time of the plugin manager's last data,
 * or the local clock when either is null, and hands it to the direction method chosen by
 * ScrollMode. Each direction builds a new LedResult that keeps the incoming Position and the
 * group's HSLPreference, and fills it from the input at an offset. The group is always active and
 * never asks for a background clear.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups {
    [ContainerMetadata(100, "Scroll group", "Scrolls group content", "Effects")]
    public class ScrollGroupContainer : GroupContainerBase, IEffectGroup {
        /// <summary>
        /// Milliseconds per one-LED step, 200 by default.
        /// </summary>
        private int _delay = 200;
        private ScrollMode _scrollMode;

        [Newtonsoft.Json.JsonIgnore]
        public override System.Windows.Controls.Control AdditionnalGroupEditor { get => new UI.Group.ScrollGroup(); }

        public int Delay {
            get => _delay;
            set {
                if (_delay == value) {
                    return;
                }
                _delay = value;
                OnProfileUpdated(nameof(Delay));
            }
        }

        public override bool RequireBackgroundClear() {
            return false;
        }

        /// <summary>
        /// Mode and label pairs for the editor's list. JsonIgnore keeps them out of saved profiles.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<KeyValuePair<ScrollMode, string>> Modes {
            get {
                yield return new KeyValuePair<ScrollMode, string>(ScrollMode.LeftToRight, "Left to right");
                yield return new KeyValuePair<ScrollMode, string>(ScrollMode.RightToLeft, "Right to left");
            }
        }

        public ScrollMode ScrollMode {
            get => _scrollMode;
            set {
                if (_scrollMode == value) {
                    return;
                }
                _scrollMode = value;
                OnProfileUpdated(nameof(ScrollMode));
            }
        }

        protected override bool IsActive(LedsGameData data) {
            return true;
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult res, List<Profile> includedFrom) {
            var referenceTime = PluginManager.Instance?.LastData?.FrameTime ?? DateTime.Now;

            LedResult result = null;

            // A ScrollMode other than the two listed cases leaves result null, and null is
            // returned.
            switch(this.ScrollMode) {
                case ScrollMode.LeftToRight:
                    result = LeftToRight(res, referenceTime);
                    break;
                case ScrollMode.RightToLeft:
                    result = RightToLeft(res, referenceTime);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Holds the offset last computed by either direction.
        /// </summary>
        int lastOffset;
        
        private LedResult RightToLeft(LedResult res, DateTime referenceTime) {
            LedResult result = new LedResult(HSLPreference) { Position = res.Position };

            int ledMax = res.GetMaximumLedIndex();
            int ledCount = ledMax + 1;

            // With fewer than two LEDs the returned result is new and takes no colors from res.
            if(ledMax >= 1) {

                // Worked example: Delay 200 and 1050 ms since EnabledSince give 5.25, truncated to
                // 5 steps; with 4 LEDs the offset is 5 % 4 = 1.
                int offset = (int)(Math.Truncate((referenceTime - EnabledSince).TotalMilliseconds / Delay)) % ledCount;

                if(offset != lastOffset) {
                    lastOffset = offset;
                }

                for(int i = 0; i < ledCount; i++) {
                    // Output LED i takes input LED i + offset, so content moves toward lower
                    // indices. With offset 1 and 4 LEDs, result[0] = res[1] and result[3] =
                    // res[0].
                    result[i] = res[(i + offset) % ledCount];
                }

            }

            return result;
        }

        private LedResult LeftToRight(LedResult res, DateTime referenceTime) {
            LedResult result = new LedResult(HSLPreference) { Position = res.Position };

            int ledMax = res.GetMaximumLedIndex();
            int ledCount = ledMax + 1;

            if (ledMax >= 1) {
                
                int offset = (int)(Math.Truncate((referenceTime - EnabledSince).TotalMilliseconds / Delay)) % ledCount;

                if (offset != lastOffset) {
                    lastOffset = offset;
                }

                for (int i = 0; i < ledCount; i++) {
                    // Adding ledCount keeps the index non-negative before the modulo. With offset
                    // 1 and 4 LEDs, result[0] = res[3] and result[1] = res[0], so content moves
                    // toward higher indices.
                    result[i] = res[(i + ledCount - offset) % ledCount];
                }

            }

            return result;
        }
    }
}
