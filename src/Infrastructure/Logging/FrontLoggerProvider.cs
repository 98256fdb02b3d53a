/*
 * Hands out one FrontLogger per category name, creating it on first request and reusing it
 * afterwards; Dispose only empties the cache, so later requests build new loggers.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace FensaRix.Infrastructure.Logging
{
    internal class FrontLoggerProvider: ILoggerProvider
    {
        private readonly ConcurrentDictionary<string, FrontLogger> _loggers = new(); 
        public ILogger CreateLogger(string categoryName) => _loggers.GetOrAdd(categoryName, name => new FrontLogger(name)); 

        public void Dispose()
        {
            _loggers.Clear(); 
        }
    }
}
