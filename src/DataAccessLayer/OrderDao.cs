/*
 * Defines the order storage operations OrderService calls, with listing filtered by customer ID.
 */
using System.Collections.Generic;
using TorriRix.DaoTraining.TransferObjects;

namespace TorriRix.DaoTraining.DataAccessLayer
{
    public interface OrderDao
    {
        int CreateOrder(Order order);
        bool DeleteOrder(int orderID);
        bool UpdateOrder(Order order);        
        List<Order> GetOrders(int customerID);
    }
}
