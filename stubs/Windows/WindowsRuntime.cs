// Stand-in for the Windows Runtime package-deployment API that 039 ScanWizard src/PackageRegistration.cs names
// (Windows.ApplicationModel.Package, Windows.Management.Deployment.PackageManager). Only the members that file calls;
// each throws NotSupportedException, as package deployment does not exist outside Windows. Never reached: the only
// callers sit behind PackageRegistration.IsSupported(), which is false.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public PackageId Id => throw new NotSupportedException();
    }

    public sealed class PackageId
    {
        public string FullName => throw new NotSupportedException();
        public string FamilyName => throw new NotSupportedException();
        public string Publisher => throw new NotSupportedException();
    }
}

namespace Windows.Management.Deployment
{
    using Windows.ApplicationModel;

    public enum RemovalOptions
    {
        RemoveForAllUsers
    }

    public sealed class StagePackageOptions
    {
        public Uri ExternalLocationUri { get; set; }
    }

    public sealed class DeploymentResult
    {
        public Exception ExtendedErrorCode => throw new NotSupportedException();
        public string ErrorText => throw new NotSupportedException();
        public Guid ActivityId => throw new NotSupportedException();
    }

    public sealed class PackageManager
    {
        public Task<DeploymentResult> StagePackageByUriAsync(Uri packageUri, StagePackageOptions options) => throw new NotSupportedException();
        public Task<DeploymentResult> ProvisionPackageForAllUsersAsync(string packageFamilyName) => throw new NotSupportedException();
        public Task<DeploymentResult> DeprovisionPackageForAllUsersAsync(string packageFamilyName) => throw new NotSupportedException();
        public Task<DeploymentResult> RemovePackageAsync(string packageFullName, RemovalOptions removalOptions) => throw new NotSupportedException();
        public IEnumerable<Package> FindPackages() => throw new NotSupportedException();
    }
}
