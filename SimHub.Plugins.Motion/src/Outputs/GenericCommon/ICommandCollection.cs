/*
 * An observable, non-generic list of commands that also exposes its protocol definition and flags
 * for accepting axis values and response waits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public interface ICommandCollection : INotifyCollectionChanged, IList
    {
        bool AcceptAxisValue { get; }
        GenericProtocolDefinitionV2 Definition { get; }
        bool AcceptWaitForResponse { get; }
    }
}
