/*
 * Defines the customer storage operations CustomerService calls, including removal of a customer's
 * orders.
 */
using System.Collections.Generic;
using TorriRix.DaoTraining.TransferObjects;

namespace TorriRix.DaoTraining.DataAccessLayer
{
    public interface CustomerDao
    {
        int CreateCustomer(Customer customer);
        bool DeleteCustomer(int customerID);
        bool UpdateCustomer(Customer customer);
        List<Customer> GetCustomers();
        bool DeleteOrders(int customerID);
    }

    
}
