/*
 * Serves the start page, which [Authorize] withholds from unauthenticated requests.
 */
using System.Web.Mvc;

namespace CalculadoraTallas.Controllers
{
    [Authorize]
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
