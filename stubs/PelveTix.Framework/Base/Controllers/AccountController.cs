// Stand-in for the maker's sign-in (a plain login page over IAccountWebAppService); not the real framework.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Shared.Server.Services;

namespace PelveTix.Base.Server.Controllers
{
    public class AccountController : Controller
    {
        [HttpGet]
        public IActionResult Login(string returnUrl = null)
        {
            ViewData["ReturnUrl"] = returnUrl;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(string userName, string password, string returnUrl = null)
        {
            ViewData["ReturnUrl"] = returnUrl;
            ViewData["UserName"] = userName;
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(password))
            {
                ViewData["Error"] = "User name and password are required";
                return View();
            }

            var user = HttpContext.RequestServices.GetService<IAccountWebAppService>()?.ValidateUser(userName, password);
            if (user == null)
            {
                ViewData["Error"] = "Wrong user name or password";
                return View();
            }

            var claims = new List<Claim>
            {
                new(ClaimTypes.NameIdentifier, user.UserId ?? user.UserName),
                new(ClaimTypes.Name, user.UserName),
                new(BaseStartup.TenantClaimType, user.TenantId)
            };
            claims.AddRange(user.Roles.Select(role => new Claim(ClaimTypes.Role, role)));
            var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme));
            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal);
            return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : Redirect("~/");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Logout()
        {
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            return RedirectToAction(nameof(Login));
        }

        public IActionResult AccessDenied() => StatusCode(403, "Access denied");
    }
}
