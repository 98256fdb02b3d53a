/*
 * Plugin order wrapper created from a front delivery order, using that order's id.
 */
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Entities.Order;

public class PluginDeliveryOrder : PluginOrder
{
    public PluginDeliveryOrder(IDeliveryOrder order) : base(order.Id)
    {
            
    }
}
