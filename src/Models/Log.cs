using System;

namespace CalculadoraTallas.Models
{
    public static class Log
    {
        /// <summary>
        /// Escribe un registro en el log con la matricula de la sesion; un fallo al escribir no llega al llamador.
        /// </summary>
        public static void SaveLog(string type, string description)
        {
            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    con.SP_CAL_Logs(SessionHelper.mx, type, description);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
