using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain.Models;

namespace Torritix.Obviria.Update.Operations.Domain
{
   using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;

   /// <summary>Builds operational configurations from given base inputs.</summary>
   public class ApplicabilityConfig
   {
      private static readonly ILog Logger =
         LogManager.GetLogger(typeof(ApplicabilityConfig));
      /// <summary>
      /// All of these are static and are overwritten on every public call, so concurrent calls for
      /// different applications can overwrite each other's settings.
      /// </summary>
      private static string _appName;
      private static ProxyInfo _proxy;
      private static LegacyDcuConfigParameters _parameters;
      /// <summary>
      /// Initialize is passed this field's own value, so it always keeps the default token and no
      /// caller can cancel catalog retrieval.
      /// </summary>
      private static CancellationToken _cancellationToken;
      private static string _isvCatalogPath = null;
      private static string _pdkCatalogPath = null;

      private const string DuApplicationIdentifier = "Torritix Update";
      private const string CyberelApplicationIdentifer = "Cyberel Update";
      private const string TorritixPrecisionOptimizerIdentifier = "DPO";

      /// <summary>Retrieves the update configuration related to PDK updates for the current application.</summary>
      /// <param name="appName">The current application using this service.</param>
      /// <param name="proxy">Information about the current proxy.</param>
      /// <param name="parameters">Additional configurations,
      /// passed further into the stack.</param>
      /// <returns>The combined update configuration.</returns>
      public static LegacyDcuConfig GetPdkUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
      {
         // Initialize must run first because every builder below reads the static fields it sets.
         Initialize(appName, proxy, parameters, _cancellationToken);
         return InitializeUpdateConfig(ClientCatalogType.Pdk);
      }

      /// <summary>Retrieves the update configuration related to ISV updates for the current application.</summary>
      /// <param name="appName">The current application using this service.</param>
      /// <param name="proxy">Information about the current proxy.</param>
      /// <param name="parameters">Additional configurations,
      /// passed further into the stack.</param>
      /// <returns>The combined update configuration.</returns>
      public static LegacyDcuConfig GetIsvUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
      {
         Initialize(appName, proxy, parameters, _cancellationToken);
         return InitializeUpdateConfig(ClientCatalogType.Isv);
      }

      /// <summary>Retrieves the update configuration for caching related to Pdk updates for the current application.</summary>
      /// <param name="appName">The current application using this service.</param>
      /// <param name="proxy">Information about the current proxy.</param>
      /// <param name="parameters">Additional configurations,
      /// passed further into the stack.</param>
      /// <returns>The combined update configuration.</returns>
      public static LegacyDcuConfig GetCachingRelatedPdkUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
      {
         Initialize(appName, proxy, parameters, _cancellationToken);
         return InitializeCachingRelatedUpdateConfig(ClientCatalogType.Pdk);
      }

      /// <summary>Retrieves the update configuration for caching related to Isv updates for the current application.</summary>
      /// <param name="appName">The current application using this service.</param>
      /// <param name="proxy">Information about the current proxy.</param>
      /// <param name="parameters">Additional configurations,
      /// passed further into the stack.</param>
      /// <returns>The combined update configuration.</returns>
      public static LegacyDcuConfig GetCachingRelatedIsvUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
      {
         Initialize(appName, proxy, parameters, _cancellationToken);
         return InitializeCachingRelatedUpdateConfig(ClientCatalogType.Isv);
      }

      /// <summary>
      /// Retrieves the mandatory update configuration for the current application
      /// </summary>
      /// <param name="appName">The current application using this service.</param>
      /// <param name="proxy">Information about the current proxy.</param>
      /// <param name="parameters">Additional configurations,
      /// passed further into the stack.</param>
      /// <returns>The combined update configuration.</returns>
      public static LegacyDcuConfig GetMandatoryUpdatesConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
      {
         Initialize(appName, proxy, parameters, _cancellationToken);
         return InitializeMandatoryUpdateConfig();
      }

      /// <summary>
      /// Only the exact identifier "Torritix Update" turns on hidden-list precedence and the
      /// install delay; the match is case-sensitive.
      /// </summary>
      private static bool IsTorritixUpdate => _appName == DuApplicationIdentifier;

      #region Initialize updateconfig
      /// <summary>
      /// Sets up object state
      /// </summary>
      /// <param name="appName"></param>
      /// <param name="proxy"></param>
      /// <param name="parameters"></param>
      private static void Initialize(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters, CancellationToken cancellationToken)
      {
         _appName = appName;
         _proxy = proxy;
         _parameters = parameters;
         _cancellationToken = cancellationToken;
      }

