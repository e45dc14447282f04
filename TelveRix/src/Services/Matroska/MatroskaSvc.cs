/*
 * Reads the EBML structure of a Matroska file into an XML tree and wraps it in an MkvMetadata
 * object. Parse opens the file, finds the Segment element and hands the reader to Traverse.
 * Traverse recurses through master elements and writes each scalar value as element text. Cues,
 * Cluster and SeekHead are not descended into. The XmlDocument is then saved to memory and
 * reloaded as an XDocument. Any failure is logged and gives a null result, and the returned task
 * is already completed because all the work runs synchronously.
 */
using System.Threading.Tasks;
using NEbml.Core;
using NLog;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using SylaNix.Extensions;
using TelveRix.Services.Matroska.Types;
using TelveRix.Extensions;
using System.Linq;

namespace TelveRix.Services.Matroska
{
    public class MatroskaSvc : IMatroskaSvc
    {
        /// <summary>
        /// Name of the root XML element that the Segment's children are appended under.
        /// </summary>
        private const string ElemRoot = "root";

        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Master elements whose children are never read; their XML element is created but gets no
        /// child content, so it has no text when the attach check runs.
        /// </summary>
        private static readonly IEnumerable<string> IgnoredElements
            = new[]
            {
                "Cues",
                "Cluster",
                "SeekHead"
            };

        /// <summary>
        /// Shared lookup from an EBML element ID to a descriptor carrying its name and value type.
        /// </summary>
        private static readonly MkvElementDescriptorProvider DescriptorProvider
            = new MkvElementDescriptorProvider();

        /// <summary>
        /// Returns null when the Segment element is not found or when opening or parsing throws.
        /// </summary>
        public Task<MkvMetadata> Parse(string path)
        {
            MkvMetadata xMeta = null;

            try
            {
                // FileShare.ReadWrite lets the file be read even while another process has it open
                // for writing, which is the case the null-descriptor check in Traverse allows for.
                using (var memoryStream = new MemoryStream())
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new EbmlReader(fileStream))
                    if (reader.LocateElement(MkvElementDescriptorProvider.Segment))
                    {
                        var ebmlDoc = new XmlDocument();

                        // setup root
                        ebmlDoc.AppendChild(ebmlDoc.CreateElement(ElemRoot));

                        Traverse(reader, ebmlDoc.DocumentElement);

                        // save to in-memory stream, rewind, load into metadata object
                        ebmlDoc.Save(memoryStream);
                        // Save leaves the stream position at the end, so without the rewind
                        // XDocument.Load would find nothing to read.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        xMeta = new MkvMetadata(XDocument.Load(memoryStream));
                    }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Threw while Parse");
            }

            return Task.FromResult(xMeta);
        }

        /// <summary>
        /// Enters the reader's current master element and appends one XML element per recognised
        /// child to root, recursing for nested masters. An exception is logged at debug level and
        /// ends only this level; elements already appended are kept.
        /// </summary>
        private void Traverse(EbmlReader ebmlReader, XmlElement root)
        {
            try
            {
                ebmlReader.EnterContainer();

                while (ebmlReader.ReadNext())
                {
                    string descriptorName;
                    var desc = DescriptorProvider.GetElementDescriptor(ebmlReader.ElementId);

                    if (desc == null) // Can hit when file was saved while parsing
                    {
                        continue;
                    }

                    descriptorName = desc.Name.Trim();
                    var elementType = desc.Type;
                    // The element is created from the owning document but is not attached until
                    // after its value has been read.
                    var child = root.OwnerDocument.CreateElement(descriptorName);

                    switch (elementType)
                    {
                        // container
                        case ElementType.MasterElement:
                            if (IgnoredElements.Any(ie => descriptorName == ie) == false)
                            {
                                // The recursive call fills child with the nested elements, so a
                                // container's InnerText is the joined text of its descendants.
                                Traverse(ebmlReader, child);
                            }

                            break;
                        // date time
                        case ElementType.Date:
                            var dateTime = ebmlReader.ReadDate();
                            // DateTime.ToString and the numeric ToString calls below format with
                            // the current culture, so the text can differ between machines.
                            child.InnerText = dateTime.ToString();
                            break;
                        // floating point
                        case ElementType.Float:
                            var floatValue = ebmlReader.ReadFloat();
                            child.InnerText = floatValue.ToString();
                            break;
                        // 0 - signed int
                        case ElementType.SignedInteger:
                            var longValue = ebmlReader.ReadInt();
                            child.InnerText = longValue.ToString();
                            break;
                        // 1 - unsigned int
                        case ElementType.UnsignedInteger:
                            var ulongValue = ebmlReader.ReadUInt();
                            child.InnerText = ulongValue.ToString();
                            break;
                        // ascii
                        case ElementType.AsciiString:
                            var asciiValue = ebmlReader.ReadAscii();
                            child.InnerText = asciiValue.ToString();
                            break;
                        // utf.8
                        case ElementType.Utf8String:
                            var utfValue = ebmlReader.ReadUtf();
                            child.InnerText = utfValue.ToString();
                            break;
                        // Binary and other unhandled element types get no text.
                        default:
                            break;
                    }

                    // The element is attached only when its text passes IsValid; the text of a
                    // master element comes from its descendants.
                    if (child.InnerText.IsValid())
                    {
                        root.AppendChild(child);
                    }
                }

                // Returns the reader to the parent level so that the caller's ReadNext loop
                // continues with the next sibling.
                ebmlReader.LeaveContainer();
            }
            catch (Exception e)
            {
                Log.Debug(e, "Threw while Traverse, this can happen");
            }
        }
    }
}
