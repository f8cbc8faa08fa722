/*
 * Copies a season's recent sales from the warehouse into CAL_Sales. getDatos opens the connection
 * string named "Teradata" with the provider that setting names, runs one grouped query and returns
 * the rows as a DataTable. PostSqlBulkCopy then deletes the season's existing CAL_Sales rows and
 * adds one entity per DataTable row, committing both in a single SaveChanges. Callers must pass
 * the same season to both methods.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace CalculadoraTallas.Models
{
    /// <summary>
    /// Lee las ventas historicas del almacen (cadena de conexion "Teradata") y las copia a CAL_Sales.
    /// </summary>
    public class GetDatosTD
    {
        /// <summary>
        /// Only weeks after the season's latest week minus semanas are summed. For example, a
        /// latest week of 30 and semanas of 4 keep weeks 27 to 30, four weeks in all.
        /// </summary>
        private const string CONSULTA =
            "SELECT division, subdivision, comercialgroup, family, subfamily, typesize, size, SUM(sales) AS sales " +
            "FROM weeklysales WHERE season = @temporada " +
            "AND week > (SELECT MAX(week) FROM weeklysales WHERE season = @temporada) - @semanas " +
            "GROUP BY division, subdivision, comercialgroup, family, subfamily, typesize, size";

        public DataTable getDatos(string temporada, int semanas)
        {
            // getDatos catches nothing: a missing setting, a failed connection or a failed query
            // all reach the caller.
            ConnectionStringSettings td = ConfigurationManager.ConnectionStrings["Teradata"];
            DbProviderFactory factory = DbProviderFactories.GetFactory(td.ProviderName);
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = td.ConnectionString;
                con.Open();
                using (DbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = CONSULTA;
                    AddParameter(cmd, "temporada", temporada);
                    AddParameter(cmd, "semanas", semanas);
                    // Load reads every row before the reader and connection are disposed, so the
                    // returned table stays usable afterwards.
                    DataTable dt = new DataTable();
                    using (DbDataReader reader = cmd.ExecuteReader())
                        dt.Load(reader);
                    return dt;
                }
            }
        }

        private static void AddParameter(DbCommand cmd, string name, object value)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// Sustituye las filas de CAL_Sales de la temporada por las de dt, en un solo guardado.
        /// </summary>
        public bool PostSqlBulkCopy(DataTable dt, string temporada)
        {
            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    // The deletion and the inserts stay pending until SaveChanges, which EF runs
                    // in one transaction, so a failure keeps the old season rows.
                    con.CAL_Sales.RemoveRange(con.CAL_Sales.Where(x => x.season == temporada));
                    foreach (DataRow r in dt.Rows)
                    {
                        // A DBNull in any text column makes its string cast throw, and a DBNull in
                        // sales makes Convert.ToDecimal throw. Either way the catch logs the
                        // error, returns false and nothing is saved.
                        con.CAL_Sales.Add(new CAL_Sales
                        {
                            division = (string)r["division"],
                            subDivision = (string)r["subdivision"],
                            comercialGroup = (string)r["comercialgroup"],
                            family = (string)r["family"],
                            subFamily = (string)r["subfamily"],
                            season = temporada,
                            typeSize = (string)r["typesize"],
                            size = (string)r["size"],
                            sales = Convert.ToDecimal(r["sales"]),
                            share = 0
                        });
                    }
                    con.SaveChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveLog("ERROR", "GetDatosTD/PostSqlBulkCopy || " + ex.Message);
                return false;
            }
        }
    }
}
