/*
 * Stores values in Xamarin.Essentials Preferences as JSON strings and reads them back by key.
 * Store serializes any object and replaces an existing entry. Get deserializes to the requested
 * type, or returns default(T) when the key is absent. Strings are JSON-encoded too, so a value
 * saved by Store should be read through Get.
 */
using System;
using Newtonsoft.Json;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Essentials;

namespace DorvoTia.Wallet.Services
{
    public class PropertiesService : IPropertiesService
    {
        #region Properties Methods

        public T Get<T>(string key)
        {
            if(Preferences.ContainsKey(key))
            {
                var obj = Preferences.Get(key, default(string));

                if (obj != null)
                {
                    // Storing the string abc saves "abc" with quotes, and this call removes them
                    // on reading; a plain value written without JSON quoting makes
                    // DeserializeObject throw.
                    return JsonConvert.DeserializeObject<T>(Convert.ToString(obj));
                }
            }

            return default(T);
        }

        public void Store<T>(T obj, string key)
        {
            var json = JsonConvert.SerializeObject(obj);

            if(Preferences.ContainsKey(key))
            {
                Remove(key);
            }


            Preferences.Set(key, json);
        }

        public void Remove(string key)
        {
            if (Preferences.ContainsKey(key))
            {
                Preferences.Remove(key);
            }
        }

        public void Clear()
        {
            Preferences.Clear();
        }

        #endregion
    }
}
