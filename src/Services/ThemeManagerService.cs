/*
 * Applies the light or dark theme in one of three modes chosen by ThemeSelectionType: a theme
 * stored in local settings, the operating system's theme followed through its change event, or a
 * timer that switches at the light and dark times of day held in server settings. Initialize must
 * run first, since it loads the two Setting records that later writes update. Every change goes
 * through ChangeTheme, which runs on the WPF dispatcher because the timer's Elapsed handler runs
 * off the UI thread.
 */
using System;
using System.Globalization;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using CalmeRel.Helpers;
using CalmeRel.Models;
using CalmeRel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Timer = System.Timers.Timer;

namespace CalmeRel.Services;

/// <inheritdoc />
public class ThemeManagerService : IThemeManagerService
{
    private IServerSettingRepository _serverSettingRepository;
    private ILocalSettingRepository _localSettingRepository;
    private Timer? _dynamicThemeTimer;
    private DateTime _serverLightThemeTime;
    private DateTime _serverDarkThemeTime;
    private Themes _nextDynamicTheme;
    /// <summary>
    /// Cached setting records, loaded in Initialize; SaveTheme and ChangeThemeSelectionType change
    /// their Value and write them back.
    /// </summary>
    private Setting<int> _themeSetting;
    private Setting<int> _themeSelectionTypeSetting;

    #region Public Properties

    /// <inheritdoc />
    public ThemeSelectionType ThemeSelectionType { get; private set; }

    /// <inheritdoc />
    public bool IsDynamicThemeEnabled => _serverSettingRepository.FindValueByName("LightThemeTime").HasValue() && _serverSettingRepository.FindValueByName("DarkThemeTime").HasValue();

    /// <inheritdoc />
    public bool IsSystemThemeEnabled => SystemTheme.HasAppTheme;

    #endregion

    #region Construct

    /// <summary>
    /// Default constructor
    /// </summary>
    public ThemeManagerService()
    {
        _serverSettingRepository = App.ServiceProvider.GetService<IServerSettingRepository>();
        _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
    }

    #endregion

    #region Public Methods

    /// <inheritdoc />
    public void Initialize()
    {
        ThemeManager.Initialize();

        _themeSetting = _localSettingRepository.FindByName<int>("Theme");
        _themeSelectionTypeSetting = _localSettingRepository.FindByName<int>("ThemeSelectionType");

        ThemeSelectionType = (ThemeSelectionType)_themeSelectionTypeSetting.Value;

        // Light is in place first; the stored selection type then applies the theme it calls for.
        ChangeTheme(Themes.Light);

        // The stored selection type is started again, and this call writes it back to storage.
        ChangeThemeSelectionType(ThemeSelectionType);
    }

    /// <inheritdoc />
    public void ChangeThemeSelectionType(ThemeSelectionType themeSelectionType)
    {
        // The timer and the system listener are both torn down first, so at most one mode is
        // active and the listener is never attached twice by this path.
        StopDynamicThemeTimer();
        StopSystemThemeListener();

        switch (themeSelectionType)
        {
            case ThemeSelectionType.DynamicSwitch:
                StartDynamicThemeTimer();
                break;
            case ThemeSelectionType.SystemDefault:
                StartSystemThemeListener();
                break;
            case ThemeSelectionType.ManualSwitch:
                SetThemeFromStorage();
                break;
        }

        _themeSelectionTypeSetting.Value = (int)themeSelectionType;
        _localSettingRepository.Update(_themeSelectionTypeSetting);
    }

