using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

/// <summary>
/// Reads and writes the single company profile. The context outlives a screen, so reads are not
/// tracked and every write leaves the change tracker empty.
/// </summary>
public class CompanySettingsRepository : ICompanySettingsRepository
{
    private readonly MiriBexDbContext _context;

    public CompanySettingsRepository(MiriBexDbContext context)
    {
        _context = context;
    }

    public Task<CompanySettings?> GetAsync(CancellationToken cancellationToken = default)
        => _context.CompanySettings.AsNoTracking().OrderBy(c => c.Id).FirstOrDefaultAsync(cancellationToken);

    public async Task<CompanySettings> UpsertAsync(CompanySettings settings, CancellationToken cancellationToken = default)
    {
        if (settings.Id == 0)
        {
            settings.CreatedAt = DateTime.UtcNow;
            _context.CompanySettings.Add(settings);
        }
        else
        {
            _context.Entry(settings).State = EntityState.Modified;
        }

        await _context.SaveChangesAsync(cancellationToken);
        _context.ChangeTracker.Clear();
        return settings;
    }
}
