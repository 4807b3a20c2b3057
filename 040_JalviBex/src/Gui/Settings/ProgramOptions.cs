/*
 * Converts tab options between command-line arguments of the form /SelectedTab=name and
 * /SelectedTabParams=value and a single string, so they can be passed to a running instance and
 * parsed back.
 */
using System;
using System.Linq;

namespace JalviBex.Gui.Settings
{
	/// <summary>
	/// Description of ProgramOptions.
	/// </summary>
	internal class ProgramOptions
	{
		private const string SelectedTabId = @"/SelectedTab=";
		private const string SelectedTabParamsId = @"/SelectedTabParams=";
		
		public ProgramOptions() {}

		public ProgramOptions(string[] args)
		{
			if (args.Length > 0)
			{
				_logger.Debug(String.Join(", ", args));
				// The first argument with the prefix wins and matching is case-sensitive;
				// ["/SelectedTab=Net", "/SelectedTab=Disk"] gives "Net", and no match leaves null.
				SelectedTab = args
					.Where(arg => arg.StartsWith(SelectedTabId))
					.Select((str) => str.Substring(SelectedTabId.Length))
					.FirstOrDefault();
				SelectedTabParams = args
					.Where(arg => arg.StartsWith(SelectedTabParamsId))
					.Select((str) => str.Substring(SelectedTabParamsId.Length))
					.FirstOrDefault();
			}
		}
			
		public string SelectedTab { get; set; }
		public string SelectedTabParams { get; set; }
		

		public override string ToString() 
		{
			var options = String.Empty;
			if (string.IsNullOrEmpty(SelectedTab) == false)
			{
				options += SelectedTabId + SelectedTab + " ";
			}	
			if (string.IsNullOrEmpty(SelectedTabParams) == false)
			{
				options += SelectedTabParamsId + SelectedTabParams + " ";
			}
			
			// Empty options give an empty string; both set give "/SelectedTab=Net
			// /SelectedTabParams=x".
			return options.TrimEnd();
		}

		private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
