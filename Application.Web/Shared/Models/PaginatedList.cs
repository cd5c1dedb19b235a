/*
 * A page of query results with its total count and page count, built from a count query and a page
 * query over the same source.
 */
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Shared.Models;

public class PaginatedList<T>
{
    public List<T> Items { get; init; }
    public int PageNumber { get; init; }
    public int TotalPages { get; init; }
    public int TotalCount { get; init; }

    public static async Task<PaginatedList<T>> CreateAsync(IQueryable<T> source, int pageNumber, int pageSize)
    {
        var count = await source.CountAsync();
        // Pages start at 1, so page 3 with a size of 10 skips 20 rows.
        var items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
        // Ceiling division: with 25 rows and a size of 10, (25+9)/10 gives 3 pages.
        return new() { Items = items, PageNumber = pageNumber, TotalCount = count, TotalPages = (count + pageSize - 1) / pageSize };
    }
}

public record Features(string Value);
