/*
 * Describes one update package as a data contract passed between the service and its clients: its
 * identity, version strings, classification, download location with size and hash, dependencies
 * and inventory match. The constructor sets every property; after that only SortOrder has a public
 * setter. Equality and the hash code both use exactly Identifier, ReleaseId, VendorVersion and
 * PluginId. So two infos for the same release match in lists and hash sets even when other fields,
 * such as File, Criticality or SortOrder, differ. IsvDevice compares its Updates arrays through
 * this Equals.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Torritix.Obviria.FrameworkCore;

    /// <summary>
    /// One applicable update package as the service reports it and the clients send it back.
    /// Two infos are equal when they name the same release (Identifier, ReleaseId, VendorVersion
    /// and PluginId): the downloaded copy, whose File is a local path, equals the scanned one, and
    /// a package sent back by a client equals the service's own.
    /// </summary>
    [Serializable]
    [DataContract(Name = "TorritixUpdatePackageInfo")]
    public class TorritixUpdatePackageInfo
    {
        /// <summary>
        /// Identifier alone does not decide equality: the same Identifier with a different
        /// ReleaseId, VendorVersion or PluginId is a different package.
        /// </summary>
        [DataMember(Name = "Identifier")]
        public Guid Identifier { get; protected set; }

        /// <summary>
        /// Compared with the string == operator, so the match is ordinal and case-sensitive: "A01"
        /// does not equal "a01", while two nulls are equal.
        /// </summary>
        [DataMember(Name = "ReleaseId")]
        public string ReleaseId { get; protected set; }

        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        /// <summary>
        /// Part of equality, unlike TorritixVersion below, so infos that differ only in
        /// TorritixVersion are equal.
        /// </summary>
        [DataMember(Name = "VendorVersion")]
        public string VendorVersion { get; protected set; }

        [DataMember(Name = "TorritixVersion")]
        public string TorritixVersion { get; protected set; }

        [DataMember(Name = "ReleaseDate")]
        public string ReleaseDate { get; protected set; }

        [DataMember(Name = "Criticality")]
        public Criticality Criticality { get; protected set; }

        [DataMember(Name = "ComponentType")]
        public ComponentType ComponentType { get; protected set; }

        [DataMember(Name = "Category")]
        public Category Category { get; protected set; }

        [DataMember(Name = "IsInventoryComponent")]
        public bool IsInventoryComponent { get; protected set; }

        [DataMember(Name = "IsIsvLocked")]
        public bool IsIsvLocked { get; protected set; }

        /// <summary>
        /// DownloadUri and File play no part in equality, so an info whose File changed to a local
        /// path still equals the scanned one.
        /// </summary>
        [DataMember(Name = "DownloadUri")]
        public Uri DownloadUri { get; protected set; }

        /// <summary>
        /// The catalog's relative path; the local path once downloaded.
        /// </summary>
        [DataMember(Name = "File")]
        public string File { get; protected set; }

        [DataMember(Name = "FileSize")]
        public long FileSize { get; protected set; }

        /// <summary>
        /// FileSize, HashValue and HashAlgorithm travel with the package but play no part in
        /// equality or hashing.
        /// </summary>
        [DataMember(Name = "HashValue")]
        public string HashValue { get; protected set; }

        [DataMember(Name = "HashAlgorithm")]
        public HashAlgorithm HashAlgorithm { get; protected set; }

        [DataMember(Name = "Description")]
        public string Description { get; protected set; }

        /// <summary>
        /// Stored independently of HasDependency and IsDependency; the constructor does not derive
        /// one from the other.
        /// </summary>
        [DataMember(Name = "Dependencies")]
        public UpdateDependency Dependencies { get; protected set; }

        [DataMember(Name = "HasDependency")]
        public bool HasDependency { get; protected set; }

        [DataMember(Name = "IsDependency")]
        public bool IsDependency { get; protected set; }

        [DataMember(Name = "IsDockUpdate")]
        public bool IsDockUpdate { get; protected set; }

        [DataMember(Name = "IsRebootRequiredToContinue")]
        public bool IsRebootRequiredToContinue { get; protected set; }

        [DataMember(Name = "ImportantInfoUrl")]
        public Uri ImportantInfoUrl { get; protected set; }

        /// <summary>
        /// Null when the constructor's optional argument is omitted.
        /// </summary>
        [DataMember(Name = "ComponentIdMatchingInventory")]
        public uint? ComponentIdMatchingInventory { get; protected set; }

        [DataMember(Name = "InventoryVersion")]
        public string InventoryVersion { get; protected set; }

        /// <summary>
        /// SharedModules and Certifications are null, not empty lists, when their constructor
        /// arguments are omitted.
        /// </summary>
        [DataMember(Name = "SharedModules")]
        public List<string> SharedModules { get; protected set; }

        [DataMember(Name = "Certifications")]
        public List<ISVCertification> Certifications { get; protected set; }

        /// <summary>
        /// The plugin that reports the package; null for catalog packages.
        /// </summary>
        [DataMember(Name = "PluginId")]
        public Guid? PluginId { get; protected set; }

        /// <summary>
        /// Install order among packages of one group; lower installs first.
        /// </summary>
        [DataMember(Name = "SortOrder")]
        public int SortOrder { get; set; }

        /// <summary>
        /// Assigns each argument to its property without checks; the last five arguments are
        /// optional and default to null. The final one, pluginComponentUniqueID, becomes PluginId,
        /// so a caller that omits it gets an info whose PluginId is null.
        /// </summary>
        public TorritixUpdatePackageInfo(Guid identifier, string releaseId, string name, string vendorVersion, string torritixVersion, string releaseDate,
            Criticality criticality, ComponentType componentType, Category category, bool isInventoryComponent, bool isIsvLocked, Uri downloadUri, string file,
            long fileSize, string hashValue, HashAlgorithm hashAlgorithm, string description, UpdateDependency dependencies, bool hasDependency,
            bool isDependency, bool isDockUpdate, bool isRebootRequiredToContinue, Uri importantInfoUrl,
            uint? componentIdMatchingInventory = null, string inventoryVersion = null, List<string> sharedModules = null,
            List<ISVCertification> certifications = null, Guid? pluginComponentUniqueID = null)
        {
            this.Identifier = identifier;
            this.ReleaseId = releaseId;
            this.Name = name;
            this.VendorVersion = vendorVersion;
            this.TorritixVersion = torritixVersion;
            this.ReleaseDate = releaseDate;
            this.Criticality = criticality;
            this.ComponentType = componentType;
            this.Category = category;
            this.IsInventoryComponent = isInventoryComponent;
            this.IsIsvLocked = isIsvLocked;
            this.DownloadUri = downloadUri;
            this.File = file;
            this.FileSize = fileSize;
            this.HashValue = hashValue;
            this.HashAlgorithm = hashAlgorithm;
            this.Description = description;
            this.Dependencies = dependencies;
            this.HasDependency = hasDependency;
            this.IsDependency = isDependency;
            this.IsDockUpdate = isDockUpdate;
            this.IsRebootRequiredToContinue = isRebootRequiredToContinue;
            this.ImportantInfoUrl = importantInfoUrl;
            this.ComponentIdMatchingInventory = componentIdMatchingInventory;
            this.InventoryVersion = inventoryVersion;
            this.SharedModules = sharedModules;
            this.Certifications = certifications;
            this.PluginId = pluginComponentUniqueID;
        }

        /// <summary>
        /// ObjectEx.CombineHashCode runs over the same four fields that Equals compares, so equal
        /// infos get equal hashes. SortOrder, the only publicly settable property, is left out, so
        /// setting it on an info already in a hash set keeps that info findable.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectEx.CombineHashCode(
                this.Identifier,
                this.ReleaseId,
                this.VendorVersion,
                this.PluginId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            TorritixUpdatePackageInfo rhs = obj as TorritixUpdatePackageInfo;

            // PluginId is a Guid?, so == is true when both are null or both hold the same Guid,
            // and false when only one is null. So an info with no plugin never equals a plugin's
            // info that matches on the other three fields.
            return rhs != null
                && rhs.Identifier == this.Identifier
                && rhs.ReleaseId == this.ReleaseId
                && rhs.VendorVersion == this.VendorVersion
                && rhs.PluginId == this.PluginId;
        }
    }
}
