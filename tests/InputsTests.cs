/*
 * Tests the parameter screens of the live site, covering the select lists, the grouped parameter
 * form, saving values and creating a season-division. Rows added directly through SQL are removed
 * in finally blocks. Year strings carry a leading space, for example " 2025", both in
 * GetAnioTemporadas answers and in the anio sent to AddParametrosTemporada. UpdateParametros is
 * checked to change nothing without the page's anti-forgery token or when called by GET.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace CalculadoraTallas.Tests
{
    public class InputsTests
    {
        private static readonly int Anio = DateTime.Now.Year;
        private readonly Sitio admin = Sitio.Como(Sitio.Admin);

        [Fact]
        public void ListasDeLosSelects()
        {
            Assert.Equal("[\"Hombre\",\"Mujer\"]", admin.Post("/Inputs/GetDivisiones"));
            Assert.Equal("[\"OI\",\"PV\"]", admin.Post("/Inputs/GetTemporadas", new() { ["division"] = "Mujer" }));
            // Adds PV seasons two years back and one, two and three years ahead, with no
            // paramCode, to probe the limits of the year list.
            foreach (int desfase in new[] { -2, -1, 2, 3 })
                Sitio.Sql($"INSERT INTO \"CAL_Params\" (\"paramGroup\", season, division) VALUES (1, 'PV {Anio + desfase}', 'Mujer')");
            try
            {
                // Only last year, this year and two years ahead come back. Two years back and
                // three ahead are left out.
                Assert.Equal($"[\" {Anio - 1}\",\" {Anio}\",\" {Anio + 2}\"]", admin.Post("/Inputs/GetAnioTemporadas", new() { ["temporada"] = "PV", ["division"] = "Mujer" }));
            }
            finally
            {
                // Removes just the rows inserted above, since they are the ones without a
                // paramCode.
                Sitio.Sql("DELETE FROM \"CAL_Params\" WHERE \"paramCode\" IS NULL");
            }
        }

        [Fact]
        public void GetParametrosMuestraLosGrupos()
        {
            string html = admin.Get($"/Inputs/GetParametros?temporada=PV+{Anio}&division=Mujer");
            Assert.Contains("<legend>Grupo 1</legend>", html);
            Assert.Contains("<legend>Grupo 2</legend>", html);
            // The SEMANAS input shows 12 and carries the row's idParam in data-id, so the saved
            // value can be tied back to its row.
            Assert.Contains($"value=\"12\" data-id=\"{Sitio.Sql($"SELECT \"idParam\" FROM \"CAL_Params\" WHERE \"paramCode\" = 'SEMANAS' AND season = 'PV {Anio}' AND division = 'Mujer'")}\"", html);
        }

        [Fact]
        public void UpdateParametrosGuardaYRegistra()
        {
            string id = Sitio.Sql($"SELECT \"idParam\" FROM \"CAL_Params\" WHERE \"paramCode\" = 'SEMANAS' AND season = 'OI {Anio}' AND division = 'Hombre'");
            // Keys in the form parametros[0].field post a one-element list of parameters.
            var campos = new Dictionary<string, string> { ["parametros[0].idParam"] = id, ["parametros[0].paramCode"] = "SEMANAS", ["parametros[0].season"] = $"OI {Anio}", ["parametros[0].division"] = "Hombre", ["parametros[0].paramValue"] = "8" };
            Assert.Equal("true", admin.Post("/Inputs/UpdateParametros", campos));
            // The log records both the old value, 12, and the new one, 8.
            Assert.Contains($"Semanas de histórico de 12 a 8 para Hombre - OI {Anio}", Sitio.Sql("SELECT \"descriptionLog\" FROM \"CAL_Logs\""));
            // Sin el token de la pagina, o por GET, no se cambia nada.
            campos["parametros[0].paramValue"] = "9";
            // Send skips Post, so no anti-forgery token is attached.
            admin.Send(HttpMethod.Post, "/Inputs/UpdateParametros", campos);
            // The same fields are sent again as a GET query string.
            admin.Send(HttpMethod.Get, "/Inputs/UpdateParametros?" + new FormUrlEncodedContent(campos).ReadAsStringAsync().Result);
            // Both attempts to set 9 left the stored value at 8.
            Assert.Equal("8", Sitio.Sql($"SELECT \"paramValue\" FROM \"CAL_Params\" WHERE \"idParam\" = {id}"));
        }

        [Fact]
        public void AddParametrosTemporadaCreaUnaVez()
        {
            var nueva = new Dictionary<string, string> { ["temporada"] = "PV", ["anio"] = $" {Anio + 1}", ["division"] = "Hombre" };
            Assert.Equal("true", admin.Post("/Inputs/AddParametrosTemporada", nueva));
            // Creating the season-division inserts four parameter rows.
            Assert.Equal("4", Sitio.Sql($"SELECT count(*) FROM \"CAL_Params\" WHERE season = 'PV {Anio + 1}' AND division = 'Hombre'"));
            // A second request for the same season and division answers with this error text.
            Assert.Equal("Error al agregar una nueva temporada-division", admin.Post("/Inputs/AddParametrosTemporada", nueva));
        }

        [Fact]
        public void ElPermisoDeNuevaTemporadaBastaParaCrearla()
        {
            // Grants INPUTS_NEW_SEASON to profile 2, CONSULTA, directly in the database for this
            // test only.
            Sitio.Sql("INSERT INTO \"CAL_SEC_Permission\" (\"idActivity\", \"idProfile\") SELECT id, 2 FROM \"CAL_SEC_Activity\" WHERE activity = 'INPUTS_NEW_SEASON'");
            try
            {
                Assert.Equal("true", Sitio.Como(Sitio.Consulta).Post("/Inputs/AddParametrosTemporada", new() { ["temporada"] = "OI", ["anio"] = $" {Anio + 1}", ["division"] = "Mujer" }));
            }
            finally
            {
                Sitio.Sql("DELETE FROM \"CAL_SEC_Permission\" WHERE \"idProfile\" = 2 AND \"idActivity\" = (SELECT id FROM \"CAL_SEC_Activity\" WHERE activity = 'INPUTS_NEW_SEASON')");
            }
        }

        [Fact]
        public void SinPermisoDeActualizarSeRechaza()
        {
            Assert.StartsWith("No tiene permisos para actualizar", Sitio.Como(Sitio.Consulta).Post("/Inputs/UpdateParametros", new() { ["parametros[0].idParam"] = "1" }));
        }
    }
}
