/*
 * Runs the shared web-method tests on the SQL Server DAOs, against a server started from
 * stubs/tds_server.py, and adds tests for behaviour where that store differs from the XML one:
 * deleting a customer keeps its orders, NULL columns come back as missing elements, long text is
 * cut to the column size and a missing connection string is reported. MSSqlHost also runs SQL on
 * its own connection, so a test can shape rows the web methods cannot.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using System.Xml.Linq;
using Xunit;

namespace TorriRix.DaoTraining.Tests
{
    /// <summary>The back end with MSSqlDaoFactory, on the SQL Server stand-in (stubs/tds_server.py).</summary>
    public class MSSqlHost : Host
    {
        readonly Process server;
        readonly string connectionString;

        /// <summary>
        /// One free port is chosen up front and passed down both constructors, so the connection
        /// string and the server's listening port agree.
        /// </summary>
        public MSSqlHost() : this(FreePort())
        {
        }

        /// <summary>
        /// This one string is both written into the back end's Web.config and kept for Execute.
        /// </summary>
        MSSqlHost(int port) : this(port, "Data Source=127.0.0.1," + port + ";Initial Catalog=DaoTraining;User ID=backend;Password=backend;Encrypt=false")
        {
        }

        MSSqlHost(int port, string connectionString) : base(MSSqlDaoFactory, connectionString)
        {
            this.connectionString = connectionString;
            // The base constructor has already run, so the back end is up before this server
            // starts; the wait then retries a TCP connect until the port accepts.
            server = Start("python3", "stubs/tds_server.py " + port);
            WaitUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        /// <summary>Runs SQL on the database itself, beside the back end, with @CustomerID bound.</summary>
        public void Execute(string sql, int customerID)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                // A single binding serves every use of @CustomerID in the batch, as in the two
                // updates of the NULL-column test.
                cmd.Parameters.AddWithValue("@CustomerID", customerID);
                cmd.ExecuteNonQuery();
            }
        }

        public override void Dispose()
        {
            // The back end is stopped and its copy deleted before the database server is killed.
            base.Dispose();
            server.Kill();
        }
    }

    /// <summary>The nine web methods and where SQL Server's rules differ from the XML store's.</summary>
    public class MSSqlStoreTests : WebMethodTests, IClassFixture<MSSqlHost>
    {
        public MSSqlStoreTests(MSSqlHost host) : base(host)
        {
        }

        [Fact]
        public void DeleteCustomer_LeavesTheOrders()
        {
            int customer = CreateCustomer("Buyer");
            int order = CreateOrder(customer);

            Assert.True((bool)Host.Call("CustomerService.asmx/DeleteCustomer", "customerID", customer));
            // The deleted customer's ID still finds its order, since this store does not remove
            // them along with the customer.
            Assert.Equal(order, (int)Assert.Single(GetOrders(customer)).Element(Ns + "OrderID"));
        }

        [Fact]
        public void GetCustomersAndGetOrders_ListRowsWithNullColumns()
        {
            int customer = CreateCustomer("Buyer");
            CreateOrder(customer);
            ((MSSqlHost)Host).Execute("update Customers set Region = NULL, Fax = NULL where CustomerID = @CustomerID; " +
                                      "update Orders set ShipRegion = NULL, ShipPostalCode = NULL where CustomerID = @CustomerID", customer);

            XElement found = GetCustomer(customer);
            // A NULL column gives no element at all rather than an empty one, while Country shows
            // the rest of the row was still read.
            Assert.Null(found.Element(Ns + "Region"));
            Assert.Equal("Land", (string)found.Element(Ns + "Country"));
            XElement order = Assert.Single(GetOrders(customer));
            Assert.Null(order.Element(Ns + "ShipPostalCode"));
            Assert.Equal("Land", (string)order.Element(Ns + "ShipCountry"));
        }

        [Fact]
        public void CreateCustomer_CutsAValueToItsNVarCharSize()
        {
            // 45 characters; the stored company name is expected to be only the first 40.
            string name = new string('x', 40) + "12345";

            Assert.Equal(new string('x', 40), (string)GetCustomer(CreateCustomer(name)).Element(Ns + "CompanyName"));
        }

        [Fact]
        public void MSSqlDaoFactory_RefusesAMissingConnectionString()
        {
            // A separate host with the MsSqlDao entry removed; the error only shows on the first
            // service call, as a 500 whose body carries the message.
            using (Host host = new Host(Host.MSSqlDaoFactory, null))
                Assert.Contains("MsSqlDao connectionString configuration is missing from your web.config.", host.Fault("CustomerService.asmx/GetCustomers"));
        }
    }
}
