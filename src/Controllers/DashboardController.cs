/*
 * Serves the size-share dashboard: an Index page whose buttons depend on permission flags, two
 * modal partial views, and JSON endpoints for loading, reading, editing and adding share rows in
 * CAL_Sales. A historical load is guarded by rows in CAL_ProcessTera. Consultar calls
 * hayProcesoIniciado, then iniciarProceso, then terminarProceso in that order, so any open row
 * blocks a second load until it is closed. The lookup actions form a cascade (division,
 * subdivision, group, family, subfamily, then size type and sizes), each narrowing by the values
 * above it. ActualizarShare and AgregarShare write rows and log entries inside one transaction,
 * and most JSON actions log exceptions through Log.SaveLog and answer with null or the exception
 * message.
 */
using CalculadoraTallas.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CalculadoraTallas.Controllers
{
    /// <summary>
    /// Authorize only requires a signed-in user; the finer checks through Permission.HaveAccess are
    /// made inside Index, Consultar, ActualizarShare and AgregarShare.
    /// </summary>
    [Authorize]
    public class DashboardController : Controller
    {
        /// <summary>
        /// Users without the menu permission are redirected to Home; otherwise each ViewBag flag
        /// carries one permission result for the view to use.
        /// </summary>
        public ActionResult Index()
        {
            if (!Permission.HaveAccess("MENU_DASHBOARD"))
            {
                return RedirectToAction("Index", "Home");
            }
            ViewBag.EditShare = Permission.HaveAccess("DASHBOARD_EDIT_SHARE");
            ViewBag.Historical = Permission.HaveAccess("DASHBOARD_HITORICAL");
            ViewBag.Export = Permission.HaveAccess("PACKA_EXPORT");
            ViewBag.NewShare = Permission.HaveAccess("DASHBOARD_NEW_SHARE");
            return View();
        }

        /// <summary>
        /// Returns only the partial markup, with no model and no permission check.
        /// </summary>
        public ActionResult ShareModalUpdate()
        {

            return PartialView("ShareModalUpdate");
        }

        public ActionResult ShareModalAdd()
        {
            return PartialView("ShareModalAdd");
        }

        /// <summary>
        /// Order matters: permission check, then refusal when a load is open, then a new process
        /// row whose id lets every later path close that same row. On denial the text is written to
        /// the response before the null JSON.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Consultar(string temporada, int semanas)
        {
            if (!Permission.HaveAccess("DASHBOARD_HITORICAL"))
            {
                Response.Write("No tiene permisos cargar historico");
                return Json(null);
            }

            if(hayProcesoIniciado())
                return Json(false);

            // The row is opened outside the try, so if iniciarProceso throws there is no row to
            // close; from here on both the success path and the catch close it.
            var idProceso = iniciarProceso(temporada);

            try
            {
                // The table returned by getDatos is bulk-copied for the season. A false result
                // closes the row as failed and throws a message-less Exception, so the catch logs
                // it, closes the row again with the same outcome (only the end time changes) and
                // returns that exception's default message.
                GetDatosTD getD = new GetDatosTD();
                System.Data.DataTable dt = getD.getDatos(temporada, semanas);
                if (!getD.PostSqlBulkCopy(dt, temporada))
                {
                    terminarProceso(idProceso, false);
                    throw new Exception();
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    // After the copy, the share procedure runs with the same weeks and season, and
                    // the log procedure records the user, season and week count.
                    con.SP_CAL_SalesShare(semanas, temporada);
                    con.SP_CAL_Logs(User.Identity.Name, "Carga Historico de Teradata", "Carga Historico de Teradata de la temporada " + temporada + " de " + semanas + " semanas");
                }

                terminarProceso(idProceso, true);
                return Json(true);
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                terminarProceso(idProceso, false);
                // The response distinguishes three outcomes: false means another load is running,
                // true means success, and the error message means failure.
                return Json(e.Message);
            }
        }

        /// <summary>
        /// Counts every row with running true, whatever its season or user, so any open load blocks
        /// a new one; ToList brings the matching rows into memory before counting.
        /// </summary>
        private bool hayProcesoIniciado() {
            using(var con = new CalculadoraEntities()) {
                var procesosEnCurso = con.CAL_ProcessTera.Where(x => x.running == true).ToList().Count();

                if(procesosEnCurso >0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts a row marked running with the current user, the start time and the season. It
        /// returns idProcessTera as read after SaveChanges, and Consultar passes that id to
        /// terminarProceso.
        /// </summary>
        private int iniciarProceso(string temp) {
            using(var con = new CalculadoraEntities()) {
                
                CAL_ProcessTera proceso = new CAL_ProcessTera();
                proceso.mxUser = this.User.Identity.Name;
                proceso.startHour = DateTime.Now;
                proceso.season = temp;
                proceso.running = true;
                
                    
                con.CAL_ProcessTera.Add(proceso);        
                con.SaveChanges();

                return proceso.idProcessTera;
            }


        }
    
        /// <summary>
        /// Closes a process row by setting running to false, stamping endHour and storing the
        /// outcome in correct. An id with no row changes nothing, and setting the state to Modified
        /// updates every column of the row.
        /// </summary>
        private void terminarProceso(int id, bool terminado)
        {
            using (var con = new CalculadoraEntities())
            {
                 
                CAL_ProcessTera proceso = con.CAL_ProcessTera.Where(x => x.idProcessTera == id).FirstOrDefault();
                
                if(proceso != null)
                {
                    proceso.running = false;
                    proceso.endHour = DateTime.Now;
                    proceso.correct = terminado;
                    

                    con.Entry(proceso).State = EntityState.Modified;
                    
                    con.SaveChanges();
                }   
             

            }
        }    
        /// <summary>
        /// Returns the distinct seasons present in CAL_Sales, or null after logging an error.
        /// </summary>
        [HttpPost]
        public JsonResult GetTemporadas()
        {

            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var temporadas = con.CAL_Sales.Select(x => x.season).Distinct().ToList();
                    return Json(temporadas);
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        /// <summary>
        /// Works in two steps: it reads the seven classifying fields of the row with idVentas, then
        /// returns every CAL_Sales row sharing all seven, with the size order attached. For
        /// example, a row in season S with size type T brings back all of that combination's sizes
        /// (say S, M, L), sorted by SizeOrder.
        /// </summary>
        [HttpPost]
        public JsonResult ConsultarShare(int idVentas)
        {

            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var ec = con.CAL_Sales.Where(id => id.idSales == idVentas).Select(x => new { x.division, x.subDivision, x.comercialGroup, x.family, x.subFamily, x.season, x.typeSize }).FirstOrDefault();

                    // The inner join on the pair (typeSize, size) drops any sales row whose size
                    // has no entry in CAL_VIEW_SizeScale, so such rows never reach the client.
                    var shareSize = con.CAL_Sales.Where(x => x.division == ec.division && x.subDivision == ec.subDivision && x.comercialGroup == ec.comercialGroup && x.family == ec.family && x.subFamily == ec.subFamily && x.season == ec.season && x.typeSize == ec.typeSize)
                                 .Join(con.CAL_VIEW_SizeScale, s => new { s.typeSize, s.size }, ss => new { ss.typeSize, ss.size }, (s, ss) => new { s.idSales, s.sales, s.season, s.share, s.size, s.subDivision, s.subFamily, s.typeSize, s.family, s.division, s.comercialGroup, ss.SizeOrder }).OrderBy(x => x.SizeOrder).ToList();

                    return Json(shareSize);
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        /// <summary>
        /// Updates share values for one existing combination. The permission check sits inside the
        /// try, so denial returns null, success returns "ok" (even when nothing changed), and an
        /// exception returns its message.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ActualizarShare(string division, string subdivision, string grupo, string familia, string subfamilia, string temporada, string tipotalla, List<ShareSize> share)
        {

            try
            {
                if (!Permission.HaveAccess("DASHBOARD_EDIT_SHARE"))
                {
                    Response.Write("No tiene permisos editar");
                    return Json(null);
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                using (var transaccion = con.Database.BeginTransaction())
                {
                    // All rows for the combination are loaded once, and each submitted size is
                    // then matched against this in-memory list.
                    var elementos = con.CAL_Sales.Where(x => x.division == division && x.subDivision == subdivision && x.comercialGroup == grupo && x.family == familia && x.subFamily == subfamilia && x.season == temporada && x.typeSize == tipotalla).ToList();
                    // valorAnterior is reassigned for each size before it is used in that size's
                    // log text.
                    String valorAnterior = "";
                    share.ForEach(ele =>
                    {
                        // A size sent by the client that has no matching row gives null here.
                        // Reading val.share then throws, and neither changes nor log entries are
                        // kept because the transaction is never committed.
                        var val = elementos.Where(s => s.size == ele.size).FirstOrDefault();
                        // The old value is captured before it is overwritten so the log can record
                        // it as "de valorAnterior a ele.share".
                        valorAnterior = val.share.ToString();
                        // Unchanged sizes are neither marked modified nor logged. Example: stored
                        // M=0.30 and L=0.20, submitted M=0.30 and L=0.25, so only L is updated and
                        // one log entry records its old and new value.
                        if (val.share != ele.share)
                        {
                            val.share = ele.share;
                            con.Entry(val).State = EntityState.Modified;
                            // Each log call runs its stored procedure in the same transaction as
                            // SaveChanges, so the log entries stay only with the share changes.
                            con.SP_CAL_Logs(User.Identity.Name, "Actualización de Share", "Actualización de Share para la EC " + division + " - " + subdivision + " - " + grupo + " - " + familia + " - " + subfamilia + " - " + tipotalla + " - " + ele.size + " de la temporada " + temporada + " de " + valorAnterior + " a " + ele.share);
                        }

                    });
                    // Nothing is stored unless the whole loop finishes; if SaveChanges throws, the
                    // transaction is disposed without Commit and the log calls made inside it are
                    // rolled back.
                    con.SaveChanges();
                    transaccion.Commit();

                    

                    return Json("ok");
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(e.Message);
            }
        }

        /// <summary>
        /// First level of the lookup cascade: the distinct divisions in the commercial-structure
        /// view.
        /// </summary>
        [HttpPost]
        public JsonResult ConsultarDivision()
        {

            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var divisiones = con.CAL_VIEW_CommercialStructure.Select(x => x.division).Distinct();
                    return Json(divisiones.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        /// <summary>
        /// Each following lookup adds one more equality filter taken from the levels already
        /// chosen.
        /// </summary>
        [HttpPost]
        public JsonResult ConsultarSubDivision(string division)
        {

            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var subdivisiones = con.CAL_VIEW_CommercialStructure.Where(x => x.division == division).Select(x => x.subDivision).Distinct();
                    return Json(subdivisiones.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        [HttpPost]
        public JsonResult ConsultarGrupo(string division, string subdivision)
        {
            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var grupo = con.CAL_VIEW_CommercialStructure.Where(x => x.division == division && x.subDivision == subdivision).Select(x => x.comercialGroup).Distinct();
                    return Json(grupo.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        [HttpPost]
        public JsonResult ConsultarFamilia(string division, string subdivision, string grupo)
        {
            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var familia = con.CAL_VIEW_CommercialStructure.Where(x => x.division == division && x.subDivision == subdivision && x.comercialGroup == grupo).Select(x => x.family).Distinct();
                    return Json(familia.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        [HttpPost]
        public JsonResult ConsultarSubFamilia(string division, string subdivision, string grupo, string familia)
        {
            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var subfamilia = con.CAL_VIEW_CommercialStructure.Where(x => x.division == division && x.subDivision == subdivision && x.comercialGroup == grupo && x.family == familia).Select(x => x.subFamily).Distinct();
                    return Json(subfamilia.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        /// <summary>
        /// Returns the distinct size types from the size-scale view, the same view ConsultarShare
        /// joins against.
        /// </summary>
        [HttpPost]
        public JsonResult ConsultarTipoTalla()
        {

            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var tiposTalla = con.CAL_VIEW_SizeScale.Select(x => x.typeSize).Distinct();
                    return Json(tiposTalla.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }

        /// <summary>
        /// Sizes come back in SizeOrder, the order ConsultarShare also uses, so the columns of both
        /// lists line up.
        /// </summary>
        [HttpPost]
        public JsonResult ConsultarTallas(string tipoTalla)
        {

            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var tallas = con.CAL_VIEW_SizeScale.Where(x => x.typeSize == tipoTalla).OrderBy(x => x.SizeOrder).Select(x => x.size);
                    return Json(tallas.ToList());
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(null);
            }
        }



        /// <summary>
        /// Inserts share rows for a new combination. It returns null when permission is denied and
        /// "1" when any row already exists for the seven fields; in that case nothing has been
        /// written, since the transaction is disposed uncommitted. It returns an empty string on
        /// success and the exception message on failure.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult AgregarShare(string division, string subdivision, string grupo, string familia, string subfamilia, string temporada, string tipotalla, List<ShareSize> share)
        {

            try
            {
                if (!Permission.HaveAccess("DASHBOARD_NEW_SHARE"))
                {
                    Response.Write("No tiene permisos para agregar share");
                    return Json(null);
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                using (var transaccion = con.Database.BeginTransaction())
                {
                    if (con.CAL_Sales.Where(x => x.division == division && x.subDivision == subdivision && x.comercialGroup == grupo && x.family == familia && x.subFamily == subfamilia && x.season == temporada && x.typeSize == tipotalla).Count() != 0)
                    {
                        return Json("1");
                    }
                    else
                    {
                        // Each list entry becomes its own row with sales 0. Submitted sizes are
                        // not checked against each other, and an empty list adds nothing but still
                        // commits and returns an empty string.
                        foreach (ShareSize sha in share)
                        {
                            CAL_Sales eNew = new CAL_Sales();
                            eNew.division = division;
                            eNew.subDivision = subdivision;
                            eNew.comercialGroup = grupo;
                            eNew.family = familia;
                            eNew.subFamily = subfamilia;
                            eNew.season = temporada;
                            eNew.size = sha.size;
                            eNew.sales = 0;
                            eNew.typeSize = tipotalla;
                            eNew.share = sha.share;
                            con.CAL_Sales.Add(eNew);
                            // As in ActualizarShare, each log entry is written in the transaction
                            // that the SaveChanges below commits with the new rows.
                            con.SP_CAL_Logs(User.Identity.Name, "Insersion de Share", "Insersión de Share " + sha.share + " para la EC " + division + " - " + subdivision + " - " + grupo + " - " + familia + " - " + subfamilia + " - " + tipotalla + " - " + sha.size + " de la temporada " + temporada);
                        }

                        // The rows and their log entries are stored together; an exception before
                        // Commit leaves neither behind.
                        con.SaveChanges();
                        transaccion.Commit();
                        return Json("");
                    }
                }
            }
            catch (Exception e)
            {
                Log.SaveLog("ERROR", e.Message ?? "");
                return Json(e.Message);
            }
        }

    }
}
