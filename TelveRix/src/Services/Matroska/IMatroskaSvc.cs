using System.Threading.Tasks;
using TelveRix.Services.Matroska.Types;

namespace TelveRix.Services.Matroska
{
    public interface IMatroskaSvc
    {
        /// <summary>
        /// The metadata of the Matroska file at path, or null when it cannot be read.
        /// </summary>
        Task<MkvMetadata> Parse(string path);
    }
}
