/*
 * Fetches one subscription by id, projected to SubscriptionDTO inside the database query, so only
 * the mapped columns are read. It throws NotFoundException when no row matches. SingleOrDefault
 * would throw instead if the id matched more than one row.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.UseCases.Subscriptions.DTO;
using LANBERO.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Subscriptions.Fetch;

public class GetSubscriptionQuery : IRequest<SubscriptionDTO>
{
    public Guid Id { get; set; }
}

public class GetSubscriptionQueryHandler(IUnitOfWork unitOfWork) : IRequestHandler<GetSubscriptionQuery, SubscriptionDTO>
{
    public async Task<SubscriptionDTO> Handle(GetSubscriptionQuery request, CancellationToken cancellationToken) =>
        await unitOfWork.GetRepository<Subscription>().Query().Where(s => s.Id == request.Id)
            .Select(SubscriptionDTO.FromEntity).SingleOrDefaultAsync(cancellationToken)
        ?? throw new NotFoundException($"Subscription {request.Id} was not found.");
}
