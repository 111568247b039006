/*
 * Pairs a name of any type with a description text.
 */
namespace Evvinor.Model.TransferObject
{
    public class ObjectDescription
    {
        public object Name { get; set; }

        public string Description { get; set; }
    }
}
