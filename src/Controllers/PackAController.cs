/*
 * Shows the Pack A page and serves two AJAX actions that change or delete one CAL_PackAQuantity
 * row. Each action checks its permission, loads the row by id and records the change through
 * SP_CAL_Logs, using the row's path built by Nodo, before saving. Success returns JSON true. A
 * refused permission or any error writes a message into the response and returns JSON null, so the
 * client must treat null as failure.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using CalculadoraTallas.Models;

namespace CalculadoraTallas.Controllers
{
    [Authorize]
    public class PackAController : Controller
    {
        public ActionResult Index()
        {
            // Without MENU_PACKA the user is sent back to Home rather than shown an error page.
            if (!Permission.HaveAccess("MENU_PACKA"))
            {
                return RedirectToAction("Index", "Home");
            }
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ActualizarPackA(PackAUpdate packA)
        {
            try
            {
                if (!Permission.HaveAccess("PACKA_EDIT"))
                {
                    // A JsonResult with null data writes nothing, so the response body holds only
                    // this message text.
                    Response.Write("No tiene permisos para editar el pack A");
                    return Json(null);
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    // First() throws when no row has the posted id; the catch then turns it into
                    // the error message.
                    CAL_PackAQuantity packAQuantity = con.CAL_PackAQuantity.Where(x => x.idPackAQuantity == packA.id).First();
                    // The old quantity is kept before overwriting so the log can read, for
                    // example, "de 12 a 15" when 15 replaces 12.
                    int anterior = packAQuantity.quantity;
                    packAQuantity.quantity = packA.value;
                    con.SP_CAL_Logs(User.Identity.Name, "Actualización de Pack A", "Actualización de Pack A para la EC " + Nodo(packAQuantity) + " de " + anterior + " a " + packA.value);
                    con.SaveChanges();
                    return Json(true);
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                Response.Write("Error al actualizar el pack A");
                return Json(null);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult EliminarPackA(int id)
        {
            try
            {
                if (!Permission.HaveAccess("PACKA_EDIT"))
                {
                    Response.Write("No tiene permisos para eliminar el pack A");
                    return Json(null);
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    CAL_PackAQuantity packAQuantity = con.CAL_PackAQuantity.Where(x => x.idPackAQuantity == id).First();
                    con.CAL_PackAQuantity.Remove(packAQuantity);
                    // Remove only marks the entity as deleted, so its quantity and path are still
                    // readable here for the log text.
                    con.SP_CAL_Logs(User.Identity.Name, "Eliminación de Pack A", "Eliminación de Pack A " + packAQuantity.quantity + " para la EC " + Nodo(packAQuantity));
                    con.SaveChanges();
                    return Json(true);
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                Response.Write("Error al eliminar el pack A");
                return Json(null);
            }
        }

        /// <summary>
        /// Joins the six commercial-structure fields with " - ". A null field contributes an empty
        /// string, giving for example "D1 -  - G3 - ...".
        /// </summary>
        private static string Nodo(CAL_PackAQuantity p)
        {
            return p.division + " - " + p.subDivision + " - " + p.comercialGroup + " - " + p.family + " - " + p.subFamily + " - " + p.typeSize;
        }
    }
}
