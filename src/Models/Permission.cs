using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;

namespace CalculadoraTallas.Models
{
    /// <summary>
    /// Builds the menu and access checks from the permissions kept in the session.
    /// </summary>
    public static class Permission
    {
        public static List<Menu> GetItemsMenu()
        {
            // Id given to the placeholder item returned when the session holds no permissions.
            int nullTest = 1;
            try
            {
                if (SessionHelper.permissions == null)
                    return new List<Menu>() { new Menu() { ID = nullTest, ITEM = "Prueba null GetItemsMenu" } };

                // Only rows whose module is MENU, in any letter case, become menu entries.
                List<CAL_VIEW_Permissions> menu = SessionHelper.permissions.Where(x => x.module.ToUpper() == "MENU").ToList();
                List<Menu> listMenu = new List<Menu>();

                foreach (CAL_VIEW_Permissions item in menu)
                {
                    Menu itemMenu = new Menu() { ID = item.menu, ACTIVITY = item.activity, ITEM = item.item, CONTROLLER = item.appController, VIEW = item.appView };

                    // A child is attached only if its parent came earlier in the list; a child
                    // listed before its parent is dropped.
                    if (item.itemParent == null)
                        listMenu.Add(itemMenu);
                    else
                    {
                        Menu itemParent = listMenu.Where(x => x.ID == item.itemParent).FirstOrDefault();
                        if (itemParent == null)
                            continue;

                        if (itemParent.CHILDREN == null)
                            itemParent.CHILDREN = new List<Menu>();

                        itemParent.CHILDREN.Add(itemMenu);
                    }

                }
                return listMenu;
            }
            catch (Exception ex)
            {
                // Logging is skipped without a signed-in user, since the log needs the user
                // number.
                if(SessionHelper.mx != null)
                    Log.SaveLog("ERROR", "Permission/GetItemsMenu || " + ex.Message);

                // Callers must handle null here, which differs from the placeholder list returned
                // when permissions are absent.
                return null;
            }
        }

        /// <summary>
        /// Metodo que controla si el usuario tiene y tiene permisos para ver así gestionar el acceso a ciertas acciones del controlador, debe ser implementado al inicio de cada accion
        /// </summary>
        /// <param name="permission">Permisos que debe tener el usuario separados por "," </param>
        public static bool HaveAccess(string permission)
        {
            // The session is checked first so HavePermission never reads a missing permission
            // list.
            return (HaveSession() && HavePermission(permission));
        }

        public static bool HaveSession()
        {
            return (SessionHelper.mx != null);
        }

        /// <summary>
        /// Metodo que controla si el usuario tiene al menos uno de los permisos
        /// </summary>
        public static bool HavePermission(string permission)
        {
            // Matches any of the comma-separated activity names, ignoring case. Fails if
            // permissions is null.
            var permisos = permission.ToUpper().Split(',').Select(p => p.Trim()).ToList();
            return (SessionHelper.permissions.Where(x => permisos.Contains(x.activity.ToUpper())).FirstOrDefault() != null);
        }

        /// <summary>
        /// Devuelve los permisos configurados por AD groups
        /// </summary>
        public static List<CAL_VIEW_Permissions> GetPermissions(List<string> groups)
        {
            try
            {
                // Only the first directory group found in the table is used; with no match the
                // profile is null.
                return GetPermissionsProfile(GetProfile(GetGroup(groups)));
            }
            catch (Exception ex)
            {
                Log.SaveLog("ERROR", "Permission/GetPermissions || " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Busca en la bd los grupos que tenga coincidencia con los grupos del AD (recibido por parametro)
        /// </summary>
        private static string GetGroup(List<string> groupsAD)
        {
            using (CalculadoraEntities entity = new CalculadoraEntities())
            {
                // Group names are loaded into memory before the join so it can compare them
                // ignoring case.
                return entity.CAL_SEC_Group.Select(x => x.groupAD)
                .ToList().Join(groupsAD, bd => bd.ToUpper(), ad => ad.ToUpper(), (bd, ad) => bd)
                .FirstOrDefault();
            }
        }

        /// <summary>
        /// Busca el profile asociado al grupo
        /// </summary>
        private static string GetProfile(string group)
        {
            using (CalculadoraEntities entity = new CalculadoraEntities())
            {
                return entity.CAL_SEC_Group.Join(entity.CAL_SEC_Profile, g => g.idProfile, p => p.id, (g, p) => new { groupAD = g.groupAD, profile = p.profile })
                    .Where(x => x.groupAD == group)
                    .Select(x => x.profile).FirstOrDefault();
            }
        }

        /// <summary>
        /// Busca y obtiene los permisos configurados en la bd para el profile especificado
        /// </summary>
        private static List<CAL_VIEW_Permissions> GetPermissionsProfile(string profile)
        {
            using (CalculadoraEntities entity = new CalculadoraEntities())
            {
                // A null profile makes ToUpper fail; GetPermissions then logs the error and
                // returns null.
                return entity.CAL_VIEW_Permissions.Where(x => x.profile.ToUpper() == profile.ToUpper()).ToList();
            }
        }
    }
}
