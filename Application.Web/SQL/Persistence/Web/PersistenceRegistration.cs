/*
 * Registers persistence: it binds DbConfig, adds the context with the caller's provider setup plus
 * the registered save interceptors, and exposes a scoped unit of work. UnitOfWork wraps one
 * context. It hands out repositories over that context's sets, saves all changes at once, and can
 * drop every tracked entity.
 */
using LANBERO.Application.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SQL.Persistence;
using SQL.Persistence.Data.Models;

namespace LANBERO.SQL.Persistence.Web;

public static class PersistenceRegistration
{
    public static IServiceCollection AddPersistenceServices(this IServiceCollection services,
        Action<DbConfig, DbContextOptionsBuilder<DbContextBase>> configureDb)
    {
        services.AddOptions<DbConfig>().BindConfiguration(nameof(DbConfig));
        services.AddDbContext<DbContextBase>((sp, options) =>
        {
            // The cast holds because AddDbContext<DbContextBase> builds options with a builder
            // typed for that context.
            configureDb(sp.GetRequiredService<IOptions<DbConfig>>().Value, (DbContextOptionsBuilder<DbContextBase>)options);
            // Every service registered as ISaveChangesInterceptor is attached here, so it takes
            // part in saves on this context.
            options.AddInterceptors(sp.GetServices<ISaveChangesInterceptor>());
        });
        services.AddScoped<IUnitOfWork, UnitOfWork>();
        return services;
    }
}

public class UnitOfWork(DbContextBase context) : IUnitOfWork
{
    public Repository<T> GetRepository<T>() where T : class => new(context.Set<T>());

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => context.SaveChangesAsync(cancellationToken);

    public void ClearTrackedChanges() => context.ChangeTracker.Clear();
}
