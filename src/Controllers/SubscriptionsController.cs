/*
 * Provides read endpoints over subscriptions for callers that satisfy the RequireSuperAdmin
 * policy. Each action forwards route or query values to a MediatR query and returns the handler's
 * result.
 */
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LANBERO.Application.Web.UseCases.Subscriptions.DTO;
using LANBERO.Application.Web.UseCases.Subscriptions.Fetch;
using LANBERO.Application.Web.UseCases.Tenants.Queries;

namespace LANBERO.Web.Controllers;

[Authorize(Policy = "RequireSuperAdmin")]
[ApiController]
[Route("[controller]")]
[ApiVersion("1")]
public class SubscriptionsController : ControllerBase
{
    private readonly ISender sender;

    public SubscriptionsController(ISender sender)
    {
        this.sender = sender;
    }

    [HttpGet("{id}")]
    [Produces("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public virtual async Task<IActionResult> Get([FromRoute] Guid id)
    {
        // The result is returned as is; a null value is written by ASP.NET Core's default
        // no-content formatter as 204, which matches the declared 204 response.
        var result=await sender.Send(new GetSubscriptionQuery() { Id = id });

        return Ok(result);
    }

    //---------------GET MANY------------------//

    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    public virtual async Task<IActionResult> GetMany([FromQuery] int? page, [FromQuery] string filter)
    {
        // Missing query values get defaults: no page means page 1, no filter means an empty
        // filter, and the page size is fixed at 20, so page=3 requests items 41 to 60.
        var result = await sender.Send(new GetSubscriptionsQuery() { Filter = filter??string.Empty, PageNumber=page??1, PageSize=20});

        return Ok(result);
    }

    //----------------CREATE-----------------//
    [HttpPost]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(201)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Create([FromBody] SubscriptionCreateDTO requestBody)
    {
        return Ok();
    }
}
