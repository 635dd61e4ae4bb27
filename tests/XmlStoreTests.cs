/*
 * Runs the shared web-method tests on the XML store, whose host has no MsSqlDao connection string,
 * and adds the XML store's own rules: an order must name an existing customer, deleting a customer
 * deletes its orders, concurrent order creation loses none, and a missing, unknown or wrong
 * DaoFactory setting gives its own error.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorriRix.DaoTraining.Tests
{
    public class XmlHost : Host
    {
        public XmlHost() : base(XmlDaoFactory, null)
        {
        }
    }

    /// <summary>The nine web methods and the XML store's own rules, with XmlDaoFactory.</summary>
    public class XmlStoreTests : WebMethodTests, IClassFixture<XmlHost>
    {
        public XmlStoreTests(XmlHost host) : base(host)
        {
        }

        [Fact]
        public void CreateOrderAndUpdateOrder_RefuseAnUnknownCustomer()
        {
            int customer = CreateCustomer("Buyer");
            int id = CreateOrder(customer);

            // Fault asserts the 500 status; the body must carry the store's message.
            Assert.Contains("The customerID is invalid.", Host.Fault("OrderService.asmx/CreateOrder", OrderForm(999999, "Port")));
            object[] update = OrderForm(999999, "Port").Concat(new object[] { "orderID", id }).ToArray();
            Assert.Contains("The customerID is invalid.", Host.Fault("OrderService.asmx/UpdateOrder", update));
            // The refused update left the existing order where it was, still under its customer.
            Assert.Equal(id, (int)Assert.Single(GetOrders(customer)).Element(Ns + "OrderID"));
        }

        [Fact]
        public void DeleteCustomer_RemovesThatCustomersOrdersToo()
        {
            int customer = CreateCustomer("Buyer");
            int other = CreateCustomer("Other");
            CreateOrder(customer);
            CreateOrder(other);

            Assert.True((bool)Host.Call("CustomerService.asmx/DeleteCustomer", "customerID", customer));
            Assert.Empty(GetOrders(customer));
            Assert.Single(GetOrders(other));
        }

        [Fact]
        public void CreateOrder_AlongsideOtherRequests_KeepsEveryOrder()
        {
            int customer = CreateCustomer("Buyer");

            // 24 calls with up to 8 at once, each reading the orders before creating one, so reads
            // and writes on the store interleave.
            int[] ids = Enumerable.Range(0, 24).AsParallel().WithDegreeOfParallelism(8).Select(i => { GetOrders(customer); return CreateOrder(customer); }).ToArray();

            Assert.Equal(ids.Length, ids.Distinct().Count());
            // Every ID handed back is distinct and listed afterwards, so no concurrent write was
            // lost.
            Assert.Equal(ids.OrderBy(i => i), GetOrders(customer).Select(o => (int)o.Element(Ns + "OrderID")).OrderBy(i => i));
        }

        [Theory]
        [InlineData(null, "DaoFactory type configuration is missing from your web.config.")]
        [InlineData("TorriRix.DaoTraining.DataAccessLayer.NoSuchDaoFactory", "DaoFactory type can not be found.")]
        [InlineData("TorriRix.DaoTraining.TransferObjects.Customer", "DaoFactory type does not inherits from")]
        public void GetDaoFactory_RefusesAMissingUnknownOrWrongSetting(string daoFactory, string message)
        {
            // Each case gets its own host: null removes the setting, then a type name that
            // resolves to nothing, then a type that exists but is not a factory.
            using (Host host = new Host(daoFactory, null))
                Assert.Contains(message, host.Fault("CustomerService.asmx/GetCustomers"));
        }
    }
}
