/*
 * Supplies the SQL Server DAO implementations and the connection string they share, read from the
 * MsSqlDao entry of the application's connectionStrings section.
 */
using System;
using System.Configuration;

namespace TorriRix.DaoTraining.DataAccessLayer.MSSql
{
    public class MSSqlDaoFactory:DaoFactory
    {
        public static string ConnectionString
        {
            get
            {
                // A missing entry and an empty value both throw, so callers never receive null or
                // an empty string.
                if (ConfigurationManager.ConnectionStrings["MsSqlDao"] == null)
                    throw new NullReferenceException("MsSqlDao connectionString configuration is missing from your web.config.");

                string cn = ConfigurationManager.ConnectionStrings["MsSqlDao"].ConnectionString;

                if (string.IsNullOrEmpty(cn))
                    throw new NullReferenceException("MsSqlDao connectionString configuration is missing from your web.config.");

                return cn;
            }
        }

        /// <summary>
        /// Each call returns a new DAO instance.
        /// </summary>
        public override CustomerDao GetCustomerDao()
        {
            return new MSSqlCustomerDao();
        }

        public override OrderDao GetOrderDao()
        {
            return new MSSqlOrderDao();
        }
    }
}
