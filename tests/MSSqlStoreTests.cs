using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

namespace TorriRix.DaoTraining.Tests
{
    /// <summary>The back end with MSSqlDaoFactory, on the SQL Server stand-in (stubs/tds_server.py).</summary>
    public class MSSqlHost : Host
    {
        readonly Process server;

        public MSSqlHost() : this(FreePort())
        {
        }

        MSSqlHost(int port) : base(MSSqlDaoFactory, "Data Source=127.0.0.1," + port + ";Initial Catalog=DaoTraining;User ID=backend;Password=backend;Encrypt=false")
        {
            server = Start("python3", "stubs/tds_server.py " + port);
            WaitUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        public override void Dispose()
        {
            base.Dispose();
            server.Kill();
        }
    }

    /// <summary>The nine jobs and where SQL Server's rules differ from the XML store's.</summary>
    public class MSSqlStoreTests : JobTests, IClassFixture<MSSqlHost>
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
            Assert.Equal(order, (int)Assert.Single(GetOrders(customer)).Element(Ns + "OrderID"));
        }

        [Fact]
        public void CreateCustomer_CutsAValueToItsNVarCharSize()
        {
            string name = new string('x', 40) + "12345";

            Assert.Equal(new string('x', 40), (string)GetCustomer(CreateCustomer(name)).Element(Ns + "CompanyName"));
        }

        [Fact]
        public void MSSqlDaoFactory_RefusesAMissingConnectionString()
        {
            using (Host host = new Host(Host.MSSqlDaoFactory, null))
                Assert.Contains("MsSqlDao connectionString configuration is missing from your web.config.", host.Fault("CustomerService.asmx/GetCustomers"));
        }
    }
}
