/*
 * Works out whether the plug-in is licensed for the current store. The constructor blocks on
 * RefreshRegisterAsync, which resets the state fields and reads the stored code from settings. It
 * stops early for either demo code; otherwise it runs CheckRegisted, which parses an optional
 * dated header. It then compares an XOR digest of each store URL, and after them the request host,
 * against the rest of the code. A separate trial path asks a configured licence server over HTTP
 * and stores granted end dates in a static dictionary keyed by store URL. GetLicenseStatusAsync
 * combines both paths into one status.
 */
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web.Framework.Mvc.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SpeedTab.Logger
{
    public class TestDataPlugin
    {
        /// <summary>
        /// Holds the trimmed setting value. CheckRegisted cuts off its 12-character header before
        /// comparing digests.
        /// </summary>
        private string localCode;

        /// <summary>
        /// Starts as the demo URL on each refresh and ends as the last URL tried. It is also the
        /// trial dictionary key and the URL sent to the licence server.
        /// </summary>
        public string StoreUrl;
        public bool IsRegisted;
        public bool IsExpired;
        /// <summary>
        /// Holds the failure reason from parsing the code header. GetMessageAboutLicenceAsync
        /// returns it in place of the localized text.
        /// </summary>
        public string ErrorMessage = "";

        public TestDataPlugin()
        {
            // The constructor waits for the settings and store checks, so the state fields are
            // final once the object exists.
            RefreshRegisterAsync().Wait();
        }

        public async Task RefreshRegisterAsync()
        {
            this.StoreUrl = PluginLog.DemoStoreUrl;
            this.IsRegisted = false;
            this.IsExpired = false;
            this.ErrorMessage = "";


            ISettingService settingService = EngineContext.Current.Resolve<ISettingService>()!;
            // Without a setting service, the state stays at the reset values: not registered, not
            // expired, demo URL.
            if (settingService == null) return;

            localCode = await settingService.GetSettingByKeyAsync<string>(PluginLog.SystemName3, "")!;
            // Null or whitespace becomes empty, so the Trim and Equals calls below never see null.
            if (string.IsNullOrWhiteSpace(localCode))
                localCode = "";

            localCode = localCode.Trim();
            // Either demo code leaves the instance unregistered with the demo URL and skips all
            // store checks.
            if (localCode.Equals(PluginLog.PluginDemoCode) || localCode.Equals(PluginLog.PluginDemoCode2))
            {
                return;
            }

            await CheckRegisted();
        }

        #region Licence state

        /// <summary>
        /// The dictionary is static, so a trial granted through one instance is seen by every
        /// instance. Locking it guards concurrent reads and writes, and its keys ignore case.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _grantedTrials = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The list is per instance and is cleared at the start of each trial request.
        /// </summary>
        private readonly List<string> _errors = new();
        private string _debug = "";

        /// <summary>
        /// Gets the licence status of the store: registered, expired, in a trial granted by the licence server, or with the trial over
        /// </summary>
        public Task<LicenseStatus> GetLicenseStatusAsync()
        {
            // Registration takes precedence over expiry, and expiry over trial. With no granted
            // trial, the null end date compares false against the current time, which yields
            // TrialExpired.
            if (IsRegisted)
                return Task.FromResult(LicenseStatus.Registered);
            if (IsExpired)
                return Task.FromResult(LicenseStatus.Expired);
            return Task.FromResult(GetTrialPeriodEnd() > DateTime.UtcNow ? LicenseStatus.Trial : LicenseStatus.TrialExpired);
        }

        public Task<string> GetStoreUrlAsync() => Task.FromResult(StoreUrl);

        /// <summary>
        /// Gets the end of the trial the licence server granted to this store, if any
        /// </summary>
        public DateTime? GetTrialPeriodEnd()
        {
            // A null StoreUrl maps to the empty key, matching how RenewTrialPeriodAsync stores it.
            lock (_grantedTrials)
                return _grantedTrials.TryGetValue(StoreUrl ?? "", out var end) ? end : null;
        }

        /// <summary>
        /// Gets the reason the plug-in does not work for the store; empty when it does
        /// </summary>
        public async Task<string> GetMessageAboutLicenceAsync()
        {
            var status = await GetLicenseStatusAsync();
            if (status is LicenseStatus.Registered or LicenseStatus.Trial)
                return "";
            // A parsing error message is returned in place of the localized resource for either
            // failing status.
            if (!string.IsNullOrEmpty(ErrorMessage))
                return ErrorMessage;
            return await EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(status == LicenseStatus.Expired
                ? "Admin.MelveVo.Plugin.Misc.SpeedTab.Licence.Expired" : "Admin.MelveVo.Plugin.Misc.SpeedTab.Licence.TrialExpired");
        }

        /// <summary>
        /// Asks the maker's licence server for a trial for the store
        /// </summary>
        /// <returns>Whether a trial was granted</returns>
        public async Task<bool> RenewTrialPeriodAsync()
        {
            _errors.Clear();
            // The address comes from the SpeedTab:LicenceServerUrl configuration value. If the
            // configuration or the value is missing, an error is recorded and no request is sent.
            var serverUrl = EngineContext.Current.Resolve<IConfiguration>()?["SpeedTab:LicenceServerUrl"];
            _debug = $"Trial request for {StoreUrl} to {serverUrl}";
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                _errors.Add("The licence server address is not set");
                return false;
            }

            try
            {
                // Uses the factory's named client when a factory is registered, otherwise a new
                // HttpClient.
                var client = EngineContext.Current.Resolve<IHttpClientFactory>()?.CreateClient("LicenceServer") ?? new HttpClient();
                // The JSON body has StoreUrl and ReleaseVersion members.
                using var response = await client.PostAsJsonAsync(serverUrl, new { StoreUrl, PluginLog.ReleaseVersion });
                var answer = await response.Content.ReadFromJsonAsync<TrialAnswer>();
                _debug += $"; status {(int)response.StatusCode}; {answer?.Debug}";
                // Errors from the server are kept even when the trial is refused.
                _errors.AddRange(answer?.Errors ?? []);
                // A grant needs a success status, Granted true and a TrialEnd value. For example,
                // status 200 with Granted true but a null TrialEnd counts as a refusal.
                if (!response.IsSuccessStatusCode || answer is not { Granted: true, TrialEnd: not null })
                {
                    // The generic message with the status code is added only when the server
                    // supplied no errors.
                    if (!_errors.Any())
                        _errors.Add($"The licence server refused the trial ({(int)response.StatusCode})");
                    return false;
                }

                // A later grant for the same URL overwrites the earlier end date.
                lock (_grantedTrials)
                    _grantedTrials[StoreUrl ?? ""] = answer.TrialEnd.Value;
                return true;
            }
            catch (Exception ex)
            {
                // Request, HTTP and JSON failures all end here. The full exception goes into the
                // debug text, and only its message goes into the error list.
                _errors.Add($"The licence server could not be reached: {ex.Message}");
                _debug += "; " + ex;
                return false;
            }
        }

        public bool HasErrors() => _errors.Any();

        /// <summary>
        /// Returns the live list rather than a copy, so its contents change with the next trial
        /// request.
        /// </summary>
        public IList<string> GetErrors() => _errors;

        public string GetDebug() => _debug;

        /// <summary>
        /// Shape of the server's JSON reply. A null reply or a null Errors list is covered by the
        /// null checks where it is read.
        /// </summary>
        private record TrialAnswer(bool Granted, DateTime? TrialEnd, List<string> Errors, string Debug);

        #endregion

        private string FormatStoreUrl(string storeUrl)
        {
            if (storeUrl == null) storeUrl = "";
            storeUrl = storeUrl.Trim().ToLower();
            if (storeUrl.StartsWith(".")) storeUrl = storeUrl.Substring(1);
            storeUrl = storeUrl.Replace(".:", "").Replace(":/", "");
            if (storeUrl.EndsWith(".")) storeUrl = storeUrl.Substring(0, storeUrl.Length - 1);
            if (storeUrl.StartsWith("www.")) storeUrl = storeUrl.Substring(4, storeUrl.Length - 4);
            if (string.IsNullOrEmpty(storeUrl)) storeUrl = "";
            return storeUrl.Trim();
        }

        /// <summary>
        /// Sets IsRegisted when the code header says so, or when a digest of any store URL or of
        /// the request host matches the code.
        /// </summary>
        async Task CheckRegisted()
        {
            string currentUrl = "";
            string currentDat = "";
            IList<Store> stores = await EngineContext.Current.Resolve<IStoreService>()!.GetAllStoresAsync()!;

            // Only codes that start with "*" and have at least 12 characters carry a dated header,
            // with its marker in characters 10 and 11.
            if (!string.IsNullOrWhiteSpace(localCode) && localCode.StartsWith("*") && localCode.Length >= 12)
            {
                string v1 = localCode.Substring(10, 2);
                if (v1.Equals("Vv") || v1.Equals("Pp"))
                {
                    int day = 0;
                    int month = 0;
                    int year = 0;
                    // Characters 2-3, 4-5 and 6-9 are parsed as integers. If any parse fails, the
                    // error is set and the header stays in the code for the comparisons below.
                    if (!int.TryParse(localCode.Substring(2, 2), out day) || !int.TryParse(localCode.Substring(4, 2), out month) ||
                        !int.TryParse(localCode.Substring(6, 4), out year))
                    {
                        this.IsRegisted = false;
                        this.ErrorMessage = "The file index is not correct!";
                    }
                    else
                    {
                        if (day == 0 || month == 0 || year == 0)
                        {
                            this.IsRegisted = false;
                            this.ErrorMessage = "The file is incomplete!";
                        }
                        else
                        {
                            // Fixed offsets are subtracted from the parsed parts. A resulting date
                            // that is not valid is caught just below.
                            day -= 36;
                            month -= 32;
                            year -= 4136;

                            DateTime? dat = null;
                            try
                            {
                                dat = new DateTime(year, month, day);
                            }
                            catch
                            {
                                dat = null;
                            }
                            if (!dat.HasValue)
                            {
                                this.ErrorMessage = "The license file was not issued correctly!";
                                this.IsRegisted = false;
                            }
                            else
                            {
                                var dataDireito = dat.Value;
                                dataDireito = dataDireito.AddYears(1);
                                // The date plus one year and two days must not fall before the
                                // nopCommerce release date constant. Otherwise the code counts as
                                // expired, and the header is not removed before the store
                                // comparisons.
                                if (dataDireito.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                                {
                                    this.ErrorMessage = "The license is older than that of the nopCommerce version in use!";
                                    this.IsRegisted = false;
                                    this.IsExpired = true;
                                }
                                else
                                {
                                    // A "Pp" marker registers outright. If the first store has a
                                    // URL, that URL becomes StoreUrl unformatted and the method
                                    // ends; otherwise processing continues as for "Vv".
                                    if (v1.Equals("Pp"))
                                    {
                                        this.IsRegisted = true;
                                        var sttmp = stores.FirstOrDefault();
                                        if (sttmp != null && !string.IsNullOrWhiteSpace(sttmp.Url))
                                        {
                                            this.StoreUrl = sttmp.Url;
                                            return;
                                        }
                                    }
                                    // Removes the header, and formats the date with the plugin's
                                    // pattern for use as the start of the digest key.
                                    localCode = localCode.Substring(12);
                                    currentDat = dat!.Value.ToString(PluginLog.CodePwSystemFormat);
                                }
                            }
                        }
                    }
                }
            }

            // Stops at the first store whose formatted URL matches. StoreUrl is left at the last
            // URL tried.
            foreach (Store st in stores)
            {
                if (!string.IsNullOrWhiteSpace(st.Url))
                {
                    this.StoreUrl = this.FormatStoreUrl(st.Url!);
                    if (CheckIsTrueDomain(this.StoreUrl.ToCharArray(), localCode, currentDat))
                    {
                        this.IsRegisted = true;
                        break;
                    }
                }
            }
            if (!this.IsRegisted)
            {
                // Falls back to the current request's store host, fetched with useSsl false and
                // formatted the same way.
                currentUrl = EngineContext.Current.Resolve<IWebHelper>()!.GetStoreHost(false);
                this.StoreUrl = this.FormatStoreUrl(currentUrl);
                if (CheckIsTrueDomain(this.StoreUrl.ToCharArray(), localCode, currentDat))
                {
                    this.IsRegisted = true;
                }
            }
        }

        /// <summary>
        /// Produces one digit per character of vt1. Each character is XORed with the matching vt2
        /// character, or with 70 once vt2 runs out, and the last decimal digit is kept. For
        /// example, 'a' (97) with 'b' (98) gives 3, and 'a' past the end gives 97^70=39, so '9'.
        /// </summary>
        private string ConvertCharToString(char[] vt1, char[] vt2)
        {
            StringBuilder vret = new StringBuilder();
            string vt3;
            for (short v = 0; v < vt1.Length; v++)
            {
                if (v < vt2.Length)
                {
                    vt3 = (vt1[v] ^ vt2[v]).ToString();
                }
                else
                {
                    vt3 = (vt1[v] ^ 70).ToString();
                }
                vret.Append(vt3.Last<char>());
            }
            return vret.ToString();
        }

        /// <summary>
        /// Two key strings are tried: the date text followed by SystemName2, then by
        /// SystemName2All. A match with either, ignoring case, is accepted. With an empty date, the
        /// constant alone forms the key.
        /// </summary>
        private bool CheckIsTrueDomain(char[] vt1, string code, string datload)
        {
            if (ConvertCharToString(vt1, (datload + PluginLog.SystemName2).ToCharArray()).Equals(code, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (ConvertCharToString(vt1, (datload + PluginLog.SystemName2All).ToCharArray()).Equals(code, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
