/*
 * Ends the step with Pass or Fail by comparing two bit masks. BeginStep builds a required mask
 * from every setting marked "Yes". It compares that mask with the one returned by
 * GetUserPermissions, and passes only if every required bit is present.
 */
using Fenrorel.StepBase;

namespace Fenrorel.StepLibrary
{
    /// <summary> Step to check the user has the specified user permissions </summary>
    [DesignerDisplayName("Check User Permissions")]
    [DesignerDescription("Checks whether the user has the specified user permissions as configured in the NameSpace.")]
    [DesignerPaletteCategory("User")]
    [ReturnCodes("Pass", "Fail")]
    [NonBlocking]
    public class CheckUserPermissions : StepBase
    {
        /// <summary>
        /// The seven settings work the same way: each one adds its permission bit when set, and a
        /// setting left empty adds nothing. So the step checks only what the designer asked for.
        /// </summary>
        [DesignerDisplayName("User Permission")]
        [DesignerDescription("Check user has User permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string User { private get; set; }

        [DesignerDisplayName("Supervisor Permission")]
        [DesignerDescription("Check user has Supervisor permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string Supervisor { private get; set; }

        [DesignerDisplayName("Configuration Permission")]
        [DesignerDescription("Check user has Configuration permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string Configuration { private get; set; }

        [DesignerDisplayName("System Permission")]
        [DesignerDescription("Check user has System permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string System { private get; set; }

        [DesignerDisplayName("Super User Permission")]
        [DesignerDescription("Check user has Super User permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string SuperUser { private get; set; }

        [DesignerDisplayName("Job Control Permission")]
        [DesignerDescription("Check user has Job Control permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string JobControl { private get; set; }

        [DesignerDisplayName("Campaign Admin Permission")]
        [DesignerDescription("Check user has Campaign Admin permission.")]
        [Optional]
        [LegalValues("Yes")]
        public string CampaignAdmin { private get; set; }

        public override void BeginStep()
        {
            const int UserPermission = 0x000001;
            const int SupervisorPermission = 0x000002;
            const int ConfigurationPermission = 0x000004;
            const int SystemPermission = 0x000008;
            // Unlike the single-bit values, this mask covers the low sixteen bits, so it includes
            // all six other bits. Requiring Super User therefore fails a user whose mask is
            // 0x000303, because bits such as 0x000004 are missing.
            const int SuperUserPermission = 0x00ffff;
            const int JobControlPermission = 0x000100;
            const int CampaignAdminPermission = 0x000200;

            // Example: User and JobControl set to "Yes" give 0x000001 | 0x000100 = 0x000101. With
            // nothing set, the mask stays 0.
            int checkPerms = 0;
            if (NeedCheck(User)) checkPerms |= UserPermission;
            if (NeedCheck(Supervisor)) checkPerms |= SupervisorPermission;
            if (NeedCheck(Configuration)) checkPerms |= ConfigurationPermission;
            if (NeedCheck(this.System)) checkPerms |= SystemPermission;
            if (NeedCheck(SuperUser)) checkPerms |= SuperUserPermission;
            if (NeedCheck(JobControl)) checkPerms |= JobControlPermission;
            if (NeedCheck(CampaignAdmin)) checkPerms |= CampaignAdminPermission;

            int actualPerms = GetUserPermissions();
            // A user with no bits fails as soon as anything is required. When nothing is required,
            // the test below passes for any user, since x & 0 equals 0.
            if (actualPerms == 0 && checkPerms != 0)
            {
                EndStep("Fail");
                return;
            }

            // Every required bit must be present, and extra ones never matter. With required
            // 0x000101, an actual 0x000301 ANDs to 0x000101 and passes. An actual 0x000001 ANDs to
            // 0x000001 and fails.
            if ((actualPerms & checkPerms) == checkPerms)
            {
                EndStep("Pass");
            }
            else
            {
                EndStep("Fail");
            }
        }

        private bool NeedCheck(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            // string.Compare without options is case-sensitive, so "yes" or "YES" leaves the
            // permission unchecked, exactly as null or empty does.
            return string.Compare(value, "Yes") == 0;
        }

    }
}
