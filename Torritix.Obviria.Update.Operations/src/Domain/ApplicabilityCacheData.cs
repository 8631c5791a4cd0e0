/*
 * Keeps one time-limited applicability result per catalog type, so repeated scans can reuse
 * earlier work. ApplicabilityCachesManager returns the single ApplicabilityCache for a
 * CacheCatalogType, creating it on first request. Callers ask IsEmptyExpiredOrDirty with the
 * configuration of the current request and, when it returns false, reuse GetData. Otherwise they
 * compute fresh data and store it with SetData, which records the configuration that produced it
 * and starts the expiry clock from ServiceCfg.Applicability.CacheTimeoutPeriod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Plugin;


namespace Torritix.Obviria.Update.Operations.Domain
{
   /// <summary>
   /// Snapshot of the inputs that produced a cached result; only CatalogsPath and four
   /// LegacyDcuConfig fields are compared to decide whether the cache is stale.
   /// </summary>
   public class ApplicabilityCacheConfig
   {
      [XmlArrayItem(ElementName = "CatalogPath")]
      public string[] CatalogsPath { get; set; }

      public Models.LegacyDcuConfig LegacyDcuConfig;
   }

   /// <summary>
   /// Result bundle; which members must be non-null depends on the cache's catalog type (see
   /// ValidateApplicabilityCacheDataObject).
   /// </summary>
   class ApplicabilityCacheData
   {
      public List<TorritixUpdatePackageInfo> TorritixUpdatePackageInfoList { get; protected set; }
      public PluginManager LocalPluginManager { get; protected set; }
      public Dictionary<Guid, ComponentRequestInfo> ComponentRequestInfoDictionary { get; protected set; }
      public List<IsvDevice> IsvDevicesList { get; protected set; }

      public ApplicabilityCacheData(List<TorritixUpdatePackageInfo> torritixUpdatePackageInfoList, PluginManager localPluginManager,
         Dictionary<Guid, ComponentRequestInfo> componentRequestInfoDictionary, List<IsvDevice> isvDevicesList)
      {
         TorritixUpdatePackageInfoList = torritixUpdatePackageInfoList;
         LocalPluginManager = localPluginManager;
         ComponentRequestInfoDictionary = componentRequestInfoDictionary;
         IsvDevicesList = isvDevicesList;
      }
   }


   class ApplicabilityCache
   {
      private readonly CacheCatalogType _CacheCatalogType;
      /// <summary>
      /// Not cleared by ClearCache; every reader checks _IsCacheEmpty first, so a stale value is
      /// never used.
      /// </summary>
      DateTime _ExpirationTime;

      ApplicabilityCacheConfig _ApplicabilityCacheConfig;
      ApplicabilityCacheData _CachedApplicabilityCacheData;

      bool _IsCacheEmpty = true;

      public ApplicabilityCache(CacheCatalogType cacheCatalogType)
      {
         _CacheCatalogType = cacheCatalogType;
      }

      /// <summary>
      /// Slides the expiry window forward from now without touching the data; does nothing on an
      /// empty cache.
      /// </summary>
      public void ResetExpirationTime()
      {
         if (!_IsCacheEmpty)
         {
            _ExpirationTime = DateTime.Now.AddSeconds(GetTimeoutPeriod());
         }
      }

      public bool IsEmpty()
      {
         return _IsCacheEmpty;
      }

      public bool IsEmptyExpiredOrDirty(ApplicabilityCacheConfig applicabilityCacheConfig)
      {
         if (applicabilityCacheConfig == null)
         {
            throw new ArgumentNullException("applicabilityCacheConfig");
         }

         // Order matters: when the cache is empty, _ApplicabilityCacheConfig is null, and
         // short-circuiting skips IsConfigDirty, which would dereference it. A zero timeout makes
         // the data count as expired immediately, since expiry equals the store time.
         return _IsCacheEmpty || _ExpirationTime <= DateTime.Now ||
            IsConfigDirty(applicabilityCacheConfig, _ApplicabilityCacheConfig);
      }

      public CacheCatalogType GetCacheCatalogType()
      {
         return _CacheCatalogType;
      }

      /// <summary>
      /// Returns null rather than leftover data once the cache is empty.
      /// </summary>
      public ApplicabilityCacheData GetData()
      {
         if (!_IsCacheEmpty)
         {
            return _CachedApplicabilityCacheData;
         }

         return null;
      }

      public void SetData(ApplicabilityCacheConfig applicabilityCacheConfig, ApplicabilityCacheData applicabilityCacheData)
      {
         if (applicabilityCacheConfig == null)
         {
            throw new ArgumentNullException("applicabilityCacheConfig");
         }

         if (applicabilityCacheData == null)
         {
            throw new ArgumentNullException("applicabilityCacheData");
         }

         // Runs before any field is assigned, so data that fails validation never replaces what is
         // already stored.
         ValidateApplicabilityCacheDataObject(applicabilityCacheData);

         _ApplicabilityCacheConfig = applicabilityCacheConfig;
         _CachedApplicabilityCacheData = applicabilityCacheData;
         _ExpirationTime = DateTime.Now.AddSeconds(GetTimeoutPeriod());
         _IsCacheEmpty = false;
      }

      /// <summary>
      /// Data can be set again afterwards; SetData starts a fresh expiry window.
      /// </summary>
      public void ClearCache()
      {
         _IsCacheEmpty = true;
         _ApplicabilityCacheConfig = null;
         _CachedApplicabilityCacheData = null;
      }

      /// <summary>
      /// Whole seconds of the configured timeout; a negative span throws instead of producing an
      /// already-expired window.
      /// </summary>
      private int GetTimeoutPeriod()
      {
         TimeSpan timeSpan = ServiceCfg.Applicability.CacheTimeoutPeriod;

         if (timeSpan.TotalSeconds < 0)
         {
            throw new ArgumentException(string.Format("The value (which is '{0}') "
               + "of the timeout period in the registry is invalid. Value cannot be negative.", timeSpan));
         }

         // The cast truncates, e.g. 90.7 seconds gives 90.
         int timeoutPeriod = (int)timeSpan.TotalSeconds;

         return timeoutPeriod;
      }

      /// <summary>
      /// Pdk caches require the package list and Isv caches require the device list; the other
      /// members may be null. Any other catalog type cannot store data at all.
      /// </summary>
      private void ValidateApplicabilityCacheDataObject(ApplicabilityCacheData applicabilityCacheData)
      {
         switch (_CacheCatalogType)
         {
            case CacheCatalogType.Pdk:
               if (applicabilityCacheData.TorritixUpdatePackageInfoList == null)
               {
                  throw new ArgumentNullException(string.Format("'{0}' member cannot be null ", "TorritixUpdatePackageInfoList") 
                     + string.Format("when the catalog type of the cache is {0}", _CacheCatalogType));
               }
               
               break;

            case CacheCatalogType.Isv:
               if (applicabilityCacheData.IsvDevicesList == null)
               {
                  throw new ArgumentNullException(string.Format("'{0}' member cannot be null ", "IsvDevicesList") 
                     + string.Format("when the catalog type of the cache is {0}", _CacheCatalogType));
               }

               break;

            default:
               throw new NotSupportedException(string.Format("Unsupported cache catalog type {0}", _CacheCatalogType));
         }
      }

      private bool IsConfigDirty(ApplicabilityCacheConfig applicabilityCacheConfig, ApplicabilityCacheConfig cachedApplicabilityCacheConfig)
      {
         if (IsLegacyDcuConfigDirty(applicabilityCacheConfig.LegacyDcuConfig, cachedApplicabilityCacheConfig.LegacyDcuConfig))
         {
            return true;
         }

         if (!AreListSequencesEqual(applicabilityCacheConfig.CatalogsPath, cachedApplicabilityCacheConfig.CatalogsPath))
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Both null counts as clean, exactly one null as dirty; otherwise only catalog type, install
      /// delay, precedence flags and single update id are compared, and differences in other
      /// members are ignored.
      /// </summary>
      private static bool IsLegacyDcuConfigDirty(Models.LegacyDcuConfig legacyDcuConfig, Models.LegacyDcuConfig cachedLegacyDcuConfig)
      {
         if (legacyDcuConfig == null || cachedLegacyDcuConfig == null)
         {
            return !(legacyDcuConfig == null && cachedLegacyDcuConfig == null);
         }

         if (legacyDcuConfig.CatalogType != cachedLegacyDcuConfig.CatalogType)
         {
            return true;
         }

         if (legacyDcuConfig.InstallDelayInDays != cachedLegacyDcuConfig.InstallDelayInDays)
         {
            return true;
         }

         if (legacyDcuConfig.PrecedenceFlags != cachedLegacyDcuConfig.PrecedenceFlags)
         {
            return true;
         }

         if (legacyDcuConfig.SingleUpdateId != cachedLegacyDcuConfig.SingleUpdateId)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Order-sensitive, case-sensitive element comparison: {"a","b"} against {"b","a"} is unequal
      /// and marks the config dirty. Two null arrays are equal; null against an empty array is not.
      /// </summary>
      private bool AreListSequencesEqual(string[] list1, string[] list2)
      {
         if (list1 == null || list2 == null)
         {
            return list1 == null && list2 == null;
         }

         return list1.SequenceEqual(list2);
      }
   }

   /// <summary>
   /// Process-wide registry holding at most one cache per catalog type, so all callers share state.
   /// </summary>
   static class ApplicabilityCachesManager
   {
      private static readonly List<ApplicabilityCache> _ApplicabilityCacheList = new List<ApplicabilityCache>();

      /// <summary>
      /// Linear search returns the existing cache for the type; only when none matches is a new
      /// empty one added, so later calls with the same type get that same instance.
      /// </summary>
      public static ApplicabilityCache GetCacheInstance(CacheCatalogType cacheCatalogType)
      {
         if (_ApplicabilityCacheList.Count > 0)
         {
            foreach (var applicabilityCache in _ApplicabilityCacheList)
            {
               if (cacheCatalogType == applicabilityCache.GetCacheCatalogType())
               {
                  return applicabilityCache;
               }
            }
         }

         var newApplicabilityCache = new ApplicabilityCache(cacheCatalogType);

         _ApplicabilityCacheList.Add(newApplicabilityCache);

         return newApplicabilityCache;
      }
   }
}
