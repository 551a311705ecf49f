/*
 * Keeps the axis mappings for one role and combines their corrected values into FinalValue. Any
 * add or removal on Mappings sets MultipleCombination and recomputes the result. AddAxis either
 * builds a mapping from an AxisMap or adopts an existing model, skipping duplicates.
 * GetCombination reports the mode a mapping effectively uses under the current count.
 */
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    public class AxisMappingModelList : INotifyPropertyChanged
    {
        public AxisMappingModelList(MapperAssitantModel model)
        {
            // The handler is subscribed before anything is added, so the first Add already
            // recomputes FinalValue.
            this.Mappings.CollectionChanged += Mappings_CollectionChanged;
            this.Model = model;
        }

        private void Mappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This is true once there are two or more mappings, and it switches both AxisUpdated
            // and GetCombination from plain Max to per-mode combining.
            this.MultipleCombination = this.Mappings.Count > 1;
            this.AxisUpdated();
        }

        public ObservableCollection<AxisMappingModel> Mappings { get; } = new ObservableCollection<AxisMappingModel>();

        public double FinalValue { get; set; }

        public bool MultipleCombination { get; set; }

        public bool AnyCombination
        {
            get { return this.MultipleCombination; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MapperAssitantModel Model { get; }

        public ControllerSourceMapping ControllerSourceMapping { get; internal set; }

        public string RoleName { get; internal set; }

        internal void AddAxis(AxisMap source, CombinationMode combinationMode = CombinationMode.Max)
        {
            var newModel = new AxisMappingModel(this, this.ControllerSourceMapping);

            newModel.ControllerSourceMapping = this.ControllerSourceMapping;
            // A null source gives Axis.None, Movement.None and the 0 to 100 range.
            newModel.SourceAxis = source?.AxisName ?? Axis.None;
            newModel.Movement = source?.Direction ?? Movement.None;
            newModel.MinValue = source?.MinValue ?? 00.0D;
            newModel.MaxValue = source?.MaxValue ?? 100.0D;
            // Like the lines above, these read source only when it is present; otherwise the model keeps its defaults.
            if (source != null)
            {
                newModel.UseSplineFilter = source.UseSplineFilter;
                newModel.SplineFilter = source.SplineFilter.JsonClone();
            }
            // Only grouped maps carry a combination mode, and the weight goes only to the field of
            // the chosen mode; a Max mode takes no weight.
            if(source is GroupedAxisMap groupedAxisMap)
            {
                newModel.CombinationMode = combinationMode;
                if(combinationMode == CombinationMode.Average)
                    newModel.AveragingWeight = groupedAxisMap?.Weight ?? 100.0D;
                if (combinationMode == CombinationMode.Sum)
                    newModel.SumWeight = groupedAxisMap?.Weight ?? 100.0D;
            }

            newModel.Owner = this;
            // Owner is set before Add because Add raises CollectionChanged, which recomputes at
            // once.
            Mappings.Add(newModel);
        }

        internal void AddAxis(AxisMappingModel axisMappingModel)
        {
            // A mapping with the same SourceAxis and Movement as an existing one is silently
            // ignored, and its Owner is left unchanged.
            var matchingSourceModels = this.Mappings.Where(i => i.SourceAxis == axisMappingModel.SourceAxis && i.Movement == axisMappingModel.Movement).ToList();
            if(matchingSourceModels.Any())
                return;

            axisMappingModel.Owner = this;
            Mappings.Add(axisMappingModel);
        }

        internal void AxisUpdated()
        {
            var finalValue = 0.0D;

            if (MultipleCombination == false)
            {
                // With zero or one mapping, the result is that mapping's corrected value, or 0
                // when the list is empty.
                finalValue = this.Mappings.Select(i => i.CorrectedValue).DefaultIfEmpty(0.0D).Max();
            }
            else
            {
                // Modes are combined separately and the largest wins. Example: Sum 50 at weight 50
                // gives 25; Average 40 at weight 100 and 80 at weight 300 gives 28000/400 = 70;
                // Max 60 gives 60; the final value is 70.
                var sumValue =       this.Mappings.Where(i => i.CombinationMode == CombinationMode.Sum)    .Select(i => i.CorrectedValue * i.SumWeight / 100.0D).DefaultIfEmpty(0.0D).Sum();
                // With no averaged mappings the total weight defaults to 1, so the division yields
                // 0 instead of dividing by zero.
                var avgTotalWeights =this.Mappings.Where(i => i.CombinationMode == CombinationMode.Average).Select(i => (double)(i.AveragingWeight)     ).DefaultIfEmpty(1.0D).Sum();
                var avgValue =      (this.Mappings.Where(i => i.CombinationMode == CombinationMode.Average).Select(i => i.CorrectedValue * (i.AveragingWeight)).DefaultIfEmpty(0.0D).Sum()) / avgTotalWeights;
                var maxValue =       this.Mappings.Where(i => i.CombinationMode == CombinationMode.Max)    .Select(i => i.CorrectedValue                       ).DefaultIfEmpty(0.0D).Max();
                finalValue = Math.Max(Math.Max(sumValue, maxValue), avgValue);
            }

            this.FinalValue = finalValue;
        }

        internal CombinationMode GetCombination(AxisMappingModel axisMapping)
        {
            if (MultipleCombination == false)
                return CombinationMode.Max;

            // A mode held by only this one mapping is reported as Max. Example: with two Sum
            // mappings and one Average mapping, the Average one reports Max.
            var theNumber        = this.Mappings.Count(i => i.CombinationMode == axisMapping.CombinationMode);
            var isOfThatType     = theNumber <= 1;
            if (isOfThatType)
                return CombinationMode.Max;
            
            return axisMapping.CombinationMode;
        }
    }
}
