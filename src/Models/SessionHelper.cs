using System.Collections.Generic;
using System.Web;

namespace CalculadoraTallas.Models
{
    /// <summary>
    /// Typed access to the current request's session; each call needs an active HttpContext with
    /// session state.
    /// </summary>
    public class SessionHelper
    {
        //Variables de session
        private const string MX = "mx"; //numero de matricula
        private const string USUARIO = "usuario"; //nombre completo de la persona
        private const string RUTA = "ruta"; //ruta por defecto tras el login
        
        /************Lista de permisos del usuario**************/
        private const string PERMISSIONS = "permissions";//permisos configurados por rol AD

        private static T read<T>(string variable)
        {
            // A missing key gives the type's default, so absent values read as null.
            object valor = HttpContext.Current.Session[variable];

            if (valor == null)
                return default(T);
            else
                return (T)valor;
        }

        /// <summary>
        /// Writing null stores a null value, which reads back as absent.
        /// </summary>
        private static void write(string variable, object valor)
        {
            HttpContext.Current.Session[variable] = valor;
        }

        /// <summary>
        /// Elimina todas las variables de la session
        /// </summary>
        public static void RemoveAll()
        {
            // Clears every session value, including the permission list.
            HttpContext.Current.Session.RemoveAll();
        }

        /// <summary>
        /// Numero de matricula del usuario
        /// </summary>
        public static string mx
        {
            set { write(MX, value); }
            get { return read<string>(MX); }
        }

        /// <summary>
        /// Nombre completo del usuario
        /// </summary>
        public static string usuario
        {
            set { write(USUARIO, value); }
            get { return read<string>(USUARIO); }
        }

        public static string ruta
        {
            set { write(RUTA, value); }
            get { return read<string>(RUTA); }
        }

        /// <summary>
        /// Holds the permissions list itself, so later changes to it are visible through the
        /// session.
        /// </summary>
        public static List<CAL_VIEW_Permissions> permissions
        {
            set { write(PERMISSIONS, value); }
            get { return read<List<CAL_VIEW_Permissions>>(PERMISSIONS); }
        }
    }
}
