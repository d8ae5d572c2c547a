/*
 * Wraps the NuGet client libraries to query a v3 feed for package metadata, dependency groups and
 * available versions. Every method builds its own source repository and cache context per call,
 * using DefaultNugetAddress when no URL is passed. Nothing is shared between calls except the
 * single instance that Instance hands out. FillMetadataAsync turns an id and version into a
 * DependencyItem, GetDependencyDataAsync gives a package's dependency group for a framework, and
 * GetLowestVersionAsync settles ranges with no minimum; the crawler in Program combines all three.
 * Errors from the feed or from version parsing are not caught here and reach the caller.
 */
using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Janus.Core.Models;

namespace Janus.Parsers.DotnetCoreNuget.NugetAPI {
    /// <summary>
    /// Singleton, Default is: https://api.nuget.org/v3/index.json
    /// </summary>
    class NugetWrapper {
        /// <summary>
        /// Created on the first read of Instance and kept for the rest of the process.
        /// </summary>
        private static NugetWrapper _instance = null;

        private NugetWrapper() {
        }

        /// <summary>
        /// Prints all suitable info on console output.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        public async Task PrintMetadataAsync(string packageName, string repositoryUrl = null) {
            ILogger logger = NullLogger.Instance;
            var cancellationToken = CancellationToken.None;
            using SourceCacheContext cache = new SourceCacheContext();

