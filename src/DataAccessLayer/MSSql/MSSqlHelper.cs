using System.Data;
using System.Data.SqlClient;

namespace TorriRix.DaoTraining.DataAccessLayer.MSSql
{
    /// <summary>
    /// Binds the DAOs' parameters and runs their commands, each on a connection opened on the given
    /// connection string and closed again when the command is done.
    /// </summary>
    public class MSSqlHelper
    {
        /// <summary>
        /// Adds a parameter; a size of 0 is for types that take no size.
        /// </summary>
        public static void AddParamToSQLCmd(SqlCommand sqlCmd, string paramName, SqlDbType paramType, int paramSize, ParameterDirection paramDirection, object paramValue)
        {
            SqlParameter param = new SqlParameter(paramName, paramType);
            if (paramSize > 0)
                param.Size = paramSize;
            param.Direction = paramDirection;
            param.Value = paramValue;
            sqlCmd.Parameters.Add(param);
        }

        public static object ExecuteScalarCommand(SqlCommand sqlCmd, string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                sqlCmd.Connection = cn;
                cn.Open();
                return sqlCmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns the number of rows affected.
        /// </summary>
        public static int ExecuteNonQueryCommand(SqlCommand sqlCmd, string connectionString)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                sqlCmd.Connection = cn;
                cn.Open();
                return sqlCmd.ExecuteNonQuery();
            }
        }
    }
}
