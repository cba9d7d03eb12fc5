/*
 * Offers a GET endpoint under crud/DataDispatcher that returns the messages held by the SignalR
 * dispatcher processor since a given time.
 */
using Evvovio.Core.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.Threading;

namespace Evvovio.Data.Remote.AspNetCore
{
    [ApiController]
    [Route("crud/[controller]")]
    public class DataDispatcherController : ControllerBase
    {
        private readonly SignalRDataDispatcherServerProcessor signalRProcessor;
        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        public DataDispatcherController(SignalRDataDispatcherServerProcessor signalRProcessor)
        {
            this.signalRProcessor = signalRProcessor;
        }

        [HttpGet]
        public IActionResult Get([FromQuery] DateTime timestamp, CancellationToken cancellationToken)
        {
            // The query value is converted to UTC before the lookup, and a value without a time
            // zone kind is treated as local time by ToUniversalTime.
            var ts = timestamp.ToUniversalTime();
            Log.Debug("All dispatcher messages since {timestamp}", timestamp);
            return Ok(this.signalRProcessor.GetMessages(ts));
        }
    }
}
