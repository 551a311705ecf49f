/*
 * Wraps a group of child containers as a brightness effect: it gets the group's combined output
 * from the base class, then dims every non-null matrix in it by half before passing it on. The
 * group is always active and never asks for a black backdrop. StartOpacity and EndOpacity raise
 * change notifications when set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using GameReaderCommon;
using GongSolutions.Wpf.DragDrop;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    [ContainerMetadata(80, "Brightness animation", "Adds a brightness animation", "Effects", false, true)]
    public class OpacityPulseGroupContainer : GroupContainerBase, IMatrixContainerGroup, IDropTarget, IConditionalGroup
    {
        private int _startOpacity = 100;
        public int StartOpacity { 
            get => _startOpacity;
            set
            {
                // Setting the same value again returns early, so no change notification is raised.
                if (_startOpacity == value) return;

                _startOpacity = value;
                OnPropertyChanged(nameof(StartOpacity));
            }
        }

        private int _endOpacity;
        
        public int EndOpacity           
        { 
            get => _endOpacity;
            set
            {
                if (_endOpacity == value) return;

                _endOpacity = value;
                OnPropertyChanged(nameof(EndOpacity));
            }
        }
        public double Duration = 100;
        public override MultiMatrixResult GetResult(LedsGameData data, bool parentEnabled, List<RGBMatrixProfile> includedFrom)
        {
            var res = base.GetResult(data, parentEnabled, includedFrom);
            // Scales each matrix by 0.5; null entries in the result array are skipped.
            foreach (var matrix in res.GetResults()) matrix?.ChangeBrightness(0.5);
            return res;
        }

        /// <summary>
        /// With false, GetGroupResult lays no black backdrop, so lower layers show through pixels
        /// the children leave empty.
        /// </summary>
        public override bool RequireBackgroundClear() => false;

        protected override bool IsActive(LedsGameData data) => true;
    }
}
