/*
 * Lists subscriptions whose organisation name or plan name contains the filter text. Results are
 * ordered by organisation name, projected to SubscriptionDTO in the query, and handed to
 * PaginatedList with the page number and size.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Web.UseCases.Subscriptions.DTO;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Models;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch;

public class GetSubscriptionsQuery : IRequest<PaginatedList<SubscriptionDTO>>
{
    public string Filter { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

public class GetSubscriptionsQueryHandler(IUnitOfWork unitOfWork) : IRequestHandler<GetSubscriptionsQuery, PaginatedList<SubscriptionDTO>>
{
    /// <summary>
    /// Ordering comes before paging so pages follow a fixed sequence. Subscriptions that share an
    /// organisation name have no tie-break, so their relative order is up to the database.
    /// </summary>
    public Task<PaginatedList<SubscriptionDTO>> Handle(GetSubscriptionsQuery request, CancellationToken cancellationToken) =>
        PaginatedList<SubscriptionDTO>.CreateAsync(unitOfWork.GetRepository<Subscription>().Query()
            .Where(s => s.Organisation.Name.Contains(request.Filter) || s.Plan.Name.Contains(request.Filter))
            .OrderBy(s => s.Organisation.Name).Select(SubscriptionDTO.FromEntity), request.PageNumber, request.PageSize);
}
