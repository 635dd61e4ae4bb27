/*
 * Exposes customer create, delete, update and list operations, plus deletion of a customer's
 * orders, as ASMX web methods. Each method builds a Customer transfer object from the flat
 * parameters where it needs one. It then asks the factory returned by DaoFactory.GetDaoFactory()
 * for a CustomerDao and returns that DAO's result unchanged. Nothing is kept in fields between
 * calls: every request fetches its DAO again, so the storage behind the service is decided by the
 * factory alone.
 */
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
    public class CustomerService : System.Web.Services.WebService
    {

        [WebMethod]
        public int CreateCustomer(string companyName, string contactName, string contactTitle, string address, string city, string region, string postalCode, string country, string phone, string fax)
        {
            // This constructor takes no customer ID, unlike the one in UpdateCustomer, and the int
            // the DAO returns goes straight back to the caller.
            Customer customer = new Customer(companyName, contactName, contactTitle, address, city, region, postalCode, country, phone, fax);
            CustomerDao customerDao = DaoFactory.GetDaoFactory().GetCustomerDao();
            return customerDao.CreateCustomer(customer);
        }

        [WebMethod]
        public bool DeleteCustomer(int customerID)
        {
            CustomerDao customerDao = DaoFactory.GetDaoFactory().GetCustomerDao();
            return customerDao.DeleteCustomer(customerID);
        }//DeleteCustomer


        [WebMethod]
        public bool UpdateCustomer(int customerID, string companyName, string contactName, string contactTitle, string address, string city, string region, string postalCode, string country, string phone, string fax)
        {
            // These are the same fields as in CreateCustomer, with customerID passed first.
            Customer customer = new Customer(customerID, companyName, contactName, contactTitle, address, city, region, postalCode, country, phone, fax);
            CustomerDao customerDao = DaoFactory.GetDaoFactory().GetCustomerDao();
            return customerDao.UpdateCustomer(customer);
        }//UpdateCustomer

        [WebMethod]
        public List<Customer> GetCustomers()
        { 
            CustomerDao customerDao = DaoFactory.GetDaoFactory().GetCustomerDao();
            return customerDao.GetCustomers();
        }//GetCustomers


        [WebMethod]
        public bool DeleteOrders(int customerID)
        {
            // Orders are removed through the customer DAO, keyed by customer ID, not through
            // OrderService.
            CustomerDao customerDao = DaoFactory.GetDaoFactory().GetCustomerDao();
            return customerDao.DeleteOrders(customerID);
        }
    }
}
