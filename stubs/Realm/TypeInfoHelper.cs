// Stands in for Realm's Realms.TypeInfoHelper: the type info of a model class.
using System.Reflection;

namespace Realms
{
    public static class TypeInfoHelper
    {
        public static TypeInfo GetInfo<T>()
        {
            return typeof(T).GetTypeInfo();
        }
    }
}
