/*
 * Drives the plug-in's admin settings page over HTTP: saving and validation, the refused trial
 * extension and its messages, the debug log, and who sees the menu. All tests in the class share
 * one HostFixture through IClassFixture. Settings, log contents and licence state therefore carry
 * over between them, and xUnit does not fix their order.
 */
using System.Net;
using MelveVo.Plugin.Misc.SpeedTab;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Xunit;

namespace SpeedTab.Tests;

public class SettingsTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;

    public SettingsTests(HostFixture host) => _host = host;

    private static FormUrlEncodedContent Form(params (string, string)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));

    [Fact]
    public async Task Saved_settings_come_back_on_the_page_and_a_refused_save_names_the_field()
    {
        var admin = _host.ClientAs("admin");
        // One invalid field makes the whole post fail. The model-binding message comes back
        // HTML-encoded with the field's display name, and the valid 42 sent alongside is not
        // stored.
        var refused = await (await admin.PostAsync("/Admin/SpeedTabSettings/Configure", Form(("DisplayOrderContactUs", "42"), ("DisplayOrderProductDescription", "abc"))))
            .Content.ReadAsStringAsync();
        Assert.Contains("The value &#x27;abc&#x27; is not valid for Display order of the Description tab.", refused);
        Assert.DoesNotContain("The plugin has been saved.", refused);
        Assert.NotEqual(42, await _host.InScopeAsync(async sp => (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<SpeedTabSettings>()).DisplayOrderContactUs));

        // A valid post stores the display order, widget zone and serial. The page loaded
        // afterwards shows 42 and preselects the chosen zone.
        var saved = await (await admin.PostAsync("/Admin/SpeedTabSettings/Configure", Form(("Enabled", "true"), ("DisplayOrderContactUs", "42"),
            ("WidgetZone", "productdetails_bottom"), ("SerialNumber", "*1234567890Pp-made-up")))).Content.ReadAsStringAsync();
        Assert.Contains("The plugin has been saved.", saved);

        var page = await admin.GetStringAsync("/Admin/SpeedTabSettings/Configure");
        Assert.Contains("value=\"42\"", page);
        Assert.Contains("<option selected=\"selected\" value=\"productdetails_bottom\">", page);
        Assert.Equal(42, await _host.InScopeAsync(async sp => (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<SpeedTabSettings>()).DisplayOrderContactUs));

        //a made-up serial validates nothing
        Assert.Contains("TrialExpired", page);
        Assert.Contains("The trial licence has expired.", page);
        Assert.Contains("The trial licence has expired.", await admin.GetStringAsync("/Admin"));
    }

    [Fact]
    public async Task Extending_the_trial_is_refused_and_the_errors_shown()
    {
        var admin = _host.ClientAs("admin");
        var response = await admin.GetAsync("/Admin/SpeedTabSettings/ExtendTrial");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);

        // Keeps only the name=value part of each Set-Cookie header. These cookies and the customer
        // cookie go on a request from a plain client, so the Configure page can show what the
        // redirect stored.
        var cookies = response.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]);
        var request = new HttpRequestMessage(HttpMethod.Get, "/Admin/SpeedTabSettings/Configure");
        request.Headers.Add("Cookie", string.Join("; ", cookies.Append("Nop.StandIn.Customer=1")));
        var page = await (await _host.CreateClient().SendAsync(request)).Content.ReadAsStringAsync();
        Assert.Contains("The licence server refused the trial for this store.", page);
        Assert.Contains("TrialExpired", page);
    }

    [Fact]
    public async Task Debug_log_is_written_downloaded_and_cleared()
    {
        var admin = _host.ClientAs("admin");
        // With showDebugInfo on, the refused trial request writes a "Trial request" entry to the
        // log, which the next request downloads.
        await admin.PostAsync("/Admin/SpeedTabSettings/Configure", Form(("Enabled", "true"), ("showDebugInfo", "true")));
        await admin.GetAsync("/Admin/SpeedTabSettings/ExtendTrial");

        var log = await admin.GetAsync("/Admin/SpeedTabSettings/GetLogFile");
        Assert.Equal(HttpStatusCode.OK, log.StatusCode);
        Assert.Contains("Trial request", await log.Content.ReadAsStringAsync());

        await admin.GetAsync("/Admin/SpeedTabSettings/ClearLogFile");
        // Once the log is cleared there is nothing to download, and GetLogFile answers with a
        // redirect instead of a file.
        Assert.Equal(HttpStatusCode.Redirect, (await admin.GetAsync("/Admin/SpeedTabSettings/GetLogFile")).StatusCode);
    }

    [Fact]
    public async Task Menu_node_shows_for_the_administrator_only()
    {
        var adminPage = await _host.ClientAs("admin").GetStringAsync("/Admin");
        Assert.Contains("href=\"/Admin/SimpleTab/SimpleTabs\"", adminPage);
        Assert.Contains("href=\"/Admin/SpeedTabSettings/Configure\"", adminPage);

        // A guest gets no menu link and is answered with 403 on the configure page itself.
        Assert.DoesNotContain("/Admin/SimpleTab/SimpleTabs", await _host.ClientAs("guest").GetStringAsync("/Admin"));
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.ClientAs("guest").GetAsync("/Admin/SpeedTabSettings/Configure")).StatusCode);
    }
}
