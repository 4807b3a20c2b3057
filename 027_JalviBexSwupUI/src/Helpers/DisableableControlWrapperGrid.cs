using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalviBex.SwupUI.Helpers
{
    /// <summary>
    /// Use this only when you need to override default disabled behaviour.
    ///
    /// Usage:
    /// &lt;Controls:DisableableControlWrapperGrid&gt;
    ///     &lt;Controls:DisableableControlWrapperGrid.Style&gt;
    ///         &lt;Style
    ///                 BasedOn="{StaticResource {x:Type Controls:DisableableControlWrapperGrid}}"
    ///                 TargetType="Controls:DisableableControlWrapperGrid"&gt;
    ///             &lt;Style.Triggers&gt;
    ///                 &lt;DataTrigger Binding="{Binding IsWrappedControlDisabled}" Value="True"&gt;
    ///                     &lt;Setter Property="Opacity" Value="0.5"/&gt;
    ///                 &lt;/DataTrigger&gt;
    ///                 &lt;Trigger Property="IsMouseOver" Value="True"&gt;
    ///                     &lt;Setter Property="Cursor" Value="{Binding ForcedCursor}"/&gt;
    ///                 &lt;/Trigger&gt;
    ///             &lt;/Style.Triggers&gt;
    ///         &lt;/Style&gt;
    ///     &lt;/Controls:DisableableControlWrapperGrid.Style&gt;
    ///     &lt;Control/&gt;
    /// &lt;/Controls:DisableableControlWrapperGrid&gt;
    /// </summary>
    internal class DisableableControlWrapperGrid : Grid
    {}
}
