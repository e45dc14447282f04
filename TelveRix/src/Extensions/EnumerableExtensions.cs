/*
 * Maps Vx SDK camera and clip lists into the BC wrapper objects for ZalriRen, serialising states
 * and event kinds through Utils.I.Serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SylaNix.Extensions;
using SylaNix.Services.VxSdk.Types;
using SylaNix.Types;
using TelveRix.Types.ZalriRen;
using static SylaNix.Services.VxSdk.Types.Primitives;

namespace TelveRix.Extensions
{
    public static class EnumerableExtensions
    {
        public static BCCameras ToZalriRenCameras(this IEnumerable<VxCamera> me)
        {
            // The offset is taken once, for the current moment, and stamped on every camera. A -5
            // h offset gives "-05:00", because the hh format drops the sign and the sign is added
            // here.
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            string utcOffset = (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");

            var ret = new BCCameras();
            // Live access is granted only for an Online camera; recorded access follows
            // IsCommissioned.
            ret.cameras.AddRange(me.Select(camera => new BCCamera
            {
                id = camera.SeqId,
                name = camera.Name,
                state = Utils.I.Serialize(camera.State),
                permissions = new BCPermissions { live = camera.State == States.Online, recorded = camera.IsCommissioned },
                utcOffset = utcOffset
            }));
            return ret;
        }

        /// <summary>
        /// Files are numbered by their position, from 1.
        /// </summary>
        public static BCVideoFiles ToZalriRenVideoFiles(this IEnumerable<VxClip> me)
        {
            var ret = new BCVideoFiles();
            ret.video_files.AddRange(me.Select((clip, i) => new BCVideoFile
            {
                id = i + 1,
                fileStart = clip.StartTime.ToRfc3339(),
                fileEnd = clip.EndTime.ToRfc3339(),
                type = Utils.I.Serialize(clip.Event)
            }));
            return ret;
        }
    }
}
