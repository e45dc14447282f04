/*
 * Receives a POSTed JSON alert, keeps a fixed set of known properties and injects them as a new
 * event through the SDK that GetRespondVxSdk returns. The kept properties are packed into one
 * compact JSON string under "_data". The event source is "camera - rule", with placeholder text
 * for a missing name, and the time is the current UTC time. The endpoint answers 200 OK whether or
 * not the event is sent; errors are only logged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NLog;
using System.Web.Http;
using SylaNix.Services.Cache;
using TelveRix.Services.Exporter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using SylaNix.Services.VxSdk;
using SylaNix.Services.VxSdk.Types;

namespace TelveRix.Services.WebServer.Controllers
{
    [RoutePrefix("respondalerts")]
    public class RespondAlertsController : BaseController
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public RespondAlertsController(ICacheSvc cache, IExporterSvc exporter) : base(cache)
        {
        }

        [HttpPost]
        public async Task<IHttpActionResult> ReceiveRespondAlerts(object input)
        {
            // Only these top-level properties of the alert are forwarded; all others are dropped.
            List<string> eventPropertyList = new List<string>()
            {
                "CameraName", "RuleName", "ThumbnailUrl", "VideoUrl", "FaceIdentities"
            };
            try
            {
                JObject eventProperties = JObject.FromObject(input);
                var content = JsonConvert.SerializeObject(eventProperties);
                Log.Debug("Received Respond event json = {0}   thread id = {1}", content, Thread.CurrentThread.ManagedThreadId);
                IVxSdkSvc vxSdk = await GetRespondVxSdk();
                if (vxSdk == null)
                {
                    Log.Error("ReceiveRespondAlerts:  Can't get VxSDK, unable to forward alert");
                    return Ok();
                }
                List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
                List<KeyValuePair<string, string>> eventPropertyPairs = new List<KeyValuePair<string, string>>();
                foreach (string property in eventPropertyList)
                {
                    if (eventProperties.ContainsKey(property))
                    {
                        // JToken.ToString returns the plain text of a scalar value but indented
                        // JSON text for an object or array, so an array such as FaceIdentities is
                        // forwarded as a JSON string.
                        eventPropertyPairs.Add(new KeyValuePair<string, string>(property, eventProperties.GetValue(property).ToString()));
                    }
                }
                string camera = "Unknown Camera";
                if (eventProperties.ContainsKey("CameraName"))
                {
                    camera = eventProperties.GetValue("CameraName").ToString();
                }
                string rule = "Unknown Rule";
                if (eventProperties.ContainsKey("RuleName"))
                {
                    rule = eventProperties.GetValue("RuleName").ToString();
                }

                JObject dataObject = new JObject();
                foreach (KeyValuePair<string, string> keyValuePair in eventPropertyPairs)
                {
                    dataObject[keyValuePair.Key] = keyValuePair.Value;
                }
                // Formatting.None gives compact JSON, e.g.
                // {"CameraName":"Lobby","RuleName":"Door"}.
                string newData = dataObject.ToString(Formatting.None);
                if (eventPropertyPairs.Count > 0)
                {
                    // "_data" is added only when at least one known property was found; otherwise
                    // the event carries an empty property list.
                    keyValuePairs.Add(new KeyValuePair<string, string>("_data", newData));
                }
                CPPCli.NewEvent bcEvent = new CPPCli.NewEvent();
                bcEvent.SituationType = Const.RespondSituationType;
                // For example, CameraName "Lobby" with no RuleName gives "Lobby - Unknown Rule".
                bcEvent.SourceDeviceId = camera + " - " + rule;
                bcEvent.Properties = keyValuePairs;
                bcEvent.Time = DateTime.UtcNow;
                await vxSdk.InjectEvent(bcEvent);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Processing respond event exception");
            }
            // Also reached after an exception, so the caller always receives 200 OK.
            return Ok();
        }
    }
}
