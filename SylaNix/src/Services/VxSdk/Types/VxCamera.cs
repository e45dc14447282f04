/*
 * Wraps an SDK data source as a camera with a locally assigned sequence number. RtspEndpoint picks
 * the data interface that has the primary encoding and no multicast support, then resolves its
 * address through the RTSP service from the service locator. GetClips fetches recordings for a
 * time range off the calling thread and prefers primary-encoding clips. It can drop clips fully
 * covered by a TimeDriven clip, then caps the count and wraps each clip with the requested range.
 */
#region

using SylaNix.Services.Rtsp;
using static SylaNix.Services.VxSdk.Types.Primitives;
using SylaNix.Extensions;
using CommonServiceLocator;
using CPPCli;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace SylaNix.Services.VxSdk.Types
{
	public class VxCamera
	{
		private readonly DataSource _dataSource;

		public int SeqId { get; }
		public string Id => _dataSource.Id;
		public string Name => _dataSource.Name;
		public States State => (States)_dataSource.State;
		public bool IsCommissioned => _dataSource.HostDevice.IsCommissioned;

		public VxCamera(DataSource dataSource, int seqId)
		{
			_dataSource = dataSource;
			SeqId = seqId;
		}

		[CanBeNull]
		public async Task<Uri> RtspEndpoint()
		{
			// Stays null when no interface qualifies.
			Uri ep = null;
			var rtsp = ServiceLocator.Current.GetInstance<IRtspSvc>();
			DataInterface primary = _dataSource.DataInterfaces.FirstOrDefault(
				di => di.DataEncodingId == Const.PrimaryDataEncodingId && !di.SupportsMulticast);
			if (primary != null)
			{
				ep = new Uri(primary.DataEndpoint);
				ep = await rtsp.GetRealRtspEndpoint(ep);
			}
			return ep;
		}

		public async Task<List<VxClip>> GetClips(ClipOptions options)
		{
			var ret = new List<VxClip>();
			if (options == null || !options.IsValid)
			{ return ret; }

			string start = options.Start.ToRfc3339();
			string stop = options.Stop.ToRfc3339();
			Func<Clip, bool> predicate = c => c.DataInterfaces.Any(di => di.DataEncodingId == Const.PrimaryDataEncodingId);

			IEnumerable<Clip> clips = await Task.Run(
				() => _dataSource.GetClipsByTimeRange(start, stop));
			// The encoding filter applies only if some clip matches it; otherwise every clip is
			// kept rather than none.
			if (clips.Any(predicate))
			{
				clips = clips.Where(predicate);
			}

			if (!options.Duplicates)
			{
				var remove = new List<Clip>();

				// Break up into user-defined clips versus continuous video recorded
				// clips so that we can determine continuous video timeframes that
				// don't have user-defined clips as part of them.
				IEnumerable<Clip> userClips = clips.Where(c => c.EventType == Clip.RecordingTypes.TimeDriven);
				IEnumerable<Clip> allOther = clips.Except(userClips);
				foreach (Clip other in allOther)
				{
					// Containment is inclusive: a TimeDriven clip from 10:00 to 11:00 covers
					// another clip from 10:00 to 10:30, which is removed, while a clip from 09:50
					// to 10:30 stays.
					bool found = userClips.Any(t => t.StartTime <= other.StartTime &&
													t.EndTime >= other.EndTime);
					if (found)
					{
						remove.Add(other);
					}
				}

				clips = clips.Except(remove);
			}

			// The limit is applied after duplicates are removed, so it counts only the clips that
			// remain.
			clips = clips.Take(options.Limit);

			foreach (Clip clip in clips)
			{
				ret.Add(new VxClip(clip, options.Start, options.Stop));
			}

			return ret;
		}
	}
}
