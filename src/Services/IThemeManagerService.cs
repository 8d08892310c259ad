/*
 * Sets up themes with Initialize, chooses a ThemeSelectionType, and sets or saves a manual theme.
 * IsDynamicThemeEnabled and IsSystemThemeEnabled are read-only flags.
 */
using CalmeRel.Repositories;

namespace CalmeRel.Services
{
    public interface IThemeManagerService
    {
        void Initialize();
        void ChangeThemeSelectionType(ThemeSelectionType themeSelectionType);
        void SetManualTheme(Themes theme);
        void SaveTheme(Themes theme);

        bool IsDynamicThemeEnabled { get; }
        bool IsSystemThemeEnabled { get; }
    }
}
