/*
 * A read-only view over an SDK export that passes through its completion time, download URI, size,
 * name and id, and casts its status to ExportStates.
 */
using static SylaNix.Services.VxSdk.Types.Primitives;
using CPPCli;
using System;

namespace SylaNix.Services.VxSdk.Types
{
	public class VxExport
	{
		private readonly Export _export;

		public DateTime TimeCompleted => _export.Completed;
		public string DownloadUri => _export.DataUri;
		public int FileSizeKb => _export.FileSizeKb;
		public string Name => _export.Name;
		public ExportStates Status => (ExportStates)_export.Status;
		public string Id => _export.Id;

		public VxExport(Export export)
		{
			_export = export;
		}
	}
}
