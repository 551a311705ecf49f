/*
 * Effect group that cuts a repeating pattern of cleared LEDs into its content's result. The
 * pattern repeats every LedBlockSize + BlankSize LEDs: the first LedBlockSize of each period are
 * kept and the rest are made transparent. The group is always active and never asks for a
 * background clear. Each setter returns early on an unchanged value and otherwise calls
 * OnProfileUpdated.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups {
    [ContainerMetadata(80, "Blank leds pattern", "Create a repetitive pattern with cleared leds", "Effects")]
    public class KeepXOfYGroupContainer : GroupContainerBase, IEffectGroup {
        /// <summary>
        /// JsonIgnore keeps the editor out of saved profiles, and each get builds a new
        /// PatternGroup control.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override System.Windows.Controls.Control AdditionnalGroupEditor { get => new UI.Group.PatternGroup(); }
        
        private Color _blankColor = Color.Transparent;

        public Color BlankColor {
            get => _blankColor;
            set {
                if(_blankColor == value) {
                    return;
                }
                _blankColor = value;
                OnProfileUpdated(nameof(BlankColor));
            }
        }

        private int _blankSize = 1;

        public int BlankSize {
            get => _blankSize;
            set {
                if (_blankSize == value) {
                    return;
                }
                _blankSize = value;
                OnProfileUpdated(nameof(BlankSize));
            }
        }

        private int _ledBlockSize = 1;

        public int LedBlockSize {
            get => _ledBlockSize;
            set {
                if (_ledBlockSize == value) {
                    return;
                }
                _ledBlockSize = value;
                OnProfileUpdated(nameof(LedBlockSize));
            }
        }

        protected override bool IsActive(LedsGameData data) {
            return true;
        }

        public override bool RequireBackgroundClear() {
            return false;
        }

        public override LedResult SetResultBase(LedsGameData data, LedResult result, List<Profile> includedFrom) {
            // The bound is inclusive, so the LED at GetMaximumLedIndex is also tested. The
            // incoming result is changed in place and returned.
            for (int i = 0; i <= result.GetMaximumLedIndex(); i++) {
                // Worked example: with LedBlockSize 2 and BlankSize 1 the period is 3, and i % 3
                // >= 2 clears indices 2, 5, 8 and so on. The two sizes must not add up to zero,
                // because the modulo would throw.
                if (i % (LedBlockSize + BlankSize) >= LedBlockSize) {
                    result[i] = Color.Transparent;
                }
            }

            return result;
        }
    }
}
