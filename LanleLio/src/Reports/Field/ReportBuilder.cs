/*
 * Joins the bytes of its fields, in the order they were added, into one unpadded payload; fitting
 * it to a report length is left to the caller. Null fields are ignored when added, and fields that
 * return null bytes are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleLio.Reports.Field
{
    /// <summary>
    /// Builds the raw payload of HID output reports.
    /// </summary>
    public sealed class ReportBuilder
    {
        private readonly List<IReportField> _fields = new List<IReportField>();

        public void AddField(IReportField field)
        {
            if (field != null)
                _fields.Add(field);
        }

        public void Clear() => _fields.Clear();

        public byte[] Build()
        {
            // Assemble raw (unpadded) payload
            var parts = _fields.Select(f => f.GetBytes()).Where(b => b != null);
            // parts is a deferred query: Sum runs it once and the loop runs it again, so each
            // field's GetBytes is called twice per Build.
            var payload = new byte[parts.Sum(b => b.Length)];
            int offset = 0;
            foreach (var p in parts)
            {
                Buffer.BlockCopy(p, 0, payload, offset, p.Length);
                offset += p.Length;
            }

            return payload;
        }
    }

}
