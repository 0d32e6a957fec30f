/*
 * Looks up localized strings in DefaultResourceManager, using the culture reported by the
 * ILocalize provider. Each new instance stores itself in the static Instance, so Instance returns
 * the most recently constructed one. DefaultResourceManager must be set before any lookup with a
 * non-empty key, since GetStringSafe dereferences it directly.
 */
using System;
using System.Resources;

namespace BaseTools.Core.Services
{
    public class GlobalResourceManager
    {
        private readonly ILocalize _localizationProvider;
        
        public GlobalResourceManager(ILocalize localizationProvider)
        {
            _localizationProvider = localizationProvider;
            // Overwrites any earlier instance stored here.
            Instance = this;
        }

        public static GlobalResourceManager Instance { get; private set; }

        public ResourceManager DefaultResourceManager { get; set; }

        public void RegisterResource(string prefix, ResourceManager manager)
        {
            throw new NotImplementedException("Feature can be added in future");
        }
        
        public string GetString(string resourceKey)
        {
            return GetString(resourceKey, false);
        }
        
        public string GetString(string resourceKey, bool throwOnException)
        {
            // Missing keys come back as null from GetStringSafe; only the throwing overload turns
            // that null into an error.
            var value = GetStringSafe(resourceKey);
            if (throwOnException)
            {
                if (value == null)
                {
                    // The message names the key and the culture that was searched.
                    throw new ArgumentException($"Key '{resourceKey}' was not found in resources for culture '{_localizationProvider.CurrentCulture.Name}'.", nameof(resourceKey));
                }
            }

            return value;
        }

        public string GetStringSafe(string resourceKey)
        {
            // Null or empty keys return null before the resource manager is touched.
            if (string.IsNullOrEmpty(resourceKey))
            {
                return null;
            }

            // ResourceManager.GetString returns null when the key is not found for the culture or
            // its fallbacks.
            var result = DefaultResourceManager.GetString(resourceKey, _localizationProvider.CurrentCulture);
            return result;
        }
    }
}
