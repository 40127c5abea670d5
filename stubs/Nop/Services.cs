// Stand-in for nopCommerce's Nop.Services: settings, localization, security, ACL, store mapping,
// events, cache consumers and plug-in bases, each doing plain real work on the host's database.
using System.ComponentModel;
using System.Linq.Expressions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;

namespace Nop.Services.Configuration
{
    public static class NopSettingsDefaults
    {
        public static CacheKey SettingsAllAsDictionaryCacheKey => new("Nop.setting.all.dictionary.", "Nop.setting.");
    }

    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
    }

    /// <summary>
    /// Settings kept as typename.property rows of the Setting table
    /// </summary>
    public class SettingService(IRepository<Setting> settingRepository) : ISettingService
    {
        private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();

        private static object Convert(string value, Type type) =>
            type == typeof(List<string>) ? value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);

        private static string ToText(object value) =>
            value is IEnumerable<string> list ? string.Join(",", list) : TypeDescriptor.GetConverter(value?.GetType() ?? typeof(string)).ConvertToInvariantString(value) ?? string.Empty;

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var prefix = $"{type.Name}.".ToLowerInvariant();
            var rows = await settingRepository.Table.Where(s => s.Name.StartsWith(prefix)).ToListAsync();
            foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var row = rows.FirstOrDefault(r => r.StoreId == storeId && r.Name == Key(type, property.Name))
                    ?? rows.FirstOrDefault(r => r.StoreId == 0 && r.Name == Key(type, property.Name));
                if (row is not null)
                    property.SetValue(settings, Convert(row.Value ?? string.Empty, property.PropertyType));
            }
            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                await SetSettingAsync(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = $"{typeof(T).Name}.".ToLowerInvariant();
            await settingRepository.DeleteAsync(await settingRepository.Table.Where(s => s.Name.StartsWith(prefix)).ToListAsync());
        }

        public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            if (string.IsNullOrEmpty(key))
                return defaultValue;
            key = key.Trim().ToLowerInvariant();
            var rows = await settingRepository.Table.Where(s => s.Name == key).ToListAsync();
            var row = rows.FirstOrDefault(s => s.StoreId == storeId) ?? (loadSharedValueIfNotFound ? rows.FirstOrDefault(s => s.StoreId == 0) : null);
            return row is null ? defaultValue : (T)Convert(row.Value ?? string.Empty, typeof(T));
        }

        /// <summary>
        /// The clearCache argument is ignored because this stub keeps no cache: every load and
        /// lookup queries the Setting table directly. nopCommerce instead serves settings from a
        /// cached dictionary and clears that cache on save when clearCache is true.
        /// </summary>
        public async Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            key = key.Trim().ToLowerInvariant();
            var row = await settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
            if (row is null)
                await settingRepository.InsertAsync(new Setting { Name = key, Value = ToText(value), StoreId = storeId });
            else
            {
                row.Value = ToText(value);
                await settingRepository.UpdateAsync(row);
            }
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    /// <summary>
    /// Hands an event to every consumer registered for it
    /// </summary>
    public class EventPublisher : IEventPublisher
    {
        /// <summary>
        /// In this stub, an exception thrown by one consumer propagates out of PublishAsync, and
        /// the consumers after it are never called. nopCommerce's publisher catches and logs each
        /// consumer's exception and goes on to the next consumer.
        /// </summary>
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in EngineContext.Current.ResolveAll<IConsumer<TEvent>>().ToList())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Caching
{
    /// <summary>
    /// Clears cached data when entities of a type change
    /// </summary>
    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>, IConsumer<EntityUpdatedEvent<TEntity>>,
        IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);

        /// <summary>
        /// These handlers only call ClearCacheAsync. nopCommerce's CacheEventConsumer also removes
        /// the cached by-id entries of the changed entity itself, so entity lookups cached
        /// elsewhere are not cleared by this stub.
        /// </summary>
        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity, ILocalizedEntity;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task DeleteLocalizedPermissionNameAsync(PermissionRecord permissionRecord);
    }

    public interface ILocalizedEntityService
    {
        Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity;
    }

    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public class LanguageService(IRepository<Language> languageRepository) : ILanguageService
    {
        /// <summary>
        /// The storeId argument is ignored here, so languages are never filtered by store.
        /// nopCommerce's LanguageService keeps only the languages mapped to the given store when
        /// storeId is above zero.
        /// </summary>
        public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            await languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToListAsync();
    }

    public class LocalizationService(IRepository<LocaleStringResource> resourceRepository, IRepository<LocalizedProperty> propertyRepository,
        ILanguageService languageService, IWorkContext workContext) : ILocalizationService, ILocalizedEntityService
    {
        public async Task<string> GetResourceAsync(string resourceKey) =>
            await GetResourceAsync(resourceKey, (await workContext.GetWorkingLanguageAsync())?.Id ?? 0);

        /// <summary>
        /// logIfNotFound is ignored, and every call queries the resource table directly.
        /// nopCommerce caches resources and logs a warning for a missing key when logIfNotFound is
        /// true.
        /// </summary>
        public async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            var key = (resourceKey ?? string.Empty).Trim().ToLowerInvariant();
            var resource = await resourceRepository.Table.FirstOrDefaultAsync(r => r.LanguageId == languageId && r.ResourceName == key);
            if (resource is not null)
                return resource.ResourceValue;
            return !string.IsNullOrEmpty(defaultValue) ? defaultValue : returnEmptyIfNotFound ? string.Empty : resourceKey;
        }

        public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity, ILocalizedEntity
        {
            ArgumentNullException.ThrowIfNull(entity);
            var member = (System.Reflection.PropertyInfo)((MemberExpression)keySelector.Body).Member;
            languageId ??= (await workContext.GetWorkingLanguageAsync()).Id;
            var group = typeof(TEntity).Name;
            if (languageId > 0 && (!ensureTwoPublishedLanguages || (await languageService.GetAllLanguagesAsync()).Count > 1))
            {
                var value = (await propertyRepository.Table.FirstOrDefaultAsync(p => p.EntityId == entity.Id && p.LanguageId == languageId
                    && p.LocaleKeyGroup == group && p.LocaleKey == member.Name))?.LocaleValue;
                if (!string.IsNullOrEmpty(value))
                    return (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(value);
            }
            return returnDefaultValue ? keySelector.Compile()(entity) : default;
        }

        public async Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId) where T : BaseEntity, ILocalizedEntity
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var group = typeof(T).Name;
            var property = await propertyRepository.Table.FirstOrDefaultAsync(p => p.EntityId == entity.Id && p.LanguageId == languageId
                && p.LocaleKeyGroup == group && p.LocaleKey == key);
            if (property is not null && string.IsNullOrWhiteSpace(localeValue))
                await propertyRepository.DeleteAsync(property);
            else if (property is not null)
            {
                property.LocaleValue = localeValue;
                await propertyRepository.UpdateAsync(property);
            }
            else if (!string.IsNullOrWhiteSpace(localeValue))
                await propertyRepository.InsertAsync(new LocalizedProperty { EntityId = entity.Id, LanguageId = languageId, LocaleKeyGroup = group, LocaleKey = key, LocaleValue = localeValue });
        }

        private async Task<IList<int>> LanguageIdsAsync(int? languageId) =>
            languageId.HasValue ? [languageId.Value] : (await languageService.GetAllLanguagesAsync(true)).Select(l => l.Id).ToList();

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            foreach (var id in await LanguageIdsAsync(languageId))
            {
                var existing = (await resourceRepository.Table.Where(r => r.LanguageId == id).ToListAsync()).ToDictionary(r => r.ResourceName, StringComparer.OrdinalIgnoreCase);
                foreach (var (name, value) in resources)
                {
                    if (!existing.TryGetValue(name, out var resource))
                        await resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name.ToLowerInvariant(), ResourceValue = value });
                    else if (resource.ResourceValue != value)
                    {
                        resource.ResourceValue = value;
                        await resourceRepository.UpdateAsync(resource);
                    }
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
        {
            var names = resourceNames.Select(n => n.ToLowerInvariant()).ToList();
            await resourceRepository.DeleteAsync(await resourceRepository.Table
                .Where(r => names.Contains(r.ResourceName) && (languageId == null || r.LanguageId == languageId)).ToListAsync());
        }

        public Task DeleteLocalizedPermissionNameAsync(PermissionRecord permissionRecord) =>
            DeleteLocaleResourcesAsync([$"Permission.{permissionRecord.SystemName}"]);
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Configuration
        {
            public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
        }
    }

    public interface IPermissionProvider
    {
        IEnumerable<PermissionRecord> GetPermissions();
        HashSet<(string, PermissionRecord[])> GetDefaultPermissions();
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
        Task<bool> AuthorizeAsync(string permissionSystemName, Customer customer);
        Task InstallPermissionsAsync(IPermissionProvider permissionProvider);
    }

    /// <summary>
    /// Permission records granted to customer roles
    /// </summary>
    public class PermissionService(IRepository<PermissionRecord> permissionRepository, IRepository<PermissionRecordCustomerRoleMapping> mappingRepository,
        IRepository<CustomerRole> roleRepository, ICustomerService customerService, IWorkContext workContext) : IPermissionService
    {
        public async Task<bool> AuthorizeAsync(string permissionSystemName) =>
            await AuthorizeAsync(permissionSystemName, await workContext.GetCurrentCustomerAsync());

        public async Task<bool> AuthorizeAsync(string permissionSystemName, Customer customer)
        {
            if (customer is null || string.IsNullOrEmpty(permissionSystemName))
                return false;
            var roleIds = (await customerService.GetCustomerRoleIdsAsync(customer)).ToList();
            return await (from p in permissionRepository.Table
                          join m in mappingRepository.Table on p.Id equals m.PermissionRecordId
                          where p.SystemName == permissionSystemName && roleIds.Contains(m.CustomerRoleId)
                          select p).AnyAsync();
        }

        public async Task InstallPermissionsAsync(IPermissionProvider permissionProvider)
        {
            foreach (var permission in permissionProvider.GetPermissions())
            {
                if (await permissionRepository.Table.AnyAsync(p => p.SystemName == permission.SystemName))
                    continue;
                var record = new PermissionRecord { Name = permission.Name, SystemName = permission.SystemName, Category = permission.Category };
                await permissionRepository.InsertAsync(record);
                foreach (var (roleSystemName, permissions) in permissionProvider.GetDefaultPermissions())
                {
                    // A default role whose system name is not found is skipped, so the permission
                    // is granted to no role for it. nopCommerce's InstallPermissionsAsync instead
                    // creates the missing customer role and then maps the permission to it.
                    var role = await roleRepository.Table.FirstOrDefaultAsync(r => r.SystemName == roleSystemName);
                    if (role is not null && permissions.Any(p => p.SystemName == permission.SystemName))
                        await mappingRepository.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = record.Id, CustomerRoleId = role.Id });
                }
            }
        }
    }

    public interface IAclService
    {
        Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported;
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
        Task<IList<AclRecord>> GetAclRecordsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
        Task<int[]> GetCustomerRoleIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
        Task InsertAclRecordAsync<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported;
        Task DeleteAclRecordAsync(AclRecord aclRecord);
    }

    /// <summary>
    /// Entities limited to customer roles by ACL records
    /// </summary>
    public class AclService(IRepository<AclRecord> aclRepository, ICustomerService customerService, IWorkContext workContext,
        Core.Domain.Catalog.CatalogSettings catalogSettings) : IAclService
    {
        public async Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported
        {
            if (catalogSettings.IgnoreAcl)
                return query;
            var roleIds = (await customerService.GetCustomerRoleIdsAsync(customer)).ToList();
            var name = typeof(TEntity).Name;
            return query.Where(e => !e.SubjectToAcl || aclRepository.Table.Any(a => a.EntityName == name && a.EntityId == e.Id && roleIds.Contains(a.CustomerRoleId)));
        }

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported
        {
            if (entity is null)
                return false;
            if (!entity.SubjectToAcl || catalogSettings.IgnoreAcl)
                return true;
            var roleIds = await customerService.GetCustomerRoleIdsAsync(await workContext.GetCurrentCustomerAsync());
            return (await GetCustomerRoleIdsWithAccessAsync(entity)).Any(id => roleIds.Contains(id));
        }

        public async Task<IList<AclRecord>> GetAclRecordsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported
        {
            var name = typeof(TEntity).Name;
            return await aclRepository.Table.Where(a => a.EntityId == entity.Id && a.EntityName == name).ToListAsync();
        }

        public async Task<int[]> GetCustomerRoleIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported =>
            (await GetAclRecordsAsync(entity)).Select(a => a.CustomerRoleId).ToArray();

        public Task InsertAclRecordAsync<TEntity>(TEntity entity, int customerRoleId) where TEntity : BaseEntity, IAclSupported =>
            aclRepository.InsertAsync(new AclRecord { EntityId = entity.Id, EntityName = typeof(TEntity).Name, CustomerRoleId = customerRoleId });

        public Task DeleteAclRecordAsync(AclRecord aclRecord) => aclRepository.DeleteAsync(aclRecord);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService(IRepository<Store> storeRepository) : IStoreService
    {
        /// <summary>
        /// Stores are ordered only by Id here. nopCommerce's StoreService orders them by
        /// DisplayOrder first, which the Store class in this stub lacks.
        /// </summary>
        public async Task<IList<Store>> GetAllStoresAsync() => await storeRepository.Table.OrderBy(s => s.Id).ToListAsync();
        public Task<Store> GetStoreByIdAsync(int storeId) => storeRepository.GetByIdAsync(storeId);
    }

    public interface IStoreMappingService
    {
        Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
        Task<IList<StoreMapping>> GetStoreMappingsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
        Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
        Task InsertStoreMappingAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
        Task DeleteStoreMappingAsync(StoreMapping storeMapping);
    }

    /// <summary>
    /// Entities limited to stores by store mapping records
    /// </summary>
    public class StoreMappingService(IRepository<StoreMapping> mappingRepository, IStoreContext storeContext,
        Core.Domain.Catalog.CatalogSettings catalogSettings) : IStoreMappingService
    {
        public Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported
        {
            if (storeId == 0 || catalogSettings.IgnoreStoreLimitations)
                return Task.FromResult(query);
            var name = typeof(TEntity).Name;
            return Task.FromResult(query.Where(e => !e.LimitedToStores || mappingRepository.Table.Any(m => m.EntityName == name && m.EntityId == e.Id && m.StoreId == storeId)));
        }

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported
        {
            if (entity is null)
                return false;
            if (!entity.LimitedToStores || catalogSettings.IgnoreStoreLimitations)
                return true;
            var storeId = (await storeContext.GetCurrentStoreAsync()).Id;
            return (await GetStoresIdsWithAccessAsync(entity)).Any(id => id == storeId);
        }

        public async Task<IList<StoreMapping>> GetStoreMappingsAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported
        {
            var name = typeof(TEntity).Name;
            return await mappingRepository.Table.Where(m => m.EntityId == entity.Id && m.EntityName == name).ToListAsync();
        }

        public async Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported =>
            (await GetStoreMappingsAsync(entity)).Select(m => m.StoreId).ToArray();

        public Task InsertStoreMappingAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported =>
            mappingRepository.InsertAsync(new StoreMapping { EntityId = entity.Id, EntityName = typeof(TEntity).Name, StoreId = storeId });

        public Task DeleteStoreMappingAsync(StoreMapping storeMapping) => mappingRepository.DeleteAsync(storeMapping);
    }
}

namespace Nop.Services.Plugins
{
    public enum LoadPluginsMode { All, InstalledOnly, NotInstalledOnly }

    /// <summary>
    /// What plugin.json says of a plug-in, and whether the host has it installed
    /// </summary>
    public class PluginDescriptor
    {
        public string Group { get; set; }
        public string FriendlyName { get; set; }
        public string SystemName { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public int DisplayOrder { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public bool Installed { get; set; }
        public Type PluginType { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Common
{
    /// <summary>Marks a miscellaneous plug-in</summary>
    public interface IMiscPlugin : Plugins.IPlugin
    {
    }
}
