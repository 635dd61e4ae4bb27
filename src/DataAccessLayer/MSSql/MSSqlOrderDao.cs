/*
 * Stores and reads orders in a SQL Server Orders table, following the same pattern as the customer
 * DAO. Write methods bind named, typed parameters onto a SqlCommand that has no connection and
 * hand it, with MSSqlDaoFactory.ConnectionString, to MSSqlHelper. GetOrders opens its own
 * connection and maps each row for one customer to an Order. CreateOrder returns the identity
 * assigned by the database, and the update and delete methods turn the helper's numeric result
 * into a bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using TorriRix.DaoTraining.TransferObjects;

namespace TorriRix.DaoTraining.DataAccessLayer.MSSql
{
    public class MSSqlOrderDao : OrderDao
    {
        public int CreateOrder(Order order)
        {
            // The trailing SELECT runs in the same batch as the insert, so scope_identity() yields
            // the OrderID just generated; the insert leaves OrderID out, so the database assigns
            // the value.
            string sql = " insert into Orders(CustomerID, OrderDate, Freight,\r\n                                 ShipName , ShipAddress , ShipCity ,ShipRegion,\r\n                                 ShipPostalCode, ShipCountry)\r\n                                 Values(@CustomerID, @OrderDate, @Freight,\r\n                                 @ShipName , @ShipAddress , @ShipCity ,@ShipRegion,\r\n                                 @ShipPostalCode, @ShipCountry) \r\n                                 SELECT CAST(scope_identity() AS int) ";

            SqlCommand cmdCreateOrder = new SqlCommand(sql);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@CustomerID", SqlDbType.Int, 0, ParameterDirection.Input, order.CustomerID);
            // DateTime and Money are fixed-size types, so their length is given as 0; Freight is
            // bound as Money, the SQL Server currency type.
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@OrderDate", SqlDbType.DateTime, 0, ParameterDirection.Input, order.OrderDate);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@Freight", SqlDbType.Money, 0, ParameterDirection.Input, order.Freight);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@ShipName", SqlDbType.NVarChar, 40, ParameterDirection.Input, order.ShipName);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@ShipAddress", SqlDbType.NVarChar, 60, ParameterDirection.Input, order.ShipAddress);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@ShipCity", SqlDbType.NVarChar, 15, ParameterDirection.Input, order.ShipCity);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@ShipRegion", SqlDbType.NVarChar, 15, ParameterDirection.Input, order.ShipRegion);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@ShipPostalCode", SqlDbType.NVarChar, 10, ParameterDirection.Input, order.ShipPostalCode);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateOrder, "@ShipCountry", SqlDbType.NVarChar, 15, ParameterDirection.Input, order.ShipCountry);

            // The unboxing cast relies on the CAST to int in the SQL; without it the scalar would
            // come back as a decimal and the cast would throw.
            return (int)MSSqlHelper.ExecuteScalarCommand(cmdCreateOrder, MSSqlDaoFactory.ConnectionString);
        }

        public bool DeleteOrder(int orderID)
        {
            // Only the row with this OrderID is targeted; Convert.ToBoolean below gives true for a
            // nonzero helper result and false for zero.
            string sql = "delete from Orders where OrderID=@OrderID";

            SqlCommand cmdDeleteOrder = new SqlCommand(sql);
            MSSqlHelper.AddParamToSQLCmd(cmdDeleteOrder, "@OrderID", SqlDbType.Int, 0, ParameterDirection.Input, orderID);

            return Convert.ToBoolean(MSSqlHelper.ExecuteNonQueryCommand(cmdDeleteOrder, MSSqlDaoFactory.ConnectionString));
        }

        public bool UpdateOrder(Order order)
        {
            // Every column except OrderID is overwritten, including CustomerID, so an order can be
            // moved to another customer; OrderID only selects the row.
            string sql = " update Orders set CustomerID=@CustomerID, OrderDate=@OrderDate , Freight=@Freight,\r\n                                 ShipName=@ShipName , ShipAddress=@ShipAddress , ShipCity=@ShipCity ,ShipRegion = @ShipRegion ,\r\n                                 ShipPostalCode = @ShipPostalCode , ShipCountry = @ShipCountry where OrderId=@OrderID";
            SqlCommand cmdUpdateOrder = new SqlCommand(sql);

            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@CustomerID", SqlDbType.Int, 0, ParameterDirection.Input, order.CustomerID);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@OrderDate", SqlDbType.DateTime, 0, ParameterDirection.Input, order.OrderDate);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@Freight", SqlDbType.Money, 0, ParameterDirection.Input, order.Freight);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@ShipName", SqlDbType.NVarChar, 40, ParameterDirection.Input, order.ShipName);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@ShipAddress", SqlDbType.NVarChar, 60, ParameterDirection.Input, order.ShipAddress);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@ShipCity", SqlDbType.NVarChar, 15, ParameterDirection.Input, order.ShipCity);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@ShipRegion", SqlDbType.NVarChar, 15, ParameterDirection.Input, order.ShipRegion);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@ShipPostalCode", SqlDbType.NVarChar, 10, ParameterDirection.Input, order.ShipPostalCode);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@ShipCountry", SqlDbType.NVarChar, 15, ParameterDirection.Input, order.ShipCountry);
            // Parameters are matched by name, so binding @OrderID last is not required by its
            // position in the SQL text.
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateOrder, "@OrderID", SqlDbType.Int, 0, ParameterDirection.Input, order.OrderID);

            return Convert.ToBoolean(MSSqlHelper.ExecuteNonQueryCommand(cmdUpdateOrder, MSSqlDaoFactory.ConnectionString));
        }

        public List<Order> GetOrders(int customerID)
        {
            // The connection is opened before the command is built and stays open until the reader
            // is disposed; the inner using closes the reader first.
            using (SqlConnection cn = new SqlConnection(MSSqlDaoFactory.ConnectionString))
            {
                cn.Open();
                string sql = "select * from Orders where CustomerID = @CustomerID";

                SqlCommand cmd = new SqlCommand(sql, cn);
                // customerID is passed as a parameter instead of being joined into the SQL text.
                MSSqlHelper.AddParamToSQLCmd(cmd, "@CustomerID", SqlDbType.Int, 0, ParameterDirection.Input, customerID);

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<Order> orders = new List<Order>();
                    // A customer with no orders, or an id that does not exist, gives an empty list
                    // rather than null.
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                              // A NULL text column, such as ShipRegion, reads as null; the others
                              // are cast directly and must hold a value. Freight comes back as
                              // decimal because it is bound as Money.
                              Order ord = new Order((int)dr["OrderID"],(int)dr["CustomerID"],(DateTime)dr["OrderDate"],
                                                     (decimal)dr["Freight"], dr["ShipName"] as string,dr["ShipAddress"] as string,
                                                     dr["ShipCity"] as string, dr["ShipRegion"] as string, dr["ShipPostalCode"] as string,
                                                     dr["ShipCountry"] as string);
                               orders.Add(ord);
                        }
                    }
                    return orders;
                }
            }
        }
    }
}
