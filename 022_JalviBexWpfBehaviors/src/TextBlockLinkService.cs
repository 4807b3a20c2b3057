/*
 * Turns a TextBlock's LinkText string into inline content, making the text between the first two
 * "[#]" markers a Hyperlink whose Command comes from the attached NavigateCommand. The
 * TelemetryElementId stored on the TextBlock is copied onto that generated Hyperlink as
 * Telemetry.ElementIdProperty, together with a Telemetry.EventsProperty of Clicked, or None when
 * the id is null. Each link text change rebuilds the inlines and so discards the old Hyperlink,
 * which is why the telemetry data is reapplied after every rebuild. A NavigateCommand set before
 * the link text is read while the Hyperlink is built; one set afterwards is pushed onto the
 * existing Hyperlink by its change callback.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace JalviBex.Wpf.Behaviors
{
    /// <summary>
    /// Class is a service which adds support for link text in TextBlock.
    /// You can set link text by using this syntax [#]{hyperlink text}[#].
    /// Then user NavigateCommand to perform navigation.
    /// In case of you want to send telemetry event when user select link then use together with <see cref="Telemetry"/>
    /// </summary>
    public static class TextBlockLinkService
    {
        /// <summary>
        /// Suffix appended to the TextBlock's AutomationId, so a TextBlock with id "Terms" gives
        /// its link the id "Terms.Hyperlink".
        /// </summary>
        private const string HyperLinkAutomationId = ".Hyperlink";

        /// <summary>
        /// Defaults to an empty string, for which LinkToText just clears the text.
        /// </summary>
        public static readonly DependencyProperty LinkTextProperty = DependencyProperty.RegisterAttached(
            "LinkText",
            typeof(string),
            typeof(TextBlockLinkService),
            new FrameworkPropertyMetadata("", new PropertyChangedCallback(LinkTextChanged)));

        public static readonly DependencyProperty NavigateCommandProperty =
            DependencyProperty.RegisterAttached(
                "NavigateCommand",
                typeof(ICommand),
                typeof(TextBlockLinkService),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(NavigateCommandChanged)));

        /// <summary>
        /// The id is kept on the TextBlock as well as on the Hyperlink so it can be copied again
        /// onto each Hyperlink created by a later text change.
        /// </summary>
        public static readonly DependencyProperty TelemetryElementIdProperty =
            DependencyProperty.RegisterAttached(
                "TelemetryElementId",
                typeof(string),
                typeof(TextBlockLinkService),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(TelemetryElementIdChanged)));

        #region Public methods

        public static void SetLinkText(DependencyObject obj, string value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            TextBlock tb = obj as TextBlock;
            if (tb != null)
            {
                // When the value changes, this triggers LinkTextChanged, which rebuilds the
                // inlines.
                tb.SetValue(LinkTextProperty, value);

                // Need to update telemetry id in case link text change,
                // because it is lost during text block content change.
                object telemetryElementId = tb.GetValue(TelemetryElementIdProperty);
                // The default value is an empty string, so this is skipped only when null was
                // explicitly stored; the fresh Hyperlink then carries no telemetry data.
                if (telemetryElementId != null)
                {
                    SetHyperlinkTelemetryData(tb, telemetryElementId);
                }
            }
            else
            {
                throw new NotSupportedException(string.Format("Invalid type {0}. TextBlock is only supported type", obj.GetType()));
            }
        }

        public static string GetLinkText(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (!(obj is TextBlock))
            {
                throw new NotSupportedException(string.Format("Invalid type {0}. TextBlock is only supported type", obj.GetType()));
            }

            return (string)obj.GetValue(LinkTextProperty);
        }

        public static void SetNavigateCommand(DependencyObject obj, ICommand command)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (!(obj is TextBlock))
            {
                throw new NotSupportedException(string.Format("Invalid type {0}. TextBlock is only supported type", obj.GetType()));
            }

            obj.SetValue(NavigateCommandProperty, command);
        }

        public static ICommand GetNavigateCommand(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (!(obj is TextBlock))
            {
                throw new NotSupportedException(string.Format("Invalid type {0}. TextBlock is only supported type", obj.GetType()));
            }

            return (ICommand)obj.GetValue(NavigateCommandProperty);
        }

        /// <summary>
        /// Unlike the other setters, a non-TextBlock target is silently ignored here instead of
        /// throwing.
        /// </summary>
        public static void SetTelemetryElementId(DependencyObject obj, object elementId)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            TextBlock textBlock = obj as TextBlock;
            if (textBlock != null)
            {
                textBlock.SetValue(TelemetryElementIdProperty, elementId);
                // Also applied directly, so the Hyperlink is updated even when SetValue stores an
                // unchanged value and raises no change callback.
                SetHyperlinkTelemetryData(textBlock, elementId);
            }
        }

        /// <summary>
        /// Gets the hyperlink element telemmetry id.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Returns the hyperlink element telemetry id.</returns>
        public static string GetTelemetryElementId(DependencyObject obj)
        {
            // Reads the id from the generated Hyperlink rather than from the TextBlock, so it is
            // an empty string whenever the text currently has no link.
            TextBlock textBlock = obj as TextBlock;
            if (textBlock != null)
            {
                var hyperlink = GetTextBlockHyperlink(textBlock);
                if (hyperlink != null)
                {
                    return (string)hyperlink.GetValue(Telemetry.ElementIdProperty);
                }
            }

            return string.Empty;
        }

        #endregion

        #region Dependency properties callbacks

        public static void LinkTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                TextBlock textBlock = obj as TextBlock;
                if (textBlock != null)
                {
                    LinkToText(textBlock, e.NewValue as string);

                    // Need to update telemetry id in case link text change,
                    // because it is lost during text block content change.
                    object telemetryElementId = textBlock.GetValue(TelemetryElementIdProperty);
                    if (telemetryElementId != null)
                    {
                        SetHyperlinkTelemetryData(textBlock, telemetryElementId);
                    }
                }
            }
        }

        public static void NavigateCommandChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                TextBlock textBlock = obj as TextBlock;

                if (textBlock != null)
                {
                    // With no Hyperlink yet, nothing is updated here; AddInline reads the command
                    // when the link is created later.
                    Hyperlink hyperlink = GetTextBlockHyperlink(textBlock);
                    if (hyperlink != null)
                    {
                        hyperlink.Command = e.NewValue as ICommand;
                    }
                }
            }
        }

        public static void TelemetryElementIdChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                TextBlock textBlock = obj as TextBlock;
                if (textBlock != null)
                {
                    SetHyperlinkTelemetryData(textBlock, e.NewValue);
                }
            }
        }

        #endregion

        #region Internal methods

        internal static void LinkToText(TextBlock target, string linkText)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // Setting Text replaces all inlines, so any earlier Hyperlink disappears and
            // GetTextBlockHyperlink returns null afterwards.
            if (string.IsNullOrEmpty(linkText))
            {
                target.Text = "";
                return;
            }

            int linkBegin = linkText.IndexOf("[#]", StringComparison.InvariantCulture);
            // With one marker or none, this search also returns -1 and the whole string is shown
            // as plain text; searching from linkBegin + 1 keeps the first marker from matching
            // itself.
            int linkEnd = linkText.IndexOf("[#]", linkBegin + 1, StringComparison.InvariantCulture);

            target.Inlines.Clear();

            string part1;
            string part2;
            string part3;

            // For "Read [#]terms[#] now", linkBegin is 5 and linkEnd is 13, giving part1 "Read ",
            // part2 "terms" (from index 8, length 13 - 5 - 3 = 5) and part3 " now"; any further
            // markers stay inside part3 as literal text.
            if (linkBegin != -1 && linkEnd != -1)
            {
                part1 = linkText.Substring(0, linkBegin);
                part2 = linkText.Substring(linkBegin + 3, linkEnd - linkBegin - 3);
                part3 = linkText.Substring(linkEnd + 3);
            }
            else
            {
                target.Text = linkText;
                return;
            }

            AddInline(target, part1, false);
            AddInline(target, part2, true);
            AddInline(target, part3, false);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Empty parts add nothing, so "[#]terms[#]" produces only the Hyperlink with no
        /// surrounding runs.
        /// </summary>
        private static void AddInline(TextBlock target, string text, bool isLink)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (!isLink)
            {
                target.Inlines.Add(new Run(text));
            }
            else
            {
                Run runLink = new Run(text);
                Hyperlink hl = new Hyperlink(runLink)
                {
                    Command = GetNavigateCommand(target)
                };
                // The id is computed once at creation, so a later change to the TextBlock's
                // AutomationId reaches the link only after the text is rebuilt.
                hl.SetValue(AutomationProperties.AutomationIdProperty, GenerateHyperlinkAutomationId(target));

                target.Inlines.Add(hl);
            }
        }

        /// <summary>
        /// Returns an empty string when the parent has no AutomationId instead of producing a bare
        /// ".Hyperlink".
        /// </summary>
        private static string GenerateHyperlinkAutomationId(TextBlock parent)
        {
            string id = string.Empty;

            var parentId = parent.GetValue(AutomationProperties.AutomationIdProperty) as string;
            if (!string.IsNullOrEmpty(parentId))
            {
                id = parentId + HyperLinkAutomationId;
            }

            return id;
        }

        /// <summary>
        /// Only top-level inlines are searched and the first Hyperlink wins; LinkToText never
        /// creates more than one.
        /// </summary>
        private static Hyperlink GetTextBlockHyperlink(TextBlock tb)
        {
            foreach (var inline in tb.Inlines)
            {
                var hyperlink = inline as Hyperlink;
                if (hyperlink != null)
                {
                    return hyperlink;
                }
            }

            return null;
        }

        private static void SetHyperlinkTelemetryData(TextBlock tb, object elementId)
        {
            Hyperlink hyperlink = GetTextBlockHyperlink(tb);
            if (hyperlink != null)
            {
                hyperlink.SetValue(Telemetry.ElementIdProperty, elementId);

                // A null id turns click telemetry off for the link, while any other id enables it
                // for Clicked only.
                if (elementId == null)
                {
                    hyperlink.SetValue(Telemetry.EventsProperty, TelemetryEvent.None);
                }
                else
                {
                    hyperlink.SetValue(Telemetry.EventsProperty, TelemetryEvent.Clicked);
                }
            }
        }

        #endregion
    }
}
