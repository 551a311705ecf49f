/*
 * Enables its content while a game is running and the current car matches the chosen CarChoice.
 * The container name follows the selection: both CarChoice's OnChange event and the CarModel
 * setter raise a ContainerName notification. Once a model is set, the name shows it. The choice is
 * also exposed through ITestDataCarChoiceProvider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "When car is the selected model", "Enable content for the selected car model", groupPath: "Conditional groups - Game status", enableAdditionnalGroupEditor: true)]
    public class GameCarModelGroupContainer : ConditionnalGroupContainer, ITestDataCarChoiceProvider
    {
        /// <summary>
        /// Yields at most one item, and nothing when the choice is not set.
        /// </summary>
        public IEnumerable<CarChoice> GetAllCarChoices()
        {
            if(CarChoice.IsSet)
                yield return CarChoice;
        }

        /// <summary>
        /// Get-only, so the instance whose OnChange the constructor subscribes to is never
        /// replaced.
        /// </summary>
        public CarChoice CarChoice { get; } = new CarChoice();

        public GameCarModelGroupContainer() : base() {
            this.CarChoice.OnChange += (s, e) => RaisePropertyChanged(nameof(ContainerName));
        }

        protected override bool IsActive(LedsGameData data)
        {
            // Both conditions must hold: with no game running, the group stays off even if the car
            // data would match.
            return data.GameRunning && data.IsMatch(CarChoice);
        }

        public string CarModel
        {
            get => CarChoice.CarModel;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and notifies.
                if (string.Equals(CarModel, value, StringComparison.Ordinal))
                    return;

                CarChoice.CarModel = value;
                RaisePropertyChanged(nameof(ContainerName));
                RaisePropertyChanged(nameof(CarModel));
            }
        }

        [JsonIgnore()]
        public override Control AdditionnalGroupEditor => new CarModelGroup();

        public override string ContainerName 
        {
            get
            {
                // An empty or whitespace-only model falls back to the base name.
                if (!string.IsNullOrWhiteSpace(CarModel))
                {
                    return $"When car is {CarChoice.CarModel}";
                }
                return base.ContainerName;
            }
        }
    }
}
