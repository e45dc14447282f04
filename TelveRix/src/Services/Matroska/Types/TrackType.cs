/*
 * Values match the stored Matroska numbers, so a read TrackType can be cast straight to a member.
 */
namespace TelveRix.Services.Matroska.Types
{
    /// <summary>
    /// Matroska's TrackType numbers.
    /// </summary>
    public enum TrackType
    {
        Unknown = 0,
        Video = 1,
        Audio = 2,
        Complex = 3,
        Logo = 0x10,
        Subtitle = 0x11,
        Buttons = 0x12,
        Control = 0x20,
        Metadata = 0x21
    }
}
