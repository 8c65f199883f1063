/*
 * Checks that PermissionSet answers read and write questions from bit masks kept per scope. It
 * also checks that the set's client form rebuilds the same masks.
 */
using ZenvaFen.Dependency;
using ZenvaFen.Security;
using static ZenvaFen.Security.Security;

namespace ZenvaFen.Tests;

public class PermissionSetTests
{
    [Fact]
    public void MasksGrantByScope_AndSurviveTheClientForm()
    {
        // Each permission is the single bit of a long at its enum value's position.
        long teacher = 1L << (int)Permission.Teacher, schedule = 1L << (int)Permission.ReadSchedule;
        var set = new PermissionSet(teacher, 0, schedule, 0, teacher, 0, false, false, false);

        Assert.True(set.CanSingleRead(Permission.Teacher));
        Assert.False(set.CanMultiRead(Permission.Teacher));
        Assert.True(set.CanSingleRead(Permission.ReadSchedule)); // admin scope implies single
        Assert.True(set.CanWrite(Permission.Teacher));
        Assert.False(set.CanWrite(Permission.ReadSchedule));
        Assert.True(set.ReadAdminPermissions[Permission.ReadSchedule]);
        // Returns one permission for each bit set in the given mask.
        Assert.Equal(new[] { Permission.Teacher, Permission.ReadSchedule }, set.ExtractPermissions(teacher | schedule));

        // The rebuilt set is checked against all three non-zero masks of the original, so the
        // client form must carry every one of them.
        var back = new PermissionSet(set.GetClientPermissionSet());
        Assert.Equal(teacher, back.GetReadSinglePermissionsMask());
        Assert.Equal(schedule, back.GetReadAdminPermissionsMask());
        Assert.Equal(teacher, back.GetWriteMultiPermissionsMask());

        // In Any mode only the masks given are checked: a mask the user lacks is refused alone.
        long school = 1L << (int)Permission.School;
        Assert.False(set.CanMask(multiReadMask: school, mode: PermissionsMode.Any));
        Assert.True(set.CanMask(singleReadMask: teacher, multiReadMask: school, mode: PermissionsMode.Any));
    }
}