            SourceRepository repository = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);
            PackageMetadataResource packageMetadataResource = await repository.GetResourceAsync<PackageMetadataResource>();
            // The flags include prerelease versions and exclude unlisted ones, so one block is
            // printed for each listed release or prerelease.
            var results = await packageMetadataResource.GetMetadataAsync(packageName, true, false, cache, logger, cancellationToken);
            foreach (var metadatum in results) {
                System.Console.WriteLine($"Version: {metadatum.Identity.Version}");
                System.Console.WriteLine($"Listed: {metadatum.IsListed}");
                System.Console.WriteLine($"Tags: {metadatum.Tags}");
                System.Console.WriteLine($"Description: {metadatum.Description}");
                System.Console.WriteLine($"Authors: {metadatum.Authors}");
                System.Console.WriteLine($"DependencySets: {metadatum.DependencySets}");
                System.Console.WriteLine($"DownloadCount: {metadatum.DownloadCount}");
                System.Console.WriteLine($"IconUrl: {metadatum.IconUrl}");
                System.Console.WriteLine($"Identity: {metadatum.Identity}");
                System.Console.WriteLine($"IsListed: {metadatum.IsListed}");
                System.Console.WriteLine($"LicenseMetadata: {metadatum.LicenseMetadata}");
                System.Console.WriteLine($"LicenseUrl: {metadatum.LicenseUrl}");
                System.Console.WriteLine($"Owners: {metadatum.Owners}");
                System.Console.WriteLine($"PackageDetailsUrl: {metadatum.PackageDetailsUrl}");
                System.Console.WriteLine($"PrefixReserved: {metadatum.PrefixReserved}");
                System.Console.WriteLine($"ProjectUrl: {metadatum.ProjectUrl}");
                System.Console.WriteLine($"Published: {metadatum.Published}");
                System.Console.WriteLine($"ReadmeUrl: {metadatum.ReadmeUrl}");
                System.Console.WriteLine($"ReportAbuseUrl: {metadatum.ReportAbuseUrl}");
                System.Console.WriteLine($"RequireLicenseAcceptance: {metadatum.RequireLicenseAcceptance}");
                System.Console.WriteLine($"Summary: {metadatum.Summary}");
                System.Console.WriteLine($"Tags: {metadatum.Tags}");
                System.Console.WriteLine($"Title: {metadatum.Title}");
                System.Console.WriteLine($"Vulnerabilities: {metadatum.Vulnerabilities}");
                System.Console.WriteLine("--------------------------------------------------------------");
            }
        }

        /// <summary>
        /// Gets the Nuget metadata of given version.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="packageVersion">Version of the package.</param>
        /// <returns>IPackageSearchMetadata instance</returns>
        public async Task<IPackageSearchMetadata> GetMetadataAsync(string packageName, string packageVersion, string repositoryUrl = null) {
            // Parse throws on a version string NuGet cannot read; ProcessInputDependency checks
            // its input with TryParse before it gets here.
            var searchPackage = new PackageIdentity(packageName, NuGetVersion.Parse(packageVersion));
            ILogger logger = NullLogger.Instance;
            var cancellationToken = CancellationToken.None;
            using SourceCacheContext cache = new SourceCacheContext();

            SourceRepository repository = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);
            PackageMetadataResource packageMetadataResource = await repository.GetResourceAsync<PackageMetadataResource>();
            // Looks up exactly this id and version; the result is null when the feed does not hold
            // it, and FillMetadataAsync checks for that.
            return await packageMetadataResource.GetMetadataAsync(searchPackage, cache, logger, cancellationToken);
        }

        /// <summary>
        /// Gets the lowest listed release version that the range allows, the one NuGet resolves.
        /// </summary>
        public async Task<NuGetVersion> GetLowestVersionAsync(string packageName, VersionRange versionRange, string repositoryUrl = null) {
            using SourceCacheContext cache = new SourceCacheContext();
            SourceRepository repository = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);
            PackageMetadataResource packageMetadataResource = await repository.GetResourceAsync<PackageMetadataResource>();
            // Unlike PrintMetadataAsync, only listed, non-prerelease versions are candidates here.
            var results = await packageMetadataResource.GetMetadataAsync(packageName, false, false, cache, NullLogger.Instance, CancellationToken.None);
            // GetDependencies calls this only for ranges without a MinVersion, such as "(,
            // 2.0.0]"; the version chosen here becomes both the cache key and the version that is
            // fetched.
            return versionRange.FindBestMatch(results.Select(metadatum => metadatum.Identity.Version));
        }

        /// <summary>
        /// Fills the dependency metadata for given version.
        /// </summary>
        /// <param name="packageName">The package name.</param>
        /// <param name="packageVersion">The package version.</param>
        /// <param name="repositoryUrl">URL to nugetv3 REST api.</param>
        /// <returns>DependencyItem instance.</returns>
        public async Task<DependencyItem> FillMetadataAsync(string packageName, string packageVersion, string repositoryUrl = null) {
            // Id and Name both get the package id, and RegistryType marks the item as coming from
            // NuGet.
            DependencyItem depItem = new DependencyItem();
            depItem.Id = packageName;
            depItem.Name = packageName;
            depItem.Version = packageVersion;
            depItem.RegistryType = "Nuget";
            var metadata = await GetMetadataAsync(depItem.Id, depItem.Version, repositoryUrl);
            // A package the feed does not hold keeps only its id and version.
            if (metadata == null) {
                return depItem;
            }
            // The feed gives Authors as one string, and it is stored as a single entry rather than
            // split per author.
            if (!string.IsNullOrEmpty(metadata.Authors)) {
                depItem.Authors.Add(metadata.Authors);
            }
            depItem.License = metadata.LicenseMetadata?.License;
            // Uses the URL from the license metadata first and falls back to the older LicenseUrl
            // field; the link stays null when neither is present.
            depItem.LicenseLink = metadata.LicenseMetadata?.LicenseUrl?.AbsoluteUri ?? metadata.LicenseUrl?.AbsoluteUri;
            depItem.Summary = metadata.Summary;
            depItem.Description = metadata.Description;
            // Link points at the package's details page on the feed.
            depItem.Link = metadata.PackageDetailsUrl.ToString();
            return depItem;
        }

        /// <summary>
        /// Gets the sub dependency data metadata.
        /// </summary>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="packageVersion">The package version.</param>
        /// <param name="framework">The framework (example: netstandard2.1).</param>
        /// <param name="repositoryUrl">Nugetv3 REST API URL</param>
        /// <returns>SourcePackageDependencyInfo instance.</returns>
        public async Task<SourcePackageDependencyInfo> GetDependencyDataAsync(string packageId, string packageVersion, string framework, string repositoryUrl = null) {
            var package = new PackageIdentity(packageId, NuGetVersion.Parse(packageVersion));

            SourceRepository repo = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);
            // ParseFolder expects short folder names such as "net5.0" or "netstandard2.1"; without a
            // framework (a project with several TargetFrameworks) any framework's group is taken.
            var nugetFramework = framework == null ? NuGetFramework.AnyFramework : NuGetFramework.ParseFolder(framework);

            var logger = NullLogger.Instance;

            // The cache context lives only for this one resolution and is disposed once
            // ResolvePackage completes.
            using (var cacheContext = new SourceCacheContext()) {
                DependencyInfoResource resourceDepInfo = await repo.GetResourceAsync<DependencyInfoResource>();

                // Returns the package's dependencies for the group matching nugetFramework;
                // GetDependencies treats a null result as a package the feed does not have.
                return await resourceDepInfo.ResolvePackage(
                    package, nugetFramework, cacheContext, logger, CancellationToken.None);
            }
        }

        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards; Program
        /// copies it into a static field when its class is initialised.
        /// </summary>
        public static NugetWrapper Instance {
            get {
                if (_instance == null) {
                    _instance = new NugetWrapper();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Same address as the default of the repositoryUrl option; every method uses it when given
        /// a null URL.
        /// </summary>
        public static string DefaultNugetAddress { get; } = "https://api.nuget.org/v3/index.json";
    }
}
