/*
 * Works out the plugin's licence state for the running store and caches it for the whole process.
 * It reads the serial number from settings and checks it locally against the store hosts. It then
 * confirms the serial with a signed proof, read from a JSON file or fetched from the licence
 * server. Without a usable serial or proof, it falls back to a trial period whose start date is
 * kept encoded in settings. GetLicenseStatusAsync and GetStoreUrlAsync evaluate on first use under
 * a shared semaphore, RefreshRegisterAsync forces a new evaluation, and RenewTrialPeriodAsync
 * clears the cache. Errors and a debug trace build up per instance and are reset at each
 * evaluation or renewal.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Http;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Menu;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    /// <summary>
    /// Instance fields hold this object's view of the result. Once any instance has evaluated, the
    /// static cache fields fill them, so later instances skip the work.
    /// </summary>
    public class TestDataPlugin
    {
        #region Fields

        /// <summary>
        /// User-facing messages. They are cleared at the start of each evaluation and renewal, and
        /// also by ClearProofFile, so messages recorded before a proof refresh are dropped.
        /// </summary>
        private IList<string> _errors;
        /// <summary>
        /// Step-by-step trace. A new builder replaces it at each evaluation or renewal, so GetDebug
        /// only shows the latest run.
        /// </summary>
        private StringBuilder _debug;
        /// <summary>
        /// Null means this instance has not evaluated yet. Once set, GetLicenseStatusAsync returns
        /// it without consulting the static cache.
        /// </summary>
        private LicenseStatus? _status = null;
        private string _storeUrl;
        /// <summary>
        /// XOR mask applied to the tick count of the trial start before Base64 encoding. Changing
        /// it makes every stored value decode to a different or invalid date; an invalid one is
        /// treated as no trial and restarts the trial from now.
        /// </summary>
        const long TRIAL_OBFUSCATION_KEY = 5726579554595806591L; // obfuscates the trial start date stored in the settings
        /// <summary>
        /// Holds the trial end (start plus TRIAL_DAYS), not the start. It stays null when the
        /// status was settled without going through CalculateTrialPeriodAsync.
        /// </summary>
        private DateTime? _trialDate = null;
        private const int TRIAL_DAYS = 30;
        /// <summary>
        /// Process-wide cache shared by every instance. A null status means no evaluation has
        /// completed. InitLicenceAsync writes these fields in its finally block, and
        /// RenewTrialPeriodAsync resets them.
        /// </summary>
        private static LicenseStatus? _cachedStatus = null;
        private static string _cachedUrl = null;
        private static DateTime? _cachedTrialPeriodEnd = null;
        /// <summary>
        /// Single-permit async semaphore, so concurrent first callers run InitLicenceAsync once and
        /// the others wait for its cached result.
        /// </summary>
        private static readonly SemaphoreSlim _licenseLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Body of the validation POST, serialized by Newtonsoft.Json with these property names.
        /// </summary>
        public class ValidationRequest
        {
            public string ProductSysName { get; set; } = string.Empty;
            public string StoreUrl { get; set; } = string.Empty;
            public string SerialNumber { get; set; } = string.Empty;
        }

        /// <summary>
        /// Base address of the licence server; PluginLog supplies the endpoint paths that are
        /// appended to it.
        /// </summary>
        private readonly string _licenseServerUrl = PluginLog.LicenceServer;
        /// <summary>
        /// Bare file name; GetProofFilename prefixes PluginLog.Folder and maps it to a physical
        /// path.
        /// </summary>
        private readonly string _proofFilename = $"{PluginLog.SystemName}.json";

        /// <summary>
        /// Server reply on success. Timestamp, Signature and PublicKey are copied into a ProofFile
        /// and saved to disk.
        /// </summary>
        public class ValidationResponse
        {
            public DateTime Timestamp { get; set; }

            public bool Success { get; set; }

            public string Signature { get; set; } = string.Empty;

            public string PublicKey { get; set; } = string.Empty;
        }

        /// <summary>
        /// Error body parsed when the server answers with a non-success status.
        /// </summary>
        public class ValidationError
        {
            public bool Success { get; set; }

            public string Error { get; set; } = string.Empty;
        }

        /// <summary>
        /// Persisted proof. VerifySignature checks Signature against the serial number and
        /// Timestamp, using the PEM PublicKey stored alongside them.
        /// </summary>
        public class ProofFile
        {
            public DateTime Timestamp { get; set; }

            public string Signature { get; set; } = string.Empty;
            public string PublicKey { get; set; } = string.Empty;
        }

        private readonly ISettingService _settingService;
        private readonly IStoreService _storeService;
        private readonly INopFileProvider _fileProvider;
        private readonly IWebHelper _webHelper;
        private readonly ILocalizationService _localizationService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// Renewal request. TrialStartEncoded carries the settings value exactly as stored, or an
        /// empty string when none exists.
        /// </summary>
        public class RenewTrialRequest
        {
            public string ProductSysName { get; set; } = string.Empty;
            public string StoreUrl { get; set; } = string.Empty;
            public string TrialStartEncoded { get; set; } = string.Empty;
        }

        /// <summary>
        /// Renewal reply. On success, TrialStartEncoded is written verbatim back into the trial
        /// setting.
        /// </summary>
        public class RenewTrialResponse
        {
            public bool Success { get; set; }
            public string Error { get; set; } = string.Empty;
            public string TrialStartEncoded { get; set; } = string.Empty;
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Only stores the services and creates an empty error list and trace; no licence work
        /// happens until a public method is called.
        /// </summary>
        public TestDataPlugin(ISettingService settingService,
            IStoreService storeService,
            IWebHelper webHelper,
            ILocalizationService localizationService,
            INopFileProvider fileProvider,
            IHttpClientFactory httpClientFactory,
            ILogger logger)
        {
            _settingService = settingService;
            _storeService = storeService;
            _webHelper = webHelper;
            _localizationService = localizationService;
            _fileProvider = fileProvider;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _errors = new List<string>();
            _debug = new StringBuilder();
        }

        /// <summary>
        /// Resolves each service from EngineContext at construction time, so the engine must
        /// already be running.
        /// </summary>
        [Obsolete("Use the DI constructor; kept for plugins without a NopStartup registration")]
        public TestDataPlugin() : this(
            EngineContext.Current.Resolve<ISettingService>(),
            EngineContext.Current.Resolve<IStoreService>(),
            EngineContext.Current.Resolve<IWebHelper>(),
            EngineContext.Current.Resolve<ILocalizationService>(),
            EngineContext.Current.Resolve<INopFileProvider>(),
            EngineContext.Current.Resolve<IHttpClientFactory>(),
            EngineContext.Current.Resolve<ILogger>())
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Verifies the RSA-SHA256 signature of the proof
        /// </summary>
        private bool VerifySignature(ProofFile proof, string serialnumber)
        {
            try
            {
                // The signed message is the serial number, a line feed, then the timestamp in
                // round-trip "O" format. The bytes must match what the server signed exactly. The
                // DateTime Kind after JSON parsing changes the "O" output (trailing Z, offset, or
                // neither), and any change makes verification fail.
                string dataToVerify = $"{serialnumber}{(char)10}{proof.Timestamp.ToString("O", CultureInfo.InvariantCulture)}";
                using RSA rsa = RSA.Create();
                // A malformed PEM throws here and falls into the catch below.
                rsa.ImportFromPem(proof.PublicKey);
                byte[] sig = Convert.FromBase64String(proof.Signature);
                byte[] data = Encoding.UTF8.GetBytes(dataToVerify);
                // Checks a PKCS#1 v1.5 signature over the SHA-256 hash. A mismatch returns false
                // rather than throwing.
                return rsa.VerifyData(data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception ex)
            {
                // Bad Base64 or key data is recorded as an error and counts as an invalid proof.
                _errors.Add($"An exception occured during signature verification of Proof: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Optionally decodes a dated prefix, then compares the rest of the serial with a code
        /// derived from each store host and finally from the current request host. As a side effect
        /// it sets _storeUrl to the matching host or the last host tried, which
        /// GetLicenseProofAsync sends and InitLicenceAsync tests for localhost.
        /// </summary>
        private async Task<LicenseStatus> CheckSerialNumberAsync(string serialnumber)
        {
            _debug.AppendLine("Start CheckSerialNumberAsync");

            serialnumber = serialnumber.Trim();

            string storeUrl = "";
            // BadSerialNumber or Expired set in the prefix branch is only provisional. The host
            // loop below always runs and can still turn the result into Registered.
            LicenseStatus result = LicenseStatus.Unregistered;
            IList<Store> stores = await _storeService.GetAllStoresAsync();

            // The prefix fields sit at fixed positions: 2–3, 4–5 and 6–9 are numbers, and 10–11
            // pick the variant. Serials shorter than 12 characters skip this block and are
            // compared whole.
            if (serialnumber.StartsWith(PluginLog.SerialNmrSignatureStoreDate) && (serialnumber.Length >= 12))
            {
                string releaseMonth = serialnumber.Substring(10, 2);
                // Only the two PluginLog markers enable dated handling. Any other pair leaves the
                // full serial to be compared against the hosts.
                if (releaseMonth.Equals(PluginLog.SerialNmrSignatureStoreDate) ||
                    releaseMonth.Equals(PluginLog.SerialNmrSignatureStoreAndDate))
                {
                    int day = 0;
                    int month = 0;
                    int year = 0;
                    if (!Int32.TryParse(serialnumber.Substring(2, 2), out day) ||
                        !Int32.TryParse(serialnumber.Substring(4, 2), out month) ||
                        !Int32.TryParse(serialnumber.Substring(6, 4), out year))
                    {
                        _debug.AppendLine("Serial Nmr is incorrect. It not include a valid signature.");
                        _errors.Add("The serial number is incorrect.");
                        result = LicenseStatus.BadSerialNumber;
                    }
                    else if (day == 0 || month == 0 || year == 0)
                    {
                        _debug.AppendLine("Serial Nmr is incorrect. It not include a valid signature.");
                        result = LicenseStatus.BadSerialNumber;
                    }
                    else
                    {
                        // Each field is shifted by a fixed amount before forming a date.
                        // Out-of-range results make the DateTime constructor throw, and the catch
                        // below maps that to null.
                        day -= 36;
                        month -= 32;
                        year -= 4136;

                        DateTime? release = null;
                        try
                        {
                            release = new DateTime(year, month, day);
                        }
                        catch
                        {
                            release = null;
                        }

                        if (release == null)
                        {
                            _debug.AppendLine("Serial Nmr is incorrect. It has an impossible calendar date.");
                            _errors.Add("The serial number is incorrect.");
                            result = LicenseStatus.BadSerialNumber;
                        }
                        else
                        {
                            DateTime releaseDate = release.Value;
                            // Validity window: the release date plus one year plus two days must
                            // not fall before PluginLog.NopCommerceReleaseDate. For example, if
                            // that release date is three days past the anniversary the serial is
                            // Expired; one day past, it passes.
                            releaseDate = releaseDate.AddYears(1);
                            if (releaseDate.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                _debug.AppendLine("Serial Number is expired.");
                                result = LicenseStatus.Expired;
                            }
                            else
                            {
                                // The store-and-date variant is Registered at once. If the first
                                // store has a non-blank URL, that raw, uncleaned URL becomes
                                // _storeUrl and the host check is skipped. Otherwise the result
                                // stays Registered through the loop, because a failed check never
                                // lowers it.
                                if (releaseMonth.Equals(PluginLog.SerialNmrSignatureStoreAndDate))
                                {
                                    _debug.AppendLine("Serial Number doesnt include a store name.");
                                    //the serial number is correct, so license key is registered but just for certain domain
                                    result = LicenseStatus.Registered;
                                    Store storeTemp = stores.FirstOrDefault();
                                    if (storeTemp != null)
                                    {
                                        _debug.AppendLine($"StoreTemp = {storeTemp.Url}");
                                        if (!String.IsNullOrWhiteSpace(storeTemp.Url))
                                        {
                                            _storeUrl = storeTemp.Url;
                                            return result;
                                        }
                                    }
                                }

                                // Only the part after the 12-character prefix is compared. The
                                // release date, formatted with German culture as weekday, colon
                                // and dd/MM/yyyy, becomes the key prefix that PerformCheck adds in
                                // front of the product name.
                                serialnumber = serialnumber.Substring(12);
                                storeUrl = release.Value.ToString("dddd: dd/MM/yyyy", new CultureInfo("de-DE"));
                            }
                        }
                    }
                }
            }

            _debug.AppendLine("Start check Urls in store list.");
            // Stores with blank URLs are skipped. The first cleaned host that passes PerformCheck
            // ends the loop and stays in _storeUrl.
            foreach (var store in stores)
            {
                if (String.IsNullOrWhiteSpace(store.Url))
                    continue;

                _debug.AppendLine($"Check the store url: {store.Url}");
                _storeUrl = CleanUrl(store.Url);
                _debug.AppendLine($"Cleaned url: {_storeUrl}, serial part: {serialnumber} and store part: {storeUrl}");
                if (PerformCheck(_storeUrl.ToCharArray(), serialnumber, storeUrl))
                {
                    _debug.AppendLine("Registered in store urls.");
                    result = LicenseStatus.Registered;
                    _debug.AppendLine($"Return result = Registered.");
                    break;
                }
                _debug.AppendLine($"Check another store.");
            }
            //not registered. Thus, check whether it's installed on localhost

            if (result != LicenseStatus.Registered)
            {
                _debug.AppendLine("Not registered in store urls. Thus, check whether it's installed on localhost.");
                // Falls back to the host of the current request (GetStoreHost with useSsl false).
                // If this also fails, _storeUrl keeps that host, so a localhost install reaches
                // the Development branch in InitLicenceAsync.
                var storeUrl2 = _webHelper.GetStoreHost(false);
                _storeUrl = CleanUrl(storeUrl2);
                if (PerformCheck(_storeUrl.ToCharArray(), serialnumber, storeUrl))
                {
                    result = LicenseStatus.Registered;
                }
            }

            return result;
        }

        /// <summary>
        /// Reduces a store URL to the lowercase host string compared in PerformCheck. Null or blank
        /// input returns an empty string.
        /// </summary>
        private string CleanUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "";
            }

            url = url.Trim().ToLower();
            if (url.StartsWith("/"))
            {
                url = url.Substring(1);
            }

            // Removes only the theme query marker text; its value goes with the later cut at the
            // first "?".
            url = url.Replace("/?theme=", "").Replace("?theme=", "");
            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            if (url.StartsWith("http://www."))
            {
                url = url.Substring(4, url.Length - 4);
            }

            if (url.StartsWith("http://"))
            {
                url = url.Substring(4, url.Length - 4);
            }

            if (url.StartsWith("https://"))
            {
                url = url.Substring(4, url.Length - 4);
            }

            if (url != "" && url.StartsWith("www."))
            {
                url = url.Substring(5, url.Length - 5);
            }

            if (url.StartsWith("x0x"))
            {
                url = url.Substring(8, url.Length - 8);
            }

            // Everything from the first "?" and then from the first "/" is dropped, so the query
            // and path never affect the comparison.
            if (url.Contains("?"))
            {
                url = url.Substring(0, url.IndexOf("?"));
            }

            if (url.Contains("/"))
            {
                url = url.Substring(0, url.IndexOf("/"));
            }

            if (String.IsNullOrEmpty(url))
            {
                url = "";
            }

            return url.Trim();
        }

	/// <summary>
	/// XORs each input character with the key character at the same index, or with 70 once past the
	/// key's end, and keeps only the last decimal digit. The result is a digit string as long as
	/// the input. For example, 'a' (97) ^ 'b' (98) = 3 gives "3", and 'a' ^ 70 = 39 gives "9".
	/// </summary>
	private string GetXORString(char[] basicCaptcha, char[] privateKey)
	{
            StringBuilder sb = new StringBuilder();
            string nstr;

            for (short i = 0; i < basicCaptcha.Length; i++)
            {
                if (i < privateKey.Length)
                {
                    nstr = (basicCaptcha[i] ^ privateKey[i]).ToString();
                }
                else
                {
                    nstr = (basicCaptcha[i] ^ 70).ToString();
                }

                sb.Append(nstr.Last());
            }
            return sb.ToString();
		}

        /// <summary>
        /// Accepts either of two keys: storePart plus PluginLog.SystemName2 for this product, or
        /// plus SystemName2All for the all-products licence. The generated code contains only
        /// digits, so the case-insensitive compare matters only for serials that could not match
        /// anyway.
        /// </summary>
        private bool PerformCheck(char[] basicCaptcha, string serialNumber, string storePart = "")
        {
            string captchaSerialNumber = GetXORString(basicCaptcha, (storePart + PluginLog.SystemName2).ToCharArray());
            if (captchaSerialNumber.Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            //total license
            captchaSerialNumber = GetXORString(basicCaptcha, (storePart + PluginLog.SystemName2All).ToCharArray());
            if (captchaSerialNumber.Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the cached proof so the next GetLicenseProofAsync goes to the server. It also
        /// clears _errors, and records a failed delete instead of throwing.
        /// </summary>
        private void ClearProofFile()
        {
            _errors.Clear();
            string filename = GetProofFilename();
            try
            {
                if (_fileProvider.FileExists(filename))
                {
                    _fileProvider.DeleteFile(filename);
                }
            }
            catch (Exception ex)
            {
                _errors.Add($"An exception occured during file delete: {filename}. {ex.Message}");
            }
        }

        private string GetProofFilename()
        {
            return _fileProvider.MapPath($"{PluginLog.Folder}{_proofFilename}");
        }

        /// <summary>
        /// Reads the local proof first. isLocal is true only when the file was deserialized without
        /// an exception; the proof can still be null if the file holds JSON null. A read or parse
        /// failure falls through to the server. A server success overwrites the file, so the next
        /// run finds it locally. Any server-side failure returns (null, false).
        /// </summary>
        private async Task<(ProofFile proof,bool isLocal)> GetLicenseProofAsync(string serialnumber, int timeoutSeconds)
        {
            string proofFilename = GetProofFilename();
            _debug.AppendLine($"Proof file name: {proofFilename}");
            if (_fileProvider.FileExists(proofFilename))
            {
                _debug.AppendLine("Proof file exists.");
                //found proof file.
                try
                {
                    string json = await _fileProvider.ReadAllTextAsync(proofFilename, Encoding.UTF8);
                    ProofFile proof = JsonConvert.DeserializeObject<ProofFile>(json);
                    return (proof,true); 
                }
                catch (Exception ex)
                {
                    _debug.AppendLine($"Exception occurred during reading the property file: {ex.Message}");
                    _errors.Add($"An exception occurred during reading the property file ({proofFilename}): {ex.Message}");
                }
            }
            _debug.AppendLine("Try ask license server.");
            //not found proof file, so request it from license server

            try
            {
                var client = _httpClientFactory.CreateClient(NopHttpDefaults.DefaultHttpClient);
                // Sets the timeout on the client the factory returned for this call: 5 seconds
                // normally, 15 when an admin started the check.
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds); // Set timeout for the request
                // Sends the _storeUrl left by CheckSerialNumberAsync, so that method must run
                // first.
                string json = JsonConvert.SerializeObject(new ValidationRequest
                {
                    SerialNumber = serialnumber,
                    StoreUrl = _storeUrl,
                    ProductSysName = PluginLog.SystemName2
                });
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                _debug.AppendLine($"Send POST http request to {_licenseServerUrl}");
                _debug.AppendLine($"Http body: {json}");
                HttpResponseMessage response = await client.PostAsync($"{_licenseServerUrl}{PluginLog.ServerValidatePath}", httpContent);
                _debug.AppendLine($"Http request Status is success: {response.IsSuccessStatusCode}");
                if (!response.IsSuccessStatusCode)
                {
                    var errorJson = await response.Content.ReadAsStringAsync();
                    _debug.AppendLine($"Http response Status Error: {errorJson}");
                    // Parses the error body for its message. Any exception here, such as a
                    // non-JSON body, is caught below and recorded.
                    var error = JsonConvert.DeserializeObject<ValidationError>(errorJson);
                    _errors.Add($"License server returned an error {response.StatusCode}: {error.Error}");
                    return (null,false);
                }

                json = await response.Content.ReadAsStringAsync();
                _debug.AppendLine($"Http response: {json}");
                ValidationResponse valres = JsonConvert.DeserializeObject<ValidationResponse>(json);
                // A null body or Success other than true is rejected, and the raw body goes into
                // the error list.
                if (valres?.Success != true)
                {
                    _debug.AppendLine($"Http response Status Error: success = false.");
                    _errors.Add($"Server response parse error: {json}");
                    return (null,false);
                }

                ProofFile proof = new ProofFile
                {
                    Signature = valres.Signature,
                    PublicKey = valres.PublicKey,
                    Timestamp = valres.Timestamp
                };

                string newJson = JsonConvert.SerializeObject(proof, Formatting.Indented);
                // If saving the file fails, the catch below returns no proof even though the
                // server answered successfully.
                await _fileProvider.WriteAllTextAsync(proofFilename, newJson, Encoding.UTF8);

                _debug.AppendLine($"Json saved into file: {newJson}");

                return (proof,false);
            }

            catch (Exception ex)
            {
                _debug.AppendLine($"Exception: {ex.Message}");
                _errors.Add($"An exception occurred during the license validation: {ex.Message}");
                return (null,false);
            }
        }

        /// <summary>
        /// The trial setting key comes from PluginLog.SystemName3 with ".P0." replaced by ".P.".
        /// </summary>
        private string GetTrialSettingKey() => PluginLog.SystemName3.Replace(".P0.", ".P.");
        /// <summary>
        /// Stores the tick count XOR the mask as eight bytes in platform byte order, encoded as
        /// Base64.
        /// </summary>
        private string ObfuscateTrialDate(DateTime utc) => Convert.ToBase64String(BitConverter.GetBytes(utc.Ticks ^ TRIAL_OBFUSCATION_KEY));
        /// <summary>
        /// Any decode failure (empty text, bad Base64, too few bytes, ticks out of range) returns
        /// null, which callers treat as no trial start.
        /// </summary>
        private DateTime? DeobfuscateTrialDate(string encoded)
        {
            if (string.IsNullOrEmpty(encoded)) return null;
            try { return new DateTime(BitConverter.ToInt64(Convert.FromBase64String(encoded), 0) ^ TRIAL_OBFUSCATION_KEY); }
            catch { return null; }
        }

        /// <summary>
        /// When no readable start exists, stores the current UTC time as the start. It always sets
        /// _trialDate to start plus TRIAL_DAYS but changes _status only after more than TRIAL_DAYS
        /// have passed. Otherwise the status the caller set, such as Unregistered or BadProof, is
        /// kept.
        /// </summary>
        private async Task CalculateTrialPeriodAsync()
        {
            string trialSettingKey = GetTrialSettingKey();
            // The trial start date is stored obfuscated in the settings.
            string encoded = await _settingService.GetSettingByKeyAsync<string>(trialSettingKey, null);
            DateTime? originalTrialStart = DeobfuscateTrialDate(encoded);
            if (originalTrialStart == null)
            {
                var startDate = DateTime.UtcNow;
                await _settingService.SetSettingAsync(trialSettingKey, ObfuscateTrialDate(startDate), 0, true);
                originalTrialStart = startDate;
            }
            // Elapsed days as a fraction. For example, a start 31.5 days ago gives TrialExpired,
            // while exactly 30.0 days does not.
            double days = (DateTime.UtcNow - originalTrialStart.Value).TotalDays;
            _trialDate = originalTrialStart.Value.AddDays(TRIAL_DAYS);
            if (days > TRIAL_DAYS)
            {
                _status = LicenseStatus.TrialExpired;
            }
        }

        #endregion

        /// <summary>
        /// Checks the instance value, then the static cache without locking, then re-checks under
        /// the semaphore before evaluating. This double check lets only one concurrent caller run
        /// InitLicenceAsync.
        /// </summary>
        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            if (_status.HasValue)
            {
                return _status.Value;
            }

            LicenseStatus? cached = _cachedStatus;
            if (cached.HasValue)
            {
                _status = cached;
                _storeUrl = _cachedUrl;
                _trialDate = _cachedTrialPeriodEnd;
                return cached.Value;
            }

            await _licenseLock.WaitAsync();
            try
            {
                // Another caller may have filled the cache while this one waited for the
                // semaphore.
                cached = _cachedStatus;
                if (cached.HasValue)
                {
                    _status = cached;
                    _storeUrl = _cachedUrl;
                    _trialDate = _cachedTrialPeriodEnd;
                    return cached.Value;
                }

                await InitLicenceAsync();
            }
            finally
            {
                _licenseLock.Release();
            }
            // A normal return from InitLicenceAsync always leaves _status set. If it throws, the
            // exception propagates after the release and nothing is cached.
            return _status.GetValueOrDefault();
        }

        /// <summary>
        /// Same pattern, keyed on _cachedUrl being non-null. After any completed evaluation it is
        /// non-null, possibly empty, so a blank host is served from the cache instead of triggering
        /// another evaluation.
        /// </summary>
        public async Task<string> GetStoreUrlAsync()
        {
            if (!String.IsNullOrWhiteSpace(_storeUrl))
            {
                return _storeUrl;
            }

            string cachedUrl = _cachedUrl;
            if (cachedUrl != null)
            {
                _storeUrl = cachedUrl;
                _status = _cachedStatus;
                _trialDate = _cachedTrialPeriodEnd;
                return cachedUrl;
            }

            await _licenseLock.WaitAsync();
            try
            {
                cachedUrl = _cachedUrl;
                if (cachedUrl != null)
                {
                    _storeUrl = cachedUrl;
                    _status = _cachedStatus;
                    _trialDate = _cachedTrialPeriodEnd;
                    return cachedUrl;
                }

                await InitLicenceAsync();
            }
            finally
            {
                _licenseLock.Release();
            }
            return _storeUrl;
        }

        /// <summary>
        /// Reflects only this instance's last evaluation or renewal. It is empty when the status
        /// came from the static cache.
        /// </summary>
        public bool HasErrors()
        {
            return _errors.Any();
        }

        public IList<string> GetErrors()
        {
            return _errors;
        }

        public string GetDebug()
        {
            return _debug.ToString();
        }

        /// <summary>
        /// Short date in the current culture. It is empty when no trial was computed.
        /// </summary>
        public string GetTrialPeriodEnd()
        {
            if (!_trialDate.HasValue)
            {
                return string.Empty;
            }

            return _trialDate.Value.ToString("d");
        }

        /// <summary>
        /// Resets instance state, then chooses a path. No serial leads to the trial; a failed local
        /// check on a localhost host gives Development; any other failed check leads to the trial;
        /// otherwise the proof is fetched and verified. Early returns also pass through finally, so
        /// every non-throwing run updates the static cache. Callers hold _licenseLock.
        /// </summary>
        async Task InitLicenceAsync(bool adminInitiated = false)
        {
            bool failed = false;
            _debug = new StringBuilder();
            _status = LicenseStatus.Unregistered;
            _trialDate = null;
            _storeUrl = "";
            _errors.Clear();
            try
            {
                const int normalTimeout = 5;
                const int adminTimeout = 15;

                // Key built from the RelatedProductsSettings.SerialNumber names, read for all
                // stores with an empty default.
                string serialnumber = await _settingService.GetSettingByKeyAsync($"{nameof(RelatedProductsSettings)}.{nameof(RelatedProductsSettings.SerialNumber)}", "");
                _debug.AppendLine($"Serial number from settings: {serialnumber}");
                if (string.IsNullOrWhiteSpace(serialnumber))
                {
                    await CalculateTrialPeriodAsync();
                    return;
                }

                serialnumber = serialnumber.Trim();
                _status = await CheckSerialNumberAsync(serialnumber);
                _debug.AppendLine();
                _debug.AppendLine($"Serial number check result:{_status.ToString()}");
                _debug.AppendLine($"_storeUrl:{_storeUrl}");
                // A store on localhost is treated as a development installation.
                if (_status != LicenseStatus.Registered && (_storeUrl?.StartsWith("localhost") ?? false))
                {
                    _status = LicenseStatus.Development;
                    _debug.AppendLine("Dev/staging host with localhost store -> Development, skip server verification.");
                    return;
                }
                // BadSerialNumber, Expired and Unregistered go to the trial calculation, which
                // keeps that status unless the trial has run out.
                if (_status != LicenseStatus.Registered)
                {
                    // no valid serial number, so the trial period applies
                    await CalculateTrialPeriodAsync();
                    return;
                }

                _debug.AppendLine("No valid serial number, so request license information from license server.");
                // Admin-initiated checks get 15 seconds instead of 5 for the server request.
                int timeout = adminInitiated ? adminTimeout : normalTimeout;
                var (proof, isLocal) = await GetLicenseProofAsync(serialnumber, timeout);

                // No proof from either source gives BadProof; the trial calculation may then raise
                // it to TrialExpired.
                if (proof == null)
                {
                    _debug.AppendLine("The response is empty. Error occurs during license request.");
                    _status = LicenseStatus.BadProof;
                    await CalculateTrialPeriodAsync();
                    return;
                }

                bool isValid = VerifySignature(proof, serialnumber);
                _debug.AppendLine($"Signature verification result: {isValid}");

                // if licence local proof file is not valid then
                // remove the local file and get the licence from server
                if (!isValid && (isLocal || adminInitiated))
                {
                    _debug.AppendLine("Invalid local proof file, so try to refresh it with long timeout (if it is admin initiated).");
                    ClearProofFile();
                    (proof, isLocal) = await GetLicenseProofAsync(serialnumber, timeout);

                    if (proof == null)
                    {
                        _debug.AppendLine("The response is empty. Error occurs during license request.");
                        _status = LicenseStatus.BadProof;
                        await CalculateTrialPeriodAsync();
                        return;
                    }

                    isValid = VerifySignature(proof, serialnumber);
                    _debug.AppendLine($"Signature verification result: {isValid}");
                }
                // Still invalid after any retry gives BadProof with the trial calculation applied,
                // and the error is added after that.
                if (!isValid)
                {
                    //proof file is invalid
                    _status = LicenseStatus.BadProof;
                    await CalculateTrialPeriodAsync();
                    _errors.Add("The license proof is invalid.");
                }
                else
                {
                    _status = LicenseStatus.Registered;
                    _debug.AppendLine($"Registered from license server proof: {_status.ToString()}");
                }
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                // Caches the outcome of every normal run, early returns included. A logging
                // failure is swallowed so it cannot change the result or skip the cache write.
                if (!failed)
                {
                    _cachedStatus = _status;
                    _cachedUrl = _storeUrl;
                    _cachedTrialPeriodEnd = _trialDate;
                    if (_status == LicenseStatus.Expired || _status == LicenseStatus.TrialExpired)
                    {
                        try
                        {
                            await _logger.WarningAsync($"{PluginLog.SystemName} plugin detected offline expired licence. Reformat install.");
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the status if needed and logs its message as a warning. For Registered the
        /// message is empty.
        /// </summary>
        public async Task WriteToLogAsync()
        {
            string txt = await GetMessageAboutLicenceAsync();
            await _logger.WarningAsync(txt);
        }

        /// <summary>Re-checks the licence, ignoring the cached LicenseStatus.</summary>
        public async Task RefreshRegisterAsync()
        {
            // Holding the semaphore keeps this from interleaving with a first-use evaluation. The
            // result overwrites the static cache.
            await _licenseLock.WaitAsync();
            try
            {
                await InitLicenceAsync(true);
            }
            finally
            {
                _licenseLock.Release();
            }
        }

        /// <summary>
        /// Evaluates first if needed. Expired and Unregistered use localization resources, the
        /// other statuses use fixed English text, BadProof shares the BadSerialNumber text, and any
        /// unlisted status gives an empty string.
        /// </summary>
        public async Task<string> GetMessageAboutLicenceAsync()
        {
            LicenseStatus status = await GetLicenseStatusAsync();

            if (status == LicenseStatus.Registered) return "";

            if (status == LicenseStatus.Expired)
                return await _localizationService.GetResourceAsync("MelveVo.login.286747da");

            if (status == LicenseStatus.Unregistered)
                return await _localizationService.GetResourceAsync("MelveVo.login.2ab2f2f7");

            if (status == LicenseStatus.TrialExpired)
                return $"Trial period expired. Please enter a valid serial number or renew the trial.";

            if (status == LicenseStatus.BadSerialNumber)
                return $"The serial number is incorrect.";

            if (status == LicenseStatus.BadProof)
                return $"The serial number is incorrect.";

            if (status == LicenseStatus.Development)
                return "The plugin is installed on development or staging box.";

            if (status == LicenseStatus.ContactToSupport)
                return $"Contact to the support and declare an issue regarding the plugin registration.";

            return "";
        }

        /// <summary>Asks the license server to extend the trial period. On success stores the new trial start in the settings and clears the cached state. Returns true if the server extended the trial, false if it declined or the request failed.</summary>
        public async Task<bool> RenewTrialPeriodAsync()
        {
            // Resets only the trace and errors; the licence state is left alone until the server
            // agrees.
            _debug = new StringBuilder();
            _errors.Clear();
            try
            {
                var stores = await _storeService.GetAllStoresAsync();
                var firstStore = stores.FirstOrDefault();
                // Only the first store's URL, cleaned, is sent. Other stores are ignored.
                string storeUrl = firstStore?.Url ?? "";
                storeUrl = CleanUrl(storeUrl);
                _debug.AppendLine($"RenewTrial: storeUrl={storeUrl}");
                string trialKey = GetTrialSettingKey();
                // The stored encoded start is sent unchanged, with null becoming an empty string.
                string trialStartEncoded = await _settingService.GetSettingByKeyAsync<string>(trialKey, null);
                _debug.AppendLine($"RenewTrial: trialKey={trialKey} currentValue={trialStartEncoded}");

                var client = _httpClientFactory.CreateClient(NopHttpDefaults.DefaultHttpClient);
                client.Timeout = TimeSpan.FromSeconds(15);
                string json = JsonConvert.SerializeObject(new RenewTrialRequest
                {
                    ProductSysName = PluginLog.SystemName2,
                    StoreUrl = storeUrl,
                    TrialStartEncoded = trialStartEncoded ?? ""
                });
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                _debug.AppendLine($"RenewTrial: POST {_licenseServerUrl}");
                _debug.AppendLine($"RenewTrial: body={json}");
                HttpResponseMessage response = await client.PostAsync($"{_licenseServerUrl}{PluginLog.RenewTrialPath}", content);
                _debug.AppendLine($"RenewTrial: response success={response.IsSuccessStatusCode}");

                if (!response.IsSuccessStatusCode)
                {
                    string errorJson = await response.Content.ReadAsStringAsync();
                    _debug.AppendLine($"RenewTrial: error body={errorJson}");
                    // The error body may not parse, so the error text is read null-safely.
                    RenewTrialResponse errorObj = JsonConvert.DeserializeObject<RenewTrialResponse>(errorJson);
                    _errors.Add($"Renew trial request failed: HTTP {response.StatusCode}. {errorObj?.Error}");
                    return false;
                }

                string bodyJson = await response.Content.ReadAsStringAsync();
                _debug.AppendLine($"RenewTrial: response body={bodyJson}");
                RenewTrialResponse resp = JsonConvert.DeserializeObject<RenewTrialResponse>(bodyJson);
                if (resp?.Success != true)
                {
                    _debug.AppendLine("RenewTrial: server declined.");
                    _errors.Add($"Renew trial declined: {resp?.Error ?? bodyJson}");
                    return false;
                }

                if (!string.IsNullOrEmpty(resp.TrialStartEncoded))
                {
                    await _settingService.SetSettingAsync(trialKey, resp.TrialStartEncoded, 0, true);
                    _debug.AppendLine($"RenewTrial: trial start saved.");
                }

                // Clears the static cache and this instance's status without taking _licenseLock,
                // so the next GetLicenseStatusAsync re-evaluates. This instance's _storeUrl and
                // _trialDate keep their old values until that happens.
                _cachedStatus = null;
                _cachedUrl = null;
                _cachedTrialPeriodEnd = null;
                _status = null;
                _debug.AppendLine("RenewTrial: state refreshed.");
                return true;
            }
            catch (Exception ex)
            {
                _errors.Add($"Renew trial request failed: {ex.Message}");
                _debug.AppendLine($"RenewTrial: exception={ex.Message}");
                return false;
            }
        }
    }
}
