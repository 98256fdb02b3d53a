/*
 * Serializable order snapshot holding id, close time and number; the parameterless constructor
 * serves JSON deserialization.
 */
using System;
using Newtonsoft.Json;

namespace FensaRix.Application.Dtos.JsonTransaction;

public record Order
{
    public Guid Id { get; set; }
    public DateTime? CloseTime { get; set; }
    
    public int Number { get; set; }

    [JsonConstructor]
    public Order() { }

    public Order(Guid id)
    {
        Id = id;
    }
}
