/*
 * Parameterless exception type with no members of its own.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class TransactionsQueueFileNotFound : Exception;
