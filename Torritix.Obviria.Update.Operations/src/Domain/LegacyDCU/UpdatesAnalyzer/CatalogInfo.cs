/*
 * Reads a software component catalog manifest from XML, choosing the PDK path or the ISV path by
 * catalog type, and falls back to an empty manifest when the chosen catalog has no components.
 * Components from an ISV catalog are flagged as ISV updates before they are returned. An instance
 * holds one manifest in Manifest. GetComponents handles a null manifest, while
 * GetComponentByIdentifier searches top-level and prerequisite components together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    public class CatalogInfo
    {
        internal CatalogInfo()
        {
        }

        public DupCatalogManifest Manifest { get; set; }

        public static DupCatalogManifest LoadCatalogFile(string catalogPath, string isvCatalogPath, ClientCatalogType catalogType)
        {
            try
            {
                DupCatalogManifest pdkManifest = null;
                bool pdkHasComponents = false;

                if (catalogType == ClientCatalogType.Pdk || catalogType == ClientCatalogType.CustomPdk)
                {
                    pdkManifest = XmlSerialized.LoadFromFile<DupCatalogManifest>(catalogPath);
                    pdkManifest.FilePath = catalogPath;
                    // A null component list makes the lifted comparison null > 0 evaluate to
                    // false, so such a catalog counts as empty.
                    pdkHasComponents = pdkManifest.SoftwareComponents?.Count > 0;
                }

                DupCatalogManifest isvManifest = null;
                bool isvHasComponents = false;
                if (catalogType == ClientCatalogType.Isv)
                {
                    isvManifest = XmlSerialized.LoadFromFile<DupCatalogManifest>(isvCatalogPath);
                    isvHasComponents = isvManifest?.SoftwareComponents?.Count > 0;
                }

                // A catalog type other than Pdk, CustomPdk or Isv, or a catalog with zero
                // components, falls through to the empty manifest below.
                switch (catalogType)
                {
                    case ClientCatalogType.Pdk:
                    case ClientCatalogType.CustomPdk:
                        if (pdkHasComponents)
                        {
                            return pdkManifest;
                        }
                        break;
                    case ClientCatalogType.Isv:
                        if (isvHasComponents)
                        {
                            isvManifest.SoftwareComponents.ForEach(component => component.IsvUpdate = true);
                            return isvManifest;
                        }
                        break;
                }

                Trace.WriteLine("No valid data found. Returning an empty manifest.");
                return new DupCatalogManifest();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // The bare throw rethrows after tracing, which keeps the original stack trace for
                // the caller.
                throw;
            }
        }

        public List<SoftwareComponent> GetComponents()
        {
            List<SoftwareComponent> components = new List<SoftwareComponent>();

            if (Manifest == null)
            {
                return components;
            }

            Manifest.SoftwareComponents.ForEach(component =>
            {
                // A component whose manifest path contains ".." is left out, and the result is a
                // new list, so callers can change it without changing the manifest.
                if (!component.ManifestPath.Contains(".."))
                {
                    components.Add(component);
                }
            });

            return components;
        }

        public SoftwareComponent GetComponentByIdentifier(string id)
        {
            List<SoftwareComponent> components = new List<SoftwareComponent>();
            // Top-level components are added before prerequisites, so when an identifier appears
            // in both, the top-level one is returned; with no match the result is null.
            components.AddRange(this.Manifest.SoftwareComponents);
            components.AddRange(this.Manifest.Prerequisites.SoftwareComponents);
            return components.FirstOrDefault(component => component.Identifier == id);
        }
    }
}
