/*
 * Contract that asynchronously maps a given RTSP endpoint URI to another URI.
 */
using System;
using System.Threading.Tasks;

namespace SylaNix.Services.Rtsp {
    public interface IRtspSvc {
        Task<Uri> GetRealRtspEndpoint(Uri endpoint);
    }
}
