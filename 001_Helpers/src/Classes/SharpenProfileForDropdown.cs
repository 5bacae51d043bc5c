/*
 * Supplies the four sharpening profiles shown in a dropdown. Each profile pairs an enum value with
 * a stable name and a localized display text. The class also maps a stored name back to its enum
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using Helpers.Localization;
using Helpers.Enums;

namespace Helpers.Classes
{
    public class SharpenProfileForDropdown
    {
        /// <summary>
        /// Medium is stored under the name "Standard". So GetSharpenProfileEnumByName("Standard")
        /// gives Medium, while "Medium" matches nothing and gives None.
        /// </summary>
        public static string NoneProfileName = "None";
        public static string StandardProfileName = "Standard";

        public SharpenProfileEnum Id { get; set; }
        public string Name { get; set; }
        public string LocalizedName { get; set; }

        public static List<SharpenProfileForDropdown> GetSharpenProfilesForDropdown()
        {
            // Builds a new list on each call and reads the localized texts at call time, so the
            // current GlobalText values are used.
            return new List<SharpenProfileForDropdown>()
            {
                new SharpenProfileForDropdown() { Id = SharpenProfileEnum.None,    Name = NoneProfileName, LocalizedName = GlobalText.Instance.SharpenProfileName_None},
                new SharpenProfileForDropdown() { Id = SharpenProfileEnum.Low,     Name = @"Low",      LocalizedName = GlobalText.Instance.SharpenProfileName_Low},
                new SharpenProfileForDropdown() { Id = SharpenProfileEnum.Medium,  Name = StandardProfileName,   LocalizedName = GlobalText.Instance.SharpenProfileName_Medium},
                new SharpenProfileForDropdown() { Id = SharpenProfileEnum.High,    Name = @"High",     LocalizedName = GlobalText.Instance.SharpenProfileName_High}
            };
        }

        public static SharpenProfileEnum GetSharpenProfileEnumByName(string profileName)
        {
            // Matching is exact and case-sensitive. A null or unknown name falls through to None.
            SharpenProfileForDropdown sharpenProfile = GetSharpenProfilesForDropdown().FirstOrDefault(p => p.Name == profileName);
            if (sharpenProfile == null)
            {
                // just use "None" as a backup enum if name is not found.
                return SharpenProfileEnum.None;
            }

            return sharpenProfile.Id;
        }
    }
}