      /// <summary>
      /// Order matters here. The two catalog-path initializers store _isvCatalogPath and
      /// _pdkCatalogPath before BaseLocationUri is computed, so GetBaseLocationUri reuses those
      /// paths instead of fetching them again.
      /// </summary>
      private static LegacyDcuConfig InitializeUpdateConfig(ClientCatalogType catalogType)
      {
         var legacyDcuConfig = new LegacyDcuConfig
         {
            CatalogType = GetCatalogType(catalogType),
            InventoryFilePath = _parameters.InventoryFilePath,
            SingleUpdateId = _parameters.ForceUpdateReleaseId,
            IsCustomListsIgnored = _parameters.IsCustomListsIgnored,
            IgnoredComponentIds = GetIgnoredComponents(),
            InstallDelayInDays = GetInstallDelay(7), // to match current default for PDK
            IsvCatalogFilePath = GetIsvCatalogPath(catalogType),
            PdkCatalogFilePath = GetPdkCatalogPath(catalogType),
            PrecedenceFlags = SetPrecendenceCapabilities(catalogType),
            PrecedenceCatalogFilePath = (catalogType == ClientCatalogType.Pdk && !IsCustomPdkCatalog(catalogType))
               ? CatalogDomain.GetPrecedenceCatalog(_appName, _proxy, _cancellationToken) : string.Empty,
            BaseLocationUri = GetBaseLocationUri(catalogType),
         };
         return legacyDcuConfig;
      }

      /// <summary>
      /// Only the fields that IsLegacyDcuConfigDirty compares are filled in, so a cache check can
      /// skip the catalog download that InitializeUpdateConfig would perform.
      /// </summary>
      private static LegacyDcuConfig InitializeCachingRelatedUpdateConfig(ClientCatalogType catalogType)
      {
         var legacyDcuConfig = new LegacyDcuConfig
         {
            PrecedenceFlags = SetPrecendenceCapabilities(catalogType),
            CatalogType = GetCatalogType(catalogType),
            InstallDelayInDays = GetInstallDelay(7), // to match current default for PDK
            SingleUpdateId = _parameters.ForceUpdateReleaseId
         };
         return legacyDcuConfig;
      }

      private static LegacyDcuConfig InitializeMandatoryUpdateConfig()
      {
         var legacyDcuConfig = new LegacyDcuConfig
         {
            InventoryFilePath = _parameters.InventoryFilePath,
            PrecedenceCatalogFilePath = CatalogDomain.GetPrecedenceCatalog(_appName, _proxy, _cancellationToken),
            BaseLocationUri = GetBaseLocationUri(ClientCatalogType.Pdk),
         };

         return legacyDcuConfig;
      }

      /// <summary>
      /// A method which returns the isv catalog type for isv configs,
      /// the custom pdk catalog type if the built config is custom catalog,
      /// else the given catalog type
      /// </summary>
      /// <param name="catalogType"></param>
      private static ClientCatalogType GetCatalogType(ClientCatalogType catalogType)
      {
         if (catalogType == ClientCatalogType.Isv)
         {
            return ClientCatalogType.Isv;
         }

         // A Pdk request is reported as CustomPdk whenever the caller passed a catalog URI or the
         // registry setting is custom.
         return IsCustomPdkCatalog(catalogType) ? ClientCatalogType.CustomPdk : catalogType;
      }

      public static bool IsCustomPdkCatalog(ClientCatalogType catalogType)
      {
         if (catalogType != ClientCatalogType.Pdk)
         {
            return false;
         }

         bool customUriHasBeenPassed = false;

         // A null URI means no custom catalog came from the caller; only the registry setting can
         // then make it custom.
         if (_parameters?.ClientCatalogUri != null)
         {
            // This is to handle older clients (189.0 and prior) who pass the "$TORRITIX$" magic string
            // to mean use Torritix catalogs, but didn't want to pass the UseTorritixCatalogUri.
            // $TORRITIX$ should no longer be used at all by any callers
            customUriHasBeenPassed = _parameters.ClientCatalogUri.ToString() != "$TORRITIX$";
         }

         return customUriHasBeenPassed || CatalogDomain.IsCatalogRegistrySettingCustom;
      }

