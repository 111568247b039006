/*
 * Resolves a requested culture name to one of a fixed set of allowed cultures, ignoring case, and
 * falls back to the configured default for empty or unknown names.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Evvinor.Utility.Basic
{
	public class CultureHelper
	{
		private readonly CultureInfo _defaultCulture;
		private readonly Dictionary<string, CultureInfo> _cultures;

		public CultureHelper(string[] cultures, string defaultCulture)
		{
			_cultures = new Dictionary<string, CultureInfo>(StringComparer.OrdinalIgnoreCase);
			foreach (var culture in cultures)
			{
				var cultureInfo = CultureInfo.GetCultureInfo(culture);
				_cultures[cultureInfo.Name] = cultureInfo;
				// The default is matched by exact, case-sensitive text against the input names; if
				// no entry equals defaultCulture, the fallback stays null.
				if (culture == defaultCulture) { _defaultCulture = cultureInfo; }
			}
		}

		public CultureInfo GetCultureOrDefault(String name)
		{
			if (string.IsNullOrEmpty(name) || !_cultures.TryGetValue(name, out CultureInfo culture))
			{
				culture = _defaultCulture;
			}
			return culture;
		}
	}
}
