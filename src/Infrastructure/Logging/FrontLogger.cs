/*
 * Formats log entries into one text block and forwards breadcrumbs and exceptions to Sentry. Log
 * rejects a null formatter and drops entries that have neither a message nor an exception.
 * WriteMessage builds the category name, the active scopes (bracketed together with the event id
 * when that id is nonzero), the padded message and the exception text. It hands the result to the
 * writer that GetLogLevelLogger picks for the level. Scopes live in the IExternalScopeProvider
 * given to the constructor, so two loggers share scopes only when they share that provider.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.Exceptions.BusinessExceptions;
using Sentry;
using IDisposable = System.IDisposable;

namespace FensaRix.Infrastructure.Logging
{
    internal partial class FrontLogger : ILogger
    {
        string _name;
        IExternalScopeProvider _externalScopeProvider;

        public FrontLogger(string name, IExternalScopeProvider scopeProvider)
        {
            _name = name;
            _externalScopeProvider = scopeProvider;
        }

        /// <summary>
        /// Each logger built this way gets a scope provider of its own, so its scopes are not
        /// visible to loggers of other categories.
        /// </summary>
        public FrontLogger(string name) : this(name, new LoggerExternalScopeProvider()) { }
        
        public IDisposable BeginScope<TState>(TState state)
        {
            return _externalScopeProvider.Push(state);
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            // Every level, including Trace, is reported as enabled.
            return true;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            var message = formatter(state, exception);

            // Example: LogInformation with an empty string and no exception writes nothing, while
            // an exception with an empty message still writes the name, the scopes and the
            // exception.
            if (!String.IsNullOrEmpty(message) || exception != null)
            {
                WriteMessage(logLevel, _name, eventId, message, exception);
            }
        }
        private static readonly string _messagePadding = new string(' ', 39);
        private void WriteMessage(Microsoft.Extensions.Logging.LogLevel logLevel, string logName, EventId eventId, string message, Exception exception)
        {
            var logBuilder = new StringBuilder();

            logBuilder.Append(logName);

            // scope information
            AppendScope(logBuilder, eventId);

            if (!string.IsNullOrEmpty(message))
            {
                // message
                logBuilder.Append(_messagePadding);
                logBuilder.Append(message);

                // Breadcrumbs are added only for non-empty messages; Trace, Debug and any other
                // level not listed become Debug breadcrumbs.
                SentrySdk.AddBreadcrumb(message, level: logLevel switch
                {
                    Microsoft.Extensions.Logging.LogLevel.Information  => BreadcrumbLevel.Info,
                    Microsoft.Extensions.Logging.LogLevel.Error => BreadcrumbLevel.Error,
                    Microsoft.Extensions.Logging.LogLevel.Warning => BreadcrumbLevel.Warning,
                    Microsoft.Extensions.Logging.LogLevel.Critical => BreadcrumbLevel.Fatal,
                    _ => BreadcrumbLevel.Debug,
                });
            }

            // Example:
            // System.InvalidOperationException
            //    at Namespace.Class.Function() in File:line X
            if (exception != null)
            {
                // exception message
                logBuilder.AppendLine().Append(exception);
                // An exception implementing IBusinessException is still written to the log text
                // but is not sent to Sentry.
                if (exception is not  IBusinessException)
                {
                    SentrySdk.CaptureException(exception);
                }
            }
            
            GetLogLevelLogger(logLevel).Invoke(logBuilder.ToString());
        }

        private void AppendScope(StringBuilder stringBuilder, EventId eventId)
        {
            // With no event id the scopes follow the name directly: name X with scopes A and B
            // gives "X[A] -> [B]" and then a line break.
            if (eventId.Id == 0)
            {
                _externalScopeProvider.ForEachScope(AppendScopeEntry, stringBuilder);

                stringBuilder.AppendLine();
                return;
            }
            
            
            // With an event id, the scopes go inside one bracket: id 5 with scopes A and B gives
            // "X[EventId:5[A] -> [B]]".
            stringBuilder.Append("[");
            stringBuilder.Append($"EventId:{eventId.Id}");

            // scope information
            _externalScopeProvider.ForEachScope(AppendScopeEntry, stringBuilder);
            stringBuilder.AppendLine("]");

        }

        internal static void AppendScopeEntry(object scope, StringBuilder builder)
        {
            // The arrow goes only after an earlier bracket, so the first scope sits right after
            // the name or the event id.
            if (builder.ToString().EndsWith("]"))
            {
                builder.Append(" -> ");
            }
            builder.Append($"[{scope}]");
        }

    }
}
