/*
 * Gives static access to loggers and makes FrontLoggerProvider the only logging provider.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace FensaRix.Infrastructure.Logging
{
    public static class LogHost
    {
        public static IServiceProvider Services { get; set; }
        /// <summary>
        /// Before Services is set this returns a NullLogger, and classes that keep the result from
        /// their constructor stay silent afterwards.
        /// </summary>
        public static ILogger<T> GetLogger<T>() => (Services?.GetRequiredService<ILogger<T>>() ?? new NullLogger<T>())!;

        public static void Configure(HostBuilderContext hostContext, ILoggingBuilder builder)
        {
            builder.ClearProviders();
            builder.AddProvider(new FrontLoggerProvider());
        }
    }
}
