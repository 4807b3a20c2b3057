namespace JalviBex.UI.Settings
{
	/// <summary>
	/// Sorting orders of the pages that name theirs here; lower comes first.
	/// </summary>
	public static class PluginOrder
	{
		public const int AutomatedTasks = 80;
	}
}
