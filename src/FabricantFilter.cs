/*
 * Pairs a name, initially empty, with a selection flag defaulting to true.
 */
namespace CALTAZO
{
    public class FabricantFilter
    {
        public string Name { get; set; } = "";
        public bool IsSelected { get; set; } = true;
    }
}
