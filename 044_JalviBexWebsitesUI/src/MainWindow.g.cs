using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Ink;

namespace JalviBex.WebsitesUI {
	/// <summary>
	/// MainWindow
	/// </summary>
	public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {


		#line 40 "..\..\MainWindow.xaml"
		internal JalviBex.WebsitesUI.MainWindow Window_Main;

		#line default
		#line hidden


		#line 128 "..\..\MainWindow.xaml"
		internal System.Windows.Controls.TabControl TabControl_Lists;

		#line default
		#line hidden


		#line 179 "..\..\MainWindow.xaml"
		internal System.Windows.Controls.DataGrid DataGrid_Allowed;

		#line default
		#line hidden


		#line 352 "..\..\MainWindow.xaml"
		internal System.Windows.Controls.DataGrid DataGrid_Blocked;

		#line default
		#line hidden

		private bool _contentLoaded;

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1110:OpeningParenthesisMustBeOnDeclarationLine", Justification="Auto-generated code.")]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.4.0")]
		public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/briletro;component/mainwindow.xaml", System.UriKind.Relative);

			#line 1 "..\..\MainWindow.xaml"
			System.Windows.Application.LoadComponent(this, resourceLocater);

			#line default
			#line hidden
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1110:OpeningParenthesisMustBeOnDeclarationLine", Justification="Auto-generated code.")]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.4.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
			case 1:
			this.Window_Main = ((JalviBex.WebsitesUI.MainWindow)(target));

			#line 40 "..\..\MainWindow.xaml"
			this.Window_Main.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);

			#line default
			#line hidden
			return;
			case 2:

			#line 68 "..\..\MainWindow.xaml"
			((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandBinding_Help_Executed);

			#line default
			#line hidden
			return;
			case 3:

			#line 69 "..\..\MainWindow.xaml"
			((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.Close_Executed);

			#line default
			#line hidden
			return;
			case 4:
			this.TabControl_Lists = ((System.Windows.Controls.TabControl)(target));

			#line 128 "..\..\MainWindow.xaml"
			this.TabControl_Lists.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabControl_SelectionChanged);

			#line default
			#line hidden
			return;
			case 5:
			this.DataGrid_Allowed = ((System.Windows.Controls.DataGrid)(target));

			#line 179 "..\..\MainWindow.xaml"
			this.DataGrid_Allowed.Sorting += new System.Windows.Controls.DataGridSortingEventHandler(this.DataGrid_Sorting);

			#line default
			#line hidden
			return;
			case 6:
			this.DataGrid_Blocked = ((System.Windows.Controls.DataGrid)(target));

			#line 352 "..\..\MainWindow.xaml"
			this.DataGrid_Blocked.Sorting += new System.Windows.Controls.DataGridSortingEventHandler(this.DataGrid_Sorting);

			#line default
			#line hidden
			return;
			}
			this._contentLoaded = true;
		}
	}
}
