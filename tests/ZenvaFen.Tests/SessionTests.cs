using ZenvaFen.Session;

namespace ZenvaFen.Tests;

public class SessionTests
{
    [Fact]
    public async Task SessionValuesAndClaims_WorkOutsideAWebHost()
    {
        TestHost.Start();
        SessionAccess.Transient = true;
        try
        {
            Assert.Same(MockSession.Instance, SessionAccess.CurrentSession);

            SessionAccess.SetFileIdAndDate(42, new DateTime(2026, 3, 1));
            await SessionAccess.SetClaims(new Dictionary<string, object?> { ["UserID"] = 7, ["AuthID"] = "abc" });

            Assert.Equal(42, SessionAccess.GetFileId());
            Assert.Equal(new DateTime(2026, 3, 1), SessionAccess.GetDate());
            Assert.Equal(7, SessionAccess.UserID);
            Assert.Equal("abc", SessionAccess.ID);

            await SessionAccess.RemoveClaim("AuthID");
            SessionAccess.ClearFileId();
            Assert.Null(SessionAccess.GetFileId());
            Assert.Equal("", SessionAccess.ID);
        }
        finally
        {
            SessionAccess.Transient = false;
        }
    }
}
