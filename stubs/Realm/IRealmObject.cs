// Stands in for Realm's Realms.IRealmObject: a marker that every RealmObject carries.
namespace Realms
{
    public interface IRealmObject
    {
    }
}
