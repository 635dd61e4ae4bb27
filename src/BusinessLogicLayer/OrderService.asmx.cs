/*
 * Exposes order create, delete, update and per-customer listing as ASMX web methods. Each method
 * turns its flat parameters into an Order transfer object where it needs one. It then gets an
 * OrderDao from the factory returned by DaoFactory.GetDaoFactory() and returns that DAO's result
 * as is. Nothing is cached between calls, so every request goes back to the factory for its DAO.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using TorriRix.DaoTraining.TransferObjects;
using TorriRix.DaoTraining.DataAccessLayer;

namespace TorriRix.DaoTraining.BusinessLogicLayer
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class OrderService : System.Web.Services.WebService
    {
        [WebMethod]
        public int CreateOrder(int customerID, DateTime orderDate, decimal freight, string shipName, string shipAddress, string shipCity, string shipRegion, string shipPostalCode, string shipCountry)
        {
            // This Order is built without an order ID, and customerID links it to a customer.
            Order order = new Order(customerID, orderDate, freight, shipName, shipAddress, shipCity, shipRegion, shipPostalCode, shipCountry);
            OrderDao orderDao = DaoFactory.GetDaoFactory().GetOrderDao();
            return orderDao.CreateOrder(order);
        }

        [WebMethod]
        public bool DeleteOrder(int orderID)
        {
            OrderDao orderDao = DaoFactory.GetDaoFactory().GetOrderDao();
            return orderDao.DeleteOrder(orderID);
        }

        [WebMethod]
        public bool UpdateOrder(int orderID, int customerID, DateTime orderDate, decimal freight, string shipName, string shipAddress, string shipCity, string shipRegion, string shipPostalCode, string shipCountry)
        {
            Order order = new Order(orderID, customerID, orderDate, freight, shipName, shipAddress, shipCity, shipRegion, shipPostalCode, shipCountry);
            OrderDao orderDao = DaoFactory.GetDaoFactory().GetOrderDao();
            return orderDao.UpdateOrder(order);
        }
        [WebMethod]
        public List<Order> GetOrders(int customerID)
        {
            // Listing is scoped to one customer, because the service has no method that returns
            // all orders.
            OrderDao orderDao = DaoFactory.GetDaoFactory().GetOrderDao();
            return orderDao.GetOrders(customerID);
        }
    }
}
