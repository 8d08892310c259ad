/*
 * Two-value light or dark theme, separate from ApplicationTheme and Themes.
 */
namespace CalmeRel
{
    public enum WindowsTheme
    {
        Light,

        Dark
    }
}
