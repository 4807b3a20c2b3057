/*
 * Value kinds with explicit numbers; Constraint stands apart at 100.
 */
namespace JalviBex.Api
{
	public enum CosmosType
	{
		None = 0,

		Object = 1,
		Array = 2,
		String = 3,
		Int = 4,
		Bool = 5,

		Constraint = 100
	}
}
