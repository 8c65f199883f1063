/*
 * Defines IUser: an id, role, name fields, email, image and staff or student flags. Administrator
 * and ReadOnly are get-only, so callers of the interface cannot set them.
 */
namespace ZenvaFen.Dependency
{
    public interface IUser
    {
        long Id { get; set; }
        string? Role { get; set; }
        string? Username { get; set; }
        string? Surname { get; set; }
        string? FirstName { get; set; }
        string? DisplayName { get; set; }
        string? EmailAddress { get; set; }
        string? Image { get; set; }
        bool Staff { get; set; }
        bool Student { get; set; }
        bool Administrator { get; }
        bool ReadOnly { get; }
    }
}
