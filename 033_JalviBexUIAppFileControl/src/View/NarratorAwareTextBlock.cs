/*
 * TextBlock and Button subclasses that install custom automation peers. Each peer counts as a
 * control element only while its owner is visible, and the button peer reports no child elements.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace JalviBex.UI.AppFileControl.View
{
    //Empty automation peers, because we don't want narrator to announce this control, but we don't want to completely remove it from the accessibility tree and break keyboard navigation
    internal class NarratorAwareTextBlockAutomationPeer : TextBlockAutomationPeer
    {
        public NarratorAwareTextBlockAutomationPeer(TextBlock textBlock) : base(textBlock)
        {
        }

        /// <summary>
        /// Hidden text blocks drop out of the control view of the automation tree; visible ones
        /// stay in it.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return (Owner as FrameworkElement).IsVisible;
        }
    }

    internal class NarratorAwareButtonAutomationPeer : ButtonAutomationPeer
    {
        public NarratorAwareButtonAutomationPeer(Button button) : base(button)
        {
        }

        /// <summary>
        /// Same visibility rule as the text block peer: a collapsed or hidden button is not offered
        /// to the control view.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return (Owner as FrameworkElement).IsVisible;
        }

        /// <summary>
        /// Returning null exposes no child peers, so the button's inner content is not announced
        /// separately from the button.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            return null;
        }
    }

    public class NarratorAwareTextBlock : TextBlock
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new NarratorAwareTextBlockAutomationPeer(this);
        }
    }

    public class NarratorAwareButton : Button
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new NarratorAwareButtonAutomationPeer(this);
        }
    }
}
