// Stands in for Realm's Realms.Weaving.IRealmObjectHelper, the helper a woven class names.
namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        RealmObject CreateInstance();

        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);

        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}