    /// <summary>
    /// Start dynamic theme switch for DynamicSwitch
    /// </summary>
    private void StartDynamicThemeTimer()
    {
        // This method is also called from the timer's Elapsed handler, so the previous timer is
        // disposed before a new one replaces it.
        StopDynamicThemeTimer();

        // The switch turns at the server's times of day, such as "07:00" and "19:00".
        DateTime.TryParse(_serverSettingRepository.FindValueByName("LightThemeTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out _serverLightThemeTime);
        DateTime.TryParse(_serverSettingRepository.FindValueByName("DarkThemeTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out _serverDarkThemeTime);

        // Seconds are dropped; a time that failed to parse is left as DateTime.MinValue and so
        // counts as 00:00.
        var lightTime = new TimeSpan(_serverLightThemeTime.Hour, _serverLightThemeTime.Minute, 0);
        var darkTime = new TimeSpan(_serverDarkThemeTime.Hour, _serverDarkThemeTime.Minute, 0);

        var lightWaitTime = CalculateDynamicThemeWaitTimeMilliseconds(lightTime);
        var darkWaitTime = CalculateDynamicThemeWaitTimeMilliseconds(darkTime);

        var waitTimeMs = 0.0d;
        // The sooner switch decides the current theme: at 12:00, with light at 07:00 and dark at
        // 19:00, light is 19 hours away and dark 7, so Light is applied now and Dark is scheduled
        // in 7 hours.
        if (lightWaitTime > darkWaitTime)
        {
            waitTimeMs = darkWaitTime;
            _nextDynamicTheme = Themes.Dark;
            ChangeTheme(Themes.Light);
        }
        else
        {
            waitTimeMs = lightWaitTime;
            _nextDynamicTheme = Themes.Light;
            ChangeTheme(Themes.Dark);
        }

        // AutoReset stays true, but the Elapsed handler reruns this method, which disposes this
        // timer and schedules the next switch.
        _dynamicThemeTimer = new Timer();
        _dynamicThemeTimer.Interval = waitTimeMs;
        _dynamicThemeTimer.Elapsed += DynamicThemeTimer_Elapsed;
        _dynamicThemeTimer.Start();
    }

    /// <summary>
    /// Returns the milliseconds until the next time of day equal to dueTime, at most 24 hours. A
    /// due time still ahead gives a negative difference that Math.Abs makes positive; one already
    /// passed wraps round, so at 12:00 a due time of 07:00 gives 24 minus 5 = 19 hours.
    /// </summary>
    private double CalculateDynamicThemeWaitTimeMilliseconds(TimeSpan dueTime)
    {
        var currentTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
        var waitTime = currentTime - dueTime;

        if (dueTime < currentTime)
        {
            waitTime = TimeSpan.FromHours(24) - waitTime;
        }

        // Equal times mean the switch is due now, so the next one is a full day away; this also
        // keeps the Timer's Interval above zero, which it requires.
        if (waitTime.TotalMilliseconds == 0)
        {
            waitTime = TimeSpan.FromHours(24);
        }

        return Math.Abs(waitTime.TotalMilliseconds);
    }

    /// <summary>
    /// Stop dynamic theme switch for DynamicSwitch
    /// </summary>
    private void StopDynamicThemeTimer()
    {
        if (_dynamicThemeTimer != null)
        {
            _dynamicThemeTimer.Elapsed -= DynamicThemeTimer_Elapsed;
            _dynamicThemeTimer.Stop();
            // We need to Dispose the timer
            _dynamicThemeTimer.Dispose();
            _dynamicThemeTimer = null;
        }
    }

    /// <inheritdoc />
    public void SetManualTheme(Themes theme)
    {
        // Applies the theme and then stores it; SaveTheme alone stores the value without applying
        // it.
        ChangeTheme(theme);
        SaveTheme(theme);
    }

    /// <inheritdoc />
    public void SaveTheme(Themes theme)
    {
        _themeSetting.Value = (int)theme;
        _localSettingRepository.Update(_themeSetting);
    }

    #endregion

    #region Private Methods

    private void DynamicThemeTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // The scheduled theme is applied, then the timer is rebuilt; StartDynamicThemeTimer also
        // reapplies the theme for the current period.
        ChangeTheme(_nextDynamicTheme);
        StartDynamicThemeTimer();
    }

    private void DynamicThemeNightTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        ChangeTheme(Themes.Dark);
        StartDynamicThemeTimer();
    }

    private void ChangeTheme(Themes theme)
    {
        // Dispatcher.Invoke blocks the caller until ThemeManager.ChangeTheme has run on the UI
        // thread.
        Application.Current.Dispatcher.Invoke(() => { ThemeManager.ChangeTheme(theme, true); }, DispatcherPriority.Normal);
    }

    private void StartSystemThemeListener()
    {
        var appTheme = SystemTheme.AppTheme;
        var theme = appTheme == ApplicationTheme.Dark ? Themes.Dark : Themes.Light;

        // The theme is applied only when none is set or it differs, then the listener is attached
        // for later changes.
        if (ThemeManager.CurrentTheme == null || ThemeManager.CurrentTheme.Theme != theme)
        {
            ChangeTheme(theme);
        }

        SystemTheme.ThemeChanged += SystemTheme_ThemeChanged;
    }

    private void StopSystemThemeListener()
    {
        SystemTheme.ThemeChanged -= SystemTheme_ThemeChanged;
    }

    private void SetThemeFromStorage()
    {
        // The Theme record is read again here rather than taken from the cached field, and the
        // cache is replaced with it.
        _themeSetting = _localSettingRepository.FindByName<int>("Theme");
        var theme = (Themes)_themeSetting.Value;

        ChangeTheme(theme);
    }

    private void SystemTheme_ThemeChanged(object? sender, EventArgs e)
    {
        var appTheme = SystemTheme.AppTheme;
        var theme = appTheme == ApplicationTheme.Dark ? Themes.Dark : Themes.Light;

        if (ThemeManager.CurrentTheme != null && ThemeManager.CurrentTheme.Theme == theme)
        {
            return;
        }

        ChangeTheme(theme);
    }

    #endregion
}
