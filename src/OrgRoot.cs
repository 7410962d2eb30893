/*
 * Two property-only classes describe an organisation's settings: storage services, logging and
 * email flags, private-label branding, admin status, expiry and trial dates, paid status and a
 * groups string. OrgRoot is filled by setting properties. OrgComboBoxPairs holds the same values,
 * naming the first two OrgId and OrgName, and is filled through one constructor.
 */
using System;

namespace lorvaNia
{
    public class OrgRoot
    {

        public string OrgKey { get; set; }
        public string Orgname { get; set; }
        public string PrimaryStorageService { get; set; }
        public string SecondaryStorageService { get; set; }
        public bool LogMachineName { get; set; }
        public bool StoreUserEmail { get; set; }
        public bool PrivateLabel { get; set; }
        public string PrivateLabelImage { get; set; }
        public string PrivateLabelName { get; set; }
        public string PrivateLabelUrl { get; set; }
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Nullable, so an organisation can have no expiry date, while TrialEndDate always holds a
        /// value and is DateTime.MinValue if never set.
        /// </summary>
        public DateTime? ExpiredDate { get; set; }
        public DateTime TrialEndDate { get; set; }
        public bool PaidTenant { get; set; }

        public string UsersGroups { get; set; }

    }

    public class OrgComboBoxPairs
    {
        public string OrgId { get; set; }
        public string OrgName { get; set; }
        public string PrimaryStorageService { get; set; }
        public string SecondaryStorageService { get; set; }
        public bool LogMachineName { get; set; }
        public bool StoreUserEmail { get; set; }
        public bool PrivateLabel { get; set; }
        public string PrivateLabelImage { get; set; }
        public string PrivateLabelName { get; set; }
        public string PrivateLabelUrl { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public DateTime TrialEndDate { get; set; }
        public bool PaidTenant { get; set; }

        public string UsersGroups { get; set; }

        /// <summary>
        /// Declaring this constructor removes the implicit parameterless one, so every instance
        /// must supply all fifteen values by position, and swapping two arguments of the same type,
        /// such as the storage services or the bool flags, still compiles.
        /// </summary>
        public OrgComboBoxPairs(string OrgId,string OrgName, string PrimaryStorageService, string SecondaryStorageService, bool LogMachineName, bool StoreUserEmail,
            bool PrivateLabel, string PrivateLabelImage, string PrivateLabelName, string PrivateLabelUrl,bool IsAdmin, DateTime? ExpiredDate,DateTime TrialEndDate,bool PaidTenant
            ,string UsersGroups)
        {
            // Parameters share the property names, so this. is what targets the property; without
            // it each assignment would set the parameter to itself.
            this.OrgId = OrgId;
            this.OrgName = OrgName;
            this.PrimaryStorageService = PrimaryStorageService;
            this.SecondaryStorageService = SecondaryStorageService;
            this.LogMachineName = LogMachineName;
            this.StoreUserEmail = StoreUserEmail;

            this.PrivateLabel = PrivateLabel;
            this.PrivateLabelImage = PrivateLabelImage;
            this.PrivateLabelName = PrivateLabelName;
            this.PrivateLabelUrl = PrivateLabelUrl;
            this.IsAdmin = IsAdmin;

            this.ExpiredDate = ExpiredDate;
            this.TrialEndDate = TrialEndDate;
            this.PaidTenant = PaidTenant;

            this.UsersGroups = UsersGroups;

        }
    }
}
