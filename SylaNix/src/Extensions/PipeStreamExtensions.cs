/*
 * Reads one whole message from a message-mode pipe by reading into a 1024-byte buffer until the
 * pipe reports the message complete. The bytes are then decoded with the system default encoding.
 */
#region

using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

#endregion

namespace SylaNix.Extensions
{
	public static class PipeStreamExtensions
	{
		public static async Task<string> ReadMessage(this PipeStream me)
		{
			string ret = string.Empty;
			var buffer = new byte[1024];
			using (var ms = new System.IO.MemoryStream())
			{
				do
				{
					// A message longer than the buffer takes several reads, so a 2500-byte message
					// can arrive as 1024, 1024 and 452 bytes.
					int bytes = await me.ReadAsync(buffer, 0, buffer.Length);
					await ms.WriteAsync(buffer, 0, bytes);
				} while (!me.IsMessageComplete);

				ret = Encoding.Default.GetString(ms.ToArray());
			}

			return ret;
		}
	}
}
