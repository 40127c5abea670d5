// The stand-in nopCommerce web application: loads the plug-in as nopCommerce does and serves the
// host pages the plug-in hooks into.
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddNopHost(builder.Configuration);

var app = builder.Build();
await app.UseNopHostAsync();
app.Run();

public partial class Program
{
}
