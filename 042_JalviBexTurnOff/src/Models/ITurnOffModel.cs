/*
 * Describes the dialog contract for turning a feature off, and the delays, in minutes, after which
 * it turns back on.
 */
using System.Windows.Input;
using System.Collections.Generic;

namespace JalviBex.TurnOff.Models
{
    public enum TurnOnOption
    {
        None = 0,
        After5Minutes = 5,
        After15Minutes = 15,
        After30Minutes = 30,
        After1Hour = 60,
        After2Hours = 120,
        After4Hours = 240,
        After8Hours = 480,
        After1Day = 1440,
        /// <summary>
        /// Negative so it never matches a minute count; the model maps it to a zero interval.
        /// </summary>
        AfterReboot = -1
    }

    public interface ITurnOffModel
    {
        Action Action { get; }
        TurnOnOption SelectedTurnOnOption { get; set; }

        IEnumerable<TurnOnOption> TurnOnOptions { get; }

        ICommand CancelCommand { get; }

        ICommand TurnOffCommand { get; }
    }
}
