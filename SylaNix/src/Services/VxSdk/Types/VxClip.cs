/*
 * Wraps an SDK clip together with the time range that was requested. When the clip spans the whole
 * requested range, StartTime and EndTime report that range; otherwise they report the clip's own
 * times.
 */
using static SylaNix.Services.VxSdk.Types.Primitives;
using CPPCli;
using System;

namespace SylaNix.Services.VxSdk.Types
{
	public class VxClip
	{
		private readonly Clip _clip;
		private readonly DateTime _requestedStart;
		private readonly DateTime _requestedEnd;

		public DateTime StartTime => ClipCoversRequestedTime ? _requestedStart : _clip.StartTime;
		public DateTime EndTime => ClipCoversRequestedTime ? _requestedEnd : _clip.EndTime;
		public RecordingTypes Event => (RecordingTypes)_clip.EventType;

		public VxClip(Clip clip, DateTime requestedStart, DateTime requestedEnd)
		{
			_clip = clip;
			this._requestedStart = requestedStart;
			this._requestedEnd = requestedEnd;
		}

		/// <summary>
		/// A request for 10:00 to 10:30 on a clip from 09:00 to 12:00 reports 10:00 to 10:30, while
		/// a clip from 10:05 to 10:20 keeps its own times.
		/// </summary>
		private bool ClipCoversRequestedTime => _clip.StartTime <= _requestedStart && _clip.EndTime >= _requestedEnd;
	}
}
