/*
 * Binds the submission form fields to an ItemSubmissionInfo by writing the e-mail address and
 * comments straight into it, and opens the privacy policy link read from resources.
 */
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.Wpf.Commands;
using System;
using System.Windows.Input;


namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class ItemSubmissionInfoPageViewModel
    {
        public ItemSubmissionInfoPageViewModel(
            ItemSubmissionInfo itemSubmissionInfo,
            IResourceLoader resourceLoader)
        {
            _itemSubmissionInfo = itemSubmissionInfo;
            _resourceLoader = resourceLoader;
            OpenPrivacyPolicyUrl = new RelayCommand(_ => OnOpenPrivacyPolicyUrl());
        }

        public string EmailAddress
        {
            get
            {
                return _itemSubmissionInfo.EmailAddress;
            }
            set
            {
                _itemSubmissionInfo.EmailAddress = value.Trim();
            }
        }

        public string Comments
        {
            
            set
            {
                _itemSubmissionInfo.Comments = value;
            }
        }

        public ICommand OpenPrivacyPolicyUrl { get; }

        private void OnOpenPrivacyPolicyUrl()
        {
            // The link is read from a resource string and turned into a Uri before the shell
            // launches it.
            string url = _resourceLoader.LoadString("Product.Links.PrivacyPolicy");
            Tools.ExplorerShell.LaunchUrl(new Uri(url));
        }

        private readonly ItemSubmissionInfo _itemSubmissionInfo;
        private readonly IResourceLoader _resourceLoader;
    }
}
