using MediatR;
using LANBERO.Application.Web.UseCases.Subscriptions.DTO;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch;

public class GetSubscriptionQuery : IRequest<SubscriptionDTO>
{
    public Guid Id { get; set; }
}
