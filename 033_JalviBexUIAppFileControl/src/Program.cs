/*
 * Entry point: enables crash dumps, opens a logging scope under "ui" named after the entry
 * assembly, and runs the app on an STA thread, disposing all three in reverse order.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;

using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.UI.AppFileControl
{
	class EntryPoint
	{
		[STAThread]
		public static void Main( string[] args )
		{
			using ( CrashDump.EnableCrashDumps() )
			using ( new LoggingScope( Path.Combine( "ui", Assembly.GetEntryAssembly().GetName().Name ) ) )
			using ( var app = new App() )
			{
				app.Run();
			}
		}
	}
}
