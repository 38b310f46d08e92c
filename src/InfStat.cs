/*
 * Groups seven integer counters, each starting at zero, for tallying results.
 */
namespace Wdkdi
{
	internal class InfStat
	{
		internal int infCount;

		internal int successCount;

		internal int rebootCount;

		internal int noInstCount;

		internal int emptyCount;

		internal int errorCount;

		internal int exceptionCount;
	}
}
