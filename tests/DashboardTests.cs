/*
 * Exercises the sales-share dashboard against the live site. It covers the filtered grid, reading
 * one node's sizes, editing and adding shares, loading history through Consultar, and the
 * rejection of users without edit rights. Seasons are built from the current year, so the seeded
 * rows must exist for PV and OI of that year and OI of the year before. Each write is then checked
 * with raw SQL on CAL_Sales, CAL_Logs and CAL_ProcessTera. Schema changes and extra process rows
 * are undone in finally blocks.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace CalculadoraTallas.Tests
{
    public class DashboardTests
    {
        private static readonly int Anio = DateTime.Now.Year;
        private readonly Sitio admin = Sitio.Como(Sitio.Admin);

        /// <summary>
        /// Builds the node body the share endpoints expect. It names one fixed subfamily and size
        /// type and varies only the season and the list of size and share pairs.
        /// </summary>
        private static object Nodo(string temporada, object share) => new
        {
            division = "Mujer", subdivision = "Moda", grupo = "Punto", familia = "Jerseys", subfamilia = "Cuello alto",
            temporada, tipotalla = "LETRAS", share
        };

        /// <summary>
        /// Ends with AND, so each query appends its own season or size condition.
        /// </summary>
        private const string Jerseys = "FROM \"CAL_Sales\" WHERE family = 'Jerseys' AND ";

        [Fact]
        public void GridListaYFiltra()
        {
            // Filters go in the query string with the grid name as prefix. With them, only Mujer
            // rows of this PV season whose family matches "Pantal" are listed, five in all.
            string pagina = admin.Get($"/Dashboard?DashboardGrid_Division=Mujer&DashboardGrid_Familia=Pantal&DashboardGrid_Temporada=PV+{Anio}");
            Assert.Contains("<td>Vaqueros</td>", pagina);
            Assert.DoesNotContain("<td>Jerseys</td>", pagina);
            Assert.Contains("Mostrando 1 a 5 de 5 entradas", pagina);
        }

        [Fact]
        public void ConsultarShareDevuelveLasTallasEnOrdenDeEscala()
        {
            // The id of a single size row is enough to fetch every size in the same node.
            string id = Sitio.Sql("SELECT \"idSales\" " + Jerseys + $"season = 'PV {Anio}' AND size = 'L'");
            var filas = JsonDocument.Parse(admin.Post("/Dashboard/ConsultarShare", new() { ["idVentas"] = id })).RootElement;
            // The sizes come back in size-scale order rather than alphabetical order.
            Assert.Equal(new[] { "XS", "S", "M", "L", "XL" }, filas.EnumerateArray().Select(f => f.GetProperty("size").GetString()));
        }

        [Fact]
        public void ActualizarShareCambiaYRegistra()
        {
            // Success is answered as the JSON string "ok", and the share is stored with four
            // decimals.
            Assert.Equal("\"ok\"", admin.PostDatos("/Dashboard/ActualizarShare", Nodo($"PV {Anio}", new[] { new { size = "XS", share = 0.05m } })));
            Assert.Equal("0.0500", Sitio.Sql("SELECT share " + Jerseys + $"season = 'PV {Anio}' AND size = 'XS'"));
            Assert.Contains("Cuello alto - LETRAS - XS de la temporada PV " + Anio, Sitio.Sql("SELECT \"descriptionLog\" FROM \"CAL_Logs\" WHERE type = 'Actualización de Share'"));
        }

        [Fact]
        public void AgregarShareAgregaYNoRepite()
        {
            var nodo = Nodo($"OI {Anio}", new[] { new { size = "S", share = 0.4m }, new { size = "M", share = 0.6m } });
            // A first add answers an empty JSON string. Sending the same node again answers "1"
            // and does not insert duplicate rows.
            Assert.Equal("\"\"", admin.PostDatos("/Dashboard/AgregarShare", nodo));
            // ORDER BY size DESC puts S before M. Sql returns one row per line, which Replace
            // turns into separators.
            Assert.Equal("S 0.4000|M 0.6000", Sitio.Sql("SELECT size || ' ' || share " + Jerseys + $"season = 'OI {Anio}' ORDER BY size DESC").Replace("\n", "|"));
            Assert.Equal("\"1\"", admin.PostDatos("/Dashboard/AgregarShare", nodo));
        }

        [Fact]
        public void ConsultarCargaElHistoricoYRechazaUnaCargaEnCurso()
        {
            var carga = new { temporada = $"OI {Anio - 1}", semanas = 4 };
            // Loads four weeks of history for last year's OI season. Each share is sales over the
            // total: 114 / (114 + 154 + 194) = 114 / 462 ≈ 0.2468.
            Assert.Equal("true", admin.PostDatos("/Dashboard/Consultar", carga));
            // Semanas 17 a 20 del almacen: S, M y L suman 114, 154 y 194.
            Assert.Equal("S 114.00 0.2468|M 154.00 0.3333|L 194.00 0.4199",
                Sitio.Sql("SELECT size || ' ' || sales || ' ' || share " + Jerseys + $"season = 'OI {Anio - 1}' ORDER BY sales").Replace("\n", "|"));
            // The finished load leaves its process row marked not running and correct.
            Assert.Equal("false true", Sitio.Sql($"SELECT running || ' ' || correct FROM \"CAL_ProcessTera\" WHERE season = 'OI {Anio - 1}'"));
            // A row still marked running for any season makes the next Consultar answer false
            // without loading.
            Sitio.Sql("INSERT INTO \"CAL_ProcessTera\" (\"mxUser\", season, \"startHour\", running) VALUES ('X', 'X', now(), true)");
            try
            {
                Assert.Equal("false", admin.PostDatos("/Dashboard/Consultar", carga));
            }
            finally
            {
                Sitio.Sql("DELETE FROM \"CAL_ProcessTera\" WHERE season = 'X'");
            }
            // Una carga que falla en la base de datos responde con el mensaje del error y cierra el proceso como fallido.
            Sitio.Sql("ALTER TABLE \"CAL_Sales\" ADD CONSTRAINT prueba CHECK (sales < 0) NOT VALID");
            try
            {
                Assert.StartsWith("\"Exception of type", admin.PostDatos("/Dashboard/Consultar", carga));
                // Newest first: the failed run is closed as not running and not correct, while the
                // earlier successful run keeps its marks.
                Assert.Equal("false false|false true", Sitio.Sql($"SELECT running || ' ' || correct FROM \"CAL_ProcessTera\" WHERE season = 'OI {Anio - 1}' ORDER BY \"idProcessTera\" DESC").Replace("\n", "|"));
            }
            finally
            {
                Sitio.Sql("ALTER TABLE \"CAL_Sales\" DROP CONSTRAINT prueba");
            }
        }

        [Fact]
        public void SinPermisoDeEdicionRecibeElRechazo()
        {
            Assert.StartsWith("No tiene permisos editar", Sitio.Como(Sitio.Consulta).PostDatos("/Dashboard/ActualizarShare", Nodo($"PV {Anio}", new[] { new { size = "XS", share = 0.9m } })));
        }
    }
}
