/*
 * Exposes a POST endpoint that logs the request and runs the aggressive guest export through the
 * injected service. It answers 200 OK once the call returns.
 */
using System.Web.Http;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.AggressiveExport;
using Microsoft.Extensions.Logging;

namespace FensaRix.SelfHosting.WebApi.Controllers;

public class AggressiveExportController(IAggressiveExportService aggressiveExportService) : ApiController
{
    private readonly ILogger _logger = LogHost.GetLogger<AggressiveExportController>();
    private readonly IAggressiveExportService _aggressiveExportService = aggressiveExportService;

    [Route("activateAggressiveExport")]
    [HttpPost]
    public IHttpActionResult ActivateAggressiveExport()
    {
        _logger.LogInformation("Got request for starting \"Aggressive guests export\"");
        // The call is synchronous. The OK is sent only after the export call returns, and an
        // exception from it propagates instead.
        _aggressiveExportService.ExecuteAggressiveExport();
        return Ok();
    }
}
