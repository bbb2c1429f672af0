using System.Data.SqlClient;

namespace Tiger.Common
{
    /// <summary>
    /// Holds an open SqlDataReader together with the SqlConnection it reads from; the caller
    /// reads the rows, then closes DataReader and Connection.
    /// </summary>
    public class DBReader
    {
        public SqlDataReader DataReader;
        public SqlConnection Connection;
    }
}
