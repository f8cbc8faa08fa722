/*
 * Tests the Pack A quantity grid and its update and delete actions through the live site, checking
 * each change with SQL against CAL_PackAQuantity and CAL_Logs. Rows are looked up by size type and
 * subfamily rather than by fixed ids. The last test confirms that a CONSULTA user's delete is
 * rejected and leaves the row in place.
 */
using Xunit;

namespace CalculadoraTallas.Tests
{
    public class PackATests
    {
        private readonly Sitio admin = Sitio.Como(Sitio.Admin);

        /// <summary>
        /// Returns the id as text for the row with this size type and subfamily. It returns an
        /// empty string when no such row exists.
        /// </summary>
        private static string Id(string tipoTalla, string subFamilia) =>
            Sitio.Sql($"SELECT \"idPackAQuantity\" FROM \"CAL_PackAQuantity\" WHERE \"typeSize\" = '{tipoTalla}' AND \"subFamily\" = '{subFamilia}'");

        [Fact]
        public void GridListaYFiltraPorTipoDeTalla()
        {
            // Filtering by size type keeps four NUMERICA rows and drops every LETRAS row.
            string html = admin.Get("/PackA?PackAGrid_TipoTalla=NUMERICA");
            Assert.Contains("<td>Vaqueros</td><td>NUMERICA</td><td>", html);
            Assert.DoesNotContain("<td>LETRAS</td>", html);
            Assert.Contains("Mostrando 1 a 4 de 4 entradas", html);
        }

        [Fact]
        public void ActualizarCambiaLaCantidad()
        {
            string id = Id("NUMERICA", "Chinos");
            Assert.Equal("true", admin.Post("/PackA/ActualizarPackA", new() { ["id"] = id, ["value"] = "12" }));
            Assert.Equal("12", Sitio.Sql($"SELECT quantity FROM \"CAL_PackAQuantity\" WHERE \"idPackAQuantity\" = {id}"));
            // The log names the subfamily and size type along with the old quantity, 6, and the
            // new one, 12.
            Assert.Contains("Chinos - NUMERICA de 6 a 12", Sitio.Sql("SELECT \"descriptionLog\" FROM \"CAL_Logs\""));
        }

        [Fact]
        public void EliminarBorraLaFila()
        {
            string id = Id("LETRAS", "Chinos");
            Assert.Equal("true", admin.Post("/PackA/EliminarPackA", new() { ["id"] = id }));
            Assert.Equal("0", Sitio.Sql($"SELECT count(*) FROM \"CAL_PackAQuantity\" WHERE \"idPackAQuantity\" = {id}"));
        }

        [Fact]
        public void SinPermisoDeEdicionSeRechaza()
        {
            var consulta = Sitio.Como(Sitio.Consulta);
            Assert.StartsWith("No tiene permisos", consulta.Post("/PackA/EliminarPackA", new() { ["id"] = Id("LETRAS", "Vaqueros") }));
            // Counting the row again shows the rejected delete left it in place.
            Assert.Equal("1", Sitio.Sql($"SELECT count(*) FROM \"CAL_PackAQuantity\" WHERE \"idPackAQuantity\" = {Id("LETRAS", "Vaqueros")}"));
        }
    }
}
