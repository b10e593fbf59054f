/*
 * Serves the plugin's admin settings page and its log and trial actions, with every action first
 * requiring the ManageSettings permission. The GET Configure loads the settings for the active
 * store scope into a model, adds per-store override flags, widget zone names read from an XML
 * file, and licence details from the injected TestDataPlugin. The POST Configure writes the model
 * back, clears caches and then calls the GET action to render the page again. Feedback reaches the
 * admin through notification messages.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Controllers.Admin
{
	/// <summary>
	/// Admin controller whose actions all return the access-denied view when the current user lacks
	/// the ManageSettings permission.
	/// </summary>
	public class RelatedProductsSettingsController : BaseAdminController
	{
		#region Constructors

		private const string prefix = "MelveVo.AutomaticRelatedProducts.";
		private readonly ISettingService _settingService;
		private readonly ILocalizationService _localizationService;
		private readonly INotificationService _notificationService;
		private readonly IPermissionService _permissionService;
		private readonly IStoreContext _storeContext;

		private readonly TestDataPlugin _vsn;
		/// <summary>
		/// Read once from the injected settings in the constructor, so a changed value only takes
		/// effect in later controller instances.
		/// </summary>
		private readonly bool _showDebugInfo;
		private readonly ZENDATRALogger _zendatraLogger;

		public RelatedProductsSettingsController(
			ISettingService settingService,
			ILocalizationService localizationService,
			INotificationService notificationService,
			IPermissionService permissionService,
			IStoreContext storeContext,
			RelatedProductsSettings pluginSettings,
			TestDataPlugin vsn,
			ZENDATRALogger zendatraLogger)
		{
			_settingService = settingService;
			_localizationService = localizationService;
			_notificationService = notificationService;
			_permissionService = permissionService;
			_storeContext = storeContext;
			_vsn = vsn;
			_showDebugInfo = pluginSettings.showDebugInfo;
			_zendatraLogger = zendatraLogger;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Queues an error notification; by default it is kept for the next request as well, so it
		/// survives the redirects used by the actions below.
		/// </summary>
		private void ErrorMessage(string message, bool persistForTheNextRequest = true)
		{
			_notificationService.ErrorNotification(message, persistForTheNextRequest);
		}

		private void SuccessMessage(string message, bool persistForTheNextRequest = true)
		{
			_notificationService.SuccessNotification(message, persistForTheNextRequest);
		}

		/// <summary>
		/// Returns the text content of every text node in cms.widgetzones.xml, in document order;
		/// element names and attributes are ignored.
		/// </summary>
		private async Task<IList<string>> GetCMSWidgetZonesFromFileAsync()
		{
			var result = new List<string>();

			var fileName = EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/Plugins/MelveVo.AutomaticRelatedProducts/Content/cms.widgetzones.xml");

			try
			{
				using (var xmlTextReader = new XmlTextReader(fileName))
				{
					// Stops the reader from resolving external DTDs or entities referenced by the
					// file.
					xmlTextReader.XmlResolver = null;
					while (xmlTextReader.Read())
					{
						switch (xmlTextReader.NodeType)
						{
							// Whitespace between elements is reported as a different node type, so
							// it never becomes a zone name.
							case XmlNodeType.Text:
								result.Add(xmlTextReader.Value);
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On a read or parse failure the exception is logged when a logger resolves, and
				// the zones collected before the failure are still returned.
				var logger = EngineContext.Current.Resolve<ILogger>();
				if (logger != null)
				{
					await logger.ErrorAsync(ex.Message, ex, null);
				}
			}

			return result;
		}

		/// <summary>
		/// For example "Admin/X" becomes
		/// "~/Plugins/MelveVo.AutomaticRelatedProducts/Views/Admin/X.cshtml".
		/// </summary>
		private string GetViewPath(string viewName)
		{
			return "~/Plugins/MelveVo.AutomaticRelatedProducts/Views/" + viewName + ".cshtml";
		}

		#endregion

		#region Actions

		public async Task<IActionResult> Configure()
		{
			if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
				return AccessDeniedView();

			await InstallLocaleResources.UpdateAsync();

			// Scope 0 means the all-stores configuration; a positive value is a specific store id.
			var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
			var settings = await _settingService.LoadSettingAsync<RelatedProductsSettings>(storeScope);

			var model = settings.ToSettingsModel<RelatedProductsSettingsModel>();
			model.ActiveStoreScopeConfiguration = storeScope;

			// Negative counts are shown as 0, so the page never displays a negative per-page
			// value.
			if (model.BlogPageProductsPerPage < 0)
				model.BlogPageProductsPerPage = 0;

			if (model.ProductPageBlogsPerPage < 0)
				model.ProductPageBlogsPerPage = 0;

			if (model.ProductPageNewsPerPage < 0)
				model.ProductPageNewsPerPage = 0;

			// Override flags only matter for a specific store; each one is true when that store
			// has its own stored value for the setting.
			if (storeScope > 0)
			{
				model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Enabled, storeScope);
				model.BlogPageProductsPerPage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.BlogPageProductsPerPage, storeScope);
				model.ProductPageBlogsPerPage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ProductPageBlogsPerPage, storeScope);
				model.ProductPageNewsPerPage_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ProductPageNewsPerPage, storeScope);
				model.CheckedWidgetZones_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.WidgetZones, storeScope);

				model.DisplayNews_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DisplayNews, storeScope);
				model.DisplayBlogPosts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DisplayBlogPosts, storeScope);
				model.WidgetZoneProductDetailsPageForNews_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.WidgetZoneProductDetailsPageForNews, storeScope);
				model.WidgetZoneForProductDetailsPageBlogPosts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.WidgetZoneForProductDetailsPageBlogPosts, storeScope);
				model.DisplayProducts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DisplayProducts, storeScope);
			}

			foreach (var item in await GetCMSWidgetZonesFromFileAsync())
				model.AvailableWidgetZones.Add(item);

			model.LicenseStatus = await _vsn.GetLicenseStatusAsync();
			model.StoreUrl = await _vsn.GetStoreUrlAsync();
			model.TrialPeriodEnd = _vsn.GetTrialPeriodEnd();

			// Shows the licence message as an error notification only when the text is non-empty.
			await GetMessageAboutLicenceAsync();

			return View(GetViewPath("Admin/RelatedProducts/RelatedProductsSettings"), model);
		}

		[HttpPost]
		public async Task<IActionResult> Configure(RelatedProductsSettingsModel model)
		{
			if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
				return AccessDeniedView();

			if (ModelState.IsValid)
			{
				var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
				var settings = await _settingService.LoadSettingAsync<RelatedProductsSettings>(storeScope);

				// The model's values are copied onto the settings loaded for the same scope, so
				// the later per-store saves use the submitted values.
				settings = model.ToSettings(settings);

				if (settings.BlogPageProductsPerPage < 0)
					settings.BlogPageProductsPerPage = 0;

				if (settings.ProductPageBlogsPerPage < 0)
					settings.ProductPageBlogsPerPage = 0;

				if (settings.ProductPageNewsPerPage < 0)
					settings.ProductPageNewsPerPage = 0;

				// The checked zones are joined with commas and given a trailing comma, so
				// ["A","B"] becomes "A,B," and no selection gives an empty string.
				string zones = "";				
				if (model.CheckedWidgetZones != null)
				{
					zones = string.Join(",", model.CheckedWidgetZones);
				}
				settings.WidgetZones = zones + (!string.IsNullOrWhiteSpace(zones) ? "," : "");
				
				// These two values are saved under store id 0 whatever the active scope, so they
				// are shared by all stores; false defers cache clearing to the single clear after
				// all saves.
				await _settingService.SaveSettingAsync(settings, x => x.showDebugInfo, 0, false);
				await _settingService.SaveSettingAsync(settings, x => x.SerialNumber, 0, false);

				// For each setting, the value is saved for the scope when the scope is all stores
				// or its override box was ticked; otherwise the store-specific value is removed,
				// so the store inherits the all-stores value.
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.BlogPageProductsPerPage, model.BlogPageProductsPerPage_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ProductPageBlogsPerPage, model.ProductPageBlogsPerPage_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ProductPageNewsPerPage, model.ProductPageNewsPerPage_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WidgetZones, model.CheckedWidgetZones_OverrideForStore, storeScope, false);

				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DisplayNews, model.DisplayNews_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DisplayBlogPosts, model.DisplayBlogPosts_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WidgetZoneProductDetailsPageForNews, model.WidgetZoneProductDetailsPageForNews_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WidgetZoneForProductDetailsPageBlogPosts, model.WidgetZoneForProductDetailsPageBlogPosts_OverrideForStore, storeScope, false);
				await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DisplayProducts, model.DisplayProducts_OverrideForStore, storeScope, false);

				// Clearing here, once, makes the deferred saves visible, and removing entries
				// under the plugin's key prefix drops data cached from the old settings.
				await _settingService.ClearCacheAsync();

				await EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync("MelveVo.AutomaticRelatedProducts");
				await _vsn.RefreshRegisterAsync();

				SuccessMessage(await _localizationService.GetResourceAsync("MelveVo.AutomaticRelatedProducts.Message.SettingsSaved"));
			}
			else
			{
				// Every validation error of every field becomes its own error notification, and
				// nothing is saved.
				foreach (var modelState in ModelState.Values)
					foreach (var error in modelState.Errors)
						ErrorMessage(error.ErrorMessage);
			}

			// Calling the GET action reloads the saved values, so the page shows the stored,
			// clamped settings rather than the raw posted ones.
			return await Configure();
		}

		public async Task<IActionResult> ClearLogFile()
		{
			if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
				return AccessDeniedView();

			// Empties the plugin log and returns to the settings page.
			_zendatraLogger.ClearLogFile();

			return RedirectToAction("Configure", "RelatedProductsSettings", new { area = "Admin" });
		}

		public async Task<IActionResult> GetLogFile()
		{
			if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
				return AccessDeniedView();

			// When the logger returns no bytes, no download is sent and the admin is redirected to
			// the settings page instead.
			var bytes = await _zendatraLogger.ReadAllBytesAsync();
			if (bytes != null)
			{
				// The download is named after the file part of the log path and served as UTF-8
				// HTML.
				return File(bytes, "text/html;charset=utf-8;", Path.GetFileName(_zendatraLogger.GetLogFilePath()));
			}

			return RedirectToAction("Configure", "RelatedProductsSettings", new { area = "Admin" });
		}

		public async Task<IActionResult> ExtendTrial()
		{
			if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
				return AccessDeniedView();

			// On success a notification confirms the renewal; on failure the debug text is logged
			// (only when debug info is on) and each reported error becomes its own notification.
			if (await _vsn.RenewTrialPeriodAsync())
			{
				SuccessMessage(await _localizationService.GetResourceAsync("MelveVo.AutomaticRelatedProducts.Message.TrialPeriodRenewedSuccessfully"));
			}
			else
			{
				await LogMessageAsync(_vsn.GetDebug());
				if (_vsn.HasErrors())
				{
					foreach (var item in _vsn.GetErrors())
					{
						ErrorMessage(item);
					}
				}
			}

			return RedirectToAction("Configure", "RelatedProductsSettings", new { area = "Admin" });
		}

		#endregion

		#region Common

		/// <summary>
		/// Writes to the plugin log only when showDebugInfo was set when the controller was built;
		/// otherwise the message is dropped.
		/// </summary>
		private async Task LogMessageAsync(string message)
		{
			if (_showDebugInfo)
			{
				await _zendatraLogger.LogMessageAsync(message);
			}
		}

		private async Task GetMessageAboutLicenceAsync()
		{
			var errorText = await _vsn.GetMessageAboutLicenceAsync();
			if (!string.IsNullOrEmpty(errorText))
			{
				ErrorMessage(errorText);
			}
		}

		#endregion
	}
}
