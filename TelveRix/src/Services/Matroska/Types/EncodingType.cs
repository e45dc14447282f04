/*
 * Codec of a Matroska track; ExporterSvc copies only H264 and re-encodes the rest.
 */
namespace TelveRix.Services.Matroska.Types
{
    public enum EncodingType
    {
        Unknown,
        H264,
        H265
    }
}
