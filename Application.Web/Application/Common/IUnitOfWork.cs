/*
 * Unit of work over Entity Framework. Repository wraps a DbSet and exposes querying, lookup by
 * Guid key through FindAsync (null when no row exists), and Add and Update tracking. Nothing is
 * written until SaveChangesAsync runs.
 */
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Common;

public interface IUnitOfWork
{
    Repository<T> GetRepository<T>() where T : class;
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    void ClearTrackedChanges();
}

public class Repository<T>(DbSet<T> set) where T : class
{
    public IQueryable<T> Query() => set;
    public async Task<T> SingleAsync(Guid id) => await set.FindAsync(id);
    public void Add(T entity) => set.Add(entity);
    public void Update(T entity) => set.Update(entity);
}
