// The stand-in host's public start page and its stand-in sign-in step (no passwords: sign-in
// services are not rebuilt here).
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services;

namespace Nop.Web.Controllers;

public class HomeController(IRepository<Customer> customerRepository) : BasePublicController
{
    public IActionResult Index() => View();

    /// <summary>Acts as the customer with the given user name (admin, guest) or identifier</summary>
    public async Task<IActionResult> Login(string @as = "admin", string returnUrl = "/Admin")
    {
        var customer = await customerRepository.Table.FirstOrDefaultAsync(c => c.Username == @as || c.Id.ToString() == @as);
        if (customer is null)
            return NotFound();
        Response.Cookies.Append(WebWorkContext.CustomerCookieName, customer.Id.ToString());
        return LocalRedirect(returnUrl);
    }

    public IActionResult Logout()
    {
        Response.Cookies.Delete(WebWorkContext.CustomerCookieName);
        return LocalRedirect("/");
    }
}
