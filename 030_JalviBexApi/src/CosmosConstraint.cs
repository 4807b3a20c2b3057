/*
 * Flags that can be combined, stored in a uint; Invalid sets only the highest bit.
 */
using System;

namespace JalviBex.Api
{
	[Flags]
	public enum CosmosConstraint : uint
	{
		None = 0x0,

		ReadOnly = 0x1,
		AdminOnly = 0x2,

		Invalid = 0x80000000
	}
}
