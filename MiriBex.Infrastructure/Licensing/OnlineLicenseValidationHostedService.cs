/*
 * Runs the online license validation check in the background. It waits InitialCheckDelay, runs one
 * check, then repeats on each tick of a PeriodicTimer set to ValidationInterval until the host
 * stops. Cancellation during the delay or a wait ends the loop without an exception.
 */
using MiriBex.Application.Interfaces;
using Microsoft.Extensions.Hosting;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Drives <see cref="IOnlineLicenseValidationService.RunValidationCheckAsync"/> in the background
/// after a short startup delay, then on a fixed cadence. Cancellation at shutdown ends the loop quietly.
/// </summary>
public class OnlineLicenseValidationHostedService : BackgroundService
{
    private readonly IOnlineLicenseValidationService _validationService;

    public OnlineLicenseValidationHostedService(IOnlineLicenseValidationService validationService)
    {
        _validationService = validationService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await Task.Delay(OnlineLicenseConfiguration.InitialCheckDelay, stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        using var timer = new PeriodicTimer(OnlineLicenseConfiguration.ValidationInterval);

        // The do-while runs the first check right after the delay, rather than a full interval
        // later.
        do
        {
            await _validationService.RunValidationCheckAsync(stoppingToken);
        }
        while (await WaitForNextTickAsync(timer, stoppingToken));
    }

    /// <summary>
    /// Turns cancellation into false so the loop exits normally. PeriodicTimer also returns false
    /// once it has been disposed.
    /// </summary>
    private static async Task<bool> WaitForNextTickAsync(PeriodicTimer timer, CancellationToken stoppingToken)
    {
        try
        {
            return await timer.WaitForNextTickAsync(stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }
}
