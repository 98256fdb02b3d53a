/*
 * Flat record of billing metrics context: a local timestamp and a trigger name, plus the ids and
 * names of the department, terminal group and terminal, and the restaurant and company names.
 */
using System;
using Newtonsoft.Json;

namespace FensaRix.Domain.Entities.Metrics;

public record FensaRixBilling
{
    public DateTime LocalTimestamp { get; set; }
    public string TrackTrigger { get; set; }
    public Guid DepartmentId { get; set; }
    public string RestaurantName { get; set; }
    public string CompanyName { get; set; }
    public Guid TerminalGroupId { get; set; }
    public string TerminalGroupName { get; set; }
    public Guid TerminalId { get; set; }
    public string TerminalName { get; set; }
}
