/*
 * On host start, deletes a fensarix folder from the user's default NuGet package cache and from
 * the folder named by NUGET_PACKAGES, logging each deletion and any failure; stopping does
 * nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure;

public class NuGetsCleanupService : IHostedService
{
	private readonly ILogger<NuGetsCleanupService> _logger = LogHost.GetLogger<NuGetsCleanupService>();

	private static string NuGetDefaultDirectory => Environment.ExpandEnvironmentVariables("%userprofile%\\.nuget\\packages");

	private static string NuGetEnvironmentDirectory => Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? string.Empty;

	public Task StartAsync(CancellationToken cancellationToken)
	{
		// Each root gets its own try block, so a failure on one still lets the other be cleaned;
		// when NUGET_PACKAGES points at the default folder the second pass finds nothing left.
		foreach (string rootDirectory in new[] { NuGetDefaultDirectory, NuGetEnvironmentDirectory })
		{
			try
			{
				DeleteFensaRixDirectory(rootDirectory);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "Failed to clean up NuGets");
			}
		}
		return Task.CompletedTask;
	}

	private void DeleteFensaRixDirectory(string rootDirectory)
	{
		// An unset NUGET_PACKAGES arrives here as an empty string and is skipped.
		if (string.IsNullOrEmpty(rootDirectory))
		{
			return;
		}
		string nuGetPath = Path.Combine(rootDirectory, "fensarix");
		DeleteDirectoryIfExists(nuGetPath);
	}

	private void DeleteDirectoryIfExists(string directoryPath)
	{
		if (Directory.Exists(directoryPath))
		{
			_logger.LogInformation("Deleting {Directory} directory", directoryPath);
			Directory.Delete(directoryPath, recursive: true);
		}
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}
}
