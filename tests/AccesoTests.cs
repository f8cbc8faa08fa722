/*
 * Checks sign-in and access through the Sitio helper. A valid login redirects to / and the home
 * page shows the user's name and menu links. A wrong password, or a user with no permitted group,
 * sees the matching message and stays signed out. Removing a profile's activity hides its page,
 * and logout ends the session.
 */
using Xunit;

namespace CalculadoraTallas.Tests
{
    public class AccesoTests
    {
        [Fact]
        public void LoginMuestraElMenuDelPerfil()
        {
            var sitio = new Sitio();
            Assert.Equal("/", sitio.Login(Sitio.Admin, "admin123").Headers.Location.OriginalString);
            string home = sitio.Get("/Home/Index");
            Assert.Contains("Ana Administradora", home);
            foreach (string pagina in new[] { "/Dashboard", "/Inputs", "/Config", "/PackA" })
                Assert.Contains("href=\"" + pagina + "\"", home);
        }

        [Theory]
        [InlineData(Sitio.Admin, "mala", "Usuario o contrase")]
        [InlineData("C000003", "nogrupo123", "no tiene permisos")]
        public void LoginRechazado(string usuario, string password, string mensaje)
        {
            var sitio = new Sitio();
            var respuesta = sitio.Login(usuario, password);
            Assert.Contains(mensaje, respuesta.Content.ReadAsStringAsync().Result);
            // A protected page still redirecting to the login form shows that the refused login
            // left no authenticated session.
            Assert.Equal("/Account/Login", sitio.Redireccion("/Home/Index"));
        }

        [Fact]
        public void PaginaSinPermisoVuelveAHome()
        {
            const string permiso = "FROM \"CAL_SEC_Permission\" WHERE \"idProfile\" = 2 AND \"idActivity\" = (SELECT id FROM \"CAL_SEC_Activity\" WHERE activity = 'MENU_CONFIG_ACTIVITIES')";
            // Removes MENU_CONFIG_ACTIVITIES from profile 2; the finally block puts the row back,
            // so later tests see the same data even when an assertion fails.
            Sitio.Sql("DELETE " + permiso);
            try
            {
                var sitio = Sitio.Como(Sitio.Consulta);
                Assert.Equal("/", sitio.Redireccion("/Config"));
                Assert.DoesNotContain("href=\"/Config\"", sitio.Get("/Home/Index"));
            }
            finally
            {
                Sitio.Sql("INSERT INTO \"CAL_SEC_Permission\" SELECT id, 2 FROM \"CAL_SEC_Activity\" WHERE activity = 'MENU_CONFIG_ACTIVITIES'");
            }
        }

        [Fact]
        public void LogoutCierraLaSesion()
        {
            var sitio = Sitio.Como(Sitio.Admin);
            sitio.Get("/Account/Logout");
            Assert.Equal("/Account/Login", sitio.Redireccion("/Home/Index"));
            Assert.DoesNotContain("Cerrar sesión", sitio.Get("/Account/Login"));
        }
    }
}
