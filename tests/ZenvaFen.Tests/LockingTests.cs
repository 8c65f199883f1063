/*
 * Checks that cross-process locks on one identifier exclude each other, while a lock on a
 * different identifier is taken at once.
 */
using ZenvaFen.Locking;

namespace ZenvaFen.Tests;

public class LockingTests
{
    [Fact]
    public async Task ASecondTakerWaitsUntilTheFirstReleases()
    {
        var first = await Locking.Locking.CreateCrossProcessLock("subjects");
        var second = Locking.Locking.CreateCrossProcessLock(TimeSpan.FromSeconds(10), "subjects");
        await Task.Delay(200);
        Assert.False(second.IsCompleted);

        // Another identifier is not held up.
        using (await Locking.Locking.CreateCrossProcessLock(TimeSpan.FromSeconds(1), "rooms")) { }

        // Releasing the first lock lets the pending second take complete.
        first.Dispose();
        (await second.WaitAsync(TimeSpan.FromSeconds(5))).Dispose();
    }
}
