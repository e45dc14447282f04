/*
 * Plain VX host, VX port and web port values, which Utils copies to and from stored settings.
 */
namespace SylaNix.Types
{
    public class SettingsInfo
    {
        public string VxHost { get; set; }
        public ushort VxPort { get; set; }
        public ushort WebPort { get; set; }
    }
}