      private static System.Uri GetBaseLocationUri(ClientCatalogType catalogType)
      {
         // A path stored by an earlier call is used ahead of a fresh lookup, and an empty string
         // counts as stored. Because the fields are static, that value may come from an earlier
         // request.
         string catalogFilePath = (catalogType == ClientCatalogType.Isv)
            ? _isvCatalogPath ?? GetIsvCatalogPath(catalogType)
            : _pdkCatalogPath ?? GetPdkCatalogPath(catalogType);

         // With no catalog path there is nothing to read a base location from, so the result is
         // null rather than an error.
         if (string.IsNullOrEmpty(catalogFilePath))
         {
            return null;
         }

         var pdkCatalog = CatalogDomain.GetCatalogInformationFromSystemCatalog(catalogFilePath);

         try
         {
            return pdkCatalog.BaseLocationUri;
         }
         catch
         {
            Logger.ActivityNormal(_appName, "Incorrect baseLocation in catalog");
            throw;
         }
      }

      private static PrecedenceFlags SetPrecendenceCapabilities(ClientCatalogType catalogType)
      {
         // What are the defaults for Isv updates (i.e. isvupdate)
         if (catalogType == ClientCatalogType.Isv)
         {
            // never compare against greenlist or hiddelist
            return PrecedenceFlags.Ignore;
         }

         // PDK is default in this code path
         var precedence =
            PrecedenceFlags.Blacklist |
            PrecedenceFlags.Greenlist;

         if (IsTorritixUpdate)
         {
            // exception, Hidden Updates by design is only for Torritix Update Client
            precedence |= PrecedenceFlags.Hiddenlist;
         }

         return precedence;
      }

      private static string GetIsvCatalogPath(ClientCatalogType catalogType)
      {
         // Any catalog type other than Isv stores an empty string. That string then takes priority
         // in GetBaseLocationUri over any later lookup.
         _isvCatalogPath = (catalogType == ClientCatalogType.Isv)
                  ? CatalogDomain.GetIsvCatalog(_appName, _proxy, _cancellationToken)
                  : string.Empty;

         return _isvCatalogPath;
      }

      private static string GetPdkCatalogPath(ClientCatalogType catalogType)
      {
         if (catalogType == ClientCatalogType.Isv)
         {
            _pdkCatalogPath = string.Empty;
         }
         else
         {
            if (_parameters.ClientCatalogUri != null)
            {
               string userCatalogPath = string.Empty;
               // For a file URI the local path is passed on; any other URI is passed as its full
               // absolute form.
               if (_parameters.ClientCatalogUri.IsFile)
               {
                  userCatalogPath = _parameters.ClientCatalogUri.LocalPath;
               }
               else
               {
                  userCatalogPath = _parameters.ClientCatalogUri.AbsoluteUri;
               }

               _pdkCatalogPath = CatalogDomain.GetSystemCatalog(_appName, _proxy, _cancellationToken, userCatalogPath);
            }
            else
            {
               _pdkCatalogPath = CatalogDomain.GetSystemCatalog(_appName, _proxy, _cancellationToken, "");
            }
         }

         return _pdkCatalogPath;
      }

      private static List<string> GetIgnoredComponents()
      {
         var isvLocks = IgnoreList.IsvLocks;

         if ((isvLocks == null) || !isvLocks.Any())
         {
            return new List<string>();
         }

         // Only the lock IDs are passed on; an empty or null lock list gives an empty list, never
         // null.
         return isvLocks.Select((isvLock) => isvLock.Id).ToList();
      }

      /// <summary>
      /// With the default cadence of 7 days the delay is 2*7+6 = 20 days.
      /// </summary>
      private static int GetInstallDelay(int catalogCadence = 7)
      {
         const int oldMinimumInstallDelay = 6;
         int installDelay =
            (2 * catalogCadence) + oldMinimumInstallDelay; // (N+N+6) days, where N=catalog release cadence

         // progressive rollout should only be enabled for DU
         if (!IsTorritixUpdate)
         {
            return 0;
         }

         var registryInstallDelay = ServiceCfg.Settings.InstallDelayInDays;
         // A value of -1 means no value has been assigned yet. AssignInstallDelay picks one and
         // writes it back to the settings, so the choice sticks for later calls.
         if (registryInstallDelay == -1)
         {
            registryInstallDelay = AssignInstallDelay(installDelay);
         }

         // The delay is returned only when the stored value is 0; any non-zero stored value gives
         // 0. This inverts the stored flag.
         if (registryInstallDelay != 0)
         {
            return 0;
         }

         return installDelay;
      }

      private static int AssignInstallDelay(int defaultDelay)
      {
         // The millisecond value, from 0 to 999, taken mod 100 falls in the range 40 to 54 for 15
         // of every 100 values, so about 15% of machines get defaultDelay stored and the rest get
         // 0.
         int target = DateTime.Now.Millisecond % 100;
         int result = (target >= 40 && target <= 54) ? defaultDelay : 0;
         ServiceCfg.Settings.InstallDelayInDays = result;
         return result;
      }
      #endregion Initialize updateconfig
   }
}
