/*
 * Holds the web-method behaviour both stores must share, as xUnit facts that each store's test
 * class inherits while passing in its own class-fixture host. Helpers create customers and orders
 * with fixed field values and read them back through GetCustomers and GetOrders, matching elements
 * in the service's XML namespace. Because one host serves all tests of a class, each test creates
 * its own rows and finds them by the IDs it got back, not by counting the whole store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorriRix.DaoTraining.Tests
{
    /// <summary>
    /// The nine web methods, called over HTTP on a running back end; each store's class runs them on
    /// its own host.
    /// </summary>
    public abstract class WebMethodTests
    {
        /// <summary>
        /// The services' result XML is in this namespace, so every element lookup needs it.
        /// </summary>
        protected static readonly XNamespace Ns = "http://tempuri.org/";
        protected readonly Host Host;

        protected WebMethodTests(Host host)
        {
            Host = host;
        }

        protected int CreateCustomer(string companyName)
        {
            // Posts the fields as name/value pairs; the result element's text is parsed to the new
            // ID by the int cast.
            return (int)Host.Call("CustomerService.asmx/CreateCustomer", "companyName", companyName, "contactName", "Ann", "contactTitle", "Owner",
                                  "address", "1 Road", "city", "Town", "region", "North", "postalCode", "1000", "country", "Land", "phone", "555", "fax", "556");
        }

        protected XElement GetCustomer(int customerID)
        {
            // Lists every customer and picks the one with this ID; SingleOrDefault gives null once
            // it is deleted, which the delete test relies on.
            return Host.Call("CustomerService.asmx/GetCustomers").Elements(Ns + "Customer").SingleOrDefault(c => (int)c.Element(Ns + "CustomerID") == customerID);
        }

        protected static object[] OrderForm(int customerID, string shipCity)
        {
            // Date and freight go as text; GetOrders_ReturnsThatCustomersOrdersOnly expects the
            // same date string back.
            return new object[] { "customerID", customerID, "orderDate", "2024-03-01T10:30:00", "freight", "12.5", "shipName", "Ship",
                                  "shipAddress", "2 Quay", "shipCity", shipCity, "shipRegion", "South", "shipPostalCode", "2000", "shipCountry", "Land" };
        }

        protected int CreateOrder(int customerID)
        {
            return (int)Host.Call("OrderService.asmx/CreateOrder", OrderForm(customerID, "Port"));
        }

        protected List<XElement> GetOrders(int customerID)
        {
            return Host.Call("OrderService.asmx/GetOrders", "customerID", customerID).Elements(Ns + "Order").ToList();
        }

        [Fact]
        public void CreateCustomer_ReturnsTheNewCustomerID()
        {
            int first = CreateCustomer("First");
            int second = CreateCustomer("Second");

            Assert.True(first > 0);
            Assert.NotEqual(first, second);
            Assert.Equal("Second", (string)GetCustomer(second).Element(Ns + "CompanyName"));
        }

        [Fact]
        public void GetCustomers_ReturnsEveryCustomerWithItsFields()
        {
            int first = CreateCustomer("Alpha");
            int second = CreateCustomer("Beta");

            XElement customer = GetCustomer(first);
            Assert.Equal(new[] { "Alpha", "Ann", "Owner", "1 Road", "Town", "North", "1000", "Land", "555", "556" },
                         customer.Elements().Skip(1).Select(e => e.Value));
            Assert.NotNull(GetCustomer(second));
        }

        [Fact]
        public void UpdateCustomer_ChangesTheCustomer_FalseForAnUnknownID()
        {
            int id = CreateCustomer("Old");
            object[] form = { "companyName", "New", "contactName", "Bo", "contactTitle", "Clerk", "address", "3 Lane", "city", "City",
                              "region", "East", "postalCode", "3000", "country", "Land", "phone", "1", "fax", "2" };

            // The same fields with customerID appended at the end of the form.
            Assert.True((bool)Host.Call("CustomerService.asmx/UpdateCustomer", form.Concat(new object[] { "customerID", id }).ToArray()));
            Assert.Equal("New", (string)GetCustomer(id).Element(Ns + "CompanyName"));
            Assert.Equal("City", (string)GetCustomer(id).Element(Ns + "City"));
            // 999999 is taken as an ID no test creates; an update of it returns false rather than
            // failing.
            Assert.False((bool)Host.Call("CustomerService.asmx/UpdateCustomer", form.Concat(new object[] { "customerID", 999999 }).ToArray()));
        }

        [Fact]
        public void DeleteCustomer_RemovesTheCustomer_FalseForAnUnknownID()
        {
            int id = CreateCustomer("Gone");

            Assert.True((bool)Host.Call("CustomerService.asmx/DeleteCustomer", "customerID", id));
            Assert.Null(GetCustomer(id));
            // A second delete of the same ID finds nothing and returns false.
            Assert.False((bool)Host.Call("CustomerService.asmx/DeleteCustomer", "customerID", id));
        }

        [Fact]
        public void DeleteOrders_TrueWhenOrdersWent_FalseWhenThereWereNone()
        {
            int id = CreateCustomer("Buyer");
            CreateOrder(id);
            CreateOrder(id);

            // DeleteOrders is on the customer service; it removes all of the customer's orders but
            // keeps the customer, as the next two checks show.
            Assert.True((bool)Host.Call("CustomerService.asmx/DeleteOrders", "customerID", id));
            Assert.Empty(GetOrders(id));
            Assert.NotNull(GetCustomer(id));
            Assert.False((bool)Host.Call("CustomerService.asmx/DeleteOrders", "customerID", id));
        }

        [Fact]
        public void CreateOrder_ReturnsTheNewOrderID()
        {
            int customer = CreateCustomer("Buyer");
            int first = CreateOrder(customer);
            int second = CreateOrder(customer);

            Assert.True(first > 0);
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void GetOrders_ReturnsThatCustomersOrdersOnly()
        {
            int customer = CreateCustomer("Buyer");
            int other = CreateCustomer("Other");
            int first = CreateOrder(customer);
            int second = CreateOrder(customer);
            CreateOrder(other);

            List<XElement> orders = GetOrders(customer);
            // IDs are sorted before comparing, since no order of the returned list is required.
            Assert.Equal(new[] { first, second }, orders.Select(o => (int)o.Element(Ns + "OrderID")).OrderBy(i => i));
            XElement order = orders[0];
            Assert.Equal(customer, (int)order.Element(Ns + "CustomerID"));
            // The date comes back as written, with no offset added.
            Assert.Equal("2024-03-01T10:30:00", (string)order.Element(Ns + "OrderDate"));
            Assert.Equal(12.5m, (decimal)order.Element(Ns + "Freight"));
            // Skip(4) drops OrderID, CustomerID, OrderDate and Freight; the rest follow Order's
            // property order, with Port from CreateOrder.
            Assert.Equal(new[] { "Ship", "2 Quay", "Port", "South", "2000", "Land" }, order.Elements().Skip(4).Select(e => e.Value));
        }

        [Fact]
        public void UpdateOrder_ChangesTheOrder_FalseForAnUnknownOrder()
        {
            int customer = CreateCustomer("Buyer");
            int id = CreateOrder(customer);

            Assert.True((bool)Host.Call("OrderService.asmx/UpdateOrder", OrderForm(customer, "Harbour").Concat(new object[] { "orderID", id }).ToArray()));
            Assert.Equal("Harbour", (string)GetOrders(customer).Single().Element(Ns + "ShipCity"));
            // An orderID no test creates updates nothing and returns false.
            Assert.False((bool)Host.Call("OrderService.asmx/UpdateOrder", OrderForm(customer, "Harbour").Concat(new object[] { "orderID", 999999 }).ToArray()));
        }

        [Fact]
        public void DeleteOrder_RemovesTheOrder_FalseForAnUnknownOrder()
        {
            int customer = CreateCustomer("Buyer");
            int id = CreateOrder(customer);
            int kept = CreateOrder(customer);

            Assert.True((bool)Host.Call("OrderService.asmx/DeleteOrder", "orderID", id));
            // Only the second order is left for the customer.
            Assert.Equal(kept, (int)GetOrders(customer).Single().Element(Ns + "OrderID"));
            Assert.False((bool)Host.Call("OrderService.asmx/DeleteOrder", "orderID", id));
        }
    }
}
