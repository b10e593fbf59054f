/*
 * Admin settings page for the automatic related products plugin, covering how many products, blog
 * posts and news items are shown, which widget zones are used, and per-store overrides. The GET
 * Configure action loads settings for the active store scope, forces negative counts to zero,
 * works out which values have store-specific overrides, and adds widget zone names read from an
 * XML file. The POST action writes the submitted values back, clears the settings and static
 * caches, calls RefreshRegister on _vsn, and then rebuilds the page by calling the GET action
 * again. Two further actions clear the worker log file or return it as a download.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Controllers
{
    /// <summary>
    /// Every action runs in the Admin area behind admin authorization, and each action also checks
    /// the ManageSettings permission itself before doing anything.
    /// </summary>
    [Area("Admin")]
    [AuthorizeAdmin]
    public class RelatedProductsSettingsController : BasePluginController
    {
        #region Fields

        /// <summary>
        /// Prefix for localization keys, so the IsExpired lookup becomes
        /// "MelveVo.AutomaticRelatedProducts.IsExpired".
        /// </summary>
        private const string ZENDATRA_SNF_MODULE_NAME = "MelveVo.AutomaticRelatedProducts.";

        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreService _storeService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;

        /// <summary>
        /// Supplies IsExpired, IsRegisted, StoreUrl and RefreshRegister, which the page reads and
        /// refreshes.
        /// </summary>
        private readonly TestDataPlugin _vsn;

        /// <summary>
        /// Read once in the constructor and fixed for the life of this controller instance, so a
        /// new value takes effect on a later request.
        /// </summary>
        private bool _showDebugInfo = false;
        private readonly ZENDATRALogger _workerLogger;

        #endregion

        #region Ctor

        public RelatedProductsSettingsController(
            ISettingService settingService,
            ILocalizationService localizationService,
            IPermissionService permissionService,
            IStoreService storeService,
            IWorkContext workContext,
            IStoreContext storeContext,

            TestDataPlugin vsn)
        {
            this._settingService = settingService;
            this._localizationService = localizationService;
            this._permissionService = permissionService;
            this._storeService = storeService;
            this._workContext = workContext;
            this._storeContext = storeContext;

            this._vsn = vsn;

            // Loaded without a store id, so the debug flag comes from the default setting rather
            // than from the active store scope.
            var relatedProductsSettings = this._settingService.LoadSetting<RelatedProductsSettings>();
            this._showDebugInfo = relatedProductsSettings.showDebugInfo;

            // The logger receives the same debug flag that WriteLog checks.
            _workerLogger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion

        #region Methods

        private void WriteLog(string message)
        {
            // Messages are dropped entirely unless debug info is turned on.
            if (_showDebugInfo)
            {
                _workerLogger.LogMessage(message);
            }
        }

        /// <summary>
        /// Returns one entry per text node in the file, in document order, however the elements are
        /// nested; an empty list if the file yields none.
        /// </summary>
        private IList<string> GetAvailableWidgetZones()
        {
            IList<string> availableWidgetZones = new List<String>();

            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            var file = fileProvider.MapPath("~/NopAdditionZones.xml");

            try
            {
                // With XmlResolver set to null, external resources referenced by the file are not
                // fetched.
                using (XmlReader reader = new XmlTextReader(file) { XmlResolver = null })
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Text: //Display the text in each element

                                // Text is added as read, with no trimming and no removal of
                                // duplicates.
                                availableWidgetZones.Add(reader.Value);
                                break;

                            case XmlNodeType.Element: //Get the attributes of the attribute
                                break;

                            case XmlNodeType.EndElement: //Display the end of the element

                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure is logged, and the method still returns the zones
                // collected before the error, which may be none.
                var logger = EngineContext.Current.Resolve<ILogger>();

                if (logger != null)
                {
                    logger.Error(ex.Message, ex, (Customer)null);
                }
            }

            return availableWidgetZones;
        }

        private string GetViewPath(string viewName)
        {
            // For example, "ZENDATRA.AutomaticRelatedProducts.Settings" becomes
            // "~/Plugins/MelveVo.AutomaticRelatedProducts/Areas/Admin/Views/ZENDATRA.AutomaticRelatedProducts.Settings.cshtml".
            return "~/Plugins/MelveVo.AutomaticRelatedProducts/Areas/Admin/Views/" + viewName + ".cshtml";
        }

        private void CheckRegistrationOnAppKeyStatus()
        {
            // Expiry is checked first, so at most one error notification is shown and an expired
            // state hides the not-registered message.
            if (_vsn.IsExpired)
            {
                this.ErrorNotification(_localizationService.GetResource($"{ZENDATRA_SNF_MODULE_NAME}IsExpired"), true);
            }
            else if (!_vsn.IsRegisted)
            {
                this.ErrorNotification(_localizationService.GetResource($"{ZENDATRA_SNF_MODULE_NAME}NotRegistered"), true);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Also used as the response of the POST action, so the locale update and the settings load
        /// below run after every save as well.
        /// </summary>
        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
            {
                return AccessDeniedView();
            }

            //Update the lang from the ResourceString.txt
            new InstallLocaleResources("~/Plugins/MelveVo.AutomaticRelatedProducts/Areas/Admin/ResourceString.txt", false).Update();

            //load settings for a chosen store scope
            var storeScope = this._storeContext.ActiveStoreScopeConfiguration;

            // A scope of 0 means all stores; a positive scope loads values for that store.
            var relatedProductsSettings = _settingService.LoadSetting<RelatedProductsSettings>(storeScope);

            // Mapped through the admin mapper, after which the scope is stored on the model so the
            // view can tell which scope is being edited.
            var model = relatedProductsSettings.ToSettingsModel<RelatedProductsSettingsModel>();
            model.ActiveStoreScopeConfiguration = storeScope;

            //enforce non-negative values:
            if (model.BlogPageProductsPerPage < 0)
            {
                // Only the model shown on the page is clamped here; the stored value is left as it
                // is until the next save.
                model.BlogPageProductsPerPage = 0;
            }

            if (model.ProductPageBlogsPerPage < 0)
            {
                model.ProductPageBlogsPerPage = 0;
            }

            if (model.ProductPageNewsPerPage < 0)
            {
                model.ProductPageNewsPerPage = 0;
            }

            //lets be nice and autodetect whether a specific setting should be overriden for the shop being accessed/configured
            if (storeScope > 0)
            {
                // Each flag is true only when a value saved for this store exists, which lets the
                // view mark which fields override the all-stores value.
                model.Enabled_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.Enabled, storeScope);
                model.BlogPageProductsPerPage_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.BlogPageProductsPerPage, storeScope);
                model.ProductPageBlogsPerPage_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.ProductPageBlogsPerPage, storeScope);
                model.ProductPageNewsPerPage_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.ProductPageNewsPerPage, storeScope);

                model.CheckedWidgetZones_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.WidgetZones, storeScope);
                model.DisplayNews_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.DisplayNews, storeScope);
                model.DisplayBlogPosts_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.DisplayBlogPosts, storeScope);

                model.WidgetZoneProductDetailsPageForNews_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.WidgetZoneProductDetailsPageForNews, storeScope);
                model.WidgetZoneForProductDetailsPageBlogPosts_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.WidgetZoneForProductDetailsPageBlogPosts, storeScope);
                model.DisplayProducts_OverrideForStore = _settingService.SettingExists(relatedProductsSettings, x => x.DisplayProducts, storeScope);
            }

            // Zones come from the XML file on each request and are added to whatever
            // AvailableWidgetZones already holds after mapping.
            foreach (var zone in GetAvailableWidgetZones())
            {
                model.AvailableWidgetZones.Add(zone);
            }

            model.IsRegisted = _vsn.IsRegisted;
            model.StoreUrl = _vsn.StoreUrl;

            // Runs last so its notifications go along with the rendered page.
            CheckRegistrationOnAppKeyStatus();

            return View(GetViewPath("ZENDATRA.AutomaticRelatedProducts.Settings"), model);
        }

        [HttpPost]
        public IActionResult Configure(RelatedProductsSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
            {
                return AccessDeniedView();
            }

            // When validation fails, nothing is saved and every model state error becomes its own
            // error notification.
            if (ModelState.IsValid)
            {
                //get previous settings
                var storeScope = this._storeContext.ActiveStoreScopeConfiguration;

                var relatedProductsSettings = _settingService.LoadSetting<RelatedProductsSettings>(storeScope);

                // Submitted values are copied onto the loaded settings object, so any fields the
                // model does not carry keep their stored values.
                relatedProductsSettings = model.ToSettings(relatedProductsSettings);

                //enforce non-negative values:
                if (relatedProductsSettings.BlogPageProductsPerPage < 0)
                {
                    // Clamped again because posted values bypass the clamping done in the GET
                    // action.
                    relatedProductsSettings.BlogPageProductsPerPage = 0;
                }

                if (relatedProductsSettings.ProductPageBlogsPerPage < 0)
                {
                    relatedProductsSettings.ProductPageBlogsPerPage = 0;
                }

                if (relatedProductsSettings.ProductPageNewsPerPage < 0)
                {
                    relatedProductsSettings.ProductPageNewsPerPage = 0;
                }

                var checkedWidgetZones = "";
                if (model.CheckedWidgetZones != null)
                {
                    // Null selections give an empty string instead of an exception from Join.
                    checkedWidgetZones = string.Join(",", model.CheckedWidgetZones);
                }

                // A non-empty list always ends with a comma: ["a","b"] is stored as "a,b,", while
                // no selection is stored as "".
                relatedProductsSettings.WidgetZones = checkedWidgetZones + (!string.IsNullOrWhiteSpace(checkedWidgetZones) ? "," : "");

                // These two values are always saved with store id 0, so they are shared by all
                // stores whatever scope is being edited.
                _settingService.SaveSetting(relatedProductsSettings, x => x.showDebugInfo, 0, false);
                _settingService.SaveSetting(relatedProductsSettings, x => x.SerialNumber, 0, false);

                // Per nopCommerce, a value is saved for the scope when its override flag is set or
                // the scope is 0, and otherwise the store-specific value is deleted so the store
                // falls back to the all-stores value. Each call passes false for cache clearing so
                // the cache is cleared once afterwards.
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);

                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.BlogPageProductsPerPage, model.BlogPageProductsPerPage_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.ProductPageBlogsPerPage, model.ProductPageBlogsPerPage_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.ProductPageNewsPerPage, model.ProductPageNewsPerPage_OverrideForStore, storeScope, false);

                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.DisplayNews, model.DisplayNews_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.DisplayBlogPosts, model.DisplayBlogPosts_OverrideForStore, storeScope, false);

                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.WidgetZoneProductDetailsPageForNews, model.WidgetZoneProductDetailsPageForNews_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.WidgetZoneForProductDetailsPageBlogPosts, model.WidgetZoneForProductDetailsPageBlogPosts_OverrideForStore, storeScope, false);
                _settingService.SaveSettingOverridablePerStore(relatedProductsSettings, x => x.DisplayProducts, model.DisplayProducts_OverrideForStore, storeScope, false);

                //now clear settings cache
                _settingService.ClearCache();

                //we should clear cache after changing settings
                EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPattern("MelveVo.AutomaticRelatedProducts/");

                //recheck App license Key
                _vsn.RefreshRegister();

                // The success notification is only added on the valid path, before the page is
                // rebuilt.
                SuccessNotification(_localizationService.GetResource("Admin.Plugins.Saved"), true);
            }
            else
            {
                foreach (var modelStateValue in ModelState.Values)
                {
                    foreach (var error in modelStateValue.Errors)
                    {
                        ErrorNotification(error.ErrorMessage, true);
                    }
                }
            }

            // Calls the GET action directly instead of redirecting, so the page is rendered from
            // stored settings and the submitted form values are not echoed back.
            return Configure();
        }

        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
            {
                return AccessDeniedView();
            }

            // Clearing goes through the same logger instance that writes the file, using its own
            // path.
            _workerLogger.ClearLogFile();

            // Redirects back to the settings page, adding a showWorkerLogResult route value.
            return RedirectToAction("Configure", "RelatedProductsSettings", new { showWorkerLogResult = "false" });
        }

        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
            {
                return AccessDeniedView();
            }

            var filePath = _workerLogger.GetLogFilePath();

            // If the file is missing, the request is redirected back to the settings page instead
            // of returning an error.
            if (System.IO.File.Exists(filePath))
            {
                // The whole log is read into memory and sent as a plain text download under its
                // own file name.
                var bytes = System.IO.File.ReadAllBytes(filePath);
                return File(bytes, "text/plain", Path.GetFileName(filePath));
            }

            return RedirectToAction("Configure", "RelatedProductsSettings", new { showWorkerLogGetResult = "false" });
        }

        #endregion
    }
}
