using MediatR;
using LANBERO.Application.Web.UseCases.Subscriptions.DTO;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch;

public class GetSubscriptionsQuery : IRequest<PaginatedList<SubscriptionDTO>>
{
    public string Filter { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}
