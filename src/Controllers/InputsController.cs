/*
 * Serves the inputs screen, where calculation parameters are browsed, edited and created for each
 * division and season. Index checks menu access and passes two season permissions to the view. The
 * POST lookups then cascade: divisions from the commercial structure, then season names for a
 * division, then the year suffixes for one name. GetParametros renders one season's enabled
 * parameters, grouped by paramGroup, into the partial view. The two write actions check their
 * permission again before changing data and log through a stored procedure. Each action opens its
 * own context, and failures are logged and answered with JSON null.
 */
#region
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Web.Mvc;
using CalculadoraTallas.Models;
#endregion

namespace CalculadoraTallas.Controllers
{
    /// <summary>
    /// Every action requires a signed-in user; finer rights are checked per action through
    /// Permission.HaveAccess.
    /// </summary>
    [Authorize]
    public class InputsController : Controller
    {
        // GET: Inputs
        public ActionResult Index()
        {
            if (!Permission.HaveAccess("MENU_INPUTS"))
            {
                return RedirectToAction("Index", "Home");
            }
            // These flags only let the view show or hide controls; UpdateParametros and
            // AddParametrosTemporada check the same codes again on the server.
            ViewBag.NewSeason = Permission.HaveAccess("INPUTS_NEW_SEASON");
            ViewBag.UpdateSeason = Permission.HaveAccess("INPUTS_UPDATE_SEASON");
            return View();
        }

        public ActionResult ParamsPartial()
        {
            return PartialView();
        }

