/*
 * Data shapes for a camera list, where each camera carries an id, name, state, UTC offset and live
 * and recorded permission flags. Newtonsoft serializes the lower-case property names as they
 * stand, as JSON keys.
 */
namespace TelveRix.Types.ZalriRen
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    using Formatting = Newtonsoft.Json.Formatting;

    public class BCCameras
    {
        public BCCameras()
        {
            // The list of a new instance starts empty instead of null.
            this.cameras = new List<BCCamera>();
        }

        public List<BCCamera> cameras { get; set; }
    }

    public class BCCamera
    {
        public int id { get; set; }
        public string name { get; set; }
        public string state { get; set; }
        public BCPermissions permissions { get; set; }

        public string utcOffset { get; set; }
    }

    public class BCPermissions
    {
        public bool live { get; set; }
        public bool recorded { get; set; }
    }
}
