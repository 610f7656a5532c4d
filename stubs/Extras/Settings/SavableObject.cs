// Stand-in for the outside library's settings-backed base class: [Savable] properties are saved on change and loaded back.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Services;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;

namespace SoldeNiaTools.Extras.Settings
{
    /// <summary>Each [Savable] property is kept under "settingName.Property" (settingName defaults to the class name).</summary>
    public abstract class SavableObject : ObservableObject
    {
        private readonly ISettingsService settings;
        private readonly IDispatcher dispatcher;
        private readonly string settingName;
        private bool loading;

        protected SavableObject(ISettingsService settings, IDispatcher dispatcher, bool loadNow)
            : this(settings, null, dispatcher, loadNow)
        {
        }

        protected SavableObject(ISettingsService settings, string settingName, IDispatcher dispatcher, bool loadNow)
        {
            this.settings = settings;
            this.dispatcher = dispatcher;
            this.settingName = string.IsNullOrEmpty(settingName) ? GetType().Name : settingName;
            PropertyChanged += SaveChangedProperty;
            if (loadNow) LoadSettingsAsync();
        }

        /// <summary>On a pool thread: reads each saved [Savable] value and sets it through the dispatcher
        /// (private setters included); keys with no saved or unreadable value are left as they are.</summary>
        public Task LoadSettingsAsync() => Task.Run(() => {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(IsSavable)) {
                var setter = PropertySetter.SetterOf(property);
                if (setter == null || settings == null || !settings.TryLoad(Key(property), out var text)
                        || !TextConversion.TryConvert(text, property.PropertyType, out var value)) continue;
                Action set = () => {
                    loading = true;
                    try {
                        setter.Invoke(this, new[] { value });
                    }
                    finally {
                        loading = false;
                    }
                };
                if (dispatcher == null) set();
                else dispatcher.Invoke(set);
            }
        });

        private static bool IsSavable(PropertyInfo property) => property.IsDefined(typeof(SavableAttribute), true) && property.GetIndexParameters().Length == 0;

        private string Key(PropertyInfo property) => settingName + "." + property.Name;

        private void SaveChangedProperty(object sender, PropertyChangedEventArgs e)
        {
            if (loading || settings == null || string.IsNullOrEmpty(e.PropertyName)) return;
            var property = GetType().GetProperty(e.PropertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanRead && IsSavable(property)) settings.Update(Key(property), TextConversion.ToText(property.GetValue(this)));
        }
    }
}
