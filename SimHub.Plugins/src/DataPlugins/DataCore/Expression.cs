/*
 * Describes one expression by its code, name, referenced assembly names and core flag, and gives
 * each new instance a random Id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.DataPlugins.DataCore
{
    [AddINotifyPropertyChangedInterface]
    public class Expression
    {
        #region Constructor / Destructor

        public Expression()
        {
            this.Assemblies = new List<string>();
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Json.NET skips this, so a deserialized expression keeps the new Guid from its
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public Guid Id { get; set; }
        public List<string> Assemblies { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsCore { get; set; }
        #endregion
    }
}
