/*
 * Process-wide registry of service instances keyed by interface type, created on first access to
 * Current. The constructor registers logging first, because the cache service is built with it,
 * then the other core services. It also makes sure the add-in's folder under the user's
 * application data exists. Other code adds services with RegisterInstance and looks them up with
 * Get.
 */
using System.Collections.Generic;
using System.IO;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.CommandDispatching;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Logging;
using Act.Outlook.API.Services.Templates;
using Act.WebAPI;

namespace Act.Outlook.API {
    public class ServiceContainer {
        private static ServiceContainer _instance;
        public static ILogSupport Logger => Current.Get<ILogSupport>();
        public static INotificationService Notifications => Current.Get<INotificationService>();

        public static ServiceContainer Current => _instance ??= new ServiceContainer();

        private ServiceContainer() {
            var logService = new LogSupport();
            RegisterInstance<ILogSupport>(logService);
            RegisterInstance<ICacheService>(new CacheService(logService));
            RegisterInstance<IThemeService>(new ThemeService());
            RegisterInstance<ICoreCommandService>(new CoreCommandService());
            RegisterInstance<ISettingsService>(new SettingsService());
            RegisterInstance<IIgnoredEmailService>(new IgnoredEmailService());
            RegisterInstance<IOutLookEventService>(new OutLookEventService());
            RegisterInstance<IDispatcherService>(new DispatcherService());
            RegisterInstance<ITemplateService>(new TemplateService());


            var folder =
                Path.Combine(System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.ApplicationData), "ActOutlookAddin");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

        }

        private readonly Dictionary<System.Type, object> _service = new Dictionary<System.Type, object>();
        public T RegisterInstance<T>(object instance) where T : class {
            // Dictionary.Add throws if the same type is registered twice. The returned value is
            // null when the instance is not a T.
            _service.Add(typeof(T), instance);
            return instance as T;
        }

        public bool ServiceExists<T>() {
            return _service.ContainsKey(typeof(T));
        }

        public T Get<T>() where T : class {
            // Gives null instead of an exception for an unregistered type, and also null when the
            // stored instance is not a T.
            return ServiceExists<T>() ? _service[typeof(T)] as T : null;
        }

        public static void Startup() { }
    }
}
