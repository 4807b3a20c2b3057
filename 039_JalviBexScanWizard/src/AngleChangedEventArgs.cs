/*
 * Event data carrying an angle and a rotation, both as doubles.
 */
using System;

namespace JalviBex.ScanWizard
{
    public class AngleChangedEventArgs : EventArgs
    {
        public double Angle { get; set; }
        public double Rotation { get; set; }
    }
}
