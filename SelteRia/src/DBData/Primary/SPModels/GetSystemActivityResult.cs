/*
 * Property-only type with person names, a username, a system name, an int Active, and a raw
 * byte-array picture.
 */
namespace SelteRia.DBData.Primary.SPModels;

public partial class GetSystemActivityResult
{
    public string FirstName { get; set; }

    public string LastName { get; set; }

    public byte[] ProfilePictureFile { get; set; }

    public string Username { get; set; }

    public string SystemName { get; set; }

    public int Active { get; set; }
}
