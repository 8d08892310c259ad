/*
 * Sets up language handling with Initialize and switches language with ChangeLanguage.
 * SaveLanguage is a separate call that takes the same Languages value.
 */
using CalmeRel.Repositories;

namespace CalmeRel.Services
{
    public interface ILanguageManagerService
    {
        void Initialize();
        /// <summary>
        /// Persists the choice.
        /// </summary>
        void SaveLanguage(Languages language);
        void ChangeLanguage(Languages language);
    }
}
