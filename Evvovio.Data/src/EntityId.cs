/*
 * Holds a type name paired with an entity identifier.
 */
namespace Evvovio.Data
{
    public class EntityId
    {
        public string TypeName { get; set; }
        public object Id { get; set; }

        public EntityId() { }
    }
}
