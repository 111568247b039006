/*
 * Holds an ID and a nullable MotherID, so a node may have none.
 */
namespace Evvinor.Model.TransferObject
{
    public class TreeObject
    {
        public long ID { get; set; }

        public long? MotherID { get; set; }
    }
}
