/*
 * Plain settings record identifying a template by id, version and source preset; unset id and
 * version default to Guid.Empty and 0.
 */
using System;

namespace Simhub.Plugins.Motion.Settings
{
    public class MotionProfileTemplateSource
    {
        public Guid TemplateId { get; set; } = Guid.Empty;
        public int Version { get; set; } = 0;
        public string SourcePreset { get; set; }
    }
}
