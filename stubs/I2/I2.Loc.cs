// Stand-in for I2 Localization (I2.Loc): named only in a using directive.
namespace I2.Loc
{
    public partial class Localize { }
}
