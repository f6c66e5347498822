// Stand-in for the Scripter host SDK: the attributes that describe a step to the script designer.
// The designer is not here, so they are markers; only the host's run reads SubScript.
using System;

namespace Fenrorel.StepLibrary
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ReturnCodesAttribute : Attribute
    {
        public ReturnCodesAttribute(params string[] codes) { }
    }

    public class DesignerPaletteCategoryAttribute : Attribute
    {
        public DesignerPaletteCategoryAttribute(string category) { }
    }

    public class DesignerDisplayNameAttribute : Attribute
    {
        public DesignerDisplayNameAttribute(string name) { }
    }

    public class DesignerDescriptionAttribute : Attribute
    {
        public DesignerDescriptionAttribute(string description) { }
    }

    public class UsageDocumentationAttribute : Attribute
    {
        public UsageDocumentationAttribute(string text) { }
    }

    public class LegalValuesAttribute : Attribute
    {
        public LegalValuesAttribute(params string[] values) { }
    }

    public class ExcludePropertiesAttribute : Attribute
    {
        public ExcludePropertiesAttribute(params string[] properties) { }
    }

    public class NonBlockingAttribute : Attribute { }

    public class ConsumesMessagesAttribute : Attribute { }

    public class RunAsyncAttribute : Attribute { }

    public class OptionalAttribute : Attribute { }

    public class InternalAttribute : Attribute { }

    public class NewCampaignDataAttribute : Attribute { }

    public class StepAttribute : Attribute { }

    public class RuntimeReturnCodesAttribute : Attribute { }

    public class SubScriptAttribute : Attribute { }

    public class BackStopAttribute : Attribute { }

    public class DesignerSoundResourceAttribute : Attribute { }

    public class MutiLineTextAttribute : Attribute { }
}
