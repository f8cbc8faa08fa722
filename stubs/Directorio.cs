// Stand-in for Active Directory: users, passwords, full names and groups come from the plain text
// file named by the appSetting "UsuariosDirectorio" (stubs/usuarios.txt), one user a line:
// matricula|password|nombre completo|grupo1,grupo2
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;

namespace CalculadoraTallas.Stubs
{
    public static class Directorio
    {
        private static string[] Buscar(string usuario)
        {
            string file = Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["UsuariosDirectorio"]);
            return File.ReadAllLines(file).Select(l => l.Split('|'))
                .FirstOrDefault(f => f.Length == 4 && string.Equals(f[0], usuario, System.StringComparison.OrdinalIgnoreCase));
        }

        public static bool ValidarPassword(string usuario, string password)
        {
            string[] u = Buscar(usuario);
            return u != null && u[1] == password;
        }

        public static string NombreCompleto(string usuario)
        {
            return Buscar(usuario)?[2];
        }

        public static List<string> Grupos(string usuario)
        {
            string[] u = Buscar(usuario);
            return u == null ? new List<string>() : u[3].Split(',').Where(g => g != "").ToList();
        }
    }
}
