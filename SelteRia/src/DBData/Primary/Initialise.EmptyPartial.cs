namespace SelteRia.DBData.Primary
{
    public partial class Initialise
    {
    }
}
