/*
 * Renders the Index view, without a model, for the default route.
 */
namespace BRADEMEX.Controllers
{
    public class HomeController : Microsoft.AspNetCore.Mvc.Controller
    {
        public Microsoft.AspNetCore.Mvc.IActionResult Index()
        {
            return View();
        }
    }
}
