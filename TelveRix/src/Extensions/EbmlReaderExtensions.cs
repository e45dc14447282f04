using NEbml.Core;

namespace TelveRix.Extensions
{
    public static class EbmlReaderExtensions
    {
        /// <summary>
        /// Reads the elements at the reader's level until one with the descriptor's id; true when
        /// found, and the reader then stands on it.
        /// </summary>
        public static bool LocateElement(this EbmlReader me, ElementDescriptor descriptor)
        {
            while (me.ReadNext())
            {
                if (me.ElementId.Equals(descriptor.Identifier))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
