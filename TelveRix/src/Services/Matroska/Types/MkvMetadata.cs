/*
 * Wraps an XML tag document and reads two things from it: the track entries and an initial
 * timestamp. Each TrackEntry element becomes an MkvTrack. The timestamp comes from the SimpleTag
 * named by TagNameValue, whose TagString holds a millisecond count. Save writes the wrapped
 * document back to disk.
 */
using TelveRix.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TelveRix.Services.Matroska.Types
{
    public class MkvMetadata
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const string ElemSimpleTag = "SimpleTag";
        private const string ElemTagString = "TagString";
        private const string ElemTagName = "TagName";
        private const string ElemTrackEntry = "TrackEntry";
        private const string TagNameValue = "VX_INITIAL_TIMESTAMP";

        private readonly XDocument _doc;

        public IEnumerable<MkvTrack> Tracks { get; }
        public DateTime? InitialTimestamp { get; }

        public MkvMetadata(XDocument doc)
        {
            _doc = doc;

            // Both values are computed once, here. Later edits to the document do not change them.
            Tracks = GetTracks();
            InitialTimestamp = GetInitialTimestamp();
        }

        public void Save(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            _doc.Save(path);
        }

        private IEnumerable<MkvTrack> GetTracks()
        {
            var tracks = new List<MkvTrack>();
            try
            {
                // Descendants finds TrackEntry elements at any depth, in document order. If none
                // match, the list is empty.
                var trackEntries = _doc.Descendants(XName.Get(ElemTrackEntry));
                var tracksList = trackEntries.Select(trackEntry => new MkvTrack(trackEntry));
                tracks.AddRange(tracksList);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetTracks");
            }

            return tracks;
        }

        private DateTime? GetInitialTimestamp()
        {
            DateTime? initialTimestamp = null;

            try
            {
                // Only the first SimpleTag whose direct TagName child equals TagNameValue is used.
                // If that tag's TagString is missing or not a whole number, the result is null
                // even when a later tag holds a valid one.
                var matchingTag = _doc.Descendants(XName.Get(ElemSimpleTag)).FirstOrDefault(simpleTag =>
                {
                    bool hasTag = false;
                    var xTagName = simpleTag.Element(XName.Get(ElemTagName));
                    if (xTagName != null)
                    {
                        hasTag = xTagName.Value == TagNameValue;
                    }

                    return hasTag;
                });

                if (matchingTag != null)
                {
                    var tagString = matchingTag.Element(XName.Get(ElemTagString));
                    if (tagString != null)
                    {
                        // Example: TagString "abc" fails to parse, so the result stays null. A
                        // numeric string is read as milliseconds and converted by FromUnixTimeMs.
                        if (long.TryParse(tagString.Value, out var timestamp))
                        {
                            initialTimestamp = timestamp.FromUnixTimeMs();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so the constructor gets null instead of an
                // exception.
                Log.Warn(e, "Threw while InitialTimestamp");
            }

            return initialTimestamp;
        }
    }
}
