/*
 * Applies the saved interface language at startup and saves any new choice to local settings,
 * stored as the integer value of the Languages enum.
 */
using Microsoft.Extensions.DependencyInjection;
using CalmeRel.Models;
using CalmeRel.Repositories;

namespace CalmeRel.Services
{
	public class LanguageManagerService : ILanguageManagerService
	{
		private readonly ILocalSettingRepository _localSettingRepository;

		private Setting<int> _languageSetting;

		public LanguageManagerService()
		{
			_localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
		}

		/// <summary>
		/// Must run before ChangeLanguage or SaveLanguage, because it loads the Language setting
		/// that SaveLanguage writes back.
		/// </summary>
		public void Initialize()
		{
			LanguageManager.Initialize();

			_languageSetting = _localSettingRepository.FindByName<int>("Language");

			// Load and apply the saved language
			var language = (Languages)_languageSetting.Value;
			LanguageManager.ChangeLanguage(language, false);
		}

		public void ChangeLanguage(Languages language)
		{
			LanguageManager.ChangeLanguage(language, false);

			// Save the selected language
			SaveLanguage(language);
		}

		public void SaveLanguage(Languages language)
		{
			_languageSetting.Value = (int)language;

			_localSettingRepository.Update(_languageSetting);
		}
	}
}
