/*
 * Adds a warning to the admin system warnings list whenever GetMessageAboutLicenceAsync on the
 * injected TestDataPlugin returns text, prefixing it with the plugin's system name. A null or
 * empty message adds nothing.
 */
using MelveVo.Plugin.Misc.SpeedTab.Logger;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.SpeedTab;

public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
	private readonly TestDataPlugin _validator;

	public SystemWarningCreatedEventConsumer(TestDataPlugin vsn)
	{
		_validator = vsn;
	}

	/// <summary>
	/// Handle register a system warning event
	/// </summary>
	/// <param name="eventMessage">Event message</param>
	/// <returns>A task that represents the asynchronous operation</returns>
	public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
	{
		var messageAboutLicence = await _validator.GetMessageAboutLicenceAsync();
		if (string.IsNullOrEmpty(messageAboutLicence))
		{
			return;
		}

		// DontEncode is true, so any markup in the message is output without HTML encoding.
		eventMessage.SystemWarnings.Add(new SystemWarningModel
		{
			Level = SystemWarningLevel.CopyrightRemovalKey,
			Text = $"{PluginLog.SystemName}: {messageAboutLicence}",
			DontEncode = true
		});
	}
}
