/*
 * Pairs an entity ID with a description text, meeting the IEntity contract.
 */
using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.TransferObject
{
    public class EntityDescription : IEntity, IObject
    {
        public long ID { get; set; }

        public string Description { get; set; }
    }
}
