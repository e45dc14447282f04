using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using CPPCli;
using SylaNix.Services.VxSdk;
using SylaNix.Services.VxSdk.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sessions begin behind the licence check: a Vx system stand-in is handed to the service as the
/// logged-in session that a successful Login would have left.
/// </summary>
internal static class VxSession
{
    /// <summary>
    /// Where the program keeps the camera id map.
    /// </summary>
    public static readonly string IdFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dranetia\ZalriRen", "id-manager.json");

    public static VXSystem NewSystem()
    {
        return new VXSystem("localhost", 443, true, Const.VxSdkKey)
        {
            Currentuser = new User { Id = "user-1", FirstName = "Ada", LastName = "Lovelace", Name = "ada", Email = "ada@example.test" }
        };
    }

    public static IVxSdkSvc LoggedIn(IVxSdkSvc svc, VXSystem system, VxInfo info)
    {
        svc.GetType().GetField("_system", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(svc, system);
        svc.GetType().GetProperty(nameof(IVxSdkSvc.VxInfo)).SetValue(svc, info);
        return svc;
    }

    public static DataSource AddCamera(VXSystem system, string id, string recording = null)
    {
        var camera = new DataSource { Id = id, Name = "Camera " + id, State = DataSource.States.Online, Recording = recording };
        system.DataSources.Add(camera);
        return camera;
    }

    public static DateTime At(int hour, int minute = 0) => new DateTime(2026, 12, 1, hour, minute, 0, DateTimeKind.Utc);

    /// <summary>
    /// A small RTSP responder on loopback: gives each connection the next answer, made from the
    /// port it listens on, then stops listening.
    /// </summary>
    public static int RtspResponder(Func<int, string[]> answers, out Task done)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        done = Task.Run(async () =>
        {
            foreach (string answer in answers(port))
            {
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                {
                    var reader = new StreamReader(client.GetStream());
                    while ((await reader.ReadLineAsync()).Length > 0)
                    {
                    }

                    byte[] bytes = Encoding.ASCII.GetBytes(answer);
                    await client.GetStream().WriteAsync(bytes, 0, bytes.Length);
                }
            }

            listener.Stop();
        });
        return port;
    }
}
