/*
 * Observable list of one command type that keeps a reference to its owning protocol definition and
 * two flags, fixed at construction, saying whether its commands may take an axis value and whether
 * they may wait for a response.
 */
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using System.Collections.ObjectModel;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class CommandCollection<T> : ObservableCollection<T>, ICommandCollection where T : GenericCommand
    {
        public GenericProtocolDefinitionV2 Definition { get; }

        public CommandCollection(GenericProtocolDefinitionV2 definition, bool acceptAxisValue, bool acceptWaitForResponse)
        {
            AcceptAxisValue = acceptAxisValue;
            AcceptWaitForResponse = acceptWaitForResponse;
            Definition = definition;
        }

        public bool AcceptWaitForResponse { get; }

        public bool AcceptAxisValue { get; }
    }


}
