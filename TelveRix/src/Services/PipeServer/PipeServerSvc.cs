/*
 * Runs a background loop that serves settings requests from a named pipe, one client connection at
 * a time. Start launches the loop on the thread pool; Stop sets a shared flag and awaits the loop.
 * Each pass creates a fresh single-instance, message-mode pipe and waits for a client while a
 * polling task watches the flag. When a client connects, one message is read and turned into a
 * typed request by its MessageType. A get request is answered on the same pipe. A set request
 * stores the settings and raises OnSet.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using TelveRix.Services.PipeServer.Types;
using SylaNix.Extensions;
using SylaNix.Types;
using SylaNix.Types.Messages;
using SylaNix.Types.Messages.Requests;
using SylaNix.Types.Messages.Responses;
using Newtonsoft.Json;
using NLog;
using Utils = SylaNix.Types.Utils;

namespace TelveRix.Services.PipeServer
{
    internal class PipeServerSvc : IPipeServerSvc
    {
        private static NLog.Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the pipe of the current pass; SendMessage writes to it, so it only points to a
        /// live pipe while a message is being handled inside the using block.
        /// </summary>
        private NamedPipeServerStream _pipe = null;
        private Task _task;
        /// <summary>
        /// Set by Stop and read by both the loop and the connection-polling task.
        /// </summary>
        private bool _threadStop;

        public event EventHandler<EventArgs> OnSet;

        /// <summary>
        /// StartThread catches its own exceptions, so the task normally completes only after Stop
        /// has set the flag.
        /// </summary>
        public bool IsStarted => (_task != null && !_task.IsCompleted);

        public Task Start()
        {
            if (IsStarted)
            {
                return Task.CompletedTask;
            }

            Log.Info("PipeServerSvc::Start");

            _threadStop = false;
            // Start does not wait for the loop; it returns as soon as the loop task is created.
            _task = Task.Run(async () => { await StartThread(); });

            Log.Info("PipeServerSvc::Started");

            return Task.CompletedTask;
        }

        public async Task Stop()
        {
            if (IsStarted == false)
            {
                return;
            }

            _threadStop = true;

            // Returns once the current pass ends: within about one 20 ms poll while waiting for a
            // client, after an in-flight message has been handled, or after up to 5 s if the loop
            // is in its error delay.
            await _task;
        }

        private async Task StartThread()
        {
            while (_threadStop == false)
            {
                try
                {
                    // At most one server instance, in message transmission mode; a new instance is
                    // created on every pass.
                    using (_pipe = new NamedPipeServerStream(
                        Const.PipeName,
                        PipeDirection.InOut,
                        1,
                        PipeTransmissionMode.Message)
                    )
                    {
                        var serverTask = _pipe.WaitForConnectionAsync();
                        // WaitForConnectionAsync is given no cancellation token, so this task
                        // completes when a stop is requested or a client connects, letting WhenAny
                        // return either way.
                        var cancelTask = Task.Run(async () =>
                        {
                            while (_threadStop == false && serverTask.IsCompleted == false)
                            {
                                await Task.Delay(20);
                            }
                        });

                        // If the polling task wins, no message is read; the pipe is disposed and
                        // the while condition sees the stop flag.
                        if (await Task.WhenAny(serverTask, cancelTask) == serverTask)
                        {
                            var message = await _pipe.ReadMessage();

                            if (message.IsValid())
                            {
                                var baseMessage = GetRequest(message);
                                if (baseMessage != null)
                                {
                                    await OnMessage(baseMessage);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Threw while listening for pipe connections");
                    // Waits 5 s after an error before building a new pipe, so a persistent failure
                    // does not spin the loop.
                    await Task.Delay(5000);
                }
            }
        }

        /// <summary>
        /// Deserializes twice: first as BaseMessage to read MessageType, then as the concrete type
        /// whose class name matches. For example, a MessageType of "SetSettingsInfoRequest" yields
        /// a SetSettingsInfoRequest. Unknown types come back as a plain BaseMessage, which
        /// OnMessage ignores.
        /// </summary>
        private BaseMessage GetRequest(string request)
        {
            if (request.IsValid() == false)
            {
                return null;
            }

            var message = JsonConvert.DeserializeObject<BaseMessage>(request);

            switch (message.MessageType)
            {
                case nameof(GetSettingsInfoRequest):
                    message = JsonConvert.DeserializeObject<GetSettingsInfoRequest>(request);
                    break;
                case nameof(SetSettingsInfoRequest):
                    message = JsonConvert.DeserializeObject<SetSettingsInfoRequest>(request);
                    break;
            }

            return message;
        }

        private async Task SendMessage(BaseMessage response)
        {
            try
            {
                using (var writer = new OpenStreamWriter(_pipe))
                {
                    var message = JsonConvert.SerializeObject(response);
                    await writer.WriteAsync(message);

                    // WaitForPipeDrain blocks until the client has read the written bytes, so it
                    // runs via Task.Run rather than blocking synchronously in this async method.
                    await Task.Run(() => _pipe.WaitForPipeDrain());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while attempting to send a response to the client");
            }
        }

        /// <summary>
        /// Only the get request sends a reply; a client sending a set request receives nothing
        /// back.
        /// </summary>
        private async Task OnMessage(BaseMessage e)
        {
            switch (e)
            {
                case GetSettingsInfoRequest message:
                {
                    Log.Info($"{nameof(GetSettingsInfoRequest)} Started");

                    var response = new SettingsInfoResponse();
                    response.SettingsInfo = Utils.I.GetSettingsInfo();
                    await SendMessage(response);

                    Log.Info($"{nameof(GetSettingsInfoRequest)} Done");
                    break;
                }
                case SetSettingsInfoRequest message:
                {
                    Log.Info($"{nameof(SetSettingsInfoRequest)} Started");

                    Utils.I.SetSettingsInfo(message.SettingsInfo);
                    // BeginInvoke raises the event asynchronously, so the handler does not hold up
                    // the pipe loop.
                    OnSet?.BeginInvoke(this, new SetSettingsEventArgs(), null, null);

                    Log.Info($"{nameof(SetSettingsInfoRequest)} Done");
                    break;
                }
            }
        }
    }
}
