using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Janus.Core.Models;

namespace Janus.Parsers.DotnetCoreNuget.NugetAPI {

  /// <summary>
  /// Singletone allowing access to NUGET API via https://api.nuget.org/v3/index.json URL
  /// Using Nuget.Protocol v5.8.0
  /// </summary>
  internal class NugetWrapper {

    /// <summary>
    /// Default target nuget address for packages and metadata download
    /// </summary>
    public static string DefaultNugetAddress { get; } = "https://api.nuget.org/v3/index.json";

    private NugetWrapper() {
    }

    /// <summary>
    /// Returns a singleton instance of the Nuget client.
    /// </summary>
    public static NugetWrapper Instance { get; } = new NugetWrapper();

    /// <summary>
    /// Print target package metadata to console.
    /// </summary>
    /// <param name="packageName"></param>
    /// <param name="repositoryUrl"></param>
    /// <returns></returns>
    public async Task PrintMetadataAsync(string packageName, string repositoryUrl = null) {
      // Logging is discarded and the call cannot be cancelled.
      var logger = NullLogger.Instance;
      var cancellationToken = CancellationToken.None;

      // The SourceCacheContext class represents a set of caching settings applicable to a given set of
      // operations performed against NuGetv3 feed.
      using var cache = new SourceCacheContext();

      // Setup default repository when not stated otherwise
      SourceRepository repository = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);

      // Get nuget package's metadata resource
      var resource = await repository.GetResourceAsync<PackageMetadataResource>();
      // Prerelease and unlisted versions are excluded, so only stable listed versions are printed.
      var result = await resource.GetMetadataAsync(
        packageName,
        includePrerelease: false,
        includeUnlisted: false,
        cache,
        logger,
        cancellationToken);

      // Print all available versions
      foreach (var item in result) {
        Console.WriteLine($"{item?.Identity}");
      }
    }

    /// <summary>
    /// Download package metadata from configured Nuget repository.
    /// </summary>
    /// <param name="packageName"></param>
    /// <param name="packageVersion"></param>
    /// <param name="repositoryUrl"></param>
    /// <returns></returns>
    public async Task<IPackageSearchMetadata> GetMetadataAsync(string packageName, string packageVersion, string repositoryUrl = null) {
      var logger = NullLogger.Instance;
      var cancellationToken = CancellationToken.None;
      using var cache = new SourceCacheContext();
      // NuGetVersion throws on a version string it cannot parse, so malformed input surfaces as an
      // exception, not as null.
      PackageIdentity package = new PackageIdentity(packageName, new NuGetVersion(packageVersion));

      // Setup default repository when not stated otherwise
      SourceRepository repository = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);

      // Get nuget package's metadata resource
      var resource = await repository.GetResourceAsync<PackageMetadataResource>();

      var result = await resource.GetMetadataAsync(
        package,
        cache,
        logger,
        cancellationToken);

      return result;
    }

    /// <summary>
    /// Get dependency information (name, author, version,...) for target package.
    /// </summary>
    /// <param name="packageName">Name of target package.</param>
    /// <param name="packageVersion">Version of target package.</param>
    /// <param name="repositoryUrl">Nuget v3 repository URL.</param>
    /// <returns></returns>
    public async Task<DependencyItem> FillMetadataAsync(string packageName, string packageVersion, string repositoryUrl = null) {

      // Since only dependency info is known at the time, the dependency is not a development dependency
      var item = new DependencyItem {
        Id = packageName,
        Version = packageVersion,
        DevelopmentDependency = false
      };

      // Get package metadata from nuget
      var metadata = await GetMetadataAsync(packageName, packageVersion, repositoryUrl);
      // Null metadata, e.g. when the version is not on the feed, still returns the item, only
      // without authors.
      if (metadata != null) {
        item.Authors = metadata.Authors;
      }

      return item;
    }

    /// <summary>
    /// Main method downloading information about Nuget package dependency.
    /// This operation is obligatory for every package, which content is not already mirrored.
    /// </summary>
    /// <param name="packageId"></param>
    /// <param name="packageVersion"></param>
    /// <param name="framework">TFM (Target framework, walid values e.g: "net462", "netcoreapp3.1", "net472"...),
    /// more info on: https://docs.microsoft.com/en-us/nuget/reference/target-frameworks </param>
    /// <param name="repositoryUrl"></param>
    /// <returns>SourcePackageDependencyInfo = { Id package name, Version, List<PackageDependency> (id, versionRange) }</returns>
    public async Task<SourcePackageDependencyInfo> GetDependencyDataAsync(string packageId, string packageVersion, 
      string framework, string repositoryUrl = null) {
      var logger = NullLogger.Instance;
      using var cache = new SourceCacheContext();

      // A null or unknown framework string is handled by NuGetFramework.Parse, not checked here.
      NuGetFramework nuGetFramework = NuGetFramework.Parse(framework);
      PackageIdentity package = new PackageIdentity(packageId, new NuGetVersion(packageVersion));
      
      // Setup default repository when not stated otherwise
      SourceRepository repository = Repository.Factory.GetCoreV3(repositoryUrl ?? DefaultNugetAddress);

      // Retrieve Dependency info resource with package dependency information
      var depResource = await repository.GetResourceAsync<DependencyInfoResource>();
      // Resolves the dependencies declared for the group that best matches the target framework.
      var result = await depResource.ResolvePackage(package, nuGetFramework, cache, logger, CancellationToken.None);
      return result;

    }
  }
}
