/*
 * Signs users in against Directorio and signs them out again. The GET action shows the form. The
 * POST action checks the password, loads the permissions granted to the user's groups and stores
 * them in SessionHelper with the login and full name. It then sets a forms cookie and redirects to
 * Home/Index. Logout clears the session first, then drops the cookie and returns to the form.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Security;
using CalculadoraTallas.Models;
using CalculadoraTallas.Stubs;

namespace CalculadoraTallas.Controllers
{
    public class AccountController : Controller
    {
        [HttpGet]
        public ActionResult Login()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Login(string usuario, string password)
        {
            try
            {
                // A wrong user and a wrong password give the same message, so the form does not
                // reveal which one failed.
                if (!Directorio.ValidarPassword(usuario, password))
                {
                    ViewBag.Mensaje = "Usuario o contraseña incorrectos";
                    return View();
                }

                // A valid password is not enough: a user whose groups yield a null or empty
                // permission list is refused, and no session values are written for them.
                List<CAL_VIEW_Permissions> permisos = Permission.GetPermissions(Directorio.Grupos(usuario));
                if (permisos == null || permisos.Count == 0)
                {
                    ViewBag.Mensaje = "El usuario no tiene permisos en la aplicación";
                    return View();
                }

                // The session is filled only after both checks pass, so a refused login leaves any
                // earlier session values as they were.
                SessionHelper.permissions = permisos;
                SessionHelper.mx = usuario;
                SessionHelper.usuario = Directorio.NombreCompleto(usuario);
                // Passing false makes the cookie last only for the browser session.
                FormsAuthentication.SetAuthCookie(usuario, false);
                return RedirectToAction("Index", "Home");
            }
            catch (Exception ex)
            {
                // Any exception from the directory, the permission lookup or the session lands
                // here; only its message is logged, and the user sees a generic failure.
                Log.SaveLog("ERROR", "Account/Login || " + ex.Message);
                ViewBag.Mensaje = "No se ha podido iniciar sesión";
                return View();
            }
        }

        public ActionResult Logout()
        {
            // Logout carries no verb or Authorize attribute, so a plain GET from anyone reaches
            // it.
            SessionHelper.RemoveAll();
            FormsAuthentication.SignOut();
            return RedirectToAction("Login");
        }
    }
}