        [HttpPost]
        public JsonResult GetDivisiones()
        {
            try
            {
                using (var db = new CalculadoraEntities())
                {
                    // Distinct runs in the query, but ordering is done in memory after ToList.
                    var lista = db.CAL_VIEW_CommercialStructure.Select(x => x.division).Distinct().ToList();
                    return Json(lista.OrderBy(x => x));
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                // A failed lookup gives the client null rather than an empty list.
                return Json(null);
            }
        }

        [HttpPost]
        public JsonResult GetTemporadas(string division)
        {
            try
            {
                using (var db = new CalculadoraEntities())
                {
                    var lista = db.CAL_Params.Where(x => x.division == division).Select(x => x.season).Distinct().ToList();
                    var temporadas = new List<string>();
                    lista.ForEach(x =>
                    {
                        // Season values are a season name followed by a 5-character year suffix;
                        // stripping the last 5 leaves the name, so "PV 2025" and "PV 2026"
                        // collapse to one name per season. A value shorter than 5 characters
                        // throws and the whole call returns null.
                        temporadas.Add(x.Remove(x.Length - 5, 5));
                    });
                    return Json(temporadas.Distinct().OrderBy(x => x));
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        [HttpPost]
        public JsonResult GetAnioTemporadas(string temporada, string division)
        {
            try
            {
                using (var db = new CalculadoraEntities())
                {
                    // The season name must be the whole value but its 5-character year suffix.
                    var lista = db.CAL_Params.Where(x => x.season.Substring(0, x.season.Length - 5) == temporada && x.division == division).Select(x => x.season.Substring(x.season.Length - 5, 5)).Distinct().ToList();
                    var anios = new List<string>();
                    lista.ForEach(x =>
                    {
                        try
                        {
                            // Keeps years from last year to two years ahead: in 2025, suffixes for
                            // 2024 through 2027 pass, while 2023 and 2028 are dropped. A suffix
                            // that doesn't parse as a 16-bit integer is caught per item and
                            // skipped, so it doesn't fail the whole list.
                            if (Convert.ToInt16(x) >= DateTime.Now.Year - 1)
                            {
                                if (Convert.ToInt16(x) <= DateTime.Now.Year + 2)
                                {
                                    anios.Add(x);
                                }
                            }
                        }
                        catch { }
                    });
                    // Years stay strings, so the order is textual; every suffix has the same five
                    // characters, so digit-only years sort in year order.
                    return Json(anios.Distinct().OrderBy(x => x));
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        public ActionResult GetParametros(string temporada, string division)
        {
            // temporada here must be the full season value, name plus year, because
            // GetParametrosBD compares it with season directly. If loading fails, the partial gets
            // a null model.
            return PartialView("ParamsPartial", GetParametrosBD(temporada, division));
        }

        private List<List<CAL_Params>> GetParametrosBD(string temporada, string division)
        {
            try
            {
                using (var db = new CalculadoraEntities())
                {
                    // primero cargar la lista de grupos (los que son distintos) ordenados por el menor
                    var paramsGroupList = db.CAL_Params.Select(d => d.paramGroup).Distinct().OrderBy(x => x).ToList();
                    var lista = new List<List<CAL_Params>>();
                    // Groups come from the whole table, whatever the season, so the outer list has
                    // one entry per group. A group with no enabled rows for this division and
                    // season gets an empty inner list.
                    foreach (var pg in paramsGroupList)
                    {
                        // para cada grupo recuperar la lista de los parámetros que pertenecen a dicho grupo
                        var subLista = db.CAL_Params.Where(x => x.enabled == true && x.paramGroup == pg && x.season == temporada && x.division == division).ToList();
                        // luego llenar la lista "bidimensional" con las listas de parámetros dependiendo del grupo
                        lista.Add(subLista);
                    }
                    return lista;
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return null;
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateParametros(List<CAL_Params> parametros)
        {
            try
            {
                if (!Permission.HaveAccess("INPUTS_UPDATE_SEASON"))
                {
                    Response.Write("No tiene permisos para actualizar los parámetros");
                    return Json(null);
                }
                using (var db = new CalculadoraEntities())
                using (var transaccion = db.Database.BeginTransaction())
                {
                    // Shared across iterations and overwritten on each match, so each log line
                    // carries the value that row had before.
                    string valorAnterior = "";
                    parametros.ForEach(pa =>
                    {
                        // A row matches only on id, code, season and division, and only if its
                        // stored value differs. Unchanged or unknown entries yield null and are
                        // skipped, with no log line.
                        var cap = db.CAL_Params.Where(p => p.idParam == pa.idParam && p.paramCode == pa.paramCode && p.season == pa.season && p.paramValue != pa.paramValue && p.division == pa.division).FirstOrDefault();
                        if (cap != null)
                        {
                            valorAnterior = cap.paramValue;
                            cap.paramValue = pa.paramValue;
                            db.Entry(cap).State = System.Data.Entity.EntityState.Modified;
                            // The log entry is written by the stored procedure in the same transaction
                            // as SaveChanges, so it stays only if the values are stored.
                            db.SP_CAL_Logs(User.Identity.Name, "Actuazación de Parámetros", "Actualización de parámetro " + cap.paramName + " de " + valorAnterior + " a " + cap.paramValue + " para " + cap.division + " - " + cap.season);
                        }
                    });
                    // Saving and committing happen once, after every entry is handled. An
                    // exception in any iteration skips the commit, and disposing the uncommitted
                    // transaction rolls back all edits and their log rows.
                    db.SaveChanges();
                    transaccion.Commit();
                    return Json(true);
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AddParametrosTemporada(string temporada, string anio, string division)
        {
            try
            {
                // verificar si tiene permisos de crear una temporada
                if (!Permission.HaveAccess("INPUTS_NEW_SEASON"))
                {
                    Response.Write("No tiene permisos para agregar una nueva temporada - division");
                    return Json(null);
                }
                // Name and suffix are joined with nothing between them, mirroring the
                // five-character split done in GetTemporadas and GetAnioTemporadas.
                var temporadaAnio = temporada + anio;
                using (var db = new CalculadoraEntities())
                {
                    // verificar si ya existe la temporada - división
                    if (db.CAL_Params.Where(x => x.season == temporadaAnio && x.division == division).FirstOrDefault() != null)
                    {
                        // Thrown into the catch below, so a duplicate season is logged and
                        // answered like any other error.
                        throw new Exception(division + " - " + temporadaAnio + " ya tiene parámaetros");
                    }
                    else
                    {
                        var r = new ObjectParameter("Result", typeof(string));
                        // insertar los parámetros para la temporada
                        db.SP_CAL_NewParams(r, temporadaAnio, division);
                        var resp = r.Value.ToString();
                        db.SP_CAL_Logs(User.Identity.Name, "Inserción de Parámetros", "Inserción de parámetros para " + division + " - " + temporadaAnio);
                        return Json(true);
                    }
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                // The text is written into the response body ahead of the JSON null, giving the
                // client a readable message.
                Response.Write("Error al agregar una nueva temporada-division");
                return Json(null);
            }
        }
    }
}
