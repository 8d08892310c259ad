using CalmeRel.Repositories;

namespace CalmeRel.Services
{
    /// <summary>
    /// Contract for applying and persisting the interface language choice.
    /// </summary>
    public interface ILanguageManagerService
    {
        void Initialize();
        /// <summary>
        /// Persists the choice; the parameter is named theme but takes a language value.
        /// </summary>
        void SaveLanguage(Languages theme);
        /// <summary>
        /// Switches the active language; persisting it is left to SaveLanguage.
        /// </summary>
        void ChangeLanguage(Languages language);
    }
}
