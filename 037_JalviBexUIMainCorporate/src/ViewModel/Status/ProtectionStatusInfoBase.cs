/*
 * Abstract base for protection status entries. It registers the AV protection status setting and
 * exposes the product status, which Tools.GetProductStatus recomputes on every read.
 */
using JalviBex.Api;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public abstract class ProtectionStatusInfoBase : SettingBasedStatusInfo
    {
        protected ProductStatus? Status
        {
            get
            {
                return Tools.GetProductStatus(Settings);
            }
        }

        protected ProtectionStatusInfoBase(ISettings settings) : base(settings) {
            SubscribeForChanges("status.windows.av.computer_security_protection_status");
        }
    }
}
