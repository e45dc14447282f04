/*
 * Keeps a fixed table of Matroska element descriptors keyed by EBML id, which gives NEbml each
 * element's name and value type. GetElementDescriptor looks ids up in this table.
 */
using System.Collections.Generic;
using System.Linq;
using NEbml.Core;

namespace TelveRix.Services.Matroska.Types
{
    /// <summary>
    /// The Matroska elements that MkvMetadata and MkvTrack read, the containers above them, and the
    /// containers that MatroskaSvc skips.
    /// </summary>
    public class MkvElementDescriptorProvider
    {
        /// <summary>
        /// Also listed in the table below; it is exposed on its own for code that needs the Segment
        /// descriptor directly.
        /// </summary>
        public static readonly ElementDescriptor Segment = new ElementDescriptor(0x18538067, "Segment", ElementType.MasterElement);

        /// <summary>
        /// Built once, when the type initialises. ToDictionary throws on a repeated id and would
        /// fail that initialisation, so each id may appear only once. Keys are VInt values, so
        /// lookups rely on VInt equality with the ids the reader reports.
        /// </summary>
        private static readonly Dictionary<VInt, ElementDescriptor> Descriptors = new[]
        {
            Segment,
            new ElementDescriptor(0x114D9B74, "SeekHead", ElementType.MasterElement),
            new ElementDescriptor(0x1C53BB6B, "Cues", ElementType.MasterElement),
            new ElementDescriptor(0x1F43B675, "Cluster", ElementType.MasterElement),
            new ElementDescriptor(0x1654AE6B, "Tracks", ElementType.MasterElement),
            new ElementDescriptor(0xAE, "TrackEntry", ElementType.MasterElement),
            new ElementDescriptor(0x83, "TrackType", ElementType.UnsignedInteger),
            new ElementDescriptor(0x86, "CodecID", ElementType.AsciiString),
            new ElementDescriptor(0x536E, "Name", ElementType.Utf8String),
            new ElementDescriptor(0xE0, "Video", ElementType.MasterElement),
            new ElementDescriptor(0x54B0, "DisplayWidth", ElementType.UnsignedInteger),
            new ElementDescriptor(0x54BA, "DisplayHeight", ElementType.UnsignedInteger),
            new ElementDescriptor(0x1254C367, "Tags", ElementType.MasterElement),
            new ElementDescriptor(0x7373, "Tag", ElementType.MasterElement),
            new ElementDescriptor(0x67C8, "SimpleTag", ElementType.MasterElement),
            new ElementDescriptor(0x45A3, "TagName", ElementType.Utf8String),
            new ElementDescriptor(0x4487, "TagString", ElementType.Utf8String)
        }.ToDictionary(d => d.Identifier);

        /// <summary>
        /// Null for an element that is not listed.
        /// </summary>
        public ElementDescriptor GetElementDescriptor(VInt id)
        {
            return Descriptors.TryGetValue(id, out ElementDescriptor descriptor) ? descriptor : null;
        }
    }
}
