/*
 * Provides query helpers on a license and builds the canonical byte payload that signing and
 * signature checks work on. The count and terminal helpers look a module up by id and fall back to
 * base module 0 when the module has no value of its own. The payload walks the data objects by
 * reflection in property-name order, writes each value as text and encodes the whole as UTF-8.
 */
using Evvovio.Core;
using Evvovio.Core.Localization;
using System.Globalization;
using System.Text;


namespace Evvovio.License
{
    public static class LicenseExtensions
    {
        private static readonly ILocalizationService Localizer = Evvovio.License.Localizer.Instance;

        public static bool HasFeature(this Evvovio.License.License license, int featureId)
        {
            ArgumentGuard.ThrowIfNull(license, nameof(license));

            return license.Data.Features.Any(x => x.Id == featureId);
        }

        /// <summary>
        /// baseModuleId reports where the count came from. It is 0 for a null license, -1 for an
        /// unknown module, the module's own id when it has a count, or 0 when the count falls back
        /// to the base module, which must then exist or First throws.
        /// </summary>
        public static int GetFloatingLicenseCount(this License? license, int moduleId, out int baseModuleId)
        {
            if (license == null)
            {
                baseModuleId = 0;
                return 0;
            }

            var module = license.Data.Modules.FirstOrDefault(x => x.Id == moduleId);
            if (module == null)
            {
                baseModuleId = -1;
                return 0;
            }

            int result;
            if (module.FloatingLicenses.HasValue)
            {
                baseModuleId = module.Id;
                result = module.FloatingLicenses.Value;
            }
            else
            {
                var baseModule = license.Data.Modules.First(x => x.Id == 0);
                baseModuleId = 0;
                result = baseModule.FloatingLicenses ?? 0;
            }

            // limit portable licenses to 1
            if (result > 1 && license is PortableLicense)
            {
                result = 1;
            }
            return result;
        }
        /// <summary>
        /// Unlike the floating variant, a null license gives baseModuleId -1 rather than 0, because
        /// it reaches the unknown-module branch.
        /// </summary>
        public static int GetWorkstationLicenseCount(this License? license, int moduleId, out int baseModuleId)
        {
            var module = license?.Data.Modules.FirstOrDefault(x => x.Id == moduleId);
            baseModuleId = moduleId;
            if (module == null)
            {
                baseModuleId = -1;
                return 0;
            }

            if (module.WorkstationLicenses.HasValue)
            {
                return module.WorkstationLicenses.Value;
            }

            var baseModule = license!.Data.Modules.First(x => x.Id == 0);
            baseModuleId = baseModule.Id;
            return baseModule.WorkstationLicenses ?? 0;
        }
        /// <summary>
        /// Returns the module's terminals if it lists any, and otherwise the base module's list,
        /// which may be empty. It returns null when the module or the base module is missing.
        /// </summary>
        public static IEnumerable<int>? GetWorkstationTerminals(this License license, int moduleId)
        {
            ArgumentGuard.ThrowIfNull(license, nameof(license));

            var module = license.Data.Modules.FirstOrDefault(x => x.Id == moduleId);
            if (module == null)
            {
                return null;
            }

            if (module.Terminals.Any())
            {
                return module.Terminals;
            }

            var baseModule = license.Data.Modules.FirstOrDefault(x => x.Id == 0);
            if (baseModule == null)
            {
                return null;
            }

            return baseModule.Terminals;
        }


        public static byte[] GetPayload(this License license)
        {
            ArgumentGuard.ThrowIfNull(license, nameof(license));

            var builder = new StringBuilder();
            GetPayload(builder, license.Data);
            return Encoding.UTF8.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Data is written first, then PortableData, into one string. A License-typed reference
        /// binds to the overload above and covers only Data.
        /// </summary>
        internal static byte[] GetPayload(this PortableLicense portableLicense)
        {
            var builder = new StringBuilder();
            GetPayload(builder, portableLicense.Data);
            GetPayload(builder, portableLicense.PortableData);
            return Encoding.UTF8.GetBytes(builder.ToString());
        }

        private static void GetPayload(StringBuilder builder, object obj)
        {
            // Sorting by name fixes the order, since GetProperties does not promise one. For
            // example, Id = 5 and Name = "A" give "Id:5Name:A", with no separators.
            foreach (var propInfo in obj.GetType().GetProperties().OrderBy(x => x.Name))
            {
                var value = propInfo.GetValue(obj);
                string? str;
                switch (value)
                {
                    // string must be matched before IEnumerable, because a string is itself a
                    // collection of chars.
                    case string s:
                        str = s;
                        break;
                    case DateTime date:
                        // Only the day is written, so the time of day is not covered by a
                        // signature.
                        str = date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                        break;
                    // A collection writes its property name without a colon, then each element's
                    // properties in turn.
                    case System.Collections.IEnumerable enumerable:
                        builder.Append(propInfo.Name);
                        foreach (var item in enumerable)
                        {
                            GetPayload(builder, item);
                        }
                        continue;
                    case int i:
                        str = i.ToString(CultureInfo.InvariantCulture);
                        break;
                    case null:
                        continue;
                    default:
                        throw new InvalidOperationException(Localizer.Localize("Unknown data type"));
                }

                // Empty strings are skipped just like null, so the two give the same payload.
                if (!string.IsNullOrEmpty(str))
                {
                    builder.Append(propInfo.Name);
                    builder.Append(':');
                    builder.Append(str);
                }
            }
        }
    }
}
