/*
 * Holds VX query value types. ClipOptions turns optional start, stop and limit strings into a clip
 * time window with a result cap. Three enums give export, recording and device states, and each
 * enum starts at Unknown.
 */
using System;
using SylaNix.Extensions;

namespace SylaNix.Services.VxSdk.Types
{
    public class Primitives
    {
        public Primitives()
        {
        }

        public class ClipOptions
        {
            private const int MaxResults = 500;

            public DateTime Start { get; set; }
            public DateTime Stop { get; set; }

            public ushort Limit { get; set; }

            public bool Duplicates { get; set; }

            public ClipOptions()
            {
                Limit = MaxResults;
                Duplicates = true;
            }

            /// <summary>
            /// Fields start at the parameterless defaults (limit 500, duplicates on), and each
            /// string overrides its field only when it passes IsValid; a start or stop that fails
            /// stays default(DateTime), which IsValid below rejects.
            /// </summary>
            public ClipOptions(string start, string stop, string limit, bool duplicates = true) : this()
            {
                Duplicates = duplicates;

                if (start.IsValid() == true)
                {
                    Start = start.FromRfc3339();
                }

                if (stop.IsValid() == true)
                {
                    Stop = stop.FromRfc3339();
                }

                // Example: "750" gives 500, "20" gives 20, and "abc" fails TryParse and keeps 500.
                if (limit.IsValid() == true && int.TryParse(limit, out int count) && count >= 0)
                {
                    // Capped at 500. A negative count is invalid and keeps the default.
                    Limit = (ushort)Math.Min(MaxResults, count);
                }
            }

            /// <summary>
            /// True only when both ends were set and the window runs forward; equal Start and Stop
            /// fail.
            /// </summary>
            public bool IsValid => Start .Equals(default(DateTime)) == false &&
                                   Stop .Equals(default(DateTime)) == false &&
                                   Stop > Start;
        }

        public enum ExportStates
        {
            Unknown,
            Exporting,
            Failed,
            Pending,
            Successful
        }

        public enum RecordingTypes
        {
            Unknown,
            Alarm,
            Analytic,
            Event,
            Manual,
            Motion,
            Timed
        }

        public enum States
        {
            Unknown,
            Offline,
            Online
        }
    }
}
