/*
 * Backs the screen where each profile's activity permissions are configured. The page action lets
 * the user in only with one permission, and tells the view whether editing is allowed. Two JSON
 * endpoints read and write the activities granted to a profile, and both check the edit permission
 * themselves. The read compares all activities with the permissions view and flags each requested
 * one "S" or "N". The write deletes grants for unchecked activities, adds grants for newly checked
 * ones, and saves both in one call. On an exception each endpoint logs it, writes a message to the
 * response and returns JSON null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CalculadoraTallas.Models;

namespace CalculadoraTallas.Controllers
{
    public class ConfigController : Controller
    {
        public ActionResult Index()
        {
            #region PERMISOS

            if (!Permission.HaveAccess("MENU_CONFIG_ACTIVITIES"))
            {
                return RedirectToAction("Index", "Home");
            }

            // Having the menu permission is not enough to edit: the view gets this flag, and the
            // JSON endpoints check the same permission again.
            ViewBag.EditPermissions = Permission.HaveAccess("CONFIG_ACTIVITIES");

            #endregion

            return View();
        }

        [HttpPost]
        public JsonResult GetPerfiles()
        {
            try
            {
                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    // The ROOT profile is never offered for configuration.
                    var perfiles = con.CAL_SEC_Profile.Where(x => x.profile != "ROOT").Select(x => new { id = x.id, profile = x.profile }).ToList();
                    
                    return Json(perfiles);
                }
            }
            catch (Exception ex)
            {
                Log.SaveLog("ERROR", ex.Message ?? "");

                Response.Write("No se ha podido cargar los perfiles");
                return Json(null);
            }
        }

        [HttpPost]
        public JsonResult GetPermissionProfile(string profile, List<int> activities)
        {
            try
            {
                if (!Permission.HaveAccess("CONFIG_ACTIVITIES"))
                {
                    Response.Write("No tiene permisos para editar");
                    return Json(null);
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    var allActivities = con.CAL_SEC_Activity.Select(x => new { id = x.id, description = x.description });

                    var permissionsActivities = con.CAL_VIEW_Permissions.Where(x => x.profile == profile).Select(x => new { id = x.id, description = x.description });

                    // Except compares the anonymous id/description pairs by value, so what is left
                    // are the activities with no grant for this profile.
                    var permissionsActivitiesFalses = allActivities.Except(permissionsActivities).Select(x => new { id = x.id, description = x.description, EXIST = "N" });

                    var ActivitiesWithProfiles = (from a in con.CAL_SEC_Activity join p in con.CAL_VIEW_Permissions on a.id equals p.id select new { id = a.id , description = a.description, profile = p.profile }).Where(x => x.profile == profile);

                    // The "S" and "N" rows differ in EXIST, so Union never merges a granted
                    // activity with an ungranted one.
                    var ActivitiesOfProfile = (from x in ActivitiesWithProfiles select new { id = x.id, description = x.description, EXIST = "S" }).Union(permissionsActivitiesFalses);

                    // Keeps only the activities the caller asked about; an id listed twice in
                    // activities yields its row twice.
                    var ActivitiesRequested = (from q in ActivitiesOfProfile join a in activities on q.id equals a select new { id = q.id, description = q.description, EXIST = q.EXIST }).ToList();

                    return Json(ActivitiesRequested);
                }
            }
            catch (Exception ex)
            {
                Log.SaveLog("ERROR", ex.Message ?? "");

                Response.Write("Error al obtener los permisos");
                return Json(null);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult SetPermissionProfile(string profile, List<int> activities, List<int> permissions)
        {
            try
            {
                if (!Permission.HaveAccess("CONFIG_ACTIVITIES"))
                {
                    Response.Write("No tiene permisos para editar");
                    return Json(null);
                }

                using (CalculadoraEntities con = new CalculadoraEntities())
                {
                    // If no profile has this name, FirstOrDefault gives the default value, and the
                    // matches below find no rows for it.
                    var idProfile = con.CAL_SEC_Profile.Where(x => x.profile == profile).Select(x => x.id).FirstOrDefault();

                    // With every permission unchecked, the list binds as null.
                    permissions = permissions ?? new List<int>();
                    // Activities shown on screen but left unchecked must lose their grant.
                    // Example: activities [1,2,3] and permissions [2,3] give activitiesDel [1].
                    var activitiesDel = activities.Except(permissions).ToList();

                    (from s in con.CAL_SEC_Permission join p in activitiesDel on s.idActivity equals p select new {idActivity = s.idActivity, idProfile = s.idProfile}).Where(x => x.idProfile == idProfile).ToList().ForEach(s => 
                    {
                        // ToList has already read the matching rows, so the activity lookup below
                        // does not run while that query is still being read. The delete is done by
                        // marking a new object built from the two ids as Deleted, without loading
                        // the stored row.
                        var permission = new CAL_SEC_Permission
                        {
                            idActivity = s.idActivity,
                            idProfile = s.idProfile
                        };

                        con.Entry(permission).State = System.Data.Entity.EntityState.Deleted;

                        CAL_SEC_Activity activity = con.CAL_SEC_Activity.Where(x => x.id == s.idActivity).FirstOrDefault();

                        Log.SaveLog("Eliminación de permisos", "Eliminación de la actividad " + activity.activity + " al perfil " + profile);
                    });

                    // These are the checked activities this profile already holds.
                    var activitiesExist = (from s in con.CAL_SEC_Permission join p in permissions on s.idActivity equals p select new { ACTIVITY = s.idActivity, PROFILE = s.idProfile }).Where(x => x.PROFILE == idProfile).ToList();

                    // The two anonymous types have the same property names and types, so Except
                    // compares them by value. Continuing the example, if grants 1 and 2 exist,
                    // activitiesExist is [2] and only activity 3 is added.
                    var activitiesAdd = permissions.Select(x => new { ACTIVITY = x, PROFILE = idProfile }).Except(activitiesExist).ToList();
                    
                    activitiesAdd.ForEach(s =>
                    {
                        con.CAL_SEC_Permission.Add(new CAL_SEC_Permission
                        {
                            idActivity = s.ACTIVITY,
                            idProfile = s.PROFILE
                        });

                        CAL_SEC_Activity activity = con.CAL_SEC_Activity.Where(x => x.id == s.ACTIVITY).FirstOrDefault();

                        Log.SaveLog("Asignación de permisos", "Asignación de la actividad " + activity.activity + " al perfil " + profile);
                    });

                    // Deletes and inserts are staged until here and then saved together; log
                    // entries above are written as each change is staged.
                    con.SaveChanges(); 
 
                    return Json(true);
                }
            }
            catch (Exception ex)
            {
                // The client gets JSON null, and the text written to the response explains the
                // failure.
                Log.SaveLog("ERROR", ex.Message ?? "");

                Response.Write("Error al guardar los permisos");
                return Json(null);
            }
        }
    }
}
