/*
 * Backs the consent window. It supplies the consent text, an optional partner logo, a
 * privacy-policy sentence with clickable links, and commands that record the decision and shut the
 * application down. The text comes from the process command line when it carries a decodable
 * message, otherwise from a resource. The policy sentence is a resource whose [text](key) markers
 * become hyperlinks, and each key names another resource holding a URL. The logo comes from
 * partner settings read through a CosmosApi instance that the constructor creates and Dispose
 * releases. The three display getters rebuild their value on every read, while the commands are
 * created once and cached.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.TellaVex.Model;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;

using NLog;

using Newtonsoft.Json;

namespace JalviBex.TellaVex
{
    /// <summary>
    /// Members the consent view reads: three display values and three commands.
    /// </summary>
    public interface IMainViewModel
    {
        #region Public properties
        string ConsentDescription { get; }

        ImageSource PartnerLogo { get; }

        UIElement PrivacyPolicyNotification { get; }

        ICommand Allow { get; }
        ICommand Deny { get; }

        ICommand PrivacyPolicy { get; }
        #endregion
    }

    /// <summary>
    /// Owns the CosmosApi handle. The parameterless constructor leaves _fe and _cosmos null, so on
    /// that instance PartnerLogo always returns null.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "This is OK, referenced object dispose is taken care of")]
    public sealed class MainViewModel : IMainViewModel, IDisposable
    {
        #region Private class: PartnerSettingsData

        /// <summary>
        /// Shape of the JSON value returned by GetValue; the JsonProperty names map the stored keys
        /// onto these properties.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This is created thru JSON.NET")]
        private class PartnerSettingsData
        {
            #region Public properties

            [JsonProperty("icon_click_url")]
            public string Url { get; set; }

            /// <summary>
            /// Holds either a base64 PNG prefixed with _imageMarker or an absolute URL; PartnerLogo
            /// picks the branch from the prefix.
            /// </summary>
            [JsonProperty("icon_png_data")]
            public string PngData { get; set; }

            #endregion
        }
        #endregion

        #region Private fields

        private const string _partnerSettingsSettingName = @"common.partner_settings";
        /// <summary>
        /// PartnerLogo strips exactly this many characters, 22, before base64-decoding the
        /// remainder.
        /// </summary>
        private const string _imageMarker = @"data:image/png;base64,";

        private System.Windows.Input.ICommand _allow;
        private System.Windows.Input.ICommand _deny;
        private System.Windows.Input.ICommand _privacyPolicy;
        /// <summary>
        /// Element whose resources ConsentDescription and PrivacyPolicyNotification search; it is
        /// set only by the one-argument constructor.
        /// </summary>
        private readonly System.Windows.FrameworkElement _fe;
        /// <summary>
        /// Null when creation failed or after Dispose; PartnerSettings handles null through its
        /// null-conditional call.
        /// </summary>
        private CosmosApi _cosmos;

        [SuppressMessage("Microsoft.Design", "CA1805:DoNotInitializeUnnecessarily", Justification = "It's not unnecessary")]
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Matches links such as [Privacy Policy](PolicyUrl). The lazy quantifiers stop the text at
        /// the first ] and the link at the first ), so two links in one string stay separate
        /// matches. The text must be nonempty, but the link may be empty.
        /// </summary>
        private Regex privacyPolicyLinkRegex = new Regex(@"\[(?<text>.+?)\]\((?<link>.*?)\)",RegexOptions.Compiled);

        #endregion

        #region Construction and disposal

        public MainViewModel()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This can't fail since it's internal constructor")]
        public MainViewModel(FrameworkElement fe)
        {
            _fe = fe;
            // CreateCosmos catches creation failures, so construction continues with a null
            // _cosmos and the logo simply stays absent.
            _cosmos = CreateCosmos();
        }

        #endregion

        #region IDisposable implementation

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Sonar fails to see standard Disposable pattern")]
        public void Dispose()
        {
            // Copying to a local and nulling the field before disposing makes a second Dispose
            // call a no-op.
            IDisposable tmp = _cosmos;
            if (tmp != null)
            {
                _cosmos = null;
                tmp.Dispose();
            }
        }
        #endregion

        #region IMainViewModel implementation
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "")]
        public string ConsentDescription
        {
            get
            {
                // Get message from the command line
                var message = CommandLineParser.GetMessage(Environment.CommandLine);
                // Null covers an empty command line, a missing --message= argument, and a value
                // that failed decoding, because GetMessage logs and swallows these.
                if (message != null)
                {
                    return message;
                }

                _logger.Info("Failed to get consent message from command line arguments. Use default message");

                // use embedded formated text default message
                return Resources.FindResource(_fe, "ConsentDescription") as string;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "")]
        public ImageSource PartnerLogo
        {
            get
            {
                try
                {
                    var data = this.PartnerSettings;
                    // A missing store, a missing setting and empty PngData all mean no logo rather
                    // than an error.
                    if (data == null || string.IsNullOrEmpty(data.PngData))
                    {
                        return null;
                    }

                    if (data.PngData.StartsWith(_imageMarker, StringComparison.Ordinal))
                    {
                        // Example: "data:image/png;base64,AAAA" loses its 22-character prefix, and
                        // only "AAAA" is decoded to bytes.
                        return CreateImageSourceFromData(Convert.FromBase64String(data.PngData.Remove(0, _imageMarker.Length)));
                    }

                    // Not a marker, try to interpret the data as URL to the image
                    Uri imageUrl = new Uri(data.PngData, UriKind.Absolute);
                    // Any non-https absolute URI is rejected with a warning. A relative string has
                    // already thrown in the Uri constructor above and ends in the catch.
                    if (string.Compare(imageUrl.Scheme, "https", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        _logger.Warn($"Only https scheme is supported in partner logo URLs. So the '{imageUrl}' cannot be used.");
                        return null;
                    }
                    return CreateImageSourceFromUrl(new Uri(data.PngData, UriKind.Absolute));
                }
                catch (Exception e)
                {
                    // Base64 errors, bad URIs and bitmap failures all end here, so the view
                    // receives null instead of an exception.
                    _logger.Error(e, "Failed to read partner logo");
                    return null;
                }
            }
        } // PartnerLogo

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "")]
        public UIElement PrivacyPolicyNotification
        {
            get
            {
                string text = Resources.FindResource(_fe, "PrivacyPolicyNotification") as string;
                if (text == null)
                {
                    return null;
                }

                // startPos marks the first character not yet emitted; after each match it moves
                // past that match.
                int startPos = 0;

                TextBlock panel = new TextBlock();
                // Automation ids give UI automation fixed names for the block and for each link.
                AutomationProperties.SetAutomationId(panel, "TellaVex.PrivacyPolicyNotification");
                var matches = privacyPolicyLinkRegex.Matches(text);
                int linkCount = 1;

                // Example: "Read our [policy](PolicyUrl) now." yields the Run "Read our ", a
                // hyperlink "policy" with parameter PolicyUrl, and then the tail " now.". With no
                // matches, the whole string becomes one Run.
                foreach (Match match in matches)
                {
                    // Add preceeding text
                    panel.Inlines.Add(new Run(text.Substring(startPos, match.Index - startPos)));

                    // Add mutated link
                    Hyperlink h = new Hyperlink(new Run(match.Groups["text"].Value));
                    // Every link shares the single cached PrivacyPolicy command and passes its own
                    // resource key. CanExecute checks that key and Execute resolves it to a URL.
                    h.Command = PrivacyPolicy;
                    h.CommandParameter = match.Groups["link"].Value;
                    string linkAutomationId = @"TellaVex.PrivacyPolicyLink";
                    // The first link gets "TellaVex.PrivacyPolicyLink", the second
                    // "TellaVex.PrivacyPolicyLink2", and so on.
                    if (linkCount > 1)
                    {
                        linkAutomationId += linkCount.ToString(CultureInfo.InvariantCulture);
                    }

                    AutomationProperties.SetAutomationId(h, linkAutomationId);

                    panel.Inlines.Add(h);

                    // positon for next text-block
                    startPos = match.Index + match.Length;
                    ++linkCount;
                }

                // Add tail text
                panel.Inlines.Add(new Run(text.Substring(startPos)));

                return panel;
            }
        } // PrivacyPolicyNotification

        #region Commands

        public ICommand Allow
        {
            get
            {
                // Created lazily once, so every read returns the same command instance.
                if (_allow == null)
                {
                    _allow = new RelayCommand(x =>
                    {
                        // The flag is set before Shutdown so that EntryPoint sees the approval
                        // once App.Run returns.
                        Consent.Approved = true;
                        System.Windows.Application.Current.Shutdown();
                    });
                }
                return _allow;
            }
        } // Allow

        public ICommand Deny
        {
            get
            {
                if (_deny == null)
                {
                    // Deny leaves Consent.Approved at its false default, and EntryPoint then
                    // reports Cancelled.
                    _deny = new RelayCommand(x => System.Windows.Application.Current.Shutdown());
                }
                return _deny;
            }
        } // Deny

        public ICommand PrivacyPolicy
        {
            get
            {
                if (_privacyPolicy == null)
                {
                    // Execute resolves the key through Application resources, not _fe's, and then
                    // opens the URL. A missing key, a null or malformed URL, or a launch failure
                    // is logged rather than rethrown.
                    _privacyPolicy = new RelayCommand(param =>
                    {
                        try
                        {
                            // param is match.Groups["link"].Value.
                            // This is button click command and "link" is key
                            // to embedded string
                            string url = System.Windows.Application.Current.FindResource(param as string) as string;

                            // Enforced by definition of "CanPrivacyPolicy"
                            System.Diagnostics.Debug.Assert(url != null);

                            // Open it
                            JalviBex.Tools.ExplorerShell.LaunchUrl(new Uri(url));
                        }
                        catch (ResourceReferenceKeyNotFoundException e)
                        {
                            // This is fully qualified error the user can't recove from in any way
                            _logger.Error(e, "Privacy policy link not found");
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Failed to open Privacy Policy link");
                        }
                    },
                    param =>
                    {
                        // param is match.Groups["link"].Value.
                        // This is button click command and "link" is key
                        // to embedded string
                        if (string.IsNullOrEmpty(param as string))
                        {
                            // A null, non-string or empty parameter disables the link.
                            return false;
                        }

                        // This can cause RelayCommand
                        // {CommandManager.InvalidateRequerySuggested} to be invoked
                        // but since embedded resources don't change at runtime the
                        // InvalidateRequerySuggested() will return without action
                        var link = System.Windows.Application.Current.TryFindResource(param as string) as string;
                        // TryFindResource gives null for a missing key, and the as-cast gives null
                        // for a non-string resource, so both disable the link.
                        if (link == null)
                        {
                            _logger.Warn($"Failed to read resource id '{param}' as string");
                            // Resource by resource id not found
                            return false;
                        }

                        // Success, this resource exists
                        return true;
                    });
                }
                return _privacyPolicy;
            }
        } // PrivacyPolicy
        #endregion Commands

        #endregion IMainViewModel
        #region Private properties

        private PartnerSettingsData PartnerSettings
        {
            // Reads and deserializes the setting on every access; a null _cosmos yields null
            // without any call.
            get { return _cosmos?.GetValue<PartnerSettingsData>(_partnerSettingsSettingName, null); }
        } // PartnerSettings
        #endregion Private properties

        #region Private methods

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Error is logged and this it internal")]
        private static CosmosApi CreateCosmos()
        {
            // Any exception from the constructor, including one caused by a null entry assembly,
            // is logged and turned into a null result.
            try
            {
                return new CosmosApi(CosmosScope.System, Assembly.GetEntryAssembly().GetName().Name);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Failed to create COSMOS API instance");
                return null;
            }
        } // CreateCosmos

        private static ImageSource CreateImageSourceFromData(byte[] imageData)
        {
            // Null or empty data returns null before any bitmap work.
            if (imageData == null || imageData.Length == 0)
            {
                // Nothing to initialize image from
                return null;
            }

            // now try to create the bitmap
            var imageSource = new BitmapImage();
            // OnLoad caching reads all bytes during EndInit, so disposing the stream at the end of
            // this block leaves the bitmap usable.
            using (MemoryStream imageMemoryStreamContainer = new MemoryStream(imageData))
            {
                // Begin initializing the BitmapImage.
                imageSource.BeginInit();

                // Preserve bit depth. Optimize for loading speed.
                imageSource.CreateOptions = BitmapCreateOptions.PreservePixelFormat;

                // Load the whole image to memory at load-time
                imageSource.CacheOption = BitmapCacheOption.OnLoad;

                // Set the stream as source
                imageSource.StreamSource = imageMemoryStreamContainer;

                // Finish initialization
                imageSource.EndInit();
            }

            // Image source may be used in a different thread
            // so to avoid possible problems: make it read-only
            imageSource.Freeze();
            return imageSource;
        } // CreateImageSourceFromData

        /// <summary>
        /// Called here only by PartnerLogo after its https check; a null URI returns null.
        /// </summary>
        private static ImageSource CreateImageSourceFromUrl(Uri imageUrl)
        {
            if (imageUrl == null)
            {
                // Nothing to initialize image from
                return null;
            }

            // now try to create the bitmap
            var imageSource = new BitmapImage();

            // Begin initializing the BitmapImage.
            imageSource.BeginInit();

            // Preserve bit depth. Optimize for loading speed.
            imageSource.CreateOptions = BitmapCreateOptions.PreservePixelFormat;

            // Load the whole image to memory at load-time
            imageSource.CacheOption = BitmapCacheOption.OnLoad;

            // Set the URL as source
            imageSource.UriSource = imageUrl;

            // Finish initialization
            imageSource.EndInit();
            return imageSource;
        } // CreateImageSourceFromUrl

        #endregion
    }
}
