/*
 * A list of recorded video files, each with an id, start and end held as strings, and a type.
 */
namespace TelveRix.Types.ZalriRen
{
    using System.Collections.Generic;

    public class BCVideoFiles
    {
        public BCVideoFiles()
        {
            // The list of a new instance starts empty instead of null.
            this.video_files = new List<BCVideoFile>();
        }

        public List<BCVideoFile> video_files { get; set; }
    }

    public class BCVideoFile
    {
        public int id { get; set; }

        public string fileStart { get; set; }

        public string fileEnd { get; set; }

        public string type { get; set; }
    }
}
