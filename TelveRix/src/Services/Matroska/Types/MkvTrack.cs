/*
 * Exposes typed values read from one track element of an XML tag document. Each property reads the
 * element again on every access. When a child element is missing or does not parse, the property
 * returns Unknown or null instead of throwing.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace TelveRix.Services.Matroska.Types
{
    public class MkvTrack
    {
        private const string ElemTrackType = "TrackType";
        private const string ElemDisplayWidth = "DisplayWidth";
        private const string ElemDisplayHeight = "DisplayHeight";
        private const string ElemCodecId = "CodecID";
        private const string ElemName = "Name";

        private const string H264CodecId = "V_MPEG4/ISO/AVC";
        private const string H265CodecId = "V_MPEGH";

        private XElement _root;

        public MkvTrack(XElement root)
        {
            _root = root;
        }

        public TrackType TrackType
        {
            get
            {
                var trackType = TrackType.Unknown;
                var xTrackType = _root.Element(XName.Get(ElemTrackType));
                if (xTrackType != null)
                {
                    // Enum.TryParse accepts a member name or a number and matches
                    // case-sensitively. A number such as "7" succeeds even if TrackType defines no
                    // member for it.
                    if (Enum.TryParse(xTrackType.Value, out TrackType tt))
                    {
                        trackType = tt;
                    }
                }

                return trackType;
            }
        }

        public EncodingType EncodingType
        {
            get
            {
                var encodingType = EncodingType.Unknown;
                var xCodecId = _root.Element(XName.Get(ElemCodecId));
                if (xCodecId != null)
                {
                    // This is a substring match, with H264 tested first. For example,
                    // "V_MPEG4/ISO/AVC" gives H264, "V_MPEGH/ISO/HEVC" gives H265, and anything
                    // else stays Unknown.
                    if (xCodecId.Value.Contains(H264CodecId))
                    {
                        encodingType = EncodingType.H264;
                    }
                    else if (xCodecId.Value.Contains(H265CodecId))
                    {
                        encodingType = EncodingType.H265;
                    }
                }

                return encodingType;
            }
        }

        public int? Width
        {
            get
            {
                int? width = null;
                // Type, codec and name are looked up among direct children only. Width instead
                // uses Descendants, which finds DisplayWidth at any depth and takes the first one
                // in document order.
                var xWidth = _root.Descendants(XName.Get(ElemDisplayWidth)).FirstOrDefault();
                if (xWidth != null)
                {
                    if (int.TryParse(xWidth.Value, out int w))
                    {
                        width = w;
                    }
                }

                return width;
            }
        }

        public int? Height
        {
            get
            {
                int? height = null;
                // Height uses the same lookup as Width. A non-integer value such as "1080.5" gives
                // null.
                var xHeight = _root.Descendants(XName.Get(ElemDisplayHeight)).FirstOrDefault();
                if (xHeight != null)
                {
                    if (int.TryParse(xHeight.Value, out int h))
                    {
                        height = h;
                    }
                }

                return height;
            }
        }

        public string Name
        {
            get
            {
                string name = null;
                var xName = _root.Element(XName.Get(ElemName));
                if (xName != null)
                {
                    // Value joins all descendant text, so an empty Name element gives an empty
                    // string rather than null.
                    name = xName.Value;
                }

                return name;
            }
        }
    }
}
