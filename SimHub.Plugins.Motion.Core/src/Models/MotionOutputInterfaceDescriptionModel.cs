/*
 * Pairs an output implementation's runtime type with the description that one of its instances
 * reports.
 */
using SimHub.Plugins.Motion.Contracts;
using System;

namespace SimHub.Plugins.Motion.Core.Models
{
    public class MotionOutputInterfaceDescriptionModel
    {
        /// <summary>
        /// The type lets callers create that output later, and the description can be shown without
        /// making another instance.
        /// </summary>
        public MotionOutputInterfaceDescriptionModel(Type interfaceType, MotionOutputInterfaceDescription description)
        {
            InterfaceType = interfaceType;
            Description = description;
        }

        public Type InterfaceType { get; }
        public MotionOutputInterfaceDescription Description { get; }
    }
}
