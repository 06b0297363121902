/*
 * Generic store for one reference-type model: save, load and clear.
 */
namespace MobileDiagnosticApp.Core.Contracts
{
    public interface ILocalStorageService<T>
         where T : class
    {
        void Clear();

        void Save(T model);

        T Load();
    }
}
