// Stand-in for NaughtyAttributes (NaughtyAttributes): named only in a using directive.
namespace NaughtyAttributes
{
    public partial class ReorderableListAttribute : System.Attribute { }
}
