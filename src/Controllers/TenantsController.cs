/*
 * Lets callers that satisfy the RequireSubscriber policy read one tenant, list tenants page by
 * page and patch a tenant. Each call goes through a MediatR query or command.
 */
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LANBERO.Application.Web.UseCases.Tenants.Commands;
using LANBERO.Application.Web.UseCases.Tenants.Queries;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.Models;

namespace LANBERO.Web.Controllers;

[Authorize(Policy = "RequireSubscriber")]
[ApiController]
[Route("[controller]")]
[ApiVersion("1")]
public class TenantsController : ControllerBase
{
    private readonly ISender sender;

    public TenantsController(ISender sender)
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
        // A null tenant from the handler is written as 204 by the default no-content formatter.
        var result= await sender.Send(new GetTenantQuery() { TenantId = id });
        return Ok(result);
    }

    //---------------GET MANY------------------//
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(200, Type = typeof(PaginatedList<TenantDTO>))]
    [ProducesResponseType(400)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    public virtual async Task<IActionResult> GetMany([FromQuery] int? page, [FromQuery] string filter)
    {
        // Paging uses the same defaults as SubscriptionsController: page 1, an empty filter and a
        // fixed size of 20, so the client cannot choose the page size.
        var result = await sender.Send(new GetManyTenantsQuery()
        {
            Filter = filter??string.Empty,
            PageNumber= page ?? 1,
            PageSize=20,
        });

        return Ok(result);
    }

    //----------------UPDATE------------------//

    [HttpPatch("{id}")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(201)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Update([FromRoute] Guid id, [FromBody] TenantDTO requestBody)
    {
        // The tenant named in the URL must be the one in the body; on a mismatch the request stops
        // with 400 before any command is sent.
        if (requestBody.Id != id) 
        { 
            return BadRequest(); 
        }

        await sender.Send(new UpdateTenantCommand() { Tenant = requestBody });
        // A successful update returns 204 with no body, even though 200 and 201 are also declared.
        return NoContent();
    }
}
