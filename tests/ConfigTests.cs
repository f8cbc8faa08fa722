/*
 * Checks the profile-permission screens by driving the running site as the admin user and reading
 * the database directly through Sitio.Sql. The grid and GetPermissionProfile tests only read the
 * permission marks. SetPermissionProfile changes the CONSULTA profile's rows, so that test puts
 * back the starting state in a finally block. The last test confirms that the CONSULTA user cannot
 * make that change. Test parallelization is disabled for the assembly, so these edits never
 * overlap with the other test classes.
 */
using Xunit;

namespace CalculadoraTallas.Tests
{
    public class ConfigTests
    {
        private readonly Sitio admin = Sitio.Como(Sitio.Admin);

        /// <summary>
        /// Finds an activity's numeric id from its activity code, so the tests never depend on the
        /// ids the seed data happened to assign.
        /// </summary>
        private static int Id(string actividad) => int.Parse(Sitio.Sql($"SELECT id FROM \"CAL_SEC_Activity\" WHERE activity = '{actividad}'"));

        [Fact]
        public void GetPerfilesSinRoot()
        {
            // The list holds only CONSULTA, with id 2, and that is the idProfile the SQL checks
            // below filter on.
            Assert.Equal("[{\"id\":2,\"profile\":\"CONSULTA\"}]", admin.Post("/Config/GetPerfiles"));
        }

        [Fact]
        public void GridMuestraLasActividadesDelPerfilYFiltra()
        {
            // With no profile selected in the query string, the grid renders an empty body.
            Assert.Contains("<tbody></tbody>", admin.Get("/Config"));
            string html = admin.Get("/Config?ActivitiesGrid_profile=CONSULTA&ActivitiesGrid_description=pack");
            // "pack" also matches "Menú Pack A", so the description filter ignores case. A check
            // icon marks an activity the profile has and a cross marks one it lacks.
            Assert.Contains("<td>Men&#250; Pack A</td><td><i class=\"fas fa-check\"></i></td>", html);
            Assert.Contains("<td>Editar pack A</td><td><i class=\"fas fa-times\"></i></td>", html);
            Assert.Contains("Mostrando 1 a 3 de 3 entradas", html);
        }

        [Fact]
        public void GetPermissionProfileDevuelveLasMarcas()
        {
            // Only the activity ids passed in are reported, each with EXIST "S" if the profile
            // holds it and "N" if not.
            string json = admin.PostDatos("/Config/GetPermissionProfile", new { profile = "CONSULTA", activities = new[] { Id("MENU_INPUTS"), Id("INPUTS_NEW_SEASON") } });
            Assert.Contains($"{{\"id\":{Id("MENU_INPUTS")},\"description\":\"Menú Parámetros\",\"EXIST\":\"S\"}}", json);
            Assert.Contains($"{{\"id\":{Id("INPUTS_NEW_SEASON")},\"description\":\"Nueva temporada\",\"EXIST\":\"N\"}}", json);
        }

        [Fact]
        public void SetPermissionProfileCambiaElMenuDelPerfil()
        {
            int menu = Id("MENU_DASHBOARD"), nueva = Id("INPUTS_NEW_SEASON");
            try
            {
                // activities lists every row shown on screen and permissions lists the checked
                // ones. So menu, which is shown but unchecked, is removed, and nueva is granted.
                Assert.Equal("true", admin.PostDatos("/Config/SetPermissionProfile", new { profile = "CONSULTA", activities = new[] { menu, nueva }, permissions = new[] { nueva } }));
                Assert.Equal($"{nueva}", Sitio.Sql($"SELECT \"idActivity\" FROM \"CAL_SEC_Permission\" WHERE \"idProfile\" = 2 AND \"idActivity\" IN ({menu}, {nueva})"));
                Assert.Contains("Eliminación de la actividad MENU_DASHBOARD al perfil CONSULTA", Sitio.Sql("SELECT \"descriptionLog\" FROM \"CAL_Logs\""));
                // A fresh CONSULTA session picks up the changed menu, so the Dashboard link is
                // gone and the Inputs link appears.
                string home = Sitio.Como(Sitio.Consulta).Get("/Home/Index");
                Assert.DoesNotContain("href=\"/Dashboard\"", home);
                Assert.Contains("href=\"/Inputs\"", home);
                // Sin ninguna casilla marcada, la lista de permisos llega vacia y se quitan todos.
                Assert.Equal("true", admin.PostDatos("/Config/SetPermissionProfile", new { profile = "CONSULTA", activities = new[] { nueva }, permissions = new int[0] }));
                Assert.Equal("", Sitio.Sql($"SELECT \"idActivity\" FROM \"CAL_SEC_Permission\" WHERE \"idProfile\" = 2 AND \"idActivity\" = {nueva}"));
            }
            finally
            {
                // Puts back the starting state, with the dashboard menu granted and the new-season
                // activity not granted, even when an assertion fails.
                admin.PostDatos("/Config/SetPermissionProfile", new { profile = "CONSULTA", activities = new[] { menu, nueva }, permissions = new[] { menu } });
            }
        }

        [Fact]
        public void SinPermisoDeConfiguracionSeRechaza()
        {
            Assert.StartsWith("No tiene permisos para editar", Sitio.Como(Sitio.Consulta).PostDatos("/Config/SetPermissionProfile", new { profile = "CONSULTA", activities = new[] { 1 }, permissions = new[] { 1 } }));
        }
    }
}
